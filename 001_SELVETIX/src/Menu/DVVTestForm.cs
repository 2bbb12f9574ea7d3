/*
 * Lists the discrete inputs and relays of all modules, shows their states and lets the user switch
 * relays from the keyboard. ShowTest copies the matching channels into Chans, with their starting
 * on/off state in TestState at the same index. It then builds up to MaxRows reused labels and
 * starts a 500 ms timer that redraws them while the panel is visible. OnMenuKeyDown moves the
 * selection, scrolls the label window and toggles relays through SetRelay. On exit it restores
 * every relay whose test state differs from its computed Value.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SELVETIX.Variables;

namespace Menu
{
	/// <summary>
	/// Тест дискретных входов/выходов (ДВВ). Показывает состояние дискретных входов модулей
	/// (обновляет опрос устройств) и переключает реле: Вверх/Вниз - выбор строки, Enter -
	/// переключить выбранное реле, Esc/F8 - выход. При выходе реле возвращаются в состояние,
	/// которое им задаёт расчёт.
	/// </summary>
	public class DVVTestForm : Panel
	{
		/// <summary>
		/// Each row is 16 px high. At most 24 row labels exist (24 * 16 = 384 px), and longer lists
		/// scroll through them.
		/// </summary>
		private const int RowHeight = 16;
		private const int MaxRows = 24;

		private Label TopLbl;
		private Label InfoLbl;
		private Panel RowsPnl;
		private Timer RefreshTimer;

		/// <summary>
		/// Каналы входов (Type 1) и реле (Type 2) всех модулей
		/// </summary>
		private ArrayList Chans = new ArrayList();
		/// <summary>
		/// Состояние реле в тесте, по индексу в Chans
		/// </summary>
		private ArrayList TestState = new ArrayList();
		/// <summary>
		/// Row labels are reused when scrolling: label i always shows Chans[FirstRow + i].
		/// </summary>
		private ArrayList RowLbl = new ArrayList();
		/// <summary>
		/// CurrPunkt is the Chans index of the selected row; FirstRow is the Chans index shown in
		/// the top label.
		/// </summary>
		private int CurrPunkt = 0;
		private int FirstRow = 0;

		public DVVTestForm()
			: base()
		{
			InitializeComponent();
			this.Visible = false;
		}

		protected override void Dispose(bool disposing)
		{
			// Stops the timer so it no longer calls ReDrawRows once the panel is disposed.
			RefreshTimer.Enabled = false;
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.TopLbl = new Label();
			this.InfoLbl = new Label();
			this.RowsPnl = new Panel();
			this.RefreshTimer = new Timer();
			// 
			// TopLbl
			// 
			this.TopLbl.BackColor = Color.MediumBlue;
			this.TopLbl.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
			this.TopLbl.ForeColor = Color.White;
			this.TopLbl.Location = new Point(2, 2);
			this.TopLbl.Size = new Size(336, 18);
			this.TopLbl.Text = "Тест дискретных входов/выходов";
			this.TopLbl.TextAlign = ContentAlignment.TopCenter;
			// 
			// RowsPnl
			// 
			this.RowsPnl.BackColor = Color.White;
			this.RowsPnl.Location = new Point(2, 22);
			this.RowsPnl.Size = new Size(336, RowHeight);
			// 
			// InfoLbl
			// 
			this.InfoLbl.BackColor = Color.White;
			this.InfoLbl.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold);
			this.InfoLbl.ForeColor = Color.Green;
			this.InfoLbl.Size = new Size(336, 16);
			this.InfoLbl.Text = "<ENTER> - переключить реле, <ESC> - выход";
			// 
			// RefreshTimer
			// 
			this.RefreshTimer.Interval = 500;
			this.RefreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
			// 
			// DVVTestForm
			// 
			this.BackColor = Color.CornflowerBlue;
			this.Size = new Size(340, 60);
			this.Controls.Add(this.TopLbl);
			this.Controls.Add(this.RowsPnl);
			this.Controls.Add(this.InfoLbl);
		}

		/// <summary>
		/// Собирает входы и реле модулей и показывает панель
		/// </summary>
		public void ShowTest()
		{
			DeviceVariables Device = SELVETIX.MainForm.MForm.Device;
			Chans.Clear();
			TestState.Clear();
			// Enumerates under the lists' SyncRoot locks, so code taking the same locks cannot
			// change the lists during the copy.
			lock (Device.Periferals.SyncRoot)
			{
				foreach (PeriferalsClass p in Device.Periferals)
				{
					if (p.Deleted) continue;
					lock (p.Channal.SyncRoot)
					{
						foreach (PeriferalsClass.Channal_class ch in p.Channal)
						{
							if (ch.Deleted || (ch.Type != 1 && ch.Type != 2)) continue;
							Chans.Add(ch);
							// A value above zero counts as on; this is the baseline the exit step
							// compares against.
							TestState.Add(ch.Value > 0);
						}
					}
				}
			}
			CurrPunkt = 0;
			FirstRow = 0;

			// With 30 channels, 24 labels are made and the rest scroll; with none, one label is
			// kept for the "not found" message.
			int Count = Chans.Count < MaxRows ? Chans.Count : MaxRows;
			if (Count == 0) Count = 1;
			RowsPnl.Controls.Clear();
			RowLbl.Clear();
			for (int i = 0; i < Count; i++)
			{
				Label l = new Label();
				l.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular);
				l.Location = new Point(0, i * RowHeight);
				l.Size = new Size(RowsPnl.Width, RowHeight);
				RowsPnl.Controls.Add(l);
				RowLbl.Add(l);
			}
			// For 24 rows: RowsPnl is 384 high, InfoLbl sits at 22 + 384 + 2 = 408, and the panel
			// is 408 + 16 + 2 = 426 high.
			RowsPnl.Height = Count * RowHeight;
			InfoLbl.Location = new Point(2, RowsPnl.Bottom + 2);
			this.Height = InfoLbl.Bottom + 2;
			ReDrawRows();

			if (this.Parent == null)
				SELVETIX.MainForm.MForm.Controls.Add(this);
			// If the panel would run past the screen edge, it is moved back so it ends 10 px
			// inside.
			if (Location.Y + Height > Constants_Enums.ScrYres)
				Location = new Point(Location.X, Constants_Enums.ScrYres - 10 - Height);
			if (Location.X + Width > Constants_Enums.ScrXres)
				Location = new Point(Constants_Enums.ScrXres - 10 - Width, Location.Y);
			this.BringToFront();
			this.Show();
			RefreshTimer.Enabled = true;
		}

		private void ReDrawRows()
		{
			if (Chans.Count == 0)
			{
				((Label)RowLbl[0]).Text = "Дискретные входы и реле не найдены";
				return;
			}
			for (int i = 0; i < RowLbl.Count; i++)
			{
				Label l = (Label)RowLbl[i];
				int n = FirstRow + i;
				PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)Chans[n];
				// Relays of modules with nonzero Type show TestState rather than Value. Inputs
				// show "no data" while the module line or the channel state is nonzero.
				string state;
				// Реле MODBUS-устройства (тип 0) пишутся опросом, в тесте только показываются
				if (ch.Type == 2)
					state = (ch.ParentPeriferal.Type == 0 ? ch.Value > 0 : (bool)TestState[n]) ? "реле: вкл" : "реле: выкл";
				else if (ch.ParentPeriferal.LineState != 0 || ch.State != 0)
					state = "вход: нет данных";
				else
					state = ch.Value > 0 ? "вход: 1" : "вход: 0";
				l.Text = ch.ParentPeriferal.Name + "." + ch.Name + " - " + state;
				l.BackColor = n == CurrPunkt ? Color.MediumBlue : Color.White;
				l.ForeColor = n == CurrPunkt ? Color.White : Color.Black;
			}
		}

		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			if (this.Visible)
				ReDrawRows();
		}

		/// <summary>
		/// Записывает состояние реле в модуль; false - модуль не ответил
		/// </summary>
		private bool SetRelay(PeriferalsClass.Channal_class ch, bool state)
		{
			try
			{
				lock (ch)
				{
					// Callers lock the channel object around the write, and any exception is
					// reported as a failed write.
					return ch.ParentPeriferal.SetRelayState(ch.Number, state);
				}
			}
			catch
			{
				return false;
			}
		}

		public void OnMenuKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Down && CurrPunkt < Chans.Count - 1)
				CurrPunkt++;
			if (e.KeyCode == Keys.Up && CurrPunkt > 0)
				CurrPunkt--;
			// Список прокручивается так, чтобы выбранная строка была видна
			if (CurrPunkt < FirstRow)
				FirstRow = CurrPunkt;
			// Example: with 24 labels and FirstRow 0, moving to CurrPunkt 24 sets FirstRow to 24 -
			// 24 + 1 = 1.
			if (CurrPunkt >= FirstRow + RowLbl.Count)
				FirstRow = CurrPunkt - RowLbl.Count + 1;

			if (e.KeyCode == Keys.Return && Chans.Count > 0)
			{
				PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)Chans[CurrPunkt];
				if (ch.Type == 2 && ch.ParentPeriferal.Type != 0)
				{
					// TestState changes only when the write succeeds; on failure the red error
					// text stays until exit resets it.
					bool state = !(bool)TestState[CurrPunkt];
					if (SetRelay(ch, state))
						TestState[CurrPunkt] = state;
					else
					{
						InfoLbl.Text = "Ошибка установки реле: " + ch.Name;
						InfoLbl.ForeColor = Color.Red;
					}
				}
			}
			ReDrawRows();

			if (e.KeyCode == Keys.Snapshot)
				SELVETIX.MainForm.MForm.BitmapSave(true);

			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
			{
				RefreshTimer.Enabled = false;
				// Реле, переключённые в тесте, возвращаются в расчётное состояние
				for (int i = 0; i < Chans.Count; i++)
				{
					PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)Chans[i];
					// Relays already matching Value are skipped, and the result of each restoring
					// write is ignored.
					if (ch.Type == 2 && ch.ParentPeriferal.Type != 0 && (bool)TestState[i] != (ch.Value > 0))
					{
						SetRelay(ch, ch.Value > 0);
					}
				}
				InfoLbl.Text = "<ENTER> - переключить реле, <ESC> - выход";
				InfoLbl.ForeColor = Color.Green;
				this.Visible = false;
				SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = null;
				// Pending messages are processed after hiding, before the main menu redraws
				// itself.
				Application.DoEvents();
				SELVETIX.MainForm.MForm.NewMenu.menu.ReDraw();
			}
		}
	}
}
