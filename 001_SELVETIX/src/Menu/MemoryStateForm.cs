/*
 * Shows the total and free byte counts of MainForm.MForm.Device, plus a list of archive folders
 * under StorageDir\DB or report folders under ReportsStorage\<PrjName> with their sizes.
 * Show(bool) picks the mode and sets ReCalc, and the next Paint rebuilds ArhiveList and DirList
 * together so that row i belongs to DirList[i]. KeyDown uses SelectedIndex to index DirList: in
 * archive mode it opens ArhivDataSelect for the folder, and in report mode it copies the report to
 * the USB storage after a confirmation and a free-space check. After the first Paint, timer1
 * refreshes the byte counts every 2 s.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using SELVETIX;
using SELVETIX.Variables;


namespace Menu
{
	
	public class MemoryStateForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds folder-name strings in archive mode and report index ints in report mode; KeyDown
		/// casts each entry to the matching type.
		/// </summary>
		public System.Collections.ArrayList DirList = new ArrayList() ; // Список папок с архивами (реальные имена папок)
		
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.ListBox ArhiveList;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label ALL;
		private System.Windows.Forms.Label FREE;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label ListCaption;
		/// <summary>
		/// Row index of the current project's archive. Only Paint sets it, and it keeps its old
		/// value if no folder matches PrjName.
		/// </summary>
		public int CurARHID ;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Created once in the constructor and reused for every archive opened with Enter.
		/// </summary>
		private SELVETIX.ArhivDataSelect DataSelForm ;
		/// <summary>
		/// Set by Show and cleared by the first Paint that sees it, so the directory scan runs once
		/// per Show and not on every repaint.
		/// </summary>
		public bool ReCalc = false;
		/// <summary>
		/// True lists archives, false lists reports.
		/// </summary>
		bool Arh = true ;
		bool ReSaveOk ;                  // Разрешение сохранения выбранного отчёта
		bool BreakCopy ;				// Копирование отменено оператором

		public MemoryStateForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			DataSelForm = new SELVETIX.ArhivDataSelect() ;
			// MainForm.MForm must already exist when this form is constructed, since its
			// DialogHidden handler is attached here.
			DataSelForm.VisibleChanged += new System.EventHandler(MainForm.MForm.DialogHidden);
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.ArhiveList = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.ALL = new System.Windows.Forms.Label();
			this.FREE = new System.Windows.Forms.Label();
			this.ListCaption = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
// 
// ArhiveList
// 
			this.ArhiveList.Items.Add(("AAA"));
			this.ArhiveList.Items.Add(("aa1"));
			this.ArhiveList.Location = new System.Drawing.Point(7, 87);
			this.ArhiveList.Name = "ArhiveList";
			this.ArhiveList.Size = new System.Drawing.Size(280, 306);
			this.ArhiveList.TabIndex = 5;
			this.ArhiveList.TabStop = false;
// 
// label1
// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(5, 26);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(76, 20);
			this.label1.Text = "Всего : ";
// 
// label2
// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(5, 43);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(76, 20);
			this.label2.Text = "Свободно : ";
// 
// ALL
// 
			this.ALL.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.ALL.ForeColor = System.Drawing.Color.MediumBlue;
			this.ALL.Location = new System.Drawing.Point(86, 26);
			this.ALL.Name = "ALL";
			this.ALL.Size = new System.Drawing.Size(201, 20);
			this.ALL.Text = "0 байт";
// 
// FREE
// 
			this.FREE.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.FREE.ForeColor = System.Drawing.Color.Green;
			this.FREE.Location = new System.Drawing.Point(86, 43);
			this.FREE.Name = "FREE";
			this.FREE.Size = new System.Drawing.Size(201, 20);
			this.FREE.Text = "0 байт";
// 
// ListCaption
// 
			this.ListCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.ListCaption.Location = new System.Drawing.Point(5, 64);
			this.ListCaption.Name = "ListCaption";
			this.ListCaption.Size = new System.Drawing.Size(276, 20);
			this.ListCaption.Text = "Занято архивами, Мб:";
// 
// timer1
// 
			this.timer1.Interval = 2000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
// 
// label3
// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.label3.ForeColor = System.Drawing.Color.Black;
			this.label3.Location = new System.Drawing.Point(5, 5);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(276, 20);
			this.label3.Text = "Состояние памяти";
// 
// MemoryStateForm
// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(293, 400);
			this.ControlBox = false;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.FREE);
			this.Controls.Add(this.ALL);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ArhiveList);
			this.Controls.Add(this.ListCaption);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MemoryStateForm";
			this.Text = "Копирование/удаление архивов";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MemoryStateForm_Paint);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MemoryStateForm_KeyDown);
			this.ResumeLayout(false);

		}				// InitializeComponent
		#endregion
		/// <summary>
		/// Passed to MessageForm as the confirm handler; ReSaveOk is cleared before the dialog, so
		/// it is true afterwards only if this ran.
		/// </summary>
		private void ReSave()
		{
			ReSaveOk =  true ;
		}				// ReSave
		/// <summary>
		/// Passed to InfoBox as its break handler during the copy, so Esc or F8 sets BreakCopy.
		/// </summary>
		private void BreakC()
		{
			BreakCopy =  true ;
		}

		public void Show(bool Arh)
		{
			this.Arh = Arh ;
			if (Arh)
			{
				this.Text = "Копирование/удаление архивов" ;
				ListCaption.Text = "Занято архивами, Мб:" ;
			}
			else
			{
				this.Text = "Копирование отчётов" ;
				ListCaption.Text = "Занято отчётами, Мб:" ;
			}
			// Forces the next Paint to rescan the folders.
			ReCalc = true ;
			// Работает на тачпанели - компенсирует смещение внутренних компонентов
			if (Location.Y + Height > Constants_Enums.ScrYres)
			{
				// Keeps the form on screen: with a screen height of 480 and Height 400, a form at
				// Y=200 moves to Y=480-10-400=70.
				Location = new Point(Location.X, Constants_Enums.ScrYres  - 10 - Height) ;
			}

			if (Location.X + Width > Constants_Enums.ScrXres)
			{
				Location = new Point(Constants_Enums.ScrXres - 10 - Width, Location.Y ) ;
			}
			base.Show() ;
		}

		/// <summary>
		/// Byte counts are refreshed and the timer started on every paint; the list is rebuilt only
		/// when ReCalc is set.
		/// </summary>
		private void MemoryStateForm_Paint(object sender, PaintEventArgs e)
		{
			// Bytes are divided by 1,000,000 and rounded to 2 places, e.g. 1234567 gives 1.23.
			ALL.Text = Math.Round(MainForm.MForm.Device.TotalBytes/1000000.0,2).ToString() +" Мб" ;
			FREE.Text = Math.Round(MainForm.MForm.Device.FreeBytes/1000000.0,2).ToString()  +" Мб" ;
			timer1.Enabled =  true ;
			if (!ReCalc) return ;
			ReCalc = false ;
			
			System.IO.FileInfo File = null ;
			long fsize = 0 ;

			int i, n ;
			string[] Directories ;

			string Err = "" ;


			byte ERR = 0 ;
			int curdesc = 0 ;

			// The wait box stays up during the scan and is hidden at the end even after a failure,
			// because the catch swallows it.
			MainForm.MForm.InfoBox.Show(Constants_Enums.WaitRepaintCaption, Constants_Enums.WaitRepaintText) ;
			MainForm.MForm.InfoBox.Refresh() ;
			ArhiveList.Items.Clear() ;

			try
			{

				//---------------------------------------
				DirList.Clear() ;
				DirList.TrimToSize() ;
				if (Arh)
				{
					if (Directory.Exists(Constants_Enums.StorageDir + "\\DB"))
					{
						// Only the directory listing runs under the DataBase lock; the GetSize
						// calls below run outside it.
						lock (MainForm.MForm.Device.DataBase)
						{
							Directories = Directory.GetDirectories(Constants_Enums.StorageDir + "\\DB");
							for (i = 0; i < Directories.Length; i++)
							{
								// Keeps only the last path segment, e.g. "...\DB\Prj1" becomes
								// "Prj1". Names starting with '{' are left out.
								curdesc = Directories[i].LastIndexOf(Path.DirectorySeparatorChar);
								if (Directories[i].Length > curdesc + 1)
									Directories[i] = Directories[i].Substring(curdesc + 1);
								if (Directories[i][0] != '{')
									DirList.Add(Directories[i]);
							}
						}

						foreach (string Prj in DirList)
						{
							// A failed size lookup shows as 1 byte, which rounds to 0.
							if (!MainForm.MForm.Device.DataBase.GetSize(Prj, out fsize))
							{
								fsize = 1;
							}
							// The current project's row gets a fixed label, and its row index is
							// kept in CurARHID.
							if (Prj != MainForm.MForm.Device.PrjName)
								ArhiveList.Items.Add(Prj + " (" + Math.Round(fsize / 1000000.0, 2) + ")");
							else
								CurARHID = ArhiveList.Items.Add("Текущий архив (" + Math.Round(fsize / 1000000.0, 2) + ")");
						}

						if (ArhiveList.Items.Count > 0)
							ArhiveList.SelectedIndex = 0;
					}
				}

				else
				{
					//--------------------------------------------------------------
				
					if (Directory.Exists(Constants_Enums.ReportsStorage + "\\" + MainForm.MForm.Device.PrjName))
					{
						Directories = Directory.GetDirectories(Constants_Enums.ReportsStorage + "\\" + MainForm.MForm.Device.PrjName);
						for (i = 0; i < Directories.Length; i++)
						{
							curdesc = Directories[i].LastIndexOf(Path.DirectorySeparatorChar);
							if (Directories[i].Length > curdesc + 1)
								Err = Directories[i] = Directories[i].Substring(curdesc + 1);
							// Only folders whose names StrToInt reads with ERR 0 are kept as
							// report indices.
							n = MainForm.MForm.Device.StrToInt(Err, out ERR);
							if (ERR == 0)
								DirList.Add(n);
						}
						DirList.Sort();

						// Walks a copy because the body removes and re-appends entries. Sorted
						// [1,2,3] with no file for 2: [2,3,1], then [3,1], then [1,3], matching
						// rows for 1 and 3.
						foreach(int Report in DirList.ToArray())
						{
							fsize = 0 ;
							File = new System.IO.FileInfo(Constants_Enums.ReportsStorage + "\\" + MainForm.MForm.Device.PrjName + "\\" + Report + "\\Report.selvetix") ;
							// A folder without its report file, or without a matching Report
							// entry, gets no row and leaves DirList, so rows stay in DirList order.
							DirList.Remove(Report);
							if (!File.Exists)
								continue;
							// The size shown covers only Report.selvetix.
							fsize += File.Length ;
							foreach (ReportClass Rep in MainForm.MForm.Device.Report)
							{
								if (Report == Rep.Index)
								{
									ArhiveList.Items.Add(Rep.Name + " (" + Math.Round(fsize/1000000.0,2) + ")");
									DirList.Add(Report);
									break;
								}
							}
						}
						if (ArhiveList.Items.Count > 0)
							ArhiveList.SelectedIndex = 0 ;
					}

				}

			}
			catch
			{
				// Rows added before the failure stay in the list.
				ArhiveList.Items.Add("Ошибка...");
			}	
			MainForm.MForm.InfoBox.Hide() ;
		}
		
		/// <summary>
		/// F12 or F2 toggles NeedToButtonSave before any list check.
		/// </summary>
		private void MemoryStateForm_KeyDown(object sender, KeyEventArgs e)
		{
			int Idx ;
			int SelIdx ;
			long size ;
			System.IO.FileInfo File ;

			if (e.KeyCode ==  Keys.F12 || e.KeyCode ==  Keys.F2)
			{
				MainForm.MForm.Device.NeedToButtonSave = ! MainForm.MForm.Device.NeedToButtonSave ;
				return ;
			}

			// Stops the timer and hides the form; DoEvents lets the hide finish before the menu
			// redraws.
			if (e.KeyCode ==  Keys.Escape || e.KeyCode ==  Keys.Left)
			{
				timer1.Enabled = false ;
				Visible = false ;
				Application.DoEvents() ;
				MainForm.MForm.NewMenu.menu.ReDraw () ;
				return ;
			}

			// With an empty list, arrows, Enter and the screenshot key are all ignored.
			if (ArhiveList.Items.Count <= 0)
				return ;
			if (e.KeyCode ==  Keys.Up)
			{
				// Selection stops at either end and does not wrap.
				if (ArhiveList.SelectedIndex > 0)
					--ArhiveList.SelectedIndex ;
				return ;
			}
			if (e.KeyCode ==  Keys.Down)
			{
				if (ArhiveList.SelectedIndex < ArhiveList.Items.Count - 1)
					++ArhiveList.SelectedIndex ;
				return ;
			}
			if (e.KeyCode ==  Keys.Return)
			{
				if (Arh)
				{
					DataSelForm.Location = new Point(Location.X, Location.Y) ;
					DataSelForm.Show((string)DirList[ArhiveList.SelectedIndex]) ;
				}
				else
				{
					try
					{
						if (!Directory.Exists(Constants_Enums.USBStorageDir))
						{
							MainForm.MForm.Message.Location = new Point(228,240);
							MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashDiskText, 1, null);
							return;
						}
						SelIdx = ArhiveList.SelectedIndex ;
						// Rejects a selection with no DirList entry, such as the error row.
						if (SelIdx < 0 || SelIdx > DirList.Count - 1) return ;
						Idx = (int)DirList[SelIdx] ;
						if (!Directory.Exists(Constants_Enums.ReportsStorage + "\\" + MainForm.MForm.Device.PrjName + "\\"  + Idx))
						{
							MainForm.MForm.Message.Location = new Point(228,240);
							MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.ReportNotExistsText, 1, null);
							return;
						}
						ReSaveOk = false ;
						MainForm.MForm.Message.Location = new Point(228,240);
						// The dialog is modal; ReSave runs only on confirmation.
						MainForm.MForm.Message.ShowDialog(Constants_Enums.USBflashReportCopyCaption, Constants_Enums.USBflashReportCopyText, 0, new MessageForm.sfHandler(this.ReSave)) ;
						if (!ReSaveOk)
							return ;

						MainForm.MForm.InfoBox.Show(Constants_Enums.WaitDBAnalizeCaption, Constants_Enums.WaitDBAnalizeText) ;
						MainForm.MForm.InfoBox.Refresh() ;
						size = 0 ;
						File = null;
						File = new System.IO.FileInfo(Constants_Enums.ReportsStorage + "\\" + MainForm.MForm.Device.PrjName + "\\" + Idx +
							"\\Report.selvetix") ;
						size += File.Length ;
						long FreeSize = OpenNETCF.IO.StorageCard.GetDiskFreeSpace(Constants_Enums.USBStorageDir).TotalFreeBytes ;
						MainForm.MForm.InfoBox.Hide() ;
						// The USB disk needs 100000 bytes beyond the report size.
						if (size + 100000 < FreeSize)
						{
							try
							{
								MainForm.MForm.InfoBox.Show(Constants_Enums.WaitReportCopyCaption, Constants_Enums.WaitDBCopyText,
									new InfoForm.BreakHandler(BreakC), true);
								MainForm.MForm.InfoBox.Refresh() ;
								
								String Dir = "" ;
								string Zav_NomerZavod = "" ;	// номер завода
	
								Zav_NomerZavod = MainForm.MForm.Device.Name ;

								// Two-digit index, e.g. 7 gives "07" and 123 gives "123". The
								// folder name also takes the row text, size suffix included.
								string FormatZakr  = Idx.ToString("00") ;
								Dir = Constants_Enums.USBStorageDir + "\\ARHrep\\" + Zav_NomerZavod  + 
									"\\" + MainForm.MForm.Device.PrjName + "\\Reports\\" + FormatZakr + "_" + ArhiveList.SelectedItem.ToString() ;
								if (!Directory.Exists(Dir))
									Directory.CreateDirectory(Dir) ;
								StreamWriter sw = null ;
								FileStream fs ;
								//
								// Копируем файлы отчёта
								//
								BreakCopy = false ;
								
								// RepInfo.rmt gets Razm, RazmInt and RepPeriodID on three lines;
								// any failure there is ignored and the report copy still runs.
								try
								{
									fs = System.IO.File.Create(Dir + "\\RepInfo.rmt");
									sw = new StreamWriter(fs) ;
									// The selected row's report is the one whose Index names the folder.
									ReportClass SelRep = null ;
									foreach (ReportClass Rep in MainForm.MForm.Device.Report)
										if (Rep.Index == Idx) SelRep = Rep ;
									sw.WriteLine(SelRep.Razm);
									sw.WriteLine(SelRep.RazmInt);
									sw.WriteLine(SelRep.RepPeriodID.ToString());
								
								}
								catch
								{
								}
								finally
								{
									if (sw != null)
									{
										sw.Flush();
										sw.Close() ;
      								}
 								}
								
								// Copies Report.selvetix as Report.rmt, overwriting an existing
								// one.
								File.CopyTo(Dir + "\\Report.rmt", true) ;
								// Lets a queued Esc or F8 reach InfoBox and run BreakC before
								// BreakCopy is read, which changes the message to "partially
								// copied".
								Application.DoEvents() ;

								string MessageText = "ОТЧЁТ " + ArhiveList.SelectedItem.ToString() +" скопирован" ;
								if (BreakCopy)
								{
									MessageText = "ОТЧЁТ " + ArhiveList.SelectedItem.ToString() +" частично скопирован" ;
								}
								if (MainForm.MForm.AccessC.CurrentUser != null)
									MessageText = MessageText + " пользователем " +
										MainForm.MForm.AccessC.CurrentUser.Name ;
								// The copy is logged as an event with the message text, naming the
								// current user when one is logged in.
								Constants_Enums.SetEVENTEvent(this, new SELVETIX.EVENTEventArgs(MessageText, 0));
							}
							catch (Exception Ex)
							{
								MainForm.MForm.Message.Location = new Point(228,240);
								MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.ErrCopyText + " " + Ex.Message, 1, null);
							}
						}
						else
						{
							MainForm.MForm.Message.Location = new Point(228,240);
							// Shows Kb by dropping the last three digits, e.g. 123456 gives "123
							// Kb", while 999 gives "999 Byte".
							string Razm = size.ToString() ;
							if (Razm.Length > 3)
							{
								Razm = Razm.Substring(0, Razm.Length - 3) ;
								Razm += " Kb" ;
							}
							else
							{
								Razm += " Byte" ;
							}
							MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashSpaceText +
								Razm, 1, null);
						}
						
						// Reached after either branch, since the inner copy catch handles its own
						// errors.
						MainForm.MForm.InfoBox.Hide() ;
					}
					catch(Exception Ex)
					{
						MainForm.MForm.Message.Location = new Point(228,240);
						MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, "Ошибка! " + Ex.Message, 1, null);
					}

				}
			}


			//-------------Снимок ---------------
			if (e.KeyCode == Keys.Snapshot)
			{
				MainForm.MForm.BitmapSave(true);

			}
		}

		/// <summary>
		/// Runs every 2000 ms once Paint enables it; Esc or Left disables it.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			ALL.Text = Math.Round(MainForm.MForm.Device.TotalBytes/1000000.0,2).ToString() +" Мб" ;
			FREE.Text = Math.Round(MainForm.MForm.Device.FreeBytes/1000000.0,2).ToString()  +" Мб" ;
		}
	}
}
