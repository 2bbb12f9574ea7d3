/*
 * Draws a strip-chart recorder: pen traces, setpoint marks, grid, time labels and perforation
 * holes on paper that scrolls one pixel row at a time. Show sets up colours and band sizes, and
 * the first Paint runs FirstPaint to lay out the borders and static marks, then starts the
 * workers. Live mode runs two timers: WorkAddVal moves pens to new values and WorkPaperMove
 * scrolls. Archive mode runs ArhViewWork, which scrolls while an Up or Down button flag is set.
 * RedrawWork fills the screen once from the archive, and all workers share borders, time edges,
 * counters and pen fields under lock(this). StopThreads must run before any reconfiguration.
 */
namespace Chart {
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using OpenNETCF.Drawing;
    using System.Threading;
    using SELVETIX;
    using SELVETIX.Variables;

    /// <summary>
    /// Summary description for GraphikForm.
    /// </summary>
    public class GraphikForm : System.Windows.Forms.Form {
        private const String WaitString = "Пожалуйста подождите...";
        private const String WaitString1 = "Идёт восстановление экрана из архива";
        private const String ErrPointerString = "Ошибка установки указателя в архиве";
        private const String ErrGetIDDataString = "Ошибка получения данных из архива";
        /// <summary>
        /// Milliseconds of chart time per pixel row, indexed by Screen.Graphic.PaperSpeed: index 0
        /// makes one row 90 s and index 9 makes it 62 ms. The same entry sets the live scroll timer
        /// period and feeds Time_OnPix and Time_OnScreen, so the scroll rate and the time labels
        /// agree. Paint and ReDraw replace an index at or past the array length with Length-3,
        /// which is index 7 (250 ms per row).
        /// </summary>
        private int[] Pspeed = { 90000, 45000, 15000, 7500, 3750, 1500, 750, 250, 125, 62 };
        private const int RamkaWidth = 1;
        private const int PixPerMm = 4;
        /// <summary>
        /// Depth in pixels of the pen-marker band just before TPBorder. Show sets it to PerfWidth
        /// (15) when markers are enabled, or RamkaWidth+2 (3) otherwise. FirstPaint adds it into
        /// TPBorder, so it must be set before FirstPaint runs.
        /// </summary>
        private int PenAreaHeight = PerfWidth;
        /// <summary>
        /// A hole spans PerfHeight rows along the time axis and PerfWidth columns across it.
        /// PerfStep is the count of scrolled rows before a hole starts. With these values a hole
        /// fills rows 100 to 109 of each cycle, so holes repeat every 109 rows, matching the 1+108
        /// step in FirstPaint and the 108 restart in the scroll methods. PerfHeight and PerfStep
        /// are also reused as sleep times and poll limits.
        /// </summary>
        private const int PerfHeight = 10;
        private const int PerfWidth = 15;
        private const int PerfStep = 100;
        /// <summary>
        /// Width of each side margin that holds a perforation column. Show sets it to 25 when holes
        /// are enabled and 2 otherwise. PerfOffset centres the 15-pixel hole in it: (25-15)/2 = 5.
        /// </summary>
        private int PerforateAreaWidth = 25;
        /// <summary>
        /// Depth of the value-scale band that holds the min, max and middle labels. Show sets it to
        /// 20 for a common scale or a single pen, and to 0 otherwise. At 0, FirstPaint also skips
        /// its search for a common min and max.
        /// </summary>
        private int TimeScaleArea = 20;
        /// <summary>
        /// Rows at the BPBorder end that archive drawing leaves free. DrawPenVal(int,int) and
        /// ReDrawScreen stop before them, and backward scrolling reads data from the time
        /// BotLineWidth rows in from BPBorder.
        /// </summary>
        private const int BotLineWidth = 7;
        /// <summary>
        /// The code compares this with row counters, not with a clock. A time and date label goes
        /// only on grid lines at least 60 rows apart, for example on every third line when GridStep
        /// is 20.
        /// </summary>
        private const int MinDateTimeStep = (1 * 60); //60 seconds
        /// <summary>
        /// Period in milliseconds of the live WorkAddVal timer.
        /// </summary>
        private const int ValueRefreshReqestPeriod = 500;
        /// <summary>
        /// Rows between horizontal grid lines. FirstPaint sets it to four times the configured
        /// step, so a setting of 5 gives 20 rows.
        /// </summary>
        private int GridStep = 10;

        /// <summary>
        /// Interior column positions of the value-scale divisions, stored as boxed doubles.
        /// FirstPaint fills the list and rounds each value when drawing grid lines and scale ticks.
        /// </summary>
        private ArrayList GridXcoord = new ArrayList();

        /// <summary>
        /// When true, the next Paint creates the drawing surface, runs FirstPaint and starts the
        /// workers. Show sets it, and End clears it so a late Paint does nothing.
        /// </summary>
        public bool FirstDraw = false;
        /// <summary>
        /// Busy flags that StopThreads polls. ThreadPMoveRunning and ThreadSetPointRunning are set
        /// while the two timer callbacks run. ThreadRunning is the permission that ReDrawScreen
        /// checks throughout; clearing it cancels the fill.
        /// </summary>
        private bool ThreadPMoveRunning = false;
        private bool ThreadSetPointRunning = false;
        private bool ThreadRunning = false;
        /// <summary>
        /// ReDrawScreen sets this when a fill completes without cancel. The archive branch of
        /// WorkPaperMove then scrolls forward six rows once and clears it. The nudge runs even
        /// while RedrawThread has not yet been nulled.
        /// </summary>
        private bool LitleMoveAfterShowArh = false;
        private SELVETIX.Variables.ScreenClass Screen;
        /// <summary>
        /// Paper geometry. Coordinates go to the drawing calls as (value, time) pairs together with
        /// the align value. LBorder..RBorder is the whole value axis and LPBorder..RPBorder the
        /// paper between the perforation margins. TPBorder is the row where new data enters and
        /// BPBorder the far end. Vertically TPBorder &lt; BPBorder; horizontally the value axis
        /// spans the form height and TPBorder lies near the right while BPBorder is 3.
        /// </summary>
        private int LBorder,LPBorder, RBorder, RPBorder, TPBorder, BPBorder;
        /// <summary>
        /// UniPen draws the frame and the speed-change line. GridPen, PerfPen and UstPen draw the
        /// grid, the holes and the setpoint marks. ErasePen has the paper colour and wipes a pen
        /// marker before it is redrawn. Show creates all of them and End disposes them.
        /// </summary>
        private DrawingVALMETRA.PenVALMETRA UniPen, GridPen, PerfPen, ErasePen, UstPen;
        private OpenNETCF.Drawing.FontEx TFont;
        private OpenNETCF.Drawing.FontEx ChanValFont;
        private System.Drawing.Color PaperColor, GridColor, CantColor, PerfColor, FontColor;
        /// <summary>
        /// Created by the first Paint from this form and disposed by End. Every drawing call goes
        /// through it.
        /// </summary>
        private DrawingVALMETRA.GraphicsVALMETRA Graphik;

        /// <summary>
        /// The values 0 and 1 are used in arithmetic. (int)Align picks small offsets per mode. The
        /// factor 1 + (-2 * (int)Align) is +1 for Vertical and -1 for Horizontal: the direction
        /// from TPBorder toward BPBorder.
        /// </summary>
        private enum gAlign : byte {
            Vertical,
            Horizontal
        };

        private gAlign Align;

        /// <summary>
        /// The value mapped to the first paper column. With Scale 1 it is the minimum over all
        /// pens, set by FirstPaint and WorkAddVal. With Scale 0 each pen's MinVal is copied in just
        /// before that pen's own conversion, so the field only holds that pen's minimum right after
        /// the copy.
        /// </summary>
        private double MinValScale = 0;
        /// <summary>
        /// Grid phase counters. GridYstartCoord counts rows since the last grid line at TPBorder;
        /// GridYstartCoord_ is the same phase seen at the BPBorder end. Each scroll method draws at
        /// its entry edge and only tracks the other edge. This lets a change of direction lay new
        /// lines on the same spacing.
        /// </summary>
        private int GridYstartCoord, GridYstartCoord_;
        /// <summary>
        /// The same pairing for time labels. DateTimePixCounter works at the TPBorder end, and
        /// DateTimePixCounter_ at the BPBorder end, where it wraps at DateTimeStep_.
        /// </summary>
        private int DateTimePixCounter, DateTimePixCounter_;
        /// <summary>
        /// Label spacing at the BPBorder end: the smallest multiple of GridStep not below
        /// MinDateTimeStep. A 20-row grid gives 60 and a 28-row grid gives 84.
        /// </summary>
        private int DateTimeStep_;
        /// <summary>
        /// Perforation phase at the TPBorder end. PerfPeriod counts scrolled rows, and PerfLength
        /// counts rows of the current hole already drawn.
        /// </summary>
        private int PerfPeriod, PerfLength;
        /// <summary>
        /// The same phase at the BPBorder end, seeded by FirstPaint from the position of the last
        /// pre-drawn hole.
        /// </summary>
        private int PerfPeriod_, PerfLength_;
        /// <summary>
        /// Offset of the hole inside its margin: 5 with the default widths.
        /// </summary>
        private int PerfOffset;

        /// <summary>
        /// Times at the TPBorder and BPBorder edges. Live scrolling sets the top time from the
        /// device clock, and archive scrolling moves it by Time_OnPix per row. After each forward
        /// step the bottom time is recomputed as top minus Time_OnScreen.
        /// </summary>
        private DateTime DTUpBorder = global::Menu.Time.GetDateTime();
        private DateTime DTBotBorder = global::Menu.Time.GetDateTime();
        /// <summary>
        /// Rows already drawn by the background fill, counted from TPBorder. Live scrolling also
        /// increments it, up to 1024, so the fill keeps landing behind content that has moved.
        /// FirstPaint resets it to 0.
        /// </summary>
        private int ArhPos = 0;
        /// <summary>
        /// Time per pixel row, taken from Pspeed.
        /// </summary>
        private TimeSpan Time_OnPix = TimeSpan.FromMilliseconds(0);
        /// <summary>
        /// Time covered by the paper: the rows between the borders times the Pspeed entry. For
        /// example, 260 rows at 750 ms per row is 195 s.
        /// </summary>
        private TimeSpan Time_OnScreen = TimeSpan.FromMilliseconds(0);
        /// <summary>
        /// True in live mode until the first WorkAddVal pass. WorkPaperMove skips steps and
        /// RedrawWork waits while it is set, so every pen gets its starting column before any
        /// scrolling or archive fill.
        /// </summary>
        private bool FirstLine = true;
        /// <summary>
        /// Mark that a forward (Up) or backward (Down) archive run is in progress. When clear, the
        /// next step re-seeks the archive read position at the current edge time and reloads. When
        /// set, the buffered block is used up and refilled only when exhausted.
        /// </summary>
        private bool UpMoveFlag = false, DownMoveFlag = false;

        /// <summary>
        /// Worker handles. StopThreads nulls the two timers itself and waits for the two threads to
        /// null their own fields on exit. WorkPaperMove also treats a null ArhViewThread as a
        /// signal to leave its loops.
        /// </summary>
        private System.Threading.Thread ArhViewThread = null;
        private System.Threading.Timer PMoveThread = null;
        private System.Threading.Timer SetPointThread = null;
        private System.Threading.Thread RedrawThread = null;
        /// <summary>
        /// Loop condition of ArhViewWork; StopThreads clears it.
        /// </summary>
        private bool ArhViewWorkRun = false;

        public GraphikForm() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Sets a borderless 570x304 client area at (0,40) and hooks Paint. Show overrides the size
        /// and location afterwards.
        /// </summary>
        private void InitializeComponent() 
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ClientSize = new System.Drawing.Size(570, 304);
            this.ControlBox = false;
            this.Location = new System.Drawing.Point(0, 40);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "GraphikForm";
            this.Paint += new PaintEventHandler(this.GraphikForm_Paint);
        }
        #endregion

        /// <summary>
        /// Scrolls the paper one row toward BPBorder, opening a blank row at TPBorder for newer
        /// data. With RealTime set, the top time comes from the device clock and every active pen
        /// draws its row at TPBorder. Otherwise the top time advances by one Time_OnPix and is
        /// published as ArhDT. Grid, labels and holes due at the top edge are drawn, and the
        /// bottom-edge counters step back so PaperMoveUp stays in phase.
        /// </summary>
        private void PaperMoveDown(bool RealTime) {
            if(Align == gAlign.Vertical) {
                // Target first, as BitBlt: the strip between TPBorder and BPBorder takes the row
                // before it, so it moves one pixel down, or in horizontal mode one column towards
                // BPBorder, because TPBorder lies on the right there.
                Graphik.CopyGraphics(Graphik, LBorder, TPBorder, RBorder - LBorder + 1, (BPBorder - TPBorder - 1), LBorder, (TPBorder) - 1);
            }
            else {
                Graphik.CopyGraphics(Graphik, BPBorder + 1, LBorder, TPBorder - BPBorder, (RBorder - LBorder + 1), BPBorder + 2, LBorder);
            }

            if(!RealTime) {
                // Archive mode: each forward row adds one Time_OnPix to the top time and hands it
                // to ArhDT.
                DTUpBorder = DTUpBorder.Add(Time_OnPix);
                Screen.ParentDevice.ArhDT = DTUpBorder;
            }
            else {
                // Live mode: the top edge takes the device's current time, so the labels follow
                // the clock rather than a sum of row times.
                DTUpBorder = Screen.ParentDevice.Now_Time;
            }
            // Keeps the two edges exactly Time_OnScreen apart after a forward step.
            DTBotBorder = DTUpBorder.Subtract(Time_OnScreen);

            if(Screen.Graphic.GridEnable == 1) {
                GridYstartCoord++;
                DateTimePixCounter++;
                // A grid line goes at TPBorder every GridStep rows. The label test sits inside, so
                // labels only land on grid lines. With GridStep 20, DateTimePixCounter reaches 60
                // on the third line and the label is written there.
                if(GridYstartCoord >= GridStep) {
                    Graphik.DrawLine(GridPen, LPBorder, TPBorder, RPBorder, TPBorder, (int)Align);
                    GridYstartCoord = 0;
                    if(DateTimePixCounter >= MinDateTimeStep) {
                        if(Screen.Graphic.TimeEnable == 1) {
                            if(Align == gAlign.Vertical) {
                                TFont.Angle = 0;
                                // Labels show DTUpBorder, the time of the row just opened; the
                                // date goes 65 pixels in from RPBorder. Horizontal mode turns the
                                // font to 270 degrees and swaps the rectangle coordinates.
                                Graphik.DrawString(DTUpBorder.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(LPBorder + 4, TPBorder + 2, 100, 20));
                            }
                            else {
                                TFont.Angle = 270;
                                Graphik.DrawString(DTUpBorder.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(TPBorder - 2, LPBorder + 4, 100, 20));
                            }
                        }
                        if(Screen.Graphic.DateEnable == 1) {
                            if(Align == gAlign.Vertical) {
                                TFont.Angle = 0;
                                Graphik.DrawString(DTUpBorder.ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(RPBorder - 65, TPBorder + 2, 100, 20));
                            }
                            else {
                                TFont.Angle = 270;
                                Graphik.DrawString(DTUpBorder.ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(TPBorder - 2, RPBorder - 65, 100, 20));
                            }
                        }
                        DateTimePixCounter = 0;
                    }
                }
                // Rows leaving at BPBorder move the bottom-edge phase back one. Wrapping to
                // GridStep-1 and DateTimeStep_-1 mirrors the forward wrap in PaperMoveUp, so a
                // later backward scroll draws grid lines and labels on the spacing already on
                // screen.
                GridYstartCoord_--;
                DateTimePixCounter_--;
                if(GridYstartCoord_ < 0) {
                    GridYstartCoord_ = GridStep - 1;
                }
                if(DateTimePixCounter_ < 0) {
                    DateTimePixCounter_ = DateTimeStep_ - 1;
                }
            }
            // PerfPeriod counts up to PerfStep. From then on, each scroll draws one hole row in
            // both margins and advances PerfLength, until PerfHeight rows are done and both
            // counters reset. With 100 and 10 this covers rows 100 to 109 of each 109-row cycle.
            if(Screen.Graphic.PerfEnable == 1) {
                PerfPeriod++;
                if(PerfPeriod >= PerfStep) {
                    Graphik.DrawLine(PerfPen, LBorder + PerfOffset, TPBorder, LBorder + PerfOffset + PerfWidth, TPBorder, (int)Align);
                    Graphik.DrawLine(PerfPen, RPBorder + 1 + PerfOffset, TPBorder, RPBorder + 1 + PerfOffset + PerfWidth, TPBorder, (int)Align);
                    PerfLength++;
                    if(PerfLength >= PerfHeight) {
                        PerfLength = 0;
                        PerfPeriod = 0;
                    }
                }
                PerfPeriod_--;
                if(PerfLength_ > 0) {
                    PerfLength_--;
                }
                if(PerfPeriod_ < 0) {
                    // Counting down from 108 through 0 makes a 109-row cycle, the same length as
                    // the top-edge cycle, seen from the other end.
                    PerfPeriod_ = 108;
                    PerfLength_ = 9;
                }
            }
            // Live scrolling redraws each active pen (GMode 1) at TPBorder even when its value has
            // not changed, so the trace continues row by row. i must stay equal to the pen's
            // position in Screen.Pen, because DrawPenVal looks pens up by index.
            if(RealTime) {
                int i = 0;
                foreach(PenClass Pen in Screen.Pen) {
                    if(Pen.GMode == 1) {
                        DrawPenVal(i, false);
                    }
                    i++;
                }
            }
            // The discrete panel is scrolled in the same step whenever it is enabled.
            if (Screen.Graphic.DiskrEnable == 1) {
                MainForm.MForm.DiskretF.PaperMoveDown();
            }
        }

