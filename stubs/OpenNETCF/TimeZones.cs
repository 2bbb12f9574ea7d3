// Stand-in for OpenNETCF (Compact Framework extension library): time zones over System.TimeZoneInfo.
// The zone is set for this program and the programs it starts (TZ), not for this machine.
using System;
using System.Collections;

namespace OpenNETCF.Win32
{
	public class TimeZoneInformation
	{
		public readonly TimeZoneInfo Zone;

		internal TimeZoneInformation(TimeZoneInfo zone)
		{
			Zone = zone;
		}
	}

	/// <summary>
	/// The time zones this machine knows, in the order TimeZoneInfo.GetSystemTimeZones gives.
	/// </summary>
	public class TimeZoneCollection
	{
		private readonly ArrayList list = new ArrayList();

		public void Initialize()
		{
			list.Clear();
			foreach (TimeZoneInfo z in TimeZoneInfo.GetSystemTimeZones())
				list.Add(new TimeZoneInformation(z));
		}

		public object this[int index]
		{
			get { return list[index]; }
		}
	}

	public static class DateTimeEx
	{
		public static void SetTimeZoneInformation(TimeZoneInformation tzi)
		{
			Environment.SetEnvironmentVariable("TZ", tzi.Zone.Id);
			TimeZoneInfo.ClearCachedData();
		}
	}
}
