/*
 * Saves the project configuration to disk and searches the internal bus and the external MODBUS
 * line for I/O modules. SaveProject writes Device.rmt value by value and then lets every object
 * collection write its own folder, each under that collection's lock. FindDevices polls each
 * internal address through GetModuleType and matches the answer against the records in Periferals.
 * It then reads the type register of each external device and reports progress in FindState. Where
 * an answer differs from a record, AskOperator blocks the search thread until the search form
 * clears ShowMessageFlag, and the record is changed only on confirmation.
 */
using System;
using System.Collections;
using System.IO;

namespace SELVETIX.Variables
{
    public partial class DeviceVariables : NamesClass
    {
        /// <summary>
        /// Сохранение конфигурации: Device.rmt и папки объектов в том виде, в каком их читает LoadProject
        /// </summary>
        /// <param name="PrjName">Имя проекта</param>
        /// <param name="Allsettings">Полная конфигурация: каналы, уставки, тренды и виды экранов</param>
        /// <param name="Copy">Копия проекта (USB): не запоминается как последний загруженный</param>
        /// <returns>True - ok</returns>
        public bool SaveProject(string PrjName, bool Allsettings, bool Copy)
        {
            // ret is cleared only by a failing object save or an exception, so one object failing
            // does not stop the others from being written.
            bool ret = true;
            // The writer is declared outside the try so the finally block can close Device.rmt if
            // a write throws partway through.
            StreamWriter sw = null;
            string Dir = Constants_Enums.PrjDir + PrjName;
            try
            {
                // The objects write under PrjDir + PrjName, so the name is set first.
                this.PrjName = PrjName;
                // Directory.CreateDirectory is called only when the project folder is missing, so
                // saving over an existing project keeps the folder.
                if (!Directory.Exists(Dir)) Directory.CreateDirectory(Dir);
                // A full save rewrites every object folder, so folders of objects deleted since
                // (or left by a project saved over) are not loaded back.
                if (Allsettings)
                {
                    foreach (string Sub in new string[] { "Periferals", "Pens", "Events", "Reports", "Screens" })
                    {
                        if (Directory.Exists(Dir + "\\" + Sub)) Directory.Delete(Dir + "\\" + Sub, true);
                    }
                }

                #region Общие настройки
                // The false argument truncates Device.rmt. LoadProject reads the values by
                // position, so adding, removing or moving a line shifts every value after it, and
                // both methods must change together.
                sw = new StreamWriter(Dir + "\\Device.rmt", false);
                sw.WriteLine(DeviceName);
                sw.WriteLine(DevAddr.ToString());
                sw.WriteLine(Language.ToString());
                sw.WriteLine(StartScreen.ToString());
                sw.WriteLine(OutCOM_BaudRate.ToString());
                sw.WriteLine(ExtDevEn.ToString());
                sw.WriteLine(DataConstSave.ToString());
                sw.WriteLine(DataButtonSave.ToString());
                sw.WriteLine(DataAlarmSave.ToString());
                sw.WriteLine(DataTimeSave.ToString());
                // Each time value takes three lines (hours, minutes, seconds) through WriteTime.
                WriteTime(sw, onTime);
                WriteTime(sw, offTime);
                sw.WriteLine(DataAlarmSaveF.ToString());
                sw.WriteLine(DataAlarmSaveMode.ToString());
                sw.WriteLine(DataTimeSaveF.ToString());
                WriteTime(sw, onTimeF);
                WriteTime(sw, offTimeF);
                WriteTime(sw, PredTimeF);
                WriteTime(sw, PostTimeF);
                sw.WriteLine(ScrSaveOnEvent.ToString());
                sw.WriteLine(ScrSaveOnTime.ToString());
                sw.WriteLine(WaitTime.ToString());
                sw.WriteLine(ScreenScroll.ToString());
                sw.WriteLine(SWtime.ToString());
                // The protocol is stored as its numeric byte value, not as the enum name.
                sw.WriteLine(((byte)OutCOM_Protocol).ToString());
                sw.WriteLine(OutCOM_Parity.ToString());
                sw.WriteLine(OutCOM_StopBits.ToString());
                sw.WriteLine(MinAddrSearch.ToString());
                sw.WriteLine(MaxAddrSearch.ToString());
                // The network lines come from the values NetAdapter keeps in memory, not from a
                // fresh read of the adapter.
                sw.WriteLine(NetAdapter.DHCPenable.ToString());
                sw.WriteLine(NetAdapter.IP_adress);
                sw.WriteLine(NetAdapter.Subnet_mask);
                sw.WriteLine(NetAdapter.Gateway);
                sw.WriteLine(NetAdapter.Port.ToString());
                sw.WriteLine(NetAdapter.MACaddress);
                sw.Close();
                // sw is set to null after the normal Close so the finally block does not close it
                // a second time.
                sw = null;
                #endregion

                // Each collection is locked on its SyncRoot while it is enumerated, so an add or
                // remove from another thread, such as RemovePeriferal during a search, cannot
                // break the loop.
                lock (Periferals.SyncRoot)
                {
                    foreach (PeriferalsClass aa in Periferals) if (!aa.SaveSettings(Allsettings)) ret = false;
                }
                lock (Pen.SyncRoot)
                {
                    foreach (PenClass aa in Pen) if (!aa.SaveSettings(Allsettings)) ret = false;
                }
                lock (Event.SyncRoot)
                {
                    // Events and reports take no Allsettings flag and save the same way on every
                    // call.
                    foreach (EventClass aa in Event) if (!aa.SaveSettings()) ret = false;
                }
                lock (Report.SyncRoot)
                {
                    foreach (ReportClass aa in Report) if (!aa.SaveSettings()) ret = false;
                }
                lock (Screen.SyncRoot)
                {
                    foreach (ScreenClass aa in Screen) if (!aa.SaveSettings(Allsettings)) ret = false;
                }
                // EventObject is given the project folder directly, and its outcome does not
                // change ret.
                if (EventObject != null) EventObject.SaveSettings(Dir);

                // A copy (for example to USB) leaves LastProjName.rmt unchanged, so the next start
                // still loads the working project.
                if (!Copy) SaveCurrProjName();
            }
            catch (Exception Exc)
            {
                // An exception stops the save at that point, so objects after the failing step are
                // not written and no success event is raised.
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Сбой сохранения проекта <" + PrjName + ">. " + Exc.Message, 0));
                ret = false;
            }
            finally
            {
                if (sw != null) sw.Close();
            }
            // The success event is raised only after the finally block has run, and only when
            // every step reported success.
            if (ret) Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Конфигурация '" + PrjName + "' сохранена.", 0));
            return ret;
        }

