/*
 * Startup launcher for a Windows CE device. It hides the taskbar, makes sure a last-project file
 * exists on the second storage card, and reads the fourth line of that file as a suffix for the
 * device name in the registry. It then sets both daylight-saving values under the clock key to 1
 * and starts the main application from the first storage card.
 */
using System;
using System.IO;
using OpenNETCF.Win32;
using OpenNETCF.Diagnostics;
using SysCore;

namespace StarterPMT69M
{
	class ProjectStarter
	{
		
		static void Main(string[] args)
		{
            IntPtr taskBar = wCE_Api.FindWindow("HHTaskBar", null);
            if (taskBar != IntPtr.Zero)
            {
                wCE_Api.ShowWindow(taskBar, wCE_Api.SW_HIDE);
            }
            // This value stays as the suffix if creating or reading the file throws, because the
            // empty catch swallows the exception.
            string ver = "8888888888";
            StreamWriter sw = null;
            StreamReader sr = null;
            try
            {
                if (!Directory.Exists("\\Storage Card2\\Projects"))
                {
                    Directory.CreateDirectory("\\Storage Card2\\Projects\\");
                }
                // On first run the missing file gets nine default lines. Only the fourth line is
                // read back below, so that line becomes the suffix.
                if (!File.Exists("\\Storage Card2\\Projects\\LastProjName.rmt"))
                {
                    sw = new StreamWriter(File.Create("\\Storage Card2\\Projects\\LastProjName.rmt"));
                    sw.WriteLine("Default project");
                    sw.WriteLine("46");
                    sw.WriteLine("[46]PMT59");
                    sw.WriteLine("0000001");
                    sw.WriteLine("2");
                    sw.WriteLine("7");
                    sw.WriteLine("120");
                    sw.WriteLine("0.00001");
                    sw.WriteLine("1");
                    sw.Flush();
                    sw.Close();
                    sw = null;
                }
                sr = new StreamReader("\\Storage Card2\\Projects\\LastProjName.rmt");
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();
                ver = sr.ReadLine();
             }
            catch
            {
            }
            finally
            {
                // sw is non-null here only if writing threw before it was reset, so the writer is
                // still closed.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
                if (sr != null)
                {
                    sr.Close();
                }
            }

            string KeyName = "\\Ident";
            //Opening the subkey  
            RegistryKey rk = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(KeyName, true);

            //Setting the value under the subkey previously opened.  
            rk.SetValue("Name", "PMT59ID" + ver);
            rk.Close();
			
			RegistryKey srk = OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Clock");
			srk.SetValue("AutoDST",1);
			srk.SetValue("HomeDST",1);
			srk.Close();

            OpenNETCF.Diagnostics.ProcessStartInfo pi = new ProcessStartInfo();
			pi.FileName="\\Storage Card\\PMT59.exe";
			OpenNETCF.Diagnostics.Process.Start(pi);
			
		}
	}
}
