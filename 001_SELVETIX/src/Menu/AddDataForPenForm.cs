/*
 * A modal picker lists every peripheral device and then every pen in the left list, and fills the
 * right list with the selected entry's choices. A peripheral's choices are its channel names; a
 * pen's are two fixed entries followed by its Ust and Trend names. All interaction goes through
 * KeyDown, where hCurrPos says which list the arrow keys act on. Paint rebuilds both lists from
 * the shared MainForm device state. ShowDialog(PenClass) must be the entry point, because it
 * stores the pen that receives AddData when a device and channel are confirmed.
 */
namespace Menu
{
	#region
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using SELVETIX.Variables;
	#endregion



	public class AddDataForPenForm : System.Windows.Forms.Form
	{
		#region Variable Declaration
		private System.Windows.Forms.ListBox DevList;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox ChanList;
		/// <summary>
		/// Selects which list the arrow keys act on: 0 is the device list and 1 is the channel
		/// list. Paint resets it to 0, so any repaint returns focus to the device column.
		/// </summary>
		private int hCurrPos;
		/// <summary>
		/// The target of AddData; it is assigned only in ShowDialog(PenClass).
		/// </summary>
		private PenClass Pen;
		/// <summary>
		/// The device index from the last confirmed selection, kept across showings of the same
		/// instance so that Paint can reselect it.
		/// </summary>
		private int LastDevId;
		#endregion

		public AddDataForPenForm()
		{
			InitializeComponent();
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
		private void InitializeComponent()
		{
			this.DevList = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.ChanList = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// DevList
			// 
			this.DevList.Location = new System.Drawing.Point( 3, 24 );
			this.DevList.Name = "DevList";
			this.DevList.Size = new System.Drawing.Size( 176, 194 );
			this.DevList.TabIndex = 3;
			this.DevList.TabStop = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point( 3, 3 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 179, 20 );
			this.label1.Text = "Устройство";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point( 184, 3 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 176, 20 );
			this.label2.Text = "Канал";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// ChanList
			// 
			this.ChanList.Location = new System.Drawing.Point( 184, 24 );
			this.ChanList.Name = "ChanList";
			this.ChanList.Size = new System.Drawing.Size( 176, 194 );
			this.ChanList.TabIndex = 1;
			this.ChanList.TabStop = false;
			// 
			// AddDataForPenForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size( 363, 224 );
			this.ControlBox = false;
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.ChanList );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.DevList );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddDataForPenForm";
			this.Text = "Выбор канала";
			this.Paint += new System.Windows.Forms.PaintEventHandler( this.AddDataForPenForm_Paint );
			this.KeyDown += new System.Windows.Forms.KeyEventHandler( this.AddDataForPenForm_KeyDown );
			this.ResumeLayout( false );
		}
		#endregion   Windows Form Designer generated code



