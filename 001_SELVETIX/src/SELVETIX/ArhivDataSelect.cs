/*
 * Lists the days of one project's archive with their sizes, then copies the selected day or the
 * whole archive to the USB disk, or deletes it. Show fills DayList through FillList. Days keeps
 * the day of each row, so the selected index leads SelName, Copy and Delete to the same day. Copy
 * runs the database copy on a worker thread and polls it from the UI thread. Delete refills the
 * list and sets Changed, so on exit the archive list behind recalculates.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Menu;
using SELVETIX.Variables;

namespace SELVETIX
{
	/// <summary>
	/// Selection of the data of one archive (a project folder under StorageDir\DB), opened from
	/// MemoryStateForm: the whole archive or one of its days is copied to the USB disk (Enter) or
	/// deleted (F1/F9).
	/// </summary>
	public class ArhivDataSelect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label PrjLabel;
		private System.Windows.Forms.ListBox DayList;
		private System.Windows.Forms.Label HelpLabel;

		private string Prj;
		/// <summary>
		/// Day of each row of DayList; DateTime.MinValue (the first row) is the whole archive.
		/// </summary>
		private ArrayList Days = new ArrayList();
		private bool Ok;
		private Thread ThCopy;
		private bool CopyOk;
		private DateTime CopyDay;
		private bool Changed;

		public ArhivDataSelect()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.PrjLabel = new System.Windows.Forms.Label();
			this.DayList = new System.Windows.Forms.ListBox();
			this.HelpLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
// 
// PrjLabel
// 
			this.PrjLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.PrjLabel.Location = new System.Drawing.Point(5, 5);
			this.PrjLabel.Name = "PrjLabel";
			this.PrjLabel.Size = new System.Drawing.Size(276, 20);
// 
// DayList
// 
			this.DayList.Location = new System.Drawing.Point(7, 28);
			this.DayList.Name = "DayList";
			this.DayList.Size = new System.Drawing.Size(280, 326);
			this.DayList.TabStop = false;
// 
// HelpLabel
// 
			this.HelpLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.HelpLabel.Location = new System.Drawing.Point(5, 358);
			this.HelpLabel.Name = "HelpLabel";
			this.HelpLabel.Size = new System.Drawing.Size(282, 36);
			this.HelpLabel.Text = "Enter - копировать на USB-диск, F1 - удалить, Esc - выход";
// 
// ArhivDataSelect
// 
			this.ClientSize = new System.Drawing.Size(293, 400);
			this.ControlBox = false;
			this.Controls.Add(this.PrjLabel);
			this.Controls.Add(this.DayList);
			this.Controls.Add(this.HelpLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArhivDataSelect";
			this.Text = "Выбор данных архива";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ArhivDataSelect_KeyDown);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Lists the days of the archive of project Dir with their sizes and shows the form.
		/// </summary>
		public void Show(string Dir)
		{
			Prj = Dir;
			PrjLabel.Text = "Архив: " + Prj;
			FillList();
			Changed = false;
			base.Show();
			Focus();
		}

		private void FillList()
		{
			DB.BD DataBase = MainForm.MForm.Device.DataBase;
			Days = DataBase.GetDays(Prj);
			Days.Insert(0, DateTime.MinValue);
			DayList.Items.Clear();
			foreach (DateTime Day in Days)
			{
				string Row = (Day == DateTime.MinValue) ? "Весь архив" : Day.ToString("dd.MM.yyyy");
				// GetSize is in bytes and is shown in megabytes to two places: 2345678 bytes shows
				// as "(2.35)".
				DayList.Items.Add(Row + " (" + Math.Round(DataBase.GetSize(Prj, Day) / 1000000.0, 2) + ")");
			}
			// Days always holds at least the inserted whole-archive row, so index 0 exists and
			// Copy and Delete never read Days at -1.
			DayList.SelectedIndex = 0;
		}

		private void Yes()
		{
			// Confirmation handler: Copy and Delete reset Ok to false before the dialog, so Ok is
			// true only if the user confirmed.
			Ok = true;
		}

		private void BreakC()
		{
			// Break handler of the info box; Copy clears StopCopy before starting the worker.
			MainForm.MForm.Device.DataBase.StopCopy = true;
		}

		private void ThWork()
		{
			DB.BD DataBase = MainForm.MForm.Device.DataBase;
			// Target folder: the USB root, then ARHrep, the device name, the project, then DB.
			CopyOk = DataBase.CopyDays(Prj, CopyDay, Constants_Enums.USBStorageDir + "\\ARHrep\\" +
				MainForm.MForm.Device.Name + "\\" + Prj + "\\DB");
			// Clearing ThCopy ends the polling loop in Copy; it happens after CopyOk is stored, so
			// the loop sees the final result.
			ThCopy = null;
		}

		private string SelName()
		{
			// Row 0 has no date and gives "Архив <project>"; other rows add " за dd.MM.yyyy".
			return "Архив " + Prj + (DayList.SelectedIndex > 0 ? " за " + ((DateTime)Days[DayList.SelectedIndex]).ToString("dd.MM.yyyy") : "");
		}

		private void Copy()
		{
			DeviceVariables Device = MainForm.MForm.Device;
			if (!Directory.Exists(Constants_Enums.USBStorageDir))
			{
				MainForm.MForm.Message.Location = new Point(228, 240);
				MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashDiskText, 1, null);
				return;
			}
			Ok = false;
			MainForm.MForm.Message.Location = new Point(228, 240);
			MainForm.MForm.Message.ShowDialog("Копирование архива", SelName() + " будет скопирован на USB-диск. Продолжить?", 0, new MessageForm.sfHandler(Yes));
			if (!Ok)
				return;
			long Size = Device.DataBase.GetSize(Prj, (DateTime)Days[DayList.SelectedIndex]);
			long FreeSize = OpenNETCF.IO.StorageCard.GetDiskFreeSpace(Constants_Enums.USBStorageDir).TotalFreeBytes;
			// The same 100000 bytes of headroom as the report and log copies.
			if (Size + 100000 >= FreeSize)
			{
				MainForm.MForm.Message.Location = new Point(228, 240);
				MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashSpaceText + (Size / 1000) + " Kb", 1, null);
				return;
			}
			MainForm.MForm.InfoBox.Show("Копирование архива", Constants_Enums.WaitDBCopyText, new InfoForm.BreakHandler(BreakC), true);
			MainForm.MForm.InfoBox.Refresh();
			Device.DataBase.StopCopy = false;
			// The worker reads CopyDay, not the list, so moving the selection while the loop pumps
			// events does not change what is copied.
			CopyDay = (DateTime)Days[DayList.SelectedIndex];
			ThCopy = new Thread(new ThreadStart(ThWork));
			ThCopy.Start();
			// A long copy would keep the watchdog from being pinned, as in the archive search.
			Device.WatchDog.StopTimer();
			// Polls every 200 ms, passes the copy progress to the bar and pumps messages so the
			// info box and its break key stay live.
			while (ThCopy != null)
			{
				Thread.Sleep(200);
				if (MainForm.MForm.InfoBox.ProgressBar.Value != Device.DataBase.CopyValue)
				{
					MainForm.MForm.InfoBox.ProgressBar.Value = Device.DataBase.CopyValue;
					MainForm.MForm.InfoBox.ProgressBar.Refresh();
				}
				Application.DoEvents();
			}
			// The watchdog timer restarts only once the worker has finished.
			Device.WatchDog.SetTimer();
			MainForm.MForm.InfoBox.Hide();
			string MessageText = SelName() + (CopyOk ? " скопирован" : " частично скопирован (" + Device.DataBase.LastErrorMsg + ")");
			if (MainForm.MForm.AccessC.CurrentUser != null)
				MessageText = MessageText + " пользователем " + MainForm.MForm.AccessC.CurrentUser.Name;
			Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(MessageText, 0));
			if (!CopyOk)
			{
				MainForm.MForm.Message.Location = new Point(228, 240);
				MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.ErrCopyText + " " + Device.DataBase.LastErrorMsg, 1, null);
			}
		}

		private void Delete()
		{
			DeviceVariables Device = MainForm.MForm.Device;
			Ok = false;
			MainForm.MForm.Message.Location = new Point(228, 240);
			MainForm.MForm.Message.ShowDialog("Удаление архива", SelName() + " будет удалён. Продолжить?", 0, new MessageForm.sfHandler(Yes));
			if (!Ok)
				return;
			string MessageText = SelName();
			// DateTime.MinValue from row 0 asks DelDays for the whole archive.
			if (Device.DataBase.DelDays(Prj, (DateTime)Days[DayList.SelectedIndex]))
			{
				MessageText += " удалён";
				if (MainForm.MForm.AccessC.CurrentUser != null)
					MessageText = MessageText + " пользователем " + MainForm.MForm.AccessC.CurrentUser.Name;
				Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(MessageText, 0));
			}
			else
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удаления данных архива. " + Device.DataBase.LastErrorMsg, 0));
			}
			// Runs on success and failure alike; FillList then puts the selection back on the
			// first row.
			Device.Get_StorageSize();
			Changed = true;
			FillList();
		}

		private void ArhivDataSelect_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Left)
			{
				Visible = false;
				// The archive list behind shows the sizes anew after a deletion.
				foreach (Form F in Application.OpenForms)
				{
					if (F is MemoryStateForm)
					{
						((MemoryStateForm)F).ReCalc = ((MemoryStateForm)F).ReCalc || Changed;
						F.Refresh();
						F.Focus();
					}
				}
				return;
			}
			if (e.KeyCode == Keys.Up && DayList.SelectedIndex > 0)
				--DayList.SelectedIndex;
			if (e.KeyCode == Keys.Down && DayList.SelectedIndex < DayList.Items.Count - 1)
				++DayList.SelectedIndex;
			// If Copy fails after the info box is shown, the handler below hides it before
			// reporting the error.
			try
			{
				if (e.KeyCode == Keys.Return)
					Copy();
				if (e.KeyCode == Keys.F1 || e.KeyCode == Keys.F9)
					Delete();
			}
			catch (Exception Ex)
			{
				MainForm.MForm.InfoBox.Hide();
				MainForm.MForm.Message.Location = new Point(228, 240);
				MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, "Ошибка! " + Ex.Message, 1, null);
			}
			if (e.KeyCode == Keys.Snapshot)
			{
				MainForm.MForm.BitmapSave(true);
			}
		}
	}
}
