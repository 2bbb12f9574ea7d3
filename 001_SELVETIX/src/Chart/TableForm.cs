/*
 * Draws a table of channel cells on a borderless Windows Forms form and keeps their values and
 * threshold states current from a background thread. Show stores the ScreenClass, removes pens
 * marked Deleted, picks colors and band proportions for the chosen layout, and sets FirstDraw. The
 * next Paint creates the drawing surface, lays out up to twelve cells in FirstPaint and starts
 * Work. After each 500 ms sleep, Work rebuilds cells whose mode, unit or name changed through
 * ReDrawCell, then repaints value text, max/min figures and high/low markers. The cell rectangle
 * arrays and the per-pen *_new and Ust*Seted flags are the state these methods share, and End
 * stops the thread before it releases pens, fonts and the surface.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using DrawingVALMETRA;
using OpenNETCF;
using OpenNETCF.Drawing;
using SELVETIX.Variables;

namespace Chart
{
    public class TableForm : Form
    {
        private enum gUst : byte
        {
            None = 0,
            High = 1,
            Low = 2
        } 
        /// <summary>
        /// Layout chosen by the Mode byte passed to Show: Vertical stacks one row per pen,
        /// Horizontal gives one column per pen, and AllScreen arranges a grid whose size FirstPaint
        /// picks from the pen count.
        /// </summary>
        private enum gAlign : byte
        {
            Vertical = 0,
            Horizontal = 1,
            AllScreen = 2
        }

        #region Поля
        /// <summary>
        /// Subtracted once from the usable width or height before that span is divided among the
        /// cells.
        /// </summary>
        private const int RamkaWidth = 1;               //Ширина рамок, разделяющих каналы
        /// <summary>
        /// Inset between a cell's outer bounds (the *b arrays) and its inner bounds; with the extra
        /// 1 added in FirstPaint and ReDrawCell, the inner box sits 2 pixels inside on each side.
        /// </summary>
        private const int RectStep = 1;
        /// <summary>
        /// Caps row height only in Vertical layout, so a few pens do not stretch into very tall
        /// rows.
        /// </summary>
        private const int MaxCellHeight = 80;
        /// <summary>
        /// Fraction of the inner cell height given to each max/min or Hi/Lo text band in AllScreen
        /// layout; an inner height of 94 gives MMHLArea = 7.
        /// </summary>
        private const float MaxMinHiLoH = 0.08f;		//Макс/Мин Уставки max/min
        private const float ValNameFH = 0.7f;         //Название канала
        private const float ValEizmFH = 0.75f;          //Ед. изм.
        private const float ValFH = 0.75f;              //Значение канала
        /// <summary>
        /// Cell backgrounds: OffColor when the pen's GMode is 0, AlarmColor for a flagged cell
        /// whose active events include Cost 0 (and for any flagged cell in ReDrawCell), and
        /// WarningColor otherwise in Work.
        /// </summary>
        private Color OffColor = Color.Black;
        private Color AlarmColor = Color.OrangeRed;
        private Color WarningColor = Color.Yellow;
        
        /// <summary>
        /// Set by Show and cleared by Work or End; Form_Paint builds the table only while it is
        /// true.
        /// </summary>
        public bool FirstDraw;
        /// <summary>
        /// Loop condition for Work; Show and End clear it and then wait for Testthread to become
        /// null.
        /// </summary>
        private bool ThreadRunning = false;
        /// <summary>
        /// Drawing surface for this form, created on the first Paint after Show and disposed by
        /// End; all cell drawing goes through it.
        /// </summary>
        private GraphicsVALMETRA Table;
        private ScreenClass Screen;

        /// <summary>
        /// Fractions of the inner cell height reserved for the name band and the unit band; Show
        /// sets both per layout and optional rows, and FirstPaint turns them into NameArea and
        /// EizmArea.
        /// </summary>
        private float ValNameH = 0.3f;			//Заполнение области под название от высоты строки таблицы 
        private float ValEizmH = 0.3f;			//Заполнение области под ед. изм. от высоты строки таблицы
        /// <summary>
        /// Inner edges of the triple frame drawn by FirstPaint; the cells are laid out between
        /// them.
        /// </summary>
        private int LPBorder;
        private int RPBorder;
        private int TPBorder;
        private int BPBorder;
        /// <summary>
        /// Shared outline pen; ReDrawCell switches it to gray and white for the bevel and then back
        /// to black.
        /// </summary>
        private PenVALMETRA UniPen;

        /// <summary>
        /// Fonts sized in FirstPaint from the first cell's inner height and disposed by End.
        /// </summary>
        private FontEx ChanValFont;
        private FontEx ChanTextFont;
        private FontEx ChanEizmFont;
        private FontEx ChanMMHLFont;

        private Color PaperColor;	//Цвет фона таблицы на время изменения Серый
        private Color CantColor;		//Цвет текста и рамки
        private Color BackRectColor;	//Цвет задника каждой ячейки отображаемого канала

        /// <summary>
        /// Pixel heights of the name, unit and max/min bands, taken from cell 0 in FirstPaint and
        /// used for every cell.
        /// </summary>
        private int NameArea;
        private int EizmArea;
        private int MMHLArea;
        private gAlign Align;

        /// <summary>
        /// Worker running Work; Work sets this back to null when it exits, and that is what Show
        /// and End wait for.
        /// </summary>
        private Thread Testthread;

        /// <summary>
        /// Outer bounds of each cell, filled by FirstPaint; there are twelve slots, which is why
        /// layout and ReDrawCell stop past index 11.
        /// </summary>
        private int[] rX1b = new int[12];
        private int[] rY1b = new int[12];
        private int[] rX2b = new int[12];
        private int[] rY2b = new int[12];
        /// <summary>
        /// Inner bounds; ReDrawCell recomputes them from the outer bounds and narrows the vertical
        /// span to the value band, which Work then clears and writes into.
        /// </summary>
        private int[] rX1 = new int[12];
        private int[] rY1 = new int[12];
        private int[] rX2 = new int[12];
        private int[] rY2 = new int[12];
        /// <summary>
        /// Reset to 1 for each pen in Work and dropped to 0 when any active threshold event has
        /// Cost 0; it then picks AlarmColor over WarningColor for the value background.
        /// </summary>
        private byte UstCost = 1;
        #endregion

        #region Конструктор
        public TableForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Default size and position only; Show replaces Location and ClientSize before the form
        /// appears. Paint is the one event hooked, and it starts the whole drawing cycle.
        /// </summary>
        private void InitializeComponent()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ClientSize = new Size(570, 304);
            this.ControlBox = false;
            this.Font = new Font("Microsoft Sans Serif", 20F, FontStyle.Bold);
            this.Location = new Point(0, 40);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "TableForm";
            this.Paint += new PaintEventHandler(this.Form_Paint);
        }
        #endregion

        #region Основная функция работы формы
        /// <summary>
        /// Runs on Testthread until ThreadRunning is cleared. On each pass it walks every pen and
        /// rebuilds the cell if its mode, unit or name changed. It compares active threshold events
        /// with the UstHiSeted/UstLoSeted flags to draw or clear the markers, picks the background,
        /// and redraws the value and max/min only when the pen flags say they changed or frame data
        /// is shown. Any exception in a pass is reported with the last stmp step, and the loop
        /// carries on.
        /// </summary>
        private void Work()
        {
            Double val = 0;
            String txt = "";
            bool UstHiset = false;
            bool UstLoSet = false;
            Color back = BackRectColor;
            int f = 0;
            Color FP;
            PenClass P;
            int speace = 0;
            // Progress tag updated through each pass and sent with the diagnostic message, so a
            // failure report shows the last step reached.
            string stmp="0";
            // Clearing FirstDraw here stops later Paint events from rebuilding the table and
            // starting a second thread. End clears it too, so a Paint after End starts nothing.
            if (FirstDraw)
            {
                FirstDraw = false;
            }

            while (ThreadRunning)
            {
                Thread.Sleep(500);
                stmp = "1";
                // Checked again after the sleep so a stop request made during the 500 ms wait ends
                // the thread without one more drawing pass.
                if (ThreadRunning == false)
                {
                    // Clearing Testthread is the signal that Show and End poll for.
                    Testthread = null;
                    return;
                }
                try
                {
                    for (int y = 0; y < Screen.Pen.Count; y++)
                    {
                        P = (PenClass)Screen.Pen[y];
                        // ReDrawCell clears these *_new flags, so a changed cell is rebuilt once
                        // and afterwards only updated.
                        if (P.GMode_new || P.Razm_new || P.Name_new)
                        {
                            ReDrawCell(y);
                        }
                        stmp = "2";
                        UstHiset = false;
                        UstLoSet = false;
                        UstCost = 1;
                        // f selects the larger, boxed markers used in AllScreen layout.
                        if (Align == gAlign.AllScreen)
                        {
                            f = 1;
                        }
                        else
                        {
                            f = 0;
                        }
                        // Threshold events are read only for live data; when TypeOfScreenData is 1
                        // and the graphic is visible, both local flags stay false, so markers are
                        // cleared while frame data from Screen.TmpArray is shown.
                        if (Screen.ParentDevice.TypeOfScreenData == 0 || Screen.Graphic.Visible == 0)
                        {
                            foreach (PenClass.UstClass ust in P.Ust)
                            {
                                // Only events with Event set count. Type 1 marks a high threshold
                                // and Type 2 a low one, other types are ignored, and a single Cost
                                // 0 event is enough to switch to AlarmColor.
                                if (ust.Event)
                                {
                                    switch (ust.Type)
                                    {
                                        case 1:
                                            UstHiset = true; break;
                                        case 2:
                                            UstLoSet = true; break;
                                    }
                                    if (ust.Cost == 0)
                                    {
                                        UstCost = 0;
                                    }
                                }
                            }
                        }
                        // Drawing happens only on a change of state: the pen's flag remembers what
                        // was last drawn, so a steady alarm is not redrawn on every pass.
                        if (UstHiset != P.UstHiSeted)
                        {
                            if (UstHiset)
                            {
                                P.UstHiSeted = true;
                                // The cell is rebuilt only when no low marker is present, so an
                                // existing low marker is not wiped out.
                                if (!P.UstLoSeted)
                                    ReDrawCell(y);
                                if (f == 1)
                                {
                                    Table.FillRectangle(Color.Red, new Rectangle(rX2b[y] - 32, rY1b[y] + 2, 30, 20));
                                    Table.TRPointer(rX2b[y] - 16, rY1b[y] + 7, Color.White, 2, 2);
                                }
                                else
                                {
                                    Table.TRPointer(rX2b[y] - 10, rY1b[y] + 2, Color.Red, 2, 1);
                                    Table.TRPointer(rX2b[y] - 10, rY1b[y] + 2, Color.White, 2, 2);
                                }
                                // Set again because ReDrawCell clears both flags on the pen.
                                P.UstHiSeted = true;
                            }
                            else
                            {
                                // When the high event ends and there is no low marker, the whole
                                // cell is rebuilt. Otherwise the high marker is painted over in
                                // AlarmColor, the background ReDrawCell gives a cell with either
                                // flag set.
                                P.UstHiSeted = false;
                                if (!P.UstLoSeted)
                                    ReDrawCell(y);
                                else
                                {
                                    Table.TRPointer(rX2b[y] - 10, rY1b[y] + 2, AlarmColor, 2, 1);
                                    if (f == 1)
                                        Table.FillRectangle(AlarmColor, new Rectangle(rX2b[y] - 32, rY1b[y] + 2, 30, 20));
                                }
                            }
                        }
                        // Mirror of the high case at the bottom edge of the cell, using blue and
                        // rY2b instead of red and rY1b.
                        if (UstLoSet != P.UstLoSeted)
                        {
                            if (UstLoSet)
                            {
                                P.UstLoSeted = true;
                                if (!P.UstHiSeted)
                                    ReDrawCell(y);
                                if (f == 1)
                                {
                                    Table.FillRectangle(Color.Blue, new Rectangle(rX2b[y] - 32, rY2b[y] - 22, 30, 20));
                                    Table.TRPointer(rX2b[y] - 16, rY2b[y] - 7, Color.White, 3, 2);
                                }
                                else
                                {
                                    Table.TRPointer(rX2b[y] - 10, rY2b[y] - 3, Color.Blue, 3, 1);
                                    Table.TRPointer(rX2b[y] - 10, rY2b[y] - 3, Color.White, 3, 2);
                                }
                                // Set again after a possible ReDrawCell, which clears both flags.
                                P.UstLoSeted = true;
                            }
                            else
                            {
                                P.UstLoSeted = false;
                                if (!P.UstHiSeted)
                                    ReDrawCell(y);
                                else
                                {
                                    Table.TRPointer(rX2b[y] - 10, rY2b[y] - 3, AlarmColor, 3, 1);
                                    if (f == 1)
                                        Table.FillRectangle(AlarmColor, new Rectangle(rX2b[y] - 32, rY2b[y] - 22, 30, 20));
                                }
                            }
                        }
                        stmp = "3";
                        // Background for the value area: AlarmColor or WarningColor by UstCost
                        // while a threshold is flagged on live data, OffColor when GMode is 0, and
                        // the table color otherwise.
                        if ((P.UstHiSeted || P.UstLoSeted) &&
                            (Screen.ParentDevice.TypeOfScreenData == 0 || Screen.Graphic.Visible == 0))
                        {
                            if (UstCost == 0)
                                back = AlarmColor;
                            else
                                back = WarningColor;
                        }
                        else if (P.GMode == 0)
                            back = OffColor;
                        else
                            back = BackRectColor;
                        // Teal replaces a pen color that equals the background, so the value text
                        // stays visible.
                        if (P.wPen.Color == back)
                            FP = Color.Teal;
                        else
                            FP = P.wPen.Color;
                        stmp = "4";
                        // Value text is redrawn when the pen marks it new, and on every pass while
                        // frame data from Screen.TmpArray is shown, because that path does not
                        // check tValue_new.
                        if (P.tValue_new || (Screen.ParentDevice.TypeOfScreenData == 1 && Screen.Graphic.Visible == 1))
                        {
                            stmp = "5";
                            // Clears only the inner value box, leaving the name, unit and band
                            // labels drawn by ReDrawCell.
                            Table.FillRectangle(back, new Rectangle(rX1[y], rY1[y]+1, rX2[y] - rX1[y]+1, rY2[y] - rY1[y]-1));
                            stmp = "6";
                            if (Screen.ParentDevice.TypeOfScreenData == 0 || Screen.Graphic.Visible == 0)
                            {
                                stmp = "7";
                                // A nonzero cError shows the pen's error text in place of the
                                // value; otherwise the value is rounded to zn decimals.
                                if (P.cError != 0)
                                {
                                    txt = P.GetError();
                                }
                                else
                                {
                                    val = MathEx.Round(P.cValue, P.zn);
                                    txt = val.ToString();
                                }
                            }
                            else
                            {
                                stmp = "8";
                                // DataIndex is range-checked against TmpArray, and outside that
                                // range the placeholder "##.##" is shown. The frame's PenDataMass
                                // is indexed by the pen's IndexTBL.
                                if (Screen.DataIndex < Screen.TmpArray.Count && Screen.DataIndex >= 0)
                                {
                                    stmp = "9";
                                    if (((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[P.IndexTBL].Error != 0)
                                    {
                                        stmp = "10";
                                        txt = ((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[P.IndexTBL].GetError();
                                    }
                                    else
                                    {
                                        stmp = "11";
                                        val = MathEx.Round(((DB.FrameData)Screen.TmpArray[Screen.DataIndex]).PenDataMass[P.IndexTBL].Value, P.zn);
                                        txt = val.ToString();
                                    }
                                }
                                else
                                {
                                    txt = "##.##";
                                }
                            }
                            stmp = "12";
                            // In one-line mode the unit follows the value for pens with State 0,
                            // because ReDrawCell then draws no separate unit row.
                            if (Screen.Table.OneLine == 1 && P.State == 0)
                            {
                                txt += " " + P.RazmStr;
                            }
                            speace = 0;
                            // Centering estimates each character as a quarter of the value box
                            // height. Example: an inner width of 557, a height of 30 and the text
                            // "12.5" give (554>>1) - (4*30>>2) = 277 - 30 = 247 pixels of left
                            // offset; a negative result is clamped to 0.
                            if (Screen.Table.Center == 1)
                            {
                                speace = ((rX2[y] - rX1[y]-3) >> 1) - (txt.Length * (rY2[y] - rY1[y]) >>2);
                            }
                            if (speace < 0)
                                speace = 0;
                            stmp = "13";
                            // Text is raised by a quarter of the unused pen slots, (MaxPenCount -
                            // Pen.Count) >> 2, the same shift ReDrawCell applies to the labels;
                            // with MaxPenCount 12 and 4 pens this is 2 pixels.
                            Table.DrawString(txt, ChanValFont, FP, new Rectangle(rX1[y] + 2 + speace, rY1[y] - 2-((Screen.MaxPenCount-Screen.Pen.Count)>>2), rX2[y] - rX1[y] - 3 - speace, (rY2b[y] - rY1[y])));
                            P.tValue_new = false;
                            stmp = "14";
                        }
                        // Max and min figures are drawn only in AllScreen with HiLoEnable, to the
                        // right of the "max:" and "min:" labels, starting three band heights in
                        // from the left.
                        if (Align == gAlign.AllScreen && Screen.Table.HiLoEnable == 1) //Если окно большое
                        {
                            stmp = "15";
                            if (P.MaxValue_new)
                            {
                                stmp = "16";
                                // Max goes in the band just above the value box and min in the
                                // band just below it, matching where ReDrawCell placed their
                                // labels.
                                Table.FillRectangle(back, new Rectangle(rX1[y] + (MMHLArea * 3), rY1[y] - MMHLArea + ((Screen.MaxPenCount - Screen.Pen.Count) >> 2), rX2[y] - rX1[y] - (MMHLArea * 3) -1, MMHLArea));
                                val = MathEx.Round(P.MaxValue, P.zn);
                                Table.DrawString(val.ToString(), ChanMMHLFont, Color.Red, new Rectangle(rX1[y] + (MMHLArea * 3), rY1[y] - MMHLArea, rX2[y] - rX1[y] - (MMHLArea * 3) - 1, MMHLArea + 10));
                            }
                            if (P.MinValue_new)
                            {
                                stmp = "17";
                                Table.FillRectangle(back, new Rectangle(rX1[y] + (MMHLArea * 3), rY2[y], rX2[y] - rX1[y] - (MMHLArea * 3)-1, MMHLArea));
                                val = MathEx.Round(P.MinValue, P.zn);
                                Table.DrawString(val.ToString(), ChanMMHLFont, Color.Blue, new Rectangle(rX1[y] + (MMHLArea * 3), rY2[y] - 2 - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2), rX2[y] - rX1[y] - (MMHLArea * 3) - 1, MMHLArea + 10));
                            }
                        }
                        // Cleared on every pass whatever the layout, so the flags set by
                        // ReDrawCell do not carry over.
                        P.MinValue_new = false;
                        P.MaxValue_new = false;
                    }
                }
                catch
                {
                    // An error ends only the current pass; the message carries the stmp step, and
                    // the loop tries again after the next sleep.
                    Screen.ParentDevice.SendError ("-> Диагностика: TN101 - "+stmp);
                }
            }
            // Reached when ThreadRunning is cleared between checks; clearing Testthread releases
            // the wait in Show or End.
            Testthread = null;
        }
        #endregion

        #region Функции 
        //Первоначальная отрисовка таблицы
        private void FirstPaint(gAlign Mode)
        {
            // Three nested frames, the outer and inner in UniPen with a gray one between, so the
            // cells start 3 pixels in from each edge.
            PenVALMETRA RamPen = new PenVALMETRA(Color.Gray, 1);
            Table.DrawRectangle(UniPen, ClientRectangle);
            Table.DrawRectangle(RamPen,
                1,
                1,
                ClientRectangle.Width - 2,
                ClientRectangle.Height - 2);
            RamPen.Dispose();
            RamPen = null;
            Table.DrawRectangle(UniPen,
                2,
                2,
                ClientRectangle.Width - 2 - 2,
                ClientRectangle.Height - 2 - 2);
            // For the default 570 by 304 client area these give 3..566 horizontally and 3..300
            // vertically.
            LPBorder = 3;
            RPBorder = ClientRectangle.Width - 1 - 3;
            TPBorder = 3;
            BPBorder = ClientRectangle.Height - 1 - 3;

            // With no pens only the frame is drawn; the divisions by Pen.Count below would
            // otherwise divide by zero.
            if (Screen.Pen.Count == 0)
                return;
            float Width = 0;
            float Height = 0;
            int X_Col = 0;
            int Y_Col = 0;
            switch (Mode) 
            {
                case gAlign.Vertical:
                    // All operands are integers, so the row size is truncated before it becomes a
                    // float. Example: 300 - 3 + 1 - 1 = 297 over 4 pens gives 74, which is below
                    // the cap of 80.
                    Width = (BPBorder - TPBorder+1 - RamkaWidth) / (Screen.Pen.Count);
                    if (Width > MaxCellHeight)
                        Width = MaxCellHeight;
                    break;
                
                case gAlign.Horizontal:
                    // Column width across the frame, with no cap; 563 over 4 pens gives 140.
                    Width = (RPBorder - LPBorder+1 - RamkaWidth) / (Screen.Pen.Count);
                    break;
                
                case gAlign.AllScreen:
                    // Columns by rows for each pen count up to 12; with more pens no cells are
                    // laid out. Example: 5 pens use 2 columns by 3 rows, and the sixth slot stays
                    // empty.
                    switch (Screen.Pen.Count)
                    {
                        case 1:
                            X_Col = 1;
                            Y_Col = 1;
                            break;
                        case 2:
                            X_Col = 1;
                            Y_Col = 2;
                            break;
                        case 3:
                            X_Col = 1;
                            Y_Col = 3;
                            break;
                        case 4:
                            X_Col = 2;
                            Y_Col = 2;
                            break;
                        case 5:
                            X_Col = 2;
                            Y_Col = 3;
                            break;
                        case 6:
                            X_Col = 2;
                            Y_Col = 3;
                            break;
                        case 7:
                            X_Col = 3;
                            Y_Col = 3;
                            break;
                        case 8:
                            X_Col = 3;
                            Y_Col = 3;
                            break;
                        case 9:
                            X_Col = 3;
                            Y_Col = 3;
                            break;
                        case 10:
                            X_Col = 3;
                            Y_Col = 4;
                            break;
                        case 11:
                            X_Col = 3;
                            Y_Col = 4;
                            break;
                        case 12:
                            X_Col = 3;
                            Y_Col = 4;
                            break;
                        default:
                            return;
                    }
                    // Example: 5 pens give Width = 563 / 2 = 281 and Height = 297 / 3 = 99.
                    Width = (RPBorder - LPBorder +1 - RamkaWidth) / X_Col;
                    Height = (BPBorder - TPBorder+1 - RamkaWidth) / Y_Col;
                    break;
            }

            // j and k are the column and row of the next grid cell. They advance in every mode but
            // are read only in AllScreen, where X_Col is nonzero.
            int j=0;
            int k=0;
            for (int i = 0; i < Screen.Pen.Count; i++)
            {
                // Only twelve cell slots exist, so the loop stops at the thirteenth pen.
                if (i > 11)
                    return;
                switch (Mode)
                {
                    case gAlign.Vertical:
                        rX1b[i] = LPBorder + 1;
                        // Each cell spans Width pixels, with a 1-pixel gap at its far end; with
                        // 74-pixel rows, row 1 runs from 78 to 150.
                        rY1b[i] = (int)(TPBorder + 1 + (Width * i));
                        rX2b[i] = RPBorder - 1;
                        rY2b[i] = (int)((TPBorder + Width - 1) + (Width * i));
                        break;
                    case gAlign.Horizontal:
                        rX1b[i] = (int)(LPBorder + 1 + Width * i);
                        rY1b[i] = TPBorder + 1;
                        rX2b[i] = (int)((LPBorder + Width -1) + Width * i);
                        rY2b[i] = BPBorder - 1;
                        break;
                    case gAlign.AllScreen:
                        rX1b[i] = (int)(LPBorder + 1 + Width * j);
                        rY1b[i] = (int)(TPBorder + 1 + Height * k);
                        rX2b[i] = (int)((LPBorder + Width -1) + Width * j);
                        rY2b[i] = (int)((TPBorder + Height-1) + Height * k);
                        break;
                }

                // Fills a grid row from left to right before moving down to the next row.
                j++;
                if (j >= X_Col)
                {
                    j = 0;
                    k++;
                    if (k >= Y_Col)
                    {
                        k = 0;
                    }
                }
                // Inner box 2 pixels inside the outer bounds; ReDrawCell repeats this step so the
                // box can be rebuilt later.
                rX1[i] = rX1b[i] + RectStep + 1;
                rY1[i] = rY1b[i] + RectStep + 1;
                rX2[i] = rX2b[i] - RectStep - 1;
                rY2[i] = rY2b[i] - RectStep - 1;

                // Bands and fonts are sized from cell 0 only, because every cell in a layout has
                // the same whole-pixel size. Example: a 74-pixel row gives an inner height of 69,
                // NameArea and EizmArea of 20 at 0.3, and a name font of 14.
                if (i == 0)
                {
                    NameArea = (int)(((rY2[i] - rY1[i]) + 1) * ValNameH);
                    ChanTextFont = new FontEx("GenericSansSerif", NameArea * ValNameFH, FontStyle.Regular);
                    EizmArea = (int)(((rY2[i] - rY1[i]) + 1) * ValEizmH);
                    ChanEizmFont = new FontEx("GenericSansSerif", EizmArea * 0.75f, FontStyle.Regular);
                    if (Align == gAlign.AllScreen)
                    {
                        MMHLArea = (int)(((rY2[i] - rY1[i]) + 1) * MaxMinHiLoH);
                        ChanMMHLFont = new FontEx("GenericSansSerif", MMHLArea * 0.75f, FontStyle.Regular);
                    }
                    else 
                    { 
                        MMHLArea = 0; 
                    }
                    // Narrows cell 0's inner box to the value band so that ChanValFont is sized
                    // from it. Continuing the example, 6 + 20 = 26 down to 74 - 20 = 54 gives a
                    // bold font of 21. ReDrawCell recomputes the box right after.
                    rY1[i] += (NameArea + (MMHLArea * (Screen.Table.MaxMinEnable + Screen.Table.HiLoEnable)));
                    rY2[i] -= ((EizmArea * (1 - Screen.Table.OneLine)) + ((EizmArea >>1) * Screen.Table.OneLine) +
                               (MMHLArea * (Screen.Table.MaxMinEnable + Screen.Table.HiLoEnable)));
                    ChanValFont = new FontEx("GenericSansSerif", (rY2[i] - rY1[i]) * 0.75f, FontStyle.Bold);
                }
                ((PenClass)Screen.Pen[i]).UstLoSeted = false;
                ((PenClass)Screen.Pen[i]).UstHiSeted = false;
                // Draws the empty cell with its name, unit and labels, and marks its numbers for
                // Work to fill in.
                ReDrawCell(i);
            }
        }
        //Перерисовка одной ячейки
        private void ReDrawCell(int i)
        {
            // Rebuilds one cell from its outer bounds: background, bevel, name, unit and optional
            // label rows. It then marks value, min and max as new and clears the change and
            // threshold flags, so Work fills in the numbers on its next pass and redraws markers
            // only if events are still active. Indices past the twelve slots are ignored.
            if (i > 11)
                return;

            // The inner box is rebuilt from the outer bounds because the previous call narrowed it
            // to the value band.
            rX1[i] = rX1b[i] + RectStep + 1;
            rY1[i] = rY1b[i] + RectStep + 1;
            rX2[i] = rX2b[i] - RectStep - 1;
            rY2[i] = rY2b[i] - RectStep - 1;
            Color back;
            // Either flag gives the whole cell AlarmColor; Work later repaints only the value box,
            // in WarningColor when no active event has Cost 0.
            if (((PenClass)Screen.Pen[i]).UstHiSeted || ((PenClass)Screen.Pen[i]).UstLoSeted)
            {
                back = AlarmColor;
            }
            else if (((PenClass)Screen.Pen[i]).GMode == 0)
            {
                back = OffColor;
            }
            else
            {
                back = BackRectColor;
            }
            Color FP;
            if (((PenClass)Screen.Pen[i]).wPen.Color == back)
                FP = Color.Teal;
            else
                FP = ((PenClass)Screen.Pen[i]).wPen.Color;
            // Fills and outlines the full outer bounds, erasing all earlier content, including any
            // threshold markers.
            Table.FillRectangle(back, new Rectangle(rX1b[i], rY1b[i], rX2b[i] - rX1b[i] + 1, rY2b[i]-rY1b[i] + 1));

            Table.DrawRectangle(UniPen, new Rectangle(rX1b[i], rY1b[i], rX2b[i] - rX1b[i] + 1, rY2b[i]-rY1b[i] + 1));
            UniPen.Color = Color.Gray;
            //White - верх и левая сторона квадрата каждой ячейки; Gray - низ и правая
            Table.DrawLine(UniPen, rX1b[i] + 1, rY2b[i] - 1, rX2b[i], rY2b[i] - 1);
            Table.DrawLine(UniPen, rX2b[i] - 1, rY1b[i] + 1, rX2b[i] - 1, rY2b[i]);
            UniPen.Color = Color.White;
            Table.DrawLine(UniPen, 
                           rX1b[i] + 1, rY1b[i] + 1, 
                           rX2b[i], rY1b[i] + 1);
            Table.DrawLine(UniPen, 
                           rX1b[i] + 1, rY1b[i] + 1,
                           rX1b[i] + 1, rY2b[i]);
            // UniPen goes back to black, the color the frame and cell outlines are drawn in.
            UniPen.Color = Color.Black;

            //Выводим название канала:
            Table.DrawString(((PenClass)Screen.Pen[i]).Name, ChanTextFont, FP,
                             new Rectangle(rX1[i]+2,
                                           rY1[i]-2 - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2),
                                           rX2[i] - rX1[i] - 2, 
                                           NameArea + 10));
            if (Screen.Table.OneLine == 0) //Если НЕ одна строка
            {
                String razm = ((PenClass)Screen.Pen[i]).RazmStr;                              
                int speace = 0;
                if (Screen.Table.Center == 1)
                    //Вычисление отступа для ЦЕНТРИРОВАНИЯ Единицы измерения(исходя из высоты строки)
                    speace = ((rX2[i] - rX1[i] - 2) >> 1) - (razm.Length * (EizmArea >> 2));
                // Unit text sits in the bottom EizmArea band of the inner box, raised by the same
                // spare-slot shift as the name.
                Table.DrawString(razm, ChanEizmFont, FP,
                                 new Rectangle(rX1[i] + 2 + speace,
                                              rY2[i] - EizmArea - 2 - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2),
                                              rX2[i] - rX1[i] - 2 - speace, 
                                              EizmArea + 10));
            }
            //Вычисляем координаты для значений:
            rY1[i] += NameArea - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2);
            // Removes the unit band, or half of it in one-line mode where the unit is drawn beside
            // the value; an EizmArea of 20 takes 20 pixels, or 10 with OneLine 1.
            rY2[i] -= EizmArea * (1 - Screen.Table.OneLine) + ((EizmArea >> 1) * Screen.Table.OneLine);
            if (Align == gAlign.AllScreen && Screen.Table.MaxMinEnable == 1) //Все на экране И включена функция вывода MaxMin
            {
                // Shows the pen's MaxVal and MinVal as fixed text in the first band below the name
                // and the last band above the unit.
                Table.DrawString("Hi:" + ((PenClass)Screen.Pen[i]).MaxVal, ChanMMHLFont, Color.Maroon,
                    new Rectangle(rX1[i] + 4,
                                  rY1[i] - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2),
                                  rX2[i] - rX1[i] - 2, 
                                  MMHLArea + 10));
                Table.DrawString("Lo:" + ((PenClass)Screen.Pen[i]).MinVal, ChanMMHLFont, Color.MediumBlue,
                    new Rectangle(rX1[i] + 4,
                                  rY2[i] - MMHLArea - 2 - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2),
                                  rX2[i] - rX1[i] - 2, 
                                  MMHLArea + 10));


                // Each enabled row of labels narrows the value box by one MMHLArea at the top and
                // at the bottom, so with both options on, the Hi/Lo bands lie outside the max/min
                // bands.
                rY1[i] += MMHLArea - ((Screen.MaxPenCount - Screen.Pen.Count)>>2);
                rY2[i] -= MMHLArea;
            }
            if (Align == gAlign.AllScreen && Screen.Table.HiLoEnable == 1) //Все на экране И включена функция вывода HiLo
            {
                // Draws only the labels; Work writes the current max and min figures beside them
                // when MaxValue_new or MinValue_new is set.
                Table.DrawString("max:", ChanMMHLFont, Color.Red,
                                       new Rectangle(rX1[i] + 4,
                                                     rY1[i] - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2),
                                                     rX2[i] - rX1[i] - 2, 
                                                     MMHLArea + 10));
                Table.DrawString("min:", ChanMMHLFont, Color.Blue,
                                       new Rectangle(rX1[i] + 4,
                                                     rY2[i] - MMHLArea - 2 - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2),
                                                     rX2[i] - rX1[i] - 2, 
                                                     MMHLArea + 10));
                rY1[i] += MMHLArea - ((Screen.MaxPenCount - Screen.Pen.Count) >> 2);
                rY2[i] -= MMHLArea;
            }
            ((PenClass)Screen.Pen[i]).tValue_new = true;
            ((PenClass)Screen.Pen[i]).MinValue_new = true;
            ((PenClass)Screen.Pen[i]).MaxValue_new = true;
            ((PenClass)Screen.Pen[i]).GMode_new = false;
            ((PenClass)Screen.Pen[i]).Razm_new = false;
            ((PenClass)Screen.Pen[i]).Name_new = false;
            ((PenClass)Screen.Pen[i]).UstLoSeted = false;
            ((PenClass)Screen.Pen[i]).UstHiSeted = false;
        }
        //Отобразить форму таблицы
        public void Show(ScreenClass Screen, Int32 X, Int32 Y, Int32 Width, Int32 Height, Byte Mode)
        {
            // Counts 10 ms waits; after 500 of them, about 5 seconds, Show returns and the form is
            // not shown.
            int speace = 0;
            
            // The old Work thread reads Screen and the cell arrays, so it must stop before they
            // are replaced.
            while (Testthread != null)//Завершаем Thread если необходимо
            {
                ThreadRunning = false;
                Thread.Sleep(10);
                speace++;
                if (speace>500)
                {
                    return;
                }
            }
                
            this.Screen = Screen;

            lock (Screen.Pen.SyncRoot)
            {
                for (int i = 0; i < Screen.Pen.Count; i++)
                {
                    // Pens marked Deleted are removed under the list's lock; i-- rechecks the
                    // index that the next pen has shifted into.
                    if (((NamesClass)Screen.Pen[i]).Deleted)
                    {
                        Screen.Pen.RemoveAt(i--);
                    }
                }
            }

            PaperColor = Color.Silver;
            // The cell background comes from the table settings, while the form's own silver shows
            // in the frame and in the gaps between cells.
            BackRectColor = Constants_Enums.ColorList[(int)Screen.Table.PaperColor];
            CantColor = Color.Black;

            BackColor = PaperColor;
            Location = new Point(X, Y);
            ClientSize = new Size(Width, Height);

            // Created anew on each Show because End disposes it.
            UniPen = new PenVALMETRA(CantColor);
            Align = (gAlign)Mode;
            if (Align == gAlign.AllScreen)
            {
                //Определяем High Low
                switch ((Screen.Table.MaxMinEnable << 1) | Screen.Table.HiLoEnable)
                {
                    case 0:
                        ValNameH = 0.25f;
                        ValEizmH = 0.25f;
                        break;
                    case 1:
                        ValNameH = 0.21f;
                        ValEizmH = 0.21f;
                        break;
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
                ValNameH = 0.3f;
                ValEizmH = 0.3f;
            }
            // Table building and the thread start wait for the Paint that follows base.Show.
            FirstDraw = true;
            BringToFront();
            base.Show();
        }
        //Закрытие формы
        public Boolean End()
        {
            // Waits up to 200 × 50 ms, about 10 seconds, for Work to exit; on timeout it returns
            // false, disposes nothing and leaves the form visible.
            int speace = 0;
            FirstDraw = false;
            while (Testthread != null)//Завершаем Thread если необходимо
            {
                ThreadRunning = false;
                Thread.Sleep(50);
                speace++;
                if (speace >200)
                    return false;
            }
            // Pens, fonts and the surface are released only after the thread has stopped, since
            // Work draws with them; nulling them lets a repeated End skip them.
            if (UniPen != null)
            {
                UniPen.Dispose();
                UniPen = null;
            }
            if (ChanValFont != null)
            {
                ChanValFont.Dispose();
                ChanValFont = null;
            }
            if (ChanTextFont != null)
            {
                ChanTextFont.Dispose();
                ChanTextFont = null;
            }
            if (ChanEizmFont != null)
            {
                ChanEizmFont.Dispose();
                ChanEizmFont = null;
            }
            if (ChanMMHLFont != null)
            {
                ChanMMHLFont.Dispose();
                ChanMMHLFont = null;
            }
            if (Table != null)
            {
                Table.Dispose();
                Table = null;
            }
            // Hides the form rather than closing it, so Show can display it again.
            Visible = false; 
            return true;
        }
        #endregion

        #region Обработчики событий
        //Обработчик отрисовки
        private void Form_Paint(object sender, PaintEventArgs e)
        {
            // FirstDraw stays true until Work or End clears it, so the table is built and the thread
            // started only on the first Paint after Show.
            if (FirstDraw)//Первая отрисовка
            {
                // The surface is bound to this form and created before FirstPaint, which draws
                // through it.
                Table = GraphicsVALMETRA.FromControl(this);
                FirstPaint(Align);
                // ThreadRunning is set before Start so the loop in Work does not exit on its first
                // check.
                Testthread = new Thread(new ThreadStart(Work));
                ThreadRunning = true;
                Testthread.Start();
            }
        }
        #endregion
    }   
}
