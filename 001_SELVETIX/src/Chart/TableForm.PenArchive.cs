/*
 * Shows the current value of each pen in a grid of up to twelve cells on a borderless form, with
 * alarm markers and optional max/min rows. Show stops any earlier worker, drops deleted pens, sets
 * colours, size and layout mode, and sets FirstDraw. The next Paint then creates the drawing
 * surface, lays out the cells in FirstPaint and starts Work on a background thread. Work polls
 * every 500 ms and redraws only what its flags mark as changed. The cell rectangle arrays are
 * shared: FirstPaint fills them, ReDrawCell derives each value area from them, and Work draws into
 * it. End stops the thread and frees the drawing objects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using SELVETIX.Variables;
using System.Threading;
using OpenNETCF;
using OpenNETCF.Drawing;

namespace Chart
{
	/// <summary>
	/// Summary description for TableForm.
	/// </summary>
	public class TableForm : 
		System.Windows.Forms.Form
	{
		#region Переменные TableForm

		/// <summary>
		/// Frame thickness in pixels; every border and inset in the layout is a multiple of it.
		/// </summary>
		const int RamkaWidth = 1;

		const int RectStep = RamkaWidth;	//Шаг прямоугольника...

		/// <summary>
		/// Caps the cell height, but only in Vertical mode.
		/// </summary>
		const int MaxCellHeight = 80;	//максимальная высота ячейки
		/// <summary>
		/// Share of the inner cell height given to each max/min or Hi/Lo row in AllScreen mode; an
		/// inner height of 100 px gives an MMHLArea of 8.
		/// </summary>
		const float MaxMinHiLoH = 0.08f;
		/// <summary>
		/// Font sizes are these factors times the row height, so a name row of 21 px gets a font
		/// size of 14.7.
		/// </summary>
		const float ValNameFH = 0.7f;	//Подгонка высоты шрифта под его хар-ки
		const float ValEizmFH = 0.75f;
		const float ValFH = 0.75f;

		/// <summary>
		/// Cast from the Mode byte passed to Show: 0 stacks the cells vertically, 1 puts them side
		/// by side, 2 arranges them as a grid.
		/// </summary>
		private enum gAlign : byte
		{
			Vertical,
			Horizontal,
			AllScreen
		}
		private enum gUst : byte
		{
			None = 0,
			High = 1,
			Low = 2
		}

		#region Цвета

		/// <summary>
		/// Cell fills: OffColor when the pen's GMode is off, AlarmColor when an active setpoint has
		/// Cost 0, and WarningColor for any other active setpoint.
		/// </summary>
		Color OffColor = Color.Black;
		Color AlarmColor = Color.OrangeRed;
		Color WarningColor = Color.Yellow;
		
		#endregion
		/// <summary>
		/// Set by Show and read by Form_Paint to run the one-time layout and start the worker; Work
		/// and End clear it, so later paints start nothing.
		/// </summary>
		public bool FirstDraw = false;

		#region Потоки...
		
		
		/// <summary>
		/// Loop condition for Work; Show and End clear it and then wait for Testthread to become
		/// null.
		/// </summary>
		bool ThreadRunning = false;
		#endregion

		#region Системные графические классы TableForm...
		
		/// <summary>
		/// Drawing surface created from this form in Form_Paint and used by all drawing; End
		/// disposes it.
		/// </summary>
		DrawingVALMETRA.GraphicsVALMETRA Table;	//класс формы проекционного изображения..

		ScreenClass Screen;

		#endregion

		#region любимые переменные по высоте...
		/// <summary>
		/// Fractions of the inner cell height taken by the name row and the unit row; Show sets
		/// them for each mode.
		/// </summary>
		float ValNameH = 0.3F;	//Высота подписи к каналу...
		float ValEizmH = 0.3F;	//Высота единицы изм.
		/// <summary>
		/// Computed from the first cell only and reused for every cell.
		/// </summary>
		private int NameArea, EizmArea, MMHLArea;	//Высота области для имени, максимума/минимума и единицы измерения...
		#endregion

		#region Ячейка Таблицы...
		/// <summary>
		/// Outer bounds of each cell (the b arrays) and the inner area where the value is drawn;
		/// with twelve slots, pens past index 11 are never laid out.
		/// </summary>
		int[] rX1b = new int[12];

		int[] rX1 =  new int[12],rY1 =  new int[12],
			rX2 =  new int[12],rY2 =  new int[12];

		int[] rY1b = new int[12];
		int[] rX2b = new int[12];
		int[] rY2b = new int[12];

		/// <summary>
		/// Edges of the area inside the three-line frame that FirstPaint draws.
		/// </summary>
		private int LPBorder, RPBorder, TPBorder, BPBorder;	//границы экрана таблицы
		#endregion

		#region Перья...

		/// <summary>
		/// Shared pen; ReDrawCell changes its colour for the bevel and sets it back to Black
		/// afterwards.
		/// </summary>
		DrawingVALMETRA.PenVALMETRA UniPen;	//стандартное перо формы

		/// <summary>
		/// Created in FirstPaint with sizes taken from the first cell, and disposed in End.
		/// </summary>
		FontEx ChanValFont;		//шрифт значений
		FontEx ChanTextFont;	//шрифт имён
		FontEx ChanEizmFont;	//шрифт единиц измерения
		FontEx ChanMMHLFont;	//шрифт для *max и *min

		#endregion

		#region Цвета

		/// <summary>
		/// PaperColor fills the form, BackRectColor is the normal cell fill taken from
		/// Screen.Table.PaperColor, and CantColor is the frame colour.
		/// </summary>
		Color PaperColor,CantColor,BackRectColor;

		#endregion

		#region xxx

		gAlign Align;

		#endregion

		#region Thread для работы...

		/// <summary>
		/// Set in Form_Paint and set back to null by Work on exit; Show and End poll it to learn
		/// that the loop has stopped.
		/// </summary>
		Thread Testthread;	//Поток для работы...

		#endregion

		/// <summary>
		/// Reset to 1 for each pen and set to 0 when any active setpoint has Cost 0, which picks
		/// AlarmColor over WarningColor.
		/// </summary>
		byte UstCost = 1; //Перья аварийные или предупредительные

		#endregion


		public TableForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the base form is released here; the pen, fonts and surface are freed in End.
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ClientSize = new System.Drawing.Size(570, 304);
			this.ControlBox = false;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold);
			this.Location = new System.Drawing.Point(0, 40);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "TableForm";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_Paint);
		}
		#endregion

		#region Работа...

		/// <summary>
		/// Цикл отображения значений
		/// </summary>
		private void Work()
		{
			// Runs on Testthread. step records the last stage reached, and the catch sends it with
			// the diagnostic, so a failure reported at "9" points to the archived-data lookup.
			double buf = 0;
			string ss="";
			bool AH=false,AL=false;
			Color coper = BackRectColor;
			int TmpAlign = 0;
			string step = "0";
			if (FirstDraw)
			{
				// FirstDraw is cleared once the thread runs, or by End, so a Paint after End starts
				// nothing.
				FirstDraw = false;
			}
			while (ThreadRunning)
			{
				Thread.Sleep(500);
				step = "1";
				// Checked again after the sleep so that Show or End, having cleared ThreadRunning,
				// does not wait through a whole pass.
				if(!ThreadRunning)
				{
					Testthread = null;
					return;
				}

				// An exception skips the remaining pens for this pass only; the loop tries again
				// after the next sleep.
				try
				{
					// Index i selects both the pen and its cell arrays, so pen i is always drawn
					// in cell i.
					for(int i=0;i<Screen.Pen.Count;i++) //Перья 
					{
						PenClass pen = (PenClass)Screen.Pen[i];
						//считаем, если изменилось имя, размерность, признак цветности
						if(pen.GMode_new || pen.Razm_new || pen.Name_new)
						{
							// ReDrawCell repaints the frame and labels and sets tValue_new, so the
							// value is drawn again later in this same pass.
							ReDrawCell(i);
						}
						step = "2";
						AH = false;
						AL = false;
						UstCost = 1;
					
						// TmpAlign 1 selects the larger boxed alarm markers used in the grid
						// layout.
						if(Align==gAlign.AllScreen)
							TmpAlign=1;
						else
							TmpAlign=0;

						//Для ПБЧ ветвим здесь!!!
						if(Screen.ParentDevice.TypeOfScreenData==0 ||
							Screen.Graphic.Visible==(int)SELVETIX.Defines.eVisible.eHide)
						{
							// Setpoints count only in live mode (TypeOfScreenData 0, or the
							// graphic hidden); otherwise AH and AL stay false and any marker still
							// shown is removed.
							foreach(SELVETIX.Variables.PenClass.UstClass ust in pen.Ust)
							{
								if (ust.Event)
								{
									// Type 1 marks a high setpoint and type 2 a low one; other
									// types set neither flag.
									switch(ust.Type)
									{
										case 1:
											AH = true;
											break;
										case 2:
											AL = true;
											break;
									}
									if(ust.Cost==0)
										UstCost = 0;
								}
							}
						}

						//Верхняя авария
						if(AH!=pen.UstHiSeted)
						{
							// Drawing happens only when the state changes, so a steady alarm is
							// not repainted every pass. The flag is set before ReDrawCell so the
							// cell gets AlarmColor, and set again afterwards because ReDrawCell
							// clears both alarm flags.
							if (AH)
							{
								pen.UstHiSeted = true;
								if (!pen.UstLoSeted) ReDrawCell(i);
								//рисуем индикатор аварии
								if(TmpAlign==1)
								{
									// In grid mode the marker is a red 30x20 box with a white
									// pointer at the top right; otherwise a pointer is drawn first
									// in red, then in white, at the same spot.
									Table.FillRectangle(Color.Red,new Rectangle(rX2b[i]-32,rY1b[i]+2,30,20));
									Table.TRPointer(rX2b[i]-16,rY1b[i]+7,Color.White,2,2);
								}
								else
								{
									Table.TRPointer(rX2b[i]-10,rY1b[i]+2,Color.Red,2,1);
									Table.TRPointer(rX2b[i]-10,rY1b[i]+2,Color.White,2,2);
								}
								pen.UstHiSeted = true;
							}
							else
							{
								// With no low alarm left, ReDrawCell repaints the normal cell;
								// otherwise the cell stays in alarm and only the high marker is
								// painted over in AlarmColor.
								pen.UstHiSeted = false;
								if (!pen.UstLoSeted) ReDrawCell(i);
								else
								{
									Table.TRPointer(rX2b[i]-10,rY1b[i]+2,AlarmColor,2,1);
									if(TmpAlign==1)
										Table.FillRectangle(AlarmColor,new Rectangle(rX2b[i]-32,rY1b[i]+2,30,20));
								}
							}
						}

						//Нижняя авария
						if(AL!=pen.UstLoSeted)
						{
							// Same as the high alarm, but at the bottom-right corner and in blue.
							if (AL)
							{
								pen.UstLoSeted = true;
								if (!pen.UstHiSeted) ReDrawCell(i);
								if(TmpAlign==1)
								{
									Table.FillRectangle(Color.Blue,new Rectangle(rX2b[i]-32,rY2b[i]-22,30,20));
									Table.TRPointer(rX2b[i]-16,rY2b[i]-7,Color.White,3,2);
								}
								else
								{
									Table.TRPointer(rX2b[i]-10,rY2b[i]-3,Color.Blue,3,1);
									Table.TRPointer(rX2b[i]-10,rY2b[i]-3,Color.White,3,2);
								}
								pen.UstLoSeted = true;
							}
							else 
							{
								pen.UstLoSeted = false;
								if (!pen.UstHiSeted) ReDrawCell(i);
								else
								{
									Table.TRPointer(rX2b[i]-10,rY2b[i]-3,AlarmColor,3,1);
									if(TmpAlign==1)
										Table.FillRectangle(AlarmColor,new Rectangle(rX2b[i]-32,rY2b[i]-22,30,20));
								}
							}
						}
						step = "3";

						//Для ПБЧ нужно коричневый!!!
						if ((pen.UstHiSeted || pen.UstLoSeted) &&
							(Screen.ParentDevice.TypeOfScreenData==0 ||
							Screen.Graphic.Visible==(int)SELVETIX.Defines.eVisible.eHide))
						{
							// The fill matches ReDrawCell's choice except that it tells warning
							// from alarm, and it does so only in live mode.
							if(UstCost==0)
								coper = AlarmColor;
							else
								coper = WarningColor;
						}
						else if(pen.GMode==(int)SELVETIX.Defines.eStatus.eOff)
						{
							coper = OffColor;
						}
						else coper = BackRectColor;
						Color ss2;
						// The text takes the pen's colour, or Teal when that equals the fill, so
						// the text stays visible.
						if(pen.wPen.Color == coper)
							ss2 = Color.Teal;
						else
							ss2 = pen.wPen.Color;
						step = "4";

						// Redrawn when flagged, or on every pass while archive data is shown.
						if(pen.tValue_new||(Screen.ParentDevice.TypeOfScreenData==1 &&
							Screen.Graphic.Visible==(int)SELVETIX.Defines.eVisible.eShow))
						{
							step = "5";
							// Clears the old value text inside the value area, leaving the frame
							// lines untouched.
							Table.FillRectangle(coper,new Rectangle(
								rX1[i],rY1[i]+1,
								rX2[i]-rX1[i]+1,rY2[i]-rY1[i]-1));
							step = "6";
							if(Screen.ParentDevice.TypeOfScreenData==0 ||
								Screen.Graphic.Visible==(int)SELVETIX.Defines.eVisible.eHide)
							{
								step = "7";
								// Live mode shows the error text, or cValue rounded to zn
								// decimals.
								if(pen.cError!=0)
									ss = pen.GetError();
								else
								{
									buf = MathEx.Round(pen.cValue,pen.zn);
									ss = buf.ToString();
								}
							}
							else
							{
								step = "8";
								// Archive mode reads the entry at DataIndex from TmpArray; an
								// index out of range shows "##.##" instead of failing.
								if(pen.DataIndex<pen.TmpArray.Count && pen.DataIndex>=0)
								{
									step = "9";
									if(((DB.PenData)pen.TmpArray[pen.DataIndex]).Error!=0)
									{
										step = "10";
										ss = ((DB.PenData)pen.TmpArray[pen.DataIndex]).GetError();
									}
									else
									{
										step = "11";
										buf = MathEx.Round(((DB.PenData)pen.TmpArray[pen.DataIndex]).Value,pen.zn);
										ss = buf.ToString();
									}
								}
								else
								{
									ss = "##.##";
								}
							}
							step = "12";

							// In one-line mode the unit follows the value, and only while the
							// pen's State is Ok; ReDrawCell draws no unit row in that mode.
							if (Screen.Table.OneLine==1 && pen.State==(int)SELVETIX.Defines.eStatus.eOk)
							{
								ss = ss+ " "+ pen.RazmStr ;
							}

							int smesh = 0;
							if(Screen.Table.Center==1)
							{
								// Rough centring: half the inner width minus the text length times
								// a quarter of the inner height. A width of 203, a height of 40
								// and 5 characters give 100 - 50 = 50.
								smesh=((rX2[i]-rX1[i]-3)>>1)-ss.Length*((rY2[i]-rY1[i])>>2);
							}
							if(smesh<0) smesh=0;
							step = "13";
							Table.DrawString(ss,ChanValFont,ss2,
								new Rectangle(
								rX1[i]+2+smesh,rY1[i]-2-((Screen.MaxPenCount-Screen.Pen.Count)>>2),
								rX2[i]-rX1[i]-3-smesh,rY2b[i]-rY1[i]));

							pen.tValue_new = false;
							step = "14";
						}

						// Max and min values go to the right of the "max:" and "min:" labels that
						// ReDrawCell draws, offset by three row heights.
						if(Align==gAlign.AllScreen && Screen.Table.HiLoEnable==1)
						{
							step = "15";
							if(pen.MaxValue_new)
							{
								step = "16";
								Table.FillRectangle(coper,new Rectangle(
									rX1[i]+MMHLArea*3,rY1[i]-MMHLArea+((Screen.MaxPenCount-Screen.Pen.Count)>>2),
									rX2[i]-rX1[i]-MMHLArea*3-1,MMHLArea));
								buf = MathEx.Round(pen.MaxValue,pen.zn);
								Table.DrawString(buf.ToString(),ChanMMHLFont,Color.Red,
									new Rectangle(rX1[i]+MMHLArea*3,rY1[i]-MMHLArea,
									rX2[i]-rX1[i]-MMHLArea*3-1,MMHLArea+10));
							}
							if(pen.MinValue_new)
							{
								step = "17";
								Table.FillRectangle(coper,new Rectangle(
									rX1[i]+MMHLArea*3,rY2[i],
									rX2[i]-rX1[i]-MMHLArea*3-1,MMHLArea));
								buf = MathEx.Round(pen.MinValue,pen.zn);
								Table.DrawString(buf.ToString(),ChanMMHLFont,Color.Blue,
									new Rectangle(
									rX1[i]+MMHLArea*3,rY2[i]-2-((Screen.MaxPenCount-Screen.Pen.Count)>>2),
									rX2[i]-rX1[i]-MMHLArea*3-1,MMHLArea+10));
							}
						
						}

						//пусть везде перерисовывает все за минимум таймаута,
						//чтобы ели не успевал обновлять - пусть будет в режиме перемотки.
						//чтоб табличка чуть было живой.
						//то же касается и максимума...
						pen.MinValue_new = false;
						// Both flags are cleared on every pass, so max and min are redrawn only
						// after ReDrawCell or an outside change sets them again.
						pen.MaxValue_new = false;
					}
				}
				catch
				{
					Screen.ParentDevice.SendError("-> Диагностика: TN101 - " + step);
				}
			}
			Testthread = null;
		}

		#endregion

		#region Первоначальная отрисовка

		/// <summary>
		/// Draws three nested 1 px frames (black, gray, black) and then sets the borders of the
		/// area inside them.
		/// </summary>
		private void FirstPaint(gAlign mode)
		{
			DrawingVALMETRA.PenVALMETRA uppen = new DrawingVALMETRA.PenVALMETRA(Color.Gray,RamkaWidth);
			Table.DrawRectangle(UniPen,ClientRectangle);

			Table.DrawRectangle(uppen,RamkaWidth,RamkaWidth,
				ClientRectangle.Width-RamkaWidth-RamkaWidth,ClientRectangle.Height-RamkaWidth-RamkaWidth);
			uppen.Dispose();
			uppen = null;
			Table.DrawRectangle(UniPen,RamkaWidth+RamkaWidth,
				RamkaWidth+RamkaWidth,
				ClientRectangle.Width-RamkaWidth-RamkaWidth-RamkaWidth-RamkaWidth,
				ClientRectangle.Height-RamkaWidth-RamkaWidth-RamkaWidth-RamkaWidth);

			// For a 570x304 client area the borders are 3, 566, 3 and 300.
			LPBorder = RamkaWidth+RamkaWidth+RamkaWidth;
			RPBorder = ClientRectangle.Width-1-RamkaWidth-RamkaWidth-RamkaWidth;
			TPBorder = RamkaWidth+RamkaWidth+RamkaWidth;
			BPBorder = ClientRectangle.Height-1-RamkaWidth-RamkaWidth-RamkaWidth;

			#region разметим парня...

			// With no pens, only the frame is drawn.
			if (Screen.Pen.Count == 0) return;
			float Bdx=0, Bdy=0;
			int HorB=0,VerB=0;

			switch(mode)
			{
				case gAlign.Vertical:
					// The division is done in integers before the value goes into the float:
					// (300-3+1-1)/4 gives 74 px per cell for four pens, and any value above 80 is
					// capped.
					Bdx = (BPBorder-TPBorder+1-RamkaWidth)/Screen.Pen.Count;
					if (Bdx > MaxCellHeight) Bdx = (float)MaxCellHeight;
					break;
				case gAlign.Horizontal:
					Bdx = (RPBorder-LPBorder+1-RamkaWidth)/Screen.Pen.Count;
					break;
				case gAlign.AllScreen:
					// Columns (HorB) times rows (VerB) for the grid; with more than twelve pens
					// the method returns after drawing just the frame.
					switch(Screen.Pen.Count)
					{
						case 1:
							HorB = 1;
							VerB = 1;
							break;
						case 2:
							HorB = 1;
							VerB = 2;
							break;
						case 3:
							HorB = 1;
							VerB = 3;
							break;
						case 4:
							HorB = 2;
							VerB = 2;
							break;
						case 5:
							HorB = 2;
							VerB = 3;
							break;
						case 6:
							HorB = 2;
							VerB = 3;
							break;
						case 7:
							HorB = 3;
							VerB = 3;
							break;
						case 8:
							HorB = 3;
							VerB = 3;
							break;
						case 9:
							HorB = 3;
							VerB = 3;
							break;
						case 10:
							HorB = 3;
							VerB = 4;
							break;
						case 11:
							HorB = 3;
							VerB = 4;
							break;
						case 12:
							HorB = 3;
							VerB = 4;
							break;
						default:
							return;
					}
					// For 570x304 with five pens this gives cells of 281 by 99 px.
					Bdx = (RPBorder-LPBorder+1-RamkaWidth)/HorB;
					Bdy = (BPBorder-TPBorder+1-RamkaWidth)/VerB;
					break;
			}

			int HorCount = 0;
			int BaseColumn = 0;
			// Pens past index 11 have no cell slots, so layout stops there.
			for(int i=0;i<Screen.Pen.Count;i++)
			{
				//сколько рисуем ...
				if (i > 11) return;
				//сродной позиции ..
				switch(mode)
				{
					case gAlign.Vertical:
						rX1b[i] = LPBorder+RamkaWidth;
						rY1b[i] = (int)(TPBorder+RamkaWidth+Bdx*i);
						rX2b[i] = RPBorder-RamkaWidth;
						rY2b[i] = (int)(TPBorder+Bdx-RamkaWidth+Bdx*i);
						break;
					case gAlign.Horizontal:
						rX1b[i] = (int)(LPBorder+RamkaWidth+Bdx*i);
						rY1b[i] = TPBorder+RamkaWidth;
						rX2b[i] = (int)(LPBorder+Bdx-RamkaWidth+Bdx*i);
						rY2b[i] = BPBorder-RamkaWidth;
						break;
					case gAlign.AllScreen:
						rX1b[i] = (int)(LPBorder+RamkaWidth+Bdx*BaseColumn);
						rY1b[i] = (int)(TPBorder+RamkaWidth+Bdy*HorCount);
						rX2b[i] = (int)(LPBorder+Bdx-RamkaWidth+Bdx*BaseColumn);
						rY2b[i] = (int)(TPBorder+Bdy-RamkaWidth+Bdy*HorCount);
						break;
				}
				// Moves to the next column and wraps to the next row after HorB columns; in the
				// other two modes HorB and VerB stay 0, so both counters reset each time and are
				// unused.
				BaseColumn++;
				if(BaseColumn>=HorB)
				{
					BaseColumn = 0;
					HorCount++;
					if(HorCount>=VerB) HorCount=0;
				}

				// The inner area sits two frame widths inside the outer bounds.
				rY1[i] = rY1b[i]+RamkaWidth+RamkaWidth;
				rX1[i] = rX1b[i]+RamkaWidth+RamkaWidth;
				rX2[i] = rX2b[i]-RamkaWidth-RamkaWidth;
				rY2[i] = rY2b[i]-RamkaWidth-RamkaWidth;

				if (i == 0)
				{
					// With an inner height of 70 and ValNameH 0.3, NameArea is 21 and the name
					// font size 14.7.
					NameArea = (int)((rY2[i]-rY1[i]+1)*ValNameH);
					ChanTextFont = new FontEx("GenericSansSerif",NameArea*ValNameFH,System.Drawing.FontStyle.Regular);
					EizmArea = (int)((rY2[i]-rY1[i]+1)*ValEizmH);
					ChanEizmFont = new FontEx("GenericSansSerif",EizmArea*ValEizmFH,System.Drawing.FontStyle.Regular);
					if (Align == gAlign.AllScreen)
					{
						MMHLArea = (int)((rY2[i]-rY1[i]+1)*MaxMinHiLoH);
						ChanMMHLFont = new FontEx("GenericSansSerif",MMHLArea*0.75F,System.Drawing.FontStyle.Regular);
					}
					else MMHLArea = 0;
					// These trimmed bounds set the size of the value font; ReDrawCell then
					// recomputes them from the outer bounds.
					rY1[i] = rY1[i]+NameArea+MMHLArea*((int)Screen.Table.MaxMinEnable+(int)Screen.Table.HiLoEnable);
					rY2[i] = rY2[i]-EizmArea*((int)(1-Screen.Table.OneLine))-
						(EizmArea>>1)*((int)Screen.Table.OneLine)-MMHLArea*((int)Screen.Table.MaxMinEnable+(int)Screen.Table.HiLoEnable);


					ChanValFont = new FontEx("GenericSansSerif",(rY2[i]-rY1[i])*ValFH,System.Drawing.FontStyle.Bold);
				}
				((PenClass)Screen.Pen[i]).UstLoSeted = false;
				((PenClass)Screen.Pen[i]).UstHiSeted = false;
				// Alarm flags were cleared just above, so every cell starts in its normal or Off
				// colour.
				ReDrawCell(i);
			}
			#endregion
		}

		/// <summary>
		/// Перерисовать отдельную ячейку таблицы...
		/// </summary>
		/// <param name="i"></param>
		private void ReDrawCell(int i)
		{
			// The guard matches the twelve-slot arrays. The inner area is rebuilt from the outer
			// bounds, so repeated calls do not keep shrinking it.
			if (i > 11) return;
			rX1[i] = rX1b[i]+2;
			rY1[i] = rY1b[i]+2;
			rX2[i] = rX2b[i]-2;
			rY2[i] = rY2b[i]-2;
			Color TmpCol;
			// Either alarm flag gives AlarmColor here; Work sets the flag before calling so a cell
			// entering alarm is filled with it.
			if(((PenClass)Screen.Pen[i]).UstHiSeted||((PenClass)Screen.Pen[i]).UstLoSeted)
				TmpCol=AlarmColor;
			else if (((PenClass)Screen.Pen[i]).GMode == (int)SELVETIX.Defines.eStatus.eOff)
				TmpCol =OffColor;
			else TmpCol=BackRectColor;
			Color ss2;
			if(((PenClass)Screen.Pen[i]).wPen.Color == TmpCol)
				ss2 = Color.Teal;
			else
				ss2 = ((PenClass)Screen.Pen[i]).wPen.Color;

			//выделение ячейки
			Table.FillRectangle(TmpCol,new Rectangle(rX1b[i],rY1b[i],rX2b[i]-rX1b[i]+1,rY2b[i]-rY1b[i]+1));
			
			// Bevel effect: gray lines along the bottom and right, white along the top and left.
			Table.DrawRectangle(UniPen,new Rectangle(rX1b[i],rY1b[i],rX2b[i]-rX1b[i]+1,rY2b[i]-rY1b[i]+1));
			UniPen.Color=Color.Gray;
			Table.DrawLine(UniPen,rX1b[i]+1,rY2b[i]-1,rX2b[i],rY2b[i]-1);
			Table.DrawLine(UniPen,rX2b[i]-1,rY1b[i]+1,rX2b[i]-1,rY2b[i]);
			UniPen.Color=Color.White;
			Table.DrawLine(UniPen,rX1b[i]+1,rY1b[i]+1,rX2b[i],rY1b[i]+1);
			Table.DrawLine(UniPen,rX1b[i]+1,rY1b[i]+1,rX1b[i]+1,rY2b[i]);
			UniPen.Color=Color.Black;
			//имя...
			Table.DrawString(((PenClass)Screen.Pen[i]).Name,ChanTextFont,ss2,new Rectangle(
				rX1[i]+2,rY1[i]-2-((Screen.MaxPenCount-Screen.Pen.Count)>>2),rX2[i]-rX1[i]-2,NameArea+10));

			// The unit gets its own bottom row only when OneLine is 0.
			if(Screen.Table.OneLine==0)
			{
				//Размерность							

				String ss = ((PenClass)Screen.Pen[i]).RazmStr;
				int smesh = 0;
				if(Screen.Table.Center==1)
				{
					// The same centring estimate as for the value, using a quarter of the unit row
					// height per character.
					smesh=((rX2[i]-rX1[i]-2)>>1)-ss.Length*(EizmArea>>2);
				}

				Table.DrawString(ss,ChanEizmFont,ss2,
					new Rectangle(rX1[i]+2+smesh,rY2[i]-EizmArea-2-((Screen.MaxPenCount-Screen.Pen.Count)>>2),
					rX2[i]-rX1[i]-2-smesh,EizmArea+10));
			}
			// Trims the inner bounds to the value area that Work fills and writes into; Work
			// relies on these values.
			rY1[i] = rY1[i]+NameArea-((Screen.MaxPenCount-Screen.Pen.Count)>>2);
			rY2[i] = rY2[i]-EizmArea*((int)(1-Screen.Table.OneLine))-(EizmArea>>1)*((int)Screen.Table.OneLine);
			//дополнительные для TV7
			if(Align==gAlign.AllScreen && Screen.Table.MaxMinEnable==1)			
			{
				// Shows the pen's MaxVal and MinVal as fixed Hi and Lo labels and trims the value
				// area by one row at the top and bottom.
				Table.DrawString("Hi:"+((PenClass)Screen.Pen[i]).MaxVal.ToString(),ChanMMHLFont,Color.Maroon,new Rectangle(rX1[i]+4,
					rY1[i]-((Screen.MaxPenCount-Screen.Pen.Count)>>2),rX2[i]-rX1[i]-2,
					MMHLArea+10));
				Table.DrawString("Lo:"+((PenClass)Screen.Pen[i]).MinVal.ToString(),ChanMMHLFont,Color.MediumBlue,new Rectangle(rX1[i]+4,
					rY2[i]-MMHLArea-2-((Screen.MaxPenCount-Screen.Pen.Count)>>2),rX2[i]-rX1[i]-2,
					MMHLArea+10));

				rY1[i] = rY1[i]+MMHLArea-((Screen.MaxPenCount-Screen.Pen.Count)>>2);
				rY2[i] = rY2[i]-MMHLArea;
			}

			//дополнительные для TV12
			if(Align==gAlign.AllScreen && Screen.Table.HiLoEnable==1)			
			{
				// Labels only; Work draws the matching max and min values to their right.
				Table.DrawString("max:",ChanMMHLFont,Color.Red,new Rectangle(rX1[i]+4,
					rY1[i]-((Screen.MaxPenCount-Screen.Pen.Count)>>2),rX2[i]-rX1[i]-2,
					MMHLArea+10));
				Table.DrawString("min:",ChanMMHLFont,Color.Blue,new Rectangle(rX1[i]+4,
					rY2[i]-MMHLArea-2-((Screen.MaxPenCount-Screen.Pen.Count)>>2),rX2[i]-rX1[i]-2,
					MMHLArea+10));

				rY1[i] = rY1[i]+MMHLArea-((Screen.MaxPenCount-Screen.Pen.Count)>>2);
				rY2[i] = rY2[i]-MMHLArea;
			}
//указывают, требуется сейчас обновить значение или нет...
			//заставим перерисовать значения...
			((PenClass)Screen.Pen[i]).tValue_new = true;
			((PenClass)Screen.Pen[i]).MinValue_new = true;
			((PenClass)Screen.Pen[i]).MaxValue_new = true;
			
			//а здесь сбросим т.к. уже перерисовали
			((PenClass)Screen.Pen[i]).GMode_new = false;
			((PenClass)Screen.Pen[i]).Razm_new = false;
			((PenClass)Screen.Pen[i]).Name_new = false;
			((PenClass)Screen.Pen[i]).UstLoSeted = false;
			((PenClass)Screen.Pen[i]).UstHiSeted = false;
		}
		#endregion

		#region Вывод на экран.....

		/// <summary>
		/// Waits up to 500 x 10 ms for an earlier Work loop to finish and returns without showing
		/// the form if it is still running.
		/// </summary>
		public void Show(ScreenClass Screen,int X,int Y,int Width,int Height,byte Mode)
		{
			int i=0,b;

			while(Testthread!=null)
			{
				ThreadRunning = false;
				Thread.Sleep(10);
				if(++i>500)return;
			}

			this.Screen = Screen;
			// Removes deleted pens under the list lock; b-- keeps the index on the item that moved
			// into the freed slot.
			lock(Screen.Pen.SyncRoot)
			{
				for(b=0;b<Screen.Pen.Count;b++)
				{
					if(((SELVETIX.Variables.NamesClass)Screen.Pen[b]).Deleted)
					{
						Screen.Pen.RemoveAt(b--);
					}
				}
			}

			PaperColor = Color.Silver;
			// The cell colour is looked up by index from the table's PaperColor setting.
			BackRectColor = Constants_Enums.ColorList[(int)Screen.Table.PaperColor];
			CantColor = Color.Black;
			this.BackColor = PaperColor;
			this.Location = new System.Drawing.Point(X,Y);
			this.ClientSize = new System.Drawing.Size(Width,Height); 
			
			UniPen = new DrawingVALMETRA.PenVALMETRA(CantColor);
			// Mode must be 0, 1 or 2 to map onto gAlign.
			Align = (gAlign)Mode;
			if(Align==gAlign.AllScreen)
			{
				// Two-bit key, MaxMinEnable in bit 1 and HiLoEnable in bit 0; more extra rows
				// leave a smaller share for the name and unit, so both enabled (3) gives 0.17.
				switch(((int)Screen.Table.MaxMinEnable<<1) | (int)Screen.Table.HiLoEnable)
				{
					case 0:
						ValNameH = 0.25f;
						ValEizmH = 0.25f;
						break;
					case 1:
					case 2:
						ValNameH = 0.21f;
						ValEizmH = 0.21f;
						break;
					case 3:
						ValNameH = 0.17f;
						ValEizmH = 0.17f;
						break;
				}
			}
			else
			{
				ValNameH = 0.3F;	//Высота подписи к каналу...
				ValEizmH = 0.3F;
			}

			// Layout and the worker start on the next Paint, not here.
			FirstDraw = true;
			this.BringToFront();
			base.Show();
		}
		public bool End()
		{
			// FirstDraw is cleared first so a Paint during the wait cannot start a new worker. If
			// the thread is still running after 200 x 50 ms, it returns false and frees nothing.
			int i=0;
			FirstDraw = false;
			while(Testthread!=null)
			{
				ThreadRunning = false;
				Thread.Sleep(50);
				if(++i>200) return false;
			}
			if(UniPen!=null)
			{
				UniPen.Dispose();
				UniPen=null;
			}
			if(ChanValFont!=null)
			{
				ChanValFont.Dispose();
				ChanValFont=null;
			}
			if(ChanTextFont!=null)
			{
				ChanTextFont.Dispose();
				ChanTextFont=null;
			}
			if(ChanEizmFont!=null)
			{
				ChanEizmFont.Dispose();
				ChanEizmFont=null;
			}
			if(ChanMMHLFont!=null)
			{
				ChanMMHLFont.Dispose();
				ChanMMHLFont=null;
			}
			if(Table!=null)
			{
				Table.Dispose();
				Table=null;
			}
			this.Visible = false;
			return true;
		}
		#endregion

		private void Form_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (FirstDraw)
			{
				// The surface has to exist before FirstPaint draws and before Work starts, since
				// both use Table.
				Table = DrawingVALMETRA.GraphicsVALMETRA.FromControl(this);
				FirstPaint(Align);
				Testthread = new Thread(new ThreadStart(this.Work));
				ThreadRunning = true;
				Testthread.Start();
			}
		}
	}
}
