/*
 * Shows one device report at a time, with page navigation, live statistics and page deletion.
 * ShowWnd selects the first report and sets the page to UInt32.MaxValue, which ReFresh clamps to
 * the last page. The last page shows the in-memory values of the ReportClass object, while older
 * pages are read from the saved report file through ReadReport. OnMenuKeyDown changes the report
 * or page index and then calls ReFresh(false). A 2-second timer calls ReFresh(true), which updates
 * only the live last page. Both paths lock on the panel instance, so they never interleave.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SELVETIX.Variables;
using static SELVETIX.MainForm;
using System.IO;
using System.Globalization;
using System.Threading;

namespace Menu
{
	/// <summary>
	/// Панель просмотра отчётов.
	/// </summary>
	public class ReportViewForm : System.Windows.Forms.Panel
	{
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
		/// One-based report number; the list index used for Device.Report is CurReportID-1.
		/// </summary>
		int CurReportID=0;
		ReportClass CurReport=null;
		int ReportCount=0;
		/// <summary>
		/// One-based page number. UInt32.MaxValue means "last page", and ReFresh clamps it down to
		/// PageCount.
		/// </summary>
		uint CurPageNum=0;
		/// <summary>
		/// After ReFresh this is at least 1, because a missing or empty report file counts as one
		/// (live) page.
		/// </summary>
		uint PageCount=0;
		/// <summary>
		/// Rebuilt on every ReFresh from the storage root, the project name and the report index.
		/// </summary>
		string Dir="";
		
		public ReportViewForm()
		{
			InitializeComponent();
			this.Visible = false;
		}
		
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Menu.ReportViewForm));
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
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(1, 0);
			this.label2.Size = new System.Drawing.Size(114, 20);
			this.label2.Text = "Отчёты";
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
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(400, 252);
			this.Controls.Add(this.panel4);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
		}
	
		void PageDel()
		{
			// Called only as the confirmation handler for Enter, which is offered only when
			// CurPageNum<PageCount, so the last live page is never passed here.
			if(CurReport==null) return;
			if(CurPageNum>PageCount) return;
			// DelReport takes a zero-based page index, so page 3 on screen deletes record 2.
			CurReport.DelReport(CurPageNum-1);
		}
		
		void AllPageDel()
		{
			if(CurReport==null) return;
			// The info box is shown and repainted before DelAllReport runs, so the wait message is
			// visible during the call; it is hidden again afterwards.
			MForm.InfoBox.Show(Constants_Enums.WaitDelReportCaption,Constants_Enums.WaitDelReportText);
			MForm.InfoBox.Refresh();
			CurReport.DelAllReport();
			MForm.InfoBox.Hide();
			MForm.InfoBox.Refresh();
		}
		/// <summary>
		/// Обновление меню после переустановок
		/// ByTimer - true если вызвано таймером
		/// </summary>
		void ReFresh(bool ByTimer)
		{
			// Declared outside the try so that finally can close it if an exception is thrown
			// while the file is open.
			FileStream file=null;
			try{
			if (CurReport==null) {return;	}
			
			ReportName.Text=CurReport.Name;
			// The report type is used as an index into the Constants_Enums.ReportType text table;
			// type 0 is the event-driven kind.
			RepTypeLbl.Text=Constants_Enums.ReportType[(int)CurReport.ReportType];
			if (CurReport.ReportType==0)
			{
				//Событие
				
				SyncTimeLbl1.Visible=false;
				SyncTimeLbl2.Visible=false;
				// An event report without a sync object shows "---" instead of a name.
				if (CurReport.SyncObject==null) TypeInfLbl.Text="---";
				else TypeInfLbl.Text=CurReport.SyncObject.Name;
			}else
			{
				//Не событие
				SyncTimeLbl1.Visible=true;
				SyncTimeLbl2.Visible=true;
				// Only type 1 shows a period text, and other non-event types leave it blank; the
				// sync hour is printed as whole hours, e.g. 6 becomes "6:00".
				if(CurReport.ReportType==1) TypeInfLbl.Text="период: "+Constants_Enums.RepPeriod[(int)CurReport.RepPeriodID];else TypeInfLbl.Text="";
				SyncTimeLbl2.Text=CurReport.SyncHour+":00";
			}
			
      // Saved pages of a report are fixed-size records in ReportsStorage\PrjName\Index\Report.selvetix.
      Dir=Constants_Enums.ReportsStorage+"\\"+MForm.Device.PrjName+"\\"+CurReport.Index;
			// With no saved file there is exactly one page, the live one.
			if(!File.Exists(Dir+"\\Report.selvetix"))
			{
				CurPageNum=1;
				PageCount=1;
			}else
			{
				file=new FileStream(Dir+"\\Report.selvetix",FileMode.Open,FileAccess.Read);
				if(file==null) PageCount=0; else
				PageCount=(uint)Math.Floor((double)file.Length/(double)CurReport.PageLength);
				if(PageCount>0)
				{
					// Brings a number that is out of range back into 1..PageCount; the
					// UInt32.MaxValue set by ShowWnd or by a report change lands on the last page.
					if(CurPageNum<1) CurPageNum=1;
					if(CurPageNum>PageCount) CurPageNum=PageCount;
				}else 
				{
					// A file shorter than one record is treated like a missing file: one live
					// page.
					CurPageNum=1;PageCount=1;
				}
				if(file!=null){file.Close();file=null;}
			}
			PagCountLbl.Text="Всего: "+PageCount;
			// The last page shows the report's current in-memory statistics rather than a stored
			// record; only Down is shown, because Up would go past it.
			if(CurPageNum==PageCount)
			{
				PagCurLbl.Text="текущая "+CurPageNum;
				UpPB.Visible=false;
				DownPB.Visible=true;
				// Live figures are shown when the report is online, or when an event report has
				// distinct on and off times; otherwise every field shows dashes.
				if(CurReport.OnLine||(CurReport.ReportType==0&&CurReport.onEvent!=CurReport.offEvent))
				{
					StartLbl.Text="Начало отчёта:          "+CurReport.onEvent.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+CurReport.onEvent.ToString("T",DateTimeFormatInfo.InvariantInfo);
					if(CurReport.ReportType!=0){StopLbl.Text="Конец отчёта:            "+CurReport.offEvent.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+CurReport.offEvent.ToString("T",DateTimeFormatInfo.InvariantInfo);}else
					{
						// An event report that is still online has no end yet, so its end time is
						// shown as dashes.
						if(CurReport.OnLine) StopLbl.Text="Конец отчёта:            --.--.--  --:--:--";else 
						StopLbl.Text="Конец отчёта:            "+CurReport.offEvent.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+CurReport.offEvent.ToString("T",DateTimeFormatInfo.InvariantInfo);
					}
					// The mean is the accumulated sum divided by the sample count, e.g. 12.5/5 =
					// 2.5; with no samples it shows "---" to avoid dividing by zero.
					if(CurReport.AveragePC>0) AverageLbl.Text="Среднее значение :   "+Math.Round((double)CurReport.Average/CurReport.AveragePC,4)+" "+CurReport.Razm;else
					AverageLbl.Text="Среднее значение :   ---";
					MaxLbl.Text="Максимальное :         "+Math.Round((double)CurReport.MaxVal,4)+" "+CurReport.Razm;
					MaxTimeLbl.Text="Время максимума:      "+CurReport.MaxValTime.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+CurReport.MaxValTime.ToString("T",DateTimeFormatInfo.InvariantInfo);
					MinLbl.Text="Минимальное :          "+Math.Round((double)CurReport.MinVal,4)+" "+CurReport.Razm;
					MinTimeLbl.Text="Время минимума:       "+CurReport.MinValTime.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+CurReport.MinValTime.ToString("T",DateTimeFormatInfo.InvariantInfo);
					IntegrLbl.Text="Накопления интегратора: "+Math.Round((double)CurReport.SummIntegr,4)+" "+CurReport.RazmInt;
					InteruptLbl.Text="Количество прерываний: "+CurReport.BreaksCount;
				}else
				{
					StartLbl.Text="Начало отчёта:          --.--.--  --:--:--";
					StopLbl.Text="Конец отчёта:            --.--.--  --:--:--";
					AverageLbl.Text="Среднее значение :   --- "+CurReport.Razm;
					MaxLbl.Text="Максимальное :         --- "+CurReport.Razm;
					MaxTimeLbl.Text="Время максимума:      --.--.--  --:--:--";
					MinLbl.Text="Минимальное :          --- "+CurReport.Razm;
					MinTimeLbl.Text="Время минимума:       --.--.--  --:--:--";
					IntegrLbl.Text="Накопления интегратора: --- "+CurReport.RazmInt;
					InteruptLbl.Text="Количество прерываний: ---";
				}
		
			}else
			{
				PagCurLbl.Text=""+CurPageNum;
				// Page 1 is the lowest number, so only Up is offered there; middle pages get both
				// arrows.
				if(CurPageNum==1){UpPB.Visible=true;DownPB.Visible=false;}else{UpPB.Visible=true;DownPB.Visible=true;}
				// Timer refreshes skip stored pages, so the file is not re-read every 2 seconds;
				// their labels keep the last key-driven values.
				if(!ByTimer)
				{
					// These are only starting values for the ref parameters, which ReadReport
					// overwrites when it succeeds.
					DateTime S=Time.GetDateTime();
					DateTime E=Time.GetDateTime();
					double Av=0;
					int Prs=0;
					double MaxV=0;
					DateTime MaxT=Time.GetDateTime();
					double MinV=0;
					DateTime MinT=Time.GetDateTime();
					double IntV=0;
					int IntC=0;
					
					// Reads the stored record at the zero-based index; a false result switches
					// every field to an ERR placeholder.
					if(CurReport.ReadReport(CurPageNum-1,ref S,ref E,ref Av,ref Prs,ref MaxV,ref MaxT,ref MinV,ref MinT,ref IntV,ref IntC))
					{
						
						StartLbl.Text="Начало отчёта:          "+S.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+S.ToString("T",DateTimeFormatInfo.InvariantInfo);
						// DateTime.MaxValue in the stored end time marks a page without an end,
						// which is shown as dashes.
						if(E==DateTime.MaxValue) StopLbl.Text="Конец отчёта:            --.--.--  --:--:--";else
						StopLbl.Text="Конец отчёта:            "+E.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+E.ToString("T",DateTimeFormatInfo.InvariantInfo);
						if(Prs>0) AverageLbl.Text="Среднее значение :   "+Math.Round((double)Av/Prs,4)+" "+CurReport.Razm;else
						AverageLbl.Text="Среднее значение :   ---";
						MaxLbl.Text="Максимальное :         "+Math.Round(MaxV,4)+" "+CurReport.Razm;
						MaxTimeLbl.Text="Время максимума:      "+MaxT.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+MaxT.ToString("T",DateTimeFormatInfo.InvariantInfo);
						MinLbl.Text="Минимальное :          "+Math.Round(MinV,4)+" "+CurReport.Razm;
						MinTimeLbl.Text="Время минимума:       "+MinT.ToString("dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo)+"  "+MinT.ToString("T",DateTimeFormatInfo.InvariantInfo);
						IntegrLbl.Text="Накопления интегратора: "+Math.Round(IntV,4)+" "+CurReport.RazmInt;
						InteruptLbl.Text="Количество прерываний: "+IntC;
					}else
					{
						StartLbl.Text="Начало отчёта:   ERR    --.--.--  --:--:--";
						StopLbl.Text="Конец отчёта:    ERR     --.--.--  --:--:--";
						AverageLbl.Text="Среднее значение :ERR--- "+CurReport.Razm;
						MaxLbl.Text="Максимальное :   ERR   --- "+CurReport.Razm;
						MaxTimeLbl.Text="Время максимума:ERR   --.--.--  --:--:--";
						MinLbl.Text="Минимальное :    ERR   --- "+CurReport.Razm;
						MinTimeLbl.Text="Время минимума:ERR    --.--.--  --:--:--";
						IntegrLbl.Text="Накопления интегратора:ERR --- "+CurReport.RazmInt;
						InteruptLbl.Text="Количество прерываний:ERR ---";		
					}
				}
			}
			}
			catch{}
			finally
			{
				if(file!=null) file.Close();
			}
		}
	
		public void ShowWnd()
		{
			// Indexing Report[0] below requires the device to have at least one report.
			ReportCount=MForm.Device.Report.Count;
			RepCountLbl.Text="Всего: "+ReportCount;
			RepCurLbl.Text="1 >>";
			CurReportID=1;
			CurReport=(ReportClass)MForm.Device.Report[CurReportID-1];
			CurPageNum=UInt32.MaxValue;
			ReFresh(false);
			timer1.Enabled=true;
			// The panel is added to the main form only the first time; later calls just show it
			// again.
			if (this.Parent == null) MForm.Controls.Add(this);
			this.Show();
		}
		
		public void OnMenuKeyDown(KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Snapshot)
			{
				// There is no return here, so the key still falls through to the checks below and
				// to ReFresh.
				MForm.BitmapSave(true);
			}
			if(e.KeyCode == Keys.F12 || e.KeyCode == Keys.F2)
			{
				// Toggles the device flag and returns at once, without a refresh.
				MForm.Device.NeedToButtonSave = !MForm.Device.NeedToButtonSave;
				return;
			}
			lock(this)
			{
				if (e.KeyCode == Keys.Down)
					if (CurPageNum > 1) CurPageNum--;
				if (e.KeyCode == Keys.Up)
					if (CurPageNum < PageCount) CurPageNum++;
				if (e.KeyCode == Keys.Right)
					if (CurReportID < ReportCount)
				{
					CurReportID++;
					CurReport=(ReportClass)MForm.Device.Report[CurReportID-1];
					// Arrow marks show which directions are available: "1 >>" on the first report,
					// "<< n" on the last, and both marks in between.
					if(CurReportID==1) RepCurLbl.Text="1 >>";
					else if(CurReportID==ReportCount) RepCurLbl.Text="<< "+CurReportID;
					else RepCurLbl.Text="<< "+CurReportID+" >>";
					// Switching reports always opens the new report on its last page.
					CurPageNum=UInt32.MaxValue;
				}
				if (e.KeyCode == Keys.Left)
					if (CurReportID > 1)
				{
					CurReportID--;
					CurReport=(ReportClass)MForm.Device.Report[CurReportID-1];
					if(CurReportID==1) RepCurLbl.Text="1 >>";
					else if(CurReportID==ReportCount) RepCurLbl.Text="<< "+CurReportID;
					else RepCurLbl.Text="<< "+CurReportID+" >>";
					CurPageNum=UInt32.MaxValue;
				}
				if (e.KeyCode == Keys.Enter)
				{
					MForm.Message.Location=new Point(228,240);
					// Deleting is offered only for stored pages; on the live last page a message
					// without a handler is shown instead.
					if(CurPageNum<PageCount)
					MForm.Message.ShowDialog(Constants_Enums.DelRePageCaption,Constants_Enums.DelRePageText,0,new SELVETIX.MessageForm.sfHandler(PageDel));else
					MForm.Message.ShowDialog(Constants_Enums.DelRePageCaption,Constants_Enums.DelNoRePageText,1,null);
				}
				if(e.KeyCode == Keys.F9 || e.KeyCode == Keys.F1)
				{
					MForm.Message.Location=new Point(228,240);
					// Confirmation calls AllPageDel, which clears every stored page of the current
					// report.
					MForm.Message.ShowDialog(Constants_Enums.DelReAllPageCaption,Constants_Enums.DelReAllPageText,0,new SELVETIX.MessageForm.sfHandler(AllPageDel));
				}
				if (e.KeyCode == Keys.Escape || e.KeyCode==Keys.F8)
				{
					// Closing stops the timer, hides the panel and detaches the main form's key
					// callback, then returns without a refresh.
					timer1.Enabled=false;
					this.Visible=false;
					MForm.OnValmetraMenuKeyPressed=null;
					return;
				}
				ReFresh(false);
			}
		}
	
		
		void timer1_Tick(object sender, EventArgs e)
		{
			// Shares the lock with OnMenuKeyDown, so a tick and a key press never run ReFresh at
			// the same time.
			lock(this) ReFresh(true);
		}
	}
}
