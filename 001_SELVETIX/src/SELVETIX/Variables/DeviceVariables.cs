using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using HookKbdDLL;
using OpenNETCF.IO;
using OpenNETCF.Win32;

namespace SELVETIX.Variables
{
    public partial class DeviceVariables : NamesClass
    {
        public UserActivityHook Hook;

        public EthernetClass NetAdapter;

        public WatchDogClass WatchDog;

        public bool SilentBoot;

        public bool LowPower;

        public bool DeviceName_New;

        public byte KbdHook;

        public byte Language;

        [NonSerialized]
        private bool prChanValEmul;

        private bool prPenUstValEmul;

        public int PenEmulIndex;

        public int UstEmulIndex;

        public byte StartScreen;

        public int ActiveScreen;

        public int TypeOfScreenData;

        public bool TypeOfScreenData_new;

        public bool PrjName_New;

        public bool LowMemory;

        public bool pEndOfMemory;

        public long SystemSize;

        public byte ScreenScroll;

        public byte ScrSaveOnEvent;

        public DPenClass EventObject;

        public byte ScrSaveOnTime;

        public byte ArhiveNETCopyEnable;

        public byte CompressDataEnable;

        private bool tRegOnLine;

        public byte DataConstSave;

        public byte DataButtonSave;

        public bool NeedToButtonSave;

        public byte DataAlarmSave;

        public byte DataTimeSave;

        private bool tRegOnLineF;

        public bool RegFastOn;

        public byte DataAlarmSaveF;

        public bool AlarmFastSave;

        public byte DataTimeSaveF;

        public COM_port COM;

        public COM_port oCOM;

        public COM_port COM3;

        public byte OutCOM_Parity;

        public byte OutCOM_StopBits;

        public ProtocolType OutCOM_Protocol;

        public byte ExtDevEn;

        public bool NeedToScreenRedrawByCOMPort;

        private byte ParSection;

        public bool NeedToSaveParameters;

        public bool NewIpAddr;

        public GPIO_PORT.GPIO DevGPIO;

        private ArrayList TmpScreen;

        [NonSerialized]
        private int OldActiveScreen;

        public byte FindState;

        public bool StopFind;

        public byte ShowMessageFlag;

        public byte Addr;

        private bool bOk;

        public bool ITsLoadPrjNow;

        public byte MDPointer;

        public byte ChanPointer;

        public byte PenPointer;

#if false
        public DB.BD DataBase;

        public TimeSpan dTime;

        public DateTime rNow_Time;

        public byte Type;

        public string DeviceType;

        public string ZavNumber;

        private byte DevAddr;

        private string pPrjName;

        public long TotalBytes;

        public long FreeBytes;

        public byte SWtime;

        public byte WaitTime;

        public bool ScreenSaverState;

        public byte ScreenBrightLevel;

        private DateTime TimeToOff;

        public byte BlockLength;

        public double Precision;

        public TimeSpan onTime;

        public TimeSpan offTime;

        public byte DataAlarmSaveMode;

        public TimeSpan onTimeF;

        public TimeSpan offTimeF;

        public TimeSpan PredTimeF;

        public TimeSpan PostTimeF;

        public byte OutCOM_BaudRate;

        public byte SlotCount;

        public byte MinAddrSearch;

        public byte MaxAddrSearch;

        public byte ErrMissingCount;

        public ArrayList Periferals;

        public ArrayList Pen;

        public ArrayList Event;

        public ArrayList Screen;
#endif

        /// <summary>
        /// Current device time, the system clock plus the correction offset dTime, guarded so it
        /// never returns a time earlier than the previous reading except after a 30 to 62 minute
        /// step back.
        /// </summary>
        public DateTime Now_Time
        {
            get
            {
                lock (this)
                {
                    try
                    {
                        DateTime rNow_Time = Menu.Time.GetDateTime();
                        rNow_Time = rNow_Time.Add(this.dTime);
                        // The clock reading is compared with the last value returned, so callers
                        // never see time go backwards by a small step; a backward jump of up to 30
                        // minutes is held at the previous value until the clock catches up.
                        if (rNow_Time < this.rNow_Time)
                        {
                            TimeSpan timeSpan = this.rNow_Time.Subtract(rNow_Time);
                            // Backward jumps between 30 and 62 minutes are accepted as they are,
                            // which lets an hour-sized daylight-saving change through without
                            // correction.
                            if (timeSpan.TotalMinutes > 30.0)
                            {
                                // A backward jump over 62 minutes is treated as a clock fault: the
                                // difference plus one second is added to the offset, so later
                                // readings continue from the last value. Example: last 12:00:00,
                                // clock reads 10:00:00, the offset grows by 2:00:01 and this read
                                // returns 12:00:00.
                                if (timeSpan.TotalMinutes > 62.0)
                                {
                                    // The extra second keeps the next reading strictly ahead of
                                    // the last returned value, so it is not caught again as a
                                    // backward step.
                                    this.dTime = this.dTime.Add(timeSpan.Add(new TimeSpan(0, 0, 1)));
                                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(">>Скорректирован скачок времени: " + this.rNow_Time.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + this.rNow_Time.ToString("T", DateTimeFormatInfo.InvariantInfo) + " -> " + rNow_Time.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + rNow_Time.ToString("T", DateTimeFormatInfo.InvariantInfo), 0));
                                    // Only this read is moved forward by the jump; the stored
                                    // offset already carries the extra second for later reads.
                                    rNow_Time = rNow_Time.Add(timeSpan);
                                }
                                this.rNow_Time = rNow_Time;
                            }
                        }
                        else
                        {
                            this.rNow_Time = rNow_Time;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On a clock read failure the last returned time is kept, so callers get a
                        // stale value rather than an exception.
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка получения системного времени: " + ex.Message, 0));
                    }
                }
                return this.rNow_Time;
            }
        }

