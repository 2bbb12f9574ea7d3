// Stand-in for OpenNETCF (Compact Framework extension library): OpenNETCF.Diagnostics over System.Diagnostics.Process.
// CE paths ("\\Storage Card\\PMT59.exe") are read with this machine's separator; a .NET exe is started under mono.
using System;
using System.IO;

namespace OpenNETCF.Diagnostics
{
	public class ProcessStartInfo
	{
		public string FileName;
	}

	public class Process
	{
		private readonly System.Diagnostics.Process process;

		private Process(System.Diagnostics.Process process)
		{
			this.process = process;
		}

		public static Process Start(ProcessStartInfo info)
		{
			string file = info.FileName.Replace('\\', Path.DirectorySeparatorChar);
			System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(file);
			psi.UseShellExecute = false;
			if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && Path.DirectorySeparatorChar == '/')
			{
				psi.FileName = "mono";
				psi.Arguments = "\"" + file.Replace("\"", "\\\"") + "\"";
			}
			return new Process(System.Diagnostics.Process.Start(psi));
		}
	}
}