        /// <summary>
        /// Only Hours, Minutes and Seconds are written, so days and milliseconds are lost. For
        /// example, 1.02:03:04 is written as 2, 3, 4.
        /// </summary>
        private static void WriteTime(StreamWriter sw, TimeSpan Val)
        {
            sw.WriteLine(Val.Hours.ToString());
            sw.WriteLine(Val.Minutes.ToString());
            sw.WriteLine(Val.Seconds.ToString());
        }

        /// <summary>
        /// Запоминает текущий проект в LastProjName.rmt (первая строка); остальные строки файла,
        /// которые пишет программа запуска, сохраняются
        /// </summary>
        public void SaveCurrProjName()
        {
            string FName = Constants_Enums.ProjectsStorage + "\\LastProjName.rmt";
            // Every existing line is read so that only the first line is replaced. For example,
            // the lines "Old", "X" become "New", "X".
            ArrayList Lines = new ArrayList();
            StreamReader sr = null;
            StreamWriter sw = null;
            string s;
            try
            {
                if (File.Exists(FName))
                {
                    sr = new StreamReader(FName);
                    while ((s = sr.ReadLine()) != null) Lines.Add(s);
                    sr.Close();
                    sr = null;
                }
                else if (!Directory.Exists(Constants_Enums.ProjectsStorage)) Directory.CreateDirectory(Constants_Enums.ProjectsStorage);
                // A missing or empty file produces a file with the project name as its only line.
                if (Lines.Count == 0) Lines.Add(PrjName);
                else Lines[0] = PrjName;
                sw = new StreamWriter(FName, false);
                foreach (string Line in Lines) sw.WriteLine(Line);
            }
            catch (Exception Exc)
            {
                // A failure here only raises an error event. SaveProject's return value does not
                // reflect it, because this method returns nothing.
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка записи имени текущего проекта. " + Exc.Message, 0));
            }
            finally
            {
                // The finally block closes whichever stream is still open after an exception.
                if (sr != null) sr.Close();
                if (sw != null) sw.Close();
            }
        }

