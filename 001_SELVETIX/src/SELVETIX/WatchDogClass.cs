/*
 * Runs a watchdog check and sends its commands over the device's COM3 port when COM3 exists. While
 * Active, each ProceedWatchDog call needs a PinTimer call since the previous check, or the device
 * is rebooted. Reboot stops the timer and threads, halts database work, turns the screen off,
 * sends WD_RELOAD, and then blocks. All flag changes happen under a lock on the instance.
 */
using System.Threading;
using SELVETIX.Variables;



namespace SELVETIX
{
    public class WatchDogClass
    {
        // Контроллер сторожевого таймера.
        public DeviceVariables ParentDev;

        public bool Active;

        private bool Pinned;

        public void SetTimer()
        {
            lock (this)
            {
                Active = true;
                if (ParentDev.COM3 != null) ParentDev.COM3.Transmit("WD_START");
            }
        }

        public void PinTimer()
        {
            lock (this)
            {
                Pinned = true;
                if (ParentDev.COM3 != null) ParentDev.COM3.Transmit("WD_pin");
            }

        }
        public void StopTimer()
        {
            lock (this)
            {
                Active = false;
                if (ParentDev.COM3 != null) ParentDev.COM3.Transmit("WD_STOP");
            }

        }
        /// <summary>
        /// Each check consumes the pin. Pinned starts true, so the first check after SetTimer
        /// passes.
        /// </summary>
        public void ProceedWatchDog()
        {
            lock (this)
            {
                if (Active == true)
                {
                    if (Pinned == true) Pinned = false;
                    else RestartDevice();
                }
            }
        }
        public void RestartDevice()
        {
            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(">> WatchDog сработал. Прибор перезагрузится через 10 сек.", 0)); Thread.Sleep(3000);
            Reboot();
        }

        public void SilentReboot()
        {
            // Saves the active screen as the start screen, and the project, before rebooting.
            ParentDev.StartScreen = (byte)ParentDev.ActiveScreen;
            ParentDev.SaveProject(ParentDev.PrjName, false,false);
            
            Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("S-R", 0)); Thread.Sleep(3000);
            Reboot();
        }
        public void Reboot()
        {
            // Order matters: timers and threads stop, and database loops are flagged to break,
            // before the reload command is sent.
            MainForm.MForm.TimerEnableFlag = false;
            Threads.StopThreads_fast();
            ParentDev.DataBase.BreakFlag = true;
            ParentDev.DataBase.AbortFlag = true;
            ParentDev.DataBase.StopCopy = true;
            Threads.StopThreads();

            ParentDev.OffScreen();
        Thread.Sleep(5000);
            if (ParentDev.COM3 != null) ParentDev.COM3.Transmit("WD_RELOAD");
            // The calling thread stays blocked for 100 seconds after sending the command.
            Thread.Sleep(100000);
        }

        public WatchDogClass(DeviceVariables Device)
        {
            ParentDev = Device;
            Active = false;
            Pinned = true;
        }

        ~WatchDogClass()
        {

        }
    }
}
