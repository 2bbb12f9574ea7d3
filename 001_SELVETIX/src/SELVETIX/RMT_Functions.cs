using System.Windows.Forms;

namespace SELVETIX
{
	/// <summary>
	/// Перечень сигналов интерфейса RS232
	/// </summary>
    public enum InputSignals:byte{
		/// <summary>
		/// Готовность к передаче
		/// </summary>
		CTS=0,
		/// <summary>
		/// Присутствует сигнал с линии
		/// </summary>
		DSR=1,
		/// <summary>
		/// Готовность приемника интерфейса
		/// </summary>
		DCD=2,
		/// <summary>
		/// Кольцо (Ring)
		/// </summary>
		RI=3,
		/// <summary>
		/// Уровень приемника интерфейса
		/// </summary>
		RX=4
	}
	/// <summary>
	/// Перечень протоколов обмена
	/// </summary>	
	public enum ProtocolType:byte{
		/// <summary>
		/// The explicit byte values may be stored or exchanged, so existing numbers should stay
		/// fixed.
		/// </summary>
		ZalvorioASCII=0,//Протокол с контрольной суммой на 8 бит и ASCII форматом чисел
		MODBUS=1}//Промышленная сеть MODBUS
	/// <summary>
	/// Перечень типов ошибок
	/// </summary>
	public enum COMerr:byte{
		/// <summary>
		/// 0 - нет ошибки
		/// </summary>
		EZERO=0,
		/// <summary>
		/// 1 - нет такой команды
		/// </summary>
		ENOCMD,
		/// <summary>
		/// 2 - нет правильной команды
		/// </summary>
		EINVALCMD,
		/// <summary>
		/// 3 - нет параметра
		/// </summary>
		ENOPAR,
		/// <summary>
		/// 4 - недопустимая операция
		/// </summary>
		EPERM,
		/// <summary>
		/// 5 - недопустимый доступ к параметру (пароль, ...)
		/// </summary>
		EACCESS,
		/// <summary>
		/// 6 - запредельное значение параметра
		/// </summary>
		ERANGE,
		/// <summary>
		/// 7 - нет запрашиваемых данных
		/// </summary>
		ENOENT,
		/// <summary>
		/// 8 - не хватает памяти
		/// </summary>
		ENOMEM,
		/// <summary>
		/// 9 - неверный параметр (поле данных параметра)
		/// </summary>
		EBADF,
		/// <summary>
		/// 10 - устройство переполнено
		/// </summary>
		ENOSPC,
		/// <summary>
		/// 11 - неверный параметр (поле данных запроса)
		/// </summary>
		EINVAL
	}
}
