using DrawingVALMETRA;
using System.Drawing;

namespace MenuVALMETRA{
	/// <summary>
	/// Метод выполняет инициализацию или переинициализацию пункта меню
	/// </summary>
	public delegate void Menu_BeforeRedraw_Handler(SubMenuPanel Panel);


	/// <summary>
	/// Метод который будет выполнен при выборе пункта обратного вызова - Функция
	/// </summary>
	public delegate bool Menu_ExecuteItem_Handler(MenuItemClass Item);

	/// <summary>
	/// Метод получает значение Цвета в строковом представлении Значения
	/// </summary>
	public delegate Color Menu_GetColorVal_Handler();

	/// <summary>
	/// Метод получает текущее значение для отображения
	/// </summary>
	public delegate string Menu_GetStrVal_Handler();

	/// <summary>
	/// Метод возвращает выбранное значение в формате строки
	/// </summary>
	public delegate void Menu_SetVal_Handler();
}
