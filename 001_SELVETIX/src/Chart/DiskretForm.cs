/*
 * Draws a scrolling chart of on/off signals on a borderless form, one column per entry of
 * Screen.DPen, in either a vertical or a horizontal layout. Show reads the screen settings, builds
 * pens and font and sets FirstDraw; the first Paint then creates Graphik and runs FirstPaint,
 * which computes the paper borders, the grid and each pen's Xlo/Xhi column and draws every current
 * state. After that, callers step the paper one pixel at a time with PaperMoveDown or PaperMoveUp
 * and push new states with WorkAddVal or DrawPenVal, which draw at the top edge through
 * ReFreshDPen. The public drawing methods lock on the form, so these calls run one at a time. End
 * disposes the drawing objects and hides the form.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using OpenNETCF.Drawing;
using SELVETIX.Variables;

namespace Chart
{
	/// <summary>
	/// Summary description for DiskretForm.
	/// </summary>
	public class DiskretForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by Show and cleared by the first Paint after it has built Graphik and the layout;
		/// Graphik stays null until that Paint runs.
		/// </summary>
		public bool FirstDraw = false;

		private bool ThreadPMoveRunning = false;
		private bool ThreadSetPointRunning = false;
		
		/// <summary>
		/// The numeric value takes part in arithmetic: 1 - 2*Align is +1 for Vertical and -1 for
		/// Horizontal, and 2*Align is 0 or 2. It is also passed as the last argument of every
		/// DrawLine.
		/// </summary>
		enum gAlign : byte {
			Vertical = 0,
			Horizontal = 1
		}

		const int RamkaWidth = 1;

		const int PixPerMm = 4;
		/// <summary>
		/// Grid spacing in pixels; FirstPaint replaces this default with Screen.Graphic.GridStep *
		/// PixPerMm, so a setting of 10 gives 40.
		/// </summary>
		int GridStep = 10;
		/// <summary>
		/// Minimum paper travel, in pixels, between two rows of pen names.
		/// </summary>
		const int MinDateTimeStep = 50 * PixPerMm; // 200
		const int ValueRefreshReqestPeriod = 1 * PixPerMm * 125; // 500

		/// <summary>
		/// Height of the strip next to the paper that holds each pen's state box; Show sets 15 with
		/// PenEnable, else 3.
		/// </summary>
		private int PenAreaHeight = 15;
		/// <summary>
		/// Extra header space beyond the pen strip; Show sets 20 or 0.
		/// </summary>
		private int TimeScaleArea = 20;

		private SELVETIX.Variables.ScreenClass Screen;

		/// <summary>
		/// Shared pen whose color is overwritten on each call by ReFreshDPen and DrawDPen, so it
		/// keeps the last pen's color until ReDraw resets it.
		/// </summary>
		private DrawingVALMETRA.PenVALMETRA UniPen;
		private DrawingVALMETRA.PenVALMETRA GridPen;
		/// <summary>
		/// Paper-colored pen used to wipe a pen's previous line before the new one is drawn.
		/// </summary>
		private DrawingVALMETRA.PenVALMETRA ErasePen;
		private FontEx TFont;

		private Color PaperColor;
		private Color GridColor;
		private Color CantColor;
		private Color FontColor;
		
		/// <summary>
		/// In the vertical layout TPBorder is the top edge of the paper and BPBorder the bottom; in
		/// the horizontal layout TPBorder lies near the right side, BPBorder at the left, and L/R
		/// run along the height.
		/// </summary>
		private int LBorder; //  Координаты и размеры
		private int LPBorder;// графического Диска       
		private int RBorder;
		private int RPBorder;
		private int TPBorder;
		private int BPBorder;
		private int PerforateAreaWidth;

		private DrawingVALMETRA.GraphicsVALMETRA Graphik;
		private gAlign Align;
		/// <summary>
		/// Pixels moved since the last grid line at the TPBorder edge; PaperMoveDown draws a new
		/// line there when this reaches GridStep.
		/// </summary>
		private int GridYstartCoord;
		/// <summary>
		/// Distance of the last grid line from the BPBorder edge, counted down by PaperMoveDown and
		/// up by PaperMoveUp, which draws a line at that edge when it reaches GridStep.
		/// </summary>
		private int GridYstartCoord_;
		/// <summary>
		/// Paper pixels since the last row of pen names.
		/// </summary>
		private int DateTimePixCounter;

		public DiskretForm()
		{
			InitializeComponent();

		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Main form
			// 
			this.FormBorderStyle = FormBorderStyle.None;

			this.ClientSize = new System.Drawing.Size(570, 304);
			this.ControlBox = false;
			this.Location = new System.Drawing.Point(0, 40);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "GraphikForm";

			this.Paint += new System.Windows.Forms.PaintEventHandler(this.DiskretForm_Paint);
		}
		#endregion

		/// <summary>
		/// Advances the paper by one pixel and keeps the grid and name rows in step; the counters
		/// only change while the grid is enabled, so with the grid off no lines or names are added.
		/// </summary>
		public  void PaperMoveDown(){
			lock(this){
				string Name = "";
				ThreadPMoveRunning = true;
				if (Align == gAlign.Vertical) {
					// Shifts the whole paper area one pixel away from the top edge (target first, as in
					// BitBlt), in step with the trend paper. The grid and name
					// counters below advance by the same single pixel, so every call must be
					// exactly one step.
					Graphik.CopyGraphics(Graphik, LBorder, TPBorder, RBorder-LBorder+1, BPBorder-TPBorder, LBorder, TPBorder - 1);
				} else {
					Graphik.CopyGraphics(Graphik, BPBorder + 1, LBorder, TPBorder-BPBorder, RBorder - LBorder + 1, BPBorder + 2, LBorder);
				}

				// Рисуем поля сетки на бумаге
				if(Screen.Graphic.GridEnable == 1)
				{					
					GridYstartCoord++;
					DateTimePixCounter++;
					// With GridStep 40 a line is drawn every 40 calls and names, needing
					// DateTimePixCounter at least 200, follow every fifth line; with GridStep 30
					// they come at 210, the first line past 200.
					if(GridYstartCoord >= GridStep)
					{					
						Graphik.DrawLine(GridPen, LPBorder, TPBorder, RPBorder, TPBorder, (int) Align);
						GridYstartCoord = 0;

						//Рисуем строки с именами
						if(DateTimePixCounter >= MinDateTimeStep)
						{
							for(int i = 0; i < Screen.DPen.Count; i++)
							{
								Name = ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Name;
								if (Align == gAlign.Vertical) {
									TFont.Angle = 270;
									Graphik.DrawString(Name, TFont, FontColor, new Rectangle(((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi, TPBorder + 2, 198, 20));
								} else {
									TFont.Angle = 0;
									Graphik.DrawString(Name, TFont, FontColor, new Rectangle(TPBorder - 198, ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi, 196, 20));
								}
								DateTimePixCounter = 0;
							}							
						}							
					}

					// Wraps from 0 to GridStep - 1, so a later PaperMoveUp knows when the next
					// line reaches the bottom edge.
					GridYstartCoord_--;
					if(GridYstartCoord_ < 0)
						GridYstartCoord_ = GridStep - 1;

				}
				ThreadPMoveRunning = false;
			}
		}
		
		/// <summary>
		/// Reverse of PaperMoveDown: the vertical copy takes its source one pixel lower, and every
		/// counter runs backwards so that grid lines reappear at the BPBorder edge and names are
		/// redrawn at the TPBorder edge.
		/// </summary>
		public void PaperMoveUp(){
			lock(this){
				string Name = "";
				ThreadPMoveRunning = true;
				if (Align == gAlign.Vertical) {
					Graphik.CopyGraphics(Graphik, LBorder, TPBorder, RBorder-LBorder+1, BPBorder-TPBorder, LBorder, TPBorder + 1);
				} else {
					Graphik.CopyGraphics(Graphik, BPBorder + 1, LBorder, TPBorder-BPBorder, RBorder - LBorder + 1, BPBorder, LBorder);
				}

				//Рисуем поля сетки на бумаге
				if(Screen.Graphic.GridEnable == 1)
				{
					GridYstartCoord--;
					DateTimePixCounter--;

					if(GridYstartCoord < 0)
						GridYstartCoord = GridStep - 1;

					// Below zero the counter becomes the first multiple of GridStep at or above
					// MinDateTimeStep, minus one: 199 with GridStep 40, 209 with GridStep 30.
					if(DateTimePixCounter < 0)
					{
						DateTimePixCounter = 0;
						while(DateTimePixCounter < MinDateTimeStep)
							DateTimePixCounter += GridStep;
						DateTimePixCounter--;
					}
					//Рисуем строки с именами
					if(DateTimePixCounter == 0)
					{
						for(int i = 0; i < Screen.DPen.Count; i++)
						{
							Name = ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Name;
							if (Align == gAlign.Vertical) {
								TFont.Angle = 270;
								Graphik.DrawString(Name, TFont, FontColor, new Rectangle(((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi, TPBorder + 2, 198, 20));
							} else {
								TFont.Angle = 0;
								Graphik.DrawString(Name, TFont, FontColor, new Rectangle(TPBorder - 198, ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi, 196, 20));
							}
							DateTimePixCounter = 0;
						}
					}

					GridYstartCoord_ ++;
					if(GridYstartCoord_ >= GridStep)
					{
						// BPBorder - 1 + 2*Align puts the line one pixel inside the paper:
						// BPBorder - 1 vertically, BPBorder + 1 horizontally.
						Graphik.DrawLine(GridPen, LPBorder, BPBorder - 1 + 2 * (int)Align, RPBorder, BPBorder - 1 + 2 * (int)Align, (int) Align);
						GridYstartCoord_ = 0;
					}
				}
				ThreadPMoveRunning = false;
			}
		}

		/// <summary>
		/// Draws only pens whose source reports a new value, and only when TypeOfScreenData is 0;
		/// DrawPenVal takes the same lock again, which a Monitor allows on the same thread.
		/// </summary>
		public void WorkAddVal()
		{
			lock(this)
			{
				ThreadSetPointRunning = true;
				if(Screen.ParentDevice.TypeOfScreenData == 0){	

					for(int i = 0;i < Screen.DPen.Count; i++){
					DrawPenVal(i, false);
					}
				}
				ThreadSetPointRunning = false;
			}
		}
		
		/// <summary>
		/// Picks the pen's current on/off state and redraws it if the source has a new value or
		/// DrawPenAnywhere forces it. Within Pen.Pen the first present source wins: Ust, then
		/// Trend, then the error count, then DiskrValue. Event and Channal are checked afterwards
		/// and overwrite State, so Channal wins when several report. Every new-flag read here is
		/// cleared, so each change is drawn once.
		/// </summary>
		public void DrawPenVal(int i, bool DrawPenAnywhere)
		{
			lock (this) {
				bool State = false;
				bool NEW = false;
				
				SELVETIX.Variables.DPenClass Pen = (SELVETIX.Variables.DPenClass)Screen.DPen[i];
				
				if (Pen.Pen != null) {
					if (Pen.Ust != null) {
						if (Pen.Ust.dEvent_new || DrawPenAnywhere) {
							Pen.Ust.dEvent_new = false;
							// Нарисовать сейчас
							NEW = true;
							State = Pen.Ust.Event;
						}
					} else if (Pen.Trend != null) {
						if (Pen.Trend.Event_new || DrawPenAnywhere) {
							Pen.Trend.Event_new = false;
							// Нарисовать сейчас
							NEW = true;
							State = Pen.Trend.Event;
						}
					} else if (Pen.Error) {
						if (Pen.Pen.Error_new || DrawPenAnywhere) {
							Pen.Pen.Error_new = false;
							// Нарисовать сейчас
							NEW = true;
							// An error counts as on when cError is above zero.
							if (Pen.Pen.cError > 0) {
								State = true;
							} else {
								State = false;
							}
						} 
					} else if (Pen.Pen.DiskrValue_new || DrawPenAnywhere) {
						Pen.Pen.DiskrValue_new = false;
						// Нарисовать сейчас
						NEW = true;
						State = Pen.Pen.DiskrValue;
					}
				}
				if (Pen.Event != null) {
					if (Pen.Event.Event_new || DrawPenAnywhere) {
						Pen.Event.Event_new = false;
						// Нарисовать сейчас
						NEW = true;
						State = Pen.Event.Event;
					}
				}

				if (Pen.Channal != null) {
					if (Pen.Channal.DiskrValue_new || DrawPenAnywhere) {
						Pen.Channal.DiskrValue_new = false;
						// Нарисовать сейчас
						NEW = true;
						State = Pen.Channal.DiskrValue;
					}
				}

				if (NEW) {
					ReFreshDPen(Pen, true, State);
				}
			}
		}


		/// <summary>
		/// Draws one pen's state as a line across its column: on reaches Xhi, off ends at Xlo -
		/// RamkaWidth - 1, just before Xlo, so no colored span is left. The color is the pen's own,
		/// replaced by the event color and then by orange for a channel; with none of them UniPen
		/// keeps its last color.
		/// </summary>
		public void ReFreshDPen(SELVETIX.Variables.DPenClass TmpDPen, bool UpSide, bool State)
		{
			lock (this) {
				int x = 0;
				int Usign = -1;
				Color UpPenColorTmp = Color.White;
				
				if(State) x = TmpDPen.Xhi;
				else x = TmpDPen.Xlo - RamkaWidth - 1;
				
				if(TmpDPen.Pen != null) UniPen.Color = TmpDPen.Pen.wPen.Color;
				if(TmpDPen.Event != null) UniPen.Color = TmpDPen.Event.Ccolor;
				if(TmpDPen.Channal != null) UniPen.Color = Color.Orange;
				
				// Горизонтальная линия графика и стирание пред. значения

				int Height = 0;
				// With UpSide, Usign -1 gives TPBorder - 1 in the vertical layout and TPBorder + 1
				// in the horizontal one, the first row inside the paper; otherwise BPBorder is
				// used.
				if(UpSide){
					Height = TPBorder + Usign * ( 1 + (-2) * (int) Align);
				}
				else{
					Height = BPBorder;
				}
				// The old line is wiped in paper color first, then the new one is drawn from Xlo.
				Graphik.DrawLine(ErasePen, TmpDPen.Xlo + 1, Height, TmpDPen.Xhi + 1 - 2*(int)Align, Height, (int) Align);
				Graphik.DrawLine(UniPen, TmpDPen.Xlo,  Height, x, Height, (int) Align);
				
				// Закраска области значения пера
				
				if(Screen.Graphic.PenEnable == 1)
				{
					if(UpSide)
					{
						// The state box is filled with the line color for on and paper color for
						// off; unlike the lines, its rectangle is given in screen coordinates for
						// each layout.
						if(x == TmpDPen.Xhi) UpPenColorTmp = UniPen.Color; 
						else UpPenColorTmp = ErasePen.Color;
						if (Align == gAlign.Vertical) {
							Graphik.FillRectangle(UpPenColorTmp, new Rectangle(TmpDPen.Xlo + 1, TPBorder - PenAreaHeight + 3, TmpDPen.Xhi - TmpDPen.Xlo - 3, PenAreaHeight - 7));
						} else {
							Graphik.FillRectangle(UpPenColorTmp, new Rectangle(TPBorder + 5, TmpDPen.Xhi + 3, PenAreaHeight - 7, TmpDPen.Xlo - TmpDPen.Xhi - 4));
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a pen's state at a caller-given row y without erasing; off gives only a two-pixel
		/// stub from Xlo - 1 to Xlo + 1.
		/// </summary>
		public void DrawDPen(SELVETIX.Variables.DPenClass TmpDPen, int y, bool State)
		{
			lock (this) {
				int x = 0;

				if(State) x = TmpDPen.Xhi;
				else x = TmpDPen.Xlo + 1;
				
				if(TmpDPen.Pen != null) UniPen.Color = TmpDPen.Pen.wPen.Color;
				if(TmpDPen.Event != null) UniPen.Color = TmpDPen.Event.Ccolor;
				if(TmpDPen.Channal != null) UniPen.Color = Color.Orange;
				
				// Горизонтальная линия графика и стирание пред. значения
				Graphik.DrawLine(UniPen, TmpDPen.Xlo - 1, y, x, y, (int) Align);
			}
		}

		/// <summary>
		/// Draws the frame, then computes borders, grid and pen columns from the current client
		/// size, so it has to run again when the size or Align changes; ReDraw does this.
		/// </summary>
		private void FirstPaint(gAlign mode){

			DrawingVALMETRA.PenVALMETRA DrawPen = new DrawingVALMETRA.PenVALMETRA(System.Drawing.Color.Gray,RamkaWidth);
			Graphik.DrawRectangle(UniPen, this.ClientRectangle);
			Graphik.DrawRectangle(DrawPen, RamkaWidth, RamkaWidth, this.ClientRectangle.Width - 2*RamkaWidth, this.ClientRectangle.Height - 2*RamkaWidth);
			
			DrawPen.Dispose();
			DrawPen = null;

			Graphik.DrawRectangle(UniPen, 2 * RamkaWidth, 2 * RamkaWidth, this.ClientRectangle.Width - 2*RamkaWidth - 2*RamkaWidth, this.ClientRectangle.Height - 2*RamkaWidth - 2*RamkaWidth);
			
			// Координаты и размеры грифического Диска
			if (mode == gAlign.Vertical) {
				// Example, vertical 570 x 304 with TimeScaleArea 20 and PenAreaHeight 15: RBorder
				// 566, TPBorder 38, BPBorder 300.
				LBorder = 3 * RamkaWidth;  
				LPBorder = LBorder + PerforateAreaWidth; 
				RBorder = this.ClientRectangle.Width - 1 - 3 * RamkaWidth; 
				RPBorder = RBorder - PerforateAreaWidth; 
				TPBorder = 3 * RamkaWidth + TimeScaleArea + PenAreaHeight; 
				BPBorder = this.ClientRectangle.Height - 1 - 3 * RamkaWidth;
			} else {
				// Axes are swapped: L/R span the height, and the paper runs from BPBorder 3 at the
				// left to TPBorder, leaving the header strip at the right edge.
				LBorder = 3 * RamkaWidth;  
				LPBorder = LBorder + PerforateAreaWidth; 
				RBorder = this.ClientRectangle.Height - 1 - 3 * RamkaWidth; 
				RPBorder = RBorder - PerforateAreaWidth; 
				TPBorder = this.ClientRectangle.Width - 1 - (3 * RamkaWidth + TimeScaleArea + PenAreaHeight); 
				BPBorder = 3 * RamkaWidth;
			}

			DateTimePixCounter = 0;
			GridStep = Screen.Graphic.GridStep * PixPerMm;
			GridYstartCoord = 0;
			GridYstartCoord_ = 0;

			// Рисование фоновой сетки
			if(Screen.Graphic.GridEnable == 1)
			{
				// Lines start at TPBorder and step by GridStep; GridYstartCoord_ ends as the gap
				// below the last line, e.g. TPBorder 38, BPBorder 300 and step 40 leave the last
				// line at 278 and a gap of 21.
				if (mode == gAlign.Vertical) {
					for(int i = TPBorder; i < BPBorder; i += GridStep)
					{
						Graphik.DrawLine(GridPen, LPBorder, i, RPBorder, i, (int) mode);
						GridYstartCoord_ = BPBorder - 1 - i;
					}
				} else {
					for(int i = TPBorder; i > BPBorder; i -= GridStep)
					{
						Graphik.DrawLine(GridPen, LPBorder, i, RPBorder, i, (int) mode);
						GridYstartCoord_ = i - BPBorder - 1;
					}
				}
			}

			float Width = 0;
			// The division is done in integers before it becomes float, so leftover pixels stay
			// unused: a span of 557 over 4 pens gives 139, not 139.25.
			if (Screen.DPen.Count > 0)
				Width = (RPBorder - LPBorder) / Screen.DPen.Count;

			for (int i = 0; i < Screen.DPen.Count; i++)
			{
				UniPen.Color = System.Drawing.Color.Black;
				// Vertical columns run from Xlo = LPBorder + 4 + Width*i to Xhi = LPBorder - 3 +
				// Width*(i+1); in the horizontal layout Xhi is the lower coordinate and Xlo the
				// higher one.
				if(mode == 0)
				{
					((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xlo = (int) (LPBorder + 4*RamkaWidth + Width * i);
					((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi = (int) (LPBorder - 3*RamkaWidth + Width * (i + 1));
					if(Screen.Graphic.PenEnable == 1)
					{
						Graphik.DrawRectangle(UniPen, ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xlo - 1, TPBorder - PenAreaHeight + 1, ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi - ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xlo + 1, PenAreaHeight - 3);
					}
				}
				else
				{
					((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi = (int) (LPBorder + 3*RamkaWidth + Width * i);
					((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xlo = (int) (LPBorder - 3*RamkaWidth + Width * (i + 1));
					if(Screen.Graphic.PenEnable == 1)
					{
						Graphik.DrawRectangle(UniPen, TPBorder + 3, ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi + 1, PenAreaHeight - 3, ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xlo - ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi);
					}
				}

				((SELVETIX.Variables.DPenClass)Screen.DPen[i]).LastPoint = false;

				// Forced drawing shows each pen's current state at once instead of waiting for a
				// new value.
				DrawPenVal(i, true); 

			}
		}

		/// <summary>
		/// Writes every pen name into the header at TPBorder without touching DateTimePixCounter;
		/// vertical names are rotated 270 degrees from Xhi, horizontal ones sit in a 196-pixel box
		/// ending 2 pixels before TPBorder.
		/// </summary>
		private void SetPenName()
		{
			string Name = "";

			for(int i = 0; i < Screen.DPen.Count;i++)
			{
				Name = ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Name;
				if (Align == gAlign.Vertical) {
					TFont.Angle = 270;
					Graphik.DrawString(Name, TFont, FontColor, new Rectangle(((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi, TPBorder + 2, 198, 20));
				} else {
					TFont.Angle = 0;
					Graphik.DrawString(Name, TFont, FontColor, new Rectangle(TPBorder - 198, ((SELVETIX.Variables.DPenClass)Screen.DPen[i]).Xhi, 196, 20));
				}
			}
		}

		/// <summary>
		/// With no pens it disables the chart and returns without showing the form. Otherwise it
		/// removes deleted pens, reads colors and sizes, builds pens and font and sets FirstDraw,
		/// so the layout waits for the first Paint.
		/// </summary>
		public void Show(SELVETIX.Variables.ScreenClass Screen, int X, int Y, int Width, int Height, byte Mode)
		{
			this.Screen = Screen;

			if(Screen.DPen.Count == 0)
			{
				Screen.Graphic.Set_DiskrEnable(0);
				return;
			}

			lock(Screen.DPen.SyncRoot)
			{
				for (int i = 0; i < Screen.DPen.Count; i++)
				{
					if(((SELVETIX.Variables.DPenClass)Screen.DPen[i]).deleted())
				   {
					   // i-- keeps the index on the entry that moved into the removed slot.
					   Screen.DPen.RemoveAt(i--);
				   }
				}
			}

			PaperColor	= SELVETIX.Variables.Constants_Enums.ColorList[(int)Screen.Graphic.PaperColor];
			GridColor	= SELVETIX.Variables.Constants_Enums.ColorList[(int)Screen.Graphic.GridColor];
			FontColor	= SELVETIX.Variables.Constants_Enums.ColorList[(int)Screen.Graphic.FontColor];
			CantColor	= System.Drawing.Color.Black;
			
			BackColor = PaperColor;
			
			this.Location = new System.Drawing.Point(X, Y);
			this.ClientSize = new System.Drawing.Size(Width, Height);
			
			// The time scale area is kept when Scale is 1 or Screen.Pen, not DPen, has exactly one
			// entry.
			if (Screen.Graphic.Scale == 1 || Screen.Pen.Count == 1) {
				TimeScaleArea = 20;
			} else {
				TimeScaleArea = 0;
			}

			if (Screen.Graphic.PenEnable == 1) {
				PenAreaHeight = 15;
			} else {
				PenAreaHeight = 3;
			}
			
			// Outline pen: black for TypeOfScreenData 0, red otherwise; ReDraw repeats this
			// choice.
			if(Screen.ParentDevice.TypeOfScreenData == 0) UniPen = new DrawingVALMETRA.PenVALMETRA(CantColor);
			else UniPen = new DrawingVALMETRA.PenVALMETRA(System.Drawing.Color.Red);
			
			GridPen = new DrawingVALMETRA.PenVALMETRA(GridColor);		
			ErasePen = new DrawingVALMETRA.PenVALMETRA(PaperColor);		
			TFont = new FontEx("GenericSansSerif", 8, System.Drawing.FontStyle.Regular);			

			Align = (gAlign)Mode;

			FirstDraw = true;

			this.BringToFront();
			base.Show();
		}

		/// <summary>
		/// Show has to run again before any drawing call, since it rebuilds the pens and font and
		/// the next Paint rebuilds Graphik. Always returns true.
		/// </summary>
		public bool End()
		{
			lock(this)
			{
				// A form shown but not yet painted is hidden too, and its first Paint then does
				// nothing.
				FirstDraw = false;
				if(UniPen != null){ UniPen.Dispose(); UniPen = null; }
				if(GridPen != null){ GridPen.Dispose(); GridPen = null; }
				if(ErasePen != null){ ErasePen.Dispose(); ErasePen = null; }
				if(TFont != null){ TFont.Dispose(); TFont = null; }
				if(Graphik != null){ Graphik.Dispose(); Graphik = null; }
			
				this.Visible = false;
				
				return true;
			}
		}

		/// <summary>
		/// Refresh repaints at once and erases to BackColor; Paint adds nothing while FirstDraw is
		/// false, so FirstPaint then rebuilds frame, grid and states on a blank form. UniPen's
		/// color is reset because ReFreshDPen leaves the last pen's color in it.
		/// </summary>
		public void ReDraw()
		{
			this.Refresh();
			
			if(Screen.ParentDevice.TypeOfScreenData == 0) UniPen.Color = CantColor;
			else UniPen.Color = System.Drawing.Color.Red;
			
			FirstPaint(Align);
		}

		public void ReSetNames(){
			SetPenName();
		}

		/// <summary>
		/// Only the first Paint after Show does work: it creates Graphik for this form, lays out
		/// and draws everything, then sets OkReady on the screen settings.
		/// </summary>
		private void DiskretForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(FirstDraw){
				Graphik = DrawingVALMETRA.GraphicsVALMETRA.FromControl(this);
				FirstPaint(Align);
				FirstDraw = false;
				Screen.Graphic.OkReady = true;
			}
		}
	}
}
