// Stand-in for OpenNETCF (Compact Framework extension library): OpenNETCF.IO.StorageCard over System.IO.DriveInfo.
using System;
using System.IO;

namespace OpenNETCF.IO
{
	public static class StorageCard
	{
		public struct DiskFreeSpace
		{
			public long TotalBytes;
			public long TotalFreeBytes;
		}

		/// <summary>
		/// Sizes of the disk that holds the directory: the mounted drive with the longest root that
		/// starts its full path (CE backslashes read as this machine's separator).
		/// </summary>
		public static DiskFreeSpace GetDiskFreeSpace(string directory)
		{
			if (!Directory.Exists(directory))
				throw new DirectoryNotFoundException(directory);
			string full = Path.GetFullPath(directory.Replace('\\', Path.DirectorySeparatorChar));
			DriveInfo best = null;
			foreach (DriveInfo d in DriveInfo.GetDrives())
			{
				string root = d.RootDirectory.FullName;
				if (full.StartsWith(root) && (full.Length == root.Length || root.EndsWith("/") || full[root.Length] == Path.DirectorySeparatorChar)
					&& (best == null || root.Length > best.RootDirectory.FullName.Length))
					best = d;
			}
			if (best == null)
				throw new IOException("No disk for " + directory);
			DiskFreeSpace r = new DiskFreeSpace();
			r.TotalBytes = best.TotalSize;
			r.TotalFreeBytes = best.TotalFreeSpace;
			return r;
		}
	}
}
