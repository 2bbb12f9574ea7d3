/*
 * Keeps one report over a formula evaluated from the device's pens. Each RefreshReport call
 * decides whether the report is online, evaluates the formula, and adds the result to a running
 * sum, minimum, maximum and time integral for the current interval. Interval boundaries come
 * either from a sync object's value (type 0) or from calendar rules aligned to a sync hour (types
 * 1 to 4). Each interval is kept as one fixed-size page in a per-report file: SaveReport appends a
 * page when an interval opens and rewrites the last page when it closes, while ReadReport,
 * DelReport and DelAllReport read and prune that file. Settings go to a separate text file written
 * by SaveSettings and read back line by line in the same order by LoadSettings, which also
 * restores the statistics from the last stored page.
 */
using System;
using System.Collections;
using System.IO;

namespace SELVETIX.Variables
{
    /// <summary>
    /// The statistics fields below are the live state of the open interval. SaveReport and
    /// ReadReport map them one to one onto a stored page, and most mutating methods serialise on
    /// lock(this).
    /// </summary>
    public class ReportClass : NamesClass
    {
        /// <summary>
        /// Unit appended to the instantaneous, average, minimum and maximum strings. RazmInt is
        /// used only for the integral string.
        /// </summary>
        public string Razm = "м^3/ч";
        public string RazmInt = "м^3";

        /// <summary>
        /// 0 makes RefreshReport only force OnLine to false; 1 runs the report. The value is an
        /// index into Constants_Enums.OnOff.
        /// </summary>
        public byte ReportState;
        /// <summary>
        /// 0: an interval lasts while SyncObject's value is above zero. 1: slices of RepPeriod
        /// aligned to SyncHour. 2, 3, 4: intervals ending at the sync hour on the next day, the
        /// first of the next month, or the first of the next year (see RefreshReport).
        /// </summary>
        public byte ReportType;
        /// <summary>
        /// RepPeriod is the length derived from RepPeriodID through the hour table in
        /// Set_RepPeriod. The defaults agree, since index 4 in that table is 6 hours.
        /// </summary>
        public TimeSpan RepPeriod = TimeSpan.FromHours(6);
        public byte RepPeriodID = 4;
        /// <summary>
        /// IntegrOn 0x01 enables accumulation into SummIntegr. IntegrNegFlow 0x01 also lets
        /// negative samples into the integral.
        /// </summary>
        public byte IntegrOn = 0x00;
        public byte IntegrNegFlow = 0x00;
        /// <summary>
        /// Unit of elapsed time used by the integral: 0 hours, 1 minutes, 2 seconds. It should
        /// match the time unit inside Razm so that SummIntegr comes out in RazmInt.
        /// </summary>
        public byte TimeScale = 0x00;
        /// <summary>
        /// SyncTime is SyncHour as a TimeSpan. Both are changed together, only by Set_SyncTime.
        /// </summary>
        public TimeSpan SyncTime = TimeSpan.FromHours(0);
        public byte SyncHour = 0x00;
        /// <summary>
        /// For type 0 reports, the report is online while this object's names object has a pValue
        /// above zero. A null object keeps the report offline.
        /// </summary>
        public DPenClass SyncObject = null;

        public ArrayList arDB = new ArrayList();
        /// <summary>
        /// Formula text. Func holds the same formula for evaluation, and Set_Calc keeps the two in
        /// step. Pens are registered in Func as parameters D1, D2 and so on.
        /// </summary>
        public String Calc = "0";
        public FuncCalc Func = new FuncCalc();

        /// <summary>
        /// Bounds of the open interval. The minimum date in both fields means no interval is open,
        /// which makes RefreshReport open a new one without closing a page. For type 0 both bounds
        /// equal the switch-on time while the report runs.
        /// </summary>
        public DateTime onEvent = new DateTime(1, 1, 1);
        public DateTime offEvent = new DateTime(1, 1, 1);
        /// <summary>
        /// Backing field for OnLine. It is changed only through the OnLine setter, except in
        /// Set_ReportType, which clears it directly and so saves no page.
        /// </summary>
        private bool pOnLine = false;
        /// <summary>
        /// Average holds the running sum, not the mean, and AveragePC holds the sample count. For
        /// samples 10, 20 and 30 the fields are 60 and 3, and Getstr_Average shows 20.
        /// </summary>
        public double Average = 0;
        public int AveragePC = 1;
        public double MinVal = 0;
        public DateTime MinValTime = Menu.Time.GetDateTime();
        public double MaxVal = 0;
        public DateTime MaxValTime = Menu.Time.GetDateTime();
        /// <summary>
        /// Integral so far. LastIntegrVal and LastIntegrValTime are the previous accepted sample,
        /// which the next step multiplies by the elapsed time.
        /// </summary>
        public double SummIntegr = 0;
        private double LastIntegrVal = 0;
        DateTime LastIntegrValTime = Menu.Time.GetDateTime();
        /// <summary>
        /// Counts off-to-on transitions of OnLine inside a calendar interval. It is reset when each
        /// new interval opens.
        /// </summary>
        public int BreaksCount = 0;

        public int MaxDataCount = 60;
        //таблица перьев для отчёта
        public ArrayList Data = new ArrayList();

        /// <summary>
        /// Bytes per stored page; SaveReport fills 48 of them and the last two stay zero.
        /// MaxPageCount caps the page count, and at the cap SaveReport drops the oldest page.
        /// </summary>
        public byte PageLength = 50;
        public int MaxPageCount = 1000;

        #region ReportState свойства
        public byte Get_ReportState()
        {
            return ReportState;
        }

        public string Getstr_ReportState()
        {
            return Constants_Enums.OnOff[ReportState];
        }