		#region Form Events
		/// <summary>
		/// Device indices are combined: peripherals come first, then pens. For example, with 3
		/// peripherals and 2 pens the list has 5 items, and index 4 maps to pen 4 - 3 = 1.
		/// </summary>
		private void AddDataForPenForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			int i;
			DevList.Items.Clear();
			ChanList.Items.Clear();
			hCurrPos = 0;
			if (SELVETIX.MainForm.MForm.Device.Periferals.Count > 0)
				for (i = 0; i < SELVETIX.MainForm.MForm.Device.Periferals.Count; i++)
					DevList.Items.Add(((PeriferalsClass) SELVETIX.MainForm.MForm.Device.Periferals[i]).Name);
			if (SELVETIX.MainForm.MForm.Device.Pen.Count > 0)
			{
				for (i = 0; i < SELVETIX.MainForm.MForm.Device.Pen.Count; i++)
					DevList.Items.Add(((PenClass) SELVETIX.MainForm.MForm.Device.Pen[i]).Name);
				// This selection is overridden just below by the LastDevId check.
				DevList.SelectedIndex = 0;
			}
			if (DevList.Items.Count > 0)
			{
				// If pens or peripherals were removed since the last confirmation, an out-of-range
				// LastDevId falls back to the first device.
				if (LastDevId < DevList.Items.Count) DevList.SelectedIndex = LastDevId;
				else DevList.SelectedIndex = 0;
				if (DevList.SelectedIndex < SELVETIX.MainForm.MForm.Device.Periferals.Count)
				{
					for (i = 0; i < ((PeriferalsClass) SELVETIX.MainForm.MForm.Device.Periferals[DevList.SelectedIndex]).Channal.Count; i++)
						ChanList.Items.Add(((PeriferalsClass.Channal_class) ((PeriferalsClass) SELVETIX.MainForm.MForm.Device.Periferals[DevList.SelectedIndex]).Channal[i]).Name);
				}
				else
				{
					int index = DevList.SelectedIndex - SELVETIX.MainForm.MForm.Device.Periferals.Count;
					// The channel order for a pen is: the two fixed entries at 0 and 1, then the
					// Ust names, then the Trend names. The ChanList index passed to AddData
					// follows this order.
					ChanList.Items.Add("Значение");
					ChanList.Items.Add("Ошибка");
					for (i = 0; i < ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Ust.Count; i++)
						ChanList.Items.Add(((PenClass.UstClass) ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Ust[i]).Name);
					for (i = 0; i < ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Trend.Count; i++)
						ChanList.Items.Add(((PenClass.TrendClass) ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Trend[i]).Name);
				}
			}
			// No channel is selected until the user moves into the channel column.
			ChanList.SelectedIndex = -1;
			DevList.Focus();
		}

		private void AddDataForPenForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int i;
			int index;
			// F12 and F2 do the same thing: they flip the device's NeedToButtonSave flag and leave
			// both lists untouched.
			if (e.KeyCode == Keys.F12)
				SELVETIX.MainForm.MForm.Device.NeedToButtonSave = !SELVETIX.MainForm.MForm.Device.NeedToButtonSave;
			else if (e.KeyCode == Keys.F2)
				SELVETIX.MainForm.MForm.Device.NeedToButtonSave = !SELVETIX.MainForm.MForm.Device.NeedToButtonSave;
			else if (DevList.Items.Count > 0)
			{
				if (e.KeyCode == Keys.Up)
				{
					// In the device column, Up wraps from the first entry to the last and then
					// rebuilds the channel list the same way Paint does. In the channel column, Up
					// stops at the first item.
					if (hCurrPos == 0)
					{
						if (DevList.SelectedIndex > 0)
							DevList.SelectedIndex = DevList.SelectedIndex - 1;
						else DevList.SelectedIndex = DevList.Items.Count - 1;
						ChanList.Items.Clear();
						if (DevList.SelectedIndex < SELVETIX.MainForm.MForm.Device.Periferals.Count)
						{
							for (i = 0; i < ((PeriferalsClass) SELVETIX.MainForm.MForm.Device.Periferals[DevList.SelectedIndex]).Channal.Count; i++)
								ChanList.Items.Add(((PeriferalsClass.Channal_class) ((PeriferalsClass) SELVETIX.MainForm.MForm.Device.Periferals[DevList.SelectedIndex]).Channal[i]).Name);
						}
						else
						{
							index = DevList.SelectedIndex - SELVETIX.MainForm.MForm.Device.Periferals.Count;
							ChanList.Items.Add("Значение");
							ChanList.Items.Add("Ошибка");
							for (i = 0; i < ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Ust.Count; i++)
								ChanList.Items.Add(((PenClass.UstClass) ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Ust[i]).Name);
							for (i = 0; i < ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Trend.Count; i++)
								ChanList.Items.Add(((PenClass.TrendClass) ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Trend[i]).Name);
						}
					}
					else if (ChanList.SelectedIndex > 0) 
						ChanList.SelectedIndex = ChanList.SelectedIndex - 1; 
				}
				else if (e.KeyCode == Keys.Down)
				{
					if (hCurrPos == 0)
					{
						// Down wraps from the last device back to the first, and stops at the last
						// channel without wrapping.
						if (DevList.SelectedIndex < DevList.Items.Count - 1)
							DevList.SelectedIndex = DevList.SelectedIndex + 1;
						else DevList.SelectedIndex = 0;
						ChanList.Items.Clear();
						if (DevList.SelectedIndex < SELVETIX.MainForm.MForm.Device.Periferals.Count)
						{
							for (i = 0; i < ((PeriferalsClass) SELVETIX.MainForm.MForm.Device.Periferals[DevList.SelectedIndex]).Channal.Count; i++)
								ChanList.Items.Add(((PeriferalsClass.Channal_class) ((PeriferalsClass) SELVETIX.MainForm.MForm.Device.Periferals[DevList.SelectedIndex]).Channal[i]).Name);
						}
						else
						{
							index = DevList.SelectedIndex - SELVETIX.MainForm.MForm.Device.Periferals.Count;
							ChanList.Items.Add("Значение");
							ChanList.Items.Add("Ошибка");
							for (i = 0; i < ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Ust.Count; i++)
								ChanList.Items.Add(((PenClass.UstClass) ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Ust[i]).Name);
							for (i = 0; i < ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Trend.Count; i++)
								ChanList.Items.Add(((PenClass.TrendClass) ((PenClass) SELVETIX.MainForm.MForm.Device.Pen[index]).Trend[i]).Name);
						}
					}	
					else if (ChanList.SelectedIndex < ChanList.Items.Count - 1)
						ChanList.SelectedIndex = ChanList.SelectedIndex + 1; 
				}
				else if (e.KeyCode == Keys.Left)
				{
					// From the channel column, Left clears the channel choice and returns to the
					// device column. From the device column, Left closes the form without adding
					// anything.
					if (hCurrPos == 1)
					{
						ChanList.SelectedIndex = -1; 
						hCurrPos = 0;
					}
					else this.Close();
				}
				else if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
				{
					if (hCurrPos == 1)
					{
						// Both indices must be set. When the channel list is empty,
						// ChanList.SelectedIndex stays -1, so Return and Right do nothing.
						if (DevList.SelectedIndex > -1 && ChanList.SelectedIndex > -1)
						{
							LastDevId = DevList.SelectedIndex;
							// The device index is the combined one, with pens offset by the
							// peripheral count, not a pen-relative index.
							Pen.AddData(DevList.SelectedIndex, ChanList.SelectedIndex);
							this.Close();
						}
					}
					else
					{
						if (ChanList.Items.Count > 0)
							ChanList.SelectedIndex = 0;
						// This switches to the channel column even when it has no items.
						hCurrPos = 1;
					}
				}
			}
			// Escape and Snapshot are handled even when the device list is empty; Escape closes
			// without adding anything.
			if (e.KeyCode == Keys.Escape) this.Close();
			else if (e.KeyCode == Keys.Snapshot)
			{
				SELVETIX.MainForm.MForm.BitmapSave(true);
			}
			// Выбор в списках ведёт форма; список с фокусом клавишу не повторяет.
			e.Handled = true;
		}
		#endregion



		/// <summary>
		/// Keeps the form on screen by moving it so its bottom and right edges sit 10 pixels inside
		/// ScrYres and ScrXres. For example, with ScrYres 240, Height 224 and Y 30, the bottom edge
		/// would be at 254, so Y becomes 240 - 10 - 224 = 6.
		/// </summary>
		public void ShowDialog(PenClass Pen)
		{
			this.Pen = Pen;
			Point rect = this.Location;
			if (rect.Y + this.Height > Constants_Enums.ScrYres) 
				this.Location = new Point(this.Location.X, Constants_Enums.ScrYres - 10 - this.Height);
			rect = this.Location;
			if (rect.X + this.Width > Constants_Enums.ScrXres) 
				this.Location = new Point(Constants_Enums.ScrXres - 10 - this.Width, this.Location.Y);
			// The base modal ShowDialog blocks until Close is called from KeyDown; DoEvents then
			// processes any pending messages before returning to the caller.
			this.ShowDialog();
			Application.DoEvents();
		}
	}
}