        /// <summary>
        /// Setting the time explicitly discards any accumulated jump correction, so the new value
        /// becomes the reference for later jump checks.
        /// </summary>
        public void Set_Time(DateTime rNow_Time)
        {
            lock (this)
            {
                this.rNow_Time = rNow_Time;
                this.dTime = new TimeSpan(0L);
            }
        }

        public string DeviceName
        {
            get
            {
                return base.Name;
            }
            set
            {
                // DeviceName_New is raised only on a real change, so assigning the same name does
                // not trigger whatever acts on that flag.
                if (base.Name != value)
                {
                    this.DeviceName_New = true;
                    base.Set_Name(value);
                }
            }
        }

        public void Set_DeviceName(string val)
        {
            // An empty name is ignored and the current name is kept.
            if (val.Length > 0)
            {
                this.DeviceName = val;
            }
        }

        public void Set_Type(string val)
        {
            byte have_simb = 0;
            int result = 0;
            result = this.StrToInt(val, out have_simb);
            // Accepted range is 1 to 254 with no stray characters; other input leaves Type
            // unchanged.
            if (result > 0 && result < 255 && have_simb == 0)
            {
                this.Type = (byte)result;
            }
        }

        public void Set_DeviceType(string val)
        {
            this.DeviceType = val;
        }

        public string Get_DeviceType()
        {
            return this.DeviceType;
        }

        public void Set_ZavNumber(string val)
        {
            this.ZavNumber = val;
        }

        public string Get_ZavNumber()
        {
            return this.ZavNumber;
        }

        public void Set_DevAddr(string val)
        {
            byte have_simb = 0;
            int result = 0;
            result = this.StrToInt(val, out have_simb);
            // Network addresses 1 to 240 are accepted; the change is logged with old and new
            // values before the field is updated, so the log shows the previous address.
            if (result > 0 && result < 241 && have_simb == 0)
            {
                Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Изменён сетевой адрес прибора: " + this.DevAddr.ToString() + " >> " + result.ToString(), 0));
                this.DevAddr = (byte)result;
            }
        }

        public string Get_DevAddr()
        {
            return this.DevAddr.ToString();
        }

        /// <summary>
        /// Unlike Set_DevAddr, this setter neither checks range nor logs the change.
        /// </summary>
        public byte DevAddress
        {
            get
            {
                return this.DevAddr;
            }
            set
            {
                this.DevAddr = value;
            }
        }

        public void Set_KbdHook(byte val)
        {
            if (val != this.KbdHook)
            {
                // The value is limited to the last index of OnOff so Get_strKbdHook can index that
                // array without going out of range.
                if (val >= Constants_Enums.OnOff.Length)
                {
                    val = (byte)(Constants_Enums.OnOff.Length - 1);
                }
                // The hook is started or stopped before the new value is stored; the call is
                // skipped when the value does not change.
                if (val > 0)
                {
                    this.Hook.Start();
                }
                else
                {
                    this.Hook.Stop();
                }
                this.KbdHook = val;
            }
        }

        public byte Get_KbdHook()
        {
            return this.KbdHook;
        }

        public string Get_strKbdHook()
        {
            return Constants_Enums.OnOff[(int)this.KbdHook];
        }

        public void Set_Language(byte val)
        {
            // Only values 0 and 1 are kept; anything larger becomes 1.
            if (val > 1)
            {
                val = 1;
            }
            this.Language = val;
        }

        public byte Get_Language()
        {
            return this.Language;
        }

