using System.IO;

namespace SELVETIX{
	/// <summary>
	/// Обработчик события ошибки в переменной
	/// </summary>
	public delegate void VarERROREventHandler(object sender,ErrorEventArgs e);

	/// <summary>
	/// Обработчик события чтения журнала в переменной
	/// </summary>
	public delegate void VarEVENTEventHandler(object sender,EVENTEventArgs e);

}
