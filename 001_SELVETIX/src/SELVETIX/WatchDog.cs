/*
 * A software watchdog for one device. SetTimer, PinTimer and StopTimer change flags under a lock
 * and send the matching text command over COM3 when that port exists. Periodic ProceedWatchDog
 * calls consume the pin, and a missed pin while active triggers a restart. The event-argument
 * classes at the end map a type code to a display colour.
 */
using System;

namespace SELVETIX
{
	public class WatchDogClass
	{
		public SELVETIX.Variables.DeviceVariables ParentDev;
		public bool Active;
		bool Pinned;

		public WatchDogClass(SELVETIX.Variables.DeviceVariables Device)
		{
			ParentDev=Device;
			Active=false;
			// Pinned starts true, so the first check after SetTimer does not fire.
			Pinned=true;
		}
		~WatchDogClass()
		{
		}

		public void SetTimer()
		{
			lock(this)
			{
				Active = true;
				if (ParentDev.COM3 != null)
				{
					ParentDev.COM3.Transmit("start");
				}
			}
		}

		public void PinTimer()
		{
			lock (this)
			{
				Pinned = true;
				if (ParentDev.COM3 != null)
				{
					ParentDev.COM3.Transmit("pin");
				}
			}
		}
		public void StopTimer()
		{
			lock(this)
			{
				Active = false;
				if (ParentDev.COM3 != null)
				{
					ParentDev.COM3.Transmit("stop");
				}
			}
		}
		/// <summary>
		/// For example, if the watchdog is active, one call clears Pinned. A second call with no
		/// PinTimer in between restarts the device while still holding the lock.
		/// </summary>
		public void ProceedWatchDog()
		{
			lock (this)
			{
				if (Active)
				{
					if (Pinned)
					{
						Pinned = false;
					}
					else
					{
						RestartDevice();
					}
				}
			}
		}
		public void RestartDevice()
		{
			Variables.Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(">> WatchDog сработал. Прибор перезагрузится через 10 сек.", 0));
			System.Threading.Thread.Sleep(3000);
			Reboot();
		}
		public void SilentReboot()
		{
			// The current screen is saved as the start screen, and the project is saved, before
			// rebooting.
			ParentDev.StartScreen = (byte)ParentDev.ActiveScreen;
			ParentDev.SaveProject(ParentDev.PrjName, false, false);
			Variables.Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("S-R", 0));
			System.Threading.Thread.Sleep(3000);
			Reboot();
		}
		public void Reboot()
		{
			// The UI timer and worker threads are stopped and the database loops are flagged to
			// quit before the screen goes off. After "reload" is sent, the thread blocks for 100
			// seconds.
			MainForm.MForm.TimerEnableFlag = false;
			Threads.StopThreads_fast();
			ParentDev.DataBase.BreakFlag = true;
			ParentDev.DataBase.AbortFlag = true;
			ParentDev.DataBase.StopCopy = true;
			Threads.StopThreads();
			ParentDev.OffScreen();

			System.Threading.Thread.Sleep(5000);
			if (ParentDev.COM3 != null)
			{
				ParentDev.COM3.Transmit("reload");
			}
			System.Threading.Thread.Sleep(100000);
		}
	}
	public class GCcounter
	{
		/// <summary>
		/// Static, so each new instance resets the shared count to zero.
		/// </summary>
		public static long Count;
		public GCcounter()
		{
			Count=0;
		}
		~GCcounter ()
		{
		}
	}
	#region Events
	public class ErrorEventArgs : EventArgs
	{
		public string ErrorParcel;
		public int ErrorType;
		public System.Drawing.Color color;
		public ErrorEventArgs(string ErrorParcel, int ErrorType)
		{
			this.ErrorParcel = ErrorParcel;
			this.ErrorType = ErrorType;
			// Types 1–3 choose a colour, and any other value gives black.
			switch(ErrorType)
			{
				case 1:
					this.color=System.Drawing.Color.Red;
					break;
				case 2:
					this.color=System.Drawing.Color.Chocolate;
					break;
				case 3:
					this.color=System.Drawing.Color.BlueViolet;
					break;
				default:
					this.color=System.Drawing.Color.Black;
					break;
			}
		}
	}
	public class EVENTEventArgs : EventArgs
	{
		public string EVENTParcel;
		public int EVENTType;
		public System.Drawing.Color color;
		public EVENTEventArgs(string EVENTParcel, int EVENTType)
		{
			this.EVENTParcel = EVENTParcel;
			this.EVENTType = EVENTType;
			// Types 1–8 choose a colour, and any other value gives black.
			switch(EVENTType)
			{
				case 1:
					this.color=System.Drawing.Color.Orange;
					break;
				case 2:
					this.color=System.Drawing.Color.MediumBlue;
					break;
				case 3:
					this.color=System.Drawing.Color.Red;
					break;
				case 4:
					this.color=System.Drawing.Color.Green;
					break;
				case 5:
					this.color=System.Drawing.Color.Gold;
					break;
				case 6:
					this.color=System.Drawing.Color.Brown;
					break;
				case 7:
					this.color=System.Drawing.Color.DarkViolet;
					break;
				case 8:
					this.color=System.Drawing.Color.MediumSlateBlue;
					break;
				default:
					this.color=System.Drawing.Color.Black;
					break;
			}
		}
	}
	#endregion
}
