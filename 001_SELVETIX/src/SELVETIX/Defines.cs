namespace SELVETIX
{
	/// <summary>
	/// Вид окна MessageForm для третьего аргумента ShowDialog (RMT_Menu.PensEvents.cs):
	/// 0 - вопрос Да/Нет, 1 - сообщение с кнопкой OK, как литералы 0 и 1 других вызовов.
	/// </summary>
	public static class WarningType
	{
		public const byte QUESTION = 0;
		public const byte WARNING = 1;
	}

	/// <summary>
	/// Коды типов периферийных модулей, как их хранит PeriferalsClass.Type.
	/// Модули на внутреннем COM-порту отвечают своим кодом на запрос ":адрес;0;" (PeriferalsClass.IsThisType):
	/// 37 - АЦП (MT6-01-IA6Ex), 38 - PRO-M / КДВ-В1 (входы и реле), 79 - PRO-M-4GSS1 (Threads.cs, опрос ";37;").
	/// Модули MODBUS на внешнем порту дают код в регистре 1024; 16480 и 16487 - модули с реле
	/// (маска реле в регистр 1292, входы из регистра 1283, PeriferalsClass.SetRelayState).
	/// 0 - MODBUS-устройство, каналы которого задаются вручную (RMT_Menu.PeriferalsSettings.cs AddPeriferal).
	/// Коды ADAM_4018, PM320AEI и PRO_M_4GSS1_3RELAY_DIN10 в исходных файлах не встречаются.
	/// </summary>
	public enum DevicesType : ushort
	{
		PMChannelized = 0,
		ADC_17 = 37,
		PRO_M_Din = 38,
		PRO_M_4GSS1_Diagnostics = 79,
		PRO_M_4GSS1_3RELAY_DIN10 = 80,
		PM320AEI = 320,
		ADAM_4018 = 4018,
		MODBUS_PM_17_4_20 = 16480,
		MODBUS_PM_32_20 = 16487
	}

	/// <summary>
	/// Коды ошибок протокола обмена, отправляются как "$" + код (Threads.cs)
	/// </summary>
	public enum ErrorCode : byte
	{
		RUN_TIME_OR_OTHER_ERROR = 0x01,  // неизвестная команда
		NO_SUCH_ELEMENT_ERROR = 0x0A,    // такого элемента нет
		CANT_CONVERT_PARAMETER_ERROR = 0x0B, // невозможно преобразовать параметр
		PARAMETER_VALUE_OUT_OF_RANGE_ERROR = 0x0C, // значение вне диапазона
		BLOCKED_OPERATION_ERROR = 103    // обмен заблокирован (поиск устройств), "!A;$C103;"
	}

	/// <summary>
	/// Значения флагов экрана и пера, с которыми сравнивает TableForm
	/// </summary>
	public static class Defines
	{
		/// <summary>
		/// Graphic.Visible: 0 - скрыт, 1 - показан
		/// </summary>
		public enum eVisible
		{
			eHide = 0,
			eShow = 1
		}

		/// <summary>
		/// eOk - PenClass.State без ошибки, eOff - PenClass.GMode выключен (OnOff[0])
		/// </summary>
		public enum eStatus
		{
			eOk = 0,
			eOff = 0
		}
	}
}
