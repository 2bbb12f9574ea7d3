namespace RMTMenu
{
	/// <summary>
	/// Уровни доступа для пунктов главного меню (RMT_Menu.MainRelaysOutputs.cs BeforeRedrawMainPanel).
	/// Значения - индексы Constants_Enums.AccessArray, которые хранит AccessClass.AccessIndex.
	/// </summary>
	public static class UserLevelType
	{
		public const int Level2 = 0;      // Настройки прибора
		public const int Level3 = 1;      // Настройки архивации
		public const int Level4 = 2;      // Настройка времени
		public const int AllowedAll = int.MaxValue; // Полный доступ (Identify_User_class.AddAccessedElement)
	}

	/// <summary>
	/// Права на пункты панели настроек (RMT_Menu.PeriferalsSettings.cs), индексы Constants_Enums.AccessArray
	/// </summary>
	public static class AccessType
	{
		public const int AccessLoginPass = 8;    // Связь и интерфейс
		public const int AccessBlockingPass = 9; // Блокировка
		public const int AccessBackup = 10;      // Резервное копирование
	}

	/// <summary>
	/// DeviceVariables.ExtDevEn: 1 - внешнее устройство разрешено
	/// </summary>
	public enum ExtDevEn : byte
	{
		Enabled = 1
	}

	/// <summary>
	/// EthernetClass.DHCPenable: 1 - DHCP включен
	/// </summary>
	public enum DHCPenable : byte
	{
		ON = 1
	}
}