        public bool ChanValEmul
        {
            get
            {
                return this.prChanValEmul;
            }
            set
            {
                if (value)
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Включен режим эмуляции значений каналов", 0));
                }
                else
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Выключен режим эмуляции значений каналов", 0));
                }
                this.prChanValEmul = value;
            }
        }

        public bool PenUstValEmul
        {
            get
            {
                return this.prPenUstValEmul;
            }
            set
            {
                if (value)
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Включен режим тестирования уставок", 0));
                }
                else
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Выключен режим тестирования уставок", 0));
                }
                this.prPenUstValEmul = value;
            }
        }

        public void Set_StartScreen(byte val)
        {
            // With no screens the stored start screen is left as it is; otherwise the index is
            // limited to the last screen.
            if (this.Screen.Count == 0)
            {
                return;
            }
            if (val >= this.Screen.Count)
            {
                val = (byte)(this.Screen.Count - 1);
            }
            this.StartScreen = val;
        }

        public byte Get_StartScreen()
        {
            return this.StartScreen;
        }

        public string Getstr_StartScreen()
        {
            // A start screen index beyond the list, possible after screens are removed, is shown
            // as "Нет" instead of failing.
            if ((int)this.StartScreen < this.Screen.Count)
            {
                ScreenClass screenClass = this.Screen[(int)this.StartScreen] as ScreenClass;
                return screenClass.Name;
            }
            return "Нет";
        }

        public void Set_ActiveScreen(byte val)
        {
            if (this.Screen.Count == 0)
            {
                return;
            }
            if (val >= this.Screen.Count)
            {
                val = (byte)(this.Screen.Count - 1);
            }
            this.ActiveScreen = (int)val;
        }

        public byte Get_ActiveScreen()
        {
            return (byte)this.ActiveScreen;
        }

        /// <summary>
        /// The index is limited to the last entry of TypeOfScreenDataList; the archive panel is
        /// shown for every value except 0, and this runs even when the value is unchanged.
        /// </summary>
        public void Set_TypeOfScreenData(byte val)
        {
            if ((int)val >= Constants_Enums.TypeOfScreenDataList.Length)
            {
                val = (byte)(Constants_Enums.TypeOfScreenDataList.Length - 1);
            }
            if (this.TypeOfScreenData != (int)val)
            {
                this.TypeOfScreenData = (int)val;
                this.TypeOfScreenData_new = true;
            }
            if (this.TypeOfScreenData == 0)
            {
                MainForm.MForm.ArhivPnl.Visible = false;
                return;
            }
            MainForm.MForm.ArhivPnl.Visible = true;
        }

        public byte Get_TypeOfScreenData()
        {
            return (byte)this.TypeOfScreenData;
        }

        public string PrjName
        {
            get
            {
                return this.pPrjName;
            }
            set
            {
                if (value != this.pPrjName)
                {
                    this.pPrjName = value;
                    this.PrjName_New = true;
                }
            }
        }

        public bool EndOfMemory
        {
            get
            {
                return this.pEndOfMemory;
            }
            set
            {
                // Events are logged only on a change of state, so repeated assignments do not
                // flood the log.
                if (value != this.pEndOfMemory)
                {
                    this.pEndOfMemory = value;
                    if (value)
                    {
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("==== Критическое заполнение памяти. Регистрация приостановлена.", 0));
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("==== Выполните удаление старых архивов/конфигураций.", 0));
                        return;
                    }
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Память освобождена после критического заполнения", 0));
                }
            }
        }

        /// <summary>
        /// Reads total and free space of the storage directory under the database lock; returns
        /// false and keeps the previous sizes if the query throws.
        /// </summary>
        public bool Get_StorageSize()
        {
            bool result;
            try
            {
                lock (this.DataBase)
                {
                    StorageCard.DiskFreeSpace diskFreeSpace = StorageCard.GetDiskFreeSpace(Constants_Enums.StorageDir);
                    this.TotalBytes = diskFreeSpace.TotalBytes;
                    this.FreeBytes = diskFreeSpace.TotalFreeBytes;
                }
            }
            catch
            {
                result = false;
                return result;
            }
            return true;
        }

        public void Set_ScreenScroll(byte val)
        {
            // Out-of-range values fall back to 0, not to the last entry as most other setters do.
            if ((int)val >= Constants_Enums.ScreenScroll.Length)
            {
                val = 0;
            }
            this.ScreenScroll = val;
        }

        public byte Get_ScreenScroll()
        {
            return this.ScreenScroll;
        }

        public string Getstr_ScreenScroll()
        {
            return Constants_Enums.ScreenScroll[(int)this.ScreenScroll];
        }

        /// <summary>
        /// The value is limited to OnOff; out-of-range input becomes 0. On a change, the
        /// daylight-saving registry keys, the display rotation angle and the clock daylight mode
        /// are written together: 0 gives DST off and angle 0, any other value gives DST on and
        /// angle 90.
        /// </summary>
        public void Set_SWtime(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = 0;
            }
            if ((int)this.SWtime != (int)val)
            {
                this.SWtime = val;
                if (val == 0)
                {
                    RegistryKey registryKey = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Clock");
                    registryKey.SetValue("AutoDST", 0);
                    registryKey.SetValue("HomeDST", 0);
                    registryKey.Close();
                    registryKey = Registry.LocalMachine.CreateSubKey("System\\GDI\\Rotation");
                    registryKey.SetValue("Angle", 0);
                    registryKey.Close();
                    Menu.Time.SetDaylightTime(0u);
                    return;
                }
                RegistryKey registryKey2 = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Clock");
                registryKey2.SetValue("AutoDST", 1);
                registryKey2.SetValue("HomeDST", 1);
                registryKey2.Close();
                registryKey2 = Registry.LocalMachine.CreateSubKey("System\\GDI\\Rotation");
                registryKey2.SetValue("Angle", 90);
                registryKey2.Close();
                Menu.Time.SetDaylightTime(1u);
            }
        }

        public byte Get_SWtime()
        {
            return this.SWtime;
        }

        public string Getstr_SWtime()
        {
            return Constants_Enums.OnOff[(int)this.SWtime];
        }

        public void Set_ScrSaveOnEvent(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            this.ScrSaveOnEvent = val;
        }

        public byte Get_ScrSaveOnEvent()
        {
            return this.ScrSaveOnEvent;
        }

        public string Get_strScrSaveOnEvent()
        {
            return Constants_Enums.OnOff[(int)this.ScrSaveOnEvent];
        }

        public void AddEventObject(int i, int j)
        {
            int index = -1;
            lock (this)
            {
                // Negative indices leave the current event object unchanged. Only the part of the
                // name after the first '|' is kept, and only when text follows it.
                if (j >= 0 && i >= 0)
                {
                    this.EventObject = new DPenClass(i, j, this);
                    index = this.EventObject.Name.IndexOf('|');
                    if (index != -1 && index + 1 < this.EventObject.Name.Length)
                    {
                        this.EventObject.Name = this.EventObject.Name.Substring(index + 1);
                    }
                }
            }
        }

        public string Get_strEventObject()
        {
            if (this.EventObject != null)
            {
                return this.EventObject.Name;
            }
            return "";
        }

        public void Set_ScrSaveOnTime(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            this.ScrSaveOnTime = val;
        }

        public byte Get_ScrSaveOnTime()
        {
            return this.ScrSaveOnTime;
        }

        public string Get_strScrSaveOnTime()
        {
            return Constants_Enums.OnOff[(int)this.ScrSaveOnTime];
        }

        public void Set_WaitTime(string val)
        {
            byte have_simb = 0;
            byte result = 0;
            result = this.StrToByte(val, out have_simb);
            // Waiting time is accepted from 1 to 60 and is used as minutes in KeyWasPressed.
            if (result >= 1 && result < 61 && have_simb == 0)
            {
                this.WaitTime = result;
            }
        }

        public string Get_strWaitTime()
        {
            return this.WaitTime.ToString();
        }

        /// <summary>
        /// Moves the screen saver deadline to the current device time plus WaitTime minutes.
        /// </summary>
        public void KeyWasPressed()
        {
            lock (this)
            {
                this.TimeToOff = this.Now_Time.AddMinutes((double)this.WaitTime);
            }
        }

        /// <summary>
        /// Decides whether the screen should be lit: always in menu mode, always when both screen
        /// saver modes are off, while the event object value is above zero in event mode, or until
        /// TimeToOff in timed mode.
        /// </summary>
        public void ScreenSaverRefresh()
        {
            bool state = false;
            lock (this)
            {
                if (!MainForm.MForm.MenuMode)
                {
                    if (this.ScrSaveOnEvent == 0 && this.ScrSaveOnTime == 0)
                    {
                        state = true;
                    }
                    if (this.ScrSaveOnEvent == 1 && this.EventObject != null && this.EventObject.GetNamesObject() != null && (double)this.EventObject.GetNamesObject().pValue > 0.0)
                    {
                        state = true;
                    }
                    if (!state && this.ScrSaveOnTime == 1 && this.TimeToOff > this.Now_Time)
                    {
                        state = true;
                    }
                }
                else
                {
                    state = true;
                }
                // Backlight commands are sent only when the state changes, and only when oCOM
                // exists.
                if (this.ScreenSaverState != state)
                {
                    this.ScreenSaverState = state;
                    if (this.oCOM != null)
                    {
                        if (state)
                        {
                            this.FireScreen();
                        }
                        else
                        {
                            this.OffScreen();
                        }
                    }
                }
            }
        }

        public void FireScreen()
        {
            if (this.oCOM != null)
            {
                this.oCOM.Set_DTR();
            }
            // A brightness outside 1 to 9 is reset to 9 before sending, so the command is always
            // LIGHT_1 to LIGHT_9.
            if (this.ScreenBrightLevel < 1 || this.ScreenBrightLevel > 9)
            {
                this.ScreenBrightLevel = 9;
            }
            if (this.COM3 != null)
            {
                this.COM3.Transmit("LIGHT_" + this.ScreenBrightLevel.ToString());
            }
        }

        public void OffScreen()
        {
            if (this.oCOM != null)
            {
                this.oCOM.Clr_DTR();
            }
            if (this.COM3 != null)
            {
                this.COM3.Transmit("LIGHT_0");
            }
        }

        public void Set_BlockLength(string val)
        {
            byte have_simb = 0;
            byte converted_val = 0;
            converted_val = this.StrToByte(val, out have_simb);
            // Values below 60 are raised to 60, so the stored block length is never less than 60.
            if (converted_val < 60)
            {
                converted_val = 60;
            }
            if (have_simb == 0)
            {
                this.BlockLength = converted_val;
            }
        }

        public void Set_Precision(string val)
        {
            byte have_simb = 0;
            double converted_val = 0.0;
            converted_val = this.StrToFloat(val, out have_simb);
            // Precision is accepted only strictly between 0 and 1.
            if (converted_val > 0.0 && converted_val < 1.0 && have_simb == 0)
            {
                this.Precision = converted_val;
            }
        }

        public void Set_CompressDataEnable(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            this.CompressDataEnable = val;
        }

        public byte Get_CompressDataEnable()
        {
            return this.CompressDataEnable;
        }

        public bool RegOnLine
        {
            get
            {
                return this.tRegOnLine;
            }
            set
            {
                if (this.tRegOnLine != value)
                {
                    if (value)
                    {
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Включена типовая регистрация", 0));
                    }
                    else
                    {
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Выключена типовая регистрация", 0));
                    }
                    // During a silent boot the marker records are not added to the pen buffers.
                    if (!this.SilentBoot)
                    {
                        lock (this.Pen.SyncRoot)
                        {
                            foreach (PenClass penClass in this.Pen)
                            {
                                lock (penClass.arDB.SyncRoot)
                                {
                                    // Each pen buffer gets a marker record at the switch time,
                                    // then is cut to its newest 300 entries.
                                    penClass.arDB.Add(new DB.PenData(this.Now_Time, -11111.0, 191));
                                    while (penClass.arDB.Count > 300)
                                    {
                                        penClass.arDB.RemoveAt(0);
                                    }
                                    penClass.arDB.TrimToSize();
                                }
                            }
                        }
                    }
                    this.tRegOnLine = value;
                }
            }
        }

        public void Set_DataConstSave(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            // Constant recording excludes the button, alarm and time modes; switching it on clears
            // all three.
            if (val > 0)
            {
                this.DataButtonSave = 0;
                this.DataAlarmSave = 0;
                this.DataTimeSave = 0;
            }
            this.DataConstSave = val;
        }

        public byte Get_DataConstSave()
        {
            return this.DataConstSave;
        }

        public string Get_strDataConstSave()
        {
            return Constants_Enums.OnOff[(int)this.DataConstSave];
        }

        public void Set_DataButtonSave(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            // The button, alarm and time modes each turn constant recording off. A change of the
            // button mode also clears any pending button save request.
            if (val > 0)
            {
                this.DataConstSave = 0;
            }
            if (val != this.DataButtonSave)
            {
                this.NeedToButtonSave = false;
                this.DataButtonSave = val;
            }
        }

        public byte Get_DataButtonSave()
        {
            return this.DataButtonSave;
        }

        public string Get_strDataButtonSave()
        {
            return Constants_Enums.OnOff[(int)this.DataButtonSave];
        }

        public bool ALARM
        {
            get
            {
                // True only when the first event in the list is active; false with an empty list.
                return this.Event.Count > 0 && ((EventClass)this.Event[0]).Event;
            }
        }

        public void Set_DataAlarmSave(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            if (val > 0)
            {
                this.DataConstSave = 0;
            }
            this.DataAlarmSave = val;
        }

        public byte Get_DataAlarmSave()
        {
            return this.DataAlarmSave;
        }

        public string Get_strDataAlarmSave()
        {
            return Constants_Enums.OnOff[(int)this.DataAlarmSave];
        }

        public void Set_DataTimeSave(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            if (val > 0)
            {
                this.DataConstSave = 0;
            }
            this.DataTimeSave = val;
        }

        public byte Get_DataTimeSave()
        {
            return this.DataTimeSave;
        }

        public string Get_strDataTimeSave()
        {
            return Constants_Enums.OnOff[(int)this.DataTimeSave];
        }

        public void Set_onTime(TimeSpan val)
        {
            this.onTime = val;
        }

        public TimeSpan Get_onTime()
        {
            return this.onTime;
        }

        public string Get_stronTime()
        {
            return this.onTime.ToString();
        }

        public void Set_offTime(TimeSpan val)
        {
            this.offTime = val;
        }

        public TimeSpan Get_offTime()
        {
            return this.offTime;
        }

        public string Get_stroffTime()
        {
            return this.offTime.ToString();
        }

        public bool RegOnLineF
        {
            get
            {
                return this.tRegOnLineF;
            }
            set
            {
                if (this.tRegOnLineF != value)
                {
                    if (value)
                    {
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Включена ускоренная регистрация", 0));
                    }
                    else
                    {
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Выключена ускоренная регистрация", 0));
                    }
                    this.tRegOnLineF = value;
                    // RegFastOn follows the fast recording state whenever it changes.
                    this.RegFastOn = this.tRegOnLineF;
                }
            }
        }

        public void Set_DataAlarmSaveF(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            this.DataAlarmSaveF = val;
        }

        public byte Get_DataAlarmSaveF()
        {
            return this.DataAlarmSaveF;
        }

        public string Get_strDataAlarmSaveF()
        {
            return Constants_Enums.OnOff[(int)this.DataAlarmSaveF];
        }

        public void Set_DataAlarmSaveMode(byte val)
        {
            if (val >= Constants_Enums.DataAlarmSaveMode.Length)
            {
                val = (byte)(Constants_Enums.DataAlarmSaveMode.Length - 1);
            }
            this.DataAlarmSaveMode = val;
        }

        public byte Get_DataAlarmSaveMode()
        {
            return this.DataAlarmSaveMode;
        }

        public string Get_strDataAlarmSaveMode()
        {
            return Constants_Enums.DataAlarmSaveMode[(int)this.DataAlarmSaveMode];
        }

        /// <summary>
        /// Fast recording alarm window. In mode 0 it lasts PostTimeF from the event start; in other
        /// modes it lasts while the event is active and for PostTimeF after it ends. Event times
        /// that lie in the future, for example after a clock correction, are pulled back to now
        /// first.
        /// </summary>
        public bool ALARMfast
        {
            get
            {
                if (this.Event.Count > 0)
                {
                    EventClass eventClass = (EventClass)this.Event[0];
                    DateTime now_Time = this.Now_Time;
                    if (this.DataAlarmSaveMode == 0)
                    {
                        if (eventClass.onEvent > now_Time)
                        {
                            eventClass.onEvent = now_Time;
                        }
                        DateTime dateTime = eventClass.onEvent.Add(this.PostTimeF);
                        if (dateTime.CompareTo(now_Time) >= 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (eventClass.Event)
                        {
                            return true;
                        }
                        if (eventClass.offEvent > now_Time)
                        {
                            eventClass.offEvent = now_Time;
                        }
                        DateTime dateTime = eventClass.offEvent.Add(this.PostTimeF);
                        if (dateTime.CompareTo(now_Time) >= 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public void Set_DataTimeSaveF(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
            {
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            }
            this.DataTimeSaveF = val;
        }

        public byte Get_DataTimeSaveF()
        {
            return this.DataTimeSaveF;
        }

        public string Get_strDataTimeSaveF()
        {
            return Constants_Enums.OnOff[(int)this.DataTimeSaveF];
        }

        public void Set_onTimeF(TimeSpan val)
        {
            this.onTimeF = val;
        }

        public TimeSpan Get_onTimeF()
        {
            return this.onTimeF;
        }

        public string Get_stronTimeF()
        {
            return this.onTimeF.ToString();
        }

        public void Set_offTimeF(TimeSpan val)
        {
            this.offTimeF = val;
        }

        public TimeSpan Get_offTimeF()
        {
            return this.offTimeF;
        }

        public string Get_stroffTimeF()
        {
            return this.offTimeF.ToString();
        }

        public void Set_PredTimeF(TimeSpan val)
        {
            // The pre-trigger time is held between 3 and 30 minutes; 45 minutes becomes 30 and 1
            // minute becomes 3.
            if (val.TotalMinutes > 30.0)
            {
                val = new TimeSpan(0, 30, 0);
            }
            if (val.TotalMinutes < 3.0)
            {
                val = new TimeSpan(0, 3, 0);
            }
            this.PredTimeF = val;
        }

        public TimeSpan Get_PredTimeF()
        {
            return this.PredTimeF;
        }

        public string Get_strPredTimeF()
        {
            return this.PredTimeF.ToString();
        }

        public void Set_PostTimeF(TimeSpan val)
        {
            this.PostTimeF = val;
        }

        public TimeSpan Get_PostTimeF()
        {
            return this.PostTimeF;
        }

        public string Get_strPostTimeF()
        {
            return this.PostTimeF.ToString();
        }

        public void Set_OutCOM_BaudRate(byte val)
        {
            if (val >= Constants_Enums.ComSpeedArray.Length)
            {
                val = (byte)(Constants_Enums.ComSpeedArray.Length - 1);
            }
            if (this.oCOM != null)
            {
                // The baud rate index is stored and logged only when the port accepts the new
                // speed; DTR is then raised unless booting silently.
                if (this.oCOM.SetBaudRate(Constants_Enums.ComSpeed[(int)val]))
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Изменена скорость обмена по СОМ-порту прибора: " + Constants_Enums.ComSpeedArray[(int)this.OutCOM_BaudRate] + " >> " + Constants_Enums.ComSpeedArray[(int)val], 0));
                    this.OutCOM_BaudRate = val;
                }
                if (!this.SilentBoot)
                {
                    this.oCOM.Set_DTR();
                    return;
                }
                this.oCOM.Clr_DTR();
            }
        }

        public void SetM_OutCOM_BaudRate(byte val)
        {
            if (val >= Constants_Enums.ComSpeedArray.Length)
            {
                val = (byte)(Constants_Enums.ComSpeedArray.Length - 1);
            }
            if (this.oCOM != null)
            {
                // In MODBUS mode with external devices enabled, after the user confirms, the new
                // speed code (index plus one) is written to register 1033 of each matching
                // external device before the local port changes speed.
                if (this.ExtDevEn == 1 && this.OutCOM_Protocol == ProtocolType.MODBUS && (MainForm.MForm.Message.ShowDialog(Constants_Enums.ChangeBaudText, Constants_Enums.ChangeBaudCaption, 0)) == DialogResult.Yes)
                {
                    byte e_i = 0;
                    ushort[] d = new ushort[1];
                    d[0] = (ushort)(val + 1);
                    foreach (PeriferalsClass periferalsClass in this.Periferals)
                    {
                        if (periferalsClass.ExternalDevice && this.OutCOM_Protocol == periferalsClass.OutCOM_Protocol)
                        {
                            this.oCOM.WriteRegisters10(periferalsClass.Address, 1033, 1, d, ref e_i);
                        }
                    }
                }
                if (this.oCOM.SetBaudRate(Constants_Enums.ComSpeed[(int)val]))
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Изменена скорость обмена по СОМ-порту прибора: " + Constants_Enums.ComSpeedArray[(int)this.OutCOM_BaudRate] + " >> " + Constants_Enums.ComSpeedArray[(int)val], 0));
                    this.OutCOM_BaudRate = val;
                }
                if (!this.SilentBoot)
                {
                    this.oCOM.Set_DTR();
                    return;
                }
                this.oCOM.Clr_DTR();
            }
        }

        public byte Get_OutCOM_BaudRate()
        {
            return this.OutCOM_BaudRate;
        }

        public string Getstr_OutCOM_BaudRate()
        {
            return Constants_Enums.ComSpeedArray[(int)this.OutCOM_BaudRate];
        }

        public void Set_OutCOM_Parity(byte val)
        {
            if (val >= Constants_Enums.ComParityArray.Length)
            {
                val = (byte)(Constants_Enums.ComParityArray.Length - 1);
            }
            if ((int)this.OutCOM_Parity != (int)val && this.oCOM != null)
            {
                // The new parity is applied and the protocol reopened; on failure the port's
                // parity is restored, so the stored setting matches the port.
                this.oCOM.Parity = val;
                if (this.oCOM.SetPortActiveProtocol(this.OutCOM_Protocol))
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Изменён паритет в настройках СОМ-порта прибора: " + Constants_Enums.ComParityArray[(int)this.OutCOM_Parity] + " >> " + Constants_Enums.ComParityArray[(int)val], 0));
                    this.OutCOM_Parity = val;
                    return;
                }
                this.oCOM.Parity = this.OutCOM_Parity;
            }
        }

        public string Getstr_OutCOM_Parity()
        {
            return Constants_Enums.ComParityArray[(int)this.OutCOM_Parity];
        }

        public void Set_OutCOM_StopBits(byte val)
        {
            if (val >= Constants_Enums.ComStopBitArray.Length)
            {
                val = (byte)(Constants_Enums.ComStopBitArray.Length - 1);
            }
            if ((int)this.OutCOM_StopBits != (int)val && this.oCOM != null)
            {
                // Same apply-then-restore order as parity, so a failed reopen leaves the old stop
                // bits in place.
                this.oCOM.StopBits = val;
                if (this.oCOM.SetPortActiveProtocol(this.OutCOM_Protocol))
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Изменено число стоп бит в настройках СОМ-порта прибора: " + Constants_Enums.ComStopBitArray[(int)this.OutCOM_StopBits] + " >> " + Constants_Enums.ComStopBitArray[(int)val], 0));
                    this.OutCOM_StopBits = val;
                    return;
                }
                this.oCOM.StopBits = this.OutCOM_StopBits;
            }
        }

        public string Getstr_OutCOM_StopBits()
        {
            return Constants_Enums.ComStopBitArray[(int)this.OutCOM_StopBits];
        }

        public void Set_OutCOM_Protocol(byte val)
        {
            if (val >= Constants_Enums.ComProtocolArray.Length)
            {
                val = (byte)(Constants_Enums.ComProtocolArray.Length - 1);
            }
            // The protocol is stored and logged only when the port accepts it.
            if ((byte)this.OutCOM_Protocol != val && this.oCOM != null && this.oCOM.SetPortActiveProtocol((ProtocolType)val))
            {
                Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Изменён тип протокола обмена СОМ-порта прибора: " + Constants_Enums.ComProtocolArray[(int)((byte)this.OutCOM_Protocol)] + " >> " + Constants_Enums.ComProtocolArray[(int)val], 0));
                this.OutCOM_Protocol = (ProtocolType)val;
            }
        }

        public string Getstr_OutCOM_Protocol()
        {
            return Constants_Enums.ComProtocolArray[(int)((byte)this.OutCOM_Protocol)];
        }

        public void Set_SlotCount(string val)
        {
            byte have_simb = 0;
            int result = 0;
            result = this.StrToInt(val, out have_simb);
            if (result > 0 && result < 255 && have_simb == 0)
            {
                this.SlotCount = (byte)result;
            }
        }

        public void Set_MinAddrSearch(string val)
        {
            byte have_simb = 0;
            byte converted_val = 0;
            converted_val = (byte)this.StrToInt(val, out have_simb);
            if (have_simb == 0)
            {
                // Minimum search address is held between 1 and 246 and never above the maximum.
                // The int result is cut to a byte before the range check.
                if (converted_val > 246)
                {
                    converted_val = 246;
                }
                if (converted_val < 1)
                {
                    converted_val = 1;
                }
                this.MinAddrSearch = converted_val;
                if (this.MinAddrSearch > this.MaxAddrSearch)
                {
                    this.MinAddrSearch = this.MaxAddrSearch;
                }
            }
        }

        public string Getstr_MinAddrSearch()
        {
            return this.MinAddrSearch.ToString();
        }

        public void Set_MaxAddrSearch(string val)
        {
            byte have_simb = 0;
            byte converted_val = 0;
            converted_val = (byte)this.StrToInt(val, out have_simb);
            if (have_simb == 0)
            {
                // Maximum search address is held between 1 and 247 and never below the minimum.
                if (converted_val > 247)
                {
                    converted_val = 247;
                }
                if (converted_val < 1)
                {
                    converted_val = 1;
                }
                this.MaxAddrSearch = converted_val;
                if (this.MaxAddrSearch < this.MinAddrSearch)
                {
                    this.MaxAddrSearch = this.MinAddrSearch;
                }
            }
        }

        public string Getstr_MaxAddrSearch()
        {
            return this.MaxAddrSearch.ToString();
        }

        public void Set_ErrMissingCount(string val)
        {
            byte have_simb = 0;
            int result = 0;
            result = this.StrToInt(val, out have_simb);
            // Accepted range is 1 to 199.
            if (result > 0 && result < 200 && have_simb == 0)
            {
                this.ErrMissingCount = (byte)result;
            }
        }

        public void Set_ExtDevEn(byte val)
        {
            if (val > 1)
            {
                val = 1;
            }
            if (this.ExtDevEn != val)
            {
                this.ExtDevEn = val;
            }
        }

        public byte Get_ExtDevEn()
        {
            return this.ExtDevEn;
        }

        public string Getstr_ExtDevEn()
        {
            return Constants_Enums.OnOff[(int)this.ExtDevEn];
        }
    }
}
