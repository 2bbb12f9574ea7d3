using MenuVALMETRA;

namespace MenuVALMETRA
{
	/// <summary>
	/// Метод устанавливает выбранное значение Combobox
	/// </summary>
	public delegate void Menu_SetListVal_Handler(byte Val);
}
