/*
 * Startup sequence for the device. It hides the task bar and waits until the \Hard Disk folder
 * exists. It then opens COM3 asynchronously and sends a fixed series of strings. Next it makes
 * sure the project file exists, reads the project number from it and writes that number into the
 * registry device name. Finally it sets the time zone and daylight-saving flags and launches the
 * main program.
 */
using System;
using System.Threading;
using System.IO;
using COMport;
using SELVETIX;
using SysCore;

using OpenNETCF.Win32;
using OpenNETCF.Diagnostics;

namespace StarterPMT69M
{
	class Starter
	{
		static void Main(string[] args)
		{
			IntPtr h = wCE_Api.FindWindow("HHTaskBar", null);
			if(h!=IntPtr.Zero) wCE_Api.ShowWindow(h, wCE_Api.SW_HIDE);

			Form1 f = new Form1();
			StreamWriter st_out = null;
			StreamReader st_in = null;
			string prj_num = "8888888888";

			int counter = 0;
			COM_port com;
			try
			{
				f.Show();
				f.Refresh();
				// Polls once a second with no time limit, and the form's counter shows the seconds
				// waited.
				while(Directory.Exists("\\Hard Disk")==false)
				{
					Thread.Sleep(1000);
					counter++;
					f.lblCounter.Text=counter.ToString();
				}

				f.Close();
				
				// open serial port
				com = new COM_port();
				com.PortType = true; // asynch
				com.ErrorEvent += new ERROREventHandler(f.OnCOMPortExchangeError);
				// A failed open leaves com null, and the later null checks use that to skip every
				// transmission.
				if(com.Open("COM3:", 115200, 0)==false) com = null;
				
				if (com==null) f.label2.Text = "Порт СОМ3 error";
				else
				{
					int res = 0;
					// A nonzero result gets one retry, and the retry's result is not checked.
					res = com.Transmit("KITL device");
					if (res != 0)
					{	res = com.Transmit("KITL device");	}
					
					Thread.Sleep(200);
					
					res = com.Transmit("PMT69M");
					if (res != 0)
					{	res = com.Transmit("PMT69M");	}
				}

				Thread.Sleep(100);
				if(com!=null)
				{
					int r = com.Transmit("start");
					if(r!=0) com.Transmit("start");
				}

				// create default project name
				// and default number
				if(Directory.Exists("\\Hard Disk\\Projects")==false)
				{Directory.CreateDirectory("\\Hard Disk\\Projects\\");}
				if(File.Exists("\\Hard Disk\\Projects\\LastProjName.rmt")==false)
				{
					st_out = new StreamWriter(File.Create("\\Hard Disk\\Projects\\LastProjName.rmt"));
					st_out.WriteLine("Default project");
					st_out.WriteLine("70");
					st_out.WriteLine("[70]PMT69M");
					st_out.WriteLine("00001");
					st_out.WriteLine("2");
					st_out.WriteLine("7");
					st_out.WriteLine("10");
					st_out.WriteLine("0.00001");
					st_out.WriteLine("1");
					st_out.Flush();
					st_out.Close();
					st_out = null;
				}

				// read project number
				st_in = new StreamReader("\\Hard Disk\\Projects\\LastProjName.rmt");
				st_in.ReadLine();
				st_in.ReadLine();
				st_in.ReadLine();
				// The fourth line holds the project number. With the default file this is 00001,
				// which gives the device name PMT69MID00001.
				prj_num = st_in.ReadLine();
			}
			catch
			{}
			finally
			{
				if(st_out!=null){st_out.Flush(); st_out.Close();}
				if(st_in!=null)st_in.Close();
			}

			// write number to the Ident
			string key_name = "\\Ident";//every device have this key
			// Runs even when the try block failed, so prj_num can still hold its initial
			// 8888888888.
			RegistryKey reg_parm = Registry.LocalMachine.OpenSubKey(key_name, true);
			reg_parm.SetValue("Name", "PMT69MID"+prj_num);
			reg_parm.Close();

			// set time zone in device
			TimeZoneCollection list_zone = new TimeZoneCollection();
			list_zone.Initialize();
			DateTimeEx.SetTimeZoneInformation((TimeZoneInformation)list_zone[54]);

			// set time zone correcting
			RegistryKey t_corr = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Clock");
			t_corr.SetValue("AutoDST", 1);
			t_corr.SetValue("HomeDST", 1);
			t_corr.Close();

			// start main appliaction
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.FileName="\\Mounted Volume\\PMT69M.exe";
			// Main does not wait on the started process and returns right after launching it.
			Process pr = Process.Start(psi);
		}
	}
}
