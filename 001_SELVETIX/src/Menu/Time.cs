/*
 * Wraps the native local-time calls from coredll. SetDateTime converts a DateTime into OpenNETCF's
 * SystemTime byte layout, passes it to SetLocalTime and returns that call's success flag.
 * GetDateTime fills a SYSTEMTIME through GetLocalTime and builds a DateTime from its fields.
 * SetDaylightTime is only declared here.
 */
using System;
using System.Runtime.InteropServices;
using OpenNETCF.Win32;

namespace Menu{
	public class Time{
		#region Объявление структур
		/// <summary>
		/// GetLocalTime fills these fields in declaration order, so the order must match the native
		/// SYSTEMTIME layout; reordering them would swap values.
		/// </summary>
		public struct  SYSTEMTIME{ 
			public ushort wYear; 
			public ushort wMonth; 
			public ushort wDayOfWeek; 
			public ushort wDay; 
			public ushort wHour; 
			public ushort wMinute; 
			public ushort wSecond; 
			public ushort wMilliseconds; 
		} 
		[DllImport("coredll.dll")] 
		public extern static void GetLocalTime(ref SYSTEMTIME lpSystemTime); 
		#endregion
		#region Объявление функций работы со временем (System Imports)
		/// <summary>
		/// Установка времени
		/// </summary>
		[DllImport("coredll", SetLastError=true)]
		internal extern static bool SetLocalTime(byte[] st);
		/// <summary>
		/// Установка режима сдвига времени
		/// </summary>
		[DllImport("coredll.dll")]
		public extern static void SetDaylightTime(uint dst);
		#endregion

		#region Установка времени Date Time
		/// <summary>
		/// Установка системного времени
		/// date - DateTime время хоста
		/// return true если дата установлена
		/// </summary>
		public static bool SetDateTime(DateTime dt){
			SystemTime stUTC = SystemTime.FromDateTime(dt);
			// A false return from the native call is passed on as false, and no exception is
			// raised for it.
			if (!SetLocalTime(stUTC.ToByteArray())){
				return false;}
			return true;
		}
		#endregion
		#region Получение времени Date Time
		/// <summary>
		/// Значение системного времени
		/// date - DateTime время хоста
		/// </summary>
		public static DateTime GetDateTime()
		{
			SYSTEMTIME lpSystemTime = new SYSTEMTIME();
			GetLocalTime(ref lpSystemTime);
			// wDayOfWeek is not read, because DateTime works out the weekday from the date.
			int year = lpSystemTime.wYear;
			int month = lpSystemTime.wMonth;
			int dayOfMonth = lpSystemTime.wDay;
			int hour = lpSystemTime.wHour;
			int minute = lpSystemTime.wMinute;
			int second = lpSystemTime.wSecond;
			int millisecond = lpSystemTime.wMilliseconds; 
			return new DateTime(year, month, dayOfMonth, hour, minute, second, millisecond);
		}
		#endregion
	}
}