        #region Поиск устройств
        /// <summary>
        /// Поиск устройств в/в: опрашивает адреса MinAddrSearch..MaxAddrSearch внутренней шины и
        /// внешние MODBUS-устройства проекта. Найденные модули добавляются, о расхождениях с
        /// записями спрашивается оператор (ShowMessageFlag, окно FindMenuForm). FindState - проценты.
        /// </summary>
        public void FindDevices()
        {
            int Done = 0;
            int Total;
            byte Typ;
            byte Err = 0;
            ushort[] Ans;
            PeriferalsClass Per;
            // The external devices are copied out under the lock before polling starts, so
            // removing a record later does not disturb the loop over Ext.
            ArrayList Ext = new ArrayList();
            try
            {
                lock (Periferals.SyncRoot)
                {
                    foreach (PeriferalsClass aa in Periferals) if (aa.ExternalDevice && aa.Type != 0) Ext.Add(aa);
                }
                // With MinAddrSearch 1, MaxAddrSearch 10 and two external devices, Total is 12.
                // Done * 99 / Total stays at or below 99 until the final 100.
                Total = MaxAddrSearch - MinAddrSearch + 1 + Ext.Count;

                // Внутренняя шина
                for (int a = MinAddrSearch; a <= MaxAddrSearch && !StopFind; a++)
                {
                    // The shared Addr field holds the address currently being polled.
                    Addr = (byte)a;
                    Typ = GetModuleType(Addr);
                    Per = null;
                    lock (Periferals.SyncRoot)
                    {
                        foreach (PeriferalsClass aa in Periferals)
                        {
                            // Only internal records are matched by address. An external record
                            // with the same address is not counted as a match.
                            if (!aa.ExternalDevice && aa.Address == Addr) { Per = aa; break; }
                        }
                    }
                    // There are four cases. No record and an answer adds a module if there is
                    // room. A record with no answer asks question 2. A different type asks
                    // question 1. The same type resets the line counters.
                    if (Per == null)
                    {
                        // When MaxPeriferalsCount is reached, a newly found module is not added
                        // and no event is sent.
                        if (Typ != 0 && Periferals.Count < MaxPeriferalsCount)
                        {
                            Per = AddPeriferal("Устройство " + a.ToString());
                            Per.Address = Addr;
                            SetModuleType(Per, Typ);
                            SendEvent("Найдено устройство [" + Typ.ToString() + "] по адресу " + a.ToString() + ".");
                        }
                    }
                    else if (Typ == 0)
                    {
                        if (AskOperator(2)) RemovePeriferal(Per);
                    }
                    else if (Typ != Per.Type)
                    {
                        if (AskOperator(1)) SetModuleType(Per, Typ);
                    }
                    else
                    {
                        Per.LineState = 0;
                        Per.MissingParcels = 0;
                    }
                    Done++;
                    // For example, Done 5 of Total 12 gives 5 * 99 / 12 = 41.
                    FindState = (byte)(Done * 99 / Total);
                }

                // Внешние устройства, подключённые по MODBUS
                foreach (PeriferalsClass aa in Ext)
                {
                    // Breaking out here leaves the remaining devices uncounted in Done, so
                    // FindState jumps straight to 100.
                    if (StopFind || ExtDevEn == 0) break;
                    Addr = aa.Address;
                    // The register is read only when oCOM exists and both the device-wide protocol
                    // and this record's protocol are MODBUS. Otherwise question 4 is asked and the
                    // record is kept.
                    if (oCOM == null || OutCOM_Protocol != ProtocolType.MODBUS || aa.OutCOM_Protocol != ProtocolType.MODBUS)
                    {
                        AskOperator(4);
                    }
                    else
                    {
                        // The module reports its type in input register 1024, as IsThisType reads it.
                        int i = -1;
                        // i starts at -1, so the register is read up to MaxRecieveRepeated + 1
                        // times. For example, with MaxRecieveRepeated 2 it is read at most 3
                        // times, stopping at the first read with no error.
                        do
                        {
                            i++;
                            Ans = oCOM.ReadRegisters04(aa.Address, 1024, 1, ref Err);
                        }
                        while (Err != 0 && i < oCOM.MaxRecieveRepeated);
                        // If no valid answer arrives after the retries, question 3 is asked and
                        // the record is removed only on confirmation.
                        if (Err != 0 || Ans == null || Ans.Length == 0)
                        {
                            if (AskOperator(3)) RemovePeriferal(aa);
                        }
                        else if (Ans[0] != aa.Type)
                        {
                            // If the type differs, question 5 is asked. Only on confirmation is
                            // the record retyped and saved with SaveSettings(false).
                            if (AskOperator(5))
                            {
                                aa.Type = Ans[0];
                                aa.Types = "[" + Ans[0].ToString() + "]";
                                aa.LineState = 0;
                                aa.SaveSettings(false);
                            }
                        }
                        else aa.LineState = 0;
                    }
                    Done++;
                    FindState = (byte)(Done * 99 / Total);
                }
            }
            catch (Exception Exc)
            {
                // An exception ends the search early, but the lines after the catch still run, so
                // FindState reaches 100 and StopFind is cleared.
                SendError("Поиск устройств. " + Exc.Message);
            }
            // The search form takes 100 % as the end of the search and, after an abort, waits for
            // StopFind to be cleared.
            FindState = 100;
            StopFind = false;
        }

