namespace SELVETIX.Variables
{
	/// <summary>
	/// Коды ошибок записи параметра по внешнему протоколу (ответ "$" + код + ";").
	/// Коды те же, что у SELVETIX.ErrorCode того же протокола ($0B - невозможно преобразовать параметр).
	/// </summary>
	public enum ErrorsClass : byte
	{
		/// <summary>
		/// Нет такого элемента: неверный идентификатор параметра.
		/// </summary>
		INPDATA = 0x0A,
		/// <summary>
		/// Невозможно преобразовать данные.
		/// </summary>
		INPDATAOPEN = 0x0B,
		/// <summary>
		/// Значение вне допустимого диапазона.
		/// </summary>
		INPDATAS = 0x0C
	}
}