        //"движение" изображения на "вверх" - в будущее
        private void PaperMoveUp() {
            // Scrolls the paper one row toward TPBorder, going back in time: content moves up
            // (right in horizontal mode) and a blank row opens near BPBorder. Both edge times drop
            // by Time_OnPix. ArhDT gets the time BotLineWidth rows in from the bottom, the time
            // the backward read in WorkPaperMove starts from. Top-edge counters step back and
            // bottom-edge counters step forward, so marks appear at BPBorder in the phase
            // PaperMoveDown left.
            if(Align == gAlign.Vertical) {
                Graphik.CopyGraphics(Graphik, LBorder, TPBorder, RBorder - LBorder + 1, (BPBorder - TPBorder - 1), LBorder, (TPBorder) + 1);
            }
            else {
                Graphik.CopyGraphics(Graphik, BPBorder + 1, LBorder, TPBorder - BPBorder, (RBorder - LBorder + 1), BPBorder, LBorder);
            }

            DTUpBorder = DTUpBorder.Subtract(Time_OnPix);
            DTBotBorder = DTBotBorder.Subtract(Time_OnPix);
            // Example: at 750 ms per row the published time is DTBotBorder plus 5250 ms (7 rows).
            Screen.ParentDevice.ArhDT = DTBotBorder.Add(TimeSpan.FromSeconds(Time_OnPix.TotalSeconds*BotLineWidth));

            if(Screen.Graphic.GridEnable == 1) {
                // Rows leave at TPBorder now, so the top-edge counters step back.
                GridYstartCoord--;
                DateTimePixCounter--;
                if(GridYstartCoord < 0) {
                    GridYstartCoord = GridStep - 1;
                }
                // An underflowing label counter restarts one below the label spacing rounded up to
                // whole grid steps, mirroring DateTimeStep_: 59 with GridStep 20, or 83 with
                // GridStep 28.
                if(DateTimePixCounter < 0) {
                    DateTimePixCounter=0;
                    while(DateTimePixCounter <(MinDateTimeStep))
                        DateTimePixCounter+=GridStep;
                    DateTimePixCounter--;
                }
                GridYstartCoord_++;
                if(GridYstartCoord_ >= GridStep) {
                    // The bottom grid line sits 2 rows in from BPBorder in vertical mode. In
                    // horizontal mode it sits 1 row in, since BPBorder - 2 + 3 is BPBorder + 1.
                    Graphik.DrawLine(GridPen, LPBorder, BPBorder - 2 + 3 * (int)Align, RPBorder, BPBorder - 2 + 3 * (int)Align, (int)Align);
                    GridYstartCoord_ = 0;
                }
                DateTimePixCounter_++;
                if(DateTimePixCounter_ >= DateTimeStep_) {
                    DateTimePixCounter_ = 0;
                    if(Screen.Graphic.TimeEnable == 1) {
                        if(Align == gAlign.Vertical) {
                            TFont.Angle = 0;
                            // The label row is 16 rows in from BPBorder (PerfWidth, 15, in
                            // horizontal mode), so the text shows DTBotBorder plus that many rows
                            // of time. At 750 ms per row, that is 12 s after the bottom-edge time.
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(16 * Pspeed[(int)Screen.Graphic.PaperSpeed]).ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(LPBorder + 4, BPBorder - 16, 100, 20));
                        }
                        else {
                            TFont.Angle = 270;
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(PerfWidth * Pspeed[(int)Screen.Graphic.PaperSpeed]).ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(BPBorder + PerfWidth, LPBorder + 4, 100, 20));
                        }
                    }
                    if(Screen.Graphic.DateEnable == 1) {
                        if(Align == gAlign.Vertical) {
                            TFont.Angle = 0;
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(16 * Pspeed[(int)Screen.Graphic.PaperSpeed]).ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(RPBorder - 65, BPBorder - 16, 100, 20));
                        }
                        else {
                            TFont.Angle = 270;
                            Graphik.DrawString(DTBotBorder.AddMilliseconds(PerfWidth * Pspeed[(int)Screen.Graphic.PaperSpeed]).ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(BPBorder + PerfWidth, RPBorder - 65, 100, 20));
                        }
                    }
                }
            }

            if(Screen.Graphic.PerfEnable == 1) {
                // Holes now leave at the top edge, so the top counters count down and restart at
                // 108 and 9, keeping the same 109-row cycle.
                PerfPeriod--;
                if(PerfLength > 0) {
                    PerfLength--;
                }
                if(PerfPeriod < 0) {
                    PerfPeriod = 108;
                    PerfLength = 9;
                }

                // The bottom-edge hole row goes 2 rows inside BPBorder in either mode: BPBorder -
                // 2 vertically and BPBorder + 2 horizontally.
                PerfPeriod_++;
                if(PerfPeriod_ >= PerfStep) {
                    Graphik.DrawLine(PerfPen, LBorder + PerfOffset, BPBorder - (1 + (-2 * (int)Align)) * 2, LBorder + PerfOffset + PerfWidth, BPBorder - (1 + (-2 * (int)Align)) * 2, (int)Align);
                    Graphik.DrawLine(PerfPen, RPBorder + 1 + PerfOffset, BPBorder - (1 + (-2 * (int)Align)) * 2, RPBorder + 1 + PerfOffset + PerfWidth, BPBorder - (1 + (-2 * (int)Align)) * 2, (int)Align);
                    PerfLength_++;
                    if(PerfLength_ >= PerfHeight) {
                        PerfLength_ = 0;
                        PerfPeriod_ = 0;
                    }
                }
            }
            if (Screen.Graphic.DiskrEnable == 1) {
                MainForm.MForm.DiskretF.PaperMoveUp();
            }
        }

        /// <summary>
        /// Archive-mode worker. It calls WorkPaperMove every 50 ms until StopThreads clears
        /// ArhViewWorkRun, then nulls ArhViewThread, which StopThreads waits for. An exception from
        /// one call is reported and the loop continues.
        /// </summary>
        private void ArhViewWork() {
            ArhViewWorkRun = true;
            while(ArhViewWorkRun) {
                Thread.Sleep(50);
                // A null handle also ends the loop. Returning here skips the final assignment,
                // since the field is already null.
                if(ArhViewThread == null) {
                    return;
                }
                try {
                    WorkPaperMove(null);
                }
                catch {
                    Screen.ParentDevice.SendError("-> Диагностика: W103");
                }
            }
            // StopThreads polls this field to know that the thread has left.
            ArhViewThread = null;
        }

        //двигаем график
        private void WorkPaperMove(Object state) {
            // Advances the paper one step; the live timer and ArhViewWork both call it. Live mode
            // scrolls forward to the device clock. Archive mode waits until the initial fill is
            // done, then reads archived records for the row entering the paper, draws them there
            // and scrolls. It moves forward while Screen.UpBtn is set, backward while
            // Screen.DownBtn is set, and six rows forward once after a completed fill. A button
            // flag is cleared when no pen has data left in that direction.
            if(FirstLine) {
                return;
            }

            // The lock keeps scrolling, value drawing and the background fill from interleaving on
            // the shared borders, counters and pen fields. With OkReady false the step is skipped
            // entirely.
            lock(this) {
                if(!Screen.Graphic.OkReady) {
                    return;
                }
                try {
                    ThreadPMoveRunning = true;
                    long CurP;
                    double MinVal, MaxVal;
                    // TypeOfScreenData 0 is live mode, as in Show and ReDraw.
                    if(Screen.ParentDevice.TypeOfScreenData==0) {
                        if(PMoveThread == null) {
                            ThreadPMoveRunning = false;
                            return;
                        }
                        PaperMoveDown(true);
                        // ArhPos and each pen's yold1 move one row with the paper, so the
                        // background fill and the next archive segment start where the content now
                        // is. The shift is +1 vertically and -1 horizontally, toward BPBorder, and
                        // it stops once ArhPos reaches 1024.
                        if(ArhPos < 1024) {
                            ArhPos++;
                            foreach(PenClass Pen in Screen.Pen) {
                                if(Align == gAlign.Vertical) {
                                    Pen.yold1++;
                                }
                                else {
                                    Pen.yold1--;
                                }
                            }
                        }
                    }
                    else {//reading from DataBase
                        // While the initial fill still runs, archive scrolling waits unless the
                        // six-row nudge is pending.
                        if((RedrawThread == null) || LitleMoveAfterShowArh) {//если еще рисуеться график, то не двигаем до конца
                            if(Screen.UpBtn || LitleMoveAfterShowArh) {
                                int iter;
                                // The nudge runs six forward steps in one call. A button press
                                // runs one step per call, so button scrolling advances at most one
                                // row per 50 ms poll.
                                if(LitleMoveAfterShowArh) {
                                    iter = 1 + 5;
                                }
                                else {
                                    iter = 1;
                                }
                                for(int iteration = 0; iteration < iter; iteration++) {
                                    DownMoveFlag = false;
                                    // Discrete pens: records up to DTUpBorder are replayed into
                                    // DiskretF in time order. Each pen reads from the first
                                    // non-null of Ust, Trend, Event and Channal, 30 records
                                    // forward. It re-seeks at DTUpBorder only at the start of an
                                    // Up run.
                                    if(Screen.Graphic.DiskrEnable == 1) {
                                        foreach(DPenClass DPen in Screen.DPen) {
                                            if(ArhViewThread == null) {
                                                break;
                                            }
                                            if(!DPen.Error) {
                                                // Reload when the buffered block is used up or a new
                                                // Up run starts.
                                                if((DPen.DataIndex >= DPen.TmpArray.Count) || !UpMoveFlag) {
                                                    if(DPen.Ust != null) {
                                                        if(!UpMoveFlag) {
                                                            Screen.ParentDevice.DataBase.SetIndex(DPen.Ust, DTUpBorder, -1);
                                                        }
                                                        Screen.ParentDevice.DataBase.GetBlock(DPen.Ust, 30, out DPen.TmpArray);
                                                    }
                                                    else if(DPen.Trend != null) {
                                                        if(!UpMoveFlag) {
                                                            Screen.ParentDevice.DataBase.SetIndex(DPen.Trend, DTUpBorder, -1);
                                                        }
                                                        Screen.ParentDevice.DataBase.GetBlock(DPen.Trend, 30, out DPen.TmpArray);
                                                    }
                                                    else if(DPen.Event != null) {
                                                        if(!UpMoveFlag) {
                                                            Screen.ParentDevice.DataBase.SetIndex(DPen.Event, DTUpBorder, -1);
                                                        }
                                                        Screen.ParentDevice.DataBase.GetBlock(DPen.Event, 30, out DPen.TmpArray);
                                                    }
                                                    else if(DPen.Channal != null) {
                                                        if(!UpMoveFlag) {
                                                            Screen.ParentDevice.DataBase.SetIndex(DPen.Channal, DTUpBorder, -1);
                                                        }
                                                        Screen.ParentDevice.DataBase.GetBlock(DPen.Channal, 30, out DPen.TmpArray);
                                                    }
                                                    DPen.DataIndex = 0;
                                                }
                                            }
                                            // A discrete pen in error that has a linked analog pen
                                            // is drawn at TPBorder with that pen's ErrPix state.
                                            if(DPen.Error && (DPen.Pen != null)) {
                                                MainForm.MForm.DiskretF.DrawDPen(DPen, TPBorder, DPen.Pen.ErrPix);
                                            }
                                            else {
                                                if(DPen.TmpArray.Count > 0) {
                                                    if((DPen.DataIndex >= 0) && (DPen.DataIndex < DPen.TmpArray.Count)) {
                                                        // Every record not later than the top edge is passed
                                                        // on in order, leaving DataIndex on the first later
                                                        // record, so the next row resumes there.
                                                        while(((DB.SetData)DPen.TmpArray[DPen.DataIndex]).DT <= DTUpBorder) {
                                                            if(ArhViewThread == null) {
                                                                break;
                                                            }
                                                            // LastPoint keeps the last replayed state; the
                                                            // backward branch falls back on it when its block is
                                                            // empty.
                                                            DPen.LastPoint = ((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                                            MainForm.MForm.DiskretF.ReFreshDPen(DPen, true, DPen.LastPoint);
                                                            DPen.DataIndex++;
                                                            if(DPen.DataIndex >= DPen.TmpArray.Count) {    //LoadData if need...
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Analog pens. EndPensCount counts pens with nothing to draw:
                                    // an empty block or a GMode other than 1. When it reaches the
                                    // pen count, the Up run ends without scrolling. WorkPenIndex
                                    // must equal the pen's position in Screen.Pen, because
                                    // DrawPenVal looks pens up by index.
                                    int WorkPenIndex = 0;
                                    int EndPensCount = 0;
                                    CurP = 0;
                                    foreach(PenClass Pen in Screen.Pen) {
                                        if(ArhViewThread == null) {
                                            break;
                                        }
                                        if(Pen.GMode == 1) {
                                            // At the start of an Up run the read position is set
                                            // at DTUpBorder, and FirstPoint forces a new segment
                                            // start. After that, a block of 3000 records is
                                            // fetched only when the previous one is used up. A
                                            // failed fetch leaves an empty block, which counts the
                                            // pen as ended.
                                            if((Pen.DataIndex >= Pen.TmpArray.Count) || !UpMoveFlag) {
                                                if(!UpMoveFlag) {
                                                    //LoadData from start...
                                                    Screen.ParentDevice.DataBase.SetIndex(Pen, DTUpBorder, -1);
                                                    Pen.FirstPoint = true;
                                                }
                                                if(!Screen.ParentDevice.DataBase.GetBlock(Pen, 3000, out Pen.TmpArray)) {
                                                    Pen.TmpArray.Clear();
                                                }
                                                Pen.DataIndex = 0;
                                            }
                                            if(Pen.TmpArray.Count == 0) {
                                                EndPensCount++;
                                            }
                                            // -8104 marks that no valid record has been seen yet
                                            // in this step. MinVal and MaxVal are set only from
                                            // the first valid record, so later records in the same
                                            // step are drawn only when their value differs from
                                            // that first one.
                                            MinVal = MaxVal = -8104;
                                            if(Pen.TmpArray.Count > 0) {
                                                if((Pen.DataIndex >= 0) && (Pen.DataIndex < Pen.TmpArray.Count)) {
                                                    while(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).DT <= DTUpBorder) {
                                                        // An error record breaks the trace, so the next
                                                        // valid record starts a new segment. Error codes
                                                        // other than 190 and 191 also set ErrPix, which the
                                                        // next drawn valid record clears.
                                                        if(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 0) {
                                                            Pen.FirstPoint = true;
                                                            if(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 190 && ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 191) {
                                                                Pen.ErrPix = true;
                                                            }
                                                        }
                                                        else if((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value < MinVal) || (((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value > MaxVal) || (MinVal == -8104)) {
                                                            if(MinVal == -8104) {
                                                                MinVal = MaxVal = (float)((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value;
                                                            }
                                                            try {
                                                                // Value to column, with LPBorder 28, RPBorder 541
                                                                // and range 0..100: ValueOnPixel is 100/514, about
                                                                // 0.1946, so value 25 maps to 28 + 128 = 156.
                                                                // Horizontal mode mirrors this from RPBorder.
                                                                // Results are clamped to LPBorder+1..RPBorder-1, and
                                                                // an exception puts the pen at LPBorder+1.
                                                                if(Screen.Graphic.Scale == 0) {
                                                                    MinValScale = Pen.MinVal;
                                                                }
                                                                if(Pen.ValueOnPixel > 0) {
                                                                    if(Align == gAlign.Vertical) {
                                                                        Pen.x1 = LPBorder + (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                                    }
                                                                    else {
                                                                        Pen.x1 = RPBorder - (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                                    }
                                                                }
                                                                if(Pen.x1 <= LPBorder) {
                                                                    Pen.x1 = LPBorder + 1;
                                                                }
                                                                if(Pen.x1 >= RPBorder) {
                                                                    Pen.x1 = RPBorder - 1;
                                                                }
                                                            }
                                                            catch {
                                                                Pen.x1 = LPBorder + 1;
                                                            }
                                                            // A new segment has no previous point, so nothing is
                                                            // drawn; the start point is placed at the record's
                                                            // age instead. CurP is the number of whole rows
                                                            // between the record time and DTUpBorder: 3 s at 750
                                                            // ms per row gives 4, so yold1 becomes TPBorder + 4
                                                            // vertically. Older records are clamped to
                                                            // BotLineWidth rows before BPBorder. A zero or
                                                            // future age puts the start one row in from
                                                            // TPBorder.
                                                            if(Pen.FirstPoint) {
                                                                Pen.xold1 = Pen.x1;
                                                                TimeSpan ts = DTUpBorder.Subtract(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).DT);
                                                                CurP = (long)Math.Floor(ts.TotalMilliseconds / Time_OnPix.TotalMilliseconds);
                                                                if(CurP <= 0) {
                                                                    Pen.yold1 = TPBorder + 1 - 2 * (int)Align;
                                                                }
                                                                else {
                                                                    CurP = TPBorder + (1 * CurP) * (1 + (-2 * (int)Align));
                                                                    if((Align == gAlign.Vertical && CurP > BPBorder - BotLineWidth) || (Align == gAlign.Horizontal && CurP < BPBorder + BotLineWidth)) {
                                                                        Pen.yold1 = BPBorder - BotLineWidth * (1 + (-2 * (int)Align));
                                                                    }
                                                                    else {
                                                                        Pen.yold1 = (int)CurP;
                                                                    }
                                                                }
                                                                Pen.FirstPoint = false;
                                                            }
                                                            else {
                                                                // Otherwise a segment is drawn from the pen's last
                                                                // archive point to this column at TPBorder.
                                                                DrawPenVal(WorkPenIndex, TPBorder);
                                                            }
                                                            Pen.ErrPix = false;
                                                        }

                                                        // Stop at the end of the block so the next step
                                                        // refills it, or when the worker is being stopped.
                                                        Pen.DataIndex++;
                                                        if(Pen.DataIndex >= Pen.TmpArray.Count || ArhViewThread == null) {    //LoadData if need...
                                                            break;
                                                        }
                                                    }
                                                } // if(Pen.DataIndex >= 0)
                                            }
                                        }
                                        else {
                                            EndPensCount++;
                                        }
                                        WorkPenIndex++;
                                    }
                                    // All pens exhausted: clearing UpBtn stops further forward
                                    // steps. Otherwise the paper moves forward a row and each
                                    // archive start point moves with it, but stops 4 rows short of
                                    // BPBorder so it stays on the paper.
                                    if(EndPensCount >= Screen.Pen.Count) {
                                        Screen.UpBtn = false;
                                    }
                                    else {
                                        PaperMoveDown(false);
                                        foreach(PenClass Pen in Screen.Pen) {
                                            if(Align == gAlign.Vertical) {
                                                if(Pen.yold1 < (BPBorder - 4)) {
                                                    Pen.yold1++;
                                                }
                                            }
                                            else {
                                                if(Pen.yold1 > (BPBorder + 4)) {
                                                    Pen.yold1--;
                                                }
                                            }
                                        }
                                    }

                                    // Later iterations and steps of this run keep using the
                                    // buffered blocks.
                                    UpMoveFlag = true;
                                }
                                LitleMoveAfterShowArh = false;
                            }
                            else if(Screen.DownBtn) {
                                // A backward step ends any Up run, so the next Up step re-seeks at
                                // the top edge.
                                UpMoveFlag = false;
                                if(Screen.Graphic.DiskrEnable == 1) {
                                    bool DState = false;
                                    foreach(DPenClass DPen in Screen.DPen) {
                                        if(ArhViewThread == null) {
                                            break;
                                        }
                                        if(!DPen.Error) {
                                            // The same scheme runs backward: 30 records read
                                            // before DTBotBorder, with the index on the newest,
                                            // re-seeking only at the start of a Down run. Records
                                            // at or after DTBotBorder are consumed, and LastPoint
                                            // becomes the inverse of the oldest state consumed.
                                            // The panel is refreshed with the state found at the
                                            // index before consuming.
                                            if((DPen.DataIndex < 0) || !DownMoveFlag) {
                                                if(DPen.Ust != null) {
                                                    if(!DownMoveFlag) {
                                                        Screen.ParentDevice.DataBase.SetIndex(DPen.Ust, DTBotBorder, -1);
                                                    }
                                                    Screen.ParentDevice.DataBase.GetBlock(DPen.Ust, -30, out DPen.TmpArray);
                                                }
                                                else if(DPen.Trend != null) {
                                                    if(!DownMoveFlag) {
                                                        Screen.ParentDevice.DataBase.SetIndex(DPen.Trend, DTBotBorder, -1);
                                                    }
                                                    Screen.ParentDevice.DataBase.GetBlock(DPen.Trend, -30, out DPen.TmpArray);
                                                }
                                                else if(DPen.Event != null) {
                                                    if(!DownMoveFlag) {
                                                        Screen.ParentDevice.DataBase.SetIndex(DPen.Event, DTBotBorder, -1);
                                                    }
                                                    Screen.ParentDevice.DataBase.GetBlock(DPen.Event, -30, out DPen.TmpArray);
                                                }
                                                else if(DPen.Channal != null) {
                                                    if(!DownMoveFlag) {
                                                        Screen.ParentDevice.DataBase.SetIndex(DPen.Channal, DTBotBorder, -1);
                                                    }
                                                    Screen.ParentDevice.DataBase.GetBlock(DPen.Channal, -30, out DPen.TmpArray);
                                                }
                                                // An empty block still gets index 0; the Count check
                                                // below keeps it from being read.
                                                DPen.DataIndex = DPen.TmpArray.Count - 1;
                                                if(DPen.DataIndex < 0) {
                                                    DPen.DataIndex = 0;
                                                }
                                            }
                                        }
                                        if(DPen.Error && (DPen.Pen != null)) {
                                            // Discrete pens in error are drawn on the row next to
                                            // BPBorder: BPBorder-1 vertically, BPBorder+1
                                            // horizontally.
                                            MainForm.MForm.DiskretF.DrawDPen(DPen, BPBorder - (1 + -2 * (int)Align), DPen.Pen.ErrPix);
                                        }
                                        else {
                                            DState = DPen.LastPoint;
                                            if(DPen.TmpArray.Count > 0) {
                                                if((DPen.DataIndex >= 0) && (DPen.DataIndex < DPen.TmpArray.Count)) {
                                                    DState = ((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                                    while(((DB.SetData)DPen.TmpArray[DPen.DataIndex]).DT >= DTBotBorder) {
                                                        if(ArhViewThread == null) {
                                                            break;
                                                        }
                                                        DPen.LastPoint = !((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                                        DPen.DataIndex--;
                                                        if(DPen.DataIndex < 0) {
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            MainForm.MForm.DiskretF.ReFreshDPen(DPen, false, DState);
                                        }
                                    }
                                }

                                int WorkPenIndex = 0;
                                int EndPensCount = 0;
                                CurP = 0;
                                // Backward reads start BotLineWidth rows in from BPBorder, the
                                // time PaperMoveUp publishes. The 3000-record blocks are read from
                                // newest to oldest.
                                DateTime dt = DTBotBorder.Add(TimeSpan.FromSeconds(Time_OnPix.TotalSeconds * BotLineWidth));
                                foreach(PenClass Pen in Screen.Pen) {
                                    if(ArhViewThread == null) {
                                        break;
                                    }
                                    if(Pen.GMode == 1) {
                                        if((Pen.DataIndex < 0) || !DownMoveFlag) {
                                            if(!DownMoveFlag) {
                                                // The third SetIndex argument is 1 here and -1 in
                                                // every other SetIndex call in this class.
                                                Screen.ParentDevice.DataBase.SetIndex(Pen, dt, 1);
                                                Pen.FirstPoint = true;
                                            }
                                            // A failed fetch empties the block, so the pen counts
                                            // as ended.
                                            if(!Screen.ParentDevice.DataBase.GetBlock(Pen, -3000, out Pen.TmpArray)) {
                                                Pen.TmpArray.Clear();
                                            }
                                            Pen.DataIndex = Pen.TmpArray.Count - 1;
                                            if(Pen.DataIndex < 0) {
                                                Pen.DataIndex = 0;
                                            }
                                        }
                                        if(Pen.TmpArray.Count == 0) {
                                            EndPensCount++;
                                        }
                                        MinVal = MaxVal = -8104;
                                        if(Pen.TmpArray.Count > 0) {
                                            if((Pen.DataIndex >= 0) && (Pen.DataIndex < Pen.TmpArray.Count)) {
                                                // Records at or after dt are consumed from newest to
                                                // oldest, so segments are drawn in reverse time
                                                // order toward the bottom edge.
                                                while(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).DT >= dt) {
                                                    if(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 0) {
                                                        Pen.FirstPoint = true;
                                                        if(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 190 && ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 191) {
                                                            Pen.ErrPix = true;
                                                        }
                                                    }
                                                    else if((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value < MinVal) || (((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value > MaxVal) || (MinVal == -8104)) {
                                                        if(MinVal == -8104) {
                                                            MinVal = MaxVal = (float)((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value;
                                                        }
                                                        try {
                                                            if(Screen.Graphic.Scale == 0) {
                                                                MinValScale = Pen.MinVal;
                                                            }
                                                            if(Pen.ValueOnPixel > 0) {
                                                                if(Align == gAlign.Vertical) {
                                                                    Pen.x1 = LPBorder + (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                                }
                                                                else {
                                                                    Pen.x1 = RPBorder - (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                                }
                                                            }
                                                            if(Pen.x1 <= LPBorder) {
                                                                Pen.x1 = LPBorder + 1;
                                                            }
                                                            if(Pen.x1 >= RPBorder) {
                                                                Pen.x1 = RPBorder - 1;
                                                            }
                                                        }
                                                        catch {
                                                            Pen.x1 = LPBorder + 1;
                                                        }
                                                        if(Pen.FirstPoint) {
                                                            Pen.xold1 = Pen.x1;
                                                            // Start point for a new segment, from its age past
                                                            // dt. 3 s at 750 ms per row gives CurP 4, so yold1 =
                                                            // BPBorder - 13 vertically (9 rows plus 4). A zero
                                                            // age puts it 9 rows in from BPBorder, and anything
                                                            // beyond TPBorder + 4 is clamped there.
                                                            TimeSpan ts = ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).DT.Subtract(dt);
                                                            CurP = (long)Math.Floor(ts.TotalMilliseconds / Time_OnPix.TotalMilliseconds);
                                                            if(CurP <= 0) {
                                                                Pen.yold1 = BPBorder - 9 * (1 + (-2 * (int)Align));
                                                            }
                                                            else {
                                                                CurP = BPBorder - (9 + CurP) * (1 + (-2 * (int)Align));
                                                                if((Align == gAlign.Vertical && CurP < TPBorder + 4) || (Align == gAlign.Horizontal && CurP > TPBorder - 4)) {
                                                                    Pen.yold1 = TPBorder + 4 * (1 + (-2 * (int)Align));
                                                                }
                                                                else {
                                                                    Pen.yold1 = (int)CurP;
                                                                }
                                                            }
                                                            Pen.FirstPoint = false;
                                                        }
                                                        else {
                                                            // Segments drawn while going back land 9 rows in
                                                            // from BPBorder, 2 rows inside the BotLineWidth
                                                            // limit that DrawPenVal(int,int) accepts.
                                                            DrawPenVal(WorkPenIndex, BPBorder - 9 * (1 + (-2 * (int)Align)));
                                                        }
                                                        Pen.ErrPix = false;
                                                    }

                                                    // Stop at the oldest record so the next step refills
                                                    // the block, or when the worker is being stopped.
                                                    Pen.DataIndex--;
                                                    if(Pen.DataIndex < 0 || ArhViewThread == null) {
                                                        break;
                                                    }
                                                }
                                            } // if(Pen.DataIndex >= 0)
                                        }
                                    }
                                    else {
                                        EndPensCount++;
                                    }
                                    WorkPenIndex++;
                                }
                                // Mirror of the Up case. DownBtn is cleared when every pen is
                                // exhausted. Otherwise the paper moves back a row and start points
                                // follow toward TPBorder, staying at least 4 rows away from it.
                                if(EndPensCount >= Screen.Pen.Count) {
                                    Screen.DownBtn = false;
                                }
                                else {
                                    PaperMoveUp();
                                    foreach(PenClass Pen in Screen.Pen) {
                                        if(Align == gAlign.Vertical) {
                                            if(Pen.yold1 > (TPBorder + 4)) {
                                                Pen.yold1--;
                                            }
                                        }
                                        else {
                                            if(Pen.yold1 < (TPBorder - 4)) {
                                                Pen.yold1++;
                                            }
                                        }
                                    }
                                }
                                DownMoveFlag = true;
                            }
                            else {
                                // Neither button is pressed: both run flags clear, so the next
                                // press re-seeks the archive at the current edge.
                                UpMoveFlag = false;
                                DownMoveFlag = false;
                            }
                        }
                    }
                    ThreadPMoveRunning = false;
                }
                catch {
                    // An exception in the step is reported with code W101, and the next call tries
                    // again.
                    Screen.ParentDevice.SendError("-> Диагностика: W101");
                }
            }
        }


        //добавление очередных точек
        private void WorkAddVal(Object state) {
            // Live timer callback, every 500 ms. It applies a pending paper-speed change, rescales
            // pens whose range changed, redraws changed setpoint marks, and moves each active
            // pen's marker and trace at TPBorder to its current value. The first pass, with
            // FirstLine set, places every pen and then clears FirstLine, which releases
            // WorkPaperMove and RedrawWork. str records the last stage reached and is added to the
            // W102 report.
            String str = "0";
            try {
                int i = 0;
                // Outside live mode nothing is drawn, but FirstLine is still cleared so nothing
                // waits on it.
                if(Screen.ParentDevice.TypeOfScreenData != 0) {
                    FirstLine = false;
                    return;
                }
                lock(this) {
                    // A null timer means StopThreads has run; FirstLine is cleared so nothing
                    // keeps waiting on it.
                    if(SetPointThread == null) {
                        FirstLine = false;
                        return;
                    }
                    ThreadSetPointRunning = true;
                    str = "1";
                    // A speed change resets the scroll timer to fire at once and then every new
                    // row period, and recomputes the row time and screen time. It then draws a
                    // line with UniPen across the paper at TPBorder.
                    if(Screen.Graphic.PaperSpeed_new) {
                        str = "2";
                        Screen.Graphic.PaperSpeed_new = false;
                        PMoveThread.Change(0, Pspeed[(int)Screen.Graphic.PaperSpeed]);
                        Time_OnPix = TimeSpan.FromMilliseconds(Pspeed[(int)Screen.Graphic.PaperSpeed]);
                        if(Align == gAlign.Vertical) {
                            // Rows on screen are BPBorder-TPBorder-2 vertically, and
                            // TPBorder-BPBorder-1 horizontally; for a 570-wide area that is
                            // 531-3-1 = 527 rows.
                            Time_OnScreen = TimeSpan.FromMilliseconds((BPBorder - TPBorder - 2) * Pspeed[(int)Screen.Graphic.PaperSpeed]);
                        }
                        else {
                            Time_OnScreen = TimeSpan.FromMilliseconds((TPBorder - BPBorder - 1) * Pspeed[(int)Screen.Graphic.PaperSpeed]);
                        }

                        Graphik.DrawLine(UniPen, LPBorder, TPBorder, RPBorder, TPBorder, (int)Align);
                    }
                    str = "3";
                    for(int Penci = 0; Penci < Screen.Pen.Count; Penci++) {
                        str = "4";
                        // A changed range triggers rescaling. With Scale 1, all pens share the
                        // widest MinVal..MaxVal over every pen, and every setpoint of every pen is
                        // flagged for redraw. With Scale 0, only this pen gets its own
                        // ValueOnPixel. For example, ranges 0..50 and -10..100 give -10..100 for
                        // all pens under Scale 1.
                        if((((PenClass)Screen.Pen[Penci]).grafMaxVal_new) || (((PenClass)Screen.Pen[Penci]).grafMinVal_new)) {
                            double minval = 0, maxval = 0;
                            if(Screen.Graphic.Scale == 1 && Screen.Pen.Count > 0) {
                                minval = ((PenClass)Screen.Pen[0]).MinVal;
                                maxval = ((PenClass)Screen.Pen[0]).MaxVal;
                                for(int Penci1 = 1; Penci1 < Screen.Pen.Count; Penci1++) {
                                    if(minval > ((PenClass)Screen.Pen[Penci1]).MinVal) {
                                        minval = ((PenClass)Screen.Pen[Penci1]).MinVal;
                                    }
                                    if(maxval < ((PenClass)Screen.Pen[Penci1]).MaxVal) {
                                        maxval = ((PenClass)Screen.Pen[Penci1]).MaxVal;
                                    }
                                }
                                MinValScale = minval;
                                for(int Penci1 = 0; Penci1 < Screen.Pen.Count; Penci1++) {
                                    ((PenClass)Screen.Pen[Penci1]).ValueOnPixel = (float)((maxval - minval) / (RPBorder - LPBorder + 1));
                                    for(int UstIndex = 0; UstIndex < ((PenClass)Screen.Pen[Penci1]).Ust.Count; UstIndex++) {
                                        ((PenClass.UstClass)((PenClass)Screen.Pen[Penci1]).Ust[UstIndex]).grafValue_new = true;
                                    }
                                }
                            }
                            if(Screen.Graphic.Scale == 0) {
                                ((PenClass)Screen.Pen[Penci]).ValueOnPixel = (float)((((PenClass)Screen.Pen[Penci]).MaxVal - ((PenClass)Screen.Pen[Penci]).MinVal) / (RPBorder - LPBorder + 1));
                                for(int UstIndex = 0; UstIndex < ((PenClass)Screen.Pen[Penci]).Ust.Count; UstIndex++) {
                                    ((PenClass.UstClass)((PenClass)Screen.Pen[Penci]).Ust[UstIndex]).grafValue_new = true;
                                }
                            }
                            ((PenClass)Screen.Pen[Penci]).grafMaxVal_new = false;
                            ((PenClass)Screen.Pen[Penci]).grafMinVal_new = false;
                        }
                        str = "5";
                        // A changed setpoint is first erased by redrawing its three strokes in the
                        // paper colour at the old column. It is then drawn at the new, clamped
                        // column: a centre stroke in the pen colour, plus a red stroke on the low
                        // side for Type 1 or a blue stroke on the other side otherwise. The sides
                        // swap in horizontal mode with the mirrored axis. Type 0 is only erased.
                        if(Screen.Graphic.UstEnable == 1) {
                            for(int UstIndex = 0; UstIndex < ((PenClass)Screen.Pen[Penci]).Ust.Count; UstIndex++) {
                                PenClass.UstClass ust = (PenClass.UstClass)((PenClass)Screen.Pen[Penci]).Ust[UstIndex];
                                if(ust.grafType_new || ust.grafValue_new) {
                                    ust.grafType_new = false;
                                    ust.grafValue_new = false;
                                    if(ust.x < LPBorder + 4) {
                                        ust.x = LPBorder + 4;
                                    }
                                    if(ust.x > RPBorder - 4) {
                                        ust.x = RPBorder - 4;
                                    }
                                    UstPen.Color = PaperColor;
                                    // The strokes span TPBorder-1 to TPBorder+1 in vertical mode
                                    // and TPBorder+2 to TPBorder-2 in horizontal mode.
                                    Graphik.DrawLine(UstPen, ust.x, TPBorder - 1 - (-3 * ((int)Align)), ust.x, TPBorder + 1 + (-3 * ((int)Align)), (int)Align); //size line
                                    Graphik.DrawLine(UstPen, ust.x - 2 - (-4 * ((int)Align)), TPBorder - 1 - (-3 * ((int)Align)), ust.x - 2 - (-4 * ((int)Align)), TPBorder + 1 + (-3 * ((int)Align)), (int)Align);
                                    Graphik.DrawLine(UstPen, ust.x + 2 + (-4 * ((int)Align)), TPBorder - 1 - (-3 * ((int)Align)), ust.x + 2 + (-4 * ((int)Align)), TPBorder + 1 + (-3 * ((int)Align)), (int)Align);
                                    if(ust.Type != 0) {
                                        try {
                                            if(Screen.Graphic.Scale == 0) {
                                                MinValScale = ((PenClass)Screen.Pen[Penci]).MinVal;
                                            }
                                            if(Align == gAlign.Vertical) {
                                                ust.x = LPBorder + (int)((ust.Value - MinValScale) / ((PenClass)Screen.Pen[Penci]).ValueOnPixel);
                                            }
                                            else {
                                                ust.x = RPBorder - (int)((ust.Value - MinValScale) / ((PenClass)Screen.Pen[Penci]).ValueOnPixel);
                                            }
                                            if(ust.x < LPBorder + 4) {
                                                ust.x = LPBorder + 4;
                                            }
                                            if(ust.x > RPBorder - 4) {
                                                ust.x = RPBorder - 4;
                                            }
                                        }
                                        catch {
                                            // If the conversion throws, the setpoint is drawn on
                                            // LPBorder itself.
                                            ust.x = LPBorder;
                                        }
                                        UstPen.Color = ((PenClass)Screen.Pen[Penci]).wPen.Color;
                                        Graphik.DrawLine(UstPen, ust.x, TPBorder - 1 - (-3 * ((int)Align)), ust.x, TPBorder + 1 + (-3 * ((int)Align)), (int)Align);
                                        if(ust.Type == 1) { //type max line
                                            UstPen.Color = System.Drawing.Color.Red;
                                            Graphik.DrawLine(UstPen, ust.x - 2 - (-4 * ((int)Align)), TPBorder - 1 - (-3 * ((int)Align)), ust.x - 2 - (-4 * ((int)Align)), TPBorder + 1 + (-3 * ((int)Align)), (int)Align);
                                        }
                                        else { //min line
                                            UstPen.Color = System.Drawing.Color.Blue;
                                            Graphik.DrawLine(UstPen, ust.x + 2 + (-4 * ((int)Align)), TPBorder - 1 - (-3 * ((int)Align)), ust.x + 2 + (-4 * ((int)Align)), TPBorder + 1 + (-3 * ((int)Align)), (int)Align);
                                        }
                                    }
                                }
                            }
                        }
                        str = "6";
                        // Active pens (GMode 1) are updated every tick; on the first pass every
                        // pen is placed, active or not.
                        if((((PenClass)Screen.Pen[Penci]).GMode == 1) || FirstLine) {
                            str = "7";
                            // x is recomputed only when Value_new is set. The flag is cleared only
                            // after a conversion that did not throw, and FirstPaint sets it for
                            // every pen.
                            if(((PenClass)Screen.Pen[Penci]).Value_new) {
                                try {
                                    if(Screen.Graphic.Scale == 0) {
                                        MinValScale = ((PenClass)Screen.Pen[Penci]).MinVal;
                                    }
                                    if(((PenClass)Screen.Pen[Penci]).ValueOnPixel > 0) {
                                        if(Align == gAlign.Vertical) {
                                            ((PenClass)Screen.Pen[Penci]).x = LPBorder + (int)((((PenClass)Screen.Pen[Penci]).cValue - MinValScale) / ((PenClass)Screen.Pen[Penci]).ValueOnPixel);
                                        }
                                        else {
                                            ((PenClass)Screen.Pen[Penci]).x = RPBorder - (int)((((PenClass)Screen.Pen[Penci]).cValue - MinValScale) / ((PenClass)Screen.Pen[Penci]).ValueOnPixel);
                                        }
                                    }
                                    if(((PenClass)Screen.Pen[Penci]).x <= LPBorder) {
                                        ((PenClass)Screen.Pen[Penci]).x = LPBorder + 1;
                                    }
                                    if(((PenClass)Screen.Pen[Penci]).x >= RPBorder) {
                                        ((PenClass)Screen.Pen[Penci]).x = RPBorder - 1;
                                    }
                                    ((PenClass)Screen.Pen[Penci]).Value_new = false;
                                }
                                catch {
                                    ((PenClass)Screen.Pen[Penci]).x = LPBorder + 1;
                                }
                            }

                            str = "8";
                            // A pen is redrawn only when its column changed or on the first pass.
                            // Rows where it stayed put are drawn by the live scroll instead.
                            if((((PenClass)Screen.Pen[Penci]).x != ((PenClass)Screen.Pen[Penci]).xold) || FirstLine) {
                                // On the first pass both previous columns start at the current
                                // one, and the archive start row is set at the pen's offset from
                                // TPBorder.
                                if(FirstLine) {
                                    ((PenClass)Screen.Pen[Penci]).xold1 = ((PenClass)Screen.Pen[Penci]).xold = ((PenClass)Screen.Pen[Penci]).x;
                                    // Same width-code table as both DrawPenVal overloads; for
                                    // example, code 5 puts the start row 3 rows in from TPBorder.
                                    switch(((PenClass)Screen.Pen[Penci]).width) {
                                        case 2: //line
                                            i = 1;
                                            break;
                                        case 3: //dashdotline
                                            i = 2;
                                            break;
                                        case 4: //dotline
                                            i = 2;
                                            break;
                                        case 5: //dashline
                                            i = 3;
                                            break;
                                        case 6: 
                                            i = 7;
                                            break;
                                        case 7: 
                                            i = 8;
                                            break;
                                        case 8: //Perforate_Small
                                            i = PerfHeight;
                                            break;
                                        case 9: //Perforate_Big
                                            i = PerfHeight;
                                            break;
                                        default: //vert line
                                            i = 0;
                                            break;
                                    }
                                    ((PenClass)Screen.Pen[Penci]).yold1 = TPBorder + i * (1 + (-2 * (int)Align));
                                }
                                str = "9";
                                DrawPenVal(Penci, false);
                            } //if((((PenClass)Screen.Pen[Penci]).x != ((PenClass)Screen.Pen[Penci]).xold) || FirstLine)
                            str = "10";
                        }
                    }
                    // Cleared after the pass, even with no pens, which releases the scroll and
                    // redraw workers.
                    FirstLine = false;
                }
                str = "11";
                // The discrete panel gets its own value pass after the lock is released.
                if (Screen.Graphic.DiskrEnable == 1) {
                    MainForm.MForm.DiskretF.WorkAddVal();
                }
                str = "12";
                // Cleared after the lock is released; StopThreads polls it.
                ThreadSetPointRunning = false;
            }
            catch {
                Screen.ParentDevice.SendError("-> Диагностика: W102 - "+str);
            }
        }

        /// <summary>
        /// Draws one live step of pen i at TPBorder. The width code gives Dy, the row offset of the
        /// pen's trace from TPBorder. If the column changed, the segment runs across from the old
        /// column to x on that row. If not, a stub two rows long along the time axis continues the
        /// trace. With markers on, the marker is erased at the old column and drawn at the new one.
        /// Any pen whose old column lies within 10 pixels is redrawn, since the erase may have cut
        /// into it.
        /// </summary>
        private void DrawPenVal(int i, bool DrawPenAnywhere) {
            lock(this) {
                int y1 = 0;
                int y2 = 0;
                int Dy = 0;
                int x2 = ((PenClass)Screen.Pen[i]).x;

                // The two DrawPenVal overloads and WorkAddVal each hold a copy of this table;
                // changing one without the others would make live and archive segments miss each
                // other.
                switch(((PenClass)Screen.Pen[i]).width) {
                    case 2: //line
                        Dy = 1;
                        break;
                    case 3: //dashdotline
                        Dy = 2;
                        break;
                    case 4: //dotline
                        Dy = 2;
                        break;
                    case 5: //dashline
                        Dy = 3;
                        break;
                    case 6: 
                        Dy = 7;
                        break;
                    case 7: 
                        Dy = 8;
                        break;
                    case 8: //Perforate_Small
                        Dy = PerfHeight;
                        break;
                    case 9: //Perforate_Big
                        Dy = PerfHeight;
                        break;
                    default: //vert line
                        Dy = 0;
                        break;
                }

                y2 = TPBorder + Dy * (1 + (-2 * (int)Align));

                // Example, vertical, width code 2 (Dy 1): an unchanged column draws from
                // TPBorder+2 to TPBorder+1, while a move from column 100 to 120 draws from (100,
                // TPBorder+1) to (120, TPBorder+1).
                if(((PenClass)Screen.Pen[i]).xold == x2) {
                    y1 = TPBorder + ( 1 + Dy)*( 1 + (-2 * (int)Align));
                }
                else {
                    y1 = y2;
                }

                Graphik.DrawLine(((PenClass)Screen.Pen[i]).wPen, ((PenClass)Screen.Pen[i]).xold , y1, x2 , y2, (int)Align);
                if(Screen.Graphic.PenEnable == 1) {
                    // DrawPenAnywhere is false in every call in this class, so markers move only
                    // on a column change or on the first pass.
                    if((x2 != ((PenClass)Screen.Pen[i]).xold) || DrawPenAnywhere || FirstLine) {//если x без ихменений, то не перерисовываем
                        // The marker is 5 pixels wide and PenAreaHeight-4 deep, starting 3 rows
                        // before TPBorder in the pen band.
                        Graphik.DrawPen(ErasePen, ((PenClass)Screen.Pen[i]).xold , TPBorder - 3 * (1 + (-2 * (int)Align)), 5, PenAreaHeight-4, (byte)Align);
                        Graphik.DrawPen(((PenClass)Screen.Pen[i]).wPen, x2, TPBorder - 3 * (1 + (-2 * (int)Align)), 5, PenAreaHeight-4, (byte)Align);
                        // Neighbours are found by comparing this pen's old column, still unchanged
                        // at this point, with theirs; those within PerfHeight are redrawn at their
                        // current columns.
                        for(int j = 0; j < Screen.Pen.Count; j++) {
                            if((i != j) && (((PenClass)Screen.Pen[i]).xold < ((PenClass)Screen.Pen[j]).xold + PerfHeight) && (((PenClass)Screen.Pen[i]).xold > ((PenClass)Screen.Pen[j]).xold - PerfHeight)) {
                                Graphik.DrawPen(((PenClass)Screen.Pen[j]).wPen, ((PenClass)Screen.Pen[j]).x, TPBorder - 3 * (1 + (-2 * (int)Align)), 5, PenAreaHeight-4, (byte)Align);
                            }
                        }
                    }//if((x2 != ((PenClass)Screen.Pen[i]).xold) || DrawPenAnywhere || FirstLine)
                }
                ((PenClass)Screen.Pen[i]).xold = x2;
            }
        }

        /// <summary>
        /// Draws one archive step of pen i at row Pos: from its last archive point (xold1, yold1)
        /// to column x1 at Pos plus the width offset. That end then becomes the last point.
        /// Positions before TPBorder, or inside the BotLineWidth rows at the BPBorder end, are
        /// ignored.
        /// </summary>
        private void DrawPenVal(int i, int Pos) {
            if(Align == gAlign.Vertical) {
                if(Pos < TPBorder || Pos > BPBorder - BotLineWidth) {
                    return;
                }
            }
            else {
                if(Pos > TPBorder || Pos < BPBorder + BotLineWidth) {
                    return;
                }
            }
            lock(this) {
                int y1 = 0;
                int y2 = 0;
                int x2 = ((PenClass)Screen.Pen[i]).x1;
                int Dy = 0;

                switch(((PenClass)Screen.Pen[i]).width) {
                    case 2: //line
                        Dy = 1;
                        break;
                    case 3: //dashdotline
                        Dy = 2;
                        break;
                    case 4: //dotline
                        Dy = 2;
                        break;
                    case 5: //dashline
                        Dy = 3;
                        break;
                    case 6: 
                        Dy = 7;
                        break;
                    case 7: 
                        Dy = 8;
                        break;
                    case 8: //Perforate_Small
                        Dy = PerfHeight;
                        break;
                    case 9: //Perforate_Big
                        Dy = PerfHeight;
                        break;
                    default: //vert line
                        Dy = 0;
                        break;
                }

                y2 = Pos + Dy * (1 + (-2 * (int)Align));
                // The start row is never placed before TPBorder, so a start point carried toward
                // the top edge still connects on the paper.
                y1 = ((PenClass)Screen.Pen[i]).yold1;

                if(Align == gAlign.Vertical) {
                    if(y1 < TPBorder) {
                        y1 = TPBorder;
                    }
                }
                else {
                    if(y1 > TPBorder) {
                        y1 = TPBorder;
                    }
                }

                // When start and end coincide, the start moves one row toward BPBorder so a
                // two-pixel segment is drawn. For example, same column with both rows at 50 draws
                // from row 51 to row 50 vertically.
                if((((PenClass)Screen.Pen[i]).xold1) == x2 && (y1 == y2)) {
                    y1 = y1 + 1 + (-2 * (int)Align);
                }

                Graphik.DrawLine(((PenClass)Screen.Pen[i]).wPen, ((PenClass)Screen.Pen[i]).xold1, y1, x2 , y2, (int)Align);
                ((PenClass)Screen.Pen[i]).xold1 = x2;
                ((PenClass)Screen.Pen[i]).yold1 = y2;
            }
        }

        /// <summary>
        /// Lays out the whole paper for the given mode: frame, border coordinates, per-pen scaling,
        /// row and screen times, scale divisions and labels, grid lines with labels, perforation
        /// holes, pen start positions and full-length setpoint lines. It also seeds the bottom-edge
        /// counters for PaperMoveUp and resets ArhPos. Any exception ends the layout early and is
        /// swallowed, but the final three statements still run.
        /// </summary>
        private void FirstPaint(gAlign mode) {
            DrawingVALMETRA.PenVALMETRA FirstPen = new DrawingVALMETRA.PenVALMETRA(System.Drawing.Color.Gray, 1);
            try {
                Graphik.DrawRectangle(UniPen, ClientRectangle);
                Graphik.DrawRectangle(FirstPen, 1, 1, ClientRectangle.Width - 2, ClientRectangle.Height - 2);
                FirstPen.Dispose();
                FirstPen = null;
                Graphik.DrawRectangle(UniPen, 2, 2, ClientRectangle.Width - 2 - 2, ClientRectangle.Height - 2 - 2);

                // Worked layout for a 570x304 client area with all bands. Vertical: LPBorder 28,
                // RPBorder 541, TPBorder 38, BPBorder 300. Horizontal: RPBorder 275, TPBorder 531,
                // BPBorder 3, with time running toward the left.
                if(mode == gAlign.Vertical) {
                    LBorder = 3;
                    LPBorder = LBorder + PerforateAreaWidth;
                    RBorder = ClientRectangle.Width - 1 - 3;
                    RPBorder = RBorder - PerforateAreaWidth;
                    TPBorder = 3 + TimeScaleArea + PenAreaHeight;
                    BPBorder = ClientRectangle.Height - 1 - 3;
                }
                else {
                    LBorder = 3;
                    LPBorder = LBorder + PerforateAreaWidth;
                    RBorder = ClientRectangle.Height - 1 - 3;
                    RPBorder = RBorder - PerforateAreaWidth;
                    TPBorder = ClientRectangle.Width - (1 + 3 + TimeScaleArea + PenAreaHeight);
                    BPBorder = 3;
                }
                double MinVal = 0;
                double MaxVal = 0;
                int Penci;
                // The common range across all pens is searched only when the scale band is shown.
                // Otherwise MinVal and MaxVal stay 0, which affects only the non-zero Scale case
                // below.
                if(TimeScaleArea > 0) {
                    if(Screen.Pen.Count > 0) {
                        MinVal = ((PenClass)Screen.Pen[0]).MinVal;
                        MaxVal = ((PenClass)Screen.Pen[0]).MaxVal;
                        for(int Penci1 = 1; Penci1 < Screen.Pen.Count; Penci1++) {
                            if(MinVal > ((PenClass)Screen.Pen[Penci1]).MinVal) {
                                MinVal = ((PenClass)Screen.Pen[Penci1]).MinVal;
                            }
                            if(MaxVal < ((PenClass)Screen.Pen[Penci1]).MaxVal) {
                                MaxVal = ((PenClass)Screen.Pen[Penci1]).MaxVal;
                            }
                        }
                        MinValScale = MinVal;
                    }
                }
                // ValueOnPixel spreads the range over RPBorder-LPBorder+1 columns: 0..100 over 514
                // columns is about 0.1946 per column.
                for(Penci = 0; Penci < Screen.Pen.Count; Penci++) {
                    if(Screen.Graphic.Scale == 0) {
                        ((PenClass)Screen.Pen[Penci]).ValueOnPixel = (float)(((PenClass)Screen.Pen[Penci]).MaxVal - ((PenClass)Screen.Pen[Penci]).MinVal) / (RPBorder - LPBorder + 1);
                    }
                    else {
                        ((PenClass)Screen.Pen[Penci]).ValueOnPixel = (float)(MaxVal - MinVal) / (RPBorder - LPBorder + 1);
                    }
                }
                // With 260 rows at 750 ms, Time_OnScreen is 195 s, so the bottom edge starts 195 s
                // before TimeToShow.
                Time_OnPix = TimeSpan.FromMilliseconds((float)Pspeed[Screen.Graphic.PaperSpeed]);
                if(mode == gAlign.Vertical) {
                    Time_OnScreen = TimeSpan.FromMilliseconds((BPBorder - TPBorder - 2) * Pspeed[(int)Screen.Graphic.PaperSpeed]);
                }
                else {
                    Time_OnScreen = TimeSpan.FromMilliseconds((TPBorder - BPBorder - 1) * Pspeed[(int)Screen.Graphic.PaperSpeed]);
                }
                // Both edges start at TimeToShow. DTBotBorder then serves as a walking time for
                // the grid labels and is reset to the real bottom time afterwards.
                DTBotBorder = DTUpBorder = Screen.TimeToShow;
                ArhPos = 0;
                DateTimePixCounter_ = DateTimePixCounter = 0;
                GridXcoord.Clear();
                GridXcoord.TrimToSize();
                double ShkalaStepPixels = 0;
                bool WriteHalf = false;
                // Example: 4 divisions over an RPBorder-LPBorder of 513 give a step of 128.25 and
                // interior positions 156.25, 284.5 and 412.75. These are drawn at 156, 284 and
                // 413, because Math.Round rounds halves to even. An even count also adds a middle
                // tick and label.
                if(Screen.Graphic.ShkalaNumElements > 0) {
                    ShkalaStepPixels = (double)(RPBorder - LPBorder) / Screen.Graphic.ShkalaNumElements;
                    if((Screen.Graphic.ShkalaNumElements & 0x0001) == 0) {
                        WriteHalf = true;
                    }
                }
                for(int i = 1; i < Screen.Graphic.ShkalaNumElements; i++) {
                    GridXcoord.Add(LPBorder + ShkalaStepPixels * i);
                }

                if(Screen.Graphic.GridEnable == 1) {
                    GridPen.Width = 3;
                    // Thick 3-pixel lines just outside LPBorder and RPBorder frame the paper, then
                    // thin lines at each division run the full length.
                    Graphik.DrawLine(GridPen, LPBorder - 1, TPBorder - 1 - (-3 * (int)mode), LPBorder - 1, BPBorder, (int)mode);
                    Graphik.DrawLine(GridPen, RPBorder + 1, TPBorder - 1 - (-3 * (int)mode), RPBorder + 1, BPBorder, (int)mode);
                    GridPen.Width = 1;
                    foreach(double c in GridXcoord) {
                        Graphik.DrawLine(GridPen, (int)Math.Round(c), TPBorder - 1 - (-2 * (int)mode), (int)Math.Round(c), BPBorder - (int)mode, (int)mode);
                    }
                }

                if(TimeScaleArea > 0) {
                    // The scale band lies beyond the pen band, between PenAreaHeight+PerfHeight
                    // and PenAreaHeight+2 rows before TPBorder. Vertically the min label sits at
                    // the left and the max at the right; horizontally they swap to follow the
                    // mirrored value axis.
                    Graphik.DrawLine(GridPen, LPBorder, TPBorder - (PenAreaHeight + PerfHeight) * (1 + (-2 * (int)mode)), RPBorder, TPBorder - (PenAreaHeight + PerfHeight) * (1 + (-2 * (int)mode)), (int)mode);
                    GridPen.Width = 3;
                    Graphik.DrawLine(GridPen, LPBorder - 1, TPBorder - (PenAreaHeight + PerfHeight + (int)mode) * (1 + (-2 * (int)mode)), LPBorder - 1, TPBorder - (PenAreaHeight + 2) * (1 + (-2 * (int)mode)), (int)mode);
                    Graphik.DrawLine(GridPen, RPBorder + 1, TPBorder - (PenAreaHeight + PerfHeight + (int)mode) * (1 + (-2 * (int)mode)), RPBorder + 1, TPBorder - (PenAreaHeight + 2) * (1 + (-2 * (int)mode)), (int)mode);
                    if(WriteHalf) {
                        Graphik.DrawLine(GridPen, LPBorder + ((RPBorder - LPBorder) / 2), TPBorder - (PenAreaHeight + PerfHeight) * (1 + (-2 * (int)mode)), LPBorder + ((RPBorder - LPBorder) / 2), TPBorder - (PenAreaHeight + 2) * (1 + (-2 * (int)mode)), (int)mode);
                    }
                    GridPen.Width = 1;
                    // Labels are rounded to 5 decimals and formatted with the current culture.
                    double tmpval=Math.Round(MaxVal,5);
                    String Str1 = tmpval.ToString();
                    tmpval=Math.Round(MinVal,5);
                    String Str2 = tmpval.ToString();
                    String Str3 = (Math.Round(MinVal + ((MaxVal - MinVal) / 2), 5)).ToString();
                    // Label widths are estimated at 5 pixels per character. A max label "100"
                    // starts 15 pixels before RPBorder, and a middle label "50" is shifted back 5
                    // pixels to centre it.
                    int Str1Len = (Str3.Length * 5) >> 1;
                    if(mode == gAlign.Vertical) {
                        int Str2Len = (Str1.Length * 5);
                        TFont.Angle = 0;
                        Graphik.DrawString(Str2, TFont, FontColor, new Rectangle(LPBorder, TPBorder - (PenAreaHeight + 2 + TimeScaleArea), PerfStep, 20));
                        Graphik.DrawString(Str1, TFont, FontColor, new Rectangle(RPBorder - Str2Len, TPBorder - (PenAreaHeight + 2 + TimeScaleArea), 20 + PerforateAreaWidth, 20));
                        if(WriteHalf) {
                            Graphik.DrawString(Str3, TFont, FontColor, new Rectangle(LPBorder + (RPBorder - LPBorder) / 2 - Str1Len, TPBorder - (PenAreaHeight + 2 + TimeScaleArea), PerfStep, 20));
                        }
                    }
                    else {
                        // Horizontally the min label sits at the RPBorder end, so its own length
                        // sets the offset.
                        int Str2Len = (Str2.Length * 5);
                        TFont.Angle = 270;
                        Graphik.DrawString(Str1, TFont, FontColor, new Rectangle(TPBorder + (PenAreaHeight + 3 + TimeScaleArea), LPBorder, PerfStep, 20));
                        Graphik.DrawString(Str2, TFont, FontColor, new Rectangle(TPBorder + (PenAreaHeight + 3 + TimeScaleArea), RPBorder - Str2Len, 20 + PerforateAreaWidth, 20));
                        if(WriteHalf) {
                            Graphik.DrawString(Str3, TFont, FontColor, new Rectangle(TPBorder + (PenAreaHeight + 3 + TimeScaleArea), LPBorder + ((RPBorder - LPBorder) / 2) - Str1Len, PerfStep, 20));
                        }
                    }

                    // Short ticks at each division also cross the scale band.
                    foreach(double c in GridXcoord) {
                        Graphik.DrawLine(GridPen, (int)Math.Round(c), (TPBorder - (PenAreaHeight + PerfHeight) * (1 + (-2 * (int)mode))), (int)Math.Round(c), (TPBorder - (PenAreaHeight + 4) * (1 + (-2 * (int)mode))), (int)mode);
                    }
                }
                // GridStep is four pixels per configured unit. DateTimeStep_ is then the first
                // multiple at or above 60: 20 gives 60, 25 gives 75, 28 gives 84.
                GridStep = Screen.Graphic.GridStep * 4;
                DateTimeStep_ = 0;
                while(DateTimeStep_ < (MinDateTimeStep)) {
                    DateTimeStep_+=GridStep;
                }
                GridYstartCoord = 0;
                // This 16 survives only when the grid is off; otherwise the grid loop below
                // overwrites it on every line.
                GridYstartCoord_ = 16;
                if(Screen.Graphic.GridEnable == 1) {
                    int i = TPBorder;
                    int j = DateTimePixCounter;
                    if (mode == gAlign.Vertical) { 
                        // Grid lines are drawn from TPBorder toward BPBorder every GridStep rows.
                        // DTBotBorder steps back GridStep rows of time per line, so each label
                        // shows its own row's time; GridStep 20 at 750 ms is 15 s per line. j
                        // counts rows in GridStep steps and wraps at 60 or more, matching the
                        // label spacing used while scrolling. Labels are skipped within PerfWidth
                        // rows of the end.
                        for (; i < BPBorder - 1; i += GridStep, j += GridStep) {
                            if(j >= (MinDateTimeStep)) {
                                j = 0;
                            }
                            Graphik.DrawLine(GridPen, LPBorder, i, RPBorder, i, (int)mode);
                            // After the loop, GridYstartCoord_ and DateTimePixCounter_ hold the
                            // offsets of the last line and the last label from the bottom edge.
                            // PaperMoveUp continues from that phase.
                            GridYstartCoord_ = BPBorder - 2 - i;
                            if(j == 0 && GridYstartCoord_ > PerfWidth) {

                                DateTimePixCounter_ = BPBorder - i - 16 - 2;
                                if(Screen.Graphic.TimeEnable == 1) {
                                    TFont.Angle = 0;
                                    Graphik.DrawString(DTBotBorder.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(LPBorder + 4, i + 2, 100, 20));
                                }
                                if(Screen.Graphic.DateEnable == 1) {
                                    TFont.Angle = 0;
                                    Graphik.DrawString(DTBotBorder.ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(RPBorder - 65, i + 2, 100, 20));
                                }
                            }
                            DTBotBorder = DTBotBorder.Subtract(TimeSpan.FromMilliseconds(GridStep * Pspeed[Screen.Graphic.PaperSpeed]));
                        }
                    }
                    else {
                        // Horizontal mode walks from TPBorder down to BPBorder with the same
                        // spacing and rotated text.
                        for(; i > BPBorder; i -= GridStep, j += GridStep) {
                            if(j >= (MinDateTimeStep)) {
                                j = 0;
                            }
                            Graphik.DrawLine(GridPen, LPBorder, i, RPBorder, i, (int)mode);
                            GridYstartCoord_ = (i - BPBorder - 1);
                            if(j == 0 && GridYstartCoord_ > PerfWidth) {
                                DateTimePixCounter_ = i - BPBorder - 16 - 1;
                                if(Screen.Graphic.TimeEnable == 1) {
                                    TFont.Angle = 270;
                                    Graphik.DrawString(DTBotBorder.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(i - 2, LPBorder + 4, 100, 20));
                                }
                                if(Screen.Graphic.DateEnable == 1) {
                                    TFont.Angle = 270;
                                    Graphik.DrawString(DTBotBorder.ToString("dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), TFont, FontColor, new Rectangle(i - 2, RPBorder - 65, 100, 20));
                                }
                            }
                            DTBotBorder = DTBotBorder.Subtract(TimeSpan.FromMilliseconds(GridStep * Pspeed[Screen.Graphic.PaperSpeed]));
                        }
                    }
                }
                // Restores the true bottom time after the label walk.
                DTBotBorder = DTUpBorder.Subtract(Time_OnScreen);
                if(Screen.Graphic.PerfEnable == 1) {
                    Rectangle PerfRect;
                    if(mode == gAlign.Vertical) {
                        // The hole rectangle turns with the mode: 15 across the value axis and 10
                        // along the time axis.
                        PerfRect = new Rectangle(0, 0, PerfWidth, PerfHeight);
                    }
                    else {
                        PerfRect = new Rectangle(0, 0, PerfHeight, PerfWidth);
                    }
                    int i = 0;
                    PerfPeriod = 0;
                    PerfLength = 0;
                    PerfLength_ = 0;
                    // Holes are pre-drawn in both margins (j 0 left, j 1 right), every 109 rows
                    // from TPBorder, or from TPBorder-10 stepping -109 horizontally. PerfPeriod_
                    // ends as the distance from the last hole to BPBorder, seeding the bottom-edge
                    // cycle. The top counters start at 0, so the next top hole begins after 100
                    // scrolled rows, 109 rows behind the first.
                    PerfOffset = (PerforateAreaWidth - PerfWidth) / 2;
                    for(int j = 0; j < 2; j++) {
                        i = TPBorder - PerfHeight * (int)mode;
                        if(mode == gAlign.Vertical) {
                            PerfRect.X = LBorder * (1 - j) + PerfOffset + (RPBorder + 1) * j;
                        }
                        else {
                            PerfRect.Y = LBorder * (1 - j) + PerfOffset + (RPBorder + 1) * j;
                        }

                        // Continues while a whole hole still fits before BPBorder: vertically
                        // until i passes BPBorder-11, horizontally until i drops below
                        // BPBorder+11.
                        while(!((mode == gAlign.Vertical) && i > (BPBorder - PerfHeight - 1) || (mode == gAlign.Horizontal) && i < (BPBorder + PerfHeight + 1))) {
                            if(mode == gAlign.Vertical) {
                                PerfRect.Y = i;
                                PerfPeriod_ = BPBorder - (i + PerfHeight) - 1;
                            }
                            else {
                                PerfRect.X = i;
                                PerfPeriod_ = i - PerfHeight - BPBorder + 8;
                            }
                            Graphik.FillRectangle(PerfColor, PerfRect);
                            i += (1 + 108) * (1 + (-2 * (int)mode));
                        }
                    }
                }
                // Every pen restarts at LPBorder+1 with both previous columns there, so the first
                // WorkAddVal pass moves markers from the left edge. Value_new forces the first
                // conversion. FirstPoint, set in archive mode, makes the first record start a new
                // segment instead of drawing from LPBorder.
                for(Penci = 0; Penci < Screen.Pen.Count; Penci++) {
                    ((PenClass)Screen.Pen[Penci]).x = LPBorder + 1;
                    ((PenClass)Screen.Pen[Penci]).x1 = LPBorder + 1;
                    ((PenClass)Screen.Pen[Penci]).LastPoint = -8000;
                    ((PenClass)Screen.Pen[Penci]).Value_new = true;
                    ((PenClass)Screen.Pen[Penci]).xold = LPBorder + 1;
                    ((PenClass)Screen.Pen[Penci]).xold1 = LPBorder + 1;
                    ((PenClass)Screen.Pen[Penci]).grafMaxVal_new = false;
                    ((PenClass)Screen.Pen[Penci]).grafMinVal_new = false;
                    if(Screen.ParentDevice.TypeOfScreenData!=0) {
                        ((PenClass)Screen.Pen[Penci]).FirstPoint = true;
                    }else {
                        ((PenClass)Screen.Pen[Penci]).FirstPoint = false;
                    }
                }

                PenClass.UstClass ust = null;
                // These setpoint lines run the full length, from TPBorder to BPBorder, unlike the
                // short strokes WorkAddVal adds later. Pens without a positive ValueOnPixel are
                // skipped. The change flags are cleared so WorkAddVal does not redraw the marks
                // straight away.
                if(Screen.Graphic.UstEnable == 1) {
                    for(Penci = 0; Penci < Screen.Pen.Count; Penci++) {
                        if(((PenClass)Screen.Pen[Penci]).ValueOnPixel > 0) {
                            if(Screen.Graphic.Scale == 0) {
                                MinVal = ((PenClass)Screen.Pen[Penci]).MinVal;
                            }
                            for(int UstIndex = 0; UstIndex < ((PenClass)Screen.Pen[Penci]).Ust.Count; UstIndex++) {
                                ust = (PenClass.UstClass)((PenClass)Screen.Pen[Penci]).Ust[UstIndex];
                                if(ust.Type != 0) {
                                    try {
                                        if(Align == gAlign.Vertical) {
                                            // With Scale 0 MinVal was just set to the pen's own
                                            // minimum; otherwise it is the common minimum found
                                            // above.
                                            ust.x = LPBorder + (int)((ust.Value - MinVal) / ((PenClass)Screen.Pen[Penci]).ValueOnPixel);
                                        }
                                        else {
                                            ust.x = RPBorder - (int)((ust.Value - MinVal) / ((PenClass)Screen.Pen[Penci]).ValueOnPixel);
                                        }

                                        if(ust.x < LPBorder + 4) {
                                            ust.x = LPBorder + 4;
                                        }
                                        if(ust.x > RPBorder - 4) {
                                            ust.x = RPBorder - 4;
                                        }
                                    }
                                    catch {
                                        ust.x = LPBorder;
                                    }
                                    UstPen.Color = ((PenClass)Screen.Pen[Penci]).wPen.Color;
                                    Graphik.DrawLine(UstPen, ust.x, TPBorder - 1 - (-3 * ((int)mode)), ust.x, BPBorder, (int)mode); //size line
                                    if(ust.Type == 1) { //type max line
                                        UstPen.Color = System.Drawing.Color.Red;
                                        Graphik.DrawLine(UstPen, ust.x - 2 - (-4 * ((int)mode)), TPBorder - 1 - (-3 * ((int)mode)), ust.x - 2 - (-4 * ((int)mode)), BPBorder, (int)mode);
                                    }
                                    else { //min line
                                        UstPen.Color = System.Drawing.Color.Blue;
                                        Graphik.DrawLine(UstPen, ust.x + 2 + (-4 * ((int)mode)), TPBorder - 1 - (-3 * ((int)mode)), ust.x + 2 + (-4 * ((int)mode)), BPBorder, (int)mode);
                                    }
                                    ust.grafType_new = false;
                                    ust.grafValue_new = false;
                                }
                            }
                        }
                    }
                }
            }
            catch {
            }
            // Runs even after a swallowed exception: the frame pen turns red, the scroll flags
            // clear, and any pending speed change is dropped.
            UniPen.Color = System.Drawing.Color.Red;
            UpMoveFlag = DownMoveFlag = LitleMoveAfterShowArh = false;
            Screen.Graphic.PaperSpeed_new = false;
        }

        /// <summary>
        /// Background thread that fills the initial screen from the archive at below-normal
        /// priority. In live mode it first waits, polling every 10 ms, until WorkAddVal clears
        /// FirstLine or ThreadRunning is cleared. It then draws back from DTUpBorder and finally
        /// nulls RedrawThread, which StopThreads and ReDraw wait on.
        /// </summary>
        private void RedrawWork() {
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            while(FirstLine) {
                Thread.Sleep(PerfHeight);
                if(!ThreadRunning) {
                    break;
                }
            }
            try {
                if(ThreadRunning) {
                    // Reported as W100 if the fill throws; RedrawThread is still nulled
                    // afterwards.
                    ReDrawScreen(DTUpBorder);
                }
            }
            catch {
                Screen.ParentDevice.SendError("-> Диагностика: W100");
            }
            RedrawThread=null;
        }

        /// <summary>
        /// Fills the paper backward from StartTime, one row per Time_OnPix, drawing at TPBorder +
        /// ArhPos. It stops at DTBotBorder or when the row reaches BotLineWidth rows before
        /// BPBorder. In each row, every active pen consumes its records from newest to oldest down
        /// to the row time, drawing only values that widen the row's range; discrete pens get one
        /// state per row. ThreadRunning is checked throughout, and a completed fill requests the
        /// six-row nudge.
        /// </summary>
        private void ReDrawScreen(DateTime StartTime) {
            if(Screen.Pen.Count == 0) {
                return;
            }
            double MinVal, MaxVal;
            bool LastState=false;
            DateTime dt,tmpdt;
            DateTime tmpDt=StartTime;
            // Analog pens read 3000 records per block and discrete pens 30, backward from the row
            // time.
            int ArhTimeWidth = 3000;
            int dArh=30;
            dt=DTBotBorder;
            int WorkPenIndex = 0;
            bool FirstPoint = true;
            // FirstPoint is true only for the first row, when each pen's read position is set at
            // StartTime. Later fetches make no new SetIndex call.
            for(tmpdt=tmpDt;tmpdt>dt;) {
                if(!ThreadRunning) {
                    break;
                }
                WorkPenIndex=0;
                foreach(PenClass Pen in Screen.Pen) {
                    if(!ThreadRunning) {
                        break;
                    }
                    if(Pen.GMode == 1) {
                        if((Pen.DataIndex < 0) || FirstPoint) {
                            lock(this) {
                                if(!ThreadRunning) {
                                    break;
                                }
                                if(FirstPoint) Screen.ParentDevice.DataBase.SetIndex(Pen,tmpdt,-1);

                                if(!ThreadRunning) {
                                    break;
                                }
                                Screen.ParentDevice.DataBase.GetBlock(Pen,-ArhTimeWidth,out Pen.TmpArray); //view period
                            }//lock(this)

                            if(!ThreadRunning) {
                                break;
                            }
                            //если есть текущие точки любой строки
                            if(FirstPoint && Screen.ParentDevice.TypeOfScreenData==0) {
                                // In live mode the first block is extended with the pen's
                                // in-memory arDB points, copied under its SyncRoot. Since the walk
                                // starts at the last item, those points are read first.
                                lock(Pen.arDB.SyncRoot) {
                                    foreach(DB.PenData item in Pen.arDB) {
                                        Pen.TmpArray.Add(item);
                                    }
                                }
                            }
                            // Reading starts at the newest record; an empty block keeps index 0
                            // and the Count check skips it.
                            Pen.DataIndex = Pen.TmpArray.Count - 1;
                            if(Pen.DataIndex < 0) {
                                Pen.DataIndex = 0;
                            }
                        }

                        // LastPoint, MinVal and MaxVal restart at -8104 for each row. Example: row
                        // values 5, 7, 6, 9 in reading order draw 5, then 7 (above 5), skip 6
                        // (inside 5..7), then draw 9. Each row thus shows its extent without a
                        // segment per record.
                        MinVal = MaxVal = Pen.LastPoint = -8104;
                        lock(this) {
                            if(Pen.TmpArray.Count > 0) {
                                if(Pen.DataIndex >= 0) {
                                    // Records at or after the row time belong to this row; the
                                    // walk leaves DataIndex on the first older record for the next
                                    // row.
                                    while(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).DT >= tmpdt) {
                                        if(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 0) {
                                            Pen.FirstPoint = true;
                                            if(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 190 && ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error != 191) {
                                                Pen.ErrPix = true;
                                            }
                                        }
                                        else if(Pen.LastPoint != ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value) {
                                            if((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value < MinVal) || (((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value > MaxVal) || (MinVal == -8104)) {
                                                if(MinVal == -8104) {
                                                    MinVal = MaxVal = (float)((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value;
                                                }
                                                try {
                                                    if(Screen.Graphic.Scale == 0) {
                                                        MinValScale = Pen.MinVal;
                                                    }
                                                    if(Pen.ValueOnPixel > 0) {
                                                        if(Align == gAlign.Vertical) {
                                                            Pen.x1 = LPBorder + (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                        }
                                                        else {
                                                            Pen.x1 = RPBorder - (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                        }
                                                    }
                                                    if(Pen.x1 <= LPBorder) {
                                                        Pen.x1 = LPBorder + 1;
                                                    }
                                                    if(Pen.x1 >= RPBorder) {
                                                        Pen.x1 = RPBorder - 1;
                                                    }
                                                    Pen.LastPoint = ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value;
                                                }
                                                catch {
                                                    Pen.x1 = LPBorder + 1;
                                                }
                                                if(Pen.FirstPoint) {
                                                    Pen.xold1 = Pen.x1;
                                                    // A new segment starts on the current row.
                                                    // DrawPenVal is still called right after, so a short
                                                    // stub appears at the start point.
                                                    Pen.yold1 = TPBorder + ArhPos * (1 + (-2 * (int)Align));
                                                    Pen.FirstPoint = false;
                                                }
                                                
                                                Pen.ErrPix = false;
                                                DrawPenVal(WorkPenIndex, TPBorder + ArhPos * (1 + (-2 * (int)Align)));
                                                if(Pen.LastPoint < MinVal) {
                                                    MinVal = Pen.LastPoint;
                                                }
                                                if(Pen.LastPoint > MaxVal) {
                                                    MaxVal = Pen.LastPoint;
                                                }
                                            }
                                        }

                                        Pen.DataIndex--;
                                        if(Pen.DataIndex < 0 || !ThreadRunning) {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    WorkPenIndex++;
                }
                // Discrete pens follow the same per-row pattern with 30-record blocks. Ust takes
                // priority; otherwise Trend, Event and Channal are each read if set, and the block
                // read last is kept. The row shows true if any record consumed for it is true.
                // When none is consumed, it shows the next pending record's state, or LastPoint if
                // the block is empty.
                if(Screen.Graphic.DiskrEnable == 1) {
                    foreach(DPenClass DPen in Screen.DPen) {
                        if(!ThreadRunning) {
                            break;
                        }
                        if(!DPen.Error) {
                            if((DPen.DataIndex < 0) || FirstPoint) {
                                lock(this) {
                                    if(!ThreadRunning) {
                                        break;
                                    }
                                    if(DPen.Ust != null) {
                                        if(FirstPoint) Screen.ParentDevice.DataBase.SetIndex(DPen.Ust,tmpdt,-1);

                                        if(!ThreadRunning) {
                                            break;
                                        }
                                        Screen.ParentDevice.DataBase.GetBlock(DPen.Ust,-dArh, out DPen.TmpArray);
                                    }
                                    else {
                                        if(DPen.Trend != null) {
                                            if(FirstPoint) Screen.ParentDevice.DataBase.SetIndex(DPen.Trend,tmpdt,-1);

                                            if(!ThreadRunning) {
                                                break;
                                            }
                                            Screen.ParentDevice.DataBase.GetBlock(DPen.Trend, -dArh, out DPen.TmpArray);
                                        }
                                        if(DPen.Event != null) {
                                            if(FirstPoint) Screen.ParentDevice.DataBase.SetIndex(DPen.Event,tmpdt,-1);

                                            if(!ThreadRunning) {
                                                break;
                                            }
                                            Screen.ParentDevice.DataBase.GetBlock(DPen.Event,-dArh, out DPen.TmpArray);
                                        }
                                        if(DPen.Channal != null) {
                                            if(FirstPoint) Screen.ParentDevice.DataBase.SetIndex(DPen.Channal,tmpdt,-1);

                                            if(!ThreadRunning) {
                                                break;
                                            }
                                            Screen.ParentDevice.DataBase.GetBlock(DPen.Channal,-dArh, out DPen.TmpArray);
                                        }
                                    }
                                    DPen.DataIndex = DPen.TmpArray.Count - 1;
                                    if(DPen.DataIndex < 0) {
                                        DPen.DataIndex = 0;
                                    }
                                }//lock(this)
                            }
                        }
                        // A discrete pen in error with a linked pen is drawn on this row with that
                        // pen's ErrPix.
                        if(DPen.Error && (DPen.Pen != null)) {
                            MainForm.MForm.DiskretF.DrawDPen(DPen, TPBorder + ArhPos * (1 + (-2 * (int)Align)), DPen.Pen.ErrPix);
                        }
                        else {
                            LastState = DPen.LastPoint;
                            lock(this) {
                                if(DPen.TmpArray.Count > 0) {
                                    if((DPen.DataIndex >= 0) && (DPen.DataIndex < DPen.TmpArray.Count)) {
                                        LastState = ((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                        while(((DB.SetData)DPen.TmpArray[DPen.DataIndex]).DT >= tmpdt) {
                                            DPen.LastPoint = !((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                            if(!LastState) {
                                                LastState = ((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                            }
                                            DPen.DataIndex--;
                                            if(DPen.DataIndex < 0) {
                                                break;
                                            }
                                        }
                                    }
                                }
                                MainForm.MForm.DiskretF.DrawDPen(DPen, TPBorder + ArhPos * (1 + (-2 * (int)Align)), LastState);
                            }//lock(this)
                        }
                    }
                }

                // Live scrolling also advances ArhPos, so the row step is taken under the lock and
                // the next row position may jump ahead with the moved content.
                lock(this) {
                    ArhPos++;
                    tmpdt = tmpdt.Subtract(Time_OnPix);
                }
                // Stops at BotLineWidth rows before BPBorder, the same limit DrawPenVal(int,int)
                // enforces.
                if(Align == gAlign.Vertical) {
                    if(TPBorder + ArhPos > BPBorder - BotLineWidth) {
                        break;
                    }
                }
                else {
                    if(TPBorder - ArhPos < BPBorder + (BotLineWidth)) {
                        break;
                    }
                }
                FirstPoint = false;
            }
            // The buffers are released afterwards; WorkPaperMove refills them at the start of its
            // next scroll run.
            foreach(PenClass Pen in Screen.Pen) {
                Pen.TmpArray.Clear();
                Pen.TmpArray.TrimToSize();
            }
            if(Screen.Graphic.DiskrEnable == 1) {
                foreach(DPenClass DPen in Screen.DPen) {
                    DPen.TmpArray.Clear();
                    DPen.TmpArray.TrimToSize();
                }
            }
            if(Screen.Graphic.DiskrEnable == 1) {
                MainForm.MForm.DiskretF.ReSetNames();
            }
            // A cancelled fill does not request the nudge.
            if(!ThreadRunning) {
                return;
            }
            LitleMoveAfterShowArh = true;
        }

        /// <summary>
        /// Variant of the backward fill that reads no blocks from the archive. It draws only from
        /// each pen's in-memory arDB points and the existing discrete buffers. Time is split into
        /// chunks: speed indexes 0 to 2 use a twentieth of the screen span, 3 a tenth, 4 a half,
        /// and higher indexes the whole span. For example, index 3 with 260 rows gives 7500*260/10
        /// = 195000 ms per chunk.
        /// </summary>
        private void ReDrawScreen_old(DateTime StartTime) {
            if(Screen.Pen.Count == 0) {
                return;
            }
            int SpeedPixelsOnSec = 0;

            double MinVal, MaxVal;
            bool LastState=false;
            bool FirstPoint = false;
            DateTime dt,tmpdt,StepEnd;
            DateTime tmpDt=StartTime;
            if(Align == gAlign.Vertical) {
                SpeedPixelsOnSec = (BPBorder - TPBorder - 2);
            }
            else {
                SpeedPixelsOnSec = (TPBorder - BPBorder - 1);
            }
            TimeSpan ts = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed] * SpeedPixelsOnSec);
            dt=DTBotBorder;

            int WorkPenIndex = 0;
            switch(Screen.Graphic.PaperSpeed) {
                case 0: //90 sec
                    ts = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed] * SpeedPixelsOnSec / 20);
                    break;
                case 1: //90 sec
                    ts = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed] * SpeedPixelsOnSec / 20);
                    break;
                case 2: //90 sec
                    ts = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed] * SpeedPixelsOnSec / 20);
                    break;
                case 3: //90 sec
                    ts = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed] * SpeedPixelsOnSec / PerfHeight);
                    break;
                case 4: //90 sec
                    ts = TimeSpan.FromMilliseconds(Pspeed[Screen.Graphic.PaperSpeed] * SpeedPixelsOnSec / 2);
                    break;
            }
            WorkPenIndex=0;
            FirstPoint = true;
            for(tmpdt = tmpDt; tmpdt > dt; ) {
                if(!ThreadRunning) {
                    break;
                }
                StepEnd = tmpdt.Subtract(ts);
                foreach(PenClass Pen in Screen.Pen) {
                    if(Pen.GMode == 1) {
                        if(FirstPoint) {
                            lock(Pen.arDB.SyncRoot) {
                                foreach(DB.PenData item in Pen.arDB) {
                                    Pen.TmpArray.Add(item);
                                }
                            }
                        }
                    }
                    // Every chunk resets each read index to the newest buffered record, but arDB
                    // points are appended only in the first chunk.
                    Pen.DataIndex = Pen.TmpArray.Count - 1;
                }

                if(Screen.Graphic.DiskrEnable == 1) {
                    foreach(DPenClass DPen in Screen.DPen) {
                        DPen.DataIndex = DPen.TmpArray.Count - 1;
                    }
                }
                // Rows in the chunk are drawn one at a time under the lock, with the same
                // range-widening rule as ReDrawScreen.
                while(tmpdt > StepEnd) {
                    if(!ThreadRunning) {
                        break;
                    }
                    lock(this) {
                        WorkPenIndex=0;
                        foreach(PenClass Pen in Screen.Pen) {
                            MinVal = MaxVal = -8104;
                            if(Pen.GMode == 1) {
                                if(Pen.TmpArray.Count > 0) {
                                    if(Pen.DataIndex >= 0) {
                                        while(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).DT >= tmpdt) {
                                            // LastPoint is not reset per row here, so a steady
                                            // value is drawn once until it changes.
                                            if(Pen.LastPoint != ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value) {
                                                if((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value < MinVal) || (((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value > MaxVal) || (MinVal == -8104)) {
                                                    if(MinVal == -8104) {
                                                        MinVal = MaxVal = (float)((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value;
                                                    }
                                                    try {
                                                        if(Screen.Graphic.Scale == 0) {
                                                            MinValScale = Pen.MinVal;
                                                        }
                                                        if(Pen.ValueOnPixel > 0) {
                                                            if(Align == gAlign.Vertical) {
                                                                Pen.x1 = LPBorder + (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                            }
                                                            else {
                                                                Pen.x1 = RPBorder - (int)((((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value - MinValScale) / Pen.ValueOnPixel);
                                                            }
                                                        }
                                                        if(Pen.x1 <= LPBorder) {
                                                            Pen.x1 = LPBorder + 1;
                                                        }
                                                        if(Pen.x1 >= RPBorder) {
                                                            Pen.x1 = RPBorder - 1;
                                                        }
                                                        Pen.LastPoint = ((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Value;
                                                    }
                                                    catch {
                                                        Pen.x1 = LPBorder + 1;
                                                    }
                                                    if(Pen.FirstPoint) {
                                                        Pen.xold1 = Pen.x1;
                                                        Pen.yold1 = TPBorder + ArhPos * (1 + (-2 * (int)Align));
                                                        Pen.FirstPoint = false;
                                                       }

                                                    // Records with a positive Error are still drawn;
                                                    // they only set ErrPix.
                                                    if(((DB.PenData)Pen.TmpArray[Pen.DataIndex]).Error > 0) {
                                                        Pen.ErrPix = true;
                                                    } else {
                                                        Pen.ErrPix = false;
                                                    }                                                    
                                                    DrawPenVal(WorkPenIndex, TPBorder + ArhPos * (1 + (-2 * (int)Align)));
                                                    if(Pen.LastPoint < MinVal) {
                                                        MinVal = Pen.LastPoint;
                                                    }
                                                    if(Pen.LastPoint > MaxVal) {
                                                        MaxVal = Pen.LastPoint;
                                                    }
                                                }
                                            }

                                            Pen.DataIndex--;
                                            if(Pen.DataIndex < 0) {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            WorkPenIndex++;
                        }
                        if(Screen.Graphic.DiskrEnable == 1) {
                            foreach(DPenClass DPen in Screen.DPen) {
                                LastState = DPen.LastPoint;
                                if(DPen.Error && (DPen.Pen != null)) {
                                    MainForm.MForm.DiskretF.DrawDPen(DPen, TPBorder + ArhPos * (1 + (-2 * (int)Align)), DPen.Pen.ErrPix);
                                }
                                else {
                                    // For discrete pens, the row state follows consumed states
                                    // until the first false one, and its inverse is drawn. States
                                    // true, true, false, true give LastState false, so true is
                                    // drawn. With nothing consumed, the inverse of LastPoint is
                                    // drawn. FirstPoint is reused as the running flag.
                                    FirstPoint = true;
                                    if(DPen.TmpArray.Count > 0) {
                                        if(DPen.DataIndex >= 0) {
                                            while(((DB.SetData)DPen.TmpArray[DPen.DataIndex]).DT >= tmpdt) {
                                                if(FirstPoint) {
                                                    FirstPoint = LastState = ((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                                }
                                                DPen.LastPoint = ((DB.SetData)DPen.TmpArray[DPen.DataIndex]).State;
                                                DPen.DataIndex--;
                                                if(DPen.DataIndex < 0) {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    MainForm.MForm.DiskretF.DrawDPen(DPen, TPBorder + ArhPos * (1 + (-2 * (int)Align)), !LastState);
                                }
                            } // Обойма DPen
                        } // if(Screen.Graphic.DiskrEnable == 1)
                        ArhPos++;
                        if(Align == gAlign.Vertical) {
                            if(TPBorder + ArhPos > BPBorder - BotLineWidth) {
                                break;
                            }
                        }
                        else {
                            // The horizontal limit here is one row closer to BPBorder than the
                            // chunk-level check below.
                            if(TPBorder - ArhPos < BPBorder + (BotLineWidth - 1)) {
                                break;
                            }
                        }
                        tmpdt = tmpdt.Subtract(Time_OnPix);
                        if(tmpdt <= dt) {
                            break;
                        }
                    } // lock
                } // Цикл по времени
                if(Align == gAlign.Vertical) {
                    if(TPBorder + ArhPos > BPBorder - BotLineWidth) {
                        break;
                    }
                }
                else {
                    if(TPBorder - ArhPos < BPBorder + BotLineWidth) {
                        break;
                    }
                }
                // The next chunk starts at this chunk's end time.
                tmpdt = StepEnd;
                FirstPoint = false;
            }
            foreach(PenClass Pen in Screen.Pen) {
                Pen.TmpArray.Clear();
                Pen.TmpArray.TrimToSize();
            }
            if(Screen.Graphic.DiskrEnable == 1) {
                foreach(DPenClass DPen in Screen.DPen) {
                    DPen.TmpArray.Clear();
                    DPen.TmpArray.TrimToSize();
                }
            }
        }

        /// <summary>
        /// Prepares the form for Screen and shows it; drawing starts on the next Paint. The workers
        /// are stopped first, and Show does nothing if any of them is still alive. Deleted pens are
        /// removed, colours and band sizes are taken from the screen settings, and pens and fonts
        /// are created. Mode is cast to gAlign, so 0 is vertical and 1 horizontal.
        /// </summary>
        public void Show(SELVETIX.Variables.ScreenClass Screen, int X, int Y, int Width, int Height, byte Mode) {
            StopThreads();

            if(!(SetPointThread == null && PMoveThread == null && ArhViewThread == null && RedrawThread == null)) {
                return;
            }
            this.Screen = Screen;

            //remove deleted pens from list
            lock(Screen.Pen.SyncRoot) {
                for(int i=0;i<Screen.Pen.Count;i++) {
                    if(((SELVETIX.Variables.NamesClass)Screen.Pen[i]).Deleted) {
                        // i-- offsets the shift that RemoveAt causes, so two deleted pens in a row
                        // are both removed.
                        Screen.Pen.RemoveAt(i--);
                    }
                }
            }
            // Colours come from ColorList by their configured index; holes are always blue and the
            // live frame black.
            PaperColor = SELVETIX.Variables.Constants_Enums.ColorList[(int)Screen.Graphic.PaperColor];
            GridColor = SELVETIX.Variables.Constants_Enums.ColorList[(int)Screen.Graphic.GridColor];
            FontColor = SELVETIX.Variables.Constants_Enums.ColorList[(int)Screen.Graphic.FontColor];
            CantColor = System.Drawing.Color.Black;
            PerfColor = System.Drawing.Color.Blue;

            BackColor = PaperColor;
            Location = new System.Drawing.Point(X, Y);
            ClientSize = new System.Drawing.Size(Width, Height);

            // Band sizes must be set here, before FirstPaint uses them to place TPBorder and the
            // paper margins.
            if(Screen.Graphic.PerfEnable == 1) {
                PerforateAreaWidth = 25;
            }
            else {
                PerforateAreaWidth = 2;
            }
            if(Screen.Graphic.Scale == 1 || Screen.Pen.Count == 1) {
                TimeScaleArea = 20;
            }
            else {
                TimeScaleArea = 0;
            }
            if(Screen.Graphic.PenEnable == 1) {
                PenAreaHeight = PerfWidth;
            }
            else {
                PenAreaHeight = RamkaWidth + 2;
            }
            // With the discrete panel enabled, OkReady starts false and WorkPaperMove skips every
            // step until it becomes true.
            if(Screen.Graphic.DiskrEnable == 0) {
                Screen.Graphic.OkReady = true;
            }
            else {
                Screen.Graphic.OkReady = false;
            }
            // The frame pen starts black in live mode and red in archive mode; FirstPaint sets it
            // red at its end.
            if(Screen.ParentDevice.TypeOfScreenData == 0) {
                UniPen = new DrawingVALMETRA.PenVALMETRA(CantColor);
            }
            else {
                UniPen = new DrawingVALMETRA.PenVALMETRA(System.Drawing.Color.Red);
            }
            GridPen = new DrawingVALMETRA.PenVALMETRA(GridColor);
            PerfPen = new DrawingVALMETRA.PenVALMETRA(PerfColor);
            ErasePen = new DrawingVALMETRA.PenVALMETRA(PaperColor);
            UstPen = new DrawingVALMETRA.PenVALMETRA(System.Drawing.Color.Blue, 2);

            TFont = new OpenNETCF.Drawing.FontEx("GenericSansSerif", 8, FontStyle.Regular);
            ChanValFont = new OpenNETCF.Drawing.FontEx("GenericSansSerif", 16, FontStyle.Bold);

            Align = (gAlign)Mode;

            // Makes the next Paint create the drawing surface, lay out the paper and start the
            // workers.
            FirstDraw = true;
            BringToFront();
            base.Show();
        }

        /// <summary>
        /// Stops every worker and waits for it. Under the lock, the timers are disposed and nulled,
        /// so a callback starting later sees null and returns; a running one is awaited through its
        /// busy flag, up to 100 polls of 100 ms. The threads are signalled and BreakFlag is raised.
        /// Their exit is awaited outside the lock, up to 600 polls (about 60 s) each, because both
        /// take lock(this) while working. An overrun raises an error event and stops waiting.
        /// </summary>
        private void StopThreads() {
            int Delay = 0;

            lock(this) {
                if(PMoveThread != null) {
                    PMoveThread.Dispose();    //delete thread
                    PMoveThread = null;
                    Delay = 0;
                    while(ThreadPMoveRunning) {
                        Thread.Sleep(PerfStep);
                        Delay++;
                        if(Delay > PerfStep) {
                            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток PMoveThread.", 0));
                            break;
                        }
                    }
                }
                if(SetPointThread != null) {
                    SetPointThread.Dispose();    //delete thread
                    SetPointThread = null;
                    Delay = 0;
                    while(ThreadSetPointRunning) {
                        Thread.Sleep(PerfStep);
                        Delay++;
                        if(Delay > PerfStep) {
                            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток SetPointThread.", 0));
                            break;
                        }
                    }
                }
                // The threads are only signalled here; they see the flags inside their loops.
                if(ArhViewThread != null) {
                    ArhViewWorkRun = false;
                }
                if(RedrawThread != null) {
                    ThreadRunning = false;
                }
                // BreakFlag stays raised for the whole wait and is lowered at the end.
                if(Screen != null) {
                    Screen.ParentDevice.DataBase.BreakFlag = true;
                }
            }
            Delay = 0;
            while(RedrawThread != null) {
                Thread.Sleep(PerfStep);
                Delay++;
                if(Delay > 600) {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток RedrawThread.", 0));
                    break;
                }
            }

            Delay = 0;
            while(ArhViewThread != null) {
                Thread.Sleep(PerfStep);
                Delay++;
                if(Delay > 600) {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("->Невозможно закрыть поток ArhViewThread.", 0));
                    break;
                }
            }
            if(Screen != null) {
                Screen.ParentDevice.DataBase.BreakFlag = false;
            }
        }

        /// <summary>
        /// Frees the pens, fonts and drawing surface after stopping the threads. A form shown but
        /// not yet painted is hidden too, and its first Paint then starts nothing.
        /// </summary>
        public bool End() {
            FirstDraw = false;
            StopThreads();
            // The lock waits for any drawing step still in progress before the pens and the
            // surface are freed.
            lock(this) {
                if(UniPen != null) { UniPen.Dispose(); UniPen = null; }
                if(GridPen != null) { GridPen.Dispose(); GridPen = null; }
                if(PerfPen != null) { PerfPen.Dispose(); PerfPen = null; }
                if(ErasePen != null) { ErasePen.Dispose(); ErasePen = null; }
                if(UstPen != null) { UstPen.Dispose(); UstPen = null; }
                if(TFont != null) { TFont.Dispose(); TFont = null; }
                if(ChanValFont != null) { ChanValFont.Dispose(); ChanValFont = null; }
                if(Graphik != null) { Graphik.Dispose(); Graphik = null; }
                Visible = false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the chart in place. It stops the workers, then picks the top time: the device
        /// time in live mode, or the current top edge in archive mode so the view stays put. It
        /// then lays the paper out again and restarts the workers, like the first Paint does.
        /// Finally it blocks the caller until the initial fill finishes, polling every 100 ms for
        /// up to about 60 s before reporting an error.
        /// </summary>
        public void ReDraw() {
            StopThreads();
            if(Screen.ParentDevice.TypeOfScreenData == 0) {
                Screen.TimeToShow = Screen.ParentDevice.Now_Time;
            }
            else {
                Screen.TimeToShow = DTUpBorder;
            }
            Refresh();
            if(Screen.Graphic.DiskrEnable == 1) {
                MainForm.MForm.DiskretF.ReDraw();
            }
            if(Screen.ParentDevice.TypeOfScreenData == 0) {
                UniPen.Color = CantColor;
            }
            else {
                UniPen.Color = System.Drawing.Color.Red;
            }
            // An out-of-range speed index falls back to Length-3, index 7 (250 ms per row).
            if(Screen.Graphic.PaperSpeed >= Pspeed.Length) {
                Screen.Graphic.PaperSpeed = (byte)(Pspeed.Length-3);
            }
            FirstPaint(Align);
            if(Screen.ParentDevice.TypeOfScreenData == 0) {
                PMoveThread = new System.Threading.Timer(WorkPaperMove, null, 0, Pspeed[Screen.Graphic.PaperSpeed]);
                FirstLine = true;
                SetPointThread = new System.Threading.Timer(WorkAddVal, null, 0, ValueRefreshReqestPeriod);
            }
            else {
                FirstLine = false;
                ArhViewThread = new Thread(ArhViewWork);
                ArhViewThread.Start();
            }
            // ThreadRunning must be true before the redraw thread starts, or RedrawWork skips the
            // fill.
            ThreadRunning = true;
            RedrawThread = new Thread(RedrawWork);
            RedrawThread.Start();
            int Delay=0;
            while(RedrawThread != null) {
                Thread.Sleep(PerfStep);
                Delay++;
                if(Delay>600) {
                    Screen.ParentDevice.SendError("->Слишком долгая перерисовка экрана.");
                    break;
                }
            }
        }


        /// <summary>
        /// Only the first Paint after Show does any work: it creates the drawing surface, lays out
        /// the paper, and starts the redraw thread plus either the live timers or the archive
        /// thread. Later paints return at once.
        /// </summary>
        private void GraphikForm_Paint(object sender, PaintEventArgs e) {
            if(FirstDraw) {
                // The drawing surface exists only from here on, so FirstPaint and all the workers
                // must come after it.
                Graphik = DrawingVALMETRA.GraphicsVALMETRA.FromControl(this);

                if(Screen.Graphic.PaperSpeed >= Pspeed.Length) {
                    Screen.Graphic.PaperSpeed = (byte)(Pspeed.Length-3);
                }
                FirstPaint(Align);
                ThreadRunning = true;
                RedrawThread = new Thread(RedrawWork);
                RedrawThread.Start();                
                // Both live timers fire immediately: WorkPaperMove at the paper-speed period and
                // WorkAddVal every 500 ms. FirstLine holds scrolling back until the first
                // WorkAddVal pass.
                if(Screen.ParentDevice.TypeOfScreenData == 0) {
                    PMoveThread = new System.Threading.Timer(WorkPaperMove, null, 0, Pspeed[Screen.Graphic.PaperSpeed]);
                    FirstLine = true;
                    SetPointThread = new System.Threading.Timer(WorkAddVal, null, 0, ValueRefreshReqestPeriod);
                }
                else {
                    // Archive mode needs no first-pass wait; ArhViewWork starts polling at once
                    // but scrolls only after the fill.
                    FirstLine = false;
                    ArhViewThread = new Thread(ArhViewWork);
                    ArhViewThread.Start();
                }
                // Cleared last, so later paints return at once.
                FirstDraw = false;
            }
        }
    }
}
