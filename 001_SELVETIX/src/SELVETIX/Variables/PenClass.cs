/*
 * Models one recorder pen. Each refresh evaluates the pen's formula, stores the result in the
 * pen's current value and error state, and passes the value to every threshold and rate-of-change
 * child. The cValue setter does most of the per-sample work in this order: it filters sudden
 * jumps, tracks min/max, derives a discrete state, builds per-period aggregates, and appends
 * records to the normal and alarm archive buffers. The nested UstClass and TrendClass add their
 * own event logic and archives, and DataClass links formula parameters D1, D2… to channels, pens,
 * error objects, thresholds or trends. Settings are saved as one-value-per-line text files under
 * the project's Pens folder, in subfolders named by Index.
 */
using System;
using System.Collections;
using System.Drawing;
using DrawingVALMETRA;


namespace SELVETIX.Variables
{
	/// <summary>
	/// Include information about recorder pen parameters.
	/// </summary>
	
	public class PenClass : NamesClass, IDisposable
	{
		public int DirIntS;
		public int DirIntSch;
		/// <summary>
		/// Drawing pen built in the constructor from ColorList[color] and width. Set_color and
		/// Set_width keep it in step with those fields, and Dispose releases it.
		/// </summary>
		public PenVALMETRA wPen;

		/// <summary>
		/// Index into RazmRus or RazmEng. The value 255 switches RazmStr to the custom text in
		/// pRazmStr.
		/// </summary>
		public byte Razm;
		public bool Razm_new;
		/// <summary>
		/// Custom unit text. RazmStr returns it when Razm is 255, or when Razm is out of range for
		/// the current language's table.
		/// </summary>
		private string pRazmStr="°C";

		/// <summary>
		/// Index into Constants_Enums.ColorList. Set_color clamps it to the last entry.
		/// </summary>
		public byte color=8;
		public int width=2;
		
		/// <summary>
		/// Set by the cValue setter whenever the incoming value differs from pValue: true for
		/// upward, false for downward. It is updated even when the spike filter then rejects the
		/// sample.
		/// </summary>
		public bool Direction;//Направление

		/// <summary>
		/// Formula text. Set_Calc copies it into Func.Function, and SaveSettings writes it out as
		/// one line.
		/// </summary>
		public string Calc="0";
		public bool Value_new;
		public FuncCalc Func = new FuncCalc();
		public bool gValue_new;

		public bool tValue_new;
		/// <summary>
		/// Current value rounded to zn decimals. tValue_new is raised only when this rounded figure
		/// changes, so small changes below the shown precision do not raise it.
		/// </summary>
		public double tValue=0;
		
		public bool Error_new;
		/// <summary>
		/// Companion object whose pValue is 1 while State is nonzero and 0 otherwise. A DataClass
		/// with Error set exposes this object as a formula input.
		/// </summary>
		public NamesClass ErrorObject=new NamesClass();


		/// <summary>
		/// Backing field for DiskrValue, derived in the cValue setter according to DType: 0 means
		/// any nonzero value, 1 means positive, 2 means negative. Any other DType leaves it
		/// unchanged.
		/// </summary>
		private bool cpDiskrValue=false;
		public bool DiskrValue_new;
		/// <summary>
		/// Chooses the rule used for DiskrValue. Set_DType resets out-of-range input to 0 instead
		/// of clamping it.
		/// </summary>
		public byte DType=1;

		/// <summary>
		/// Running extremes held by MaxValue and MinValue. They are updated only for accepted
		/// samples while State is 0, and MaxMinClr resets both.
		/// </summary>
		private double cpMaxValue=0;
		public bool MaxValue_new;
		public double cpMinValue=0;
		public bool MinValue_new;

		/// <summary>
		/// Aggregates of the samples seen in the current archive period. ValToDB reads them by
		/// DataToDB mode, and they are reset to the current value each time a period closes.
		/// </summary>
		public double MinValOnPer=0;
		public double MaxValOnPer=0;
		public double EqalValOnPer=0;
		public int EqalValCount=0;
		/// <summary>
		/// Error code latched over the current period: the last nonzero State seen since the period
		/// began. ValToDB and ErrOnPer read it.
		/// </summary>
		private byte pErrOnPer=0;

		/// <summary>
		/// How many consecutive jumps larger than MaxVar are dropped before one is accepted. 0
		/// turns the filter off; Set_MaxSkip allows 0 to 5.
		/// </summary>
		public byte MaxSkip=0;
		/// <summary>
		/// Count of consecutive large jumps rejected so far. An accepted sample resets it to 0.
		/// </summary>
		private byte MaxSkipped=0;

		/// <summary>
		/// Largest step between the last accepted value and a new one that passes the spike filter
		/// at once. Set_MaxVar allows 0 to 9999.99.
		/// </summary>
		public double MaxVar=9999.99;

		/// <summary>
		/// Number of decimals used when rounding into tValue. Set_zn allows 0 to 5.
		/// </summary>
		public byte zn=2;
		/// <summary>
		/// Upper scale limit. Set_MaxVal keeps it strictly above MinVal and recomputes Delta.
		/// </summary>
		public double MaxVal=9999;
		public bool gistMaxVal_new;
		public bool grafMaxVal_new;
		public double MinVal=-9999;
		public bool gistMinVal_new;
		public bool grafMinVal_new;
		/// <summary>
		/// Cap on thresholds and trends. In this file it is enforced only when CopyTo fills another
		/// pen.
		/// </summary>
		public int MaxUstCount=4;
		public ArrayList Ust=new ArrayList();
		public int MaxTrendCount=2;
		public ArrayList Trend=new ArrayList();

		public byte GMode=1;
		public bool GMode_new;
		/// <summary>
		/// 1 enables both archive paths in the cValue setter. Set_ArchivationEnable logs each
		/// change as a marker record in arDB.
		/// </summary>
		public byte ArchivationEnable=1;
		/// <summary>
		/// Length of a normal archive period, never below one second through Set_Period. PeriodF is
		/// used instead while the device's RegOnLineF is set.
		/// </summary>
		public TimeSpan Period=new TimeSpan(0,0,30);

		/// <summary>
		/// Selects ValToDB's output (0 current value, 1 period min, 2 period max, 3 period average)
		/// and whether ErrOnPer uses current or latched error.
		/// </summary>
		public byte DataToDB; 
		public bool UstHiSeted;
		public bool UstLoSeted;
		public byte CostValSeted;
		public bool FirstPoint;

		public bool ErrPix;
		public long iF=-1;
		public long iR=-1;
		public long iS=-1;

		/// <summary>
		/// In-memory archive buffers of DB.PenData: arDB for normal periods, arDBF for the alarm
		/// path. Records with value -11111 carry codes 190 (constructor), 191 (archiving toggled)
		/// or 192 (clock went back) in their error field.
		/// </summary>
		public ArrayList arDB=new ArrayList();
		public ArrayList arDBF=new ArrayList();

		/// <summary>
		/// Stamp of the last record added to arDB. If it lies after the new period start, the clock
		/// has gone back, and a 192 record at this stamp is written first.
		/// </summary>
		public DateTime dtLast=DateTime.MinValue;//последняя дата записи в архив
		public DateTime dtLastF=DateTime.MinValue;//пследняя дата записи в архив аварий
		public DateTime timeFistAfterSave=Menu.Time.GetDateTime();//время первой операции после записи настроек

		/// <summary>
		/// Start of the current normal archive period. The cValue setter resets it when a period
		/// closes or when elapsed time turns negative.
		/// </summary>
		private DateTime StartTime=Menu.Time.GetDateTime();
		private TimeSpan tsTimeOut=TimeSpan.FromSeconds(0);
		public long IndexTBL=-1;

		private DateTime StartTimeF=Menu.Time.GetDateTime();
		private TimeSpan tsTimeOutF=TimeSpan.FromSeconds(0);
		/// <summary>
		/// Length of the alarm archive period. In online F mode it also replaces Period for arDB.
		/// </summary>
		public TimeSpan PeriodF=new TimeSpan(0,0,5);

		//Для отображения на дисплее
		private int X;
		public int xold;
		public int x1=0;
		public int xold1=0;
		public int yold1=0;
		private int Y;
		public int yold;
		public float gValueOnPixel;
		private float pValueOnPixel;
		private double pDelta;
		/// <summary>
		/// Set by the Delta setter to Delta/16. Example: MinVal 0 and MaxVal 160 give Delta 10 and
		/// this value 0.625.
		/// </summary>
		public double dVal;

		public ArrayList TmpArray = new ArrayList();
		public int DataIndex = -1;//умолчание - раб. значение, -1 - LastLineVal
		public double LastPoint=-8000;

		public int MaxDataCount=40;
		/// <summary>
		/// DataClass inputs of the formula. A zero-based position p here matches parameter name
		/// D(p+1) in Func, as AddData and LoadDataSettings build it.
		/// </summary>
		public ArrayList Data=new ArrayList();

		public string DBName
		{
			get
			{
				// Index, the marker "p." and Name. Example: Index 3 and Name T1 give 3p.T1.
				// UstClass and TrendClass use "u." and "t." the same way.
				return Index.ToString() + "p." + Name;
			}
		}

		public PenClass(DeviceVariables ParentDevice,string name)
		{
			Name=name;
			// Func is given its owner before anything else so the formula object can refer back to
			// this pen.
			Func.Parent=this;

			// ParentDevice must be non-null: the constructor reads its Now_Time and SilentBoot,
			// and every setter path uses it later.
			this.ParentDevice=ParentDevice;
			wPen = new PenVALMETRA(Constants_Enums.ColorList[color], width);

			Ust.TrimToSize();
			Trend.TrimToSize();
			Data.TrimToSize();
			// Unless the device boots silently, the archive starts with one 190 marker at the
			// current device time.
			if (!ParentDevice.SilentBoot)
			{
				lock (arDB.SyncRoot)
				{
					arDB.Clear();
					arDB.TrimToSize();
					arDB.Add(new DB.PenData(ParentDevice.Now_Time, -11111, 190));
				}
			}
		}


		~PenClass()
		{
			// Dispose ends by suppressing finalization, so an explicit Dispose stops this
			// finalizer from running again.
			Dispose();
		}

		/// <summary>
		/// вызывается при закрытии проэкта
		/// </summary>
		public void Dispose()
		{
			// Releases the drawing pen and empties the child lists. Unlike SetDeleted, it does not
			// flag the children as Deleted.
			wPen.Dispose();

			Ust.Clear();
			Trend.Clear();
			Data.Clear();

			ErrorObject=null;
			GC.SuppressFinalize(this);
		}


		#region PROPERTIES AND SET PARAMETRS 

		/// <summary>
		/// Clamps out-of-range indexes to the last entry. Example: a 5-entry table and input 9 give
		/// 4. Input 255 is clamped too unless the table has more than 255 entries, so custom mode
		/// is reached only through Set_RazmStr.
		/// </summary>
		public void Set_Razm(byte val)
		{
			if (val>=Constants_Enums.RazmRus.Length) 
			{
				val=(byte)(Constants_Enums.RazmRus.Length-1);
			}
			Razm=val;
			Razm_new=true;
		}
		public byte Get_Razm()
		{
			return Razm;
		}

