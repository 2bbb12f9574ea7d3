using System.Windows.Forms;
using DrawingVALMETRA;

namespace MenuVALMETRA{
	/// <summary>
	/// Положение подменю относительно пункта родительского меню
	/// </summary>
	public enum SubMenuPositionEnum:byte{
		/// <summary>
		/// Подменю пересекает пункт
		/// </summary>
		Intersect=0,
		/// <summary>
		/// Подменю выходит за пределы пункта
		/// </summary>
		Paging=1
	}

	/// <summary>
	/// Варианты отображения стрелки на пункте меню при просмотре значения
	/// </summary>
	public enum ItemCurViewEnum:byte{
		/// <summary>
		/// Стрелка не отоброжается
		/// </summary>
		None=0,
		/// <summary>
		/// Стрелка отображается вверху
		/// </summary>
		Up=1,
		/// <summary>
		/// Стрелка отображается внизу
		/// </summary>
		Down=2
	}
	/// <summary>
	/// Тип пункта меню
	/// </summary>
	public enum ItemTypeEnum:byte
	{
		/// <summary>
		/// Неопределен
		/// </summary>
		None=0,
		/// <summary>
		/// Выбор
		/// </summary>
		Next=1,
		/// <summary>
		/// Выполнение
		/// </summary>
		Exec=2,
		// Коды ввода виртуальной клавиатуры для MenuItemClass.ItemType:
		// 0 - текст (как Device.Language), 1 - латиница, 2 - целое, 4 - дробное
		EditString=0,
		EditRazm=0,
		EditFormula=1,
		EditUInt=2,
		EditFloat=4
	};
}
