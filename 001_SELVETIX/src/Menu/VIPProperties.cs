/*
 * Shows device identity, software version, configuration and the non-deleted modules (with their
 * link state) in one label sized to its text. Show rebuilds the text on every call, adds the panel
 * to the main form once and keeps it on screen. It subscribes once to the main form's
 * ErrList.VisibleChanged, so the panel hides whenever that list is hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SELVETIX;
using SELVETIX.Variables;

namespace Menu
{
	/// <summary>
	/// Панель сведений о приборе: тип, заводской номер, версия ПО, конфигурация и
	/// подключённые модули с их версиями. Показывается вместе со списком ошибок
	/// MainForm.ErrList (RMT_Menu.ScreensLogsTests.cs ExecuteVIPLogs) и скрывается вместе с ним.
	/// </summary>
	public class VIPProperties : Panel
	{
		private Label TopLbl;
		private Label InfoLbl;
		/// <summary>
		/// Guards the subscription so repeated Show calls attach the handler only once instead of
		/// stacking duplicates.
		/// </summary>
		private bool ErrListHooked = false;

		public VIPProperties()
			: base()
		{
			InitializeComponent();
			this.Visible = false;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.TopLbl = new Label();
			this.InfoLbl = new Label();
			// 
			// TopLbl
			// 
			this.TopLbl.BackColor = Color.MediumBlue;
			this.TopLbl.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
			this.TopLbl.ForeColor = Color.White;
			this.TopLbl.Location = new Point(2, 2);
			this.TopLbl.Size = new Size(356, 18);
			this.TopLbl.Text = "Сведения о приборе";
			this.TopLbl.TextAlign = ContentAlignment.TopCenter;
			// 
			// InfoLbl
			// 
			this.InfoLbl.BackColor = Color.White;
			this.InfoLbl.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular);
			this.InfoLbl.ForeColor = Color.Black;
			this.InfoLbl.Location = new Point(2, 22);
			this.InfoLbl.Size = new Size(356, 100);
			// 
			// VIPProperties
			// 
			this.BackColor = Color.CornflowerBlue;
			this.Size = new Size(360, 124);
			this.Controls.Add(this.TopLbl);
			this.Controls.Add(this.InfoLbl);
		}

		/// <summary>
		/// Заполняет сведения заново и показывает панель поверх главного окна
		/// </summary>
		public new void Show()
		{
			DeviceVariables Device = MainForm.MForm.Device;
			string s = "Прибор: " + Device.DeviceType + "\r\n" +
				"Заводской номер: " + Device.ZavNumber + "\r\n" +
				"Имя прибора: " + Device.DeviceName + "\r\n" +
				"Версия ПО: " + MainForm.ReleaseVersion + " от " + MainForm.ReleaseDate + "\r\n" +
				"Конфигурация: " + Device.PrjName + "\r\n" +
				"Модули:";
			// Counts non-deleted modules; with none, " нет" is appended after "Модули:".
			int count = 0;
			lock (Device.Periferals.SyncRoot)
			{
				foreach (PeriferalsClass p in Device.Periferals)
				{
					if (p.Deleted) continue;
					count++;
					s += "\r\n  " + p.Address.ToString() + ": " + p.Name + " " + p.Types + " " + p.VerInfo +
						(p.LineState == 0 ? "" : " - нет связи");
				}
			}
			if (count == 0)
				s += " нет";
			InfoLbl.Text = s;
			using (Graphics g = this.CreateGraphics())
			{
				// The text is measured wrapped to the label width, with 4 px added; the panel
				// height then follows the label's bottom.
				InfoLbl.Height = (int)Math.Ceiling(g.MeasureString(s, InfoLbl.Font, InfoLbl.Width).Height) + 4;
			}
			this.Height = InfoLbl.Bottom + 2;

			if (this.Parent == null)
				MainForm.MForm.Controls.Add(this);
			// Панель уходит вместе со списком ошибок, который закрывает OnCloseLogMenu
			if (!ErrListHooked)
			{
				MainForm.MForm.ErrList.VisibleChanged += new EventHandler(ErrList_VisibleChanged);
				ErrListHooked = true;
			}
			if (Location.Y + Height > Constants_Enums.ScrYres)
				Location = new Point(Location.X, Constants_Enums.ScrYres - 10 - Height);
			if (Location.X + Width > Constants_Enums.ScrXres)
				Location = new Point(Constants_Enums.ScrXres - 10 - Width, Location.Y);
			this.BringToFront();
			base.Show();
		}

		private void ErrList_VisibleChanged(object sender, EventArgs e)
		{
			// Only hiding the list hides this panel; showing the list again does not show it.
			if (!MainForm.MForm.ErrList.Visible)
				this.Hide();
		}
	}
}