		/// <summary>
		/// Ignores empty and unchanged text. Otherwise it stores the text and sets Razm to 255 so
		/// RazmStr returns it.
		/// </summary>
		public void Set_RazmStr(string val)
		{
			if (val!=pRazmStr && val.Length>0)
			{
				pRazmStr=val;
				Razm=255;
				Razm_new=true;
			}
		}
		public string Get_RazmStr()
		{
			return RazmStr;
		}
		/// <summary>
		/// размерность значения
		/// </summary>
		public string RazmStr
		{
			get 
			{
				// Language 0 reads RazmRus and 1 reads RazmEng. Any other language, or an index
				// beyond the chosen table, falls back to the custom text.
				if (Razm==255)
				{
					return pRazmStr;
				}
				else if (ParentDevice.Language==0 && Razm<Constants_Enums.RazmRus.Length)
				{
					return Constants_Enums.RazmRus[Razm];
				}
				else if (ParentDevice.Language==1 && Razm<Constants_Enums.RazmEng.Length)
				{
					return Constants_Enums.RazmEng[Razm];
				}
				else
				{
					return pRazmStr;
				}
			}
		}


		public void Set_color(byte val)
		{
			// Clamps to the last colour and pushes the new colour into wPen at once, so drawing
			// and saved index stay in step.
			if (val>=Constants_Enums.ColorList.Length) 
			{
				val=(byte)(Constants_Enums.ColorList.Length-1);
			}
			color=val;
			wPen.Color=Constants_Enums.ColorList[color];
		}
		public byte Get_color()
		{
			return color;
		}

		public Color Get_Color()
		{
			return wPen.Color;
		}

		public void Set_width(string val)
		{
			byte ch1;
			int w1=0;

			// Across this file a zero out byte from StrToInt, StrToByte and StrToFloat is the
			// success condition. Here only 1 to 9 is applied, to both wPen and width.
			w1=StrToInt(val, out ch1);
			if (w1>0 && w1<10 && ch1==0)
			{
				wPen.Width=w1;
				width=w1;
			}
		}
		public string Getstr_width()
		{
			return width.ToString();
		}



