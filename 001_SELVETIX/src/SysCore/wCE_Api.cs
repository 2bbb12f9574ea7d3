/*
 * Declares the native entry points a managed program calls on a Windows CE device: windowing,
 * system parameters, memory division, watchdog, power state and NTLM user info from the system
 * libraries, plus board and watchdog calls from jidac.dll. Enums and a struct supply the typed
 * arguments. Static fields hold window-show and IOCTL codes. The one instance method packs a
 * rectangle for the work-area call.
 */
using System;
using System.Runtime.InteropServices;

namespace SysCore
{
	public class wCE_Api
	{
		/// <summary>
		/// SetLastError is true, so after a false return Marshal.GetLastWin32Error gives the native
		/// error; the byte count written into lpOutBuf comes back through lpBytesReturned.
		/// </summary>
		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern bool KernelIoControl( int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, byte[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern IntPtr FindWindow( string lpClassName, string lpWindowName );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern IntPtr ShowWindow( IntPtr hwnd, int nCmdShow );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern IntPtr MoveWindow( IntPtr hwnd, int X, int Y, int Width, int Height, bool Repaint );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern int GetSystemMetrics( int Param );

		/// <summary>
		/// These overloads differ only in how pvParam is marshalled: a byte or int array, a string,
		/// or a STICKYKEYS passed by reference. The action chosen must match the argument type.
		/// </summary>
		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern bool SystemParametersInfo( SystemParametersInfoAction action, int uiParam, byte[] pvParam, SystemParametersInfoFlags winini );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern bool SystemParametersInfo( SystemParametersInfoAction action, int uiParam, int[] pvParam, SystemParametersInfoFlags winini );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern bool SystemParametersInfo( SystemParametersInfoAction action, int uiParam, string pvParam, SystemParametersInfoFlags winini );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern bool SystemParametersInfo( SystemParametersInfoAction action, int uiParam, ref STICKYKEYS pvParam, SystemParametersInfoFlags winini );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern uint SetSystemMemoryDivision( uint dwStorePages );

		[DllImport( @"coredll.dll", SetLastError = true )]
		public static extern IntPtr CreateWatchDogTimer( string pszWatchDogName, uint dwPeriod, uint dwWait, uint dwDfltAction, uint dwParam, uint dwFlags );

		[DllImport( @"aygshell.dll", SetLastError = true )]
		public static extern bool SHFullScreen( IntPtr hwnd, int nCmdShow );

		[DllImport( @"NTLMssp.dll", SetLastError = true )]
		public static extern bool NTLMSetUserInfo( string UserName, string Password );

		/// <summary>
		/// Unlike the other imports, SetLastError is not set here, so GetLastWin32Error is not
		/// meaningful after this call.
		/// </summary>
		[DllImport( "coredll.dll" )]
		public static extern int SetSystemPowerState( string psState, int StateFlags, int Options );

		/// <summary>
		/// These are mutable statics, not constants, so any code can reassign them.
		/// </summary>
		public static int SW_HIDE = 0;
		public static int SW_SHOW = 1;
		internal static int POWER_STATE_RESET = 0x00800000;
		internal static int METHOD_BUFFERED = 0;
		internal static int FILE_ANY_ACCESS = 0;
		internal static int FILE_DEVICE_HAL = 0x00000101;
		/// <summary>
		/// Static initializers run in textual order, so the fields used here must stay declared
		/// above this line or they read as zero. Traced: 0x101 &lt;&lt; 16 = 0x01010000, 0x0F
		/// &lt;&lt; 2 = 0x3C, giving 0x0101003C.
		/// </summary>
		internal static int IOCTL_HAL_REBOOT = ( FILE_DEVICE_HAL << 16 ) | ( FILE_ANY_ACCESS << 14 ) | ( 0x0F << 2 ) | METHOD_BUFFERED;

		/// <summary>
		/// The array order left, top, right, bottom matches the RECT layout the native call reads.
		/// With Flags None, neither UpdateIniFile nor SendChange is requested. The native bool
		/// result is returned unchanged.
		/// </summary>
		public bool SetProgrammWorkArea( int X1, int Y1, int X2, int Y2 )
		{
			int[] Data = { X1, Y1, X2, Y2 };
			return SystemParametersInfo( SystemParametersInfoAction.SetWorkArea, 0, Data, SystemParametersInfoFlags.None );
		}

		#region Прочее
		/// <summary>
		/// Two uint fields make this 8 bytes, and cbSize is set to that size before it is passed by
		/// reference.
		/// </summary>
		public struct STICKYKEYS
		{
			public uint cbSize;
			/// STICKYKEYS_dwFlags_Field
			public uint dwFlags;
		}

		/// <summary>
		/// These values are single bits, so they can be OR-ed into dwFlags.
		/// </summary>
		public enum StickyKeysdwFlagsField
		{
			SKF_STICKYKEYSON = 0x00000001,
			SKF_AVAILABLE = 0x00000002,
			SKF_HOTKEYACTIVE = 0x00000004
		}

		/// <summary>
		/// Each value is the numeric action code passed straight to the native call. Most are
		/// decimal, and the font-smoothing pair is in hex.
		/// </summary>
		public enum SystemParametersInfoAction
		{
			GetMouse = 3,
			SetMouse = 4,
			SetDeskWallpaper = 20,
			SetDeskPattern = 21,
			SetWorkArea = 47,
			GetWorkArea = 48,
			GetShowSounds = 56,
			SetShowSounds = 57,
			GetWheelScrollLines = 104,
			SetWheelScrollLines = 105,
			SPI_GETSTICKYKEYS = 58,
			SPI_SETSTICKYKEYS = 59,
			GetFontSmoothingContrast = 0x200C,
			SetFontSmoothingContrast = 0x200D,
			GetScreenSaveTimeout = 14,
			SetScreenSaveTimeout = 15,
			SetBatteryIdleTimeout = 251,
			GetBatteryIdleTimeout = 252,
			SetExternalIdleTimeout = 253,
			GetExternalIdleTimeout = 254,
			SetWakeupIdleTimeout = 255,
			GetWakeupIdleTimeout = 256,
			GetPlatformType = 257,
			GetOemInfo = 258
		}

		public enum SystemParametersInfoFlags
		{
			None = 0x00,
			UpdateIniFile = 0x01,
			SendChange = 0x02
		}

		#endregion Прочее
		#region Работа с JIDA

		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern bool JidaDllInitialize();

		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern bool JidaDllUninitialize();

		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern bool JidaDllIsAvailable();

		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern uint JidaBoardCount( string classstr, uint flags );

		/// <summary>
		/// The handle written through ref is the one later passed to JidaWDogSetConfig,
		/// JidaWDogTrigger and JidaBoardClose.
		/// </summary>
		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern bool JidaBoardOpen( string classstr, uint num, uint flags, ref uint handle );

		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern bool JidaBoardClose( uint handle );

		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern bool JidaWDogSetConfig( uint handle, uint type, uint timeout, uint delay, uint mode );

		[DllImport( "jidac.dll", SetLastError = true )]
		public static extern bool JidaWDogTrigger( uint handle, uint type );

		#endregion
	}
}
