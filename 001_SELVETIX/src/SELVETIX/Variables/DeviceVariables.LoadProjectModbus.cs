using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using OpenNETCF.Drawing;

namespace SELVETIX.Variables
{
    public partial class DeviceVariables : NamesClass
    {
#if false
        /// <summary>
        /// Сетевой адаптер прибора
        /// </summary>
        public EthernetClass NetAdapter;  
        /// <summary>
        /// Данные по работе Сторожевого Таймера
        /// </summary>
        public WatchDogClass WatchDog;
        /// <summary>
        /// Признак Тихой загрузки приложения
        /// </summary>
        public bool SilentBoot;
        /// <summary>
        /// Номер первого активного окна
        /// </summary>
        public byte StartScreen;

        /// <summary>
        /// Номер текущего активного окна
        /// </summary>
        public int ActiveScreen;


        /// <summary>
        /// Специальная "Транспортная " структура для красивой обработки происходящих событий
        /// </summary>
        public DPenClass EventObject;
        #region COM port Configuration

        /// <summary>
        /// Объект работы с выходным последовательным портом
        /// </summary>
        public COM_port oCOM;
        /// <summary>
        /// Бит четности выходного последовательного порта
        /// </summary>
        public byte OutCOM_Parity;
        /// <summary>
        /// Бит останова выходного последовательного порта
        /// </summary>
        public byte OutCOM_StopBits;
        /// <summary>
        /// Протокол обмена выходного последовательного порта
        /// </summary>
        public ProtocolType OutCOM_Protocol;
        #endregion

        #region Extenal hardware Configuration
        /// <summary>
        /// Включение опроса внешних устройств 0-Disable, 1-Enable
        /// </summary>
        public byte ExtDevEn;

        /// <summary>
        /// Set once the project folder is found and cleared at the end of LoadProject.
        /// </summary>
        public bool ITsLoadPrjNow;
        #endregion

        /// <summary>
        /// Экземпляр Базы данных
        /// </summary>
        public DB.BD DataBase;
        #region Diaposone of addresses for search

        /// <summary>
        /// Minimal search address in range
        /// </summary>
        public byte MinAddrSearch;
        /// <summary>
        /// Max search address in range
        /// </summary>
        public byte MaxAddrSearch;
        #endregion

        #region Diaposone of device settings

        /// <summary>
        /// Max number of users peripherals
        /// </summary>
        public int MaxPeriferalsCount;
        /// <summary>
        /// Max number of Pens
        /// </summary>
        public int MaxPenCount;
        /// <summary>
        /// Max of Events
        /// </summary>
        public int MaxEventCount;
        /// <summary>
        /// Max number of reports
        /// </summary>
        public int MaxReportCount;
        /// <summary>
        /// Max number of screens
        /// </summary>
        public int MaxScreenCount;
        #endregion

        #region Device Lists

        /// <summary>
        /// Список пользовательских устройств
        /// </summary>
        public ArrayList Periferals;
        /// <summary>
        /// Список Пиков прибора
        /// </summary>
        public ArrayList Pen;
        /// <summary>
        /// Список событий
        /// </summary>
        public ArrayList Event;
        /// <summary>
        /// Список отчетов
        /// </summary>
        public ArrayList Report;
        /// <summary>
        /// Список окон
        /// </summary>
        public ArrayList Screen;
        #endregion

        /// <summary>
        /// Текущий фофрмат времени
        /// </summary>
        public DateTime Now_Time
        {
            get
            {
                if (NetAdapter.TimeZone == 0 || NetAdapter.TimeZone > 24)
                {
                    return DateTime.Now;
                }
                // A time zone from 1 to 24 shifts local time back by 24 minus the zone. For
                // example, zone 21 gives Now minus 3 hours, and zone 24 gives no shift. A zone of
                // 0 or above 24 returns local time unchanged.
                return DateTime.Now.AddHours(-1 * (24 - NetAdapter.TimeZone));
            }
        }


        /// <summary>
        /// Пол проекта
        /// </summary>
        public string PrjName { get; set; }
#endif