		public void Set_Calc(string val)
		{
			// Locks the same object as RefreshPenValues, so the formula cannot change during an
			// evaluation. Empty or unchanged text is ignored.
			lock (this)
			{
				if (val.Length>0 && val!=Calc)
				{
					// Writes pValue and State directly instead of through cValue/cError, so the
					// reset fires no error event, archive record or _new flags. The log then shows
					// the old and new formula.
					pValue=0;
					State=0;
					
					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name+"->Изменена формула пера: "+Calc+" >> "+val,0));
					
					Calc=val;
					Func.Function=val;
				}
			}
		}
		public string Get_Calc()
		{
			return Calc;
		}


		public double cValue 
		{
			get 
			{
				// Returns the last accepted value. Samples rejected by the spike filter never
				// reach pValue.
				return pValue;
			}
			
			set 
			{
				
				// Stamped on every call, even when the value is unchanged or rejected.
				LastValTime=ParentDevice.Now_Time;
				// Equal values skip filtering, extremes, discrete state and flags, but still fall
				// through to the period aggregation and archive timing below.
				if (pValue!=value) 
				{
					if (pValue>value) 
					{
						Direction=false;
					}
					else
					{
						Direction=true;
					}

					if (MaxSkip>0)
					{
						// R is measured from the last accepted value. Example: MaxSkip 2, MaxVar
						// 10, pValue 20: 50 gives R 30, counter 1, rejected; 51 then gives R 31,
						// counter 2, accepted. A small step sets the counter to MaxSkip so it
						// passes at once.
						double R=Math.Abs(pValue - value);
						if (R>MaxVar)
						{
							MaxSkipped++;
						}
						else
						{
							MaxSkipped=MaxSkip;
						}
					}

					// With MaxSkip 0 the counter 0 already equals it, so every changed value is
					// accepted.
					if (MaxSkipped>=this.MaxSkip)
					{
						MaxSkipped=0;
						pValue=value;
						// Extremes are skipped while in error. RefreshPenValues sets cError before
						// cValue, so the error value -11111 is never taken as a minimum.
						if (State==0)
						{
							if (value>MaxValue) 
							{
								MaxValue=value;
							}
							if (value<MinValue) 
							{
								MinValue = value;
							}
						}
						switch (DType) 
						{
							case 0:
								if (value>0 || value<0) 
								{
									DiskrValue=true;
								}
								else
								{
									DiskrValue=false;
								}
								break;
							case 1:
								if (value>0) 
								{
									DiskrValue=true;
								}
								else
								{
									DiskrValue=false;
								}
								break;
							case 2:
								if(value<0) 
								{
									DiskrValue=true;
								}
								else
								{
									DiskrValue=false;
								}
								break;
						}
						Value_new=true;
						gValue_new=true;

						double tVal;
						// Math.Round with zn decimals. Example: zn 2 turns 12.3456 into 12.35.
						tVal=System.Math.Round(value,zn);
						if (tVal!=tValue)
						{
							tValue=tVal;
							tValue_new=true;
						}

						LineState=0;
					}
				}


				bool bGate;
				// Archiving runs only while enabled and while the device records in either online
				// mode. The period used is PeriodF in F mode and Period otherwise.
				if (ArchivationEnable==1 && (ParentDevice.RegOnLine || ParentDevice.RegOnLineF))
				{
					tsTimeOut=ParentDevice.Now_Time-StartTime;
					// Negative elapsed time means the clock went back. The start is reset, but the
					// negative span computed before it still blocks a record on this call.
					if (tsTimeOut.Ticks<0) 
					{
						StartTime=ParentDevice.Now_Time;
					}
					if ((tsTimeOut.CompareTo(Period)>=0 && !ParentDevice.RegOnLineF) || (tsTimeOut.CompareTo(PeriodF)>=0 && ParentDevice.RegOnLineF))
					{

						StartTime=ParentDevice.Now_Time;
						
						lock(arDB.SyncRoot)
						{
							bGate = true;
							bool bTempDT = false;
							// With compression on, a record equal in value and error to the last
							// one is dropped. ValToDB here still reads the aggregates of the
							// period that just ended, because they are reset only after this
							// block.
							if (arDB.Count > 0 && (ParentDevice.CompressDataEnable==1) && ((DB.PenData)arDB[arDB.Count - 1]).Value == ValToDB 
								&& ((DB.PenData)arDB[arDB.Count - 1]).Error == ErrOnPer) 
							{
								bGate = false;
							}
							if (dtLast>StartTime)
							{
								bTempDT = true;
							}

							if (bGate)
							{
								if (bTempDT)
								{
									// A 192 marker stamped at the later dtLast is placed before
									// the new record, so the buffer shows where time stepped back.
									arDB.Add(new DB.PenData(dtLast, -11111f, 192));
								}
								arDB.Add(new DB.PenData(StartTime, ValToDB, ErrOnPer));
								dtLast = StartTime;
							}
							// Keeps the newest 1000 records and drops the oldest first.
							while (arDB.Count > 1000) 
							{
								arDB.RemoveAt(0);
							}
							arDB.TrimToSize();
						}
						// Обнуляем временные значения
						MinValOnPer = MaxValOnPer = EqalValOnPer = value;
						EqalValCount = 1;
						pErrOnPer = State;
					}
					else
					{
						// Если текущие значения экстремальные, обновляем
						if(value < MinValOnPer) MinValOnPer = value;
						if(value > MaxValOnPer) MaxValOnPer = value;

						EqalValOnPer += value;
						EqalValCount++;
						// A nonzero State latches for the rest of the period, so ValToDB modes 1
						// to 3 store -11111 even if the error clears before the period ends.
						if (State>0) 
						{
							pErrOnPer=State;
						}
					}
				}
				else
				{
						// Without online recording the aggregates follow only the latest value, so
						// a period starts fresh when recording begins.
						MinValOnPer = MaxValOnPer = EqalValOnPer = value;
						EqalValCount = 1;
						pErrOnPer = State;
				}
				
				//archive аварий
				if (ArchivationEnable==1 && ParentDevice.DataAlarmSaveF==1 && ParentDevice.PredTimeF.TotalSeconds>60 && !ParentDevice.RegOnLineF && PeriodF<Period)
				{
					tsTimeOutF=ParentDevice.Now_Time-StartTimeF;
					if (tsTimeOutF.Ticks<0) 
					{
						StartTimeF=ParentDevice.Now_Time;
					}
					if (tsTimeOutF.CompareTo(PeriodF)>=0)
					{
						StartTimeF=ParentDevice.Now_Time;
						
						lock(arDBF.SyncRoot)
						{
							bGate=true;
							bool bTemp = false;
							// Compression compares against the value cast to float, the same form
							// in which it is stored.
							if (arDBF.Count>0 && ParentDevice.CompressDataEnable==1  
								&& ((DB.PenData)arDBF[arDBF.Count-1]).Value==(float)pValue && ((DB.PenData)arDBF[arDBF.Count-1]).Error==State) 
							{
								bGate=false;
							}
							if (dtLastF>StartTimeF) 
							{
								bTemp=true;
							}
							if (bGate)
							{
								if (bTemp) 
								{
									arDBF.Add(new DB.PenData(dtLastF, -11111f, 192));
								}
								arDBF.Add(new DB.PenData(StartTimeF, (float)pValue, State));
								dtLastF=StartTime;
							}
							// Same 1000-record cap as arDB, dropping the oldest first.
							while(arDBF.Count>1000) 
							{
								arDBF.RemoveAt(0);
							}
							arDBF.TrimToSize();
						}
					}
				}
			} 
		} 

		public byte cError 
		{
			get 
			{
				// The error code is kept in the inherited State. 0 means no error.
				return(State);
			}
			set 
			{
				lock (this)
				{
					// Only a change does any work, so repeated calls with the same code raise one
					// event.
					if (State!=value) 
					{
						State=value;
						if (State>0) 
						{
							ErrorObject.pValue=1;
						}
						else
						{
							ErrorObject.pValue=0;
						}
						ErrorObject.State=0;

						int i;
						// Event level 1 for codes below 100 and 3 for codes 100 and up. Example:
						// 155 from RefreshPenValues' catch gives level 3.
						if (State<100)
						{
							i=1;
						}
						else
						{
							i=3;
						}

						// Clearing to 0 raises no error event. The text comes from Func.LastError,
						// so the formula must have been evaluated for it to be current.
						if (State!=0) 
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name+"->"+Func.LastError,i));
						}
						Error_new=true;
					}
				}
			}
		}

		public void Set_DType(byte val)
		{
			// Out-of-range input falls back to type 0, not to the last entry as other setters here
			// do.
			if (val>=Constants_Enums.DTypeList.Length) 
			{
				val=0;
			}
			DType=val;
		}
		public byte Get_DType()
		{
			return DType;
		}
		public string Getstr_DType()
		{
			return Constants_Enums.DTypeList[DType];
		}


		public bool DiskrValue 
		{
			get 
			{
				return cpDiskrValue;
			}
			set 
			{
				// DiskrValue_new is raised only on a real change. The same pattern guards MaxValue
				// and MinValue below.
				if (cpDiskrValue!=value) 
				{
					cpDiskrValue=value;
					DiskrValue_new=true;
				}
			}
		}

		public double MaxValue 
		{
			get 
			{
				return cpMaxValue;
			}
			set 
			{
				if (cpMaxValue!=value) 
				{
					cpMaxValue=value;
					MaxValue_new=true;
				}
			}
		}
		public double MinValue
		{
			get 
			{
				return cpMinValue;
			}
			set 
			{
				if (cpMinValue!=value) 
				{
					cpMinValue=value;
					MinValue_new=true;
				}
			}
		}

		public void MaxMinClr()
		{
			// Resets both extremes to the current value, so tracking restarts from it; both _new
			// flags rise if a value changed.
			MaxValue=MinValue=pValue;
		}

		private byte ErrOnPer 
		{
			get 
			{
				// DataToDB 0 uses the live State. Any other mode uses the code latched over the
				// period, matching the value ValToDB picks for that mode.
				byte b=DataToDB;
				if (b==0) {
					return State;
				}
				return pErrOnPer;
			}
		}


		public void Set_MaxVar(string val) 
		{
			byte   bool_tmp;
			double dbl_tmp=0;

			dbl_tmp=StrToFloat(val, out bool_tmp);
			// Accepts 0 to 9999.99 when it differs from the current value, and logs old and new
			// values before storing.
			if(dbl_tmp>=0 && dbl_tmp<=9999.99 && bool_tmp==0 && dbl_tmp!=MaxVar) 
			{
				
				Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name+"->Изменён макс. шаг значения: "+MaxVar.ToString()+" >> "+dbl_tmp.ToString(),0));

				MaxVar=dbl_tmp;
			}
		}
		public string Getstr_MaxVar() 
		{
			return MaxVar.ToString();
		}

		public void Set_MaxSkip(string val) 
		{
			byte   bool_tmp;
			int    int_tmp=0;

			int_tmp=StrToInt(val, out bool_tmp);
			// Accepts 0 to 5. Values above 5 or unparsable text leave MaxSkip unchanged without
			// any event.
			if(int_tmp>=0 && int_tmp<6 && bool_tmp==0) 
			{
				MaxSkip=(byte)int_tmp;
			}
		}
		public string Getstr_MaxSkip() 
		{
			return MaxSkip.ToString();
		}


		public void Set_zn(string val) 
		{
			byte   bool_tmp;
			int    int_tmp=0;

			int_tmp=StrToInt(val, out bool_tmp);
			// Accepts 0 to 5 decimals. The next accepted sample rounds with the new count.
			if(int_tmp>=0 && int_tmp<6 && bool_tmp==0) 
			{
				zn=(byte)int_tmp;
			}
		}
		public string Getstr_zn() 
		{
			return zn.ToString();
		}


		public void Set_MaxVal(string val) 
		{
			byte   bool_tmp;
			double dbl_tmp=0;

			dbl_tmp=StrToFloat(val, out bool_tmp);
			// The new limit must lie strictly inside ±9999.99, differ from the old one, and stay
			// above the current MinVal. Because each limit is checked against the other's current
			// value, the order of Set_MaxVal and Set_MinVal calls can decide whether a pair is
			// accepted.
			if(bool_tmp==0 && dbl_tmp>-9999.99 && dbl_tmp<9999.99 && dbl_tmp!=MaxVal)
			{
				if (dbl_tmp > MinVal)
				{
					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name + "->Изменён верхний предел шкалы: " + MaxVal.ToString() + " >> " + dbl_tmp.ToString(),0));

					MaxVal = dbl_tmp;
					gistMaxVal_new = true;
					grafMaxVal_new = true;
					// Delta is a sixteenth of the scale span, and its setter takes another
					// sixteenth for dVal. Example: -50 to 110 gives Delta 10.
					Delta = (MaxVal - MinVal) / 16;
				}
			}
		}
		public string Getstr_MaxVal()
		{
			return MaxVal.ToString();
		}

		public void Set_MinVal(string val) 
		{
			byte   bool_tmp;
			double dbl_tmp = 0;

			dbl_tmp=StrToFloat(val, out bool_tmp);
			if(bool_tmp==0 && dbl_tmp>-9999.99 && dbl_tmp<9999.99 && dbl_tmp!=MinVal) 
			{
				// Mirror of Set_MaxVal: the new lower limit must stay below the current MaxVal.
				if (dbl_tmp<MaxVal)
				{
					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name+"->Изменён нижний предел шкалы: "+MinVal.ToString()+" >> "+dbl_tmp.ToString(),0));
					
					MinVal=dbl_tmp;
					gistMinVal_new=true;
					grafMinVal_new=true;
					Delta=(MaxVal-MinVal)/16;
				}
			}
		}
		public string Getstr_MinVal() 
		{
			return MinVal.ToString();
		}


		public void Set_GMode(byte val) 
		{
			// Clamps to the last OnOff entry and raises GMode_new even when the value is
			// unchanged.
			if (val>=Constants_Enums.OnOff.Length) 
			{
				val=(byte)(Constants_Enums.OnOff.Length-1);
			}
			GMode=val;
			GMode_new=true;
		}
		public byte Get_GMode() 
		{
			return GMode;
		}
		public string Getstr_GMode() 
		{
			return Constants_Enums.OnOff[GMode];
		}

		public void Set_ArchivationEnable(byte val) 
		{
			// The equality check runs before clamping, so an out-of-range value is clamped and
			// logged even if it clamps to the current setting.
			if (val==ArchivationEnable)
			{
				return;
			}
			if (val>=Constants_Enums.OnOff.Length) 
			{
				val=(byte)(Constants_Enums.OnOff.Length-1);
			}
			
			lock (arDB.SyncRoot)
			{
				// Each change leaves a 191 marker at the current device time. This path trims the
				// buffer to 500 records, while the cValue setter trims to 1000.
				arDB.Add(new DB.PenData(ParentDevice.Now_Time, -11111, 191));
				while(arDB.Count>500) 
				{
					arDB.RemoveAt(0);
				}
				arDB.TrimToSize();
			}
			ArchivationEnable=val;
		}
		public byte Get_ArchivationEnable() 
		{
			return ArchivationEnable;
		}
		public string Getstr_ArchivationEnable() 
		{
			return Constants_Enums.OnOff[ArchivationEnable];
		}

		public void Set_Period(TimeSpan val) 
		{
			// Anything under one second, including a zero span from a failed load, becomes one
			// second.
			if (val.TotalSeconds<1) 
			{
				Period=new TimeSpan(0,0,1);
			}
			else 
			{
				Period=val;
			}
		}
		public TimeSpan Get_Period() 
		{
			return Period;
		}
		public string Getstr_Period() 
		{
			// Formats hours, minutes and seconds as two digits each. Days are not shown: 1 day 2 h
			// gives 02:00:00.
			string ret="";
			if (Period.Hours<10) 
			{
				ret+="0"+Period.Hours.ToString()+":";
			}
			else 
			{
				ret+=Period.Hours.ToString()+":";
			}
			if (Period.Minutes<10) 
			{
				ret+="0"+Period.Minutes.ToString()+":";
			}
			else 
			{
				ret+=Period.Minutes.ToString()+":";
			}
			if (Period.Seconds<10) 
			{
				ret+="0"+Period.Seconds.ToString();
			}
			else 
			{
				ret+=Period.Seconds.ToString();
			}
			return ret;
		}
		public void Set_PeriodF(TimeSpan val) 
		{
			// Same lower bound of one second as Set_Period.
			if (val.TotalSeconds<1) 
			{
				PeriodF=new TimeSpan(0,0,1);
			}
			else 
			{
				PeriodF=val;
			}
		}
		public TimeSpan Get_PeriodF() 
		{
			return PeriodF;
		}
		public string Getstr_PeriodF() 
		{
			// Same HH:MM:SS form as Getstr_Period, dropping days.
			string ret="";
			if (PeriodF.Hours<10) 
			{
				ret+="0"+PeriodF.Hours.ToString()+":";
			}
			else 
			{
				ret+=PeriodF.Hours.ToString()+":";
			}
			if (PeriodF.Minutes<10) 
			{
				ret+="0"+PeriodF.Minutes.ToString()+":";
			}
			else 
			{
				ret+=PeriodF.Minutes.ToString()+":";
			}
			if (PeriodF.Seconds<10) 
			{
				ret+="0"+PeriodF.Seconds.ToString();
			}
			else 
			{
				ret+=PeriodF.Seconds.ToString();
			}
			return ret;
		}


		public void Set_DataToDB(byte val) 
		{
			// Clamps to the last DataToDB entry, which also changes ErrOnPer's source.
			if (val>=Constants_Enums.DataToDB.Length) 
			{
				val=(byte)(Constants_Enums.DataToDB.Length-1);
			}
			DataToDB=val;
		}
		public byte Get_DataToDB() 
		{
			return DataToDB;
		}
		public string Getstr_DataToDB() 
		{
			return Constants_Enums.DataToDB[DataToDB];
		}

		public float ValToDB 
		{
			get 
			{
				// Mode 0 returns the current value; modes 1 to 3 return the period min, max or
				// mean, or -11111 if an error was latched in the period. A zero count gives 0, and
				// unknown modes give 0.
				switch (DataToDB) 
				{
					case 0:
						return (float)pValue;
					case 1:
						if(pErrOnPer!=0) return -11111;
						return (float)MinValOnPer;
					case 2:
						if(pErrOnPer!=0) return -11111;
						return (float)MaxValOnPer;
					case 3:
						if(pErrOnPer!=0) return -11111;
						float tRet=0;
						if (EqalValCount > 0) 
						{
							tRet=(float)(EqalValOnPer/EqalValCount);
						}
						return tRet;
					default:
						return 0;
				}
			}
			set 
			{
				
			}
		}


		public float ValueOnPixel 
		{
			get 
			{
				return pValueOnPixel;
			}
			set 
			{
				// Negative scale factors are stored as 0. x and y below clamp to 0 the same way.
				if (value<0) 
				{
					value=0;
				}
				pValueOnPixel=value;
			}
		}

		public int x
		{
			get 
			{
				return X; 
			} set 
			{
				if (value<0) 
				{
					value=0;
				}
				X=value;
			}
		}

		public int y
		{
			get 
			{
				return Y; 
			} set 
			{
				if (value<0) 
				{
					value=0;
				}
				Y=value;
			}
		}


		public double Delta 
		{
			get 
			{
				return pDelta;
			}
			set 
			{
				// dVal is derived here, so assigning Delta anywhere keeps both in step.
				pDelta=value;
				dVal=pDelta/16;
			}
		}
		#endregion

		public void RefreshPenValues(bool TestMode)
		{
			bool bool_tmp;
			double dbl_tmp=0;

			try 
			{
				// TestMode skips the formula; thresholds and trends still get the current cValue,
				// so values set by other means are still checked.
				if (!TestMode) 
				{
					lock (this) 
					{
						// Runs under the same lock as Set_Calc. On failure the error code is set
						// first and -11111 second, so cValue sees the error state when deciding on
						// extremes.
						dbl_tmp=Func.GetFuncResult(out bool_tmp);
						if (bool_tmp) 
						{
							cError=Func.LastErrorCode;
							cValue=-11111;
						}
						else 
						{
							cError=0;
							cValue=dbl_tmp;
						}
					}
				}
				// Each list is locked while it is walked, so AddUst, AddTrend or LoadSettings
				// cannot change it mid-loop.
				lock (Ust.SyncRoot) 
				{
					foreach (UstClass p in Ust) 
					{
						p.RefreshUstEvent(cValue);
					}
				}
				lock (Trend.SyncRoot) 
				{
					foreach (TrendClass trn in Trend) 
					{
						trn.RefreshTrendEvent(cValue);
					}
				}
			} 
			catch 
			{
				// Any exception in evaluation or in the child refreshes becomes error 155 with
				// value -11111.
				cError=155;
				cValue=-11111;
			}
		}



		public void AddData(int i, int j)
		{
			lock (this)
			{
				// Negative indexes are ignored and nothing is registered.
				if (j<0 || i<0)
				{
					return;
				}
				Data.Add(new DataClass(i, j, ParentDevice));
				Data.TrimToSize();
				// The new entry is registered under D plus the new count. Example: with two
				// entries already present the third becomes D3.
				Func.AddParam("D" + Data.Count.ToString() , ((DataClass)Data[Data.Count-1]).GetNamesObject() );
			}
		}
		public void RemoveDataAt(int index)
		{
			lock (this)
			{
				// The parameter is removed from Func first, even when index is beyond Data. Only
				// an in-range entry is then flagged Deleted and removed.
				Func.DelParam(index);
				if (index >= Data.Count)
				{
					return;
				}
				((NamesClass)Data[index]).Deleted = true;
				Data.RemoveAt(index);
			}
		}

		public void AddUst(string need)
		{
			lock (Ust.SyncRoot)
			{
				byte CurNum;
				byte Flag=1;
				int maxInd=0;
				string CurName;
				int Ind;
				// The search starts at count+1 and moves upward until no existing child has the
				// name. After each collision the scan restarts from the first item, so all names
				// are checked. Example: names numbered 2 and 3 with count 2 start at 3 and end at
				// 4.
				CurNum=(byte)(Ust.Count+1);
				CurName="Уставка " + CurNum.ToString();
				while (Flag==1)
				{
					Flag=0;
					foreach(UstClass Itm in Ust)	
					{
						if(Itm.Name==CurName)
						{
							CurNum++;
							CurName="Уставка " + CurNum.ToString();
							Flag=1;
							break;
						}

					}
				}
				// Index is one more than the largest existing Index, not the count. Example:
				// Indexes 1 and 5 give 6, so indexes stay unique after deletions.
				foreach (UstClass Itm in Ust)	
				{
					if (Itm.Index>maxInd)
					{
						maxInd=Itm.Index;
					}
				}
				maxInd++;
				Ind=Ust.Add(new UstClass(this, CurName));
				((UstClass)Ust[Ind]).Index=maxInd;
				Ust.TrimToSize();
				
				// Every added child is logged, including the ones LoadSettings and CopyTo create.
				Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name+"->Добавлена уставка: "+CurName+".",0));
			}
		}

		public void AddTrend(string need)
		{
			// Same naming and Index rules as AddUst, applied to the trend list.
			lock (Trend.SyncRoot)
			{
				byte CurNum;
				byte Flag=1;
				int maxInd=0;
				string CurName;
				int Ind;
				CurNum=(byte)(Trend.Count+1);
				CurName="Тренд " + CurNum.ToString();
				while (Flag==1)
				{
					Flag=0;
					foreach(TrendClass Itm in Trend)	
					{
						if(Itm.Name==CurName)
						{
							CurNum++;
							CurName="Тренд " + CurNum.ToString();
							Flag=1;
							break;
						}

					}
				}
				foreach (TrendClass Itm in Trend)	
				{
					if (Itm.Index>maxInd)
					{
						maxInd=Itm.Index;
					}
				}
				maxInd++;
				Ind=Trend.Add(new TrendClass(this, CurName));
				((TrendClass)Trend[Ind]).Index=maxInd;
				Trend.TrimToSize();

				Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Name+"->Добавлен тренд: "+CurName+".",0));
			}
		}

		public void SetDeleted()
		{
			lock (this)
			{
				// Flags the pen, every child, every data link and the error object as Deleted and
				// empties the lists. DataClass.deleted() checks these flags. Locks are taken in
				// the order this, Ust, Trend, Data.
				Deleted = true;
				lock (Ust.SyncRoot)
				{
					foreach (UstClass u in Ust)
					{
						u.Deleted=true;
					}
					Ust.Clear();
				}
				lock (Trend.SyncRoot)
				{
					foreach (TrendClass t in Trend)
					{
						t.Deleted=true;
					}
					Trend.Clear();
				}
				lock (Data.SyncRoot)
				{
					foreach (DataClass d in Data)
					{
						d.Deleted=true;
					}
					Data.Clear();
				}
				ErrorObject.Deleted = true;
			}
		}

		/// <summary>
		/// Файл имеет имя Pen.rmt.
		/// </summary>
		public bool LoadSettings()
		{
			// Reads Pen.rmt in the exact line order SaveSettings writes. Each value goes through
			// its setter, so invalid lines keep the old value, and logging setters raise their
			// usual events. A missing folder returns false silently; a missing file reports an
			// error first.
			string ss="";
			System.IO.StreamReader sw=null;
			byte ch1=0;
			byte tByte=0;
			byte DirCount=0;
			int Pos=0;
			int tInt=0;
			string[] Dirs;
			ArrayList IndList=new ArrayList();
			string Dir=Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Pens\\" + Index.ToString();
			bool bRet=true;

			try 
			{
				if (!System.IO.Directory.Exists(Dir)) 
				{
					return false;
				}
				if (!System.IO.File.Exists(Dir + "\\Pen.rmt")) 
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл пера не найден. Загрузка настроек невозможна.",0));
					return false;
				}
				sw=new System.IO.StreamReader(Dir + "\\Pen.rmt");

				// Имя пера
				Set_Name(sw.ReadLine());
				// Размерность
				ss=sw.ReadLine();
				tByte=StrToByte(ss, out ch1);
				// 255 marks custom units. The next line is always read to stay aligned, but it is
				// applied only when the unit line was 255.
				if (ch1==0 && tByte<255) 
				{
					Set_Razm(tByte);
				}
				ss=sw.ReadLine();
				if (tByte==255) 
				{
					Set_RazmStr(ss);
				}
				// Цвет
				ss=sw.ReadLine();
				tByte=StrToByte(ss, out ch1);
				if (ch1==0) 
				{
					Set_color(tByte);
				}
				// Толщина
				Set_width(sw.ReadLine());
				// Формула
				Set_Calc(sw.ReadLine());
				// Тип дискретного значения
				ss=sw.ReadLine();
				tByte=StrToByte(ss, out ch1);
				if (ch1==0) 
				{
					Set_DType(tByte);
				}
				Set_zn(sw.ReadLine());
				// Max is applied before Min, each checked against the other's current value.
				// Example: old range 200 to 300 and saved 0 to 100 end as 0 to 300.
				Set_MaxVal(sw.ReadLine());
				Set_MinVal(sw.ReadLine());
				ss=sw.ReadLine();
				tByte=StrToByte(ss, out ch1);
				if (ch1==0) 
				{
					Set_GMode(tByte);
				}
				ss=sw.ReadLine();
				tByte=StrToByte(ss, out ch1);
				if (ch1==0) 
				{
					// A change appends a 191 marker to arDB, as any Set_ArchivationEnable change
					// does.
					Set_ArchivationEnable(tByte);
				}
				// Период архивации
				ss=sw.ReadLine();
				// Each part of the span is read on its own line, and an unparsable part counts as
				// 0. If all three are 0, Set_Period raises the span to one second.
				int Hours=StrToInt(ss, out ch1);
				if (ch1!=0) 
				{
					Hours=0;
				}
				ss=sw.ReadLine();
				int Minutes=StrToInt(ss, out ch1);
				if (ch1!=0) 
				{
					Minutes=0;
				}
				ss=sw.ReadLine();
				int Seconds=StrToInt(ss, out ch1);
				if (ch1!=0) 
				{
					Seconds=0;
				}
				Set_Period(new TimeSpan(Hours, Minutes, Seconds));
				// Период архивации аварий
				ss=sw.ReadLine();
				Hours=StrToInt(ss, out ch1);
				if (ch1!=0) 
				{
					Hours=0;
				}
				ss=sw.ReadLine();
				Minutes=StrToInt(ss, out ch1);
				if (ch1!=0) 
				{
					Minutes=0;
				}
				ss=sw.ReadLine();
				Seconds=StrToInt(ss, out ch1);
				if (ch1!=0) 
				{
					Seconds=0;
				}
				Set_PeriodF(new TimeSpan(Hours, Minutes, Seconds));
				ss=sw.ReadLine();
				tByte=StrToByte(ss, out ch1);
				if (ch1==0) 
				{
					Set_DataToDB(tByte);
				}
				Set_MaxVar(sw.ReadLine());
				Set_MaxSkip(sw.ReadLine());

				// Уставки
				Ust.Clear();
				// Child folders are named by Index. Non-numeric names are skipped, and the rest
				// are sorted so children are created in ascending Index. Example: folders 3, 1 and
				// x create children for 1 then 3.
				if (System.IO.Directory.Exists(Dir + "\\Settings")) 
				{
					Dirs=System.IO.Directory.GetDirectories(Dir + "\\Settings");
					DirCount=(byte)Dirs.Length;
					lock (Ust.SyncRoot)
					{
						if (DirCount>0)
						{
							IndList.Clear();
							for (int i=0;i<DirCount;i++)
							{
								// Keeps only the last path segment. A path ending in a separator
								// is left whole and then fails the number parse.
								Pos=Dirs[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar);
								if (Dirs[i].Length>Pos+1)
								{
									Dirs[i]=Dirs[i].Substring(Pos+1);
								}
								ss=Dirs[i];
								tInt=StrToInt(ss, out ch1);
								if (ch1==0)
								{
									IndList.Add(tInt);
								}
							}
							IndList.Sort();
							foreach (int Ind in IndList)
							{
								// AddUst gives a provisional name and Index. Both are overwritten:
								// Index by the folder number, and the name by the child's own
								// file.
								AddUst("0");
								((UstClass)Ust[Ust.Count-1]).Index=Ind;
								((UstClass)Ust[Ust.Count-1]).LoadSettings();
							}
						}
					}
				}

				// Тренды
				Trend.Clear();
				// Trends are loaded by the same folder rules as thresholds.
				if (System.IO.Directory.Exists(Dir + "\\Trends")) 
				{
					Dirs=System.IO.Directory.GetDirectories(Dir + "\\Trends");
					DirCount=(byte)Dirs.Length;
					lock (Trend.SyncRoot)
					{
						if (DirCount>0)
						{
							IndList.Clear();
							for (int i=0;i<DirCount;i++)
							{
								Pos=Dirs[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar);
								if (Dirs[i].Length>Pos+1)
								{
									Dirs[i]=Dirs[i].Substring(Pos+1);
								}
								ss=Dirs[i];
								tInt=StrToInt(ss, out ch1);
								if (ch1==0)
								{
									IndList.Add(tInt);
								}
							}
							IndList.Sort();
							foreach (int Ind in IndList)
							{
								AddTrend("0");
								((TrendClass)Trend[Trend.Count-1]).Index=Ind;
								((TrendClass)Trend[Trend.Count-1]).LoadSettings();
							}
							IndList.Clear();
						}
					}
				}
			}
			catch(Exception ee)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров пера "+ Name+"."+ee.Message,0));
				bRet=false;
			}
			finally 
			{
				// The reader is closed on every exit from the try, including the early returns.
				if (sw!=null)
				{
					sw.Close();
				}
			}
			return bRet;
		}

		public bool SaveSettings(bool Allsettings)
		{
			byte DataNum=0;
			System.IO.StreamWriter sw=null;
			string Dir=Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Pens\\" + Index.ToString();
			bool bRet=true;
			try 
			{
				if (!System.IO.Directory.Exists(Dir)) 
				{
					System.IO.Directory.CreateDirectory(Dir);
				}
				// The file is overwritten, and the lines below must stay in the order LoadSettings
				// reads. Razm and RazmStr are both written; on load the second line is used only
				// when Razm is 255.
				sw=new System.IO.StreamWriter(Dir + "\\Pen.rmt", false);

				sw.WriteLine(Name);
				sw.WriteLine(Razm.ToString());
				sw.WriteLine(RazmStr);
				sw.WriteLine(color.ToString());
				sw.WriteLine(width.ToString());
				sw.WriteLine(Calc);
				sw.WriteLine(DType.ToString());
				sw.WriteLine(zn.ToString());
				sw.WriteLine(MaxVal.ToString());
				sw.WriteLine(MinVal.ToString());
				sw.WriteLine(GMode.ToString());
				sw.WriteLine(ArchivationEnable.ToString());
				sw.WriteLine(Period.Hours.ToString());
				sw.WriteLine(Period.Minutes.ToString());
				sw.WriteLine(Period.Seconds.ToString());
				sw.WriteLine(PeriodF.Hours.ToString());
				sw.WriteLine(PeriodF.Minutes.ToString());
				sw.WriteLine(PeriodF.Seconds.ToString());
				sw.WriteLine(DataToDB.ToString());
				sw.WriteLine(MaxVar.ToString());
				sw.WriteLine(MaxSkip.ToString());

				// Данные пера
				Dir=Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Pens\\" + Index.ToString() + "\\PenData";
				if (System.IO.Directory.Exists(Dir)) 
				{
					System.IO.Directory.Delete(Dir, true);
				}
				System.IO.Directory.CreateDirectory(Dir);
				lock (Data.SyncRoot)
				{
					foreach (DataClass d in Data)
					{
						d.SaveSettings(Dir + "\\" + DataNum.ToString());
						DataNum++;
					}
				}

				// Child folders are written only when asked. Folders of children removed from the
				// lists are not deleted here.
				if (Allsettings)
				{
					lock (Ust.SyncRoot)
					{
						for (int i=0;i<Ust.Count;i++)
						{
							((UstClass)Ust[i]).SaveSettings();
						}
					}
					lock (Trend.SyncRoot)
					{
						for (int i=0;i<Trend.Count;i++)
						{
							((TrendClass)Trend[i]).SaveSettings();
						}
					}
				}
			}
			catch (Exception ee)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров пера "+ Name+"."+ee.Message,0));
				bRet=false;
			}
			finally 
			{
				if (sw!=null)
				{
					sw.Flush();
					sw.Close();
				}
			}
			return bRet;
		}

		public bool LoadDataSettings()
		{
			byte DirCount=0;
			byte Num=0;
			int Pos=0;
			string[] Dirs;
			string Dir=Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Pens\\" + Index.ToString();
			bool bRet=true;
			try 
			{
				// Kept apart from LoadSettings because DataClass resolves its links by Index
				// against the device's current peripheral and pen lists, so the linked objects
				// must already be in memory.
				if (!System.IO.Directory.Exists(Dir + "\\PenData")) 
				{
					return false;
				}
				Data.Clear();
				Func.ClrParam();

				Dirs=System.IO.Directory.GetDirectories(Dir + "\\PenData");
				DirCount=(byte)Dirs.Length;
				lock (Data.SyncRoot)
				{
					if (DirCount>0)
					{
						for (int i=0;i<DirCount;i++)
						{
							Pos=Dirs[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar);
							if (Dirs[i].Length>Pos+1)
							{
								Dirs[i]=Dirs[i].Substring(Pos+1);
							}
						}
						// Loads folder 0, then 1 and so on up to the folder count, so parameters
						// get consecutive D names. Example: folders 0 and 2 give a count of 2,
						// folder 1 is not found, and folder 2 is never read.
						for (;Num<DirCount;Num++)
						{
							for (int k=0;k<DirCount;k++)
							{
								if (Num.ToString()==Dirs[k])
								{
									Data.Add(new DataClass(ParentDevice));
									((DataClass)Data[Data.Count-1]).LoadSettings(Dir + "\\PenData\\" + Dirs[k]);
									Func.AddParam("D" + Data.Count.ToString(), ((DataClass)Data[Data.Count-1]).GetNamesObject());
									break;
								}
							}
						}
					}
				}
				Data.TrimToSize();
			}
			catch (Exception ee)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров данных пера "+ Name+"."+ee.Message,0));
				bRet=false;
			}
			return bRet;
		}

		public void DeleteSettings()
		{
			string Dir=Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Pens\\" + Index.ToString();
			try 
			{
				if (System.IO.Directory.Exists(Dir)) 
				{
					// Removes the pen's whole folder tree, including child settings and PenData.
					System.IO.Directory.Delete(Dir, true);
				} 
			}
			catch (Exception ee)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров пера "+ Name+"."+ee.Message,0));
			}
		}

		public void CopyTo(PenClass Dest)
		{
			// Most fields are copied directly, bypassing their setters. The destination's wPen,
			// Delta and _new flags are left as they were, and colour and width are not copied.
			// Only the formula goes through Set_Calc, which resets and logs.
			Dest.Razm=Razm;
			Dest.pRazmStr=pRazmStr;
			Dest.Set_Calc(Calc);
			Dest.DType=DType;
			Dest.zn=zn;
			Dest.MaxVar=MaxVar;
			Dest.MaxSkip=MaxSkip;
			Dest.MaxVal=MaxVal;
			Dest.MinVal=MinVal;
			Dest.GMode=GMode;
			Dest.ArchivationEnable=ArchivationEnable;
			Dest.Period=Period;
			Dest.PeriodF=PeriodF;
			Dest.DataToDB=DataToDB;

			// The destination's old thresholds are flagged deleted and their folders removed
			// before replacement, so a later save leaves no stale Settings folders.
			foreach (UstClass u in Dest.Ust)
			{
				u.Deleted=true;
				u.DeleteSettings();
			}
			lock (Dest.Ust.SyncRoot)
			{
				Dest.Ust.Clear();
				foreach (UstClass u in Ust)
				{
					// The cap is this pen's MaxUstCount. Copies get fresh Indexes from AddUst,
					// then the source's name and settings.
					if (Dest.Ust.Count<MaxUstCount)
					{
						Dest.AddUst("");
						UstClass NewUst=(UstClass)Dest.Ust[Dest.Ust.Count-1];
						NewUst.Set_Name(u.Name);
						NewUst.Value=u.Value;
						NewUst.Gister=u.Gister;
						NewUst.Type=u.Type;
						NewUst.Cost=u.Cost;
						NewUst.Major=u.Major;
						// The delay goes through its setter so the internal delay span is rebuilt.
						// A source value of 0 leaves the copy's default unchanged.
						NewUst.Set_TimeOut(u.TimeOut.ToString());
					}
				}
			}

			foreach (TrendClass t in Dest.Trend)
			{
				t.Deleted=true;
				t.DeleteSettings();
			}
			lock (Dest.Trend.SyncRoot)
			{
				Dest.Trend.Clear();
				foreach (TrendClass t in Trend)
				{
					// Trends are copied under this pen's MaxTrendCount. Set_TimeTrend accepts only
					// 5 to 10000 and restarts the new trend's window.
					if (Dest.Trend.Count<MaxTrendCount)
					{
						Dest.AddTrend("");
						TrendClass NewTrend=(TrendClass)Dest.Trend[Dest.Trend.Count-1];
						NewTrend.Set_Name(t.Name);
						NewTrend.Value=t.Value;
						NewTrend.Type=t.Type;
						NewTrend.Set_TimeTrend(t.TimeTrend.ToString());
					}
				}
			}
			// The destination is saved with its children, so the copy is on disk at once.
			Dest.SaveSettings(true);
		}

		/// <summary>
		/// Threshold child of a pen. Type 0 disables it. Type 1 fires when the value reaches Value
		/// and clears below Value-Gister; Type 2 fires at or below Value and clears above
		/// Value+Gister. Activation can be delayed by TimeOut seconds and require a majority of
		/// recent samples (Major). Each state change is logged and archived in its own arDB.
		/// </summary>
		public class UstClass: NamesClass
		{
			public PenClass ParentPen;
			public int DirIntS;
			public bool  SelectedByTest;

			
			private bool cpEvent;
			public bool   Event_new;
			public bool dEvent_new;
			public bool gistEvent_new;
			public bool grafEvent_new;
			/// <summary>
			/// Shift register of recent raw comparisons, newest in bit 0, one bit per refresh. As a
			/// byte it holds the last eight.
			/// </summary>
			private byte MajorSelect;
			/// <summary>
			/// Previous sample's result. A change to true starts the activation delay.
			/// </summary>
			private bool OldFactEvent;
			private bool FactEvent;

			public long iR=-1;

			public double Value=80;
			public bool gistValue_new;
			public bool grafValue_new;
			public double Gister=5;

			public byte Type=0;
			public bool gistType_new;
			public bool grafType_new;
			public byte Major=0;

			/// <summary>
			/// Activation delay in seconds, 0 to 3600. Set_TimeOut keeps tsTimeOut equal to it.
			/// </summary>
			public int TimeOut=0;

			private TimeSpan tsTimeOut=TimeSpan.FromSeconds(0);
			/// <summary>
			/// Earliest device time at which a pending activation is allowed.
			/// </summary>
			public DateTime EventTime=Menu.Time.GetDateTime();

			public byte Cost=0;

			public string DBName
			{
				get
				{
					return Index.ToString() + "u." + Name;
				}
			}

			
			/// <summary>
			/// DB.SetData records of on/off changes, capped at 500, oldest dropped. The constructor
			/// seeds it with an off record.
			/// </summary>
			public ArrayList arDB=new ArrayList();

			[NonSerialized]
			private int Y;
			[NonSerialized]
			public int yold;
			[NonSerialized]
			private int X;
			[NonSerialized]
			public int xold=0;


			private bool pEvent 
			{
				get 
				{
					return cpEvent;
				}
				set 
				{
					string Msg;
					int Lev;
					// Every assignment logs level 1 for on or 2 for off, mirrors the state into
					// pValue as 1 or 0, and clears State.
					if (value) 
					{
						Msg="сработала.";
						Lev=1;
					}
					else 
					{
						Msg="отключилась.";
						Lev=2;
					}

					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name + "." + this.Name+"->Уставка "+Msg,Lev));

					cpEvent=value;
					if (cpEvent)  {
						pValue=1;
					}
					else 
					{
						pValue=0;
					}
					State=0;
					LineState=0;

					if (ParentPen.ParentDevice.RegOnLine || ParentPen.ParentDevice.RegOnLineF) 
					{
						bool bGate=true;
						lock(arDB.SyncRoot)
						{
							// With compression on, a record equal to the last stored state is
							// dropped. Records are added only while the device records online.
							if (ParentPen.ParentDevice.CompressDataEnable==1 && arDB.Count>0 && ((DB.SetData)arDB[arDB.Count-1]).State==value) 
							{
								bGate=false;
							}
							if (bGate)
							{
								
								arDB.Add(new DB.SetData(ParentPen.ParentDevice.Now_Time, value));
							}
							while (arDB.Count>500) 
							{
								arDB.RemoveAt(0);
							}
							arDB.TrimToSize();
						}
					}
				}
			}
			public bool Event 
			{
				get 
				{
					// Reading Event on a disabled threshold (Type 0) that is still on switches it
					// off, with the usual log and archive record.
					if (Type==0 && pEvent) 
					{
						pEvent=false;
					}
					return pEvent;
				}
				set 
				{
					lock (this) 
					{
						// A disabled threshold can only be set off. Flags rise and pEvent's side
						// effects run only on a real change.
						if(Type==0) value=false;
						if(pEvent!=value) 
						{
							pEvent=value;
							Event_new=true;
							dEvent_new=true;
							gistEvent_new=true;
							grafEvent_new=true;
						}
					}
				}
			}


			public void Set_Value(string val) 
			{
				byte   bool_tmp;
				double dbl_tmp=0;

				dbl_tmp=StrToFloat(val, out bool_tmp);
				// Accepts values strictly between -10000 and 10000 that differ from the current
				// one, and logs before storing.
				if(bool_tmp==0 && dbl_tmp>-10000 && dbl_tmp<10000 && dbl_tmp!=Value) 
				{
					lock (this)
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменено значение уставки: "+Value.ToString()+" >> "+dbl_tmp.ToString(),0));

						Value=dbl_tmp;
						gistValue_new=true;
						grafValue_new=true;
					}
				}
			}
			public string Getstr_Value() 
			{
				return Value.ToString();
			}

			public void Set_Gister(string val) 
			{
				byte   bool_tmp;
				double dbl_tmp=0;

				dbl_tmp=StrToFloat(val, out bool_tmp);
				// Hysteresis must be 0 or more and below 10000. Larger values delay switching off
				// further.
				if(dbl_tmp>=0 && dbl_tmp<10000 && bool_tmp==0 && dbl_tmp!=Gister) 
				{
					lock (this)
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменён гистерезис уставки: "+Gister.ToString()+" >> "+dbl_tmp.ToString(),0));

						Gister=dbl_tmp;
					}
				}
			}
			public string Getstr_Gister() 
			{
				return Gister.ToString();
			}


			public void Set_Type(byte val) 
			{
				lock (this) 
				{
					// Out-of-range input becomes 0. Setting 0 forces Event off before the type
					// changes.
					if(val>=Constants_Enums.UstType.Length) val=0;
					if(val==0) Event=false;
					if(val!=Type) 
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменён тип уставки: "+Constants_Enums.UstType[Type]+" >> "+Constants_Enums.UstType[val],0));

						Type=val;
						gistType_new=true;
						grafType_new=true;
					}
				}
			}
			public byte Get_Type() 
			{
				return Type;
			}
			public string Getstr_Type() 
			{
				return Constants_Enums.UstType[Type];
			}


			public void Set_Major(byte val) 
			{
				// Out-of-range input becomes 0, and only a change is logged.
				if(val>=Constants_Enums.MajorType.Length) 
				{
					val=0;
				}
				lock (this) 
				{
					if(val!=Major) 
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменена мажоритарная логика срабатывания уставки: "+Constants_Enums.MajorType[Major]+" >> "+Constants_Enums.MajorType[val],0));

						Major=val;
					}
				}
			}
			public byte Get_Major() 
			{
				return Major;
			}
			public string Getstr_Major() 
			{
				return Constants_Enums.MajorType[Major];
			}


			public void Set_TimeOut(string val) 
			{
				byte   bool_tmp;
				int    int_tmp = 0;

				int_tmp=StrToInt(val, out bool_tmp);
				// Accepts 0 to 3600 seconds when it differs from the current value, and stores the
				// span used by RefreshUstEvent.
				if(int_tmp>=0 && int_tmp<3601 && bool_tmp==0 && TimeOut!=int_tmp) 
				{
					lock (this)
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменена задержка включения уставки: " +TimeOut.ToString()+ " с. >> "+int_tmp.ToString()+" c.",0));
					
						TimeOut=int_tmp;
						tsTimeOut=TimeSpan.FromSeconds(TimeOut);
					}
				}
			}
			public string Getstr_TimeOut() 
			{
				return TimeOut.ToString();
			}


			public void Set_Cost(byte val) 
			{
				// Out-of-range input becomes 0, and only a change is logged.
				if(val>=Constants_Enums.UstCostType.Length) 
				{
					val=0;
				}
				lock (this) 
				{
					if(Cost!=val) 
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменена значимость уставки: "+Constants_Enums.UstCostType[Cost]+" >> "+Constants_Enums.UstCostType[val],0));

						Cost=val;
					}
				}
			}
			public byte Get_Cost() 
			{
				return Cost;
			}
			public string Getstr_Cost() 
			{
				return Constants_Enums.UstCostType[Cost];
			}


			public void RefreshUstEvent(double Val)
			{
				
				try 
				{
					byte MS=0;
					byte Tst=0;
					// A disabled threshold or the error value -11111 switches the event off at
					// once, with no delay or majority check.
					if (Type==0 || Val==-11111) 
					{
						Event=false;
					}
					else 
					{
						OldFactEvent=FactEvent;
						lock(this)
						{
							// The raw result is false when the value is on the safe side: below
							// Value for Type 1, above Value for Type 2. Reaching Value itself
							// counts as active.
							if ((Val<Value && Type==1) || (Val>Value && Type==2)) 
							{
								MajorSelect<<=1;
								FactEvent=false;
							}
							else 
							{
								MajorSelect<<=1;
								MajorSelect|=1;
								FactEvent=true;
							}
							// Majority check over the last 2×Major samples, needing Major+1 set
							// bits. Example: Major 1 needs both of the last 2; Major 2 needs 3 of
							// the last 4.
							if (Major>0) 
							{
								MS=0;
								Tst=1;
								for (int i=0;i<(Major<<1);i++) 
								{
									if ((MajorSelect & Tst)>0) 
									{
										MS++;
									}
									Tst<<=1;
								}
								if (MS>=(Major+1)) 
								{
									FactEvent=true;
								}
								else 
								{
									FactEvent=false;
								}
							}
							if (!FactEvent) 
							{
								// Hysteresis: an active event clears only past Value by more than
								// Gister. Example: Type 1, Value 80, Gister 5: 78 keeps it on, 74
								// clears it.
								if(Event && ((Val<Value-Gister && Type==1)||(Val>Value+Gister && Type==2))) 
								{
									Event=false;
								}
							}
							else
							{
								if (!Event) 
								{
									// A new rising edge starts the delay. Example: TimeOut 10 and
									// a value of 82 at time t set activation for t+10; if the
									// value drops and returns before then, the delay restarts.
									if (FactEvent!=OldFactEvent) 
									{
										EventTime=ParentPen.ParentDevice.Now_Time+tsTimeOut;
									}
									else
									{ 
										if (EventTime<=ParentPen.ParentDevice.Now_Time) 
										{
											Event=true;
										} 
									}
								}
							}
						}
					}
				}
				catch 
				{
					// Any exception leaves the threshold off.
					Event=false;
				}
			}

			public int y
			{
				get 
				{
					return Y; 
				} set 
				{
					if (value<0) 
					{
						value=0;
					}
					Y=value;
				}
			}

			public int x
			{
				get 
				{
					return X; 
				} set 
				{
					if (value<0) 
					{
						value=0;
					}
					X=value;
				}
			}

			public UstClass(PenClass ParentPen, string name)
			{
				// ParentPen must be set before the seed record, which reads the device time
				// through it.
				this.ParentPen=ParentPen;
				Name=name;
				lock(arDB.SyncRoot)
				{
					arDB.Add(new DB.SetData(ParentPen.ParentDevice.Now_Time,false));
					while (arDB.Count>500) 
					{
						arDB.RemoveAt(0);
					}
					arDB.TrimToSize();
				}
			}


			/// <summary>
			/// Файл имеет имя Setting.rmt.
			/// </summary>
			public void LoadSettings()
			{
				// Reads Setting.rmt in the order SaveSettings writes: name, value, hysteresis,
				// type, majority, delay and cost. Each goes through its setter, so invalid lines
				// keep old values and changes are logged. A missing folder returns quietly.
				string ss="";
				System.IO.StreamReader sw=null;
				byte ch1=0;
				byte tByte=0;

				string Dir=Constants_Enums.PrjDir + ParentPen.ParentDevice.PrjName + "\\Pens\\" + ParentPen.Index.ToString() + "\\Settings\\" + Index.ToString();

				try 
				{
					if (!System.IO.Directory.Exists(Dir)) 
					{
						return ;
					}
					if (!System.IO.File.Exists(Dir + "\\Setting.rmt")) 
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл уставки не найден. Загрузка настроек невозможна.",0));
						return ;
					}
					sw=new System.IO.StreamReader(Dir + "\\Setting.rmt");

					// Имя уставки 
					Set_Name(sw.ReadLine());
					// Значение
					Set_Value(sw.ReadLine());
					// Гистерезис
					Set_Gister(sw.ReadLine());
					// Тип уставки
					ss=sw.ReadLine();
					tByte=StrToByte(ss, out ch1);
					if (ch1==0) 
					{
						Set_Type(tByte);
					}
					// Мажоритарная логика срабатывания
					ss=sw.ReadLine();
					tByte=StrToByte(ss, out ch1);
					if (ch1==0) 
					{
						Set_Major(tByte);
					}
					// Задержка включения уставки в сек
					Set_TimeOut(sw.ReadLine());
					//значимость уставки для ЭСКИ
					ss=sw.ReadLine();
					tByte=StrToByte(ss, out ch1);
					if (ch1==0) 
					{
						Set_Cost(tByte);
					}
				}
				catch(Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров уставки "+ Name+"."+ee.Message,0));
				}
				finally 
				{
					if (sw!=null)
					{
						sw.Close();
					}
				}
			}

			public bool SaveSettings()
			{
				string Dir=Constants_Enums.PrjDir + ParentPen.ParentDevice.PrjName + "\\Pens\\" + ParentPen.Index.ToString() + "\\Settings\\" + Index.ToString();
				System.IO.StreamWriter sw=null;
				bool bRet=true;
				try 
				{
					if (!System.IO.Directory.Exists(Dir)) 
					{
						System.IO.Directory.CreateDirectory(Dir);
					} 
					// File.Create truncates any earlier file, so a shorter save leaves no old
					// lines behind.
					System.IO.FileStream wf=System.IO.File.Create(Dir + "\\Setting.rmt");
					sw=new System.IO.StreamWriter(wf);

					// Имя 
					sw.WriteLine(Name);
					// Значение
					sw.WriteLine(Value.ToString());
					// Гистерезис
					sw.WriteLine(Gister.ToString());
					// Тип уставки
					sw.WriteLine(Type.ToString());
					// Мажоритарная логика срабатывания
					sw.WriteLine(Major.ToString());
					// Задержка включения уставки в сек
					sw.WriteLine(TimeOut.ToString());
					// значимость уставки для ЭСКИ
					sw.WriteLine(Cost.ToString());
				}
				catch (Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров уставки "+ Name+"."+ee.Message,0));
					bRet=false;
				}
				finally 
				{
					if (sw!=null)
					{
						sw.Flush();
						sw.Close();
					}
				}
				return bRet;
			}

			public void DeleteSettings()
			{
				// Removes this threshold's folder under the pen's Settings folder. CopyTo calls it
				// for thresholds it replaces.
				string Dir=Constants_Enums.PrjDir + ParentPen.ParentDevice.PrjName + "\\Pens\\" + ParentPen.Index.ToString()+"\\Settings\\" + Index.ToString();
				try 
				{
					if (System.IO.Directory.Exists(Dir)) 
					{
						System.IO.Directory.Delete(Dir, true);
					} 
				}
				catch (Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров уставки "+ Name+"."+ee.Message,0));
				}
			}
		}

		/// <summary>
		/// Rate-of-change child. It gathers (elapsed seconds, value) pairs over windows of
		/// TimeTrend seconds, fits a least-squares slope, and scales it to units per hour. Type 1
		/// fires when the slope rises faster than Value, Type 2 when it falls faster. Events are
		/// logged and archived like UstClass's.
		/// </summary>
		public class TrendClass: NamesClass
		{
			public PenClass ParentPen;
			public int DirIntS;


			[NonSerialized]
			private bool cpEvent;
			[NonSerialized]
			public bool   Event_new;

			public long iR=-1;

			/// <summary>
			/// Slope threshold in value units per hour. 0 disables detection.
			/// </summary>
			public double Value=10;

			public byte Type=0;

			/// <summary>
			/// Window length in seconds, 5 to 10000.
			/// </summary>
			public int TimeTrend=30;

			private DateTime StartTime=Menu.Time.GetDateTime();
			private TimeSpan tsTimeOut=TimeSpan.FromSeconds(0);

			public string DBName
			{
				get
				{
					return Index.ToString() + "t." + Name;
				}
			}

			public ArrayList arDB=new ArrayList();

			/// <summary>
			/// Sampling step. Windows longer than 127 s use every (TimeTrend&gt;&gt;7)-th refresh;
			/// example: 600 s gives every 4th.
			/// </summary>
			private int tPointPeriod=0;
			private int tPointPCount=0;
			/// <summary>
			/// Sums for the fit: count, Σx, Σy, Σx² and Σxy, where x is elapsed seconds in the
			/// window.
			/// </summary>
			private int tN=0;
			private double tTimeCounter=0;
	
			private double tX=0;
			private double tY=0;
			private double tX2=0;
			private double tXY=0;

			/// <summary>
			/// As UstClass, the first archive record is "off" at the time of creation.
			/// </summary>
			public TrendClass(PenClass ParentPen, string name)
			{
				this.ParentPen=ParentPen;
				Name=name;
				lock(arDB.SyncRoot)
				{
					arDB.Add(new DB.SetData(ParentPen.ParentDevice.Now_Time,false));
					arDB.TrimToSize();
				}
			}




			private bool pEvent 
			{
				get 
				{
					return cpEvent;
				}
				set 
				{
					string Msg;
					int Lev;
					// Same as UstClass's setter but with log levels 5 and 6 and trend wording.
					if (value) 
					{
						Msg="превысила порог.";
						Lev=5;
					}
					else 
					{
						Msg="нормализовалась.";
						Lev=6;
					}

					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Скорость сигнала " + Msg,Lev));
					
					cpEvent=value;
					if (cpEvent) {
						pValue=1;
					}
					else 
					{
						pValue=0;
					}
					LineState=0;
					State=0;
                    
					if (ParentPen.ParentDevice.RegOnLine || ParentPen.ParentDevice.RegOnLineF) 
					{
						bool bGate=true;
						lock(arDB.SyncRoot)
						{
							// Same compression rule and 500-record cap as UstClass's archive.
							if (ParentPen.ParentDevice.CompressDataEnable==1  && arDB.Count>0 && ((DB.SetData)arDB[arDB.Count-1]).State==value) 
							{
								bGate=false;
							}
							if(bGate)
							{
								arDB.Add(new DB.SetData(ParentPen.ParentDevice.Now_Time, value));
							}
							while(arDB.Count>500) 
							{
								arDB.RemoveAt(0);
							}
							arDB.TrimToSize();
						}
					}
				}
			}
			public bool Event 
			{
				get 
				{
					// Reading Event on a disabled trend that is still on switches it off.
					if (Type==0 && pEvent) 
					{
						pEvent=false;
					}
					return pEvent;
				}
				set 
				{
					lock (this) 
					{
						// A disabled trend can only be set off, and only a real change raises
						// Event_new.
						if(Type==0) value=false;
						if(pEvent!=value) 
						{
							pEvent=value;
							Event_new=true;
						}
					}
				}
			}

			public void Set_Value(string val) 
			{
				byte   bool_tmp;
				double dbl_tmp=0;

				dbl_tmp=StrToFloat(val, out bool_tmp);
				// Accepts 0 up to but not including 10000. Unlike UstClass's setter, it logs on
				// every accepted call, even when the value is the same.
				if(dbl_tmp>=0 && dbl_tmp<10000 && bool_tmp==0) 
				{
					lock (this)
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменено значение тренда: "+Value.ToString()+" >> "+dbl_tmp.ToString(),0));
						
						Value=dbl_tmp;
					}
				}
			}
			public string Getstr_Value() 
			{
				return Value.ToString();
			}


			public void Set_Type(byte val) 
			{
				// Out-of-range input becomes 0, and 0 forces Event off. The change is logged on
				// every call.
				if(val>=Constants_Enums.TrendType.Length) 
				{
					val=0;
				}
				if(val==0) 
				{
					Event=false;
				}
				lock (this) 
				{
					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменён тип тренда: "+Constants_Enums.TrendType[Type]+" >> "+Constants_Enums.TrendType[val],0));
					
					Type=val;
				}
			}
			public byte Get_Type() 
			{
				return Type;
			}
			public string Getstr_Type() 
			{
				return Constants_Enums.TrendType[Type];
			}


			public void Set_TimeTrend(string val) 
			{
				byte   bool_tmp;
				int    int_tmp = 0;

				int_tmp=StrToInt(val, out bool_tmp);
				// Accepts 5 to 10000 seconds and clears all sums, so the next refresh starts a new
				// window.
				if(int_tmp>=5 && int_tmp<10001 && bool_tmp==0) 
				{
					lock (this)
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPen.Name+"." + this.Name+"->Изменено время вычисления тренда: " +TimeTrend.ToString()+ " с. >> "+int_tmp.ToString()+" c.",0));

						TimeTrend=int_tmp;
						tX=tX2=tY=tXY=0;
						tN=0;
						tTimeCounter=0;
						StartTime=ParentPen.ParentDevice.Now_Time;
						tsTimeOut=TimeSpan.FromSeconds(0);
					}
				}
			}
			public string Getstr_TimeTrend() 
			{
				return TimeTrend.ToString();
			}




			public void RefreshTrendEvent(double Val)
			{
				try 
				{
					// A disabled trend, a zero threshold or the error value -11111 switches the
					// event off without touching the window.
					if (Type==0 || Value==0 || Val==-11111) 
					{
						Event=false;
					}
					else 
					{
						double DeriveVal;
						double Det;
						lock(this)
						{
							Det=0;
							DeriveVal=0;
							// More than 1000 samples closes the window early on this call.
							if ( tN>1000)
							{
							  tTimeCounter=TimeTrend;
							}
							if (TimeTrend<5) 
							{
								tN=0;
								Event=false;
							}
							else 
							{
								if (tTimeCounter==0)
								{
									if (TimeTrend>127) 
									{
										tPointPeriod=TimeTrend>>7;
									}
									else 
									{
										tPointPeriod=1;
									}
									tPointPCount=1;
								}
								// Slope = (N·Σxy − Σx·Σy)/(N·Σx² − (Σx)²), written with both signs
								// flipped. Example: values 0, 1, 2 at 0, 10, 20 s give −60/−600 =
								// 0.1 per second, or 360 per hour.
								if (tTimeCounter>=TimeTrend)
								{
									Det=0;
									Det=tX*tX-tN*tX2;
									if (Det!=0)
									{
										DeriveVal=(tX*tY-tN*tXY)/Det * 3600;
									}
									else 
									{
										DeriveVal=0;
									}
									// A zero slope, such as from fewer than two distinct times,
									// leaves Event as it was. A slope whose size is at most Value
									// clears it.
									if (DeriveVal!=0) 
									{
										if((double)OpenNETCF.MathEx.Abs((decimal)DeriveVal)>Value) 
										{
											switch (Type) 
											{
												case 1:
													if (DeriveVal>0) 
													{
														Event=true; 
													}
													else 
													{
														Event=false;
													}
													break;
												case 2:
													if (DeriveVal<0) 
													{
														Event=true; 
													}
													else 
													{
														Event=false;
													}
													break;
											}
										}
										else 
										{
											Event=false;
										}
									}
									// The window closes and restarts from the device time. The
									// closing call's value is not added to any window.
									tX=tX2=0;
									tY=tXY=0;
									tN=0;
									tTimeCounter=0;
									StartTime=ParentPen.ParentDevice.Now_Time;
									tsTimeOut=TimeSpan.FromSeconds(0);
								}
								else 
								{
									// The value is paired with the elapsed time measured on the
									// previous call, because tTimeCounter is updated only after
									// the sums.
									if (tPointPCount>=tPointPeriod) 
									{
										tPointPCount=0;
										tN++;
										tX+=tTimeCounter;
										tX2+=tTimeCounter*tTimeCounter;
										tY+=(double)Val;
										tXY+=tTimeCounter*Val;
									
									} 
									tPointPCount++;
									tsTimeOut=ParentPen.ParentDevice.Now_Time-StartTime;
									// A negative span means the clock went back. The start is
									// reset, but this call's counter still takes the negative
									// span.
									if(tsTimeOut.Ticks<0) 
									{
										StartTime=ParentPen.ParentDevice.Now_Time;
									}
									tTimeCounter=tsTimeOut.TotalSeconds;
								}
							}
						}
					}
				}
				catch 
				{
					Event=false;
				}
			} 

			/// <summary>
			/// Reads Trend.rmt: name, threshold, type and window length, each through its setter.
			/// Set_TimeTrend also restarts the window.
			/// </summary>
			public void LoadSettings()
			{
				string ss="";
				System.IO.StreamReader sw=null;
				byte ch1=0;
				byte tByte=0;

				string Dir=Constants_Enums.PrjDir + ParentPen.ParentDevice.PrjName + "\\Pens\\" + ParentPen.Index.ToString() + "\\Trends\\" + Index.ToString();

				try 
				{
					if (!System.IO.Directory.Exists(Dir)) 
					{
						return;
					}
					if (!System.IO.File.Exists(Dir + "\\Trend.rmt")) 
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл тренда не найден. Загрузка настроек невозможна.",0));
						return ;
					}
					sw=new System.IO.StreamReader(Dir + "\\Trend.rmt");

					// Имя тренда
					Set_Name(sw.ReadLine());
					// Поропг срабатывания
					Set_Value(sw.ReadLine());
					// Алгоритм вычисления
					ss=sw.ReadLine();
					tByte=StrToByte(ss, out ch1);
					if (ch1==0) 
					{
						Set_Type(tByte);
					}
					//Время в сек
					Set_TimeTrend(sw.ReadLine());

				}
				catch(Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров тренда "+ Name+"."+ee.Message,0));
				}
				finally 
				{
					if (sw!=null)
					{
						sw.Close();
					}
				}
			}

			public bool SaveSettings()
			{
				string Dir=Constants_Enums.PrjDir + ParentPen.ParentDevice.PrjName + "\\Pens\\" + ParentPen.Index.ToString() + "\\Trends\\" + Index.ToString();
				System.IO.StreamWriter sw=null;
				bool bRet=true;
				try 
				{
					if (!System.IO.Directory.Exists(Dir)) 
					{
						System.IO.Directory.CreateDirectory(Dir);
					} 
					// File.Create truncates any earlier file before the four lines are written.
					System.IO.FileStream wf=System.IO.File.Create(Dir + "\\Trend.rmt");
					sw=new System.IO.StreamWriter(wf);

					// Имя 
					sw.WriteLine(Name);
					// Пороаг срабатывания
					sw.WriteLine(Value.ToString());
					// Алгоритм вычисления
					sw.WriteLine(Type.ToString());
					// время вычисления
					sw.WriteLine(TimeTrend.ToString());
				}
				catch (Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров тренда "+ Name+"."+ee.Message,0));
					bRet=false;
				}
				finally 
				{
					if (sw!=null)
					{
						sw.Flush();
						sw.Close();
					}
				}
				return bRet;
			}

			public void DeleteSettings()
			{
				// Removes this trend's folder under the pen's Trends folder. CopyTo calls it for
				// trends it replaces.
				string Dir=Constants_Enums.PrjDir + ParentPen.ParentDevice.PrjName+"\\Pens\\" + ParentPen.Index.ToString()+"\\Trends\\" + Index.ToString();
				try 
				{
					if (System.IO.Directory.Exists(Dir)) 
					{
						System.IO.Directory.Delete(Dir, true);
					} 
				}
				catch (Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров тренда "+ Name+"."+ee.Message,0));
				}
			}
		}

		/// <summary>
		/// One formula input. It links to a peripheral channel, a pen's value, the pen's error
		/// object, one of its thresholds or one of its trends. Links are set by list position in
		/// the run constructor and by stored Index in LoadSettings.
		/// </summary>
		public class DataClass : NamesClass
		{
			public DeviceVariables ParentDevice;

			public PeriferalsClass Periferal;
			public PeriferalsClass.Channal_class Channal;

			public PenClass Pen;
			public PenClass.UstClass Ust;
			public PenClass.TrendClass Trend;

			public bool Error;

			/// <summary>
			/// The name is always computed from the linked objects, so renames show up at once. The
			/// setter stores into the base name, which this getter never returns.
			/// </summary>
			public new string Name
			{
				get
				{
					if (Channal != null && Periferal != null)
					{
						return (Periferal.Name + " | " + Channal.Name);
					}
					else if (Ust != null && Pen != null)
					{
						return Pen.Name + " | " + Ust.Name;
					}
					else if (Trend != null && Pen != null)
					{
						return Pen.Name + " | " + Trend.Name;
					}
					else if (Pen != null)
					{
						if (Error)
						{
							return (Pen.Name + " | Ошибка");
						}
						else
						{
							return (Pen.Name + " | Значение");
						}
					}
					else 
					{
						return "Data NIL";
					}
				}
				set
				{
					base.Name = value;
				}
			}

			/// <summary>
			/// Constructor.
			/// </summary>
			public DataClass(DeviceVariables ParentDevice)
			{
				// Creates an empty link for LoadSettings to fill.
				this.ParentDevice=ParentDevice;
			}

			/// <summary>
			/// Constructor for run.
			/// </summary>
			public DataClass(int i, int j, DeviceVariables ParentDevice)
			{
				this.ParentDevice=ParentDevice;
				// i counts peripherals first, then pens. Example: with 3 peripherals, i 4 picks
				// pen 1. An out-of-range j for a peripheral leaves Channal null, and the name
				// falls back to the pen branches.
				if (i<ParentDevice.Periferals.Count)
				{
					Periferal = (PeriferalsClass)ParentDevice.Periferals[i];
					if (j<((PeriferalsClass)ParentDevice.Periferals[i]).Channal.Count)
					{
						Channal = (PeriferalsClass.Channal_class)Periferal.Channal[j];
					}
				}
				else
				{
					i-=ParentDevice.Periferals.Count;
					if (i<ParentDevice.Pen.Count)
					{
						Pen = (PenClass)ParentDevice.Pen[i];
					}
					if (Pen!=null)
					{
						// j 0 is the pen's value, 1 its error object, and from 2 its thresholds,
						// then its trends. Example: with 2 thresholds, j 4 picks trend 0. A j past
						// both lists leaves only Pen set, so the link acts as the value.
						switch (j)
						{
							case 0:
								Name=Pen.Name + " | Значение";
								break;
							case 1:
								Error=true;
								Name=Pen.Name + " | Ошибка";
								break;
							default:
								if (j-2 < Pen.Ust.Count)
								{
									Ust = (PenClass.UstClass)Pen.Ust[j-2];
									Name = Pen.Name + " | " + Ust.Name;
								}
								else if (j-2-Pen.Ust.Count<Pen.Trend.Count)
								{
									Trend = (PenClass.TrendClass)Pen.Trend[j-2-Pen.Ust.Count];
									Name = Pen.Name + " | " + Trend.Name;
								}
								break;
						}
					}
				}
			}

			public NamesClass GetNamesObject()
			{
				// Precedence is channel, threshold, trend, then the pen's error object or the pen
				// itself. Without any link it returns null.
				if (Channal != null)
				{
					return (NamesClass)Channal;
				}
				else if (Ust != null)
				{
					return (NamesClass)Ust;
				}
				else if (Trend != null)
				{
					return (NamesClass)Trend;
				}
				else if (Pen != null)
				{
					if (Error)
					{
						return Pen.ErrorObject;
					}
					else
					{
						return (NamesClass)Pen;
					}
				}
				return null;
			}

			public bool deleted()
			{
				// True as soon as any linked object carries the Deleted flag, which SetDeleted
				// sets on pens and their children.
				if (Periferal != null && Periferal.Deleted)
				{
					return true;
				}
				if (Channal != null && Channal.Deleted)
				{
					return true;
				}
				if (Pen != null && Pen.Deleted)
				{
					return true;
				}
				if (Ust != null && Ust.Deleted)
				{
					return true;
				}
				if (Trend != null && Trend.Deleted)
				{
					return true;
				}
				return false;

			}

			/// <summary>
			/// Файл имеет имя DPen.rmt.
			/// </summary>
			public void SaveSettings(string Dir)
			{
				// Writes the name, then the Index of each link or the word null, then 1 or 0 for
				// Error. Stored Indexes are not list positions, so the links survive reordering.
				System.IO.StreamWriter sw=null;

				try 
				{
					if (!System.IO.Directory.Exists(Dir)) 
					{
						System.IO.Directory.CreateDirectory(Dir);
					}
					System.IO.FileStream wf=System.IO.File.Create(Dir + "\\DPen.rmt");

					sw=new System.IO.StreamWriter(wf);

					sw.WriteLine(Name);
					if (Periferal!=null) 
					{
						sw.WriteLine(Periferal.Index.ToString());
					}
					else 
					{
						sw.WriteLine("null");
					}
					if (Channal!=null) 
					{
						sw.WriteLine(Channal.Index.ToString());
					}
					else 
					{
						sw.WriteLine("null");
					}
					if (Pen!=null) 
					{
						sw.WriteLine(Pen.Index.ToString());
					}
					else 
					{
						sw.WriteLine("null");
					}
					if (Ust!=null) 
					{
						sw.WriteLine(Ust.Index.ToString());
					}
					else 
					{
						sw.WriteLine("null");
					}
					if (Trend!=null) 
					{
						sw.WriteLine(Trend.Index.ToString());
					}
					else 
					{
						sw.WriteLine("null");
					}
					if (Error)
					{
						sw.WriteLine("1");
					}
					else
					{
						sw.WriteLine("0");
					}
				}
				catch (Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. данных пера "+ Name+"."+ee.Message,0));
				}
				finally 
				{
					if (sw!=null)
					{
						sw.Flush();
						sw.Close();
					}
				}
			}

			/// <summary>
			/// Файл имеет имя DPen.rmt.
			/// </summary>
			public bool LoadSettings(string Dir)
			{
				// Each stored Index is looked up in the device's current lists under their locks.
				// A channel is searched only if its peripheral was found, and a threshold or trend
				// only if its pen was found. Unresolved links stay null.
				string ss="";
				System.IO.StreamReader sw=null;
				byte ch1=0;
				int tI=0;
				bool bRetDataClass=true;

				try 
				{
					if (!System.IO.Directory.Exists(Dir)) 
					{
						return false;
					}
					if (!System.IO.File.Exists(Dir + "\\DPen.rmt")) 
					{
						Constants_Enums.SetErrorEvent(this,new ErrorEventArgs("Файл данных пера не найден.",0));
						return false;
					}
					sw=new System.IO.StreamReader(Dir + "\\DPen.rmt");
					// Имя пера
					Set_Name(sw.ReadLine());

					ss=sw.ReadLine();
					if (ss!="null")
					{
						tI=StrToInt(ss, out ch1);
						if (ch1 == 0)
						{
							lock (ParentDevice.Periferals.SyncRoot)
							{
								foreach(PeriferalsClass itm in ParentDevice.Periferals)
								{
									if(itm.Index==tI)
									{
										Periferal=itm;
										break;
									}
								}
							}
						}
					}
					ss=sw.ReadLine();
					if (ss!="null")
					{
						tI=StrToInt(ss, out ch1);
						if (ch1 == 0 && Periferal!=null)
						{
							lock (Periferal.Channal.SyncRoot)
							{
								foreach (PeriferalsClass.Channal_class itm in Periferal.Channal)
								{
									if (itm.Index==tI)
									{
										Channal=itm;
										break;
									}
								}
							}
						}
					}
					ss=sw.ReadLine();
					if (ss!="null")
					{
						tI=StrToInt(ss, out ch1);
						if (ch1 == 0)
						{
							lock (ParentDevice.Pen.SyncRoot)
							{
								foreach(PenClass itm in ParentDevice.Pen)
								{
									if(itm.Index==tI)
									{
										Pen=itm;
										break;
									}
								}
							}
						}
					}
					ss=sw.ReadLine();
					if (ss!="null")
					{
						tI=StrToInt(ss, out ch1);
						if (ch1 == 0 && Pen!=null)
						{
							lock (Pen.Ust.SyncRoot)
							{
								foreach(PenClass.UstClass itm in Pen.Ust)
								{
									if(itm.Index==tI)
									{
										Ust=itm;
										break;
									}
								}
							}
						}
					}
					ss=sw.ReadLine();
					if (ss!="null")
					{
						tI=StrToInt(ss, out ch1);
						if (ch1 == 0 && Pen!=null)
						{
							lock (Pen.Trend.SyncRoot)
							{
								foreach(PenClass.TrendClass itm in Pen.Trend)
								{
									if(itm.Index==tI)
									{
										Trend=itm;
										break;
									}
								}
							}
						}
					}
					ss=sw.ReadLine();
					if (ss=="1") 
					{
						Error=true;
					}
					else
					{
						Error=false;
					}
				}
				catch (Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. данных пера "+ Name+"."+ee.Message,0));
					bRetDataClass=false;
				}
				finally 
				{
					if (sw!=null)
					{
						sw.Close();
					}
				}
				return bRetDataClass;
			}
		}
	}
}
