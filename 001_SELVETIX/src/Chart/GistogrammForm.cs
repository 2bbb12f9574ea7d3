/*
 * Draws one bar per pen of a screen on a borderless form and keeps the bars current from a
 * background thread. Show sets the colors, pens, font, spacing and orientation, then marks the
 * form for a first draw. The next Paint creates the drawing surface, lays out the bars in
 * FirstPaint, draws the scales and Ust pointers through DrawTable, and starts Work. Every
 * LoopPeriod ms Work maps each pen's current value to a pixel and lets DrawNewCoordinate paint
 * only the strip between the old and new bar end; it calls DrawTable again when a pen's range or
 * its Ust entries change. The UI thread and the worker share ThreadRunning, Testthread and
 * FirstDraw: End, or a repeated Show, clears ThreadRunning and polls until Work sets Testthread to
 * null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using DrawingVALMETRA;

namespace Chart
{
    using PenHost = SELVETIX.Variables.PenClass;

    public class GistogrammForm : Form
    {

        #region Constants

        private const Int32 RamkaWidth = 1;             // Ширина рамки 

        // Constants

        // Canvas
        private const Int32 TopInterval = 25; // По высоте
        private const Int32 DownInterval = 25;
        /// <summary>
        /// Not a constant despite the region name: Show sets it to 20 for Scale 0 and 18 otherwise.
        /// It is the gap left before, between and after the bars along the cross axis.
        /// </summary>
        private Int32 MinStandInterval = 50; // По ширине, минимальный интервал между диаграммами

        // Ramka
        private Int32 StandRamkaInterval = 1; // Внутренний интервал между рамкой и диаграммой
        /// <summary>
        /// Show sets these to 1 and 2 when ShowTableRamka is 1, and to 0 otherwise. Their sum, 3 by
        /// default, is added on each side of every bar in BarWidth, BarStep, the frame size and the
        /// pointer position.
        /// </summary>
        private Int32 StandRamkaWidth = 2; // Ширина линии рамки

        // Scale
        private const Int32 ShkalaWidth = 7; // Размер ++, вокруг нуля
        private const Int32 ShkalaOffset = 7; // (между Shkala и следующим за Shkala) == (Shkala)

        /// <summary>
        /// When the frame is shown, this fills the bar area and is the color a shrinking bar is
        /// erased to.
        /// </summary>
        private Color BackGistColor = Color.Silver; // Фон гистограммы
        private Color ShkalaColor = Color.Navy; // Цвет линии шкалы

        #endregion

        #region Variables

        /// <summary>
        /// Set by Show and cleared when Work starts and by End. While it is true, the next Paint
        /// lays out the form and starts the worker.
        /// </summary>
        public Boolean FirstDraw;
        /// <summary>
        /// Written on the UI thread (Paint, Show, End) and read by Work on every pass; clearing it
        /// asks the worker to exit after its current sleep or pass.
        /// </summary>
        private Boolean ThreadRunning; // Работает ли поток

        /// <summary>
        /// Drawing surface created from the form on the first Paint. Every drawing method uses it
        /// on the worker thread, and End disposes it.
        /// </summary>
        private GraphicsVALMETRA Gist;
        private SELVETIX.Variables.ScreenClass Screen;

        /// <summary>
        /// Drawing-area borders, 3 px inside the client edge. In horizontal mode FirstPaint fills
        /// them from height and width swapped, so TPBorder is the right edge and BPBorder the left
        /// one.
        /// </summary>
        private Int32 LPBorder,
                        RPBorder,
                        TPBorder,
                        BPBorder;
        /// <summary>
        /// Created in Show and disposed in End once the worker has stopped.
        /// </summary>
        private PenVALMETRA UniPen, // Для линий
                        ErasePen, // Для стирания линий
                        ShkalaPen; // Для Шкалы
        private OpenNETCF.Drawing.FontEx TFont;

        private Color PaperColor, // Фон
                        CantColor; // Буквы
        /// <summary>
        /// Layout in bar-relative axes, all set by FirstPaint. BarMinY is the pixel of the value
        /// minimum (bar base) and BarMaxY that of the maximum. BarXbase is where bar 0 starts on
        /// the cross axis, and BarStep is the distance to the next bar.
        /// </summary>
        private Int32 BarWidth,
                        BarHeight,
                        BarMinY,
                        BarMaxY,
                        BarXbase,
                        BarStep;
        /// <summary>
        /// Cross-axis position of the scale line for pen 0; the other pens add BarStep * i.
        /// </summary>
        private Int32 ShkalaXbase;

        /// <summary>
        /// Value drawn at BarMinY: the pen's own MinVal when Scale is 0, or the lowest MinVal of
        /// all pens when Scale is 1 (set in DrawTable).
        /// </summary>
        private Double MinValScale; // Минимальное измеренное значение

        // 0 - Vertical / 1 - Horizontal 
        private enum gAlign : byte { Vertical, Horizontal }; // Вертикальная, горизонтальная ось диаграммы 
        /// <summary>
        /// Set from Show's Mode and decides which screen axis carries the value. Many formulas use
        /// (1 - 2 * Align) as a sign, +1 vertical and -1 horizontal, so one expression serves both
        /// layouts.
        /// </summary>
        private gAlign Align;

        // 0 – None / 1 – High / 2 – Low / 3 - Clr
        private enum gUst : byte { None, High, Low, Clr }; // (Clr, для "CLEAR")

        /// <summary>
        /// Non-null while the worker runs. Work nulls it on exit, and that is the signal Show and
        /// End wait for.
        /// </summary>
        private Thread Testthread; // Поток отрисовки гистограммы
        /// <summary>
        /// Sleep between worker passes in ms; Show sets it to 100 or 500.
        /// </summary>
        private Int32 LoopPeriod = 500;

        #endregion

        public GistogrammForm()
        {
            InitializeComponent();
        }
        protected override void Dispose(Boolean disposing) { base.Dispose(disposing); }

        /// <summary>
        /// Size and location here are only defaults, because Show overwrites both. The Paint
        /// handler wired below is the only place the worker thread is started.
        /// </summary>
        private void InitializeComponent()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ClientSize = new System.Drawing.Size(570, 304);
            this.ControlBox = false;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, FontStyle.Bold);
            this.Location = new Point(0, 40);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "GraphikForm";
            this.Paint += new PaintEventHandler(this.GistForm_Paint);
        }

        // Вся суть работы графика
        private void Work()
        {
            // tmpErrorPos records the last stage reached, so the diagnostic sent on an exception
            // names where the pass failed.
            String tmpErrorPos = "0";
            PenHost.UstClass tmpUst = null;
            PenHost tmpPen = null;

            // Clearing this keeps later Paint events from starting a second thread.
            FirstDraw = false;
            // Each pass sleeps first and then checks ThreadRunning again, so a stop requested
            // during the sleep exits without drawing. Testthread is nulled on every exit path
            // because Show and End poll it.
            while (ThreadRunning)
            {
                tmpErrorPos = "1";
                Thread.Sleep(LoopPeriod);

                if (ThreadRunning == false) { Testthread = null; return; }

                // One try covers the whole pen loop. An exception reports its stage and skips the
                // remaining pens for this pass, but the while loop keeps running.
                try
                {
                    for (Int32 i = 0; i < Screen.Pen.Count; i++)
                    {
                        tmpPen = (PenHost)Screen.Pen[i];
                        tmpErrorPos = "2";

                        // A changed range needs new scale labels and a new gValueOnPixel before
                        // the bar can be mapped. With Scale 1 all bars share the range, so every
                        // table is redrawn.
                        if (tmpPen.gistMaxVal_new || tmpPen.gistMinVal_new)
                        {
                            if (Screen.Gistogram.Scale == 1) DrawTable(Int32.MaxValue);
                            else DrawTable(i);
                        }
                        tmpErrorPos = "3";

                        if (tmpPen.gValue_new)
                        {
                            try
                            {
                                // With Scale 1, MinValScale already holds the common minimum set
                                // by DrawTable.
                                if (Screen.Gistogram.Scale == 0) MinValScale = tmpPen.MinVal;
                                // gValueOnPixel stays 0 until DrawTable has computed it from a
                                // positive BarHeight. Until then y keeps its old value, but
                                // gValue_new is still cleared.
                                if ((Screen.Pen[i] as PenHost).gValueOnPixel > 0)
                                {
                                    if (Align == gAlign.Vertical)
                                    {
                                        // Vertical bars grow upward, so y falls as the value
                                        // rises. Example: MinVal 0, MaxVal 100 and BarHeight 241
                                        // give about 0.415 per pixel, so cValue 50 maps to 272 -
                                        // 120 = 152. Values out of range are clamped to
                                        // BarMaxY..BarMinY.
                                        tmpPen.y = BarMinY - (Int32)((tmpPen.cValue - MinValScale) / tmpPen.gValueOnPixel);
                                        if (tmpPen.y >= BarMinY) tmpPen.y = BarMinY;
                                        if (tmpPen.y <= BarMaxY) tmpPen.y = BarMaxY;
                                    }
                                    else
                                    {
                                        // Horizontal bars grow rightward from BarMinY, so the
                                        // offset is added and the clamp runs the other way.
                                        tmpPen.y = BarMinY + (Int32)((tmpPen.cValue - MinValScale) / tmpPen.gValueOnPixel);
                                        if (tmpPen.y < BarMinY) tmpPen.y = BarMinY;
                                        if (tmpPen.y > BarMaxY) tmpPen.y = BarMaxY;
                                    }
                                }
                                tmpPen.gValue_new = false;
                            }
                            catch { tmpPen.y = BarMinY; }
                        }
                        tmpErrorPos = "4";

                        // Paints the change since the previous pass and advances yold to y.
                        DrawNewCoordinate(tmpPen, i);
                        tmpErrorPos = "5";

                        // A changed Ust type or value redraws this pen's table, which also resets
                        // the pen's yold to BarMinY.
                        for (Int32 j = 0; j < tmpPen.Ust.Count; j++)
                        {
                            tmpUst = (PenHost.UstClass)tmpPen.Ust[j];
                            if (tmpUst.gistType_new || tmpUst.gistValue_new) DrawTable(i);
                        }
                        tmpErrorPos = "6";

                        // If the table was just redrawn, yold is BarMinY and this call refills the
                        // whole bar from its base. Otherwise y equals yold, and only selected Ust
                        // bands near the bar end may be repainted.
                        DrawNewCoordinate(tmpPen, i);

                        tmpErrorPos = "7";
                    }
                }
                catch { Screen.ParentDevice.SendError("-> Диагностика: G101 - " + tmpErrorPos); }
            }
            Testthread = null;
        }
        /// <summary>
        /// Only the strip between yold and y is filled: with the pen color where the bar grew, and
        /// with the background where it shrank. Then Ust bands the bar end touched or crossed are
        /// repainted and yold is advanced. This only works while yold matches what is on screen.
        /// </summary>
        private void DrawNewCoordinate(
            PenHost TmpPen, Int32 i)
        {
            Color TmpColor = Color.White;
            PenHost.UstClass TmpUst = null;
            int TmpAlign = 0;

            if (TmpPen.y != TmpPen.yold)
            {
                // A shrinking bar reveals the bar background: BackGistColor when the frame is
                // drawn, otherwise the form's paper color.
                if (Screen.Gistogram.ShowTableRamka == 1) TmpColor = BackGistColor;
                else TmpColor = PaperColor;

                // This is 1 only for horizontal bars with Scale 1; then the strip is moved 8 px
                // back and widened by ShkalaWidth (7 px). Otherwise it starts 3 px in and is 3 px
                // narrower than BarWidth.
                TmpAlign = ((byte)Align * Screen.Gistogram.Scale);

                // A larger y means the bar shrank in vertical mode (erase), but grew in horizontal
                // mode (fill with the pen color).
                if (TmpPen.y > TmpPen.yold) // if (ny > oy) 
                {
                    if (Align == gAlign.Vertical) 
                        Gist.FillRectangle(TmpColor,
                                new Rectangle(BarXbase + BarStep * i,
                                                TmpPen.yold,
                                                BarWidth,
                                                (TmpPen.y - TmpPen.yold)));

                    if (Align == gAlign.Horizontal) 
                        Gist.FillRectangle(TmpPen.wPen.Color,
                                        new Rectangle(TmpPen.yold,
                                                        BarXbase + BarStep * i - 8 * TmpAlign + 3,
                                                        (TmpPen.y - TmpPen.yold),
                                                        BarWidth + ShkalaWidth*TmpAlign - 3));
                }
                // A smaller y means the bar grew in vertical mode (pen color) and shrank in
                // horizontal mode (background).
                if (TmpPen.y < TmpPen.yold) // if (ny < oy)
                {
                    if (Align == gAlign.Vertical) 
                        Gist.FillRectangle(TmpPen.wPen.Color,
                                            new Rectangle(BarXbase + BarStep * i,
                                                                TmpPen.y,
                                                                BarWidth,
                                                                (TmpPen.yold - TmpPen.y)));

                    if (Align == gAlign.Horizontal) Gist.FillRectangle(TmpColor,
                                                            new Rectangle(TmpPen.y,
                                                                            BarXbase + BarStep * i - 8 * TmpAlign + 3,
                                                                            (TmpPen.yold - TmpPen.y),
                                                                            BarWidth + ShkalaWidth*TmpAlign - 3));
                }
            }

            for (Int32 j = 0; j < TmpPen.Ust.Count; j++)
            {
                TmpUst = (PenHost.UstClass)TmpPen.Ust[j];
                if (TmpUst.SelectedByTest)
                {
                    // A strip painted over a selected Ust band would hide it. The band is redrawn
                    // when the old or new end lies within 2 px of the band's y, or when the move
                    // passed over the band.
                    if (((TmpPen.yold <= TmpUst.y + 2) && (TmpPen.yold >= TmpUst.y - 2)) ||
                        ((TmpPen.y <= TmpUst.y + 2) && (TmpPen.y >= TmpUst.y - 2)) ||
                        ((TmpPen.y <= TmpUst.y - 2) && (TmpPen.yold >= TmpUst.y - 2)) ||
                        ((TmpPen.y >= TmpUst.y + 2) && (TmpPen.yold <= TmpUst.y + 2)))
                    {
                        if (Align == gAlign.Vertical)
                        {
                            // Same marker DrawUst draws for a selected Ust: a 3-px red line inside
                            // a 5-px outline drawn with UniPen.
                            Gist.FillRectangle(Color.Red, new Rectangle(BarXbase + BarStep * i, TmpUst.y - 1, BarWidth, 3));
                            Gist.DrawRectangle(UniPen, new Rectangle(BarXbase + BarStep * i, TmpUst.y - 2, BarWidth, 5));
                        }
                        else
                        {
                            Gist.FillRectangle(Color.Red, new Rectangle(TmpUst.y - 1, BarXbase + BarStep * i, 3, BarWidth));
                            Gist.DrawRectangle(UniPen, new Rectangle(TmpUst.y - 2, BarXbase + BarStep * i, 5, BarWidth));
                        }
                    }
                }
            }
            // Must come last, because the next call measures its strip from this value.
            TmpPen.yold = TmpPen.y;
        }

        // Логика, отображающая уставки
        private void DrawUst(
            Int32 x, Int32 y, gUst mode, gAlign Align, Boolean SelByTest)
        {
            gUst Mode = mode; // В дебагере разницы нет, но я хочу переменную "отслеживать" в рантайме, а не конечное значение
            // Each mode paints the pointer with two TRPointer calls: first in its color (white,
            // red or blue) with last argument 1, then in black with 2. Clr makes only the first
            // call, in PaperColor; DrawTable uses it on the pointers still shown. In horizontal
            // mode x and y are passed swapped.
            switch (Mode)
            {
                case gUst.None:
                    if (Align == gAlign.Vertical)
                    {
                        Gist.TRPointer(x, y, Color.White, 1, 1);
                        Gist.TRPointer(x, y, Color.Black, 1, 2);
                    }
                    else
                    {
                        Gist.TRPointer(y, x, Color.White, 2, 1);
                        Gist.TRPointer(y, x, Color.Black, 2, 2);
                    }
                    break;
                case gUst.High:
                    if (Align == gAlign.Vertical)
                    {
                        Gist.TRPointer(x, y, Color.Red, 1, 1);
                        Gist.TRPointer(x, y, Color.Black, 1, 2);
                    }
                    else
                    {
                        Gist.TRPointer(y, x, Color.Red, 2, 1);
                        Gist.TRPointer(y, x, Color.Black, 2, 2);
                    }
                    break;
                case gUst.Low:
                    if (Align == gAlign.Vertical)
                    {
                        Gist.TRPointer(x, y, Color.Blue, 1, 1);
                        Gist.TRPointer(x, y, Color.Black, 1, 2);
                    }
                    else
                    {
                        Gist.TRPointer(y, x, Color.Blue, 2, 1);
                        Gist.TRPointer(y, x, Color.Black, 2, 2);
                    }
                    break;
                case gUst.Clr:
                    if (Align == gAlign.Vertical)
                    {
                        Gist.TRPointer(x, y, PaperColor, 1, 1);
                    }
                    else
                    {
                        Gist.TRPointer(y, x, PaperColor, 2, 1);
                    }
                    break;
            }

            // A selected Ust also gets a red band across the bar at its y. For an unselected one,
            // that band area is painted with PaperColor, so a band left from an earlier selection
            // disappears.
            if (SelByTest)
            {
                if (Align == gAlign.Vertical)
                {
                    Gist.FillRectangle(Color.Red, new Rectangle(x + 2, y - 1, BarWidth, 3));
                    Gist.DrawRectangle(UniPen, new Rectangle(x + 2, y - 2, BarWidth, 5));
                }
                else
                {
                    // In horizontal mode x lies past the bar's far side, so the band reaches back
                    // BarWidth px across the bar.
                    Gist.FillRectangle(Color.Red, new Rectangle(y - 1, x - BarWidth, 3, BarWidth));
                    Gist.DrawRectangle(UniPen, new Rectangle(y - 2, x - BarWidth, 5, BarWidth));
                }
            }
            else
            {
                if (Align == gAlign.Vertical)
                {
                    Gist.FillRectangle(PaperColor, new Rectangle(x + 2, y - 2, BarWidth, 5));
                }
                else  Gist.FillRectangle(PaperColor, new Rectangle(y - 2, x - BarWidth, 5, BarWidth));                    
            }
        }
        /// <summary>
        /// Draws the pointer with no selection band.
        /// </summary>
        private void DrawUst(Int32 x, Int32 y, gUst mode, gAlign Align)
        {
            DrawUst(x, y, mode, Align, false);
        }

        // Метод, отображающий localParams
        private void FirstPaint(gAlign mode)
        {
            // Triple outline: UniPen at the client edge, gray 1 px in, then UniPen again 2 px in.
            // UniPen still has the width it was created with, because its width is changed only
            // further down.
            PenVALMETRA UniPen2 = new PenVALMETRA(Color.Gray, 1);
            Gist.DrawRectangle(UniPen, this.ClientRectangle);
            Gist.DrawRectangle(UniPen2, 1, 1, this.ClientRectangle.Width - 2, this.ClientRectangle.Height - 2);
            UniPen2.Dispose();
            UniPen2 = null;
            Gist.DrawRectangle(UniPen, 2, 2, this.ClientRectangle.Width - 2 - 2, this.ClientRectangle.Height - 2 - 2);

            // local params
            if (mode == 0)
            {
                // For a 570x304 client this gives left 3, right 566, top 3 and bottom 300.
                LPBorder = 3;
                RPBorder = this.ClientRectangle.Width - 1 - 3;
                TPBorder = 3;
                BPBorder = this.ClientRectangle.Height - 1 - 3;
            }
            else
            {
                // Horizontal layout: the bars are stacked down the height and the value runs
                // across the width. So RPBorder comes from the height, TPBorder (the maximum side)
                // is the right edge and BPBorder the left edge.
                LPBorder = 3;
                RPBorder = this.ClientRectangle.Height - 1 - 3;
                TPBorder = this.ClientRectangle.Width - 1 - 3;
                BPBorder = 3;
            }

            // Верхняя граница гистограммы, при Align (true) 
            BarMinY = (BPBorder - (TopInterval + StandRamkaWidth + StandRamkaInterval) * (1 - 2 * (Int32)mode));

            // 28 is TopInterval plus the frame width and gap. Vertical, 304 px high: BarMinY = 300
            // - 28 = 272, BarMaxY = 3 + 28 = 31, BarHeight = 241. Horizontal: BarMinY = 3 + 28 =
            // 31 and BarMaxY = TPBorder - 28; the sign factor keeps BarHeight positive in both
            // layouts.
            BarMaxY = (TPBorder + (TopInterval + StandRamkaWidth + StandRamkaInterval) * (1 - 2 * (Int32)mode));
            BarHeight = ((BarMinY - BarMaxY) * (1 - 2 * (Int32)mode));

            // Ширину, необходимую для передачи "стен" и интервала и самой Гистограммы = 500 (usual) - все такое, деленное на количество диаграмм
            // Background Height - Up Down Interval
            if (Screen.Pen.Count > 0) BarWidth = (RPBorder - LPBorder - MinStandInterval * (Screen.Pen.Count + 1) - (StandRamkaWidth + StandRamkaInterval) * 2 * Screen.Pen.Count) / Screen.Pen.Count;
            else BarWidth = 10;

            // Левая граница рисования, при Align (true)
            if (mode == gAlign.Horizontal) BarXbase = LPBorder + 10 + StandRamkaWidth + StandRamkaInterval;
            else BarXbase = LPBorder + 30 + StandRamkaWidth + StandRamkaInterval;


            // BarWidth above divides the cross-axis length among the pens after subtracting Count
            // + 1 gaps and the frame allowance on both sides of each bar; with no pens it is 10.
            // Example, 570 px wide, 3 pens, Scale 0: (563 - 80 - 18) / 3 = 155, so BarStep = 155 +
            // 20 + 6 = 181 and BarXbase = 3 + 30 + 3 = 36.
            BarStep = BarWidth + MinStandInterval + (StandRamkaWidth + StandRamkaInterval) * 2;

            // Отображение шкалы
            ShkalaXbase = (BarXbase - (StandRamkaWidth + StandRamkaInterval + ShkalaWidth - 2 + 3 + (BarWidth - 6) * (Int32)mode) * (1 - 2 * (Int32)mode));

            // The scale line sits left of bar 0 in vertical mode (36 - 11 = 25 in the example). In
            // horizontal mode BarWidth - 6 is added and the sign flips, putting it BarWidth + 5
            // past BarXbase. From here UniPen draws with StandRamkaWidth, which is 0 when no frame
            // is shown.
            UniPen.Width = StandRamkaWidth;  // Сказали, что надо бы взять ширину рамки сторон

            // Int32.MaxValue makes DrawTable process every pen.
            DrawTable(Int32.MaxValue);

            // Every bar starts empty at its base with its value flagged as new, so Work's first
            // pass computes y and fills the bar from BarMinY.
            for (Int32 i = 0; i < Screen.Pen.Count; i++)
            {
                ((SELVETIX.Variables.PenClass)Screen.Pen[i]).gValue_new = true;
                ((SELVETIX.Variables.PenClass)Screen.Pen[i]).y = BarMinY;
                ((SELVETIX.Variables.PenClass)Screen.Pen[i]).yold = BarMinY;
            }
        }

        // Новый графический режим
        private void DrawTable(Int32 tNum)
        {
            // ij..ii is the half-open range of pens handled: one pen for a valid index, all pens
            // for Int32.MaxValue. An index past the end returns without drawing.
            Int32 ij = 0,
                    ii = 0;
            gAlign L_Align = Align;
            PenHost.UstClass Tmpust = null;
            gUst Tmpttype = gUst.None;

            if (tNum != Int32.MaxValue)
            {
                if (tNum >= Screen.Pen.Count) return;
                ij = tNum;
                ii = ij + 1;
            }
            else
            {
                ij = 0;
                ii = Screen.Pen.Count;
            }

            // The first pass erases every pointer still placed (y > 0), at its old position,
            // before the range or Ust values are applied again.
            Tmpttype = gUst.Clr;
            for (Int32 i = ij; i < ii; i++)
            {
                if (((PenHost)Screen.Pen[i]).gValueOnPixel > 0) // Стирание "Старых" уставок
                {
                    for (Int32 k = 0; k < ((PenHost)Screen.Pen[i]).Ust.Count; k++)
                    {
                        Tmpust = (PenHost.UstClass)((PenHost)Screen.Pen[i]).Ust[k];
                        // Pointer x in vertical mode is BarXbase - 5 + BarStep * i, left of the
                        // bar (31 for bar 0 in the example). In horizontal mode it is BarXbase +
                        // BarWidth + 3 + BarStep * i, past the bar's far side.
                        if (Tmpust.y > 0) DrawUst(BarXbase 
                                                    - (StandRamkaWidth + StandRamkaInterval + 2 * (1 - (Int32)L_Align)) * (1 - 2 * (Int32)L_Align)
                                                    + BarWidth * (Int32)L_Align + BarStep * i,
                                                    Tmpust.y,
                                                    Tmpttype,
                                                    Align);

                    }
                }
            }


            // The frame starts one MinStandInterval from the left border plus BarStep per pen and
            // encloses the bar plus the frame allowance on each side. The filled background covers
            // exactly the bar area.
            if (Screen.Gistogram.ShowTableRamka == 1) // Рамка - - - Работаем со всем объектом
                for (Int32 i = ij; i < ii; i++)
                {
                    if ((Int32)L_Align == 0) Gist.DrawRectangle(UniPen,
                                                new Rectangle(LPBorder + MinStandInterval + BarStep * i,
                                                                TPBorder + TopInterval,
                                                                BarWidth + (StandRamkaWidth + StandRamkaInterval) * 2,
                                                                BarHeight + (StandRamkaWidth + StandRamkaInterval) * 2));
                    else Gist.DrawRectangle(UniPen,
                                        new Rectangle(BPBorder + TopInterval,
                                                        LPBorder + MinStandInterval + BarStep * i,
                                                        BarHeight + (StandRamkaWidth + StandRamkaInterval) * 2,
                                                        BarWidth + (StandRamkaWidth + StandRamkaInterval) * 2));

                    if ((Int32)L_Align == 0) Gist.FillRectangle(BackGistColor,
                                            new Rectangle(BarXbase + BarStep * i,
                                                            BarMaxY,
                                                            BarWidth,
                                                            BarHeight));
                    else Gist.FillRectangle(BackGistColor,
                                                new Rectangle(BarMinY,
                                                                BarXbase + BarStep * i,
                                                                BarHeight,
                                                                BarWidth));
                }

            Double ftemp,
                    dfmin = 0,
                    dfmax = 0; // fmin,fmax
            // With Scale 1 all pens share one range, from the lowest MinVal to the highest MaxVal.
            // Its minimum becomes MinValScale for mapping every bar and Ust.
            if (Screen.Gistogram.Scale == 1 && Screen.Pen.Count > 0)
            {
                dfmin = (Screen.Pen[0] as PenHost).MinVal;
                dfmax = (Screen.Pen[0] as PenHost).MaxVal;
                for (Int32 i = 1; i < Screen.Pen.Count; i++)
                {
                    if (dfmin > (Screen.Pen[i] as PenHost).MinVal) dfmin = (Screen.Pen[i] as PenHost).MinVal;
                    if (dfmax < (Screen.Pen[i] as PenHost).MaxVal) dfmax = (Screen.Pen[i] as PenHost).MaxVal;
                }
                MinValScale = dfmin;
            }

            Boolean Div2 = false;
            if ((Screen.Gistogram.ShkalaNumElements & 0x1) == 0) Div2 = true; // Проверяем, чётное ли число делений шкалы

            // ShkScaler is the value per pixel of the scale length, and ShkalaRazradn the value
            // per division. Both keep their values across loop iterations, so with Scale 1 every
            // pen after the first reuses the values computed for pen 0.
            Single ShkScaler = 0,
                    ShkalaRazradn = 0;

            Int32 start = 2,
                    Yplusalign;
            // + binds tighter than >>, so the whole sum is halved. Vertical example: (300 - 25 - 3
            // - 25 + 3) >> 1 = 125, which puts the middle tick at 3 + 125 + 24 = 152, midway
            // between 31 and 272.
            if (Align == 0) Yplusalign = BPBorder - TopInterval - TPBorder - TopInterval + 3 >> 1;
            else Yplusalign = TPBorder - BPBorder - TopInterval - TopInterval + 3 >> 1;

            for (Int32 i = ij; i < ii; i++)
            {
                // Labels and the main scale line are drawn for every pen when Scale is 0, but only
                // for pen 0 when Scale is 1.
                if (Screen.Gistogram.Scale == 1 && i == 0 || Screen.Gistogram.Scale == 0)
                {
                    if (Screen.Gistogram.Scale == 0)
                    {
                        dfmin = (Screen.Pen[i] as PenHost).MinVal;
                        dfmax = (Screen.Pen[i] as PenHost).MaxVal;
                    }

                    // Example: 100 units over 300 - 25 - 3 - 25 + 1 = 248 px gives about 0.403 per
                    // pixel. A zero range is replaced by 0.0001 so the later divisions by
                    // ShkScaler stay finite. With 10 divisions, ShkalaRazradn is 10 units.
                    if (Align == 0) ShkScaler = (Single)(dfmax - dfmin) / (BPBorder - TopInterval - TPBorder - TopInterval + 1);
                    else ShkScaler = (Single)(dfmax - dfmin) / (TPBorder - BPBorder - TopInterval - TopInterval + 1);

                    if (ShkScaler == 0) ShkScaler = 0.0001f;
                    if (Screen.Gistogram.ShkalaNumElements > 0) ShkalaRazradn = (Single)(dfmax - dfmin) / Screen.Gistogram.ShkalaNumElements;


                    // The x is ShkalaXbase + BarStep * i, except for horizontal bars with Scale 1,
                    // where the single line is placed BarStep * (Count - 1) further, at the last
                    // bar.
                    Gist.DrawLine(ShkalaPen,
                                ShkalaXbase
                                    + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                    + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale)),
                                TPBorder
                                    + (TopInterval - (1 - 2 * (Int32)L_Align)) * (1 - 2 * (Int32)L_Align),

                                ShkalaXbase
                                    + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                    + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale)),
                                BPBorder
                                    - (Int32)L_Align
                                    - TopInterval * (1 - 2 * (Int32)L_Align),

                                (Int32)L_Align
                                    );

                    // Vertical mode: the maximum is written in red at the top and the minimum in
                    // royal blue at the bottom, each over a PaperColor box that clears the
                    // previous label. With Scale 1 the box widens by BarWidth per extra pen. No
                    // intermediate labels are written in this mode.
                    if ((int)L_Align == 0)
                    {
                        Gist.FillRectangle(PaperColor,
                                        new Rectangle(ShkalaXbase - (Int32)3 + BarStep * i,
                                                       TPBorder + 1 + 3,
                                                        BarWidth + 15 + BarWidth * Screen.Gistogram.Scale * ((Screen.Pen.Count - 1)),
                                                        12));
                        Gist.DrawString(dfmax.ToString(),
                                        TFont,
                                        Color.Red,
                                        new Rectangle(ShkalaXbase - (Int32)3 + BarStep * i,
                                                        TPBorder + 1 + 3,
                                                        BarWidth + 15 + BarWidth * Screen.Gistogram.Scale * ((Screen.Pen.Count - 1)),
                                                        12));


                        Gist.FillRectangle(PaperColor,
                                        new Rectangle(ShkalaXbase - (Int32)3 + BarStep * i,
                                                        BPBorder - TopInterval + 2,
                                                         BarWidth + 15 + BarWidth * Screen.Gistogram.Scale * ((Screen.Pen.Count - 1)),
                                                         12));
                        Gist.DrawString(dfmin.ToString(),
                                        TFont,
                                        Color.RoyalBlue,
                                        new Rectangle(ShkalaXbase - (Int32)3 + BarStep * i,
                                                        BPBorder - TopInterval + 2,
                                                        BarWidth + 15 + BarWidth * Screen.Gistogram.Scale * ((Screen.Pen.Count - 1)),
                                                        12));
                    }
                    else
                    {
                        // Horizontal mode: the maximum goes at the right end, the minimum at the
                        // left, then the middle value in orange when the division count is even,
                        // then labels at every start-th division.
                        Gist.FillRectangle(PaperColor,
                                        new Rectangle(TPBorder - TopInterval - 10,
                                                        ShkalaXbase - (Int32)3
                                                            + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                                            + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale))
                                                            + 8,
                                                        35,
                                                        13));
                        Gist.DrawString(dfmax.ToString(),
                                        TFont,
                                        Color.Red,
                                        new Rectangle(TPBorder - TopInterval - 10,
                                                        ShkalaXbase - (Int32)3
                                                            + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                                            + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale))
                                                            + 8,
                                                        35,
                                                        13));


                        Gist.FillRectangle(PaperColor,
                                        new Rectangle(BPBorder + 10,
                                                        ShkalaXbase - (Int32)3
                                                            + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                                            + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale))
                                                            + 8,
                                                        45,
                                                        13));
                        Gist.DrawString(dfmin.ToString(),
                                        TFont,
                                        Color.RoyalBlue,
                                        new Rectangle(BPBorder + 10,
                                                        ShkalaXbase - (Int32)3
                                                            + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                                            + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale))
                                                            + 8,
                                                        45,
                                                        13));

                        if (Div2 == true)
                        {
                            // For a 0..100 range this writes "50", shifted left 3 px per character
                            // to centre it.
                            ftemp = dfmin + (dfmax - dfmin) / 2;
                            String strVal = ftemp.ToString("0.##");
                            Gist.DrawString(strVal,
                                    TFont,
                                    Color.Orange,
                                    new Rectangle(BPBorder
                                                    + (TPBorder - BPBorder >> 1)
                                                    - (strVal.Length) * 3,
                                                    ShkalaXbase - (Int32)3
                                                        + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                                        + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale))
                                                        + 8,
                                                    45,
                                                    13)
                                        );
                        }

                        // Label spacing grows with the division count: every 2nd division up to
                        // 20, every 4th up to 40, and so on to every 10th up to 100. Above 100,
                        // start keeps its previous value.
                        if (Screen.Gistogram.ShkalaNumElements <= 20) start = 2;
                        if (Screen.Gistogram.ShkalaNumElements > 20 && Screen.Gistogram.ShkalaNumElements <= 40) start = 4;
                        if (Screen.Gistogram.ShkalaNumElements > 40 && Screen.Gistogram.ShkalaNumElements <= 60) start = 6;
                        if (Screen.Gistogram.ShkalaNumElements > 60 && Screen.Gistogram.ShkalaNumElements <= 80) start = 8;
                        if (Screen.Gistogram.ShkalaNumElements > 80 && Screen.Gistogram.ShkalaNumElements <= 100) start = 10;
                        // j - 1 is the division index. Example, 10 divisions over 0..100: j = 3,
                        // 5, 7, 9 give labels 20, 40, 60, 80, placed at BPBorder + 25 plus the
                        // division's offset in pixels.
                        for (Int32 j = start + 1; j < Screen.Gistogram.ShkalaNumElements + 1; j += start)
                        {
                            if ((Div2 == false) || (j != (Screen.Gistogram.ShkalaNumElements >> 1) + 1))
                            {
                                ftemp = dfmin + ShkalaRazradn * (j - 1);
                                String strVal = ftemp.ToString("0.##");
                                Gist.DrawString(strVal,
                                        TFont,
                                        Color.Black,
                                        new Rectangle(BPBorder
                                                        + TopInterval
                                                        + (Int32)(ShkalaRazradn * (j - 1) / ShkScaler)
                                                        - (strVal.Length) * 3,
                                                        ShkalaXbase - (Int32)3
                                                            + BarStep * (Screen.Pen.Count - 1) * ((Byte)L_Align * Screen.Gistogram.Scale)
                                                            + BarStep * i * (1 - 2 * ((Byte)L_Align * Screen.Gistogram.Scale))
                                                            + 8,
                                                        45,
                                                        13));
                            }
                        }
                    }
                }


                // The end ticks at the maximum and minimum positions are drawn for every pen, also
                // when Scale is 1.
                Gist.DrawLine(ShkalaPen,
                                ShkalaXbase - (Int32)3 + BarStep * i,
                                TPBorder + (TopInterval - (1 - 2 * (Int32)L_Align)) * (1 - 2 * (Int32)L_Align),
                                ShkalaXbase + (Int32)7 + 3 - 2 + BarStep * i,
                                TPBorder + (TopInterval - (1 - 2 * (Int32)L_Align)) * (1 - 2 * (Int32)L_Align),
                                (Int32)L_Align
                                );
                Gist.DrawLine(ShkalaPen,
                              ShkalaXbase - (Int32)3 + BarStep * i,
                              BPBorder - ((TopInterval + (1 - 2 * (Int32)L_Align)) * (1 - 2 * (Int32)L_Align)),
                              ShkalaXbase + (Int32)7 + 3 - 2 + BarStep * i,
                              BPBorder - ((TopInterval + (1 - 2 * (Int32)L_Align)) * (1 - 2 * (Int32)L_Align)),
                              (Int32)L_Align
                              );

                // With an even count the middle tick is drawn at Yplusalign, and the loop below
                // skips that index. Example, 10 divisions: middle at j = 5, minor ticks at j =
                // 1..4 and 6..9, each ShkalaRazradn / ShkScaler px apart.
                if (Screen.Gistogram.ShkalaNumElements > 1)
                {
                    if (Div2 == true)
                        Gist.DrawLine(ShkalaPen,
                                        ShkalaXbase - 3 + BarStep * i,
                                        TPBorder + (Yplusalign + TopInterval - 1) * (1 - 2 * (Int32)L_Align),
                                        ShkalaXbase + 7 + 3 - 2 + BarStep * i,
                                        TPBorder + (Yplusalign + TopInterval - 1) * (1 - 2 * (Int32)L_Align),
                                        (Int32)L_Align
                                        );
                }
                for (Int32 j = 1; j < Screen.Gistogram.ShkalaNumElements; j++)
                {
                    if ((Div2 == false) || (j != (Screen.Gistogram.ShkalaNumElements >> 1)))
                        Gist.DrawLine(ShkalaPen,
                                      ShkalaXbase + 3 + BarStep * i,
                                      TPBorder + (TopInterval - 1 + (Int32)(ShkalaRazradn * j / ShkScaler)) * (1 - 2 * (Int32)L_Align),
                                      ShkalaXbase - 3 + BarStep * i,
                                      TPBorder + (TopInterval - 1 + (Int32)(ShkalaRazradn * j / ShkScaler)) * (1 - 2 * (Int32)L_Align),
                                      (Int32)L_Align
                                      );
                }
                // Work and the Ust mapping divide by this; if BarHeight is 0 or less it keeps its
                // old value. Example: 100 / 241 ≈ 0.415. Clearing the range flags stops Work from
                // redrawing the table again.
                if (BarHeight > 0) ((PenHost)Screen.Pen[i]).gValueOnPixel = (Single)(dfmax - dfmin) / BarHeight;

                ((PenHost)Screen.Pen[i]).gistMaxVal_new = false;
                ((PenHost)Screen.Pen[i]).gistMinVal_new = false;
            }

            // The last pass maps each Ust value to a pixel the same way Work maps cValue, draws
            // its pointer with the current selection, and clears its change flags.
            for (Int32 i = ij; i < ii; i++)
            {
                if (((PenHost)Screen.Pen[i]).gValueOnPixel > 0) // "Новые" уставки
                {
                    if (Screen.Gistogram.Scale == 0) MinValScale = ((PenHost)Screen.Pen[i]).MinVal;

                    for (Int32 j = 0; j < ((PenHost)Screen.Pen[i]).Ust.Count; j++)
                    {
                        Tmpust = (PenHost.UstClass)((PenHost)Screen.Pen[i]).Ust[j];
                        try
                        {
                            if ((Int32)L_Align == 0)
                            {
                                (Tmpust as PenHost.UstClass).y = BarMinY - (int)(((Tmpust as PenHost.UstClass).Value - MinValScale) / ((Screen.Pen[i] as PenHost).gValueOnPixel));
                                if (Tmpust.y > BarMinY) Tmpust.y = BarMinY;
                                if (Tmpust.y < BarMaxY) Tmpust.y = BarMaxY;
                            }
                            else
                            {
                                Tmpust.y = BarMinY + (int)(((Tmpust as PenHost.UstClass).Value - MinValScale) / ((Screen.Pen[i] as PenHost).gValueOnPixel));
                                if (Tmpust.y < BarMinY) Tmpust.y = BarMinY;
                                if (Tmpust.y > BarMaxY) Tmpust.y = BarMaxY;
                            }
                        }
                        catch { Tmpust.y = BarMinY; }

                        // A Type other than 0..2 leaves Tmpttype as set for the previous Ust, or
                        // Clr if none was set yet.
                        switch (Tmpust.Type)
                        {
                            case 0: Tmpttype = gUst.None; break;
                            case 1: Tmpttype = gUst.High; break;
                            case 2: Tmpttype = gUst.Low; break;
                        }
                        DrawUst(BarXbase
                                    - (StandRamkaWidth + StandRamkaInterval + 2 * (1 - (Int32)L_Align)) * (1 - 2 * (Int32)L_Align)
                                    + BarWidth * (Int32)L_Align + BarStep * i,
                                Tmpust.y,
                                Tmpttype,
                                Align,
                                Tmpust.SelectedByTest);

                        Tmpust.gistValue_new = false;
                        Tmpust.gistType_new = false;
                    }
                    // A table redraw has repainted this bar's background, so yold is reset
                    // to the base. The next DrawNewCoordinate then fills the whole bar again from
                    // its base.
                    ((PenHost)Screen.Pen[i]).yold = BarMinY;
                }
            }
        }

        #region Public methods

        // init and create form
        public void Show(SELVETIX.Variables.ScreenClass Screen, Int32 X, Int32 Y, Int32 Width, Int32 Height, Byte Mode)
        {
            Int32 i;

            // A running worker is stopped first. If it has not cleared Testthread within about 5 s
            // (500 waits of 10 ms), Show returns without reconfiguring or showing the form.
            if (Testthread != null) ThreadRunning = false;
            for (Int32 j = 0; Testthread != null; )
            {
                Thread.Sleep(10);
                if (++j > 500)
                {
                    return;
                }
            }

            // Removes pens flagged Deleted while holding the list's SyncRoot. The i-- keeps the
            // index on the item that moved into the removed slot.
            lock (Screen.Pen.SyncRoot) for (i = 0; i < Screen.Pen.Count; i++) if (((SELVETIX.Variables.NamesClass)Screen.Pen[i]).Deleted) Screen.Pen.RemoveAt(i--);

            this.Screen = Screen;

            PaperColor = SELVETIX.Variables.Constants_Enums.ColorList[(Int32)Screen.Gistogram.PaperColor];
            CantColor = Color.Black;
            // The worker polls every 100 ms instead of 500 when the device's PenUstValEmul flag is
            // set.
            if (SELVETIX.MainForm.MForm.Device.PenUstValEmul == true) LoopPeriod = 100;
            else LoopPeriod = 500;

            this.BackColor = PaperColor;
            this.Location = new Point(X, Y);
            this.ClientSize = new System.Drawing.Size(Width, Height);
            // Pens and font are created anew on each Show, and End disposes them.
            UniPen = new PenVALMETRA(CantColor);
            ErasePen = new PenVALMETRA(PaperColor);
            ShkalaPen = new PenVALMETRA(ShkalaColor);
            // Mode 0 is vertical and 1 horizontal; the horizontal font is one point larger.
            Align = (gAlign)Mode;
            if ((Byte)Align == 0) TFont = new OpenNETCF.Drawing.FontEx("GenericSansSerif", 9, FontStyle.Bold);
            else TFont = new OpenNETCF.Drawing.FontEx("GenericSansSerif", 10, FontStyle.Bold);

            if (Screen.Gistogram.Scale == 0) MinStandInterval = 20;
            else MinStandInterval = 18;

            // Without the frame, the frame width and its gap are 0, so bars are separated only by
            // MinStandInterval, which is kept at 13 or more.
            if (Screen.Gistogram.ShowTableRamka == 1)
            {
                StandRamkaInterval = 1; // Внутренний интервал между рамкой и диаграммой
                StandRamkaWidth = 2; // Ширина линии рамки
            }
            else
            {
                if (MinStandInterval < 13) MinStandInterval = 13;
                StandRamkaInterval = 0;
                StandRamkaWidth = 0;
            }

            // Drawing waits for the Paint that showing causes, because GistForm_Paint acts only
            // while this flag is set.
            this.FirstDraw = true;

            this.BringToFront(); // Заставляем форму вылезти на передний план
            this.Show();

        }

        /// <summary>
        /// Returns false if the worker does not stop within about 10 s (100 waits of 100 ms). In
        /// that case pens, font, surface and visibility are left as they are.
        /// </summary>
        public Boolean End() // Bugfix "График задерживает исчезновение Гистограммы"
        {
            Int32 i = 0;

            // A form shown but not yet painted is hidden too, and its first Paint then starts
            // nothing.
            FirstDraw = false;

            if (Testthread != null) ThreadRunning = false;
            for (; Testthread != null; )
            {
                Thread.Sleep(100);
                if (++i > 100) return false;
            }

            // Pens, font and surface are released only after the worker has exited, because Work
            // draws with Gist and UniPen.
            if (UniPen != null)
            {
                UniPen.Dispose();
                UniPen = null;
            }
            if (ErasePen != null)
            {
                ErasePen.Dispose();
                ErasePen = null;
            }
            if (ShkalaPen != null)
            {
                ShkalaPen.Dispose();
                ShkalaPen = null;
            }
            if (TFont != null)
            {
                TFont.Dispose();
                TFont = null;
            }
            if (Gist != null)
            {
                Gist.Dispose();
                Gist = null;
            }

            this.Visible = false;
            return true;
        }

        #endregion

        // init work
        private void GistForm_Paint(object sender, PaintEventArgs e)
        {
            // Only the first Paint after Show sets up drawing; later Paints do nothing here.
            if (FirstDraw == true)
            {
                // Gist must exist before FirstPaint draws. ThreadRunning must be true before
                // Start, or Work's loop would end at once.
                Gist = GraphicsVALMETRA.FromControl(this);
                FirstPaint(Align);
                Testthread = new Thread(new ThreadStart(Work));
                ThreadRunning = true;
                Testthread.Start();
            }
        }
    }
}