        public void Set_ReportState(byte val)
        {
            // An out-of-range value is clamped to the last entry rather than rejected. An event is
            // raised only when the state actually changes.
            if (val >= Constants_Enums.OnOff.Length)
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            if (this.ReportState != val)
            {
                ReportState = val;
                if (ReportState == 0x00)
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Отчёт " + this.Name + " выключен", 0));
                }
                else
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Отчёт " + this.Name + " включен", 0));
                }
            }
        }
        #endregion
        #region ReportType свойства
        public byte Get_ReportType()
        {
            return ReportType;
        }

        public string Getstr_ReportType()
        {
            return Constants_Enums.ReportType[ReportType];
        }

        public void Set_ReportType(byte val)
        {
            // Same clamping as the other byte setters. A change of type always restarts the
            // interval.
            if (val >= Constants_Enums.ReportType.Length)
                val = (byte)(Constants_Enums.ReportType.Length - 1);
            if (this.ReportType != val)
            {
                lock (this)
                {
                    // Both bounds set to the same minimum date make the next RefreshReport see the
                    // clock as past offEvent and open a fresh interval. Because onEvent then
                    // equals offEvent, it skips closing a page that belongs to the old type.
                    onEvent = new DateTime(1, 1, 1);
                    offEvent = new DateTime(1, 1, 1);
                    if (val == 0x00)
                    {
                        // Cleared on the field, not through OnLine, so no page is closed here. The
                        // next RefreshReport sets OnLine from the sync object, and switching on
                        // then opens a page.
                        pOnLine = false;
                    }
                    ReportType = val;
                }
            }
        }
        #endregion
        #region IntegrOn свойства
        public byte Get_IntegrOn()
        {
            return IntegrOn;
        }

        public string Getstr_IntegrOn()
        {
            return Constants_Enums.OnOff[IntegrOn];
        }

        public void Set_IntegrOn(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            if (this.IntegrOn != val)
            {
                IntegrOn = val;
                if (IntegrOn == 0x00)
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Отчёт " + this.Name + "->интегратор выключен", 0));
                }
                else
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Отчёт " + this.Name + "->интегратор включен", 0));
                }
            }
        }
        #endregion
        #region IntegrNegFlow свойства
        public byte Get_IntegrNegFlow()
        {
            return IntegrNegFlow;
        }

        public string Getstr_IntegrNegFlow()
        {
            return Constants_Enums.OnOff[IntegrNegFlow];
        }

        public void Set_IntegrNegFlow(byte val)
        {
            if (val >= Constants_Enums.OnOff.Length)
                val = (byte)(Constants_Enums.OnOff.Length - 1);
            if (this.IntegrNegFlow != val)
            {
                IntegrNegFlow = val;
                if (IntegrNegFlow == 0x00)
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Отчёт " + this.Name + "->обратный поток интегратора запрещён", 0));
                }
                else
                {
                    Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Отчёт " + this.Name + "->обратный поток интегратора разрешён", 0));
                }
            }
        }
        #endregion
        #region Razm свойства
        public string Get_Razm()
        {
            return Razm;
        }

        public void Set_Razm(string val)
        {
            // An empty string is ignored and keeps the previous unit. A null argument throws at
            // the Length check.
            if (val.Length > 0)
            {
                Razm = val;
            }
        }
        #endregion
        #region TimeScale свойства
        public byte Get_TimeScale()
        {
            return TimeScale;
        }

        public string Getstr_TimeScale()
        {
            return Constants_Enums.TimeScale[TimeScale];
        }

        public void Set_TimeScale(byte val)
        {
            // Clamped like the other byte setters. A change takes effect at the next integration
            // step, which also converts the time elapsed before the change in the new unit.
            if (val >= Constants_Enums.TimeScale.Length)
                val = (byte)(Constants_Enums.TimeScale.Length - 1);
            if (this.TimeScale != val)
            {
                TimeScale = val;
                Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Отчёт " + this.Name + "->изменён масштаб по оси времени", 0));
            }
        }
        #endregion
        #region RazmInt свойства
        public string Get_RazmInt()
        {
            return RazmInt;
        }

        /// <summary>
        /// Same rule as Set_Razm: an empty string keeps the previous integral unit.
        /// </summary>
        public void Set_RazmInt(string val)
        {
            if (val.Length > 0)
            {
                RazmInt = val;
            }
        }
        #endregion
        #region RepPeriodID свойства
        public byte Get_RepPeriod()
        {
            return RepPeriodID;
        }

        public string Getstr_RepPeriod()
        {
            return Constants_Enums.RepPeriod[RepPeriodID];
        }

        public void Set_RepPeriod(byte val)
        {
            if (val >= Constants_Enums.RepPeriod.Length)
                val = (byte)(Constants_Enums.RepPeriod.Length - 1);
            if (RepPeriodID != val)
            {
                lock (this)
                {
                    // Hour table indexed by RepPeriodID. The clamp above bounds val by
                    // Constants_Enums.RepPeriod, and this table has seven entries.
                    double[] pt = { 1, 2, 3, 4, 6, 8, 12 };
                    RepPeriod = TimeSpan.FromHours(pt[val]);
                    // For periodic reports the open interval's end moves by the difference in
                    // length, so the current interval keeps its start and takes the new length.
                    // Going from index 4 (6 h) to index 1 (2 h) moves offEvent 4 hours earlier.
                    if (ReportType == 0x01)
                    {
                        // If offEvent still holds the minimum date, Subtract throws. The empty
                        // catch leaves offEvent as it is, and RefreshReport opens a fresh interval
                        // at its next call.
                        try
                        {
                            if (RepPeriodID > val)
                            {
                                offEvent = offEvent.Subtract(TimeSpan.FromHours(pt[RepPeriodID] - pt[val]));
                            }
                            else
                            {
                                offEvent = offEvent.Add(TimeSpan.FromHours(pt[val] - pt[RepPeriodID]));
                            }
                        }
                        catch { }
                    }
                    // Assigned last because the shift above needs the old index.
                    RepPeriodID = val;
                };
            }
        }
        #endregion
        #region SyncTime свойства
        public string Get_SyncTime()
        {
            // Returns the hour as text. This is the value SaveSettings writes and Set_SyncTime
            // parses back.
            return SyncHour.ToString();
        }

        public void Set_SyncTime(string val)
        {
            byte val1;
            byte ec = 0;
            // The parsed hour is taken only when StrToByte reports 0 through val1, the hour is 0
            // to 23, and it differs from the current one. For example, "6" sets SyncTime to 6:00,
            // while "24" is ignored.
            ec = this.StrToByte(val, out val1);
            if ((ec >= 0) && (ec < 24) && (val1 == 0) && (this.SyncHour != ec))
            {
                lock (this)
                {
                    // SyncTime and SyncHour change together under the same lock RefreshReport
                    // holds, so a refresh never sees one without the other.
                    SyncTime = TimeSpan.FromHours(ec);
                    SyncHour = ec;
                };
            }
        }
        public void AddSyncObject(int i, int j)
        {
            int n = -1;
            lock (this)
            {
                // Negative indices leave the current SyncObject in place.
                if ((j < 0) || (i < 0))
                    return;
                SyncObject = new DPenClass(i, j, ParentDevice);

                // Keeps only the text after the first '|': "Device|Flow" becomes "Flow". A name
                // with no '|', or one that ends in '|', is kept whole.
                n = SyncObject.Name.IndexOf('|');
                if ((n != -1) && ((n + 1) < SyncObject.Name.Length))
                    SyncObject.Name = SyncObject.Name.Substring(n + 1);
            }
        }
        public string Get_strSyncObject()
        {
            if (SyncObject != null)
                return SyncObject.Name;
            return "";
        }
        #endregion
        #region OnLine свойства
        /// <summary>
        /// The setter does work only on a change. pOnLine is written last, so SaveReport, which
        /// skips closing writes while OnLine is false, still sees the report as online when it
        /// switches off.
        /// </summary>
        public bool OnLine
        {
            get
            {
                return pOnLine;
            }
            set
            {
                if (value != pOnLine)
                {
                    // For type 0, each on/off transition is itself the interval boundary:
                    // switching on opens a page and switching off closes it.
                    if (ReportType == 0x00)
                    {
                        if (value == true)
                        {
                            bool e;
                            double val = 0;
                            val = Func.GetFuncResult(out e);
                            // If the formula fails, the mean and the extremes keep their old
                            // values. The integral, the bounds and the break count are still reset
                            // before the new page is written.
                            if (e == false)
                            {
                                State = 0x00;
                                Value = val;
                                Average = Value;
                                AveragePC = 1;
                                MinVal = Value;
                                MaxValTime = MinValTime = ParentDevice.Now_Time;
                                MaxVal = Value;
                            }
                            SummIntegr = 0;
                            LastIntegrVal = 0;
                            // onEvent and offEvent are equal while a type 0 interval runs, so
                            // Getstr_offEvent shows dashes for type 0.
                            offEvent = LastIntegrValTime
                                = onEvent = ParentDevice.Now_Time;
                            BreaksCount = 0;
                            // newby true appends a page for the interval that has just opened.
                            SaveReport(true);
                        }
                        else
                        {
                            // Stamps the closing time; SaveReport(false) then overwrites the page
                            // that was opened when the report went online.
                            offEvent = ParentDevice.Now_Time;
                            SaveReport(false);
                        }
                    }
                    else
                    {
                        if (value == true)
                        {
                            // For calendar types the interval keeps running, and a return to
                            // online only counts a break.
                            BreaksCount++;
                        }
                    }
                    pOnLine = value;
                }
            }
        }
        #endregion
        #region Calc свойства
        public string Get_Calc()
        {
            return Calc;
        }

        public void Set_Calc(string val)
        {
            if (val.Length > 0)
            {
                if (val != this.Calc)
                {
                    lock (this)
                    {
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(this.Name
                            + "->Изменена формула отчёта: "
                            + this.Calc + " >> " + val, 0));
                        Calc = val;
                        Func.Function = val;
                    };
                }
            }
        }
        #endregion
        #region Value свойства
        /// <summary>
        /// Wraps the base pValue. RefreshReport and the OnLine setter update it only after a
        /// successful evaluation, so after an error it keeps the last good value.
        /// </summary>
        public double Value
        {
            get
            {
                return pValue;
            }
            set
            {
                if (this.pValue != value)
                {
                    this.pValue = value;
                }
            }
        }

        public string Getstr_Value()
        {
            // While offline only dashes and the unit are shown, so a stale value is never
            // displayed.
            if (OnLine)
                return Value.ToString("#0.0000") + " " + Razm;
            else
                return "--- " + Razm;
        }

        public string Getstr_onEvent()
        {
            // The invariant "T" pattern gives HH:mm:ss, so the text reads dd.MM.yyyy HH:mm:ss on
            // any culture.
            if (OnLine)
                return onEvent.ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                    + " " + onEvent.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            else
                return "-.-.- -:-:-";
        }

        public string Getstr_offEvent()
        {
            // For type 0, offEvent equals onEvent while the report runs, so only calendar types
            // show an end time.
            if ((ReportType > 0x00) && OnLine)
                return offEvent.ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                    + " " + offEvent.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            else
                return "-.-.- -:-:-";
        }
        public string Getstr_Average()
        {
            if (OnLine)
            {
                // Divides the running sum by the sample count. New intervals set AveragePC to 1,
                // so the "---" branch appears only when a stored page restored a count of 0 or
                // less.
                if (AveragePC > 0)
                    return (Average / AveragePC).ToString("#0.0000") + " " + Razm;
                else
                    return "---";
            }
            else
                return "--- " + Razm;
        }

        public string Getstr_MinVal()
        {
            if (OnLine)
                return MinVal.ToString("#0.0000") + " " + Razm;
            else
                return "--- " + Razm;
        }

        public string Getstr_MaxVal()
        {
            if (OnLine)
                return MaxVal.ToString("#0.0000") + " " + Razm;
            else
                return "--- " + Razm;
        }

        public string Getstr_SummIntegr()
        {
            if (OnLine)
                return SummIntegr.ToString("#0.0000") + " " + RazmInt;
            else
                return "--- " + RazmInt;
        }
        #endregion

        /// <summary>
        /// Meant to be called repeatedly. Each call takes one sample of the formula at
        /// ParentDevice.Now_Time. With the report switched off it only forces OnLine to false,
        /// which for type 0 closes an open page.
        /// </summary>
        public void RefreshReport()
        {
            bool e;
            double val = 0;
            if (ReportState == 0x01)
            {
                int er = 0;
                lock (this)
                {
                    // Calendar types are always online while the report is on. Type 0 follows the
                    // sync object, and a missing object or names object counts as off.
                    if (ReportType > 0x00)
                    {
                        OnLine = true;
                    }
                    else
                    {
                        if (SyncObject != null)
                        {
                            if (SyncObject.GetNamesObject() != null)
                            {
                                if (SyncObject.GetNamesObject().pValue > 0)
                                {
                                    OnLine = true;
                                }
                                else
                                {
                                    OnLine = false;
                                }
                            }
                            else
                            {
                                OnLine = false;
                            }
                        }
                        else
                        {
                            OnLine = false;
                        }
                    }
                    if (OnLine)
                    {
                        #region Расчёт средних, минимальных, максимальных, интегрированных значений
                        // A failed evaluation keeps the last good Value. State holds the error
                        // code, which blocks accumulation below.
                        val = Func.GetFuncResult(out e);
                        if (e == true)
                        {
                            // Error events are raised only when the code changes, so a lasting
                            // fault is reported once. Codes below 100 go out as events and the
                            // rest as alarms.
                            if (State != Func.LastErrorCode)
                            {
                                State = Func.LastErrorCode;
                                if (State < 100)
                                    er = 1; //EVENT
                                else
                                    er = 3; //ALARM
                                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Отчёт " + this.Name + "->"
                                    + Func.LastError, er));
                            }
                        }
                        else
                        {
                            // State 0 lets the sample into the mean, the extremes and the integral
                            // below.
                            State = 0x00;
                            Value = val;
                        }
                        DateTime DT = ParentDevice.Now_Time;
                        // Outside the open interval, or with both bounds at the minimum date, a
                        // calendar report closes the old page, restarts every statistic from the
                        // current value, computes new bounds and appends a page. Type 0 bounds are
                        // equal and lie behind the clock, so the inner check keeps type 0 out of
                        // this path.
                        if ((DT < onEvent) ||
                            (DT > offEvent))
                        {
                            if (ReportType != 0x00)
                            {
                                // Equal bounds mean no real interval was open, for example after
                                // Set_ReportType, so there is no page to close.
                                if (onEvent != offEvent)
                                    SaveReport(false);
                                #region Значения
                                // The new interval starts with this sample counted once.
                                // LastIntegrVal 0 makes the first integration step add nothing.
                                Average = Value;
                                AveragePC = 1;
                                MinVal = Value;
                                MinValTime = DT;
                                MaxVal = Value;
                                MaxValTime = DT;
                                SummIntegr = 0;
                                LastIntegrVal = 0;
                                LastIntegrValTime = DT;
                                BreaksCount = 0;
                                #endregion
                                #region Границы интервала
                                DateTime temp1 = DT;
                                // The interval starts at the current time, not at an aligned
                                // boundary; only its end is aligned.
                                onEvent = temp1;
                                DateTime temp = temp1;
                                // sync starts at today's date plus the sync hour. Each case below
                                // turns it into the first boundary after DT.
                                DateTime sync = temp1.Date.Add(SyncTime);
                                switch (ReportType)
                                {
                                    // Steps sync by RepPeriod until it is the first boundary after
                                    // temp. With SyncHour 0, a 6 h period and 14:30, sync goes
                                    // 0:00, 6:00, 12:00, 18:00, so the page ends at 18:00. With
                                    // SyncHour 20 and 09:00, sync steps back to 14:00 and stops,
                                    // since 09:00 is not before 08:00.
                                    case 0x01:
                                        if (temp < sync)
                                        {
                                            while (temp < sync.Subtract(RepPeriod))
                                                sync = sync.Subtract(RepPeriod);
                                        }
                                        else
                                        {
                                            while (temp >= sync)
                                                sync = sync.Add(RepPeriod);
                                        }
                                        offEvent = sync;
                                        break;
                                    // Daily: the page ends at today's sync hour if that is still
                                    // ahead, otherwise at tomorrow's. With SyncHour 8 and a time
                                    // of 10:00, it ends at 8:00 tomorrow.
                                    case 0x02:
                                        if (temp >= sync)
                                        {
                                            offEvent = sync.AddDays(1);
                                        }
                                        else
                                        {
                                            offEvent = sync;
                                        }
                                        break;
                                    // Monthly: the boundary is the first of the month at the sync
                                    // hour. Once that has passed, the page ends on the first of
                                    // the next month.
                                    case 0x03:
                                        sync = new DateTime(sync.Year, sync.Month, 1);
                                        sync = sync.Add(SyncTime);
                                        if (temp >= sync)
                                        {
                                            offEvent = sync.AddMonths(1);
                                        }
                                        else
                                        {
                                            offEvent = sync;
                                        }
                                        break;
                                    // Yearly: the same rule applied to the first of January.
                                    case 0x04:
                                        sync = new DateTime(sync.Year, 1, 1);
                                        sync = sync.Add(SyncTime);
                                        if (temp >= sync)
                                        {
                                            offEvent = sync.AddYears(1);
                                        }
                                        else
                                        {
                                            offEvent = sync;
                                        }
                                        break;
                                }
                                #endregion

                                // Appends the page for the new interval and returns, so this
                                // sample, already counted above, is not accumulated a second time.
                                SaveReport(true);
                                return;
                            }
                        }
                        // Only good samples count. During a formula error the mean, the extremes
                        // and the integral stay frozen.
                        if (State == 0x00)
                        {
                            Average += Value;
                            AveragePC++;
                            if (Value < MinVal)
                            {
                                MinVal = Value;
                                MinValTime = DT;
                            }
                            if (Value > MaxVal)
                            {
                                MaxVal = Value;
                                MaxValTime = DT;
                            }

                            // Step-rule integral: the previous sample's value is multiplied by the
                            // time since that sample was taken. A held value of 10 m^3/h with the
                            // next sample 30 min later gives k = 0.5 at TimeScale 0, so SummIntegr
                            // grows by 5.
                            if (IntegrOn == 0x01)
                            {
                                // With negative flow not allowed, a negative sample is skipped
                                // without moving LastIntegrValTime. The next accepted sample then
                                // multiplies the earlier value by the whole span, including the
                                // skipped time.
                                if (IntegrNegFlow == 0x01 || Value >= 0)
                                {
                                    double k = 0;
                                    // A TimeScale outside 0 to 2 leaves k at 0. That step adds
                                    // nothing, but it still moves the last sample forward.
                                    switch (TimeScale)
                                    {
                                        case 0x00:
                                            TimeSpan dtm = DT.Subtract(LastIntegrValTime);
                                            k = dtm.TotalHours;
                                            break;
                                        case 0x01:
                                            TimeSpan dts = DT.Subtract(LastIntegrValTime);
                                            k = dts.TotalMinutes;
                                            break;
                                        case 0x02:
                                            double dblk;
                                            dblk = DT.Subtract(LastIntegrValTime).TotalSeconds;

                                            k = dblk;
                                            break;
                                    }
                                    SummIntegr += LastIntegrVal * k;
                                    LastIntegrVal = Value;
                                    LastIntegrValTime = DT;
                                }
                            }
                        }
                        #endregion
                    }
                };
            }
            else
                OnLine = false;
        }
        #region Data - добавление/удаление перьев

        /// <summary>
        /// i indexes ParentDevice.Pen, and an index out of range does nothing. The pen becomes
        /// formula parameter "D" plus the new count, so the third pen added is D3.
        /// </summary>
        public void AddData(int i, int j)
        {
            lock (this)
            {
                if ((i < 0) || (i >= ParentDevice.Pen.Count))
                    return;
                Data.Add(ParentDevice.Pen[i]);
                Func.AddParam("D" + Data.Count.ToString(), (NamesClass)ParentDevice.Pen[i]);
            }
        }

        public void RemoveDataAt(int index)
        {
            lock (this)
            {
                // The formula parameter is removed before the bounds check. Data itself changes
                // only for an index below its count.
                Func.DelParam(index);
                if (index >= Data.Count)
                    return;
                Data.RemoveAt(index);
            }
        }

        #endregion

        #region Загрузка/Сохранение/Очистка
        /// <summary>
        /// Reads the settings from PrjDir\PrjName\Reports\Index\Report.selvetix in the line order
        /// SaveSettings writes, applying each through its setter. It then reloads the sync object,
        /// the pens and the last stored page. Returns false when the folder or a file is missing or
        /// anything throws; a missing folder raises no event.
        /// </summary>
        public bool LoadSettings()
        {
            String sr1;
            StreamReader f1 = null;
            StreamReader f2 = null;
            FileStream fs = null;

            byte val1 = 0;
            byte b1;
            int val2 = 0;
            String path = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\" + "Reports"
                + "\\" + Index.ToString();
            bool flag = true;
            try
            {
                if (!Directory.Exists(path))
                    return false;
                if (!File.Exists(path + "\\" + "Report.selvetix"))
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(
                        "Файл отчёта не найден. Загрузка настроек невозможна.", 0));
                    return false;
                }

                f1 = new StreamReader(path + "\\" + "Report.selvetix");
                // Line order: name, formula, state, type, integrator on, negative flow, unit, time
                // scale, integral unit, period index, sync hour. The setters raise their change
                // events, and Set_ReportType resets the bounds before the last page restores them
                // further down.
                this.Set_Name(f1.ReadLine());
                // If the file ends here, Set_Calc receives null and throws at its Length check.
                // The catch turns that into a false result.
                this.Set_Calc(f1.ReadLine());

                sr1 = f1.ReadLine();
                b1 = this.StrToByte(sr1, out val1);
                // Each numeric line is applied only when StrToByte reports 0 through val1;
                // otherwise the field keeps its current value.
                if (val1 == 0)
                    this.Set_ReportState(b1);

                sr1 = f1.ReadLine();
                b1 = this.StrToByte(sr1, out val1);
                if (val1 == 0)
                    this.Set_ReportType(b1);

                sr1 = f1.ReadLine();
                b1 = this.StrToByte(sr1, out val1);
                if (val1 == 0)
                    this.Set_IntegrOn(b1);

                sr1 = f1.ReadLine();
                b1 = this.StrToByte(sr1, out val1);
                if (val1 == 0)
                    this.Set_IntegrNegFlow(b1);

                this.Set_Razm(f1.ReadLine());

                sr1 = f1.ReadLine();
                b1 = this.StrToByte(sr1, out val1);
                if (val1 == 0)
                    this.Set_TimeScale(b1);

                this.Set_RazmInt(f1.ReadLine());

                sr1 = f1.ReadLine();
                b1 = this.StrToByte(sr1, out val1);
                // The period is applied after the type, so Set_RepPeriod's offEvent shift follows
                // the newly loaded type.
                if (val1 == 0)
                    this.Set_RepPeriod(b1);

                this.Set_SyncTime(f1.ReadLine());

                // The sync object is restored only if its folder exists; otherwise SyncObject
                // keeps whatever it already held.
                if (Directory.Exists(Constants_Enums.PrjDir + ParentDevice.PrjName + "\\"
                    + "Reports" + "\\" + Index.ToString() + "\\DPenData\\SyncObject"))
                {
                    SyncObject = new DPenClass(ParentDevice);
                    SyncObject.LoadSettings(Constants_Enums.PrjDir + ParentDevice.PrjName + "\\"
                        + "Reports" + "\\" + Index.ToString() + "\\DPenData\\SyncObject");
                }

                //---Массив перьев---
                Data.Clear();
                // Pens are matched by their stored Index against the device's current pens under
                // Pen.SyncRoot. Unparsable lines and indices with no matching pen are skipped, so
                // the pens after them take lower D numbers.
                if (Directory.Exists(path + "\\PenData"))
                {
                    // A PenData folder without PenArray.selvetix ends the load with false after
                    // the settings above have already been applied.
                    if (!File.Exists(path + "\\PenData\\PenArray.selvetix"))
                    {
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(
                            "Файл массива перьев отчёта не найден.", 0));
                        return false;
                    }
                    f2 = new StreamReader(path + "\\PenData\\PenArray.selvetix");
                    sr1 = f2.ReadLine();
                    while (sr1 != null)
                    {
                        val2 = this.StrToInt(sr1, out val1);
                        if (val1 == 0)
                        {
                            lock (ParentDevice.Pen.SyncRoot)
                            {
                                foreach (PenClass p in ParentDevice.Pen)
                                {
                                    if (val2 == p.Index)
                                    {
                                        Data.Add(p);
                                        Func.AddParam("D" + Data.Count.ToString(), (NamesClass)p);
                                        break;
                                    }
                                }
                            }
                        }
                        sr1 = f2.ReadLine();
                    }
                }
                Data.TrimToSize();

                // Reads back the last complete page so a restart continues the open interval's
                // statistics. Integer division means a 175-byte file gives 3 pages and reads index
                // 2; an empty file gives index -1, which ReadReport rejects.
                long n = 0;
                path = Constants_Enums.ReportsStorage + "\\" + ParentDevice.PrjName + "\\" + Index.ToString();
                if (File.Exists(path + "\\" + "Report.selvetix"))
                {
                    fs = new FileStream(path + "\\" + "Report.selvetix"
                        , FileMode.Open, FileAccess.Read);
                    if (fs != null)
                        n = (long)Math.Floor((double)(fs.Length / PageLength));
                    else
                        n = 0;
                    // The fields are passed by ref, so ReadReport overwrites them in place.
                    // LastIntegrVal and pOnLine are not restored.
                    ReadReport(n - 1, ref onEvent, ref offEvent, ref Average, ref AveragePC, ref MaxVal, ref MaxValTime,
                        ref MinVal, ref MinValTime, ref SummIntegr, ref BreaksCount);
                }
            }
            catch (Exception ex)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров отчёта "
                    + Name + "." + ex.Message, 0));
                flag = false;
            }
            finally
            {
                if (f1 != null)
                    f1.Close();
                if (f2 != null)
                    f2.Close();
                if (fs != null)
                    fs.Close();
            }
            return flag;
        }

        /// <summary>
        /// File.Create truncates the settings file, so the written lines fully replace it. Pens are
        /// stored as their Index values, one per line, for LoadSettings to match back.
        /// </summary>
        public bool SaveSettings()
        {
            String path = Constants_Enums.PrjDir + ParentDevice.PrjName
                + "\\" + "Reports" + "\\" + Index.ToString();
            StreamWriter f1 = null;
            StreamWriter f2 = null;
            bool flag = true;
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                FileStream fs = System.IO.File.Create(path + "\\Report.selvetix");
                f1 = new StreamWriter(fs);

                f1.WriteLine(Name);
                f1.WriteLine(Calc);
                f1.WriteLine(ReportState.ToString());
                f1.WriteLine(ReportType.ToString());
                f1.WriteLine(IntegrOn.ToString());
                f1.WriteLine(IntegrNegFlow.ToString());
                f1.WriteLine(Razm);
                f1.WriteLine(TimeScale.ToString());
                f1.WriteLine(RazmInt);
                f1.WriteLine(RepPeriodID.ToString());
                // Written last, as the text that Set_SyncTime parses on load.
                f1.WriteLine(SyncHour.ToString());

                path += "\\" + "PenData";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                FileStream fs1 = System.IO.File.Create(path + "\\" + "PenArray.selvetix");
                f2 = new StreamWriter(fs1);
                foreach (PenClass p in Data)
                {
                    f2.WriteLine(p.Index.ToString());
                }

                if (SyncObject != null)
                {
                    path = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\" + "Reports"
                        + "\\" + Index.ToString() + "\\" + "DPenData";
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    // The sync object writes its own settings under DPenData\SyncObject, the
                    // folder LoadSettings checks for.
                    SyncObject.SaveSettings(path + "\\SyncObject");
                }
            }
            catch (Exception ex)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров отчёта " + Name + "."
                    + ex.Message, 0));
                flag = false;
            }
            finally
            {
                // The writers are flushed and closed in finally, so a failure partway through
                // still releases the files.
                if (f1 != null)
                {
                    f1.Flush();
                    f1.Close();
                }
                if (f2 != null)
                {
                    f2.Flush();
                    f2.Close();
                }
            }
            return flag;
        }

        /// <summary>
        /// Removes both the settings folder and the stored pages folder. Failures are reported as
        /// an error event and not thrown.
        /// </summary>
        public void DeleteSettings()
        {
            String path = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\" + "Reports"
                + "\\" + Index.ToString();
            String path1 = Constants_Enums.ReportsStorage + "\\" + ParentDevice.PrjName
                + "\\" + Index.ToString();
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                if (Directory.Exists(path1))
                    Directory.Delete(path1, true);
            }
            catch (Exception ex)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров отчёта " + Name + "."
                    + ex.Message, 0));
            }
        }
        #endregion

        /// <summary>
        /// With newby true, appends a page for a new interval; with false, overwrites the last page
        /// with the current statistics. Returns false without writing when device memory is flagged
        /// as full. A closing write while offline is skipped and counts as success.
        /// </summary>
        unsafe public bool SaveReport(bool newby)
        {
            if (ParentDevice.EndOfMemory)
                return false;
            if (!OnLine && !newby)
                return true;
            String path;
            FileStream fs = null;
            path = Constants_Enums.ReportsStorage + "\\" + ParentDevice.PrjName
                + "\\" + Index.ToString();
            bool flag = true;
            lock (this)
            {
                try
                {
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    fs = new FileStream(path + "\\Report.selvetix"
                        , FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    if (fs == null)
                        return false;
                    long pos = fs.Length;
                    // Overwrites from the start of the last page. If the file holds less than one
                    // page, the record is written at its end.
                    if (pos >= PageLength && !newby)
                        pos -= PageLength;
                    if (newby)
                    {
                        uint cnt = (uint)Math.Floor((double)(fs.Length / PageLength));
                        // At the cap the file is shifted one page toward its start, dropping the
                        // oldest page, and the new page is written over the old last page, so the
                        // length stays at MaxPageCount pages. With 1000 pages (50000 bytes), bytes
                        // 50 to 49999 move to 0 and the new page goes to 49950.
                        if (cnt >= MaxPageCount)
                        {
                            byte[] buf = new byte[fs.Length];
                            // The stream has just been opened, so this reads the whole file from
                            // its start.
                            fs.Read(buf, 0, buf.Length);
                            byte[] buf1 = new byte[fs.Length - PageLength];
                            int n = 0;
                            for (int i = PageLength; i < buf.Length; i++)
                            {
                                buf1[n] = buf[i];
                                n++;
                            }
                            fs.Seek(0, SeekOrigin.Begin);
                            fs.Write(buf1, 0, buf1.Length);
                            fs.Flush();
                            pos -= PageLength;
                        }
                    }
                    fs.Seek(pos, SeekOrigin.Begin);

                    byte[] buff = new byte[PageLength];
                    byte* mas;
                    float temp;
                    int cnt_ = 0;

                    // Page layout (48 of 50 bytes): 0-5 onEvent, 6-11 offEvent, 12-15 Average sum,
                    // 16-19 AveragePC, 20-23 MaxVal, 24-29 MaxValTime, 30-33 MinVal, 34-39
                    // MinValTime, 40-43 SummIntegr, 44-47 BreaksCount. A date takes one byte each
                    // for year, month, day, hour, minute and second, and the year keeps only its
                    // low 8 bits. ReadReport adds 1792 (7 × 256), so years 1792 to 2047
                    // round-trip.
                    buff[0] = (byte)onEvent.Year;
                    buff[1] = (byte)onEvent.Month;
                    buff[2] = (byte)onEvent.Day;
                    buff[3] = (byte)onEvent.Hour;
                    buff[4] = (byte)onEvent.Minute;
                    buff[5] = (byte)onEvent.Second;
                    // cnt_ holds the index of the last byte written, and each later field
                    // pre-increments it.
                    cnt_ = 5;

                    buff[6] = (byte)offEvent.Year;
                    buff[7] = (byte)offEvent.Month;
                    buff[8] = (byte)offEvent.Day;
                    buff[9] = (byte)offEvent.Hour;
                    buff[10] = (byte)offEvent.Minute;
                    buff[11] = (byte)offEvent.Second;
                    cnt_ = 11;

                    // Numbers are copied byte by byte from memory, so they are stored in the
                    // machine's native byte order. Doubles are narrowed to float and lose
                    // precision beyond float's.
                    temp = (float)Average;
                    mas = (byte*)&temp;
                    for (int i = 1; i <= 4; i++)
                    {
                        cnt_++;
                        buff[cnt_] = *mas++;
                    }
                    int itemp;
                    // The sample count is stored as a 4-byte int alongside the sum, so a reader
                    // can form the mean.
                    itemp = AveragePC;
                    mas = (byte*)&itemp;
                    for (int i = 1; i <= 4; i++)
                    {
                        cnt_++;
                        buff[cnt_] = *mas++;
                    }
                    temp = (float)MaxVal;
                    mas = (byte*)&temp;
                    for (int i = 1; i <= 4; i++)
                    {
                        cnt_++;
                        buff[cnt_] = *mas++;
                    }
                    cnt_++;
                    buff[cnt_] = (byte)MaxValTime.Year;
                    cnt_++;
                    buff[cnt_] = (byte)MaxValTime.Month;
                    cnt_++;
                    buff[cnt_] = (byte)MaxValTime.Day;
                    cnt_++;
                    buff[cnt_] = (byte)MaxValTime.Hour;
                    cnt_++;
                    buff[cnt_] = (byte)MaxValTime.Minute;
                    cnt_++;
                    buff[cnt_] = (byte)MaxValTime.Second;
                    temp = (float)MinVal;
                    mas = (byte*)&temp;
                    for (int i = 1; i <= 4; i++)
                    {
                        cnt_++;
                        buff[cnt_] = *mas++;
                    }
                    cnt_++;
                    buff[cnt_] = (byte)MinValTime.Year;
                    cnt_++;
                    buff[cnt_] = (byte)MinValTime.Month;
                    cnt_++;
                    buff[cnt_] = (byte)MinValTime.Day;
                    cnt_++;
                    buff[cnt_] = (byte)MinValTime.Hour;
                    cnt_++;
                    buff[cnt_] = (byte)MinValTime.Minute;
                    cnt_++;
                    buff[cnt_] = (byte)MinValTime.Second;
                    temp = (float)SummIntegr;
                    mas = (byte*)&temp;
                    for (int i = 1; i <= 4; i++)
                    {
                        cnt_++;
                        buff[cnt_] = *mas++;
                    }
                    itemp = BreaksCount;
                    mas = (byte*)&itemp;
                    for (int i = 1; i <= 4; i++)
                    {
                        cnt_++;
                        buff[cnt_] = *mas++;
                    }

                    // Writes the page at pos; Flush and Close happen in finally.
                    fs.Write(buff, 0, buff.Length);
                }
                catch (Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. отчёта " + Name + "."
                        + ex.Message, 0));
                    flag = false;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Flush();
                        fs.Close();
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Reads page FileIndex (0-based) into the ref arguments, which LoadSettings binds to the
        /// fields. Returns false for a negative index, a missing file, or a page that does not lie
        /// wholly inside the file.
        /// </summary>
        unsafe public bool ReadReport(long FileIndex, ref DateTime onEvent, ref DateTime offEvent, ref double Average, ref int AveragePC, ref double MaxVal, ref DateTime MaxValTime,
            ref double MinVal, ref DateTime MinValTime, ref double SummIntegr, ref int BreaksCount)
        {
            if (FileIndex < 0) return false;

            lock (this)
            {
                FileStream fs = null;
                String path;
                path = Constants_Enums.ReportsStorage + "\\" + ParentDevice.PrjName + "\\" + Index.ToString();
                bool flag = true;
                try
                {
                    if (!Directory.Exists(path))
                        return false;
                    if (!File.Exists(path + "\\" + "Report.selvetix"))
                        return false;
                    fs = new FileStream(path + "\\" + "Report.selvetix"
                        , FileMode.Open, FileAccess.Read);
                    if (fs == null)
                        return false;
                    // Page 2 starts at byte 100, so the file must hold at least 150 bytes for it
                    // to be read.
                    long pos = FileIndex * PageLength;

                    if (fs.Length >= pos + PageLength)
                    {
                        fs.Seek(pos, SeekOrigin.Begin);
                        byte[] buff = new byte[PageLength];
                        fs.Read(buff, 0, buff.Length);
                        // Decodes the layout SaveReport writes. Invalid bytes, such as a zero
                        // month, make the DateTime constructor throw, and because the arguments
                        // are ref, values assigned before the throw stay changed.
                        onEvent = new DateTime(1792 + buff[0], buff[1], buff[2], buff[3], buff[4], buff[5]);
                        offEvent = new DateTime(1792 + buff[6], buff[7], buff[8], buff[9], buff[10], buff[11]);
                        float temp;
                        int itemp;
                        byte* bb;
                        // Bytes go into the float's memory in the same native order SaveReport
                        // wrote them.
                        bb = (byte*)&temp;
                        for (int k = 0; k < 4; k++)
                        {
                            *bb++ = buff[12 + k];
                        }
                        Average = temp;
                        bb = (byte*)&itemp;
                        for (int k = 0; k < 4; k++)
                        {
                            *bb++ = buff[16 + k];
                        }
                        AveragePC = itemp;
                        bb = (byte*)&temp;
                        for (int k = 0; k < 4; k++)
                        {
                            *bb++ = buff[20 + k];
                        }
                        MaxVal = temp;
                        MaxValTime = new DateTime(1792 + buff[24], buff[25], buff[26], buff[27], buff[28], buff[29]);
                        bb = (byte*)&temp;
                        for (int k = 0; k < 4; k++)
                        {
                            *bb++ = buff[30 + k];
                        }
                        MinVal = temp;
                        MinValTime = new DateTime(1792 + buff[34], buff[35], buff[36], buff[37], buff[38], buff[39]);
                        bb = (byte*)&temp;
                        for (int k = 0; k < 4; k++)
                        {
                            *bb++ = buff[40 + k];
                        }
                        SummIntegr = temp;
                        bb = (byte*)&itemp;
                        for (int k = 0; k < 4; k++)
                        {
                            *bb++ = buff[44 + k];
                        }
                        BreaksCount = itemp;
                    }
                    else
                        flag = false;
                }
                catch (Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка чтения отчёта "
                        + Name + "." + ex.Message, 0));
                    flag = false;
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
                return flag;
            }
        }
        /// <summary>
        /// Removes page FileIndex by renaming the file to Report.old, copying every byte except
        /// that page into a new Report.selvetix, and deleting Report.old in finally.
        /// </summary>
        public void DelReport(long FileIndex)
        {
            FileStream fs = null;
            FileStream fs1 = null;
            String path;
            path = Constants_Enums.ReportsStorage + "\\" + ParentDevice.PrjName + "\\" + Index.ToString();
            lock (this)
            {
                try
                {
                    if (File.Exists(path + "\\" + "Report.selvetix"))
                    {
                        File.Move(path + "\\" + "Report.selvetix", path + "\\" + "Report.old");
                        fs = new FileStream(path + "\\" + "Report.old"
                            , FileMode.Open, FileAccess.Read);
                        if (fs == null)
                        {
                            File.Move(path + "\\" + "Report.old", path + "\\" + "Report.selvetix");
                            return;
                        }
                        // With one page or less nothing is copied, and finally then deletes
                        // Report.old, so no stored page remains.
                        if (fs.Length <= PageLength)
                        {
                            return;
                        }
                        long pos = FileIndex * PageLength;
                        // A page beyond the file, or a file of 1,000,000 bytes or more (the whole file is
                        // buffered in memory), leaves the file as it was.
                        if ((fs.Length < pos + PageLength) || (fs.Length >= (1000000)))
                        {
                            fs.Close();
                            // The name is restored before returning, so the delete in finally
                            // finds no Report.old. File.Delete on a missing file does not throw.
                            File.Move(path + "\\" + "Report.old", path + "\\" + "Report.selvetix");
                            return;
                        }
                        fs1 = new FileStream(path + "\\" + "Report.selvetix"
                            , FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        if (fs1 == null)
                        {
                            if (fs != null)
                                fs.Close();
                            File.Move(path + "\\" + "Report.old", path + "\\" + "Report.selvetix");
                            return;
                        }
                        fs.Seek(0, SeekOrigin.Begin);
                        byte[] buf = new byte[fs.Length];
                        fs.Read(buf, 0, buf.Length);
                        byte[] buf1 = new byte[fs.Length - PageLength];
                        long n = 0;
                        // Skips the PageLength bytes at pos. Deleting page 1 of a 150-byte file
                        // copies bytes 0 to 49, jumps from 50 to 100, then copies 100 to 149,
                        // giving 100 bytes. Deleting the last page jumps past the end and stops.
                        for (long i = 0; i < buf.Length; i++)
                        {
                            if (i == pos)
                                i += PageLength;
                            if (i >= buf.Length)
                                break;
                            buf1[n] = buf[i];
                            n++;
                        }
                        fs1.Write(buf1, 0, buf1.Length);
                    }
                }
                catch (Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удаления страницы "
                        + FileIndex + " отчёта " + Name + "." + ex.Message, 0));
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                    System.IO.File.Delete(path + "\\" + "Report.old");
                    if (fs1 != null)
                    {
                        fs1.Flush();
                        fs1.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Removes the folder holding every stored page. The next SaveReport recreates the folder
        /// and starts a new file.
        /// </summary>
        public void DelAllReport()
        {
            String path;
            path = Constants_Enums.ReportsStorage + "\\" + ParentDevice.PrjName + "\\" + Index.ToString();
            lock (this)
            {
                try
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удаления страниц отчёта "
                        + Name + "." + ex.Message, 0));
                }
            }
        }
        /// <summary>
        /// ParentDevice must be set here before any other call, since every path, the project name
        /// and the clock come from it.
        /// </summary>
        public ReportClass(DeviceVariables ParentDevice, String name)
            : base()
        {
            this.Name = name;
            this.ParentDevice = ParentDevice;
            Data.TrimToSize();
        }
    }
}
