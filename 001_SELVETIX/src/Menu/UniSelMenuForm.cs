/*
 * A reusable pop-up list menu that shows the Name of each entry in a caller-supplied list as a
 * row, optionally followed by a "Добавить" row that calls an add callback. ShowDialog stores the
 * list, mode and callbacks, removes entries marked Deleted and shows the form without blocking.
 * The Paint handler then counts the rows, sizes them from the longest text and calls MyShow to lay
 * out prebuilt controls. MenuKeyDown moves the highlight and, on Return or Right, calls the add
 * callback, opens NextForm, or reports the chosen index through Set_Val. OnePaint blocks keys
 * until the first paint and decides whether later paints redo the layout.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using SELVETIX;
using Variables = SELVETIX.Variables;


namespace Menu
{
	public class UniSelMenuForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Parallel lists: index c holds row c's panel, label and icon. MyInitialize fills each
		/// list once with MaxCountPunkts entries, and no code here adds to them afterwards.
		/// </summary>
		private ArrayList mPanel = new ArrayList(); 
		private ArrayList mLabel = new ArrayList();
		private ArrayList mPicture = new ArrayList();
		private System.Windows.Forms.PictureBox PicTuda;
		private System.Windows.Forms.PictureBox PicEnter;
		/// <summary>
		/// One-based: row c is highlighted when c == CurrPunkt - 1. MyShow treats 0 as 1.
		/// </summary>
		public byte CurrPunkt = 1;
		private byte MaxCountPunkts = 51;
		private byte CountPunkts = 0;
		/// <summary>
		/// PanelOffset is the row pitch and LPPcHeight the row height in pixels. MyShow sets them
		/// to 16/15 below 30 rows and to 13/12 otherwise.
		/// </summary>
		private byte PanelOffset = 13;
		private byte LPPcHeight = 12;
		/// <summary>
		/// In Mode 0, choosing a row reports it through Set_Val. Mode 1 shows the PicTuda icon,
		/// Mode 2 the PicEnter icon, and any nonzero mode opens NextForm on Return.
		/// </summary>
		private byte Mode = 0;
        private bool IsFuncPar = false;
		
		public Control ParentForm;
		public delegate void Set_Val_Handler(byte val);
		public delegate byte Get_Val_Handler();
		public delegate void sfHandler(string name);

		private Get_Val_Handler Get_Val = null;
		private Set_Val_Handler Set_Val = null;
		public  ArrayList pList = null;
		private sfHandler pListAdd = null;
		private Control NextForm = null;

		private int mWidth = 100;
		/// <summary>
		/// ShowDialog sets 0, which ignores keys. The first paint sets 1, after which repaints skip
		/// layout. Any key press sets 2, after which each paint lays out again.
		/// </summary>
		private byte OnePaint = 0;

		public UniSelMenuForm()
		{
            InitializeComponent();

			MyInitialize(MaxCountPunkts);
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
		/// <summary>
		/// Each label is a child of its panel, while each icon is placed directly on the form. Icon
		/// locations are therefore form coordinates.
		/// </summary>
		private void MyInitialize(byte Count)
		{
			for (byte a = 0; a < Count; a++)
			{
				mPanel.Add(new Panel());
				mLabel.Add(new Label());
				mPicture.Add(new PictureBox());
			}
			mPanel.TrimToSize(); 
			mLabel.TrimToSize();
			mPicture.TrimToSize();

			if (Count > 0)
			{
				for (byte c = 0; c < Count; c++)
				{
					((Panel)(mPanel[c])).BackColor = System.Drawing.Color.Silver;
					((Panel)(mPanel[c])).Controls.Add(((Label)(mLabel[c])));
					((Panel)mPanel[c]).Location = new System.Drawing.Point(1, PanelOffset * c);
					((Panel)mPanel[c]).Visible = false;
					this.Controls.Add(((Panel)mPanel[c]));

					((Label)(mLabel[c])).Font = new Font("GenericSansSerif", 9, FontStyle.Regular);
					((Label)(mLabel[c])).ForeColor = Color.Black;
					((Label)(mLabel[c])).Location = new System.Drawing.Point(4, 0);
					((Label)(mLabel[c])).Visible = true;

					((PictureBox)(mPicture[c])).Size = new System.Drawing.Size(8, 8);
					((PictureBox)(mPicture[c])).SizeMode = PictureBoxSizeMode.StretchImage;
					((PictureBox)(mPicture[c])).Visible = false;
					this.Controls.Add(((PictureBox)mPicture[c]));
				}
			}
		}
		/// <summary>
		/// Hides all prebuilt rows, then shows the first Count. For example, Count 5 with CurrPunkt
		/// 2 places panels at y 0, 16, 32, 48 and 64, colours row 1 blue, and sets the client
		/// height to 80.
		/// </summary>
		private void MyShow(byte Count)
		{
			for (byte c = 0; c < MaxCountPunkts; c++)
			{
				((Panel)mPanel[c]).Visible = false;
				((PictureBox)mPicture[c]).Visible = false;
			}

            if (CurrPunkt == 0)
				CurrPunkt = 1;

			if (Count < 30)
			{
				PanelOffset = 16;
				LPPcHeight = 15;
			}
			else
			{
				PanelOffset = 13;
				LPPcHeight = 12;
			}

            if (Count > 0)
			{
				for (byte c = 0; c < Count; c++)
				{
					if (c == CurrPunkt - 1)
					    ((Panel)(mPanel[c])).BackColor = System.Drawing.Color.MediumBlue;
					else
                        ((Panel)(mPanel[c])).BackColor = System.Drawing.Color.Silver;
					
					((Panel)mPanel[c]).Location = new System.Drawing.Point(1, PanelOffset * c);
					((Panel)mPanel[c]).Size = new Size(mWidth + 14, LPPcHeight);
					((Panel)mPanel[c]).Visible = true;

                    if (Count < 30)
					{
						if (((Label)mLabel[c]).Font.Size != 9) 
							((Label)mLabel[c]).Font = new Font("GenericSansSerif", 9, FontStyle.Regular);
					}
					else
					{
						if (((Label)mLabel[c]).Font.Size != 7.5) 
							((Label)mLabel[c]).Font = new Font("GenericSansSerif", 7.5f, FontStyle.Regular);
					}

					if (c == CurrPunkt - 1)
						((Label)(mLabel[c])).ForeColor = Color.White;
					else
						((Label)(mLabel[c])).ForeColor = Color.Black;
					((Label)(mLabel[c])).Size = new Size(mWidth, LPPcHeight);
					
					// When an add callback exists, the last counted row is the add row and does
					// not read pList.
					if (pListAdd != null && c == Count - 1)
						((Label)(mLabel[c])).Text = "Добавить";
					else
					{
						// Prefix: none in Mode 0, "3. " for the third row otherwise, or "D3= "
						// when IsFuncPar is set.
						if (Mode == 0)
							((Label)(mLabel[c])).Text = "";
						else if (!IsFuncPar)
							((Label)(mLabel[c])).Text = (c + 1).ToString() + ". ";
                        else
                            ((Label)(mLabel[c])).Text = "D" + (c + 1).ToString() + "= ";

						((Label)(mLabel[c])).Text += ((Variables.NamesClass)pList[c]).Name;
					}

					if (Mode > 0)
					{
						if (Mode == 1)
							((PictureBox)(mPicture[c])).Image = PicTuda.Image;
						// The add row gets the PicEnter icon even in Mode 1, replacing the arrow
						// set just above.
						if (Mode == 2 || pListAdd != null && c == Count - 1)
							((PictureBox)(mPicture[c])).Image = PicEnter.Image;
						((PictureBox)mPicture[c]).Location = new System.Drawing.Point(mWidth + 17, 4 + PanelOffset * c);
						((PictureBox)mPicture[c]).Visible = true;
					}
				}
			}

			// The extra 26 pixels in the width leave room for the icon column.
			if (Mode > 0)
				this.ClientSize = new Size(mWidth + 40, PanelOffset * Count);
			else
				this.ClientSize = new Size(mWidth + 14, PanelOffset * Count);
		}

		#region Код, автоматически созданный конструктором форм Windows
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UniSelMenuForm));
            this.PicTuda = new System.Windows.Forms.PictureBox();
            this.PicEnter = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // PicTuda
            // 
            this.PicTuda.Image = ((System.Drawing.Image)(resources.GetObject("PicTuda.Image")));
            this.PicTuda.Location = new System.Drawing.Point(827, 530);
            this.PicTuda.Name = "PicTuda";
            this.PicTuda.Size = new System.Drawing.Size(10, 10);
            this.PicTuda.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // PicEnter
            // 
            this.PicEnter.Image = ((System.Drawing.Image)(resources.GetObject("PicEnter.Image")));
            this.PicEnter.Location = new System.Drawing.Point(827, 554);
            this.PicEnter.Name = "PicEnter";
            this.PicEnter.Size = new System.Drawing.Size(10, 10);
            this.PicEnter.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // UniSelMenuForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(92, 38);
            this.ControlBox = false;
            this.Controls.Add(this.PicTuda);
            this.Controls.Add(this.PicEnter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(180, 80);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UniSelMenuForm";
            this.Text = " ";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.UniSelMenuForm_Paint);
            this.GotFocus += new System.EventHandler(this.UniSelMenuForm_GotFocus);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UniSelMenuForm_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MenuKeyDown);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Recolours one row, counted from 1. It ignores 0 and rows past CountPunkts, so callers
		/// can pass both neighbours even at the ends of the list.
		/// </summary>
		private void MenuKeyUpDown(int N, System.Drawing.Color CPanel, System.Drawing.Color CLabel)
		{
			if (N == 0 || N > CountPunkts)
				return;

			((Panel)(mPanel[N - 1])).BackColor = CPanel;
			((Label)(mLabel[N - 1])).ForeColor = CLabel;

			return;
		}
		private void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (OnePaint == 0)
				return;
			OnePaint = 2;

            // F12 and F2 toggle the device's NeedToButtonSave flag whatever the menu state.
            if (e.KeyCode == Keys.F12 || e.KeyCode == Keys.F2)
			{
				MainForm.MForm.Device.NeedToButtonSave = !SELVETIX.MainForm.MForm.Device.NeedToButtonSave;
				return;
			}
			if (mPanel.Count == 0 || mLabel.Count == 0)
				return;

			int CurrPunktBuf = CurrPunkt;

			if (e.KeyCode == System.Windows.Forms.Keys.Down)
				if (CurrPunkt < CountPunkts) 
					CurrPunkt++;

			if (e.KeyCode == System.Windows.Forms.Keys.Up)
				if (CurrPunkt > 1) 
					CurrPunkt--;

			// The old row is always directly above or below the new one, so both neighbours are
			// reset to the plain colours.
			if (CurrPunktBuf != CurrPunkt)
			{
				this.MenuKeyUpDown(CurrPunkt - 1, System.Drawing.Color.Silver,  System.Drawing.Color.Black);
				this.MenuKeyUpDown(CurrPunkt,     System.Drawing.Color.MediumBlue, System.Drawing.Color.White);
				this.MenuKeyUpDown(CurrPunkt + 1, System.Drawing.Color.Silver,  System.Drawing.Color.Black);
			}

			if (e.KeyCode == System.Windows.Forms.Keys.Return || e.KeyCode == System.Windows.Forms.Keys.Right)
			{
				// Picking the add row calls the callback with AddNewStr. Refresh then repaints,
				// and because OnePaint is 2 by now, Paint recounts the list.
				if (CurrPunkt == CountPunkts && pListAdd != null)
				{
					pListAdd(Variables.Constants_Enums.AddNewStr);
					this.Refresh();
				}
				else if (Mode > 0)
				{
					int YLocate = 0;
					if (NextForm != null)
					{
						// NextForm opens 25 px below this form's top and 2 px to the right. A Y
						// above 595 is pulled back to 500.
						YLocate = this.Location.Y + 25;
						if (YLocate > 595)
							YLocate = 500;
						NextForm.Location = new System.Drawing.Point(this.Location.X + 2, YLocate);

						if (NextForm is MessageForm)
							((MessageForm) NextForm).ShowDialog();
						else
							NextForm.Show();
					}
				}
				else if (Set_Val != null)
				{
					// Set_Val receives a zero-based index, matching Paint, which adds 1 to
					// Get_Val's result.
					Set_Val((byte) (CurrPunkt - 1));
					ParentForm.Refresh();
					this.Visible = false;
				}
			}

			// Escape or Left only hides the form; Closing does not run here.
			if (e.KeyCode == System.Windows.Forms.Keys.Escape || e.KeyCode == System.Windows.Forms.Keys.Left)
				this.Visible = false;

			//printScreen
			if (e.KeyCode == Keys.Snapshot)
				MainForm.MForm.BitmapSave(true);
		}
		private void UniSelMenuForm_GotFocus(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Shown without blocking via base.Show. Returns without showing when the list is empty and
		/// there is no add callback. Deleted entries are removed from the caller's own list under
		/// its SyncRoot lock, and a-- re-checks the index that moved down. Exceptions are
		/// discarded.
		/// </summary>
		public void ShowDialog(Control ParentForm, ArrayList pList, byte Mode, string Caption, sfHandler pListAdd, Control NextForm, Get_Val_Handler Get_Val, Set_Val_Handler Set_Val, bool IsFuncPar)
		{
			try
			{
				this.IsFuncPar = IsFuncPar;
				this.Mode = Mode;
				this.Text = Caption;
				this.pList = pList;

				if (this.pList.Count == 0 && pListAdd == null)
					return;

				lock (pList.SyncRoot)
				{
					for (int a = 0; a < pList.Count; a++)
						if (((Variables.NamesClass)pList[a]).Deleted == true)
						{
							pList.RemoveAt(a);
							a--;
						}
				}
				this.pList.TrimToSize();

				this.ParentForm = ParentForm;
				this.pListAdd = pListAdd;
				this.NextForm = NextForm;
				this.Get_Val = Get_Val;
				this.Set_Val = Set_Val;


				// Keeps the form 10 px inside ScrXres and ScrYres using its current size. Paint
				// repeats this check after resizing.
				if (this.Location.Y + this.Height > Variables.Constants_Enums.ScrYres)
					this.Location = new Point(this.Location.X, Variables.Constants_Enums.ScrYres - 10 - this.Height);
				if (this.Location.X + this.Width > Variables.Constants_Enums.ScrXres)
					this.Location = new Point(Variables.Constants_Enums.ScrXres - 10 - this.Width, this.Location.Y);

				OnePaint = 0;
				base.Show();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Same as above, with IsFuncPar false.
		/// </summary>
		public void ShowDialog(Control ParentForm, ArrayList pList, byte Mode, string Caption, sfHandler pListAdd, Control NextForm, Get_Val_Handler Get_Val, Set_Val_Handler Set_Val)
		{
			this.ShowDialog(ParentForm, pList, Mode, Caption, pListAdd, NextForm, Get_Val, Set_Val, false);
		}
		private void UniSelMenuForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// With nothing to list, the form hides itself instead of drawing.
			if (pList.Count == 0 && pListAdd == null)
			{
				this.Visible = false;
				return;
			}

			if (OnePaint == 1)
				return;

			int maxWidth = 0;

			// Visible rows are capped at 51, the number of prebuilt controls; the add row is
			// counted within that cap.
			this.CountPunkts = (byte) pList.Count;

			if (this.CountPunkts > this.MaxCountPunkts)
				this.CountPunkts = this.MaxCountPunkts;

			foreach (Variables.NamesClass name in pList) 
				if (maxWidth < name.Name.Length)
					maxWidth = name.Name.Length;

			if (maxWidth < this.Text.Length)
				maxWidth = this.Text.Length;

			// The add row adds one to the count. The minimum width of 8 characters fits
			// "Добавить".
			if (pListAdd != null)
			{
				this.CountPunkts++;
				if (this.CountPunkts > this.MaxCountPunkts)
					this.CountPunkts = this.MaxCountPunkts;

				if (maxWidth < 8)
					maxWidth = 8;
			}
			// In Mode 0, the highlight is reread from Get_Val on every layout, so the caller's
			// current value is preselected.
			if (Mode == 0) 
			{
				if (Get_Val != null)
					CurrPunkt = (byte) (Get_Val() + 1);
				else
					CurrPunkt = 1;
			}
			if (CurrPunkt > CountPunkts)
				CurrPunkt = CountPunkts;

			// Eight pixels per character plus 20; for example, a longest text of 10 characters
			// gives 100.
			mWidth = maxWidth * 8 + 20;
			MyShow(CountPunkts);

			if (this.Location.Y + this.Height > Variables.Constants_Enums.ScrYres)
				this.Location = new Point(this.Location.X, Variables.Constants_Enums.ScrYres - 10 - this.Height);
			if (this.Location.X + this.Width > Variables.Constants_Enums.ScrXres)
				this.Location = new Point(Variables.Constants_Enums.ScrXres - 10 - this.Width, this.Location.Y);

			if (OnePaint == 0)
				OnePaint = 1;
		}

		/// <summary>
		/// Clears the highlight on the current row and resets CurrPunkt to 1 for the next showing.
		/// </summary>
		private void UniSelMenuForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.MenuKeyUpDown((int)CurrPunkt, System.Drawing.Color.Silver, System.Drawing.Color.Black);
			CurrPunkt = 1;
		}
	}
}