        /// <summary>
        /// Тип модуля по адресу внутренней шины (посылка ":адрес;0;"), 0 - нет ответа
        /// </summary>
        private byte GetModuleType(byte Address)
        {
            string Answer = "";
            string Data = "";
            byte adr = 0;
            int i = -1;
            // Without an internal port every address reads as 0, which the search treats as no
            // module.
            if (COM == null) return 0;
            // The request is sent again until a non-empty answer arrives, up to MaxRecieveRepeated
            // + 1 times. A nonzero Transmit result returns 0 at once, without retrying.
            do
            {
                i++;
                if (COM.Transmit(":" + Address.ToString() + ";0;") != 0) return 0;
                Answer = COM.Receive();
            }
            while (Answer == "" && i < COM.MaxRecieveRepeated);
            // The parsed reply address must equal the polled address. A reply from another address
            // counts as no answer.
            if (Answer == "" || COM.ParcelAnalize(Answer, ref adr, ref Data) == 0 || adr != Address) return 0;
            // The reply data must parse as a byte. "38" gives 38, while "300" or non-numeric text
            // is caught and gives 0.
            try { return Convert.ToByte(Data); }
            catch { return 0; }
        }

        /// <summary>
        /// Записывает тип найденного модуля; у модуля 38 каналы строятся по числу входов и реле,
        /// которое он сообщает (группами по 8, как проверяет IsThisType), у модуля 37 - по числу
        /// каналов в ответе на его опрос (10 знаков на канал, как их разбирает General_thread)
        /// </summary>
        private unsafe void SetModuleType(PeriferalsClass Per, byte Typ)
        {
            string Data = "";
            byte adr = 0;
            // The common fields are set first. ExternalDevice is set to false because the module
            // was found on the internal bus.
            Per.Type = Typ;
            Per.Types = "[" + Typ.ToString() + "]";
            Per.ExternalDevice = false;
            Per.LineState = 0;
            // The channel count is the reply length divided by 10 using integer division, so a
            // 35-character reply gives 3 channels. If the reply cannot be parsed, the channel list
            // stays as it was.
            if (Typ == 37)
            {
                COM.Transmit(":" + Per.Address.ToString() + ";37;010001;");
                if (COM.ParcelAnalize(COM.Receive(), ref adr, ref Data) != 0)
                {
                    // The list is rebuilt under its own lock, and ADCCount is zeroed before the
                    // AddChannal calls.
                    lock (Per.Channal.SyncRoot)
                    {
                        Per.Channal.Clear();
                        Per.ADCCount = 0;
                        for (int i = 0; i < Data.Length / 10; i++) Per.AddChannal("0");
                    }
                }
            }
            if (Typ == 38)
            {
                // If a reply fails, dn or rn stays 0 and no channels of that kind are made. The
                // unsafe modifier is needed for the &dn and &rn pointers passed to StrToHex.
                byte dn = 0, rn = 0;
                COM.Transmit(":" + Per.Address.ToString() + ";37;01;");
                if (COM.ParcelAnalize(COM.Receive(), ref adr, ref Data) != 0) COM.StrToHex(&dn, Data, 2, 1);
                COM.Transmit(":" + Per.Address.ToString() + ";37;02;");
                if (COM.ParcelAnalize(COM.Receive(), ref adr, ref Data) != 0) COM.StrToHex(&rn, Data, 2, 1);
                lock (Per.Channal.SyncRoot)
                {
                    Per.Channal.Clear();
                    Per.DInCount = 0;
                    Per.RelayCount = 0;
                    // With dn 2 and rn 1 there are 16 channels of kind "1" followed by 8 of kind
                    // "2", so inputs always come before relays.
                    for (int i = 0; i < dn * 8; i++) Per.AddChannal("1");
                    for (int i = 0; i < rn * 8; i++) Per.AddChannal("2");
                }
            }
            // The record is saved in full after its parameters are rebuilt.
            Per.GetParamsFromADC();
            Per.SaveSettings(true);
        }

        private void RemovePeriferal(PeriferalsClass Per)
        {
            // The record is marked deleted and its files are removed before it leaves the list.
            // Its Name is still read afterwards for the event text.
            Per.SetDeleted();
            Per.DeleteSettings();
            lock (Periferals.SyncRoot)
            {
                Periferals.Remove(Per);
            }
            SendEvent("Удалена запись об устройстве " + Per.Name + ".");
        }

        /// <summary>
        /// Просит FindMenuForm показать вопрос номер Flag и ждёт ответа оператора
        /// </summary>
        /// <returns>True - оператор подтвердил (Okfunc)</returns>
        private bool AskOperator(byte Flag)
        {
            // bOk is cleared before the flag is set, so an earlier confirmation cannot be taken
            // for this question. Polling every 100 ms keeps the search thread waiting, and
            // StopFind turns any answer into false.
            bOk = false;
            ShowMessageFlag = Flag;
            while (ShowMessageFlag != 0 && !StopFind) System.Threading.Thread.Sleep(100);
            return bOk && !StopFind;
        }
        #endregion
    }
}
