using System.Windows.Forms;

namespace SELVETIX{
	/// <summary>
	/// Обработчик события принятия нового байта посылки
	/// </summary>
	public delegate void InputEventHandler(object sender,PortInputEventArgs e);
	/// <summary>
	/// Обработчик события ошибки в работе интерфейса
	/// </summary>
	public delegate void ERROREventHandler(object sender,PortErrorEventArgs e);
	/// <summary>
	/// Обработчик события нажатия клавиши клавиатуры
	/// </summary>
	public delegate void OnKeyPressed(KeyEventArgs e);
}
