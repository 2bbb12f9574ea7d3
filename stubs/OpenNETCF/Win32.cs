// Stand-in for OpenNETCF (Compact Framework extension library): OpenNETCF.Win32 registry and SystemTime.
// The registry is handed on to Microsoft.Win32.Registry, which Mono keeps in files (MONO_REGISTRY_PATH).
using System;

namespace OpenNETCF.Win32
{
	public static class Registry
	{
		public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
	}

	public class RegistryKey
	{
		private readonly Microsoft.Win32.RegistryKey key;

		internal RegistryKey(Microsoft.Win32.RegistryKey key)
		{
			this.key = key;
		}

		// CE key names may start with a backslash ("\\Ident"); Mono throws on it.
		private static string Name(string name)
		{
			return name.TrimStart('\\');
		}

		private static RegistryKey Wrap(Microsoft.Win32.RegistryKey k)
		{
			return k == null ? null : new RegistryKey(k);
		}

		public RegistryKey OpenSubKey(string name, bool writable)
		{
			return Wrap(key.OpenSubKey(Name(name), writable));
		}

		public RegistryKey CreateSubKey(string name)
		{
			return Wrap(key.CreateSubKey(Name(name)));
		}

		public void SetValue(string name, object value)
		{
			key.SetValue(name, value);
		}

		public void Close()
		{
			key.Close();
		}
	}

	/// <summary>
	/// The Win32 SYSTEMTIME: eight ushorts, year, month, day of week, day, hour, minute, second, milliseconds.
	/// </summary>
	public struct SystemTime
	{
		private DateTime dt;

		public static SystemTime FromDateTime(DateTime dt)
		{
			SystemTime st = new SystemTime();
			st.dt = dt;
			return st;
		}

		public byte[] ToByteArray()
		{
			ushort[] f = { (ushort)dt.Year, (ushort)dt.Month, (ushort)dt.DayOfWeek, (ushort)dt.Day,
				(ushort)dt.Hour, (ushort)dt.Minute, (ushort)dt.Second, (ushort)dt.Millisecond };
			byte[] b = new byte[16];
			for (int i = 0; i < 8; i++)
			{
				b[2 * i] = (byte)f[i];
				b[2 * i + 1] = (byte)(f[i] >> 8);
			}
			return b;
		}
	}
}
