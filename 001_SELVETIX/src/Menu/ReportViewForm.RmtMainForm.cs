/*
 * Displays the statistics pages of the device's reports and lets the user page through them,
 * switch reports and delete pages. ShowWnd picks report 1 and sets the page to the sentinel
 * 0xFFFFFFFF, which ReFresh clamps to the last page. ReFresh takes the page count from the size of
 * the report's Report.rmt file. The highest page shows the report's in-memory values, and lower
 * pages are read through ReadReport. OnMenuKeyDown changes the report or page and then calls
 * ReFresh(false), while timer1 calls ReFresh(true) every 2 seconds, and both run under a lock on
 * this instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using SELVETIX;
using RMT.MainForm;
using RMT.MessageForm;
using SELVETIX.Variables;

namespace Menu
{
    public class ReportViewForm : System.Windows.Forms.Panel
    {

        /// <summary>
        /// One-based position in MForm.Device.Report, so every lookup uses CurReportID - 1.
        /// </summary>
        private int CurReportID;
        private ReportClass CurReport;

        /// <summary>
        /// Set only in ShowWnd, so reports added or removed later are not seen until the window is
        /// shown again.
        /// </summary>
        private int ReportCount;
        /// <summary>
        /// One-based page number; 0xFFFFFFFF is used as "go to the last page" and is clamped by
        /// ReFresh.
        /// </summary>
        private uint CurPageNum;
        /// <summary>
        /// Highest page number, which is always the page filled from the report's in-memory values.
        /// </summary>
        private uint PageCount;

        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label RepCurLbl;
        private System.Windows.Forms.Label RepCountLbl;
        private System.Windows.Forms.PictureBox UpPB;
        private System.Windows.Forms.PictureBox DownPB;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label PagCountLbl;
        private System.Windows.Forms.Label PagCurLbl;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label ReportName;
        private System.Windows.Forms.Label RepTypeLbl;
        private System.Windows.Forms.Label TypeInfLbl;
        private System.Windows.Forms.Label SyncTimeLbl1;
        private System.Windows.Forms.Label SyncTimeLbl2;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label StartLbl;
        private System.Windows.Forms.Label StopLbl;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label AverageLbl;
        private System.Windows.Forms.Label MaxLbl;
        private System.Windows.Forms.Label MaxTimeLbl;
        private System.Windows.Forms.Label MinLbl;
        private System.Windows.Forms.Label MinTimeLbl;
        private System.Windows.Forms.Label IntegrLbl;
        private System.Windows.Forms.Label InteruptLbl;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Folder of the current report, rebuilt on every ReFresh.
        /// </summary>
        private string Dir = "";
        public ReportViewForm()
            : base()
        {
            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Kept hidden until ShowWnd fills the labels.
            this.Visible = false;
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds four panels: report index on top, report name, type and sync time below it, page
        /// navigation on the left, and the value labels on the right; timer1 ticks every 2000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ReportViewForm));
            this.timer1 = new System.Windows.Forms.Timer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.RepCountLbl = new System.Windows.Forms.Label();
            this.RepCurLbl = new System.Windows.Forms.Label();
            this.UpPB = new System.Windows.Forms.PictureBox();
            this.DownPB = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label10 = new System.Windows.Forms.Label();
            this.PagCurLbl = new System.Windows.Forms.Label();
            this.PagCountLbl = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.SyncTimeLbl1 = new System.Windows.Forms.Label();
            this.SyncTimeLbl2 = new System.Windows.Forms.Label();
            this.TypeInfLbl = new System.Windows.Forms.Label();
            this.RepTypeLbl = new System.Windows.Forms.Label();
            this.ReportName = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.InteruptLbl = new System.Windows.Forms.Label();
            this.IntegrLbl = new System.Windows.Forms.Label();
            this.MinTimeLbl = new System.Windows.Forms.Label();
            this.MinLbl = new System.Windows.Forms.Label();
            this.MaxTimeLbl = new System.Windows.Forms.Label();
            this.MaxLbl = new System.Windows.Forms.Label();
            this.AverageLbl = new System.Windows.Forms.Label();
            this.StopLbl = new System.Windows.Forms.Label();
            this.StartLbl = new System.Windows.Forms.Label();
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);

            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Goldenrod;
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.RepCountLbl);
            this.panel1.Controls.Add(this.RepCurLbl);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Size = new System.Drawing.Size(398, 15);
            // 
            // RepCountLbl
            // 
            this.RepCountLbl.Location = new System.Drawing.Point(320, 0);
            this.RepCountLbl.Size = new System.Drawing.Size(72, 20);
            this.RepCountLbl.Text = "Всего: 0";
            // 
            // RepCurLbl
            // 
            this.RepCurLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.RepCurLbl.Location = new System.Drawing.Point(116, 0);
            this.RepCurLbl.Size = new System.Drawing.Size(168, 20);
            this.RepCurLbl.Text = "0 >>";
            this.RepCurLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(1, 0);
            this.label2.Size = new System.Drawing.Size(114, 20);
            this.label2.Text = "Отчёты";
            // 
            // UpPB
            // 
            this.UpPB.Image = ((System.Drawing.Image)(resources.GetObject("UpPB.Image")));
            this.UpPB.Location = new System.Drawing.Point(36, 43);
            this.UpPB.Size = new System.Drawing.Size(16, 15);
            this.UpPB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.UpPB.Visible = false;
            // 
            // DownPB
            // 
            this.DownPB.Image = ((System.Drawing.Image)(resources.GetObject("DownPB.Image")));
            this.DownPB.Location = new System.Drawing.Point(36, 82);
            this.DownPB.Size = new System.Drawing.Size(16, 15);
            this.DownPB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Goldenrod;
            this.panel2.Controls.Add(this.label10);
            this.panel2.Controls.Add(this.PagCurLbl);
            this.panel2.Controls.Add(this.PagCountLbl);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.UpPB);
            this.panel2.Controls.Add(this.DownPB);
            this.panel2.Location = new System.Drawing.Point(1, 57);
            this.panel2.Size = new System.Drawing.Size(86, 194);
            // 
            // label10
            // 
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.label10.Location = new System.Drawing.Point(6, 110);
            this.label10.Size = new System.Drawing.Size(78, 95);
            this.label10.Text = "Для удаления страницы нажмите \"Enter\", удаление всех страниц - \"F\"";
            this.label10.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // PagCurLbl
            // 
            this.PagCurLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
            this.PagCurLbl.Location = new System.Drawing.Point(4, 62);
            this.PagCurLbl.Size = new System.Drawing.Size(78, 12);
            this.PagCurLbl.Text = "0";
            this.PagCurLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // PagCountLbl
            // 
            this.PagCountLbl.Location = new System.Drawing.Point(4, 25);
            this.PagCountLbl.Size = new System.Drawing.Size(79, 14);
            this.PagCountLbl.Text = "Всего: 0";
            this.PagCountLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(0, 4);
            this.label1.Size = new System.Drawing.Size(82, 20);
            this.label1.Text = "Страницы";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Goldenrod;
            this.panel3.Controls.Add(this.SyncTimeLbl1);
            this.panel3.Controls.Add(this.SyncTimeLbl2);
            this.panel3.Controls.Add(this.TypeInfLbl);
            this.panel3.Controls.Add(this.RepTypeLbl);
            this.panel3.Controls.Add(this.ReportName);
            this.panel3.Location = new System.Drawing.Point(1, 17);
            this.panel3.Size = new System.Drawing.Size(398, 39);
            // 
            // SyncTimeLbl1
            // 
            this.SyncTimeLbl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.SyncTimeLbl1.ForeColor = System.Drawing.Color.MediumBlue;
            this.SyncTimeLbl1.Location = new System.Drawing.Point(272, 12);
            this.SyncTimeLbl1.Size = new System.Drawing.Size(128, 15);
            this.SyncTimeLbl1.Text = "Время синхронизации";
            this.SyncTimeLbl1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // SyncTimeLbl2
            // 
            this.SyncTimeLbl2.ForeColor = System.Drawing.Color.MediumBlue;
            this.SyncTimeLbl2.Location = new System.Drawing.Point(280, 24);
            this.SyncTimeLbl2.Size = new System.Drawing.Size(120, 15);
            this.SyncTimeLbl2.Text = "0:00";
            this.SyncTimeLbl2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // TypeInfLbl
            // 
            this.TypeInfLbl.ForeColor = System.Drawing.Color.MediumBlue;
            this.TypeInfLbl.Location = new System.Drawing.Point(1, 19);
            this.TypeInfLbl.Size = new System.Drawing.Size(391, 15);
            this.TypeInfLbl.Text = "период: 12 часов";
            // 
            // RepTypeLbl
            // 
            this.RepTypeLbl.ForeColor = System.Drawing.Color.MediumBlue;
            this.RepTypeLbl.Location = new System.Drawing.Point(1, 2);
            this.RepTypeLbl.Size = new System.Drawing.Size(95, 15);
            this.RepTypeLbl.Text = "периодический";
            // 
            // ReportName
            // 
            this.ReportName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.ReportName.ForeColor = System.Drawing.Color.DarkRed;
            this.ReportName.Location = new System.Drawing.Point(15, 1);
            this.ReportName.Size = new System.Drawing.Size(368, 15);
            this.ReportName.Text = "Имя отчёта";
            this.ReportName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.White;
            this.panel4.Controls.Add(this.InteruptLbl);
            this.panel4.Controls.Add(this.IntegrLbl);
            this.panel4.Controls.Add(this.MinTimeLbl);
            this.panel4.Controls.Add(this.MinLbl);
            this.panel4.Controls.Add(this.MaxTimeLbl);
            this.panel4.Controls.Add(this.MaxLbl);
            this.panel4.Controls.Add(this.AverageLbl);
            this.panel4.Controls.Add(this.StopLbl);
            this.panel4.Controls.Add(this.StartLbl);
            this.panel4.Location = new System.Drawing.Point(88, 57);
            this.panel4.Size = new System.Drawing.Size(311, 194);
            // 
            // InteruptLbl
            // 
            this.InteruptLbl.ForeColor = System.Drawing.Color.OrangeRed;
            this.InteruptLbl.Location = new System.Drawing.Point(8, 176);
            this.InteruptLbl.Size = new System.Drawing.Size(296, 15);
            this.InteruptLbl.Text = "Количество прерываний: 0";
            // 
            // IntegrLbl
            // 
            this.IntegrLbl.ForeColor = System.Drawing.Color.Green;
            this.IntegrLbl.Location = new System.Drawing.Point(8, 152);
            this.IntegrLbl.Size = new System.Drawing.Size(296, 15);
            this.IntegrLbl.Text = "Накопления интегратора: 0 м3";
            // 
            // MinTimeLbl
            // 
            this.MinTimeLbl.Location = new System.Drawing.Point(8, 128);
            this.MinTimeLbl.Size = new System.Drawing.Size(296, 15);
            this.MinTimeLbl.Text = "Время минимума:     00.00.00   00:00:00";
            // 
            // MinLbl
            // 
            this.MinLbl.Location = new System.Drawing.Point(8, 112);
            this.MinLbl.Size = new System.Drawing.Size(296, 15);
            this.MinLbl.Text = "Минимальное :          0 м3/ч";
            // 
            // MaxTimeLbl
            // 
            this.MaxTimeLbl.Location = new System.Drawing.Point(8, 88);
            this.MaxTimeLbl.Size = new System.Drawing.Size(296, 15);
            this.MaxTimeLbl.Text = "Время максимума:   00.00.00   00:00:00";
            // 
            // MaxLbl
            // 
            this.MaxLbl.Location = new System.Drawing.Point(8, 72);
            this.MaxLbl.Size = new System.Drawing.Size(296, 15);
            this.MaxLbl.Text = "Максимальное :        0 м3/ч";
            // 
            // AverageLbl
            // 
            this.AverageLbl.Location = new System.Drawing.Point(8, 48);
            this.AverageLbl.Size = new System.Drawing.Size(296, 15);
            this.AverageLbl.Text = "Среднее значение :   0 м3/ч";
            // 
            // StopLbl
            // 
            this.StopLbl.Location = new System.Drawing.Point(8, 24);
            this.StopLbl.Size = new System.Drawing.Size(296, 15);
            this.StopLbl.Text = "Конец отчёта:            00:00:00 00.00.00";
            // 
            // StartLbl
            // 
            this.StartLbl.Location = new System.Drawing.Point(8, 8);
            this.StartLbl.Size = new System.Drawing.Size(296, 15);
            this.StartLbl.Text = "Начало отчёта:          00:00:00 00.00.00";
            // 
            // ReportViewForm
            // 
            this.BackColor = Color.Black;
            this.ClientSize = new System.Drawing.Size(400, 252);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
        }

        /// <summary>
        /// Deletes the stored page shown now, passing its zero-based index (page 2 becomes index
        /// 1).
        /// </summary>
        private void PageDel()
        {
            if (CurReport == null) return;
            if (CurPageNum > PageCount) return;
            CurReport.DelReport(CurPageNum - 1);
        }
        /// <summary>
        /// Shows the info box while the blocking DelAllReport runs; the Refresh calls repaint it
        /// before and after, since no messages are handled during the delete.
        /// </summary>
        private void AllPageDel()
        {
            if (CurReport == null) return;
            MForm.InfoBox.Show(Constants_Enums.WaitDelReportCaption, Constants_Enums.WaitDelReportText);
            MForm.InfoBox.Refresh();
            CurReport.DelAllReport();
            MForm.InfoBox.Hide();
            MForm.InfoBox.Refresh();
        }
        /// <summary>
        /// ByTimer true redraws only the in-memory last page and leaves the labels of a stored page
        /// as they were. Any exception ends the refresh silently, and the finally block closes the
        /// file.
        /// </summary>
        private void ReFresh(bool ByTimer)
        {
            FileStream f = null;

            try
            {
                if (CurReport == null) return;

                ReportName.Text = CurReport.Name;
                RepTypeLbl.Text = Constants_Enums.ReportType[CurReport.ReportType];
                // Type 0 hides the sync time and shows the sync object's name, or "---" if there
                // is none; the other types show the sync hour, and type 1 also shows the period
                // text.
                if (CurReport.ReportType == 0)
                {
                    SyncTimeLbl1.Visible = false;
                    SyncTimeLbl2.Visible = false;
                    if (CurReport.SyncObject == null) TypeInfLbl.Text = "---";
                    else TypeInfLbl.Text = CurReport.SyncObject.Name;
                }
                else
                {
                    SyncTimeLbl1.Visible = true;
                    SyncTimeLbl2.Visible = true;
                    if (CurReport.ReportType == 1) TypeInfLbl.Text = "период: " + Constants_Enums.RepPeriod[CurReport.RepPeriodID];
                    else TypeInfLbl.Text = "";
                    SyncTimeLbl2.Text = CurReport.SyncHour.ToString() + ":00";
                }
                // Path is ReportsStorage\PrjName\Index, and the page file inside it is Report.rmt.
                Dir = Constants_Enums.ReportsStorage + @"\" + MForm.Device.PrjName + @"\" + CurReport.Index.ToString();
                // Without a file there is just the one in-memory page.
                if (!File.Exists(Dir + @"\" + "Report.rmt"))
                {
                    CurPageNum = 1;
                    PageCount = 1;
                }
                else
                {
                    // Opened only to read its length.
                    f = new FileStream(Dir + @"\" + "Report.rmt", FileMode.Open, FileAccess.Read);
                    if (f == null)
                        PageCount = 0;
                    else
                        PageCount = (uint)Math.Floor((double)f.Length / CurReport.PageLength);
                    if (PageCount > 0)
                    {
                        // The sentinel 0xFFFFFFFF is above any count, so it becomes PageCount
                        // here; a page removed by a delete is clamped the same way.
                        if (CurPageNum < 1) CurPageNum = 1;
                        if (CurPageNum > PageCount) CurPageNum = PageCount;
                    }
                    else
                    {
                        // A file shorter than one page counts as the single in-memory page.
                        CurPageNum = 1;
                        PageCount = 1;
                    }
                    if (f != null)
                    {
                        f.Close();
                        f = null;
                    }
                }
                PagCountLbl.Text = "Всего: " + PageCount.ToString();
                // Last page: no higher page exists, so the up arrow is hidden.
                if (CurPageNum == PageCount)
                {
                    PagCurLbl.Text = "текущая " + CurPageNum.ToString();
                    UpPB.Visible = false;
                    DownPB.Visible = true;

                    // Live values are shown when the report is on line, or for type 0 when onEvent
                    // differs from offEvent; otherwise every field shows dashes.
                    if (CurReport.OnLine || ((CurReport.ReportType == 0) && (CurReport.onEvent != CurReport.offEvent)))
                    {
                        StartLbl.Text = "Начало отчёта:          " + CurReport.onEvent.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + CurReport.onEvent.ToString("T", DateTimeFormatInfo.InvariantInfo);
                        // Types other than 0 always show offEvent, and type 0 shows dashes for the
                        // end while it is still on line.
                        if (CurReport.ReportType != 0)
                            StopLbl.Text = "Конец отчёта:            " + CurReport.offEvent.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + CurReport.offEvent.ToString("T", DateTimeFormatInfo.InvariantInfo);
                        else
                            if (CurReport.OnLine)
                                StopLbl.Text = "Конец отчёта:            --.--.--  --:--:--";
                            else
                                StopLbl.Text = "Конец отчёта:            " + CurReport.offEvent.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + CurReport.offEvent.ToString("T", DateTimeFormatInfo.InvariantInfo);
                        // Average holds a sum and AveragePC a count, so 12.5 over 4 shows 3.125; a
                        // zero count shows "---" and avoids dividing by zero.
                        if (CurReport.AveragePC > 0)
                            AverageLbl.Text = "Среднее значение :   " + Math.Round((double)(CurReport.Average / CurReport.AveragePC), 4).ToString() + " " + CurReport.Razm;
                        else
                            AverageLbl.Text = "Среднее значение :   ---";
                        MaxLbl.Text = "Максимальное :         " + Math.Round(CurReport.MaxVal, 4).ToString() + " " + CurReport.Razm;
                        MaxTimeLbl.Text = "Время максимума:      " + CurReport.MaxValTime.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + CurReport.MaxValTime.ToString("T", DateTimeFormatInfo.InvariantInfo);
                        MinLbl.Text = "Минимальное :          " + Math.Round(CurReport.MinVal, 4).ToString() + " " + CurReport.Razm;
                        MinTimeLbl.Text = "Время минимума:       " + CurReport.MinValTime.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + CurReport.MinValTime.ToString("T", DateTimeFormatInfo.InvariantInfo);
                        IntegrLbl.Text = "Накопления интегратора: " + Math.Round(CurReport.SummIntegr, 4).ToString() + " " + CurReport.RazmInt;
                        InteruptLbl.Text = "Количество прерываний: " + CurReport.BreaksCount.ToString();
                    }
                    else
                    {
                        StartLbl.Text = "Начало отчёта:          --.--.--  --:--:--";
                        StopLbl.Text = "Конец отчёта:            --.--.--  --:--:--";
                        AverageLbl.Text = "Среднее значение :   --- " + CurReport.Razm;
                        MaxLbl.Text = "Максимальное :         --- " + CurReport.Razm;
                        MaxTimeLbl.Text = "Время максимума:      --.--.--  --:--:--";
                        MinLbl.Text = "Минимальное :          --- " + CurReport.Razm;
                        MinTimeLbl.Text = "Время минимума:       --.--.--  --:--:--";
                        IntegrLbl.Text = "Накопления интегратора: --- " + CurReport.RazmInt;
                        InteruptLbl.Text = "Количество прерываний: ---";

                    }
                }
                else
                {
                    // Stored page: a higher page always exists, so up is always shown, and down is
                    // hidden only on page 1.
                    PagCurLbl.Text = CurPageNum.ToString();
                    if (CurPageNum == 1)
                    {
                        UpPB.Visible = true;
                        DownPB.Visible = false;
                    }
                    else
                    {
                        UpPB.Visible = true;
                        DownPB.Visible = true;
                    }
                    // Only refreshes caused by a key read the stored page from file.
                    if (!ByTimer)
                    {
                        // Start values for the ref arguments, which ReadReport fills for the
                        // zero-based page CurPageNum - 1.
                        DateTime T1 = Time.GetDateTime(), T2 = Time.GetDateTime();
                        double F1 = 0;
                        int F2 = 0;
                        double F3 = 0;
                        DateTime T3 = Time.GetDateTime();
                        double F4 = 0;
                        DateTime T4 = Time.GetDateTime();
                        double F5 = 0;
                        int F6 = 0;
                        if (CurReport.ReadReport(CurPageNum - 1, ref T1, ref T2, ref F1, ref F2, ref F3, ref T3, ref F4, ref T4, ref F5, ref F6))
                        {
                            StartLbl.Text = "Начало отчёта:          " + T1.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + T1.ToString("T", DateTimeFormatInfo.InvariantInfo);
                            // DateTime.MaxValue marks a page with no end time and is shown as
                            // dashes.
                            if (T2 == DateTime.MaxValue) StopLbl.Text = "Конец отчёта:            --.--.--  --:--:--";
                            else StopLbl.Text = "Конец отчёта:            " + T2.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + T2.ToString("T", DateTimeFormatInfo.InvariantInfo);
                            // F1 is the sum and F2 the count, so the average is guarded against F2
                            // being 0, the same way as the live page.
                            if (F2 > 0)
                                AverageLbl.Text = "Среднее значение :   " + Math.Round((F1 / F2), 4).ToString() + " " + CurReport.Razm;
                            else
                                AverageLbl.Text = "Среднее значение :   ---";
                            MaxLbl.Text = "Максимальное :         " + Math.Round(F3, 4).ToString() + " " + CurReport.Razm;
                            MaxTimeLbl.Text = "Время максимума:      " + T3.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + T3.ToString("T", DateTimeFormatInfo.InvariantInfo);
                            MinLbl.Text = "Минимальное :          " + Math.Round(F4, 4).ToString() + " " + CurReport.Razm;
                            MinTimeLbl.Text = "Время минимума:       " + T4.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo) + "  " + T4.ToString("T", DateTimeFormatInfo.InvariantInfo);
                            IntegrLbl.Text = "Накопления интегратора: " + Math.Round(F5, 4).ToString() + " " + CurReport.RazmInt;
                            InteruptLbl.Text = "Количество прерываний: " + F6.ToString();
                        }
                        else
                        {
                            // ReadReport returned false, so every field is marked ERR instead of
                            // showing stale values.
                            StartLbl.Text = "Начало отчёта:   ERR    --.--.--  --:--:--";
                            StopLbl.Text = "Конец отчёта:    ERR     --.--.--  --:--:--";
                            AverageLbl.Text = "Среднее значение :ERR--- " + CurReport.Razm;
                            MaxLbl.Text = "Максимальное :   ERR   --- " + CurReport.Razm;
                            MaxTimeLbl.Text = "Время максимума:ERR   --.--.--  --:--:--";
                            MinLbl.Text = "Минимальное :    ERR   --- " + CurReport.Razm;
                            MinTimeLbl.Text = "Время минимума:ERR    --.--.--  --:--:--";
                            IntegrLbl.Text = "Накопления интегратора:ERR --- " + CurReport.RazmInt;
                            InteruptLbl.Text = "Количество прерываний:ERR ---";
                        }
                    }
                }

             
            }
            catch
            {
            }
            finally
            {
                // Reached with an open file only if an exception came after opening, since the
                // normal path closes the file and clears f.
                if (f != null)
                {
                    f.Close();
                }
            }
        }

        /// <summary>
        /// Starts on report 1 at the sentinel page so the first ReFresh shows its last page, then
        /// starts the timer.
        /// </summary>
        public void ShowWnd()
        {
            ReportCount = MForm.Device.Report.Count;
            RepCountLbl.Text = "Всего: " + ReportCount.ToString();
            RepCurLbl.Text = "1 >>";
            CurReportID = 1;
            CurReport = (ReportClass)MForm.Device.Report[CurReportID - 1];
            CurPageNum = 0xFFFFFFFF;

            ReFresh(false);
            timer1.Enabled = true;
            this.Show();
        }
        public void OnMenuKeyDown(KeyEventArgs e)
        {
            // The screenshot key does not return, so it falls through to the other key checks and
            // a refresh.
            if (e.KeyCode == Keys.Snapshot)
            {
                MForm.BitmapSave(true);
            }
            // Toggles the save flag and returns before taking the lock, with no refresh.
            if (e.KeyCode == Keys.F12 || e.KeyCode == Keys.F2)
            {
                MForm.Device.NeedToButtonSave = !MForm.Device.NeedToButtonSave;
                return;
            }

            // Same lock as timer1_Tick, so a key action and a timer refresh do not run in the
            // middle of each other.
            Monitor.Enter(this);
            try
            {
                // Down moves to a lower page and Up to a higher one, kept inside 1..PageCount.
                if (e.KeyCode == Keys.Down)
                    if (CurPageNum > 1) CurPageNum--;
                if (e.KeyCode == Keys.Up)
                    if (CurPageNum < PageCount) CurPageNum++;
                // "<<" means a previous report exists and ">>" a next one; the page is reset to
                // the sentinel so the new report opens on its last page.
                if (e.KeyCode == Keys.Right)
                    if (CurReportID < ReportCount)
                    {
                        CurReportID++;
                        CurReport = (ReportClass)MForm.Device.Report[CurReportID - 1];
                        if (CurReportID == 1) RepCurLbl.Text = "1 >>";
                        else if (CurReportID == ReportCount) RepCurLbl.Text = "<< " + CurReportID.ToString();
                        else RepCurLbl.Text = "<< " + CurReportID.ToString() + " >>";
                        CurPageNum = 0xFFFFFFFF;
                    }
                // Same as Right in the other direction, including the reset to the last page.
                if (e.KeyCode == Keys.Left)
                    if (CurReportID > 1)
                    {

                        CurReportID--;
                        CurReport = (ReportClass)MForm.Device.Report[CurReportID - 1];
                        if (CurReportID == 1) RepCurLbl.Text = "1 >>";
                        else if (CurReportID == ReportCount) RepCurLbl.Text = "<< " + CurReportID.ToString();
                        else RepCurLbl.Text = "<< " + CurReportID.ToString() + " >>";
                        CurPageNum = 0xFFFFFFFF;
                    }
                // Deleting is offered only for stored pages and PageDel is passed as the dialog
                // callback; on the last page a different text is shown with mode 1 and no
                // callback.
                if (e.KeyCode == Keys.Return)
                {
                    MForm.Message.Location = new System.Drawing.Point(228, 240);
                    if (CurPageNum < PageCount) MForm.Message.ShowDialog(Constants_Enums.DelRePageCaption, Constants_Enums.DelRePageText, 0, PageDel);
                    else MForm.Message.ShowDialog(Constants_Enums.DelRePageCaption, Constants_Enums.DelNoRePageText, 1, null);
                }
                // Offers deleting all pages, with AllPageDel as the callback.
                if (e.KeyCode == Keys.F9 || e.KeyCode == Keys.F1)
                {
                    MForm.Message.Location = new System.Drawing.Point(228, 240);
                    MForm.Message.ShowDialog(Constants_Enums.DelReAllPageCaption, Constants_Enums.DelReAllPageText, 0, AllPageDel);
                }
                // Stops the timer, hides the panel and clears the key handler, then returns before
                // ReFresh; the finally block still releases the lock.
                if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
                {
                    timer1.Enabled = false;
                    this.Visible = false;
                    MForm.OnValmetraMenuKeyPressed = null;
                    return;
                }
                // All other paths, including unknown keys, end in a full refresh that reads the
                // stored page.
                ReFresh(false);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Timer refresh under the same lock as key handling, updating only the in-memory last
        /// page.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            Monitor.Enter(this);
            try
            {
                ReFresh(true);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }



    }
}
