/*
 * Two classes model discrete on/off signals for a device. DPenClass points at a source among the
 * device's pens (value, error flag, or one of a pen's Ust or Trend entries), its events, or a
 * peripheral channel of DI or DO-feedback type, and stores that choice as object indices in a
 * DPen.rmt text file. EventClass evaluates a formula through FuncCalc, whose parameters D1, D2,
 * ... are the objects returned by its DPenClass inputs. A positive result makes the event active,
 * each transition raises a message, and up to 500 state changes are kept in arDB. EventClass saves
 * its name, colour and formula to Events\<Index>\Event.rmt and each input to a numbered DPenData
 * subfolder, and LoadSettings and LoadDataSettings read them back.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using HookKbdDLL;



namespace SELVETIX.Variables
{
  /// <summary>
  /// Each instance fills only some of the reference fields. Name, GetNamesObject and deleted() test
  /// those fields in a fixed priority order, so the set of non-null fields decides what the
  /// instance stands for.
  /// </summary>
  public class DPenClass : NamesClass
  {
      public PenClass Pen;
      public PenClass.UstClass Ust;
      public PenClass.TrendClass Trend;
      /// <summary>
      /// Set when the pen reference selects the pen's error state rather than its value. It changes
      /// both the display name and the object returned by GetNamesObject.
      /// </summary>
      public bool Error;

      public EventClass Event;

      /// <summary>
      /// Set together with Channal for peripheral sources. The Name getter shows a channel only
      /// when both are set.
      /// </summary>
      public PeriferalsClass Periferal;
      public PeriferalsClass.Channal_class Channal;

      public int Xhi;
      public int Xlo;

      public int DataIndex;
      public ArrayList TmpArray = new ArrayList();
      public bool LastPoint;

      /// <summary>
      /// Hides the inherited Name. The getter rebuilds the text from the current references on
      /// every call, while the setter writes the base name, which this getter never reads. For a
      /// pen "P1" with Error set the result is "P1 | Ошибка" (error). With no Ust, Trend or Error
      /// it is "P1 | Значение" (value).
      /// </summary>
      public new string Name
      {
         get
         {

            if ((Ust != null)&&(Pen != null))
               return Pen.Name + " | " + Ust.Name;
            if ((Trend != null) && (Pen != null))
               return Pen.Name + " | " + Trend.Name;
            if (Pen != null)
            {
               if (Error == true) return Pen.Name + " | Ошибка";
                else return Pen.Name + " | Значение";
            }
            // Checked after the pen branches, so an instance holding both a pen and an event
            // reports the pen.
            if (Event != null)
               return Event.Name;

            if ((Channal != null) && (Periferal != null))
                return (Periferal.Name + " | " + Channal.Name);
            // Empty when nothing is resolved, for example after LoadSettings found none of the
            // stored indices.
            return "";
         }
         set
         {
            base.Name = value;
         }
      }
      /// <summary>
      /// Returns the object whose value the formula uses; EventClass registers it as a FuncCalc
      /// parameter. Unlike Name, Ust and Trend win here even without a pen, and a channel is
      /// returned without checking Periferal.
      /// </summary>
      public NamesClass GetNamesObject()
      {
         if (Ust != null) return Ust;
         if (Trend != null) return Trend;
         if (Pen != null)
         {
            // The error flag is exposed as a separate object held by the pen.
            if (Error == true) return Pen.ErrorObject;
            else return Pen;
         }
          if (Event != null) return Event;

          if (Channal != null) return Channal;
        
         return null;
      }
      /// <summary>
      /// Returns true as soon as any referenced object is marked deleted. A reference therefore
      /// counts as gone when its pen, event, peripheral, channel or pen sub-item is gone.
      /// </summary>
      public bool deleted()
      {
          if (Pen != null && Pen.Deleted) return true;
         if ((Ust != null) && (Ust.Deleted)) return true;
         if ((Trend != null) && (Trend.Deleted)) return true;
         if ((Event != null) && (Event.Deleted)) return true;
          if ((Periferal != null) && (Periferal.Deleted)) return true;
          if ((Channal != null) && (Channal.Deleted)) return true;
          return false;
      }

      /// <summary>
      /// Leaves every reference null; LoadSettings fills them from a file afterwards.
      /// </summary>
      public DPenClass(DeviceVariables ParentDevice)
      {
         this.ParentDevice = ParentDevice;
      }
      /// <summary>
      /// Decodes a two-level selection. i indexes a flat list of the device's pens, then its
      /// events, then the peripherals that have at least one DI or DO-feedback channel; j picks an
      /// item inside the chosen entry. With 3 pens and 2 events, i=1 selects pen 1, i=4 selects
      /// event 1 and i=5 selects the first qualifying peripheral.
      /// </summary>
      public DPenClass(int i, int j, DeviceVariables ParentDevice)
      {
         this.ParentDevice = ParentDevice;
         if (i < ParentDevice.Pen.Count)
         {
            Pen = (PenClass)ParentDevice.Pen[i];
         }
         else
         {
            // Shift i past the pens so it now indexes the events.
            i = i - ParentDevice.Pen.Count;
            if (i < ParentDevice.Event.Count)
            {
               Event = (EventClass)ParentDevice.Event[i];
            }
             else
             {
                 // Shift again so i now counts qualifying peripherals.
                 i = i - ParentDevice.Event.Count;

                 if (i < 0) return;
                 // A peripheral uses up one step of i at its first DI or DO-feedback channel, and
                 // the loop then moves to the next peripheral. Once i is zero, j counts down over
                 // that peripheral's qualifying channels, and channels of other types are skipped
                 // without counting. With i=1 and j=2, the second qualifying peripheral is chosen
                 // and its third qualifying channel is kept.
                 for (byte n = 0; n < ParentDevice.Periferals.Count; n++)
                 {
                     Periferal = (PeriferalsClass)ParentDevice.Periferals[n];
                     for (byte k = 0; k < Periferal.Channal.Count; k++)
                     {
                         Channal = (PeriferalsClass.Channal_class)Periferal.Channal[k];
                         if (Channal.Type == (byte)Constants_Enums.e_ChannalModesIn.DI || Channal.Type == (byte)Constants_Enums.e_ChannalModesIn.getDOfeedback)
                         {
                             if (i == 0)
                             {
                                 if (j == 0)
                                 {
                                     // Returning here skips the pen and event blocks below, and
                                     // Periferal and Channal keep the matched pair.
                                     Name = Periferal.Name + " | " + Channal.Name;
                                     return;
                                 }
                                 else
                                  j--;
                             }
                            else
                            {
                                i--;
                                break;
                            }
                         }
                         
                     }
                     
                 }  
             }
         }

         // For a pen, j selects: 0 the value, 1 the error flag, 2 onward the pen's Ust entries,
         // then its Trend entries. With 2 Ust and 3 Trend, j=3 gives Ust[1] and j=4 gives
         // Trend[0]. j=7 lies beyond both lists, so only the pen stays selected and Name reads as
         // its value.
         if (Pen != null)
         {
             switch (j)
             {
                 case 0:
                     this.Name = Pen.Name + " | Значение";
                     break;
                 case 1:
                     this.Error = true;
                     this.Name = Pen.Name + " | Ошибка";
                     break;
                 default:
                     if ((j - 2) < Pen.Ust.Count)
                     {
                         Ust = (PenClass.UstClass)Pen.Ust[j - 2];
                         Name = Pen.Name + " | " + Ust.Name;
                         break;
                     }
                     else
                         if ((j - 2 - Pen.Ust.Count) < Pen.Trend.Count)
                         {
                             Trend = (PenClass.TrendClass)Pen.Trend[j - 2 - Pen.Ust.Count];
                             Name = Pen.Name + " | " + Trend.Name;
                             break;
                         }
                     break;
             }
         }

         // Events have no sub-items, so j is ignored for them.
         if (Event != null)
         {
             Name = Event.Name;
         }
      }

      /// <summary>
      /// Writes eight lines in the order LoadSettings reads them: name, pen, Ust, Trend, error flag
      /// as 1 or 0, event, peripheral and channel. An absent reference is written as the word null.
      /// The stored numbers are the objects' Index values, not list positions, and LoadSettings
      /// searches by Index, so list order does not matter. Failures are reported through the error
      /// event rather than thrown.
      /// </summary>
      public void SaveSettings(String Dir)
      {
         StreamWriter myStream = null;
         FileStream file;
         try
         {
             if (Directory.Exists(Dir) == false)
             {
                 // Creating the folder first lets File.Create succeed for a new numbered
                 // subfolder.
                 Directory.CreateDirectory(Dir);
             }

            // File.Create truncates an existing file, so each save replaces the whole content.
            file = File.Create(Dir + @"\DPen.rmt");
            myStream = new StreamWriter(file);

            myStream.WriteLine(Name);
            if (Pen != null)
            {
               myStream.WriteLine(Pen.Index.ToString());
            }
            else
            {
               myStream.WriteLine("null");
            }
            if (Ust != null)
            {
               myStream.WriteLine(Ust.Index.ToString());
            }
            else
            {
               myStream.WriteLine("null");
            }
            if (Trend != null)
            {
               myStream.WriteLine(Trend.Index.ToString());
            }
            else
            {
               myStream.WriteLine("null");
            }
            if (Error == true)
            {
               myStream.WriteLine("1");
            }
            else
            {
               myStream.WriteLine("0");
            }
             if (Event != null)
             {
                 myStream.WriteLine(Event.Index.ToString());
             }
             else
             {
                 myStream.WriteLine("null");
             }
             if (Periferal != null)
             {
                 myStream.WriteLine(Periferal.Index.ToString());
             }
             else
             {
                 myStream.WriteLine("null");
             }
             if (Channal != null)
             {
                 myStream.WriteLine(Channal.Index.ToString());
             }
             else
             {
                 myStream.WriteLine("null");
             }
             

            
         }
         catch (Exception err)
         {
             Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров дискр. сигн. " + Name + "." + err.Message, 0));
         }
         finally
         {
             // Flushing and closing here also releases the file when a write fails part way.
             if (myStream != null)
             {
               myStream.Flush();
                myStream.Close();
             }
         }
      }
      /// <summary>
      /// Reads the lines written by SaveSettings in the same order and looks up each stored Index
      /// in the parent device's collections. A missing folder or file returns false without a
      /// message; an exception is reported and also returns false. A line for which StrToInt gives
      /// a non-zero error code leaves that reference null while the others still load.
      /// </summary>
      public bool LoadSettings(String Dir)
      {
         String s = "";
         StreamReader myStream = null;
         byte error = 0;
         int index = 0;
         bool ret = true;
         try
         {
             if (Directory.Exists(Dir) == false)
             {
                 return false;
             }
            if (File.Exists(Dir + @"\DPen.rmt") == false)
            {
               return false;
            }
            myStream = new StreamReader(Dir + @"\DPen.rmt");

            // The first line is the name; consuming it keeps the following reads in step with the
            // saved order.
            Set_Name(myStream.ReadLine());
            s = myStream.ReadLine();
            if (s != "null")
            {
               index = StrToInt(s, out error);
               if (error == 0)
               {
                  // The search runs under the list's SyncRoot, so no other holder of that lock can
                  // change the list during the enumeration.
                  lock (ParentDevice.Pen.SyncRoot)
                  {
                     foreach (PenClass i in ParentDevice.Pen)
                     {
                        if (i.Index == index)
                        {
                           this.Pen = i;
                           break;
                        }
                     }
                  }
               }
            }

            s = myStream.ReadLine();
            if (s != "null")
            {
               index = StrToInt(s, out error);
               // Ust and Trend indices only mean something inside a pen, so they are skipped when
               // no pen was found.
               if (error == 0 && Pen!=null)
               {
                  lock (Pen.Ust.SyncRoot)
                  {
                     foreach (PenClass.UstClass i in Pen.Ust)
                     {
                        if (i.Index == index)
                        {
                           this.Ust = i;
                           break;
                        }
                     }
                  }
               }
            }

            s = myStream.ReadLine();
            if (s != "null")
            {
               index = StrToInt(s, out error);
               if (error == 0 && Pen != null)
               {
                  lock (Pen.Trend.SyncRoot)
                  {
                     foreach (PenClass.TrendClass i in Pen.Trend)
                     {
                        if (i.Index == index)
                        {
                           this.Trend = i;
                           break;
                        }
                     }
                  }
               }
            }
            s = myStream.ReadLine();
            // Any text other than 1, including an empty line, clears the error flag.
            if (s == "1")
            {
               Error = true;
            }
            else
            {
               Error = false;
            }

             s = myStream.ReadLine();
             if (s != "null")
             {
                 index = StrToInt(s, out error);
                 if (error == 0)
                 {
                     lock (ParentDevice.Event.SyncRoot)
                     {
                         foreach (EventClass i in ParentDevice.Event)
                         {
                             if (i.Index == index)
                             {
                                 this.Event = i;
                                 break;
                             }
                         }
                     }
                 }
             }

             s = myStream.ReadLine();
             if (s != "null")
             {
                 index = StrToInt(s, out error);
                 if (error == 0)
                 {
                     lock (ParentDevice.Periferals.SyncRoot)
                     {
                         foreach (PeriferalsClass i in ParentDevice.Periferals)
                         {
                             if (i.Index == index)
                             {
                                 this.Periferal = i;
                                 break;
                             }
                         }
                     }
                 }
             }


             s = myStream.ReadLine();
             if (s != "null")
             {
                 index = StrToInt(s, out error);
                 // The channel is looked up only within the resolved peripheral, in the same way.
                 if (error == 0 && Periferal != null)
                 {
                     lock (Periferal.Channal.SyncRoot)
                     {
                         foreach (PeriferalsClass.Channal_class i in Periferal.Channal)
                         {
                             if (i.Index == index)
                             {
                                 this.Channal = i;
                                 break;
                             }
                         }
                     }
                 }
             }
             

         }
         catch (Exception err)
         {
             Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров дискр. сигн. " + Name + "." + err.Message, 0));
             ret = false;
         }
         finally
         {
             // The early returns above happen before the reader exists, so only an opened reader
             // needs closing here.
             if (myStream != null) myStream.Close();
         }
         return ret;
      }
  }
    /// <summary>
    /// RefreshEvent evaluates Func, Value turns the result into an on/off state, and the Event
    /// setter records and announces each change.
    /// </summary>
    public class EventClass : NamesClass
    {
        public long iR = -1;
        /// <summary>
        /// Both times start at DateTime.MinValue until the first switch on or off stamps them.
        /// </summary>
        public DateTime onEvent = new DateTime(1, 1, 1);
        public DateTime offEvent = new DateTime(1, 1, 1);
        public int DirIntS;
        public Color Ccolor = Color.Cyan;
        /// <summary>
        /// Index into Constants_Enums.ColorList. Set_color updates this index and Ccolor together.
        /// </summary>
        public byte color = 8;
        private bool pEvent;
        public bool Event_new;

        /// <summary>
        /// History of state changes for storage, newest last, trimmed to 500 entries.
        /// </summary>
        public ArrayList arDB = new ArrayList();

        /// <summary>
        /// Storage name made of index and name: Index 3 and Name "Pump" give "3e.Pump".
        /// </summary>
        public String DBName
        {
            get
            {
                return Index.ToString() + "e." + Name;
            }
        }
        /// <summary>
        /// Setting a different value stamps onEvent or offEvent with the device time and raises a
        /// message (occurred or cleared). It also sets Event_new and, while online recording is on,
        /// appends the change to arDB. Setting the same value does nothing. The lock is re-entrant,
        /// so RefreshEvent can reach this setter while already holding it.
        /// </summary>
        public bool Event
        {
            get
            {
                return pEvent;
            }
            set
            {
                lock (this)
                {
                    if (pEvent != value)
                    {
                        String sss;
                        int ii;
                        if (value == true)
                        {
                            sss = "произошло.";
                            ii = (int)Constants_Enums.e_MSGTypes.Event;
                            onEvent = ParentDevice.Now_Time;
                        }
                        else
                        {
                            sss = "снято.";
                            ii = (int)Constants_Enums.e_MSGTypes.Norm;
                            offEvent = ParentDevice.Now_Time;
                        }
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name + "->Событие " + sss, ii));
                        pEvent = value;
                        Event_new = true;
                        if (ParentDevice.RegOnLine || ParentDevice.RegOnLineF)
                        {
                            bool pe = true;
                            lock (arDB.SyncRoot)
                            {
                                // With compression enabled, a state equal to the last stored entry
                                // is not stored again. If arDB already ends with true, a new true
                                // entry is dropped.
                                if (ParentDevice.CompressDataEnable == 1)
                                {
                                    if (arDB.Count > 0)
                                    {
                                        DB.SetData el = (DB.SetData)arDB[arDB.Count - 1];
                                        if (el.State == value) pe = false;

                                    }

                                }
                                if (pe == true) arDB.Add(new DB.SetData(ParentDevice.Now_Time, value));
                                // Cap the history at 500 entries by dropping the oldest.
                                while (arDB.Count > 500)
                                {
                                    arDB.RemoveAt(0);
                                }
                                arDB.TrimToSize();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Text form of the state: "1" when active, "0" otherwise.
        /// </summary>
        public String Get_diskrValue()
        {
            if (Event) return "1";
            return "0";
        }
        /// <summary>
        /// Clamps an out-of-range index to the last colour: with a 10-entry ColorList, 15 becomes
        /// 9.
        /// </summary>
        public void Set_color(byte val)
        {
            if (val >= Constants_Enums.ColorList.Length)
            {
                val = (byte)(Constants_Enums.ColorList.Length - 1);
            }
            color = val;
            Ccolor = Constants_Enums.ColorList[color];
        }
        public byte Get_color()
        {
            return color;
        }

        public Color Get_Color()
        {
            return Ccolor;
        }

        public String Calc = "0";
        public FuncCalc Func = new FuncCalc();
        public String Get_Calc()
        {
            return Calc;
        }
        /// <summary>
        /// Ignores an empty formula or one equal to the current text. Otherwise it announces the
        /// old and new text, then updates both Calc and the evaluator's function so the two match.
        /// </summary>
        public void Set_Calc(String val)
        {
            if (val.Length > 0)
            {
                if (val != Calc)
                {
                    lock (this)
                    {
                       Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name + "->Изменена формула события: " + Calc + " >> " + val, 0));
                       Calc = val;
                       Func.Function = val;
                    }
                }
            }

        }
        /// <summary>
        /// Any result above zero makes the event active, and zero or below clears it: 2.5 sets
        /// Event true and a later -1 sets it false. The Event setter runs only when the number
        /// changes, so a repeated value raises nothing.
        /// </summary>
        public double Value
        {
            get
            {
                return pValue;
            }
            set
            {
                if (pValue != value)
                {
                    pValue = value;

                    if (pValue <= 0)
                    {
                        this.Event = false;
                        return;
                    }
                    this.Event = true;
                }
            }
        }

        public int MaxDataCount = 60;
        /// <summary>
        /// Evaluates the formula under the instance lock. On error it reports only when the error
        /// code differs from the current State, so a persistent error is announced once; codes
        /// below 100 are critical and the rest are ordinary errors. On error, Value is left
        /// unchanged. On success, State goes back to 0 and the result passes through Value.
        /// </summary>
        public void RefreshEvent()
        {
            bool err;
            double res = 0;
            lock (this)
            {
                res = Func.GetFuncResult(out err);
                if (err == true)
                {
                   if (State != Func.LastErrorCode)
                    {
                        State = Func.LastErrorCode;
                        int ii;
                        if (State < 100)
                            ii = (int)Constants_Enums.e_MSGTypes.Critical;
                        else
                            ii = (int)Constants_Enums.e_MSGTypes.Error;

                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "->" + Func.LastError, ii));
                    }
                    return;
                }
                State = 0;
                Value = res;
            }
        }
        public ArrayList Data = new ArrayList();
        /// <summary>
        /// Appends an input chosen with the same i/j encoding as the DPenClass constructor. It
        /// registers the input with Func under its 1-based position (D1, D2, ...), so the formula
        /// names inputs in the order they were added. A negative i or j is ignored.
        /// </summary>
        public void AddData(int i, int j)
        {
            lock (this)
            {
                if (j < 0 || i < 0) return;
                Data.Add(new DPenClass(i, j, ParentDevice));
                Data.TrimToSize();
                Func.AddParam(("D" + Data.Count.ToString()), ((DPenClass)Data[Data.Count - 1]).GetNamesObject());
            }
        }

        /// <summary>
        /// Removes the parameter from the evaluator first, then marks the DPenClass deleted and
        /// drops it from Data.
        /// </summary>
        public void RemoveDataAt(int index)
        {
            lock (this)
            {
                Func.DelParam(index);
               if (index >= Data.Count) return;
                ((DPenClass)Data[index]).Deleted = true;
               Data.RemoveAt(index);
            }
        }
        /// <summary>
        /// Reads Event.rmt from Events\&lt;Index&gt; in the project folder, which holds the name,
        /// colour index and formula, one per line. A missing folder returns false quietly, while a
        /// missing file is reported before returning false. A colour line that StrToByte rejects
        /// keeps the current colour. Inputs are loaded separately by LoadDataSettings.
        /// </summary>
        public bool LoadSettings()
        {
            String s = "";
            StreamReader myStream = null;
            byte error = 0;
            byte index = 0;
            String Dir = Constants_Enums.PrjDir + ParentDevice.PrjName + @"\Events\" + Index.ToString();
            bool ret = true;

            try
            {
                if (Directory.Exists(Dir) == false)
                {
                    return false;
                }

                if (File.Exists(Dir + @"\Event.rmt") == false)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл события не найден. Загрузка настроек невозможна.", 0));
                    return false;
                }

                myStream = new StreamReader(Dir + @"\Event.rmt");

                Set_Name(myStream.ReadLine());
                s = myStream.ReadLine();

                index = StrToByte(s, out error);
                if (error == 0)
                {
                    Set_color(index);
                }

                // Going through Set_Calc rather than assigning Calc keeps Func.Function equal to
                // the loaded text.
                Set_Calc(myStream.ReadLine());
            }
            catch (Exception err)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров события " + Name + "." + err.Message, 0));
                ret = false;
            }
            finally
            {
                if (myStream != null) myStream.Close();
            }
            return ret;
        }
        /// <summary>
        /// Writes name, colour index and formula to Event.rmt in the order LoadSettings reads them.
        /// It then rebuilds the DPenData folder from scratch and saves each input to a subfolder
        /// named by its position: 0, 1, 2 and so on. Deleting the old folder first drops subfolders
        /// of inputs removed since the last save. Any exception is reported and returns false.
        /// </summary>
        public bool SaveSettings()
        {

            byte k = 0;
            StreamWriter myStream = null;
            String Dir = Constants_Enums.PrjDir + ParentDevice.PrjName + @"\Events\" + Index.ToString();
            bool ret = true;
            try
            {
                if (Directory.Exists(Dir) == false)
                {
                    Directory.CreateDirectory(Dir);
                }

                FileStream file = File.Create(Dir + @"\Event.rmt");
                myStream = new StreamWriter(file);

                myStream.WriteLine(Name);
                myStream.WriteLine(color.ToString());
                myStream.WriteLine(Calc);
                
                Dir = Constants_Enums.PrjDir + ParentDevice.PrjName + @"\Events\" + Index.ToString() + @"\DPenData";
                if (Directory.Exists(Dir) == true)
                {
                    Directory.Delete(Dir, true);
                }
                Directory.CreateDirectory(Dir);


                lock (Data.SyncRoot)
                {
                    // Subfolder names follow Data order; LoadDataSettings relies on this to give
                    // D1, D2, ... back to the same inputs.
                    foreach (DPenClass i in Data)
                    {
                        i.SaveSettings(Dir + @"\" + k.ToString());
                        k++;
                    }

                }
            }
            catch (Exception err)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров события " + Name + "." + err.Message, 0));
                ret = false;
            }
            finally
            {
                if (myStream != null)
                {
                    myStream.Flush();
                    myStream.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds Data and the evaluator's parameters from the DPenData subfolders. When that
        /// folder is missing it returns false and changes nothing. Otherwise it clears both before
        /// loading.
        /// </summary>
        public bool LoadDataSettings()
        {
            byte cnt = 0;
            byte i = 0;
            int ir;
            String[] main;
            String Dir = Constants_Enums.PrjDir + ParentDevice.PrjName + @"\Events\" + Index.ToString();
            bool ret = true;
            try
            {
                if (Directory.Exists(Dir + @"\DPenData") == false)
                {
                    return false;
                }
                Data.Clear();
                Func.ClrParam();

                if (Directory.Exists(Dir + @"\DPenData"))
                {
                    main = Directory.GetDirectories(Constants_Enums.PrjDir + ParentDevice.PrjName + @"\Events\" + Index.ToString() + @"\DPenData");
                    cnt = (byte)main.Length;
                    lock (Data.SyncRoot)
                    {
                        if (cnt > 0)
                        {
                            for (i = 0; i < cnt; i++)
                            {
                                // Reduce each full path to its last component, the folder's own
                                // name.
                                ir = main[i].LastIndexOf(Path.DirectorySeparatorChar);
                                if (main[i].Length > ir + 1)
                                    main[i] = main[i].Substring(ir + 1);
                            }

                            // Loads folders in numeric order 0, 1, 2, ... whatever order
                            // GetDirectories returns, so parameter names match the saved
                            // positions. Folders "1" and "0" load "0" as D1 and "1" as D2. Only
                            // the names 0 to count-1 are matched, so with folders "0" and "2" only
                            // "0" is loaded.
                            for (i = 0; i < cnt; i++)
                            {
                                for (byte j = 0; j < cnt; j++)
                                {
                                    if (i.ToString() == main[j])
                                    {
                                        Data.Add(new DPenClass(ParentDevice));

                                        ((DPenClass)Data[Data.Count - 1]).LoadSettings(Constants_Enums.PrjDir + ParentDevice.PrjName + @"\Events\" + Index.ToString() + @"\DPenData\" + main[j]);
                                        // The parameter is named from the new count, the same
                                        // scheme AddData uses.
                                        Func.AddParam(("D" + Data.Count.ToString()), ((DPenClass)Data[Data.Count - 1]).GetNamesObject());
                                        break;

                                    }
                                }
                            }


                        }
                    }
                }
                Data.TrimToSize();
            }
            catch (Exception err)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров данных пера " + Name + "." + err.Message, 0));
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Removes the event's whole folder, including Event.rmt and every DPenData subfolder.
        /// Errors are reported, not thrown.
        /// </summary>
        public void DeleteSettings()
        {
            String Dir = Constants_Enums.PrjDir + ParentDevice.PrjName + @"\Events\" + Index.ToString();

            try
            {
                if (Directory.Exists(Dir) == true)
                {
                    Directory.Delete(Dir, true);
                }
            }
            catch (Exception err)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров события " + Name + "." + err.Message, 0));
            }

        }

        /// <summary>
        /// Seeds arDB with an inactive entry at the current device time, so the history starts from
        /// an off state and the first compression check compares against false.
        /// </summary>
        public EventClass(DeviceVariables ParentDevice, String name)
        {
            this.Name = name;
            this.ParentDevice = ParentDevice;
            Data.TrimToSize();
            lock (arDB.SyncRoot)
            {
                arDB.Add(new DB.SetData(ParentDevice.Now_Time, false));
                while (arDB.Count > 500)
                {
                    arDB.RemoveAt(0);
                }
                arDB.TrimToSize();
            }
        }
    }


  }