        /// <summary>
        /// Загрузка текущей конфигурации
        /// </summary>
        /// <returns>True - ok</returns>
        public bool LoadProject(string PrjName, bool ADCLoad)
        {
            #region Data
            string Sarr;
            byte ByteVal;
            byte Val;
            byte NumbActivePeriferals;
            byte NumbActivePens;
            byte NumbActiveEvents;
            byte NumbActiveReports;
            byte NumbActiveScreen;
            int Ival;

            int DevCnt = 0;
            #endregion
            
            StreamReader SettToLoad = null;
            bool Loaded = true;
            try
            {
                #region Проверяем наличие проекта

                if (!Directory.Exists(Constants_Enums.PrjDir + PrjName))
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Проект " + PrjName + " не найден. Загрузка настроек невозможна.", 0));
                    return false;
                }
                #endregion

                #region Начинаем загрузку

                Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Загрузка конфигурации '" + PrjName + "' ...", 0));
                ITsLoadPrjNow = true;
                // The watchdog is stopped for the duration of the load and re-armed in the finally
                // block.
                WatchDog.StopTimer();
                if (!File.Exists(Constants_Enums.PrjDir + PrjName + "\\Device.rmt"))
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл прибора не найден. Загрузка настроек невозможна.", 0));
                    return false;
                }
                // Set only after Device.rmt is confirmed to exist, so a failed check leaves the
                // previous PrjName.
                this.PrjName = PrjName;
                SettToLoad = new StreamReader(Constants_Enums.PrjDir + PrjName + "\\Device.rmt");
                Set_DeviceName(SettToLoad.ReadLine()); // Read Device
                Set_DevAddr(SettToLoad.ReadLine()); // читаем ADDR
                #region Общие настройки
                try
                {
                    Sarr = SettToLoad.ReadLine();
                    // A non-zero ByteVal is treated as a failed parse. The setting keeps its
                    // previous value and DevCnt counts one error.
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_Language((byte)Val);
                    }
                    else DevCnt++;
                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        StartScreen = Val;
                        ActiveScreen = Val;
                    }
                    else DevCnt++;
                    
                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_OutCOM_BaudRate((byte)Val);
                    }
                    else DevCnt++;
                                                     
                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        // Anything above 1 is clamped to 1, so ExtDevEn is always 0 or 1.
                        if (Val > 1) Val = 1;
                        ExtDevEn = (byte)Val;
                    }
                    else DevCnt++;


                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DataConstSave(Val); 
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DataButtonSave(Val);
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DataAlarmSave(Val);
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DataTimeSave(Val);
                    }
                    else DevCnt++;


                    Sarr = SettToLoad.ReadLine();
                    Ival = StrToInt(Sarr, out ByteVal);
                    // Each hour, minute and second part that fails to parse becomes 0 without
                    // being counted in DevCnt. So "x", "30", "15" gives 00:30:15.
                    if (ByteVal != 0) Ival = 0;
                    Sarr = SettToLoad.ReadLine();
                    int Ival2 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival2 = 0;
                    Sarr = SettToLoad.ReadLine();
                    int Ival3 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival3 = 0;                    
                    Set_onTime(new TimeSpan(Ival, Ival2, Ival3));

                    Sarr = SettToLoad.ReadLine();
                    Ival = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival2 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival2 = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival3 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival3 = 0;
                    Set_offTime(new TimeSpan(Ival, Ival2, Ival3));

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DataAlarmSaveF(Val);
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DataAlarmSaveMode(Val);
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DataTimeSaveF(Val);
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Ival = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival2 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival2 = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival3 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival3 = 0;
                    Set_onTimeF(new TimeSpan(Ival, Ival2, Ival3));

                    Sarr = SettToLoad.ReadLine();
                    Ival = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival2 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival2 = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival3 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival3 = 0;
                    Set_offTimeF(new TimeSpan(Ival, Ival2, Ival3));

                    Sarr = SettToLoad.ReadLine();
                    Ival = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival2 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival2 = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival3 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival3 = 0;
                    Set_PredTimeF(new TimeSpan(Ival, Ival2, Ival3));

                    Sarr = SettToLoad.ReadLine();
                    Ival = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival2 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival2 = 0;
                    Sarr = SettToLoad.ReadLine();
                    Ival3 = StrToInt(Sarr, out ByteVal);
                    if (ByteVal != 0) Ival3 = 0;
                    Set_PostTimeF(new TimeSpan(Ival, Ival2, Ival3));

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_ScrSaveOnEvent(Val);
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_ScrSaveOnTime(Val);
                    }
                    else DevCnt++;

                    
                    
                    Set_WaitTime(SettToLoad.ReadLine());

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_ScreenScroll((byte)Val);
                    }
                    else DevCnt++;
                  

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_SWtime((byte)Val);
                    }
                    else DevCnt++;


                    #region OutCOM Configuration

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        // Out-of-range values are clamped to the last entry of the matching array.
                        // For example, with a 3-entry array, 7 becomes 2.
                        if (Val >= Constants_Enums.ComProtocolArray.Length) Val = (byte)(Constants_Enums.ComProtocolArray.Length - 1);
                        OutCOM_Protocol = (ProtocolType)Val;
                    }
                    else
                        DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        if (Val >= Constants_Enums.ComParityArray.Length) Val = (byte)(Constants_Enums.ComParityArray.Length - 1);
                        if (oCOM != null)
                            oCOM.Parity = Val;

                        OutCOM_Parity = Val;
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        if (Val >= Constants_Enums.ComStopBitArray.Length) Val = (byte)(Constants_Enums.ComStopBitArray.Length - 1);
                        if (oCOM != null) 
                            oCOM.StopBits = Val;

                        OutCOM_StopBits = Val;
                    }

                    // The full port setup is applied once all three port values have been read.
                    // The protocol is only applied here. Silent boot additionally clears DTR.
                    if (oCOM != null)
                    {
                        oCOM.StopBits = OutCOM_StopBits;
                        oCOM.Parity = OutCOM_Parity;
                        oCOM.SetPortActiveProtocol(OutCOM_Protocol);
                        if (SilentBoot) oCOM.Clr_DTR();
                    }
                    #endregion

                    #region BUS Configuration

                    // Читаем диапазон быстрого поиска
                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        // The minimum is capped at 246 and the maximum at 247. A maximum below the
                        // minimum is raised to it, so min 100 and max 50 give 100..100.
                        if (Val > 246) Val = 246;
                        MinAddrSearch = (byte)Val;
                    }
                    else DevCnt++;

                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        if (Val > 247) Val = 247;
                        MaxAddrSearch = (byte)Val;
                        if (MaxAddrSearch < MinAddrSearch) MaxAddrSearch = MinAddrSearch;
                    }
                    else DevCnt++;
                    #endregion

                    #region Net Configuration
                    // DHCP
                    Sarr = SettToLoad.ReadLine();
                    Val = StrToByte(Sarr, out ByteVal);
                    if (ByteVal == 0)
                    {
                        Set_DHCPenable((byte)Val);
                    }
                    else
                        DevCnt++;


                    // Read IP adress
                    Sarr = SettToLoad.ReadLine();
                    // DHCP is expected to be 0 or 1. Any value other than 0 skips the static
                    // address, but only 1 rebinds the adapter.
                    if (NetAdapter.DHCPenable == 0) Set_IPaddress(Sarr);

                    // Read Mask
                    Sarr = SettToLoad.ReadLine();
                    if (NetAdapter.DHCPenable == 0) Set_SubnetMask(Sarr);

                    // Read Gateway
                    Sarr = SettToLoad.ReadLine();
                    if (NetAdapter.DHCPenable == 0) 
                        Set_Gateway(Sarr);

                    // Setup Adapter
                    WatchDog.PinTimer();
                    WatchDog.SetTimer();
                    if (NetAdapter.DHCPenable == 1)
                        NetAdapter.RebindAdapter();
                    else
                        NetAdapter.setAdapterSettings(NetAdapter.IP_adress, NetAdapter.Subnet_mask, NetAdapter.Gateway);
                    WatchDog.StopTimer();
                    
                    // Read Port                    
                    Set_TCPort(SettToLoad.ReadLine());

                    // Read MAC adress
                    Sarr = SettToLoad.ReadLine();
                    Set_MACaddress(Sarr);

                    // Lets queued window messages run before the adapter settings are read back.
                    System.Windows.Forms.Application.DoEvents();
                    NetAdapter.RefreshAdapterSettings();
                    #endregion

                }
                catch (Exception Exc)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Сбой загрузки общих настроек. Возможно несоответствие конфигурации...", 0));
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("..." + Exc, 0));
                }
                #endregion

                #region Загружаем периферийные устройства
                Periferals.Clear();
                string[] PerDirs;
                int Ind;
                // tmpIndex is shared by all the list sections below and is cleared before each one
                // is filled.
                ArrayList tmpIndex = new ArrayList();
                if (Directory.Exists(Constants_Enums.PrjDir + PrjName + "\\Periferals"))
                {
                    PerDirs = Directory.GetDirectories(Constants_Enums.PrjDir + PrjName + "\\Periferals");
                    // The count is cast to byte, so 300 folders would give 44. It is capped at
                    // MaxPeriferalsCount before the names are parsed, so which folders are taken
                    // depends on the order GetDirectories returns, not on their numbers.
                    NumbActivePeriferals = (byte)PerDirs.Length;

                    // The cap uses the current MaxPeriferalsCount, so extra folders are silently
                    // ignored and not counted as errors.
                    if (NumbActivePeriferals > MaxPeriferalsCount) NumbActivePeriferals = (byte)MaxPeriferalsCount;
                    lock (Periferals.SyncRoot)
                    {
                        if (NumbActivePeriferals > 0)
                        {
                            tmpIndex.Clear();
                            for (int i = 0; i < NumbActivePeriferals; i++)
                            {
                                // Only the part after the last separator is kept. Each sub-folder
                                // name must be a plain integer that serves as the item's Index. A
                                // non-numeric name is skipped and counted in DevCnt.
                                Ind = PerDirs[i].LastIndexOf(Path.DirectorySeparatorChar);
                                if (PerDirs[i].Length > Ind + 1) PerDirs[i] = PerDirs[i].Substring(Ind + 1);
                                Sarr = PerDirs[i];
                                Ival = StrToInt(Sarr, out ByteVal);
                                if (ByteVal == 0)
                                {
                                    tmpIndex.Add(Ival);
                                }
                                else DevCnt++;
                            }
                            // Items are created in ascending numeric order of their folder names,
                            // whatever the order on disk.
                            tmpIndex.Sort();
                            foreach (int variable in tmpIndex)
                            {
                                AddPeriferal("Устройство " + variable.ToString());
                                ((PeriferalsClass)Periferals[(Periferals.Count - 1)]).Index = variable;
                                // A false return from LoadSettings is counted as an error, but the
                                // peripheral stays in the list.
                                if (!((PeriferalsClass)Periferals[(Periferals.Count - 1)]).LoadSettings(ADCLoad)) DevCnt++;

                            }
                        }
                    }
                }
                #endregion

                #region Загружаем Пики/перья
                Pen.Clear();
                string[] PensDirs;
                if (Directory.Exists(Constants_Enums.PrjDir + PrjName + "\\Pens"))
                {
                    PensDirs = Directory.GetDirectories(Constants_Enums.PrjDir + PrjName + "\\Pens");
                    NumbActivePens = (byte)PensDirs.Length;
                    if (NumbActivePens > MaxPenCount) NumbActivePens = (byte)MaxPenCount;
                    lock (Pen.SyncRoot)
                    {
                        if (NumbActivePens > 0)
                        {
                            tmpIndex.Clear();
                            for (int i = 0; i < NumbActivePens; i++)
                            {
                                Ind = PensDirs[i].LastIndexOf(Path.DirectorySeparatorChar);
                                if (PensDirs[i].Length > Ind + 1) PensDirs[i] = PensDirs[i].Substring(Ind + 1);
                                Sarr = PensDirs[i];
                                Ival = StrToInt(Sarr, out ByteVal);
                                if (ByteVal == 0)
                                {
                                    tmpIndex.Add(Ival);
                                }
                                else DevCnt++;
                            }
                            tmpIndex.Sort();
                            foreach (int variable in tmpIndex)
                            {
                                // Guards the list size against MaxPenCount even though tmpIndex
                                // was already capped.
                                if (Pen.Count < MaxPenCount)
                                {
                                    AddPen("g");
                                    ((PenClass)Pen[(Pen.Count - 1)]).Index = variable;
                                    if (!((PenClass)Pen[(Pen.Count - 1)]).LoadSettings()) DevCnt++;
                                }

                            }
                            

                            // Data settings are loaded in a second pass, only after every pen has
                            // been created and given its settings.
                            foreach (PenClass aa in Pen)
                            {
                                if (!aa.LoadDataSettings()) DevCnt++;
                            }

                        }
                    }
                }

                #endregion

                #region Загружаем Алармы/события
                Event.Clear();
                string[] EventsDirs;
                if (Directory.Exists(Constants_Enums.PrjDir + PrjName + "\\Events"))
                {
                    EventsDirs = Directory.GetDirectories(Constants_Enums.PrjDir + PrjName + "\\Events");
                    NumbActiveEvents = (byte)EventsDirs.Length;
                    if (NumbActiveEvents > MaxEventCount) NumbActiveEvents = (byte)MaxEventCount;
                    lock (Event.SyncRoot)
                    {
                        if (NumbActiveEvents > 0)
                        {
                            tmpIndex.Clear();
                            for (int i = 0; i < NumbActiveEvents; i++)
                            {
                                Ind = EventsDirs[i].LastIndexOf(Path.DirectorySeparatorChar);
                                if (EventsDirs[i].Length > Ind + 1) EventsDirs[i] = EventsDirs[i].Substring(Ind + 1);
                                Sarr = EventsDirs[i];
                                Ival = StrToInt(Sarr, out ByteVal);
                                if (ByteVal == 0)
                                {
                                    tmpIndex.Add(Ival);
                                }
                                else DevCnt++;
                            }
                            tmpIndex.Sort();
                            foreach (int variable in tmpIndex)
                            {
                                if (Event.Count < MaxEventCount)
                                {
                                    AddEvent("g");
                                    ((EventClass)Event[(Event.Count - 1)]).Index = variable;
                                    if (!((EventClass)Event[(Event.Count - 1)]).LoadSettings()) DevCnt++;
                                }

                            }

                            foreach (EventClass aa in Event)
                            {
                                if (!aa.LoadDataSettings()) DevCnt++;
                            }
                        }
                    }
                }

                // After this block Event[0] always exists, and it is always renamed to AlarmStr
                // with colour 20, overriding what was loaded for it.
                if (Event.Count == 0)
                {
                    // A project with no event folders still gets this default entry at index 0.
                    AddEvent("");
                    ((EventClass)Event[0]).Set_Name(Constants_Enums.AlarmStr);
                    ((EventClass)Event[0]).Set_color(20);
                }
                else
                {
                    ((EventClass)Event[0]).Set_Name(Constants_Enums.AlarmStr);
                    ((EventClass)Event[0]).Set_color(20);
                }
                #endregion

                #region Загружаем Отчеты
                Report.Clear();
                string[] ReportsDirs;
                if (Directory.Exists(Constants_Enums.PrjDir + PrjName + "\\Reports"))
                {
                    ReportsDirs = Directory.GetDirectories(Constants_Enums.PrjDir + PrjName + "\\Reports");
                    NumbActiveReports = (byte)ReportsDirs.Length;
                    if (NumbActiveReports > MaxReportCount) NumbActiveReports = (byte)MaxReportCount;
                    lock (Report.SyncRoot)
                    {
                        if (NumbActiveReports > 0)
                        {
                            tmpIndex.Clear();
                            for (int i = 0; i < NumbActiveReports; i++)
                            {
                                Ind = ReportsDirs[i].LastIndexOf(Path.DirectorySeparatorChar);
                                if (ReportsDirs[i].Length > Ind + 1) ReportsDirs[i] = ReportsDirs[i].Substring(Ind + 1);
                                Sarr = ReportsDirs[i];
                                Ival = StrToInt(Sarr, out ByteVal);
                                if (ByteVal == 0)
                                {
                                    tmpIndex.Add(Ival);
                                }
                                else DevCnt++;
                            }
                            tmpIndex.Sort();
                            foreach (int variable in tmpIndex)
                            {
                                if (Report.Count < MaxReportCount)
                                {
                                    AddReport("g");
                                    ((ReportClass)Report[(Report.Count - 1)]).Index = variable;
                                    if (!((ReportClass)Report[(Report.Count - 1)]).LoadSettings()) DevCnt++;
                                }

                            }
                        }
                    }
                }
                #endregion

                #region Загружаем Окна
                Screen.Clear();
                string[] ScrDirs;
                if (Directory.Exists(Constants_Enums.PrjDir + PrjName + "\\Screens"))
                {
                    ScrDirs = Directory.GetDirectories(Constants_Enums.PrjDir + PrjName + "\\Screens");
                    NumbActiveScreen = (byte)ScrDirs.Length;
                    if (NumbActiveScreen > MaxScreenCount) NumbActiveScreen = (byte)MaxScreenCount;
                    lock (Screen.SyncRoot)
                    {
                        if (NumbActiveScreen > 0)
                        {
                            tmpIndex.Clear();
                            for (int i = 0; i < NumbActiveScreen; i++)
                            {
                                Ind = ScrDirs[i].LastIndexOf(Path.DirectorySeparatorChar);
                                if (ScrDirs[i].Length > Ind + 1) ScrDirs[i] = ScrDirs[i].Substring(Ind + 1);
                                Sarr = ScrDirs[i];
                                Ival = StrToInt(Sarr, out ByteVal);
                                if (ByteVal == 0)
                                {
                                    tmpIndex.Add(Ival);
                                }
                                else DevCnt++;
                            }
                            tmpIndex.Sort();
                            foreach (int variable in tmpIndex)
                            {
                                if (Screen.Count < MaxScreenCount)
                                {
                                    AddScreen("g");
                                    ((ScreenClass)Screen[(Screen.Count - 1)]).Index = variable;
                                    if (!((ScreenClass)Screen[(Screen.Count - 1)]).LoadSettings()) DevCnt++;
                                }

                            }
                            // Cleared so that no screen indices are left over after loading.
                            tmpIndex.Clear();
                        }
                    }
                }
                #endregion


                #region Подключаем объекты
                // Channel data is loaded only after every list, including screens and reports, has
                // been rebuilt.
                lock (Periferals.SyncRoot)
                {
                    foreach (PeriferalsClass aa in Periferals)
                    {
                        lock (aa.Channal.SyncRoot)
                        {
                            foreach (PeriferalsClass.Channal_class bb in aa.Channal)
                            {
                                bb.LoadData();
                            }                            
                        }
                    }
                }


                EventObject = new DPenClass(this);
                EventObject.LoadSettings(Constants_Enums.PrjDir + PrjName);

                #endregion

                #region Удаляем ящики
                string ImgDir = Constants_Enums.StorageDir + "\\" + Constants_Enums.ImgMnemoDir;
                if (Directory.Exists(ImgDir))
                {
                    DirectoryInfo Di = new DirectoryInfo(ImgDir);
                    FileInfo[] FI = Di.GetFiles();
                    bool FileExist = false;
                    foreach (FileInfo aa in FI)
                    {
                        FileExist = false;
                        // Screen must already be reloaded here, since it is the only list of
                        // images to keep.
                        foreach (ScreenClass bb in Screen)
                        {
                            if (aa.Name == bb.Mnemo.ImageFileName)
                            {
                                FileExist = true;
                                break;
                            }
                        }
                        // Every file in the image folder whose name matches no loaded screen's
                        // Mnemo.ImageFileName is deleted. The names are compared exactly,
                        // including case. If no screen was loaded, for example because the Screens
                        // folder is missing, every image in the folder is removed.
                        if (!FileExist) aa.Delete();
                    }
                }
                
                #endregion


                #region Запоминаем последний загруженный проект
                // Reached only if nothing above threw, so a project that fails part-way is not
                // remembered as the last one loaded.
                SaveCurrProjName();
                #endregion

                #endregion

               
            }
            catch (Exception Exc)
            {
                Loaded = false;
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Сбой загрузки проекта <" + PrjName + ">. " + Exc.Message, 0));
            }
            finally
            {
                if (SettToLoad != null) SettToLoad.Close();
                // Runs on every exit from the try, including the early returns, so the watchdog is
                // re-armed after it was stopped for loading.
                WatchDog.PinTimer();
                WatchDog.SetTimer();
            }

            // Skipped by the early returns, so the flag is cleared only when loading reaches this
            // point.
            ITsLoadPrjNow = false;

            // DevCnt counts parse failures and LoadSettings or LoadDataSettings calls that
            // returned false. Exceptions are reported separately.
            if (DevCnt > 0) Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Во время загрузки проекта <" + PrjName + "> обнаружено " + DevCnt.ToString() + " ошибок.", 0));            
            // Runs even after a failed load, using the time-zone-adjusted Now_Time.
            if(!DataBase.Initiate(PrjName, Now_Time))
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Невозможно выполнить подключение к БД проекта <" + PrjName + ">.", 0));
            if (!Loaded) return false;
            Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Конфигурация '" + PrjName + "' загружена.", 0));
            return true;
        }


        #region ModBUSAnswer
        /// <summary>
        /// Ответ прибора
        /// </summary>
        /// <param name="Data">Принятые данные</param>
        /// <param name="ErrCode">Код ошибки 1...4</param>
        /// <returns>Общая посылка</returns>
        public byte[] SetMODBUSerror(byte[] Data, byte ErrCode)
        {
            // Indexes 0..7 are read below, hence the length check.
            if (Data != null && Data.Length > 7)
            {
                // Builds a Modbus TCP exception reply, which needs at least 8 input bytes. The
                // first 5 header bytes are copied, and the length low byte becomes 3 for the unit
                // id, function and exception code. For example, function 0x03 with code 2 gives
                // ... 03, unit, 0x83, 0x02.
                byte[] fTxBufferT = new byte[9];
                for (int i = 0; i < 5; i++)
                    fTxBufferT[i] = Data[i];

                // Length field low byte covering unit id, function and exception code.
                fTxBufferT[5] = 3;
                // Unit id byte of the request.
                fTxBufferT[6] = (byte)Data[6];   // адрес
                fTxBufferT[7] = (byte)((byte)0x80 | (byte)Data[7]);  // Код Ошибки
                fTxBufferT[8] = (byte)ErrCode;   // Код подошибки

                return fTxBufferT;
            }
            // Input shorter than 8 bytes, or null, yields 9 zero bytes.
            return new byte[9];
        }

        public unsafe byte[] FloatToMass(float Val)
        {
            // Reverses the four bytes of the float. On a little-endian host this gives big-endian
            // order, so 1.0f becomes 3F 80 00 00.
            byte[] A = new byte[4];
            float len = Val;

            byte* b = (byte*)&len;
            A[3] = *b;
            b++;
            A[2] = *b;
            b++;
            A[1] = *b;
            b++;
            A[0] = *b;

            return A;
        }

        /// <summary>
        /// Inverse of FloatToMass. The caller must guarantee that p points to four readable bytes
        /// in big-endian order. The bytes are read from p[3] down to p[0].
        /// </summary>
        public unsafe float MassToFloat(byte* p)
        {
            p += 3;
            float len;
            byte* a = (byte*)&len;
            *a = *p;
            p--;
            a++;
            *a = *p;
            p--;
            a++;
            *a = *p;
            p--;
            a++;
            *a = *p;
            return len;
        }



        /// <summary> 
        /// Получение ответа ModBUS TCP
        /// </summary>
        /// <param name="Data">MODBUS без 6 первых Байт</param>
        /// <returns>MODBUS</returns>
        public byte[] ModbusAnswer(byte[] Data)
        {
            try
            {
                // The first 6 bytes are left zero as a placeholder header, so the TCP handler can
                // be reused. Those 6 bytes are stripped from its reply again.
                byte[] Data1 = new byte[6 + Data.Length];
                int Ind;
                for (Ind = 6; Ind < Data1.Length; Ind++)
                {
                    Data1[Ind] = Data[Ind - 6];
                }
                byte[] fTxBufferT = ModbusTcpAnswer(Data1);
                // A reply shorter than 6 bytes makes this size negative and throws, which ends up
                // in the catch below.
                byte[] Data2 = new byte[fTxBufferT.Length - 6];
                for (int i = 0; i < Data2.Length; i++)
                {
                    Data2[i] = fTxBufferT[i + 6];
                }

                return Data2;
            }
            catch
            {
                // Any failure gives a 3-byte exception reply: address, function with the high bit
                // set, and code 4. This reply needs Data to hold at least two bytes.
                byte[] fTxBufferT = new byte[3];
                fTxBufferT[0] = Data[0];
                fTxBufferT[1] = (byte)((byte)0x80 | (byte)Data[1]);  // Код Ошибки
                fTxBufferT[2] = 4;   // Код подошибки
                return fTxBufferT;
            }           
        }

        #endregion

    }
}
