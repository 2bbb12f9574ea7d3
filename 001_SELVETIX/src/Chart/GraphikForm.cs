/*
 * Simulates a strip-chart recorder: pen traces, a value scale, grid lines with time and date
 * labels, perforation holes and setpoint ticks are drawn on paper that scrolls one pixel per time
 * step. Show sets colours, pens and layout, and the first Paint and each ReDraw run FirstPaint and
 * start the workers. In live mode one timer scrolls the paper and another feeds current values. In
 * archive mode a thread steps through database blocks forward or backward. RedrawWork fills the
 * visible paper from history once per start. Workers share fields under lock(this), and
 * StopThreads must halt them before the layout is rebuilt or pens are disposed.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using OpenNETCF.Windows.Forms;
using OpenNETCF.Drawing;
using OpenNETCF.Drawing.Imaging;
using SELVETIX;
using SELVETIX.Variables;
using DB;
using DrawingVALMETRA;
using Menu;

namespace Chart
{
    /// _PenArea_|...|_PerfArea_Grid...|_PerfArea_|...|_Time Area_
    public class GraphikForm : System.Windows.Forms.Form
    {
        const string WaitString = "Пожалуйста подождите...";
        const string WaitString1 = "Идёт восстановление экрана из архива";
        const string ErrPointerString = "Ошибка установки указателя в архиве";
        const string ErrGetIDDataString = "Ошибка получения данных из архива";
        /// <summary>
        /// Orientation of the paper. Cast to int it gives 0 or 1, and the factor (1 - (int)Align *
        /// 2) turns that into +1 for Vertical and -1 for Horizontal, the sign of a step from
        /// TPBorder toward BPBorder. DrawLine and DrawPen calls receive the orientation as their
        /// last argument.
        /// </summary>
        private enum gAlign : byte { Vertical = 0, Horizontal = 1 };
        /// <summary>
        /// Screen configuration assigned in Show: the pen lists, the Graphic settings and the
        /// ParentDevice that supplies time, database access and error reporting.
        /// </summary>
        private Variables.ScreenClass Screen;		//экран графика
        /// <summary>
        /// Show sets this. The Paint handler does the one-time setup while it is true and then
        /// clears it, and End does nothing while it is still true.
        /// </summary>
        public bool FirstDraw = false;              //первый вывод, запуск потоков и создание графических примитивов
        /// <summary>
        /// Milliseconds per pixel of paper, indexed by Screen.Graphic.PaperSpeed; it is also the
        /// live scroll timer period. Example: index 7 gives 250 ms per pixel, so 260 visible rows
        /// span 65 s. An index past the end is replaced by Length - 3, which is index 7.
        /// </summary>
        private int[] Pspeed = new int[] { 90000, 45000, 15000, 7500, 3750, 1500, 750, 250, 125, 62 };
        /// <summary>
        /// Layout sizes in pixels. Show overwrites them from the Graphic settings before FirstPaint
        /// computes the borders from them.
        /// </summary>
        private int PenAreaHeight = 15;
        private int PerforateAreaWidth = 25;
        private int TimeScaleArea = 20;
        /// <summary>
        /// Pixels between horizontal grid lines. FirstPaint sets it to Screen.Graphic.GridStep * 4
        /// before any scrolling uses it.
        /// </summary>
        private int GridStep = 10;
        /// <summary>
        /// Positions across the paper of the inner scale divisions. FirstPaint fills the list and
        /// reuses it for both the grid lines and the scale ticks.
        /// </summary>
        private ArrayList GridXcoord = new ArrayList();

        #region границы графика
        /// <summary>
        /// Paper borders in pixels. LBorder..RBorder is the whole width across the paper, including
        /// the perforation strips, and LPBorder..RPBorder is the plotting band between them.
        /// TPBorder is the edge where new data enters and BPBorder is the far end. In Horizontal
        /// mode TPBorder lies near the right edge and BPBorder is 3, so moving toward BPBorder
        /// decreases the coordinate.
        /// </summary>
        private int LBorder, LPBorder, RBorder, RPBorder, TPBorder, BPBorder;
        private const int RamkaWidth = 1;
        private const int PixPerMm = 4;
        #endregion

        #region Перепись
        /// <summary>
        /// Perforation hole size and spacing in pixels, and the band at the far end that archive
        /// drawing does not enter.
        /// </summary>
        private const int PerfHeight = 10;
        private const int PerfWidth = 15;
        private const int PerfStep = 100;
        private const int BotLineWidth = 7;
        #endregion

		/// <summary>
		/// Minimum pixel distance between time and date labels. Labels appear every DateTimeStep_
		/// pixels, the first multiple of GridStep that reaches this value; for example, GridStep 40
		/// gives 80.
		/// </summary>
		private const int MinDateTimeStep = 60;
		/// <summary>
		/// Period in milliseconds of the live value timer that runs WorkAddVal.
		/// </summary>
		private const int ValueRefreshReqestPeriod = 500;

		#region Pens, Brushes, Fonts, Colors, Graphics
		/// <summary>
		/// UniPen draws the frame and the line across the entry edge after a speed change. ErasePen
		/// has the paper colour and wipes an old pen marker. UstPen draws setpoint ticks and is
		/// recoloured before each use.
		/// </summary>
		private PenVALMETRA UniPen, GridPen, PerfPen, ErasePen, UstPen;
        private OpenNETCF.Drawing.FontEx TFont, ChanValFont;
        private Color PaperColor, GridColor, CantColor, PerfColor, FontColor;
        /// <summary>
        /// Drawing surface, created from the form on the first Paint and disposed by End. Every
        /// draw and copy call goes through it.
        /// </summary>
        private GraphicsVALMETRA Graphik;
        #endregion

        private gAlign Align = gAlign.Vertical;
        /// <summary>
        /// Value mapped to LPBorder. With a common scale it is the minimum over all pens. With
        /// Scale == 0 it is set to the current pen's MinVal just before each conversion, so its
        /// value between conversions has no fixed meaning.
        /// </summary>
        private double MinValScale;

		#region FontAngles
		/// <summary>
		/// Scroll counters for the grid and labels. GridYstartCoord and DateTimePixCounter count
		/// pixels since the last grid line and the last label at the entry edge. The underscored
		/// copies track the same phase at the far edge, so that scrolling backward in archive mode
		/// can draw the grid lines and labels that enter there.
		/// </summary>
		private int GridYstartCoord = 0, GridYstartCoord_ = 0, DateTimePixCounter = 0, DateTimePixCounter_ = 0, DateTimeStep_ = 0;
		#endregion

		#region Time
		/// <summary>
		/// Times at the entry edge (DTUpBorder) and at the far edge (DTBotBorder). FirstPaint sets
		/// them from Screen.TimeToShow, and every scroll step keeps DTBotBorder = DTUpBorder -
		/// Time_OnScreen.
		/// </summary>
		private DateTime DTUpBorder = Time.GetDateTime();
        private DateTime DTBotBorder = Time.GetDateTime();
        /// <summary>
        /// Time per pixel and time spanned by the visible paper. Both come from Pspeed in
        /// FirstPaint, and again when WorkAddVal sees a speed change.
        /// </summary>
        private TimeSpan Time_OnPix = TimeSpan.FromMilliseconds(0);
        private TimeSpan Time_OnScreen = TimeSpan.FromMilliseconds(0);
        /// <summary>
        /// Perforation phase. PerfPeriod counts pixels since the entry-edge hole cycle began, and
        /// PerfLength counts the rows of the current hole already drawn. The underscored pair does
        /// the same at the far edge. PerfOffset centres a hole inside its strip.
        /// </summary>
        private int PerfPeriod = 0, PerfLength = 0, PerfPeriod_ = 0, PerfLength_ = 0, PerfOffset;
        #endregion

		#region Arh Variables
		/// <summary>
		/// True in live mode until the first WorkAddVal pass has placed every pen. WorkPaperMove
		/// does nothing and RedrawWork waits while it is set.
		/// </summary>
		private bool FirstLine = true;
		/// <summary>
		/// Rows the paper has scrolled since the screen was laid out. ReDrawScreen draws history at
		/// TPBorder + ArhPos. In live mode WorkPaperMove increments it, up to 1024, while the
		/// history fill runs, so the fill keeps landing on the right row of paper that is already
		/// moving.
		/// </summary>
		private int ArhPos = 0;
        /// <summary>
        /// Whether the previous archive step went in the same direction. A false flag makes the
        /// next step reposition the database at the visible edge and restart every pen trace.
        /// </summary>
        private bool UpMoveFlag = false, DownMoveFlag = false;
		/// <summary>
		/// Worker handles and their running flags. StopThreads disposes or signals the workers,
		/// then polls the flags or waits for the handles to become null. Show refuses to
		/// reconfigure while any handle is still set.
		/// </summary>
		private Thread ArhViewThread; private bool ArhViewWorkRun;
		private System.Threading.Timer PMoveThread;	bool ThreadPMoveRunning = false;
		private System.Threading.Timer SetPointThread; bool ThreadSetPointRunning = false;
		private Thread RedrawThread; private bool ThreadRunning = false;
		#endregion

		public GraphikForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Only the base disposal runs here. Pens, fonts and the drawing surface are released by
        /// End.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
			base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Borderless 570 x 304 window at (0, 40); Show later sets the real position and size. Only
        /// the Paint handler is wired, and that handler does the deferred setup.
        /// </summary>
        private void InitializeComponent()
        {
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ClientSize = new System.Drawing.Size(570, 304);
			this.ControlBox = false;
			this.Location = new System.Drawing.Point(0, 40);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "GraphikForm";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.GraphikForm_Paint);

		}
        #endregion

        #region Arh Routine
        #region void PaperMove...()
        /// <summary>
        /// ReDrawScreen sets this when a history fill completes. In archive mode it lets a forward
        /// burst of up to six steps run even before the redraw thread has cleared its handle.
        /// FirstPaint clears it, and so does that burst.
        /// </summary>
        private bool LitleMoveAfterShowArh = false;
        /// <summary>
        /// Scrolls the paper one pixel along the time axis toward BPBorder, the same way pen
        /// anchors are moved after it. It then draws whatever enters at TPBorder: grid line,
        /// labels, perforation row and, in live mode, the pen segments. With RealTime the entry
        /// time comes from the device clock; otherwise it advances by one pixel and is stored in
        /// ArhDT.
        /// </summary>
        private void PaperMoveDown(bool RealTime)
        {
            // Copies the plotting region one pixel over with CopyGraphics. In Horizontal mode the
            // rectangle is given with its axes swapped by hand, because this call takes no
            // orientation argument.
            if (Align == gAlign.Vertical)
                Graphik.CopyGraphics(Graphik, LBorder, TPBorder, RBorder - LBorder + 1, BPBorder - TPBorder - 1, LBorder, TPBorder - 1);
            else
                Graphik.CopyGraphics(Graphik, BPBorder + 1, LBorder, TPBorder - BPBorder, RBorder - LBorder + 1, BPBorder + 2, LBorder);

            if (!RealTime)
            {
                DTUpBorder = DTUpBorder.Add(Time_OnPix);
                Screen.ParentDevice.ArhDT = DTUpBorder;
            }
            else
                DTUpBorder = Screen.ParentDevice.Now_Time;

            // Keeps the far-edge time exactly one screen span behind the entry time.
            DTBotBorder = DTUpBorder.Subtract(Time_OnScreen);

            #region WorkGrid
            if (Screen.Graphic.GridEnable == 1)
            {
				#region Grid Scale
				// Entry-edge grid phase. A line is drawn once the counter reaches GridStep, and
				// labels are checked only on grid rows. With GridStep 40 and MinDateTimeStep 60,
				// the label counter is 40 at the first line (no label) and 80 at the second
				// (label), so a label appears every 80 pixels.
				GridYstartCoord++;
				DateTimePixCounter++;
				if (GridYstartCoord >= GridStep)
				{
					Graphik.DrawLine(GridPen, LPBorder, TPBorder, RPBorder, TPBorder, (int)Align);
					GridYstartCoord = 0;
					if (DateTimePixCounter >= MinDateTimeStep) //00:01
					{
						if (Screen.Graphic.TimeEnable == 1)
						{
							if (Align == gAlign.Vertical)
							{
								TFont.Angle = 0;
								// Time uses the invariant long-time pattern and date uses
								// dd.MM.yyyy. In Vertical mode both sit just past the new grid
								// line: the time near the left strip and the date 65 pixels in
								// from RPBorder.
								Graphik.DrawString(DTUpBorder.ToString("T", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(LPBorder + 4, TPBorder + 2, PerfStep, 20));
							}
							else
							{
								// Horizontal mode rotates the text 270 degrees and swaps the
								// rectangle axes by hand, because DrawString receives no
								// orientation argument.
								TFont.Angle = 270;
								Graphik.DrawString(DTUpBorder.ToString("T", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(TPBorder - 2, LPBorder + 4, PerfStep, 20));
							}
						}
						if (Screen.Graphic.DateEnable == 1)
						{
							if (Align == gAlign.Vertical)
							{
								TFont.Angle = 0;
								Graphik.DrawString(DTUpBorder.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(RPBorder - 65, TPBorder + 2, PerfStep, 20));
							}
							else
							{
								TFont.Angle = 270;
								Graphik.DrawString(DTUpBorder.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(TPBorder - 2, RPBorder - 65, PerfStep, 20));
							}
						}
						DateTimePixCounter = 0;
					}
				}

				// The far-edge counters run backward while the paper moves forward, wrapping to
				// GridStep - 1 and DateTimeStep_ - 1. This keeps them in phase for PaperMoveUp
				// when the direction reverses.
				GridYstartCoord_--;
				DateTimePixCounter_--;
				if (GridYstartCoord_ < 0) GridYstartCoord_ = GridStep - 1;
				if (DateTimePixCounter_ < 0) DateTimePixCounter_ = DateTimeStep_ - 1;
				#endregion
			}
            #endregion

            #region Perfs
            if (Screen.Graphic.PerfEnable == 1)
            {
                // Holes are drawn one row per pixel for PerfHeight rows after every PerfStep
                // pixels. Traced from a reset: the counter reaches 100 on the 100th move, and rows
                // are drawn on moves 100 to 109. On move 109 both counters reset, so the pattern
                // repeats every 109 pixels, matching the spacing FirstPaint uses.
                PerfPeriod++;
                if (PerfPeriod >= PerfStep)
                {
                    // Draws the same row in both strips. The left hole starts at LBorder and the
                    // right one just past RPBorder, each shifted by PerfOffset to centre it.
                    Graphik.DrawLine(PerfPen, LBorder + PerfOffset, TPBorder, LBorder + PerfOffset + PerfWidth, TPBorder, (int)Align);
                    Graphik.DrawLine(PerfPen, RPBorder + 1 + PerfOffset, TPBorder, RPBorder + 1 + PerfOffset + PerfWidth, TPBorder, (int)Align);
                    PerfLength++;
                    if (PerfLength >= PerfHeight)
                    {
                        PerfLength = 0;
                        PerfPeriod = 0;
                    }
                }
                // The far-edge perforation counters run backward and wrap to PerfStep + PerfHeight
                // - 2 with a full hole pending. This mirrors the forward cycle of 109 pixels.
                PerfPeriod_--;
                if (PerfLength_ > 0) PerfLength_--;
                if (PerfPeriod_ < 0) { PerfPeriod_ = PerfStep + PerfHeight - 2; PerfLength_ = PerfHeight - 1; }
            }
			#endregion

			#region Pen
			// Only live moves redraw pen segments here, giving each trace a new segment on the
			// entry row after every scroll. Archive steps draw pens from database frames in
			// WorkPaperMove instead.
			if (RealTime)
            {
                for (int i = 0; i < Screen.Pen.Count; i++)
                    if (((PenClass)Screen.Pen[i]).GMode == 1)
                        DrawPenVal(i, false);
            }
			#endregion

			#region Diskr
			if (Screen.Graphic.DiskrEnable == 1)
            {
                // Discrete channels are drawn by a separate form that is scrolled in step with
                // this one.
                MainForm.MForm.DiskretF.PaperMoveDown();
            }
            #endregion
        }
        /// <summary>
        /// Reverse scroll used by archive viewing. It copies the plot region one pixel toward
        /// TPBorder, moves both edge times back by one pixel and draws what enters at the far edge.
        /// ArhDT is set to the far-edge time plus seven pixels' worth, the same point the DOWN step
        /// uses to reposition the database.
        /// </summary>
        private void PaperMoveUp()
        {
            if (Align == gAlign.Vertical)
                Graphik.CopyGraphics(Graphik, LBorder, TPBorder, RBorder - LBorder + 1, BPBorder - TPBorder - 1, LBorder, TPBorder + 1);
            else
                Graphik.CopyGraphics(Graphik, BPBorder + 1, LBorder, TPBorder - BPBorder, RBorder - LBorder + 1, BPBorder, LBorder);

            DTUpBorder = DTUpBorder.Subtract(Time_OnPix);
            DTBotBorder = DTBotBorder.Subtract(Time_OnPix);
            Screen.ParentDevice.ArhDT = DTBotBorder.Add(TimeSpan.FromSeconds((double)(Time_OnPix.TotalSeconds * 7)));

            #region WorkGrid
            if (Screen.Graphic.GridEnable == 1)
            {
				#region Grid Scale
				// Rewinds the entry-edge counters. When the label counter underflows it becomes
				// DateTimeStep_ - 1, computed by the same loop FirstPaint uses for DateTimeStep_.
				GridYstartCoord--;
                DateTimePixCounter--;
                if (GridYstartCoord < 0) GridYstartCoord = GridStep - 1;
                if (DateTimePixCounter < 0) 
                { 
                    DateTimePixCounter = 0; 
                    while (DateTimePixCounter < MinDateTimeStep) DateTimePixCounter += GridStep;
                    DateTimePixCounter--;
                }
                GridYstartCoord_++;
                if (GridYstartCoord_ >= GridStep)
                {
                    // Far-edge grid line. It sits 2 pixels inside BPBorder in Vertical mode and 1
                    // pixel past it in Horizontal mode, since -2 + 3 * Align gives -2 or +1.
                    Graphik.DrawLine(GridPen, LPBorder, BPBorder - 2 + 3 * (int)Align, RPBorder, BPBorder - 2 + 3 * (int)Align, (int)Align);
                    GridYstartCoord_ = 0;
                }
                DateTimePixCounter_++;
                if (DateTimePixCounter_ >= DateTimeStep_) 
                { 
                    DateTimePixCounter_ = 0;
                    if (Screen.Graphic.TimeEnable == 1)
                    {
                        if (Align == gAlign.Vertical)
                        {
                            TFont.Angle = 0;
                            // The label's time is DTBotBorder shifted by the rows between the far
                            // edge and the text: 16 rows in Vertical mode, PerfWidth (15) in
                            // Horizontal. Example: at 250 ms per pixel, 16 * 250 adds 4 s.
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(16 * Pspeed[Screen.Graphic.PaperSpeed]).ToString("T", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(LPBorder + 4, BPBorder - 16, PerfStep, 20));
                        }
                        else
                        {
                            TFont.Angle = 270;
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(PerfWidth * Pspeed[Screen.Graphic.PaperSpeed]).ToString("T", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(BPBorder + PerfWidth, LPBorder + 4, PerfStep, 20));
                        }
                    }
                    if (Screen.Graphic.DateEnable == 1)
                    {
                        if (Align == gAlign.Vertical)
                        {
                            TFont.Angle = 0;
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(16 * Pspeed[Screen.Graphic.PaperSpeed]).ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(RPBorder - 65, BPBorder - 16, PerfStep, 20));
                        }
                        else
                        {
                            TFont.Angle = 270;
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(PerfWidth * Pspeed[Screen.Graphic.PaperSpeed]).ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(BPBorder + PerfWidth, RPBorder - 65, PerfStep, 20));
                        }
                    }
                }
				#endregion
            }
            #endregion

			#region Wekr - неподвижный
            if (Screen.Graphic.PerfEnable == 1)
            {
                // Mirror of the forward perforation logic. The entry counters rewind, and the
                // far-edge counters advance and draw a hole row 2 pixels inside BPBorder in both
                // strips once PerfPeriod_ reaches PerfStep.
                PerfPeriod--;
                if (PerfLength > 0) PerfLength--;
                if (PerfPeriod < 0) { PerfPeriod = PerfStep + PerfHeight - 2; PerfLength = PerfHeight - 1; }
                
                PerfPeriod_++;
                if (PerfPeriod_ >= PerfStep)
                {
                    Graphik.DrawLine(PerfPen, LBorder + PerfOffset, BPBorder - 2 * (1 - (int)Align * 2), LBorder + PerfOffset + PerfWidth, BPBorder - 2 * (1 - (int)Align * 2), (int)Align);
                    Graphik.DrawLine(PerfPen, RPBorder + 1 + PerfOffset, BPBorder - 2 * (1 - (int)Align * 2), RPBorder + 1 + PerfOffset + PerfWidth, BPBorder - 2 * (1 - (int)Align * 2), (int)Align);
                    PerfLength_++;
                    if (PerfLength_ >= PerfHeight)
                    {
                        PerfLength_ = 0;
                        PerfPeriod_ = 0;
                    }
                }
            }
			#endregion

			#region Diskr - неподвижный
			if (Screen.Graphic.DiskrEnable == 1)
            {
                MainForm.MForm.DiskretF.PaperMoveUp();
            }
			#endregion
        }
        #endregion

        #region ArhView WorkThread
        /// <summary>
        /// Body of the archive-view thread: one WorkPaperMove step every 50 ms, until StopThreads
        /// clears ArhViewWorkRun. Clearing ArhViewThread on exit is the signal StopThreads waits
        /// for.
        /// </summary>
        private void ArhViewWork()
        {
            ArhViewWorkRun = true;
            while (ArhViewWorkRun)
            {
                Thread.Sleep(50);
                if (ArhViewThread == null) return;
                try
                {
                    // An exception in a step is reported as diagnostic W103, and the loop goes on
                    // with the next step.
                    WorkPaperMove(null);
                }
                catch
                {
                    Screen.ParentDevice.SendError("-> Диагностика: W103");
                }
            }
            ArhViewThread = null;
        }
        #endregion
        #region void WorkPaperMove(State)
        /// <summary>
        /// One paper step. In live mode (TypeOfScreenData == 0) it scrolls once and shifts the pen
        /// anchors. In archive mode, with UpBtn set it reads frames forward up to DTUpBorder, draws
        /// them and scrolls forward; with DownBtn set it reads backward to the far edge and scrolls
        /// back. Archive steps wait until the history fill is done. Everything runs under
        /// lock(this), and only while Graphic.OkReady is true.
        /// </summary>
        private void WorkPaperMove(object state)
        {
			// Live paper waits until WorkAddVal has placed the pens.
			if (FirstLine) return;
			bool NeedToRefresh = false, DPenLast = false;
            int k, f;
            System.TimeSpan CurSpan; long TSLong;
            DB.PenData DBData = null;
            lock (this)
            {
				if (Screen.Graphic.OkReady)
				{
					// NeedToRefresh forces the first frame of this call to be drawn for every pen
					// and re-read for every discrete pen, even when its value matches LastPoint.
					NeedToRefresh = true; DPenLast = false;
					try
					{
						// Tells StopThreads that a step is in progress; after disposing the timer,
						// StopThreads waits for this flag to turn false.
						ThreadPMoveRunning = true;

						#region Стрелка Вкл+Arh	+ Жовтий квадратик
						if (Screen.ParentDevice.TypeOfScreenData == 0)
						{
							// A callback that got the lock after StopThreads disposed the timer
							// returns here instead of drawing.
							if(PMoveThread == null) {ThreadPMoveRunning = false; return;}
							PaperMoveDown(true);
							// ArhPos tracks how far the paper has moved while the history fill
							// runs. Each yold1 follows the paper one pixel toward BPBorder, so the
							// fill's next segment starts from the moved point. Beyond 1024 neither
							// one changes.
							if (ArhPos < 1024)
							{
								ArhPos++;
								foreach (PenClass Pen in Screen.Pen)
								{
									if (Align == gAlign.Vertical) 
                                        Pen.yold1++; 
                                    else 
                                        Pen.yold1--;
								}
							}
						}
						#endregion
						#region ArhView - движение бумаги
                        else if ((RedrawThread == null) || LitleMoveAfterShowArh)
                        {
                            #region UP
                            // Forward archive step. A normal press runs one iteration; right after
                            // a history fill it runs six in a row.
                            if (Screen.UpBtn || LitleMoveAfterShowArh)
						    {
							    int i = 1;
							    if (LitleMoveAfterShowArh) i = 6;
							    for (; i != 0; i--)
							    {
								    DownMoveFlag = false; 
							    k = 0; f = 0; TSLong = 0; DBData = null;
                                
                                if (ArhViewThread == null) break;
								// A new block is read when the current one is used up or the
								// direction has just changed. On a change the database is
								// positioned at DTUpBorder and every pen restarts its trace.
								// GetBlock(1000) reads up to 1000 frames forward, and a failed
								// read leaves an empty list.
								if (Screen.DataIndex >= Screen.TmpArray.Count || !UpMoveFlag)
								{
									if (!UpMoveFlag)
									{
										Screen.ParentDevice.DataBase.SetIndex(DTUpBorder, -1);
                                        foreach (PenClass Pen in Screen.Pen)
                                            Pen.FirstPoint = true;
									}
                                    if (!Screen.ParentDevice.DataBase.GetBlock(1000, out Screen.TmpArray))
                                        Screen.TmpArray.Clear();

									Screen.DataIndex = 0;
								}
								// An empty block sets f to the pen count, which later clears UpBtn
								// and stops the forward motion.
								if (Screen.TmpArray.Count == 0)
									f = Screen.Pen.Count;

                                // Consumes, in order, every frame up to the entry-edge time. Only
                                // the first frame consumed in this call is drawn unconditionally;
                                // later ones are drawn only when a pen's value changed.
                                if ((Screen.TmpArray.Count > 0) && (Screen.DataIndex >= 0) && (Screen.DataIndex < Screen.TmpArray.Count))
                                    if (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).Date_Time <= DTUpBorder)
                                    {
                                        while (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).Date_Time <= DTUpBorder)
                                        {
                                            k = 0; f = 0;
                                            #region Перья

                                            foreach (PenClass Pen in Screen.Pen)
                                            {
                                                if (!ThreadRunning) break;
                                                if (Pen.GMode == 1)
                                                {
                                                    // PenDataMass holds one entry per table column, and
                                                    // Pen.IndexTBL selects this pen's. A frame with a
                                                    // non-zero Error breaks the trace: the next good
                                                    // value starts a new trace instead of connecting.
                                                    DBData = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[Pen.IndexTBL];
                                                    if (DBData.Error != 0) 
                                                        Pen.FirstPoint = true;
                                                    else
                                                        if ((Pen.LastPoint != DBData.Value) || (NeedToRefresh))
                                                        {
                                                            try
                                                            {
                                                                // Value to pixel: x1 = (Value - MinValScale) /
                                                                // ValueOnPixel counted from LPBorder, mirrored from
                                                                // RPBorder in Horizontal mode, then clamped to
                                                                // LPBorder + 1 .. RPBorder - 1. Example: a range of
                                                                // 0..100 over 500 pixels gives 0.2 per pixel, so 50
                                                                // lands 250 pixels in. If ValueOnPixel is not
                                                                // positive, x1 keeps its previous value; on an
                                                                // exception it falls back to LPBorder + 1.
                                                                if (Screen.Graphic.Scale == 0) MinValScale = Pen.MinVal;
                                                                if (Pen.ValueOnPixel > 0)
                                                                    if (Align == gAlign.Vertical)
                                                                        Pen.x1 = (int)((DBData.Value - MinValScale) / (Pen.ValueOnPixel)) + LPBorder;
                                                                    else
                                                                        Pen.x1 = RPBorder - (int)((DBData.Value - MinValScale) / (Pen.ValueOnPixel));
                                                                if (Pen.x1 <= LPBorder)
                                                                    Pen.x1 = LPBorder + 1;
                                                                if (Pen.x1 >= RPBorder)
                                                                    Pen.x1 = RPBorder - 1;
                                                                Pen.LastPoint = DBData.Value;
                                                            }
                                                            catch
                                                            {
                                                                Pen.x1 = LPBorder + 1;
                                                            }
                                                            // Start of a trace: no line is drawn. The anchor
                                                            // goes on the row that matches the frame's age
                                                            // behind DTUpBorder; for example, a frame 2 s old at
                                                            // 250 ms per pixel lands 8 rows in from TPBorder. A
                                                            // non-positive age uses the first row, and an anchor
                                                            // past the far band is pulled back to it.
                                                            if (Pen.FirstPoint)
                                                            {
                                                                Pen.xold1 = Pen.x1;
                                                                CurSpan = DTUpBorder.Subtract(((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).Date_Time);
                                                                TSLong = (long)Math.Floor(CurSpan.TotalMilliseconds / Time_OnPix.TotalMilliseconds);
                                                                if (TSLong <= 0)							// Для того, чтобы не вышли за край при обратном ходе ленты
                                                                    Pen.yold1 = TPBorder + (1 - (int)Align * 2);
                                                                else
                                                                {
                                                                    TSLong = TPBorder + TSLong * (1 - (int)Align * 2);
                                                                    if (((Align == gAlign.Vertical) && (TSLong > (BPBorder - BotLineWidth))) || ((Align == gAlign.Horizontal) && (TSLong < (BPBorder + BotLineWidth))))
                                                                        Pen.yold1 = BPBorder - BotLineWidth * (1 - (int)Align * 2);
                                                                    else
                                                                        Pen.yold1 = (int)TSLong;
                                                                }
                                                                Pen.FirstPoint = false;
                                                            }
                                                            else
                                                            {
                                                                // Connects the previous point to this value on the
                                                                // entry row.
                                                                DrawPenVal(k, TPBorder);
                                                            }
                                                        }
                                                }
                                                else
                                                    f++;
                                                // k is the pen's position in Screen.Pen, the index
                                                // DrawPenVal expects. f counts the pens in the
                                                // current frame that are not in graphic mode.
                                                k++;
                                            }
                                            #endregion

                                            #region Дискреты
                                            if (Screen.Graphic.DiskrEnable == 1)
                                            {
                                                // Discrete pens take their state from a setpoint
                                                // bit, a trend bit, the error code or an event bit;
                                                // when several apply, the last one checked wins.
                                                // Once a discrete pen reads true it is not re-read
                                                // for later frames of this call, so a state that was
                                                // set anywhere in the step is kept.
                                                foreach (DPenClass Pen in Screen.DPen)
                                                {
                                                    if ((!Pen.LastPoint) || (NeedToRefresh))
                                                    {
                                                        DPenLast = false;
                                                        if (Pen.Pen != null)
                                                        {
                                                            DBData = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[Pen.Pen.IndexTBL];
                                                            // Setpoint and trend indexes are 1-based bit
                                                            // numbers, so Index 1 tests bit 0.
                                                            if (Pen.Ust != null)
                                                                DPenLast = ((DBData.Ust & (1 << (Pen.Ust.Index - 1))) > 0);
                                                            if (Pen.Trend != null)
                                                                DPenLast = ((DBData.Trend & (1 << (Pen.Trend.Index - 1))) > 0);
                                                            if (Pen.Error)
                                                                DPenLast = DBData.Error != 0;
                                                        }
                                                        if (Pen.Event != null)
                                                        {
                                                            // Event bits are packed eight per byte: byte (Index
                                                            // - 1) >> 3, bit (Index - 1) mod 8. Example: Index
                                                            // 11 reads byte 1, bit 2. An event beyond the stored
                                                            // array leaves the earlier result. k is reused here
                                                            // and reset at the next frame.
                                                            k = (byte)((Pen.Event.Index - 1) >> 3);
                                                            if (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).DataEvntMass.Length > k)
                                                                DPenLast = (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).DataEvntMass[k] & (1 << (Pen.Event.Index - 1 - (k << 3)))) > 0;
                                                        }
                                                        Pen.LastPoint = DPenLast;
                                                    }
                                                }
                                            }
                                            #endregion
                                            NeedToRefresh = false;

                                            // Moves to the next frame. The loop ends at the
                                            // block's end, where the next call fetches another
                                            // block, or when the archive thread is being stopped.
                                            Screen.DataIndex++;
                                            if (Screen.DataIndex >= Screen.TmpArray.Count || ArhViewThread == null) break;
                                        }
                                    }

                                if (Screen.Graphic.DiskrEnable == 1)
                                {
                                    foreach (DPenClass Pen in Screen.DPen)
                                    {
                                        // The discrete form receives the final state of each
                                        // discrete pen for this forward step.
                                        MainForm.MForm.DiskretF.ReFreshDPen(Pen, true, Pen.LastPoint); 
                                    }
                                }

                                // If no pen could be drawn (empty data, or no pen in graphic
                                // mode), the forward request is cleared instead of scrolling.
                                // Otherwise the paper moves one pixel and each anchor follows it,
                                // stopping 4 pixels before the far edge.
                                if (f >= Screen.Pen.Count)
                                {
                                    Screen.UpBtn = false;
                                }
                                else
                                {
                                    PaperMoveDown(false);
                                    foreach (PenClass Pen in Screen.Pen)
                                    {
                                        if (Align == gAlign.Vertical)
                                        {
                                            if (Pen.yold1 < (BPBorder - 4)) Pen.yold1++;
                                        }
                                        else
                                        {
                                            if (Pen.yold1 > (BPBorder + 4)) Pen.yold1--;
                                        }
                                    }
                                }
                                // Marks the direction, so the next forward step continues from the
                                // current block position without repositioning.
                                UpMoveFlag = true;
						    }

                            // The six-iteration burst runs only once per history fill.
                            LitleMoveAfterShowArh = false;
						    }
                            #endregion
                            #region DOWN
                            else if (Screen.DownBtn)
						    {
							    // Backward archive step, the mirror of the forward one. The
							    // reference time is the far edge plus seven pixels' worth of time.
							    // Blocks are read backward with GetBlock(-1000) and consumed from
							    // their newest frame down to that reference.
							    UpMoveFlag = false;
							    k = 0; f = 0; TSLong = 0; DBData = null;

                                if ((Screen.DataIndex < 0) || (!DownMoveFlag))
                                {
                                    if (!DownMoveFlag)
                                    {
                                        Screen.ParentDevice.DataBase.SetIndex(DTBotBorder.Add(TimeSpan.FromSeconds((double)(Time_OnPix.TotalSeconds * 7))), -1);
                                        foreach (PenClass Pen in Screen.Pen) Pen.FirstPoint = true;
                                    }

                                    if (!Screen.ParentDevice.DataBase.GetBlock((-1) * 1000, out Screen.TmpArray))
                                        Screen.TmpArray.Clear();

                                    // When reading backward, the block's newest frame is at the
                                    // end of the list, so consumption starts there. An empty list
                                    // leaves the index at 0.
                                    Screen.DataIndex = Screen.TmpArray.Count - 1;
                                    if (Screen.DataIndex < 0) Screen.DataIndex = 0;
								}
								if (Screen.TmpArray.Count == 0)
									f = Screen.Pen.Count;

                                if ((Screen.TmpArray.Count > 0) && (Screen.DataIndex >= 0) && (Screen.DataIndex < Screen.TmpArray.Count))
                                    if (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).Date_Time >= DTBotBorder.Add(TimeSpan.FromSeconds((double)(Time_OnPix.TotalSeconds * 7))))
                                    {
                                        while (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).Date_Time >= DTBotBorder.Add(TimeSpan.FromSeconds((double)(Time_OnPix.TotalSeconds * 7))))
                                        {
                                            #region Перья
                                            k = 0; f = 0;
                                            foreach (PenClass Pen in Screen.Pen)
                                            {
                                                if (!ThreadRunning) break;
                                                if (Pen.GMode == 1)
                                                {
                                                    DBData = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[Pen.IndexTBL];
                                                    if (DBData.Error != 0) 
                                                    {
                                                        Pen.FirstPoint = true;
                                                    }
                                                    else
                                                        if ((Pen.LastPoint != DBData.Value) || (NeedToRefresh))
                                                        {
                                                            try
                                                            {
                                                                if (Screen.Graphic.Scale == 0) MinValScale = Pen.MinVal;
                                                                if (Pen.ValueOnPixel > 0)
                                                                    if (Align == gAlign.Vertical)
                                                                        Pen.x1 = (int)((DBData.Value - MinValScale) / (Pen.ValueOnPixel)) + LPBorder;
                                                                    else
                                                                        Pen.x1 = RPBorder - (int)((DBData.Value - MinValScale) / (Pen.ValueOnPixel));
                                                                if (Pen.x1 <= LPBorder)
                                                                    Pen.x1 = LPBorder + 1;
                                                                if (Pen.x1 >= RPBorder)
                                                                    Pen.x1 = RPBorder - 1;
                                                                Pen.LastPoint = DBData.Value;
                                                            }
                                                            catch
                                                            {
                                                                Pen.x1 = LPBorder + 1;
                                                            }
                                                            if (Pen.FirstPoint)
                                                            {
                                                                Pen.xold1 = Pen.x1;
                                                                // Start of a trace near the far end. The anchor sits
                                                                // BotLineWidth + 2 pixels inside BPBorder, plus one
                                                                // row for each Time_OnPix by which the frame is
                                                                // newer than the reference, and is kept at least 4
                                                                // pixels from TPBorder.
                                                                CurSpan = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).Date_Time.Subtract(DTBotBorder.Add(TimeSpan.FromSeconds((double)(Time_OnPix.TotalSeconds * 7))));
                                                                TSLong = (long)Math.Floor(CurSpan.TotalMilliseconds / Time_OnPix.TotalMilliseconds);
                                                                if (TSLong <= 0)							// Для того, чтобы не вышли за край при обратном ходе ленты
                                                                    Pen.yold1 = BPBorder - (BotLineWidth + 2) * (1 - (int)Align * 2);
                                                                else
                                                                {
                                                                    TSLong = BPBorder - (BotLineWidth + 2 + TSLong) * (1 - (int)Align * 2);
                                                                    if (((Align == gAlign.Vertical) && (TSLong < (TPBorder + 4))) || ((Align == gAlign.Horizontal) && (TSLong > (TPBorder - 4))))
                                                                        Pen.yold1 = TPBorder + 4 * (1 - (int)Align * 2);
                                                                    else
                                                                        Pen.yold1 = (int)TSLong;
                                                                }
                                                                Pen.FirstPoint = false;
                                                            }
                                                            else
                                                            {
                                                                // Backward steps draw on the row BotLineWidth + 2
                                                                // (9) pixels inside the far edge, where PaperMoveUp
                                                                // exposes new paper.
                                                                DrawPenVal(k, BPBorder - (BotLineWidth + 2) * (1 - (int)Align * 2));
                                                            }
                                                        }
                                                }
                                                else
                                                    f++;
                                                k++;
                                            }
                                            #endregion
                                            #region Дискреты
                                            if (Screen.Graphic.DiskrEnable == 1)
                                            {
                                                foreach (DPenClass Pen in Screen.DPen)
                                                {
                                                    if ((!Pen.LastPoint) || (NeedToRefresh))
                                                    {
                                                        DPenLast = false;
                                                        if (Pen.Pen != null)
                                                        {
                                                            DBData = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[Pen.Pen.IndexTBL];
                                                            if (Pen.Ust != null)
                                                                DPenLast = ((DBData.Ust & (1 << (Pen.Ust.Index - 1))) > 0);
                                                            if (Pen.Trend != null)
                                                                DPenLast = ((DBData.Trend & (1 << (Pen.Trend.Index - 1))) > 0);
                                                            if (Pen.Error)
                                                                DPenLast = DBData.Error != 0;
                                                        }
                                                        if (Pen.Event != null)
                                                        {
                                                            k = (byte)((Pen.Event.Index - 1) >> 3);
                                                            if (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).DataEvntMass.Length > k)
                                                                DPenLast = (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).DataEvntMass[k] & (1 << (Pen.Event.Index - 1 - (k << 3)))) > 0;
                                                        }
                                                        Pen.LastPoint = DPenLast;
                                                    }
                                                }
                                            }
                                            #endregion
                                            NeedToRefresh = false;

                                            // Moves to the next older frame. Once the index drops
                                            // below 0, the next call reads another block backward.
                                            Screen.DataIndex--;
                                            if (Screen.DataIndex < 0 || ArhViewThread == null) break;
                                        }
                                    }

                                if (Screen.Graphic.DiskrEnable == 1)
                                {
                                    foreach (DPenClass Pen in Screen.DPen)
                                    {
                                        MainForm.MForm.DiskretF.ReFreshDPen(Pen, false, Pen.LastPoint); 
                                    }
                                }

							    // As in the forward step, having no drawable pens clears DownBtn.
							    // Otherwise the paper moves one pixel back and the anchors follow
							    // toward TPBorder, stopping 4 pixels short of it.
							    if (f >= Screen.Pen.Count)
							    {
								    Screen.DownBtn = false;
							    }
							    else
							    {
								    PaperMoveUp();
                                    foreach (PenClass Pen in Screen.Pen)
                                    {
                                        if (Align == gAlign.Vertical)
                                        {
                                            if (Pen.yold1 > (TPBorder + 4)) Pen.yold1--;
                                        }
                                        else
                                        {
                                            if (Pen.yold1 < (TPBorder - 4)) Pen.yold1++;
                                        }
                                    }
							    }
							    DownMoveFlag = true;
						    }
						    else
						    {
							    // With no button set, both direction flags are cleared, so the
							    // next step in either direction repositions the database.
							    UpMoveFlag = false;
							    DownMoveFlag = false;
						    }
                            #endregion
                        }
						#endregion

						// Clearing the flag lets StopThreads proceed.
						ThreadPMoveRunning = false;
					}
					catch
					{
						// Any exception in a step is reported as diagnostic W101.
						Screen.ParentDevice.SendError("-> Диагностика: W101");
					}
				}
            }
        }
        #endregion
        #region void WorkAddVal(State)

        /// <summary>
        /// Live value timer, run every ValueRefreshReqestPeriod ms. Under lock(this) it applies
        /// pending speed and scale changes, redraws changed setpoint ticks, converts each pen's
        /// current value to a pixel, and draws that pen's entry-row segment and marker. The first
        /// pass places the pens and clears FirstLine, which releases WorkPaperMove and RedrawWork.
        /// Stage records progress, so an exception is reported as W102 with the last stage reached.
        /// </summary>
        private void WorkAddVal(object state)
        {
            string Stage = "0";
            try
            {
				int b = 0;

                // Archive mode has no live values. FirstLine is cleared so the other workers are
                // not held back.
                if (Screen.ParentDevice.TypeOfScreenData != 0)
                {
                    FirstLine = false;
                    return;
                }
                lock (this)
                {
                    // As with the scroll timer, a callback that runs after StopThreads disposed
                    // this timer returns at once.
                    if(SetPointThread == null) { FirstLine = false; return; }
                    ThreadSetPointRunning = true;

                    Stage = "1";
                    if (Screen.Graphic.PaperSpeed_new)
                    {
                        Stage = "2";
                        Screen.Graphic.PaperSpeed_new = false;
                        // A speed change retimes the scroll timer to the new pixel period and
                        // recomputes the time spans. It also draws a full-width line across the
                        // entry edge to mark the change.
                        PMoveThread.Change(0, Pspeed[Screen.Graphic.PaperSpeed]);
                        Time_OnPix = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed]);
						if (Align == gAlign.Vertical) 
							Time_OnScreen = TimeSpan.FromMilliseconds((BPBorder - TPBorder - 2) * Pspeed[Screen.Graphic.PaperSpeed]); 
						else 
							Time_OnScreen = TimeSpan.FromMilliseconds((TPBorder - BPBorder - 1) * Pspeed[Screen.Graphic.PaperSpeed]);
						
                        Graphik.DrawLine(UniPen, LPBorder, TPBorder, RPBorder, TPBorder, (int)Align);
                    }
                    Stage = "3";
                    for (int i = 0; i < Screen.Pen.Count; i++)
                    {
                        Stage = "4";
                        // A changed range for this pen triggers a rescale. With a common scale,
                        // every pen gets the range spanning all pens, and all their setpoints are
                        // flagged for redraw. With Scale == 0 only this pen is rescaled. Any other
                        // Scale value just clears the flags.
                        if (((PenClass)Screen.Pen[i]).grafMaxVal_new || ((PenClass)Screen.Pen[i]).grafMinVal_new)
                        {
                            double MinVal = 0, MaxVal = 0;
                            if ((Screen.Graphic.Scale == 1) && (Screen.Pen.Count > 0))
                            {
                                MinVal = ((PenClass)Screen.Pen[0]).MinVal; MaxVal = ((PenClass)Screen.Pen[0]).MaxVal;
                                for (int j = 1; j < Screen.Pen.Count; j++)
                                {
                                    if (MinVal > ((PenClass)Screen.Pen[j]).MinVal) MinVal = ((PenClass)Screen.Pen[j]).MinVal;
                                    if (MaxVal < ((PenClass)Screen.Pen[j]).MaxVal) MaxVal = ((PenClass)Screen.Pen[j]).MaxVal;
                                }
                                MinValScale = MinVal;
                                for (int j = 0; j < Screen.Pen.Count; j++)
                                {
                                    ((PenClass)Screen.Pen[j]).ValueOnPixel = (float)((MaxVal - MinVal) / (RPBorder - LPBorder + 1));
                                    for (int k = 0; k < ((PenClass)Screen.Pen[j]).Ust.Count; k++)
                                        ((PenClass.UstClass)((PenClass)Screen.Pen[j]).Ust[k]).grafValue_new = true;
                                }
                            }
                            if (Screen.Graphic.Scale == 0)
                            {
                                ((PenClass)Screen.Pen[i]).ValueOnPixel = (float)((((PenClass)Screen.Pen[i]).MaxVal - ((PenClass)Screen.Pen[i]).MinVal) / (RPBorder - LPBorder + 1));
                                for (int k = 0; k < ((PenClass)Screen.Pen[i]).Ust.Count; k++)
                                    ((PenClass.UstClass)((PenClass)Screen.Pen[i]).Ust[k]).grafValue_new = true;
                            }
                            ((PenClass)Screen.Pen[i]).grafMaxVal_new = false;
                            ((PenClass)Screen.Pen[i]).grafMinVal_new = false;
                        }
                        Stage = "5";
                        // Setpoint ticks at the entry edge. A changed tick is first erased by
                        // redrawing its three strokes in the paper colour at the old position. For
                        // a non-zero Type it is then redrawn at the new position: a centre stroke
                        // in the pen colour, plus a side stroke 2 pixels to one side, red for Type
                        // 1 and blue otherwise, with the side flipped in Horizontal mode.
                        if (Screen.Graphic.UstEnable == 1)
                        {
                            for (int k = 0; k < ((PenClass)Screen.Pen[i]).Ust.Count; k++)
                            {
                                PenClass.UstClass UstPoint = ((PenClass.UstClass)((PenClass)Screen.Pen[i]).Ust[k]);
                                if (UstPoint.grafType_new || UstPoint.grafValue_new)
                                {
                                    UstPoint.grafType_new = false; UstPoint.grafValue_new = false;
                                    // Clamping the old position 4 pixels inside the plot band
                                    // keeps the erasing side strokes, 2 pixels off centre, inside
                                    // the band.
                                    if (UstPoint.x < (LPBorder + 4)) UstPoint.x = LPBorder + 4;
                                    if (UstPoint.x > (RPBorder - 4)) UstPoint.x = RPBorder - 4;
                                    UstPen.Color = PaperColor;
                                    Graphik.DrawLine(UstPen, UstPoint.x, TPBorder - (1 - (int)Align * 3), UstPoint.x, TPBorder + (1 - (int)Align * 3), (int)Align); 
                                    Graphik.DrawLine(UstPen, UstPoint.x - (2 - (int)Align * 4), TPBorder - (1 - (int)Align * 3), UstPoint.x - (2 - (int)Align * 4), TPBorder + (1 - (int)Align * 3), (int)Align);
                                    Graphik.DrawLine(UstPen, UstPoint.x + (2 - (int)Align * 4), TPBorder - (1 - (int)Align * 3), UstPoint.x + (2 - (int)Align * 4), TPBorder + (1 - (int)Align * 3), (int)Align);
                                    if (UstPoint.Type != 0)
                                    {
                                        try
                                        {
                                            if (Screen.Graphic.Scale == 0) MinValScale = ((PenClass)Screen.Pen[i]).MinVal;
                                            if (Align == gAlign.Vertical)
                                                UstPoint.x = LPBorder + (int)((UstPoint.Value - MinValScale) / ((PenClass)Screen.Pen[i]).ValueOnPixel);
                                            else
                                                UstPoint.x = RPBorder - (int)((UstPoint.Value - MinValScale) / ((PenClass)Screen.Pen[i]).ValueOnPixel);
                                            if (UstPoint.x < (LPBorder + 4)) UstPoint.x = LPBorder + 4;
                                            if (UstPoint.x > (RPBorder - 4)) UstPoint.x = RPBorder - 4;
                                        }
                                        catch
                                        {
                                            // A conversion failure puts the tick at LPBorder.
                                            UstPoint.x = LPBorder;
                                        }
                                        UstPen.Color = ((PenClass)Screen.Pen[i]).wPen.Color;
                                        Graphik.DrawLine(UstPen, UstPoint.x, TPBorder - (1 - (int)Align * 3), UstPoint.x, TPBorder + (1 - (int)Align * 3), (int)Align);
                                        if (UstPoint.Type == 1)
                                        {
                                            UstPen.Color = System.Drawing.Color.Red;
                                            Graphik.DrawLine(UstPen, UstPoint.x - (2 - (int)Align * 4), TPBorder - (1 - (int)Align * 3), UstPoint.x - (2 - (int)Align * 4), TPBorder + (1 - (int)Align * 3), (int)Align);
                                        }
                                        else
                                        {
                                            UstPen.Color = System.Drawing.Color.Blue;
                                            Graphik.DrawLine(UstPen, UstPoint.x + (2 - (int)Align * 4), TPBorder - (1 - (int)Align * 3), UstPoint.x + (2 - (int)Align * 4), TPBorder + (1 - (int)Align * 3), (int)Align);
                                        }
                                    }
                                }
                            }
                        }
                        Stage = "6";
                        // Pens in graphic mode are updated on every tick; on the first pass every
                        // pen is updated.
                        if ((((PenClass)Screen.Pen[i]).GMode == 1) || FirstLine)
                        {
                            Stage = "7";
                            // Value_new marks a fresh cValue. The flag is cleared only after a
                            // successful conversion, so a failed one is retried on the next tick.
                            if (((PenClass)Screen.Pen[i]).Value_new)
                            {
                                try
                                {
                                    if (Screen.Graphic.Scale == 0) MinValScale = ((PenClass)Screen.Pen[i]).MinVal;
                                    if (((PenClass)Screen.Pen[i]).ValueOnPixel > 0)
                                        if (Align == gAlign.Vertical)
                                            ((PenClass)Screen.Pen[i]).x = (int)((((PenClass)Screen.Pen[i]).cValue - MinValScale) / (((PenClass)Screen.Pen[i]).ValueOnPixel)) + LPBorder;
                                        else
                                            ((PenClass)Screen.Pen[i]).x = RPBorder - (int)((((PenClass)Screen.Pen[i]).cValue - MinValScale) / (((PenClass)Screen.Pen[i]).ValueOnPixel));
                                    if (((PenClass)Screen.Pen[i]).x <= LPBorder)
                                        ((PenClass)Screen.Pen[i]).x = LPBorder + 1;
                                    if (((PenClass)Screen.Pen[i]).x >= RPBorder)
                                        ((PenClass)Screen.Pen[i]).x = RPBorder - 1;
                                    ((PenClass)Screen.Pen[i]).Value_new = false;
                                }
                                catch
                                {
                                    ((PenClass)Screen.Pen[i]).x = LPBorder + 1;
                                }
                            }
                            Stage = "8";
                            // Drawing happens only when the pixel changed, which keeps redundant
                            // draws off the entry row. The first pass always draws.
                            if ((((PenClass)Screen.Pen[i]).x != ((PenClass)Screen.Pen[i]).xold) || FirstLine)
                            {
                                // First pass: the live and archive start points both become the
                                // current x. The archive anchor row is offset from TPBorder by the
                                // same width-dependent amount DrawPenVal uses for its row.
                                if (FirstLine)
                                {
                                    ((PenClass)Screen.Pen[i]).xold1 = ((PenClass)Screen.Pen[i]).xold = ((PenClass)Screen.Pen[i]).x;
                                    switch (((PenClass)Screen.Pen[i]).width)
                                    {
                                        case 2: b = 1; break;
                                        case 3: b = 2; break;
                                        case 4: b = 2; break;
                                        case 5: b = 3; break;
                                        case 6: b = 7; break;
                                        case 7: b = 8; break;
                                        case 8: b = PerfHeight; break;
                                        case 9: b = PerfHeight; break;
                                        default: b = 0; break;
                                    }
                                    ((PenClass)Screen.Pen[i]).yold1 = TPBorder + b * (1 - (int)Align * 2);
                                }
                                Stage = "9";
                                DrawPenVal(i, false);
                            }
                            Stage = "10";
                        }
                    }
					// FirstLine is cleared here, inside the lock and after all pens are placed;
					// this is what lets scrolling and the history fill begin.
					FirstLine = false;
				}
                Stage = "11";
                // Discrete channels get their own value update, outside the lock.
                if (Screen.Graphic.DiskrEnable == 1)
                {
                    MainForm.MForm.DiskretF.WorkAddVal();
                }
                Stage = "12";
                ThreadSetPointRunning = false;
            }
            catch
            {
                Screen.ParentDevice.SendError("-> Диагностика: W102 - " + Stage); 
            }
        }
        #endregion
        #region void DrawPenVal(int i, bool DrawPenAnywhere)
        /// <summary>
        /// Draws the live segment for pen i on the entry row and moves its marker. The row is
        /// offset from TPBorder by a width-dependent amount: width 2 gives 1, width 5 gives 3,
        /// widths 8 and 9 give PerfHeight, and unlisted widths give 0. If x is unchanged, the start
        /// is one row further in, so a one-pixel stroke is still drawn. Callers may already hold
        /// lock(this); the monitor is re-entrant, so the nested lock does not block.
        /// </summary>
        private void DrawPenVal(int i, bool DrawPenAnywhere)
        {
            lock (this)
            {
                int YPos1 = 0, YPos = 0, PHl = 0, x;
                x = ((PenClass)Screen.Pen[i]).x;
                switch (((PenClass)Screen.Pen[i]).width)
                {
                    case 2: PHl = 1; break;
                    case 3: PHl = 2; break;
                    case 4: PHl = 2; break;
                    case 5: PHl = 3; break;
                    case 6: PHl = 7; break;
                    case 7: PHl = 8; break;
                    case 8: PHl = PerfHeight; break;
                    case 9: PHl = PerfHeight; break;
                    default: PHl = 0; break;
                }
                YPos = TPBorder + PHl * (1 - (int)Align * 2);
                if (((PenClass)Screen.Pen[i]).xold == x)
                    YPos1 = TPBorder + (1 + PHl) * (1 - (int)Align * 2);
                else
                    YPos1 = YPos;

                Graphik.DrawLine(((PenClass)Screen.Pen[i]).wPen, ((PenClass)Screen.Pen[i]).xold, YPos1, x, YPos, (int)Align);

                if (Screen.Graphic.PenEnable == 1)
                {
                    // The marker is redrawn only when the pen moved, on request, or on the first
                    // pass. It is erased at xold with the paper-coloured pen and drawn at x. Then
                    // every other pen whose marker lies within PerfHeight (10) pixels of the
                    // erased spot is redrawn, since the erase may have covered part of it.
                    if ((((PenClass)Screen.Pen[i]).xold != x) || (DrawPenAnywhere) || (FirstLine))
                    {
                        Graphik.DrawPen(ErasePen, ((PenClass)Screen.Pen[i]).xold, TPBorder - 3 * (1 - (int)Align * 2), 5, PenAreaHeight - 4, (byte)Align);
                        Graphik.DrawPen(((PenClass)Screen.Pen[i]).wPen, x, TPBorder - 3 * (1 - (int)Align * 2), 5, PenAreaHeight - 4, (byte)Align);

                        for (int j = 0; j < Screen.Pen.Count; j++)
                        {
                            if ((j != i) && (((PenClass)Screen.Pen[i]).xold < (((PenClass)Screen.Pen[j]).xold + PerfHeight)) && (((PenClass)Screen.Pen[i]).xold > (((PenClass)Screen.Pen[j]).xold - PerfHeight)))
                            {
                                Graphik.DrawPen(((PenClass)Screen.Pen[j]).wPen, ((PenClass)Screen.Pen[j]).x, TPBorder - 3 * (1 - (int)Align * 2), 5, PenAreaHeight - 4, (byte)Align);
                            }
                        }
                    }
                }
                ((PenClass)Screen.Pen[i]).xold = x;
            }
		}
        /// <summary>
        /// Draws an archive or history segment for pen i from its anchor (xold1, yold1) to (x1, Pos
        /// plus the width offset), then makes that point the new anchor. Rows outside the band from
        /// TPBorder to BotLineWidth short of the far edge are ignored. An anchor beyond TPBorder is
        /// pulled back to it, and a zero-length segment is stretched by one row so something is
        /// drawn.
        /// </summary>
        private void DrawPenVal(int i, int Pos)
        {
            if (Align == gAlign.Vertical) { if ((Pos < TPBorder) || (Pos > (BPBorder - BotLineWidth))) return; }
            else { if ((Pos > TPBorder) || (Pos < (BPBorder + BotLineWidth))) return; }
            lock (this)
            {
                int YPos1 = 0, YPos = 0, PHl = 0, x;
                x = ((PenClass)Screen.Pen[i]).x1;
                switch (((PenClass)Screen.Pen[i]).width)
                {
                    case 2: PHl = 1; break;
                    case 3: PHl = 2; break;
                    case 4: PHl = 2; break;
                    case 5: PHl = 3; break;
                    case 6: PHl = 7; break;
                    case 7: PHl = 8; break;
                    case 8: PHl = PerfHeight; break;
                    case 9: PHl = PerfHeight; break;
                    default: PHl = 0; break;
                }
                YPos = Pos + PHl * (1 - (int)Align * 2);
                YPos1 = ((PenClass)Screen.Pen[i]).yold1;
                if (Align == gAlign.Vertical) { if (YPos1 < TPBorder) YPos1 = TPBorder; }
                else { if (YPos1 > TPBorder) YPos1 = TPBorder; }
                if ((((PenClass)Screen.Pen[i]).xold1 == x) && (YPos1 == YPos))
                    YPos1 = YPos1 + 1 - (int)Align * 2;

                Graphik.DrawLine(((PenClass)Screen.Pen[i]).wPen, ((PenClass)Screen.Pen[i]).xold1, YPos1, x, YPos, (int)Align);
                ((PenClass)Screen.Pen[i]).xold1 = x; 
                ((PenClass)Screen.Pen[i]).yold1 = YPos;
            }
        }
        #endregion
        #region void FirstPaint()
        /// <summary>
        /// Lays out and draws the static paper: frame, borders, value scale, grid with time and
        /// date labels, perforation holes and setpoint lines. It also resets every pen and scroll
        /// counter to match. It must run after Graphik exists and before any worker starts, because
        /// the workers depend on the borders, ValueOnPixel, Time_OnPix and counters set here.
        /// Drawing exceptions are swallowed, and the final flag resets still run.
        /// </summary>
        private void FirstPaint(gAlign mode)
        {
            // Three nested one-pixel frames: UniPen, grey, UniPen. The grey pen is disposed right
            // after its only use.
            PenVALMETRA Pen1 = new PenVALMETRA(Color.Gray, 1);
			try
			{
				#region Делим область
				Graphik.DrawRectangle(UniPen, this.ClientRectangle);
				Graphik.DrawRectangle(Pen1, 1, 1, this.ClientRectangle.Width - 2, this.ClientRectangle.Height - 2);
				Pen1.Dispose();
				Pen1 = null;
				Graphik.DrawRectangle(UniPen, 2, 2, this.ClientRectangle.Width - 2 - 2, this.ClientRectangle.Height - 2 - 2);

                // Border example for Vertical mode with a 570 x 304 client, perforation on (25),
                // value labels on (20) and markers on (15): LBorder 3, LPBorder 28, RBorder 566,
                // RPBorder 541, TPBorder 38, BPBorder 300. Horizontal mode uses the height across
                // the paper and the width along it, giving RBorder 300, RPBorder 275, TPBorder 531
                // and BPBorder 3.
                if (mode == gAlign.Vertical)
                {
                    LBorder = 3;
                    LPBorder = LBorder + PerforateAreaWidth;
                    RBorder = this.ClientRectangle.Width - 1 - 3;
                    RPBorder = RBorder - PerforateAreaWidth;
                    TPBorder = 3 + TimeScaleArea + PenAreaHeight;
                    BPBorder = this.ClientRectangle.Height - 1 - 3;
                }
                else
                {
                    LBorder = 3;
                    LPBorder = LBorder + PerforateAreaWidth;
                    RBorder = this.ClientRectangle.Height - 1 - 3;
                    RPBorder = RBorder - PerforateAreaWidth;
                    TPBorder = this.ClientRectangle.Width - 1 - (3 + TimeScaleArea + PenAreaHeight);
                    BPBorder = 3;
                }
				#endregion
					
				#region Получаем MinVal, MaxVal
				double MinVal = 0, MaxVal = 0;
                // The common range over all pens is computed only when the scale labels are shown,
                // which Show enables for a common scale or a single pen. Otherwise MinVal and
                // MaxVal stay 0.
                if ((TimeScaleArea > 0) && (Screen.Pen.Count > 0))
                {
					MinVal = ((PenClass)Screen.Pen[0]).MinVal; MaxVal = ((PenClass)Screen.Pen[0]).MaxVal;
                        for (int i = 1; i < Screen.Pen.Count; i++)
                        {
                            if (MinVal > ((PenClass)Screen.Pen[i]).MinVal) MinVal = ((PenClass)Screen.Pen[i]).MinVal;
                            if (MaxVal < ((PenClass)Screen.Pen[i]).MaxVal) MaxVal = ((PenClass)Screen.Pen[i]).MaxVal;
                        }
                       
                        MinValScale = MinVal;
				}
				#endregion
				#region Вычисляем значения на пиксел
                // The band is RPBorder - LPBorder + 1 pixels across. Example: 541 - 28 + 1 = 514,
                // so a 0..100 range gives about 0.195 per pixel. With Scale == 0 each pen uses its
                // own range; otherwise all pens share the common one.
                for (int i = 0; i < Screen.Pen.Count; i++)
                    if (Screen.Graphic.Scale == 0)// Autonom
                    {
                        ((PenClass)Screen.Pen[i]).ValueOnPixel = (float)(((PenClass)Screen.Pen[i]).MaxVal - ((PenClass)Screen.Pen[i]).MinVal) / (RPBorder - LPBorder + 1);
                    }
                    else // TotalScale
                    {
                        ((PenClass)Screen.Pen[i]).ValueOnPixel = (float)(MaxVal - MinVal) / (RPBorder - LPBorder + 1);
                    }
				#endregion

				#region Устанавливаем SpeedBit, Дату и Время
				// Time spans for the new layout. Example: in Vertical mode, 300 - 38 - 2 = 260
				// rows at 250 ms give 65 s on screen.
				Time_OnPix = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed]);
						
				if (mode == gAlign.Vertical) 
					Time_OnScreen = TimeSpan.FromMilliseconds((BPBorder - TPBorder - 2) * Pspeed[Screen.Graphic.PaperSpeed]); 
				else 
					Time_OnScreen = TimeSpan.FromMilliseconds((TPBorder - BPBorder - 1) * Pspeed[Screen.Graphic.PaperSpeed]);
						
				// Both edge times start at TimeToShow. DTBotBorder then serves as the running
				// label time in the grid loop below and is set properly afterwards.
				DTBotBorder = DTUpBorder = Screen.TimeToShow;

				// The history fill starts at the entry row.
				ArhPos = 0;

				// With the label counters at 0, the initial grid labels its first line at the
				// entry edge.
				DateTimePixCounter_ = DateTimePixCounter = 0;
				#endregion

                #region Scale
                GridXcoord.Clear();
                GridXcoord.TrimToSize();
                double GridStepD = 0;
                bool IsEven = false;
                // Scale divisions: N elements split the band into N equal parts with N - 1 inner
                // lines, and an even N also gets a centre tick and a middle label. Example: N = 4
                // over 513 pixels steps 128.25, giving 156.25, 284.5 and 412.75 from LPBorder 28.
                // Math.Round rounds halves to even, so the lines land at 156, 284 and 413. N = 0
                // draws none.
                if (Screen.Graphic.ShkalaNumElements > 0)
                {
                    GridStepD = (double)(RPBorder - LPBorder) / Screen.Graphic.ShkalaNumElements;
                    if ((Screen.Graphic.ShkalaNumElements & 1) == 0) IsEven = true;
                }
                for (int i = 1; i < Screen.Graphic.ShkalaNumElements; i++)
                {
                    GridXcoord.Add((double)(LPBorder + GridStepD * i));
                }
                #endregion
                #region Grid
                if (Screen.Graphic.GridEnable == 1)
                {
					// The band edges are drawn 3 pixels wide, just outside the plot band. The pen
					// returns to width 1 for the division lines.
					GridPen.Width=3;
					Graphik.DrawLine(GridPen, LPBorder - 1, TPBorder - (1 - (int)mode * 3), LPBorder - 1, BPBorder, (int)mode);
					Graphik.DrawLine(GridPen, RPBorder + 1, TPBorder - (1 - (int)mode * 3), RPBorder + 1, BPBorder, (int)mode);
						GridPen.Width=1;
						foreach (double X in GridXcoord)
                            Graphik.DrawLine(GridPen, (int)Math.Round(X), TPBorder - (1 - (int)mode * 2), (int)Math.Round(X), BPBorder - (int)mode, (int)mode);
                }
                #endregion
                #region TimeScale
                // Value scale above the pen area: a base line, thick end ticks, an optional centre
                // tick, the min, max and middle values rounded to 5 decimals, and short division
                // ticks.
                if (TimeScaleArea > 0)
                {
                    #region TimeScaleLines + StepScale
                    Graphik.DrawLine(GridPen, LPBorder, TPBorder - (PenAreaHeight + PerfHeight) * (1 - (int)mode * 2), RPBorder, TPBorder - (PenAreaHeight + PerfHeight) * (1 - (int)mode * 2), (int)mode);
						GridPen.Width=3;
					Graphik.DrawLine(GridPen, LPBorder - 1, TPBorder - (PenAreaHeight + PerfHeight + (int)mode) * (1 - (int)mode * 2), LPBorder - 1, TPBorder - (PenAreaHeight + 2) * (1 - (int)mode * 2), (int)mode);
					Graphik.DrawLine(GridPen, RPBorder + 1, TPBorder - (PenAreaHeight + PerfHeight + (int)mode) * (1 - (int)mode * 2), RPBorder + 1, TPBorder - (PenAreaHeight + 2) * (1 - (int)mode * 2), (int)mode);
                    if (IsEven)
                        Graphik.DrawLine(GridPen, LPBorder + (RPBorder - LPBorder) / 2, TPBorder - (PenAreaHeight + PerfHeight) * (1 - (int)mode * 2), LPBorder + (RPBorder - LPBorder) / 2, TPBorder - (PenAreaHeight + 2) * (1 - (int)mode * 2), (int)mode);
						GridPen.Width=1;
					string StrMaxVal = Math.Round(MaxVal, 5).ToString(), StrMinVal = Math.Round(MinVal, 5).ToString(), StrSecVal = Math.Round(MinVal + (MaxVal - MinVal) / 2, 5).ToString();
					// Text widths are estimated at 5 pixels per character, to centre the middle
					// label and to right-align the end label. In Horizontal mode values grow
					// toward LPBorder, so the max label goes at LPBorder and the min label at the
					// RPBorder end.
					int X1 = StrSecVal.Length * 5 / 2;
					if (mode == gAlign.Vertical)
					{
						int X2 = StrMaxVal.Length * 5;
						TFont.Angle = 0;
						Graphik.DrawString(StrMinVal, TFont, FontColor, new Rectangle(LPBorder, TPBorder - (PenAreaHeight + 2 + TimeScaleArea), PerfStep, 20));
						Graphik.DrawString(StrMaxVal, TFont, FontColor, new Rectangle(RPBorder - X2, TPBorder - (PenAreaHeight + 2 + TimeScaleArea), 20 + PerforateAreaWidth, 20));
						if (IsEven) Graphik.DrawString(StrSecVal, TFont, FontColor, new Rectangle(LPBorder + (RPBorder - LPBorder) / 2 - X1, TPBorder - (PenAreaHeight + 2 + TimeScaleArea), PerfStep, 20));
					}
					else
					{
						int Y2 = StrMinVal.Length * 5;
						TFont.Angle = 270;
						Graphik.DrawString(StrMaxVal, TFont, FontColor, new Rectangle(TPBorder + (PenAreaHeight + 3 + TimeScaleArea), LPBorder, PerfStep, 20));
						Graphik.DrawString(StrMinVal, TFont, FontColor, new Rectangle(TPBorder + (PenAreaHeight + 3 + TimeScaleArea), RPBorder - Y2, 20 + PerforateAreaWidth, 20));
						if (IsEven) Graphik.DrawString(StrSecVal, TFont, FontColor, new Rectangle(TPBorder + (PenAreaHeight + 3 + TimeScaleArea), LPBorder + (RPBorder - LPBorder) / 2 - X1, PerfStep, 20));
					}
					foreach (double X in GridXcoord)  Graphik.DrawLine(GridPen, (int)Math.Round(X), TPBorder - (PenAreaHeight + PerfHeight) * (1 - (int)mode * 2), (int)Math.Round(X), TPBorder - (PenAreaHeight + 4) * (1 - (int)mode * 2), (int)mode);
                    #endregion
                }
                #endregion

                // Sets the grid spacing in pixels and derives the label spacing from it.
                // GridYstartCoord_ gets a starting value here, which the grid loop below replaces
                // when the grid is shown.
                GridStep = Screen.Graphic.GridStep * 4;
                DateTimeStep_ = 0;
                while (DateTimeStep_ < MinDateTimeStep) DateTimeStep_ += GridStep;
				GridYstartCoord = 0;
				GridYstartCoord_ = 16;
                #region BorderLines + Time && AlterNative TMPRO AND GRID
				if (Screen.Graphic.GridEnable == 1)
                {
					// Initial grid, drawn from the entry edge toward the far edge. TimeCounter
					// labels each line where it is 0; it steps by GridStep and resets at
					// MinDateTimeStep, so with GridStep 40 every second line is labelled. Each
					// label shows its row's time, counted back GridStep pixel-durations per line
					// from DTUpBorder. Lines within PerfWidth of the far edge get no label.
					int TimeCounter = DateTimePixCounter;
                                
					if (mode == gAlign.Vertical)
					{
						for (int i = TPBorder; i < (BPBorder - 1); i += GridStep)
						{
							Graphik.DrawLine(GridPen, LPBorder, i, RPBorder, i, (int)mode);
							// After the loop, this holds the distance from the last grid line to
							// the far edge, and DateTimePixCounter_ holds that of the last label.
							// Together they seed the far-edge counters for reverse scrolling.
							GridYstartCoord_ = BPBorder - 2 - i;

							if ((TimeCounter == 0) && (GridYstartCoord_ > PerfWidth))
							{
								DateTimePixCounter_ = BPBorder - i - 18;
								if (Screen.Graphic.TimeEnable == 1)
								{
									TFont.Angle = 0;
									Graphik.DrawString(DTBotBorder.ToString("T", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(LPBorder + 4, i + 2, PerfStep, 20));
								}
								if (Screen.Graphic.DateEnable == 1)
								{
									TFont.Angle = 0;
									Graphik.DrawString(DTBotBorder.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(RPBorder - 65, i + 2, PerfStep, 20));
								}
							}
							TimeCounter += GridStep;
							if (TimeCounter >= MinDateTimeStep)
								TimeCounter = 0;
							DTBotBorder = DTBotBorder.Subtract(TimeSpan.FromMilliseconds(GridStep * Pspeed[Screen.Graphic.PaperSpeed]));
						}
					}
					else
					{
						for (int i = TPBorder; i > BPBorder; i -= GridStep)
						{
							Graphik.DrawLine(GridPen, LPBorder, i, RPBorder, i, (int)mode);
							GridYstartCoord_ = i - BPBorder - 1;

							if ((TimeCounter == 0) && (GridYstartCoord_ > PerfWidth))
							{
								DateTimePixCounter_ = i - BPBorder - 17;
								if (Screen.Graphic.TimeEnable == 1)
								{
									TFont.Angle = 270;
									Graphik.DrawString(DTBotBorder.ToString("T", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(i - 2, LPBorder + 4, PerfStep, 20));
								}
								if (Screen.Graphic.DateEnable == 1)
								{
									TFont.Angle = 270;
									Graphik.DrawString(DTBotBorder.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(i - 2, RPBorder - 65, PerfStep, 20));
								}
							}
							TimeCounter += GridStep;
							if (TimeCounter >= MinDateTimeStep)
								TimeCounter = 0;

							DTBotBorder = DTBotBorder.Subtract(TimeSpan.FromMilliseconds(GridStep * Pspeed[Screen.Graphic.PaperSpeed]));
						}
					}
                }
                // Restores the far-edge time after its use as a running label time.
                DTBotBorder = DTUpBorder.Subtract(Time_OnScreen);
                #endregion

                #region Paper Perforation + Pen Start X,Y1
                // Initial perforation: holes every PerfStep + PerfHeight - 1 (109) pixels from the
                // entry edge, in both strips, as long as a whole hole fits. PerfPeriod_ ends as
                // the spacing past the last hole, continuing the pattern for reverse scrolling.
                // The entry counters start at 0, since a hole was just drawn at the entry edge.
                if (Screen.Graphic.PerfEnable == 1)
                {
                    Rectangle Rctngl; 
					if (Align == gAlign.Vertical) 
						Rctngl = new Rectangle(0, 0, PerfWidth, PerfHeight);
					else 
						Rctngl = new Rectangle(0, 0, PerfHeight, PerfWidth);
						
					int Shift = 0;
                    PerfPeriod = 0;
                    PerfLength = 0;
                    PerfLength_ = 0;
                    // Centres the hole in its strip: (25 - 15) >> 1 = 5 pixels.
                    PerfOffset = (PerforateAreaWidth - PerfWidth) >> 1;
                    for (int i = 0; i < 2; i++)
                                    {
						// Each strip starts its holes at the entry edge. In Horizontal mode the
						// rectangle is moved back by PerfHeight, so the hole ends at TPBorder.
						Shift = TPBorder - PerfHeight * (int)Align;
						if (Align == gAlign.Vertical) 
							Rctngl.X = LBorder*(1-i) + PerfOffset + (RPBorder + 1)*i;
						else 
							Rctngl.Y = LBorder*(1-i) + PerfOffset + (RPBorder + 1)*i;
						while (((Shift <= BPBorder - PerfHeight - 1) && (Align == gAlign.Vertical)) || ((Shift >= BPBorder + PerfHeight + 1) && (Align == gAlign.Horizontal)))
						{
							if (Align == gAlign.Vertical)
							{
								Rctngl.Y = Shift;
								PerfPeriod_ = BPBorder - (Shift + PerfHeight) - 1;
							}
							else
							{
								Rctngl.X = Shift;
								PerfPeriod_ = Shift - PerfHeight - BPBorder + BotLineWidth + 1;
							}
							Graphik.FillRectangle(PerfColor, Rctngl);
							// Steps one hole cycle along the paper: 109 pixels, negative in
							// Horizontal mode.
							Shift += (PerfStep + PerfHeight - 1) * (1 - (int)Align * 2);
						}
                    }
                }
                // Resets every pen to the band's left edge. LastPoint -8000 makes the first
                // database value differ from it, and Value_new forces a conversion of the live
                // value. FirstPoint is set in archive mode, so the first frame anchors a trace
                // rather than connecting from the edge.
                for (int i = 0; i < Screen.Pen.Count; i++)
                {
					((PenClass)Screen.Pen[i]).x = LPBorder + 1;
					((PenClass)Screen.Pen[i]).x1 = LPBorder + 1;
					((PenClass)Screen.Pen[i]).LastPoint = -8000;
					((PenClass)Screen.Pen[i]).Value_new = true;
					((PenClass)Screen.Pen[i]).xold = LPBorder + 1;
					((PenClass)Screen.Pen[i]).xold1 = LPBorder + 1;
					((PenClass)Screen.Pen[i]).grafMaxVal_new = false;
					((PenClass)Screen.Pen[i]).grafMinVal_new = false;
					if (Screen.ParentDevice.TypeOfScreenData != 0)
						((PenClass)Screen.Pen[i]).FirstPoint = true;
					else
						((PenClass)Screen.Pen[i]).FirstPoint = false;
				} 
                #endregion
 
                #region Draw Ust
                PenClass.UstClass Ust = null;
                if (Screen.Graphic.UstEnable == 1)
                {
					for (int i = 0; i < Screen.Pen.Count; i++)
						if (((PenClass)Screen.Pen[i]).ValueOnPixel > 0)
						{
							// MinVal holds the common minimum, unless each pen has its own scale.
							if (Screen.Graphic.Scale == 0) MinVal = ((PenClass)Screen.Pen[i]).MinVal;
							for (int k = 0; k < ((PenClass)Screen.Pen[i]).Ust.Count; k++)
							{
								Ust = (PenClass.UstClass)((PenClass)Screen.Pen[i]).Ust[k];
								if (Ust.Type != 0)
								{
									try
									{
										if (Align == gAlign.Vertical)
											Ust.x = LPBorder + (int)((Ust.Value - MinVal) / ((PenClass)Screen.Pen[i]).ValueOnPixel);
										else
											Ust.x = RPBorder - (int)((Ust.Value - MinVal) / ((PenClass)Screen.Pen[i]).ValueOnPixel);
										if (Ust.x < (LPBorder + 4)) Ust.x = LPBorder + 4;
										if (Ust.x > (RPBorder - 4)) Ust.x = RPBorder - 4;
									}
									catch
									{
										Ust.x = LPBorder;
									}
									UstPen.Color = ((PenClass)Screen.Pen[i]).wPen.Color;
									Graphik.DrawLine(UstPen, Ust.x, TPBorder - (1 - (int)mode * 3), Ust.x, BPBorder, (int)mode);
									if (Ust.Type == 1)
									{
										UstPen.Color = System.Drawing.Color.Red;
										Graphik.DrawLine(UstPen, Ust.x - (2 - (int)mode * 4), TPBorder - (1 - (int)mode * 3), Ust.x - (2 - (int)mode * 4), BPBorder, (int)mode);
									}
									else
									{
										UstPen.Color = System.Drawing.Color.Blue;
										Graphik.DrawLine(UstPen, Ust.x + (2 - (int)mode * 4), TPBorder - (1 - (int)mode * 3), Ust.x + (2 - (int)mode * 4), BPBorder, (int)mode);
									}
									Ust.grafType_new = false;
									Ust.grafValue_new = false;
								}
							}
						}
				}
                #endregion
            }
            catch { }
            // UniPen ends up red, the colour of the speed-change line WorkAddVal draws. The
            // direction flags and the burst flag are reset so the first archive step repositions
            // the database. A pending speed change is dropped because this layout already applied
            // it.
            UniPen.Color = System.Drawing.Color.Red;
            UpMoveFlag = false;
            DownMoveFlag = false;
            LitleMoveAfterShowArh = false;
            Screen.Graphic.PaperSpeed_new = false;
        }
        #endregion
        #region void RedrawThread()
        /// <summary>
        /// Runs the single history fill of a start at below-normal priority. It waits for
        /// WorkAddVal to clear FirstLine in live mode, or for a stop, then fills the paper back
        /// from DTUpBorder. Setting RedrawThread to null at the end is the completion signal that
        /// ReDraw, StopThreads and the archive step logic watch.
        /// </summary>
        void RedrawWork()
        {
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            while (FirstLine)
            {
                Thread.Sleep(10);
                if (!ThreadRunning) break;
            }
            try
            {
                if (ThreadRunning)
                    ReDrawScreen(DTUpBorder);
            }
            catch
            {
                Screen.ParentDevice.SendError("-> Диагностика: W100");
            }
            RedrawThread = null;
        }
        #endregion
        #region void ReDrawScreen(StartTime)
        /// <summary>
        /// Fills the visible paper from history one row per pass, going back in time from StartTime
        /// until DTBotBorder or the far band. Each pass draws, at row TPBorder + ArhPos, the frames
        /// not older than DTDown that earlier rows have not taken, then moves DTDown back one
        /// pixel-duration and ArhPos on one row. Frames are read backward in blocks of up to 1000.
        /// Clearing ThreadRunning stops the fill at any check.
        /// </summary>
        private void ReDrawScreen(DateTime StartTime)
        {
            // With no pens there is nothing to draw, and LitleMoveAfterShowArh stays unset.
            if (Screen.Pen.Count == 0) return;
            bool DPenLast = false;
            DateTime rdr_Time, DTDown = StartTime;
            int NumOfPntInDT = 1000, k;
            DB.PenData DBData = null; 
			rdr_Time = DTBotBorder;
            k = 0;

            bool Mode_ = true;
            bool First = true;

            while (DTDown > rdr_Time)
            {
                First = true;
                if (!ThreadRunning) break;

                // A block is read on the first pass (Mode_) or once the previous block is used up.
                // Later blocks continue from the database's current position without SetIndex.
                if (Screen.DataIndex < 0 || Mode_)
                {
                    #region Получение и установка указателя на массив мгновенных значений
                    lock (this)
                    {
                        if (!ThreadRunning) break;
                        if (Mode_) Screen.ParentDevice.DataBase.SetIndex(DTDown, -1);
                        if (!ThreadRunning) break;
                        Screen.ParentDevice.DataBase.GetBlock((-1) * NumOfPntInDT, out Screen.TmpArray);
                    }
                    if (!ThreadRunning) break;
                    // In live mode the first block is followed by the frames in ArhBuffer, copied
                    // under that buffer's SyncRoot. The start index is the list's last entry.
                    if (Mode_ && Screen.ParentDevice.TypeOfScreenData == 0)
                    {
                        lock (Screen.ParentDevice.ArhBuffer.SyncRoot)
                        {
                            foreach (DB.ArData X in Screen.ParentDevice.ArhBuffer)
                            {
                                Screen.TmpArray.Add(new FrameData(X.AR, Screen.ParentDevice));
                            }
                        }
                    }
                    Screen.DataIndex = Screen.TmpArray.Count - 1;
					if (Screen.DataIndex < 0) Screen.DataIndex = 0;
				}
                #endregion
                #region Обрисовка

				lock (this)
				{
					// First makes the first frame of each row draw even when its value is
					// unchanged, so every row gets a segment. A pen starting a trace is anchored
					// on this row.
					if ((Screen.TmpArray.Count > 0) && (Screen.DataIndex >= 0))
						while (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).Date_Time >= DTDown)
						{
							k = 0;
							foreach (PenClass Pen in Screen.Pen)
							{
								if (!ThreadRunning) break;
								if (Pen.GMode == 1)
								{
									DBData = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[Pen.IndexTBL];
									if (DBData.Error != 0) Pen.FirstPoint = true;
									else
										if ((Pen.LastPoint != DBData.Value) || (First))
									{
										try
										{
											if (Screen.Graphic.Scale == 0) MinValScale = Pen.MinVal;
											if (Pen.ValueOnPixel > 0)
												if (Align == gAlign.Vertical)
													Pen.x1 = (int)((DBData.Value - MinValScale) / (Pen.ValueOnPixel)) + LPBorder;
												else
													Pen.x1 = RPBorder - (int)((DBData.Value - MinValScale) / (Pen.ValueOnPixel));
											if (Pen.x1 <= LPBorder)
												Pen.x1 = LPBorder + 1;
											if (Pen.x1 >= RPBorder)
												Pen.x1 = RPBorder - 1;
											Pen.LastPoint = DBData.Value;
										}
										catch
										{
											Pen.x1 = LPBorder + 1;
										}
										if (Pen.FirstPoint)
										{
											Pen.xold1 = Pen.x1;
											Pen.yold1 = TPBorder + ArhPos * (1 - (int)Align * 2);
											Pen.FirstPoint = false;
										}

										// Only a moved point, or an anchor on another row,
										// produces a line.
										if ((Pen.xold1 != Pen.x1) || (Pen.yold1 != (TPBorder + ArhPos * (1 - (int)Align * 2))))
										{
											DrawPenVal(k, TPBorder + ArhPos * (1 - (int)Align * 2));
                                        }
									}
								}
								k++;
							}

							if (Screen.Graphic.DiskrEnable == 1)
							{
                                foreach (DPenClass Pen in Screen.DPen)
								{
                                    if ((!Pen.LastPoint) || (First))
									{
										DPenLast = false;
                                        if (Pen.Pen != null)
										{
                                            DBData = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[Pen.Pen.IndexTBL];
                                            if (Pen.Ust != null)
                                                DPenLast = ((DBData.Ust & (1 << (Pen.Ust.Index - 1))) > 0);
                                            if (Pen.Trend != null)
                                                DPenLast = ((DBData.Trend & (1 << (Pen.Trend.Index - 1))) > 0);
                                            if (Pen.Error)
                                                DPenLast = DBData.Error != 0;
                                        }
                                        // Same event-bit packing as in the archive steps. k is
                                        // reused here, but it is reset before the next frame's
                                        // pens.
                                        if (Pen.Event != null)
										{
                                            k = (byte)((Pen.Event.Index - 1) >> 3);
											if (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).DataEvntMass.Length > k)
                                                DPenLast = (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).DataEvntMass[k] & (1 << (Pen.Event.Index - 1 - (k << 3) ))) > 0;
                                        }
                                        Pen.LastPoint = DPenLast;
                                    }
								}
							}
							First = false;

							Screen.DataIndex--;
							if (Screen.DataIndex < 0 || !ThreadRunning) break;
						}
				}
				if (Screen.Graphic.DiskrEnable == 1)
				{
					foreach (DPenClass Pen in Screen.DPen)
                    {
						// Each discrete pen is drawn on the same row, with its state taken from
						// this row's frames.
						MainForm.MForm.DiskretF.DrawDPen(Pen, TPBorder + ArhPos * (1 - (int)Align * 2), Pen.LastPoint);
					}
				}
				// The live scroll timer also advances ArhPos, so both updates are made under the
				// lock; the fill's next row thus stays aligned with paper that scrolled meanwhile.
				lock (this) 
				{ 
					ArhPos++; 
					DTDown = DTDown.Subtract(Time_OnPix); 
				}
                // Stops once the row reaches the far band, even if DTBotBorder has not been passed
                // yet.
                if (Align == gAlign.Vertical)
				{
					if ((TPBorder + ArhPos) > (BPBorder - BotLineWidth)) break;
				}
				else
				{
					if ((TPBorder - ArhPos) < (BPBorder + BotLineWidth)) break;
				}
                Mode_ = false;
				#endregion
			}

			// Releases the block's frames once drawing is done.
			foreach (PenClass Pen in Screen.Pen)
			{
				Screen.TmpArray.Clear(); Screen.TmpArray.TrimToSize();
			}
            if(Screen.Graphic.DiskrEnable == 1)
            {
                MainForm.MForm.DiskretF.ReSetNames();
            }
            // After a stop the six-iteration burst is not requested; otherwise the next archive
            // step runs it.
            if (!ThreadRunning) return;
            LitleMoveAfterShowArh = true;
        }
        #endregion
        #endregion

        #region public void Show()
        /// <summary>
        /// Binds the form to a screen and prepares it. It stops any workers, drops deleted pens,
        /// and picks colours, layout sizes, pens, fonts and orientation. It then shows the form
        /// with FirstDraw set, so the first Paint lays everything out and starts it. Mode 0 is
        /// Vertical and 1 is Horizontal.
        /// </summary>
        public void Show(ScreenClass Screen, int X, int Y, int Width, int Height, byte Mode)
        {
            StopThreads();
            // If a worker could not be stopped, the form keeps its previous screen and is not
            // reconfigured.
            if ((ArhViewThread != null) || (PMoveThread != null) || (SetPointThread != null) || (RedrawThread != null))
                return;
            this.Screen = Screen;
            int i;
            lock (Screen.Pen.SyncRoot)
                for (i = 0; i < Screen.Pen.Count; i++)
                {
                    if (((NamesClass)Screen.Pen[i]).Deleted)
                    {
                        // RemoveAt with i-- keeps the loop from skipping the entry that moves into
                        // the removed slot. The pen list's SyncRoot is held meanwhile.
                        Screen.Pen.RemoveAt(i--);
                    }
                }
            PaperColor = Constants_Enums.ColorList[(int)Screen.Graphic.PaperColor];
			GridColor = Constants_Enums.ColorList[(int)Screen.Graphic.GridColor];
			FontColor = Constants_Enums.ColorList[(int)Screen.Graphic.FontColor];
			CantColor = Color.Black;
			PerfColor = Color.Blue;

            BackColor = PaperColor;

            Location = new System.Drawing.Point(X, Y);
			ClientSize = new System.Drawing.Size(Width, Height);

            #region Выбор графика
            // The strips are 25 pixels wide with perforation and 2 without. The value scale area
            // (20) appears only with a common scale or a single pen. The marker area is PerfWidth
            // (15) with markers and 3 without.
            if (Screen.Graphic.PerfEnable == 1)
                PerforateAreaWidth = 25;
            else
                PerforateAreaWidth = 2;
            if ((Screen.Graphic.Scale == 1) || (Screen.Pen.Count == 1))
                TimeScaleArea = 20;
            else
                TimeScaleArea = 0;
            if (Screen.Graphic.PenEnable == 1) PenAreaHeight = PerfWidth; else PenAreaHeight = 3;
            // With discrete channels enabled, OkReady starts false, and WorkPaperMove does nothing
            // while it stays false.
            if (Screen.Graphic.DiskrEnable == 0)
                Screen.Graphic.OkReady = true;
            else
                Screen.Graphic.OkReady = false;
            #endregion
            #region Pens, Brushes and Fonts
            // The frame pen is black (CantColor) for live data and red for archive viewing.
            if (Screen.ParentDevice.TypeOfScreenData == 0)
                UniPen = new PenVALMETRA(CantColor);
            else
                UniPen = new PenVALMETRA(Color.Red);
			GridPen = new PenVALMETRA(GridColor);
			PerfPen = new PenVALMETRA(PerfColor);
			ErasePen = new PenVALMETRA(PaperColor);
			UstPen = new PenVALMETRA(Color.Blue, 2);
			TFont = new OpenNETCF.Drawing.FontEx("GenericSansSerif", 8, FontStyle.Regular);
			ChanValFont = new OpenNETCF.Drawing.FontEx("GenericSansSerif", 16, FontStyle.Bold);
            #endregion
            #region Устанавливаем выравнивание
            // Mode is cast directly to gAlign: 0 is Vertical, 1 is Horizontal.
            Align = (gAlign)Mode;
            #endregion
            #region Перегрузка формы
            FirstDraw = true;
			BringToFront();
			// The parameterless Show is the inherited Form method, not a recursive call; the Paint
			// it causes does the deferred setup.
			Show();
            #endregion
        }
        #endregion
        #region void StopThreads()
        /// <summary>
        /// Stops all workers in order. Under lock(this) the two timers are disposed and nulled, and
        /// their running flags are polled every 100 ms for up to about 10 s; a callback still
        /// waiting on the lock sees its null timer and returns. The threads are told to stop
        /// through ArhViewWorkRun, ThreadRunning and the database BreakFlag. They are awaited
        /// outside the lock, because they need the lock to finish.
        /// </summary>
        private void StopThreads()
        {
            int i = 0;
            lock (this)
            {
                if (PMoveThread != null)
                {
                    PMoveThread.Dispose();
                    PMoveThread = null;
                    i = 0;
                    while (ThreadPMoveRunning)
                    {
                        Thread.Sleep(PerfStep); i++;
                        if (i > PerfStep)
                        {
                            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток PMoveThread.", 0)); break;
                        }
                    }
                }
                if (SetPointThread != null)
                {
                    SetPointThread.Dispose();
                    SetPointThread = null;
                    i = 0;
                    while (ThreadSetPointRunning)
                    {
                        Thread.Sleep(PerfStep); i++;
                        if (i > PerfStep)
                        {
                            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток SetPointThread.", 0)); break;
                        }
                    }
                }
                if (ArhViewThread != null) { ArhViewWorkRun = false; ;}
                if (RedrawThread != null) ThreadRunning = false;
                if (Screen != null) Screen.ParentDevice.DataBase.BreakFlag = true;

            }
            // The counter is not reset between the two thread waits, so the 600-poll limit (about
            // 60 s) covers both together. On timeout an error event is raised and the wait ends.
            i = 0;
            while (RedrawThread != null)
            {
                Thread.Sleep(PerfStep); i++;
                if (i > 600)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток RedrawThread.", 0)); break;
                }
            }
            while (ArhViewThread != null)
            {
                Thread.Sleep(PerfStep); i++;
                if (i > 600)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток ArhViewThread.", 0)); break;
                }
            }
            // Clears the break request set above, once both threads are done or the wait has given
            // up.
            if (Screen != null) Screen.ParentDevice.DataBase.BreakFlag = false;
        }
        #endregion
        #region public bool End()
        /// <summary>
        /// Tears the form down: stops the workers, disposes pens, fonts and the drawing surface,
        /// and hides the form. Before the first Paint nothing has been created or started, so it
        /// returns at once. It returns true either way.
        /// </summary>
        public bool End()
        {
            if (FirstDraw) return true;
            StopThreads();
            lock (this)
            {
                if (UniPen != null) { UniPen.Dispose(); UniPen = null; }
                if (GridPen != null) { GridPen.Dispose(); GridPen = null; }
                if (PerfPen != null) { PerfPen.Dispose(); PerfPen = null; }
                if (ErasePen != null) { ErasePen.Dispose(); ErasePen = null; }
                if (UstPen != null) { UstPen.Dispose(); UstPen = null; }
				if (TFont != null) { TFont.Dispose(); TFont = null; }
                if (ChanValFont != null) { ChanValFont.Dispose(); ChanValFont = null; }
				if (Graphik != null) { Graphik.Dispose(); Graphik = null; }
					
				this.Visible = false;

			}
            return true;
		}
        #endregion

        #region public void ReDraw()
        /// <summary>
        /// Rebuilds the screen in place. It stops the workers and picks the time to show: the
        /// device's current time for live data, or the current entry time for archive viewing so
        /// the position is kept. It then repaints, lays out again with FirstPaint, and restarts the
        /// workers and the history fill. Finally it blocks the caller until the fill ends or about
        /// 60 s pass, reporting an error in the latter case.
        /// </summary>
        public void ReDraw()
        {
            StopThreads();
            if (Screen.ParentDevice.TypeOfScreenData == 0)
                Screen.TimeToShow = Screen.ParentDevice.Now_Time;
            else
                Screen.TimeToShow = DTUpBorder;
                // Refresh repaints the form. FirstDraw is false here, so the Paint handler adds
                // nothing, and FirstPaint below redraws the paper.
                this.Refresh();
            if (Screen.Graphic.DiskrEnable == 1)
            {
                MainForm.MForm.DiskretF.ReDraw();
            }
            if (Screen.ParentDevice.TypeOfScreenData == 0)
            UniPen.Color = CantColor;
            else UniPen.Color =  Color.Red;

            // An out-of-range speed index is replaced by Length - 3 (index 7, 250 ms per pixel)
            // before it indexes Pspeed.
            if (Screen.Graphic.PaperSpeed >= Pspeed.Length) Screen.Graphic.PaperSpeed = (byte)(Pspeed.Length - 3);

			FirstPaint(Align);
				
            if (Screen.ParentDevice.TypeOfScreenData == 0)
            {
                // In live mode the scroll timer period equals the pixel period, so the paper moves
                // one pixel per Time_OnPix, and the value timer runs every 500 ms. In archive mode
                // a thread steps the paper on button requests.
                PMoveThread = new System.Threading.Timer(new TimerCallback(WorkPaperMove), null, 0, Pspeed[Screen.Graphic.PaperSpeed]);
                FirstLine = true;
                SetPointThread = new System.Threading.Timer(new TimerCallback(WorkAddVal), null, 0, ValueRefreshReqestPeriod);
            }
            else
            {
                FirstLine = false;
                ArhViewThread = new System.Threading.Thread(new System.Threading.ThreadStart(ArhViewWork));
                ArhViewThread.Start();
            }
            ThreadRunning = true;
            RedrawThread = new System.Threading.Thread(new System.Threading.ThreadStart(RedrawWork));
            RedrawThread.Start();

            int i = 0;
            while (RedrawThread != null)
            {
                Thread.Sleep(PerfStep);				i++;
                if (i > 600)
                {
                    Screen.ParentDevice.SendError("->Слишком долгая перерисовка экрана."); break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Deferred setup on the first paint after Show. It creates the drawing surface for this
        /// control, lays out the paper, starts the history fill, and then starts the live timers or
        /// the archive thread. Clearing FirstDraw makes later paints do nothing. The order matters,
        /// because the workers read the borders and the surface that FirstPaint and this method
        /// set.
        /// </summary>
        private void GraphikForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (FirstDraw) 
            {
                this.Graphik = GraphicsVALMETRA.FromControl(this);
                
                if (Screen.Graphic.PaperSpeed >= Pspeed.Length) 
                    Screen.Graphic.PaperSpeed = (byte)(Pspeed.Length - 3);
                FirstPaint(Align);
				
                ThreadRunning = true;
				RedrawThread = new System.Threading.Thread(new System.Threading.ThreadStart(RedrawWork));
				RedrawThread.Start();
                
                if (Screen.ParentDevice.TypeOfScreenData == 0)
                {
                    PMoveThread = new System.Threading.Timer(new TimerCallback(WorkPaperMove), null, 0, Pspeed[Screen.Graphic.PaperSpeed]);
                    FirstLine = true;
                    SetPointThread = new System.Threading.Timer(new TimerCallback(WorkAddVal), null, 0, ValueRefreshReqestPeriod);
                }
                else
                {
                    FirstLine = false;
                    ArhViewThread = new System.Threading.Thread(new System.Threading.ThreadStart(ArhViewWork));
                    ArhViewThread.Start();
                }
                FirstDraw = false; 
            }
        }
	}
}
