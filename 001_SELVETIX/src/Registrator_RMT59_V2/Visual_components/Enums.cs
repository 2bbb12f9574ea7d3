using System.Windows.Forms;

namespace Registrator_RMT59_V2.Visual_components
{
	/// <summary>
	/// Тип компонента - цифровой/гистограмма/блинкер
	/// </summary>
	public enum ComponentType:byte{
		/// <summary>
		/// The explicit byte values identify the component kind and should not be renumbered.
		/// </summary>
		DigitalField=0,//цифровое поле индикации
		GistogrammField=1,//гистограмма
		DiskrField=2,//дискретный компонент
		GaugeField=3//стрелочный индикатор
	}
	/// <summary>
	/// Перечень ориентаций компонентов
	/// </summary>
	public enum OrientationEnum:byte{
		/// <summary>
		/// The values 0 to 3 are explicit, so adding new members should not shift the existing
		/// ones.
		/// </summary>
		VerticalDown=0,
		VerticalUp=1,
		HorizontalLeft=2,
		HorizontalRight=3
	}
}
