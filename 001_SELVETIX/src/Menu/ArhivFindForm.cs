/*
 * Archive search menu: the user moves a highlight over eight rows with Up/Down, and Return or
 * Right opens the dialog tied to that row. Those dialogs are a pen list, a yes/no list, a virtual
 * keyboard for the time and value bounds, or a message box. Setter callbacks passed to the dialogs
 * store the parsed criteria in fields, and the Paint handler renders the fields back into the
 * value labels. DateTime.MinValue and double.MinValue mark a bound as unset. Row 8 runs the
 * database search on a worker thread while the UI thread polls progress and pumps messages.
 * NextSearch is passed into that search, set after a hit and cleared by any other row.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using SELVETIX;
using SELVETIX.Variables;
using DB;

using OpenNETCF.Drawing;


namespace Menu
    {
    /// <summary>
    /// Created hidden and sent to back; it joins MainForm's controls only on the first Show call,
    /// and its keys arrive through OnMenuKeyDown rather than through focus.
    /// </summary>
    public class ArhivFindForm : Panel
		{
        private Panel panel2;
        private Panel panel1;
        private Label TopLbl;
        private PictureBox pictureBox5;
        private PictureBox pictureBox1;
        private PictureBox pictureBox6;
        private PictureBox pictureBox2;
        private PictureBox pictureBox7;
        private Label label4;
        private Panel FindNextPanel;
        private Label FindNextLabel;
        private Panel PenPanel;
        private Label PenLabel;
        private Panel MaxValPanel;
        private Label valMaxValL;
        private Label MaxValLabel;
        private Panel MaxTimePanel;
        private Label valMaxTimeL;
        private Label MaxTimeLabel;
        private Panel CurrPanel;
        private Label CurrLabel;
        private Label valPenL;
        private Panel MinTimePanel;
        private Label valMinTimeL;
        private Label MinTimeLabel;
        private PictureBox pictureBox11;
        private Panel MinValPanel;
        private Label valMinValL;
        private Label MinValLabel;
        private PictureBox pictureBox3;
        private Panel ErrPanel;
        private Label valErrL;
        private Label ErrLabel;
        private PictureBox pictureBox4;
        /// <summary>
        /// Row count, which bounds CurrPunkt to 1..8; it must agree with the MenuKeyUpDown cases
        /// and with the number of MenuWindows entries.
        /// </summary>
        private const byte CountPunkts = 8;
        /// <summary>
        /// The highlighted row, 1-based; MenuWindows is indexed with CurrPunkt - 1.
        /// </summary>
        private byte CurrPunkt = 1;
        /// <summary>
        /// Read once at construction, so MainForm.MForm and its Device must already exist when this
        /// panel is built.
        /// </summary>
        private DeviceVariables Device = MainForm.MForm.Device;
        /// <summary>
        /// One dialog per row in row order; the constructor fills it and the key handler positions
        /// and opens the entry for the current row.
        /// </summary>
        private ArrayList MenuWindows = new ArrayList();

        /// <summary>
        /// NamesClass wrappers of Constants_Enums.YesNo, so the error choice can be shown by the
        /// same list dialog as the pens.
        /// </summary>
        public ArrayList YesNoList = new ArrayList();
        /// <summary>
        /// True after a successful search; it is passed to the database search and switches the row
        /// 8 caption to "Найти далее...".
        /// </summary>
        private bool NextSearch;
        /// <summary>
        /// Index into the selected screen's Pen list; Paint and the search rows check it against
        /// Pen.Count before use, because the list can be shorter than the stored index.
        /// </summary>
        private byte PenID;
        /// <summary>
        /// DateTime.MinValue means no upper time bound and is painted as the all-zero time string.
        /// </summary>
        private DateTime TimeMax = DateTime.MinValue;
        private DateTime TimeMin = DateTime.MinValue;

        /// <summary>
        /// double.MinValue means no value bound and is painted as "---".
        /// </summary>
        private double ValMax = double.MinValue;
        private double ValMin = double.MinValue;
        /// <summary>
        /// Index into Constants_Enums.YesNo, kept in range by Set_OnError because Paint indexes the
        /// array with it directly.
        /// </summary>
        private byte OnError;

        /// <summary>
        /// Callback for the pen dialog. An out-of-range choice is clamped to the last pen; for
        /// example, with 3 pens a value of 5 becomes 2. With no pens it stores 0 and returns
        /// without resetting anything. Otherwise it drops the search continuation, the value bounds
        /// and the error flag, keeps the time bounds, and repaints.
        /// </summary>
        private void Set_PenID(byte val)
            {
            if (Device.SelectedScreen().Pen.Count <= 0)
                {
                PenID = 0;
                return;
                }
            if (val >= Device.SelectedScreen().Pen.Count)
                {
                val = (byte)(Device.SelectedScreen().Pen.Count - 1);
                }
            PenID = val;
            NextSearch = false;
            ValMax = double.MinValue;
            ValMin = double.MinValue;
            OnError = 0;
            this.Refresh();
            }

        private byte Get_PenID()
            {
            return PenID;
            }

        /// <summary>
        /// Keyboard callback that parses fixed positions of "dd.MM.yyyy HH:mm:ss": day 0–1, month
        /// 3–4, year 6–9, hour 11–12, minute 14–15, second 17–18; the separators are not checked. A
        /// null value changes nothing and the all-zero literal clears the bound. Empty text, a
        /// short string, non-digits or an impossible date such as month 13 all return early, so the
        /// previous bound stays.
        /// </summary>
        private void Set_TimeMax(string val)
            {
            DateTime CurrTime = new DateTime(1, 1, 1);
            if (val != null)
                {
                if (val == "00.00.0000 00:00:00")
                    {
                    TimeMax = DateTime.MinValue;
                    return;
                    }
                if (val.Length > 0)
                    {
                    try
                        {
                        int day = Convert.ToInt32(val.Substring(0, 2));
                        int month = Convert.ToInt32(val.Substring(3, 2));
                        int year = Convert.ToInt32(val.Substring(6, 4));
                        int hour = Convert.ToInt32(val.Substring(11, 2));
                        int minute = Convert.ToInt32(val.Substring(14, 2));
                        int second = Convert.ToInt32(val.Substring(17, 2));
                        CurrTime = new DateTime(year, month, day, hour, minute, second);
                        }
                    catch
                        {
                        return;
                        }
                    }
                else
                    {
                    return;
                    }
                TimeMax = CurrTime;
                }
            }

        /// <summary>
        /// Same parsing and fallbacks as Set_TimeMax, stored in TimeMin; nothing here checks that
        /// the minimum precedes the maximum.
        /// </summary>
        private void Set_TimeMin(string val)
            {
            DateTime CurrTime = new DateTime(1, 1, 1);
            if (val != null)
                {
                if (val == "00.00.0000 00:00:00")
                    {
                    TimeMin = DateTime.MinValue;
                    return;
                    }
                if (val.Length > 0)
                    {
                    try
                        {
                        int day = Convert.ToInt32(val.Substring(0, 2));
                        int month = Convert.ToInt32(val.Substring(3, 2));
                        int year = Convert.ToInt32(val.Substring(6, 4));
                        int hour = Convert.ToInt32(val.Substring(11, 2));
                        int minute = Convert.ToInt32(val.Substring(14, 2));
                        int second = Convert.ToInt32(val.Substring(17, 2));
                        CurrTime = new DateTime(year, month, day, hour, minute, second);
                        }
                    catch
                        {
                        return;
                        }
                    }
                else
                    {
                    return;
                    }
                TimeMin = CurrTime;
                }
            }

        /// <summary>
        /// Keyboard callback; val must be non-null because Trim is called on it. Blank text clears
        /// the bound. Otherwise Device.StrToFloat parses it, and the result is kept only when Error
        /// is 0, so unparsable text leaves the previous bound in place.
        /// </summary>
        private void Set_ValMax(string val)
            {
            byte Error;
            double d = 0;
            val = val.Trim();
            if (val == "")
                {
                ValMax = double.MinValue;
                return;
                }
            d = Device.StrToFloat(val, out Error);
            if (Error == 0)
                ValMax = d;
            }

        /// <summary>
        /// Mirror of Set_ValMax for the lower value bound.
        /// </summary>
        private void Set_ValMin(string val)
            {
            byte Error;
            double d = 0;
            val = val.Trim();
            if (val == "")
                {
                ValMin = double.MinValue;
                return;
                }
            d = Device.StrToFloat(val, out Error);
            if (Error == 0)
                ValMin = d;
            }


        /// <summary>
        /// Callback for the yes/no dialog; an index past the end is clamped to the last entry, for
        /// example 7 becomes 1 when YesNo has two entries.
        /// </summary>
        private void Set_OnError(byte val)
            {
            if (val >= Constants_Enums.YesNo.Length)
                {
                val = (byte)(Constants_Enums.YesNo.Length - 1);
                }
            OnError = val;
            }

        private byte Get_OnError()
            {
            return OnError;
            }

		/// <summary>
		/// Builds the controls, wraps the yes/no strings, and records which shared MainForm dialog
		/// each row opens.
		/// </summary>
		public ArhivFindForm()
			{
            InitializeComponent();
			this.Visible = false;
            for (byte i = 0; i < Constants_Enums.YesNo.Length; i++)
                {
                this.YesNoList.Add(new NamesClass());
                ((NamesClass)(this.YesNoList[i])).Name = Constants_Enums.YesNo[i];
                }
            this.YesNoList.TrimToSize();
            // Order matters: row 1 pen list, row 2 message, rows 3–6 the shared keyboard, row 7
            // yes/no list, row 8 message; the index is CurrPunkt - 1.
            this.MenuWindows.Add(MainForm.MForm.UniSelForm);
            this.MenuWindows.Add(MainForm.MForm.Message);
            this.MenuWindows.Add(MainForm.MForm.Keyboard);
            this.MenuWindows.Add(MainForm.MForm.Keyboard);
            this.MenuWindows.Add(MainForm.MForm.Keyboard);
            this.MenuWindows.Add(MainForm.MForm.Keyboard);
            this.MenuWindows.Add(MainForm.MForm.UniSelForm);
            this.MenuWindows.Add(MainForm.MForm.Message);
            this.MenuWindows.TrimToSize();
            this.SendToBack();
			}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
			{
			base.Dispose( disposing );
			}

		#region Windows Form Designer generated code
		private void InitializeComponent()
			{
            System.Resources.ResourceManager oManager = new System.Resources.ResourceManager(typeof(ArhivFindForm));
			this.panel2 = new System.Windows.Forms.Panel();
			this.ErrPanel = new System.Windows.Forms.Panel();
			this.valErrL = new System.Windows.Forms.Label();
			this.ErrLabel = new System.Windows.Forms.Label();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.MinValPanel = new System.Windows.Forms.Panel();
			this.valMinValL = new System.Windows.Forms.Label();
			this.MinValLabel = new System.Windows.Forms.Label();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.MinTimePanel = new System.Windows.Forms.Panel();
			this.valMinTimeL = new System.Windows.Forms.Label();
			this.MinTimeLabel = new System.Windows.Forms.Label();
			this.pictureBox11 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox6 = new System.Windows.Forms.PictureBox();
			this.FindNextPanel = new System.Windows.Forms.Panel();
			this.FindNextLabel = new System.Windows.Forms.Label();
			this.PenPanel = new System.Windows.Forms.Panel();
			this.valPenL = new System.Windows.Forms.Label();
			this.PenLabel = new System.Windows.Forms.Label();
			this.MaxValPanel = new System.Windows.Forms.Panel();
			this.valMaxValL = new System.Windows.Forms.Label();
			this.MaxValLabel = new System.Windows.Forms.Label();
			this.MaxTimePanel = new System.Windows.Forms.Panel();
			this.valMaxTimeL = new System.Windows.Forms.Label();
			this.MaxTimeLabel = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox5 = new System.Windows.Forms.PictureBox();
			this.pictureBox7 = new System.Windows.Forms.PictureBox();
			this.CurrPanel = new System.Windows.Forms.Panel();
			this.CurrLabel = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.TopLbl = new System.Windows.Forms.Label();

			#region Init
			this.panel2.BackColor = System.Drawing.Color.Silver;
			this.panel2.Controls.Add(this.ErrPanel);
			this.panel2.Controls.Add(this.pictureBox4);
			this.panel2.Controls.Add(this.MinValPanel);
			this.panel2.Controls.Add(this.pictureBox3);
			this.panel2.Controls.Add(this.MinTimePanel);
			this.panel2.Controls.Add(this.pictureBox11);
			this.panel2.Controls.Add(this.pictureBox1);
			this.panel2.Controls.Add(this.pictureBox6);
			this.panel2.Controls.Add(this.FindNextPanel);
			this.panel2.Controls.Add(this.PenPanel);
			this.panel2.Controls.Add(this.MaxValPanel);
			this.panel2.Controls.Add(this.MaxTimePanel);
			this.panel2.Controls.Add(this.pictureBox2);
			this.panel2.Controls.Add(this.pictureBox5);
			this.panel2.Controls.Add(this.pictureBox7);
			this.panel2.Controls.Add(this.CurrPanel);
			this.panel2.Controls.Add(this.label4);
			this.panel2.Location = new System.Drawing.Point(1, 24);
			this.panel2.Size = new System.Drawing.Size(285, 150);

			// 
			// ErrPanel
			// 
			this.ErrPanel.BackColor = System.Drawing.Color.Silver;
			this.ErrPanel.Controls.Add(this.valErrL);
			this.ErrPanel.Controls.Add(this.ErrLabel);
			this.ErrPanel.Location = new System.Drawing.Point(1, 113);
			this.ErrPanel.Size = new System.Drawing.Size(257, 17);
			// 
			// valErrL
			// 
			this.valErrL.ForeColor = System.Drawing.Color.Red;
			this.valErrL.Location = new System.Drawing.Point(96, 1);
			this.valErrL.Size = new System.Drawing.Size(139, 17);
			this.valErrL.Text = "Нет";
			this.valErrL.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// ErrLabel
			// 
			this.ErrLabel.ForeColor = System.Drawing.Color.Black;
			this.ErrLabel.Location = new System.Drawing.Point(4, 1);
			this.ErrLabel.Size = new System.Drawing.Size(244, 17);
			this.ErrLabel.Text = "Ошибка:";
			// 
			// pictureBox4
			// 
			this.pictureBox4.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox4.Image"));
			this.pictureBox4.Location = new System.Drawing.Point(262, 118);
			this.pictureBox4.Size = new System.Drawing.Size(10, 10);
			this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// MinValPanel
			// 
			this.MinValPanel.BackColor = System.Drawing.Color.Silver;
			this.MinValPanel.Controls.Add(this.valMinValL);
			this.MinValPanel.Controls.Add(this.MinValLabel);
			this.MinValPanel.Location = new System.Drawing.Point(1, 95);
			this.MinValPanel.Size = new System.Drawing.Size(257, 17);
			// 
			// valMinValL
			// 
			this.valMinValL.ForeColor = System.Drawing.Color.Red;
			this.valMinValL.Location = new System.Drawing.Point(96, 1);
			this.valMinValL.Size = new System.Drawing.Size(139, 17);
			this.valMinValL.Text = "-0.01";
			this.valMinValL.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// MinValLabel
			// 
			this.MinValLabel.ForeColor = System.Drawing.Color.Black;
			this.MinValLabel.Location = new System.Drawing.Point(4, 1);
			this.MinValLabel.Size = new System.Drawing.Size(244, 17);
			this.MinValLabel.Text = "Значение Min:";
			// 
			// pictureBox3
			// 
			this.pictureBox3.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox3.Image"));
			this.pictureBox3.Location = new System.Drawing.Point(262, 100);
			this.pictureBox3.Size = new System.Drawing.Size(10, 10);
			this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// MinTimePanel
			// 
			this.MinTimePanel.BackColor = System.Drawing.Color.Silver;
			this.MinTimePanel.Controls.Add(this.valMinTimeL);
			this.MinTimePanel.Controls.Add(this.MinTimeLabel);
			this.MinTimePanel.Location = new System.Drawing.Point(1, 59);
			this.MinTimePanel.Size = new System.Drawing.Size(257, 17);
			// 
			// valMinTimeL
			// 
			this.valMinTimeL.ForeColor = System.Drawing.Color.Red;
			this.valMinTimeL.Location = new System.Drawing.Point(75, 1);
			this.valMinTimeL.Size = new System.Drawing.Size(162, 17);
			this.valMinTimeL.Text = "00.00.0000 00:00:00";
			this.valMinTimeL.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// MinTimeLabel
			// 
			this.MinTimeLabel.ForeColor = System.Drawing.Color.Black;
			this.MinTimeLabel.Location = new System.Drawing.Point(4, 1);
			this.MinTimeLabel.Size = new System.Drawing.Size(242, 17);
			this.MinTimeLabel.Text = "Время Min:";
			// 
			// pictureBox11
			// 
			this.pictureBox11.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox11.Image"));
			this.pictureBox11.Location = new System.Drawing.Point(262, 64);
			this.pictureBox11.Size = new System.Drawing.Size(10, 10);
			this.pictureBox11.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox1.Image"));
			this.pictureBox1.Location = new System.Drawing.Point(263, 4);
			this.pictureBox1.Size = new System.Drawing.Size(10, 10);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pictureBox6
			// 
			this.pictureBox6.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox6.Image"));
			this.pictureBox6.Location = new System.Drawing.Point(263, 134);
			this.pictureBox6.Size = new System.Drawing.Size(10, 10);
			this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// FindNextPanel
			// 
			this.FindNextPanel.BackColor = System.Drawing.Color.Silver;
			this.FindNextPanel.Controls.Add(this.FindNextLabel);
			this.FindNextPanel.Location = new System.Drawing.Point(1, 131);
			this.FindNextPanel.Size = new System.Drawing.Size(257, 17);
			// 
			// FindNextLabel
			// 
			this.FindNextLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.FindNextLabel.ForeColor = System.Drawing.Color.Black;
			this.FindNextLabel.Location = new System.Drawing.Point(4, 1);
			this.FindNextLabel.Size = new System.Drawing.Size(244, 17);
			this.FindNextLabel.Text = "Найти далее";
			// 
			// PenPanel
			// 
			this.PenPanel.BackColor = System.Drawing.Color.MediumBlue;
			this.PenPanel.Controls.Add(this.valPenL);
			this.PenPanel.Controls.Add(this.PenLabel);
			this.PenPanel.Location = new System.Drawing.Point(1, 1);
			this.PenPanel.Size = new System.Drawing.Size(257, 17);
			// 
			// valPenL
			// 
			this.valPenL.ForeColor = System.Drawing.Color.Yellow;
			this.valPenL.Location = new System.Drawing.Point(116, 0);
			this.valPenL.Size = new System.Drawing.Size(122, 17);
			this.valPenL.Text = "Перо1";
			this.valPenL.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// PenLabel
			// 
			this.PenLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.PenLabel.ForeColor = System.Drawing.Color.White;
			this.PenLabel.Location = new System.Drawing.Point(4, 1);
			this.PenLabel.Size = new System.Drawing.Size(244, 17);
			this.PenLabel.Text = "Объект поиска:";
			// 
			// MaxValPanel
			// 
			this.MaxValPanel.BackColor = System.Drawing.Color.Silver;
			this.MaxValPanel.Controls.Add(this.valMaxValL);
			this.MaxValPanel.Controls.Add(this.MaxValLabel);
			this.MaxValPanel.Location = new System.Drawing.Point(1, 77);
			this.MaxValPanel.Size = new System.Drawing.Size(257, 17);
			// 
			// valMaxValL
			// 
			this.valMaxValL.ForeColor = System.Drawing.Color.Red;
			this.valMaxValL.Location = new System.Drawing.Point(96, 1);
			this.valMaxValL.Size = new System.Drawing.Size(139, 17);
			this.valMaxValL.Text = "0.01";
			this.valMaxValL.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// MaxValLabel
			// 
			this.MaxValLabel.ForeColor = System.Drawing.Color.Black;
			this.MaxValLabel.Location = new System.Drawing.Point(4, 1);
			this.MaxValLabel.Size = new System.Drawing.Size(244, 17);
			this.MaxValLabel.Text = "Значение Max:";
			// 
			// MaxTimePanel
			// 
			this.MaxTimePanel.BackColor = System.Drawing.Color.Silver;
			this.MaxTimePanel.Controls.Add(this.valMaxTimeL);
			this.MaxTimePanel.Controls.Add(this.MaxTimeLabel);
			this.MaxTimePanel.Location = new System.Drawing.Point(1, 41);
			this.MaxTimePanel.Size = new System.Drawing.Size(257, 17);
			// 
			// valMaxTimeL
			// 
			this.valMaxTimeL.ForeColor = System.Drawing.Color.Red;
			this.valMaxTimeL.Location = new System.Drawing.Point(75, 1);
			this.valMaxTimeL.Size = new System.Drawing.Size(162, 17);
			this.valMaxTimeL.Text = "00.00.0000 00:00:00";
			this.valMaxTimeL.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// MaxTimeLabel
			// 
			this.MaxTimeLabel.ForeColor = System.Drawing.Color.Black;
			this.MaxTimeLabel.Location = new System.Drawing.Point(4, 1);
			this.MaxTimeLabel.Size = new System.Drawing.Size(242, 17);
			this.MaxTimeLabel.Text = "Время Max:";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox2.Image"));
			this.pictureBox2.Location = new System.Drawing.Point(262, 82);
			this.pictureBox2.Size = new System.Drawing.Size(10, 10);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pictureBox5
			// 
			this.pictureBox5.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox5.Image"));
			this.pictureBox5.Location = new System.Drawing.Point(262, 46);
			this.pictureBox5.Size = new System.Drawing.Size(10, 10);
			this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pictureBox7
			// 
			this.pictureBox7.Image = (System.Drawing.Image)(oManager.GetObject("pictureBox7.Image"));
			this.pictureBox7.Location = new System.Drawing.Point(262, 21);
			this.pictureBox7.Size = new System.Drawing.Size(10, 10);
			this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// CurrPanel
			// 
			this.CurrPanel.BackColor = System.Drawing.Color.Silver;
			this.CurrPanel.Controls.Add(this.CurrLabel);
			this.CurrPanel.Location = new System.Drawing.Point(1, 19);
			this.CurrPanel.Size = new System.Drawing.Size(257, 17);
			// 
			// CurrLabel
			// 
			this.CurrLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.CurrLabel.ForeColor = System.Drawing.Color.Black;
			this.CurrLabel.Location = new System.Drawing.Point(4, 1);
			this.CurrLabel.Size = new System.Drawing.Size(241, 17);
			this.CurrLabel.Text = "Просмотр последних данных";
			// 
			// label4
			// 
			this.label4.ForeColor = System.Drawing.Color.Black;
			this.label4.Location = new System.Drawing.Point(0, 23);
			this.label4.Size = new System.Drawing.Size(275, 17);
			this.label4.Text = "______________________________________________";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Orange;
			this.panel1.Controls.Add(this.TopLbl);
			this.panel1.Location = new System.Drawing.Point(1, 1);
			this.panel1.Size = new System.Drawing.Size(285, 22);
			// 
			// TopLbl
			// 
			this.TopLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.TopLbl.ForeColor = System.Drawing.Color.Maroon;
			this.TopLbl.Location = new System.Drawing.Point(4, 2);
			this.TopLbl.Size = new System.Drawing.Size(236, 17);
			this.TopLbl.Text = "Поиск в архиве";

            // 
            // SettingsMenuForm
			// 
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(287, 175);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
            this.Location = new System.Drawing.Point(180, 80);
            this.Text = "Настройки регистратора";
            this.Paint += new PaintEventHandler(this.ArhivFindForm_Paint);
            #endregion

			}
		#endregion

        #region Private_Methods

        /// <summary>
        /// Non-null while a search runs; the worker sets it to null when done, and both wait loops
        /// poll it.
        /// </summary>
        private Thread ThSearch;
        private bool OkSearch;
        /// <summary>
        /// Record found by the worker, written through the Search out parameter together with
        /// OkSearch.
        /// </summary>
        private PenData fPen;

        /// <summary>
        /// Break handler given to the progress InfoBox. It raises BreakFlag for the database, waits
        /// in 100 ms steps until the worker clears ThSearch, then marks the search failed. It
        /// lowers BreakFlag again so the next search is not stopped at once.
        /// </summary>
        private void BreakC()
            {
            Device.DataBase.BreakFlag = true;
            while (ThSearch != null)
                {
                Thread.Sleep(100);
                }
            OkSearch = false;
            Device.DataBase.BreakFlag = false;
            }

        /// <summary>
        /// Runs on the worker thread with the current criteria. ThSearch is cleared only after
        /// OkSearch and fPen are assigned, so a waiter that sees null finds the results already in
        /// place.
        /// </summary>
        private void ThWork()
            {
            OkSearch = Device.DataBase.Search((PenClass)(Device.SelectedScreen().Pen[PenID]), TimeMin, TimeMax, ValMin, ValMax, OnError, NextSearch, out fPen);
            ThSearch = null;
            }

        /// <summary>
        /// Set by LetsShow, which the result message calls back; it is reset before the dialog
        /// opens so only a confirmation in that dialog counts.
        /// </summary>
        private bool ShowOk;
        private void LetsShow()
            {
            ShowOk = true;
            }

        /// <summary>
        /// Recolours one row. Any N outside 1..8 matches no case and does nothing, so the neighbour
        /// calls at the first and last rows (N = 0 or 9) are harmless. Rows 2 and 8 have no value
        /// label, so CValue is ignored for them.
        /// </summary>
        private void MenuKeyUpDown(int N, Color CPanel, Color CLabel, Color CValue)
            {
            switch (N) // какой пункт меняется
                {
                case 1:
                    {
                    PenPanel.BackColor = CPanel;
                    PenLabel.ForeColor = CLabel;
                    valPenL.ForeColor = CValue;
                    break;
                    }
                case 2:
                    {
                    CurrPanel.BackColor = CPanel;
                    CurrLabel.ForeColor = CLabel;
                    break;
                    }
                case 3:
                    {
                    MaxTimePanel.BackColor = CPanel;
                    MaxTimeLabel.ForeColor = CLabel;
                    valMaxTimeL.ForeColor = CValue;
                    break;
                    }
                case 4:
                    {
                    MinTimePanel.BackColor = CPanel;
                    MinTimeLabel.ForeColor = CLabel;
                    valMinTimeL.ForeColor = CValue;
                    break;
                    }
                case 5:
                    {
                    MaxValPanel.BackColor = CPanel;
                    MaxValLabel.ForeColor = CLabel;
                    valMaxValL.ForeColor = CValue;
                    break;
                    }
                case 6:
                    {
                    MinValPanel.BackColor = CPanel;
                    MinValLabel.ForeColor = CLabel;
                    valMinValL.ForeColor = CValue;
                    break;
                    }
                case 7:
                    {
                    ErrPanel.BackColor = CPanel;
                    ErrLabel.ForeColor = CLabel;
                    valErrL.ForeColor = CValue;
                    break;
                    }
                case 8:
                    {
                    FindNextPanel.BackColor = CPanel;
                    FindNextLabel.ForeColor = CLabel;
                    break;
                    }
                }
            }

        public void OnMenuKeyDown(KeyEventArgs e)
            {
            // Previous row, used to repaint only when Up or Down actually moved the highlight.
            int N = CurrPunkt;
            if ((e.KeyCode == Keys.Down) && (CurrPunkt < CountPunkts))
                {
                CurrPunkt++;
                }
            if ((e.KeyCode == Keys.Up) && (CurrPunkt > 1))
                {
                CurrPunkt--;
                }
            // The old row is always directly above or below the new one, so painting both
            // neighbours as normal clears it; moving from 3 to 4 paints 3 normal, 4 highlighted
            // and 5 normal.
            if (N != CurrPunkt)
                {
                this.MenuKeyUpDown(CurrPunkt - 1, Color.Silver, Color.Black, Color.Red);
                this.MenuKeyUpDown(CurrPunkt, Color.MediumBlue, Color.White, Color.Yellow);
                this.MenuKeyUpDown(CurrPunkt + 1, Color.Silver, Color.Black, Color.Red);
                }
            string S = "0";

            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
                {
                // The dialog is placed just right of the panel and aligned with the row, 29 + (row
                // - 1) * 18 pixels below the top; row 5 gives Y + 101.
                if (MenuWindows[CurrPunkt - 1] != null)
                    {
                    ((Control)(MenuWindows[CurrPunkt - 1])).Location = new System.Drawing.Point(this.Location.X + this.Width - 4, this.Location.Y + 29 + (CurrPunkt - 1) * 18);

                    // Opening any criterion row cancels the continuation, so the next search
                    // starts afresh with the edited criteria.
                    if (CurrPunkt != 8)
                        {
                        NextSearch = false;
                        }
                    switch (CurrPunkt) // какой пункт меняется
                        {
                        // Passes the current index and Set_PenID as getter and setter, so the
                        // choice is applied through the clamp and reset logic.
                        case 1:
                            { // Перо
                            ((UniSelMenuForm)(MenuWindows[CurrPunkt - 1])).ShowDialog(this, Device.SelectedScreen().Pen, 0, "Выбор пера", null, null, Get_PenID, Set_PenID);
                            break;
                            }
                        // Positions the pen at the newest record (DateTime.MaxValue, -1) and reads
                        // one block. The first record's time is shown on the main screen and the
                        // menu is closed as Escape would, but with the key handler, the user ID
                        // and MenuMode also reset. The break inside the if leaves the switch. A
                        // missing pen or empty block falls through to the error message.
                        case 2:
                            { // Просмотр последних значений
                            if (PenID < this.Device.SelectedScreen().Pen.Count)
                                {
                                this.Device.DataBase.SetIndex((PenClass)this.Device.SelectedScreen().Pen[PenID], DateTime.MaxValue, -1);
                                ArrayList PenDataList = new ArrayList();
                                this.Device.DataBase.GetBlock((PenClass)this.Device.SelectedScreen().Pen[PenID], -1, out PenDataList);
                                if (PenDataList.Count > 0)
                                    {
                                    DateTime CurrTime = ((PenData)(PenDataList[0])).DT;
                                    Device.ShowScreen(CurrTime); // Обновим экран
                                    this.MenuKeyUpDown(CurrPunkt, Color.Silver, Color.Black, Color.Red);
                                    CurrPunkt = 1;
                                    this.MenuKeyUpDown(CurrPunkt, Color.MediumBlue, Color.White, Color.Yellow);
                                    this.Visible = false;
                                    MainForm.MForm.OnValmetraMenuKeyPressed = null;
                                    MainForm.MForm.AccessC.CurrentUserID = -1;
                                    MainForm.MForm.MenuMode = false;
                                    break;
                                    }
                                }
                            ((Control)(MainForm.MForm.Message)).Location = new System.Drawing.Point(228, 240);
                            MainForm.MForm.Message.ShowDialog(Constants_Enums.ErrArhFindCaption, Constants_Enums.ErrArhFindText, 1, null);
                            break;
                            }
                        // The label's current text is the keyboard's starting text, so an unset
                        // bound starts from the all-zero string that Set_TimeMax recognises as a
                        // clear.
                        case 3:
                            { // время макс
                            ((VirtualKeyboard.VirtualKeyboardFullForm)(MenuWindows[CurrPunkt - 1])).ShowDialog("Время MAX [день.мес.год час:мин:сек]:", this.valMaxTimeL.Text, 7, 0, 0, new VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Set_TimeMax));
                            break;
                            }
                        case 4:
                            { // время мин
                            ((VirtualKeyboard.VirtualKeyboardFullForm)(MenuWindows[CurrPunkt - 1])).ShowDialog("Время MIN [день.мес.год час:мин:сек]:", this.valMinTimeL.Text, 7, 0, 0, new VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Set_TimeMin));
                            break;
                            }
                        case 5:
                            { // значение макс
                            // "---" is the unset marker painted by Paint; the keyboard starts from
                            // "0" instead, with input limited to -9999.99..9999.99.
                            if (valMaxValL.Text == "---")
                                {
                                S = "0";
                                }
                            else
                                {
                                S = this.valMaxValL.Text;
                                }
                            ((VirtualKeyboard.VirtualKeyboardFullForm)(MenuWindows[CurrPunkt - 1])).ShowDialog("Значение макс.:", S, 4, -9999.99, 9999.99, new VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Set_ValMax));
                            break;
                            }
                        case 6:
                            { // значение мин
                            if (valMinValL.Text == "---")
                                {
                                S = "0";
                                }
                            else
                                {
                                S = this.valMinValL.Text;
                                }
                            ((VirtualKeyboard.VirtualKeyboardFullForm)(MenuWindows[CurrPunkt - 1])).ShowDialog("Значение мин.:", S, 4, -9999.99, 9999.99, new VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Set_ValMin));
                            break;
                            }
                        // Same list dialog as the pen row, over YesNoList, with OnError as the
                        // current index.
                        case 7:
                            { // ошибка
                            ((UniSelMenuForm)(MenuWindows[CurrPunkt - 1])).ShowDialog(this, YesNoList, 0, "Ошибка", null, null, Get_OnError, Set_OnError);
                            break;
                            }
                        case 8:
                            { // найти
                            // Searching needs a valid pen; otherwise only the error message is
                            // shown.
                            if (PenID < Device.SelectedScreen().Pen.Count)
                                {

                                // BreakC is handed to the InfoBox, which can stop the worker while
                                // the wait loop below pumps messages.
                                MainForm.MForm.InfoBox.Show(Constants_Enums.WaitArhivFindCaption, Constants_Enums.WaitArhivFindText, new InfoForm.BreakHandler(BreakC), true);
                                MainForm.MForm.InfoBox.Refresh();

                                // Clears the previous result and any leftover break request before
                                // the worker starts, so stale values cannot be read as a hit.
                                OkSearch = false;
                                fPen = null;
                                Device.DataBase.BreakFlag = false;
                                ThSearch = new Thread((ThreadStart)ThWork);
                                ThSearch.Start();

                                // The watchdog timer is paused for the blocking wait and restarted
                                // afterwards.
                                Device.WatchDog.StopTimer();
                                // Every 200 ms the loop copies DataBase.CopyValue into the
                                // progress bar when it changed, and DoEvents keeps the UI,
                                // including the InfoBox break, responsive.
                                while (ThSearch != null)
                                    {
                                    Thread.Sleep(200);
                                    if (MainForm.MForm.InfoBox.ProgressBar.Value != Device.DataBase.CopyValue)
                                        {
                                        MainForm.MForm.InfoBox.ProgressBar.Value = Device.DataBase.CopyValue;
                                        MainForm.MForm.InfoBox.ProgressBar.Refresh();
                                        }
                                    Application.DoEvents();
                                    }
                                Device.WatchDog.SetTimer();

                                // A hit needs both the success flag and a record; a break leaves
                                // OkSearch false.
                                if (OkSearch == true && fPen != null)
                                    {
                                    try
                                        {
                                        // Set before the user confirms, so the next row 8
                                        // activation continues the search even if the result is
                                        // not shown.
                                        NextSearch = true;
                                        DateTime Curr = fPen.DT;
                                        ShowOk = false;

                                        ((Control)(MainForm.MForm.Message)).Location = new System.Drawing.Point(228, 240);
                                        // Time is printed as dd.MM.yyyy plus the invariant long
                                        // time. The value is rounded to 5 places, for example
                                        // 12.3456789 becomes 12.34568.
                                        MainForm.MForm.Message.ShowDialog(Constants_Enums.ShowArhCaption, "Время: " + Curr.ToString("dd.MM.yyyy") + " " + Curr.ToString("T", DateTimeFormatInfo.InvariantInfo) +
                                                                  "; Значение: " + Math.Round(fPen.Value, 5).ToString() + "; " + Constants_Enums.ShowArhText, 0, new SELVETIX.MessageForm.sfHandler(LetsShow));

                                        // Only on confirmation: the screen jumps to the record's
                                        // time. The panel is hidden and shown again around
                                        // DoEvents so it redraws above the new screen. Unlike row
                                        // 2, the key handler stays attached, so the menu remains
                                        // usable.
                                        if (ShowOk == true)
                                            {
                                            MainForm.MForm.InfoBox.Hide();
                                            MainForm.MForm.InfoBox.Refresh();
                                            Device.ShowScreen(Curr); // Обновим экран
                                            this.Visible = false;
                                            Application.DoEvents();
                                            this.Visible = true;
                                            MainForm.MForm.AccessC.CurrentUserID = -1;
                                            MainForm.MForm.MenuMode = false;
                                            }
                                        }
                                    catch (Exception Ex)
                                        {
                                        ((Control)(MainForm.MForm.Message)).Location = new System.Drawing.Point(228, 240);
                                        // Errors from building or showing the result are reported
                                        // in a message instead of propagating out of the key
                                        // handler.
                                        MainForm.MForm.Message.ShowDialog(Constants_Enums.WarningCaption, "Search out exception: " + Ex.Message, 1, null);
                                        }
                                    }
                                else
                                    {
                                    ((Control)(MainForm.MForm.Message)).Location = new System.Drawing.Point(228, 240);
                                    // Nothing found, or the search was broken: the continuation is
                                    // dropped so the next search starts from scratch.
                                    MainForm.MForm.Message.ShowDialog(Constants_Enums.ArhNoFindCaption, Constants_Enums.ArhNoFindText, 1, null);
                                    NextSearch = false;
                                    }

                                // Hides the progress box on both the hit and no-hit paths.
                                MainForm.MForm.InfoBox.Hide();
                                }
                            else
                                {
                                ((Control)(MainForm.MForm.Message)).Location = new System.Drawing.Point(228, 240);
                                MainForm.MForm.Message.ShowDialog(Constants_Enums.ErrArhFindCaption, Constants_Enums.ErrArhFindText, 1, null);
                                }
                            break;
                            }
                        }
                    }
                }

            if (e.KeyCode == Keys.Snapshot)
                {
                // Snapshot is handled before and independently of the other keys.
                MainForm.MForm.BitmapSave(true);
                }

            // Closing resets the highlight to row 1 so the menu reopens at the top. It detaches
            // this panel's key handler and redraws the parent menu after pumping messages. The
            // search criteria are kept.
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Left)
                {
                this.MenuKeyUpDown(CurrPunkt, Color.Silver, Color.Black, Color.Red);
                CurrPunkt = 1;
                this.MenuKeyUpDown(CurrPunkt, Color.MediumBlue, Color.White, Color.Yellow);
                this.Visible = false;
                MainForm.MForm.OnValmetraMenuKeyPressed = null;
                Application.DoEvents();
                MainForm.MForm.NewMenu.menu.ReDraw();
                }
            }

       /// <summary>
       /// Clears only the continuation; pen, times, values and error flag persist between openings.
       /// </summary>
       private void AllClear()
            {
            NextSearch = false;
            }

        #endregion // Private_Methods

        #region Public_Methods

        /// <summary>
        /// With clr true, the next search starts fresh. The panel is added to MainForm only when it
        /// has no parent yet, so repeated calls do not re-add it.
        /// </summary>
        public void Show(bool clr)
            {
            if (clr == true)
                {
                AllClear();
                }
            if (this.Parent == null)
                {
                MainForm.MForm.Controls.Add(this);
                }
            this.BringToFront();
            this.Visible = true;
            }
        #endregion // Public_Methods
        
     #region EventHandlers_and_Delegates

        private void ArhivFindForm_Paint(object sender, PaintEventArgs e)
            {
            // Every paint forces the fixed position, undoing any earlier move, such as by another
            // dialog.
            this.Location = new System.Drawing.Point(253, 190); // если был сдвиг

            if (this.NextSearch == true)
                {
                FindNextLabel.Text = "Найти далее...";
                }
            else
                {
                FindNextLabel.Text = "Поиск...";
                }

            // A pen index past the current list is painted as "---" instead of being dereferenced.
            if (PenID < Device.SelectedScreen().Pen.Count)
                {
                valPenL.Text = ((NamesClass)(Device.SelectedScreen().Pen[PenID])).Name;
                }
            else
                {
                valPenL.Text = "---";
                }

            // The sentinel is painted as the all-zero string, the same literal Set_TimeMax treats
            // as a clear.
            if (TimeMax != DateTime.MinValue)
                {
            valMaxTimeL.Text = TimeMax.ToString("dd.MM.yyyy") + " " + TimeMax.ToString("T", DateTimeFormatInfo.InvariantInfo);
                }
            else
                {
            valMaxTimeL.Text = "00.00.0000 00:00:00";
                }

            if (TimeMin != DateTime.MinValue)
                {
            valMinTimeL.Text = TimeMin.ToString("dd.MM.yyyy") + " " + TimeMin.ToString("T", DateTimeFormatInfo.InvariantInfo);
                }
            else
                {
                valMinTimeL.Text = "00.00.0000 00:00:00";
                }

            // double.MinValue is the unset marker and is painted as "---", which row 5 turns back
            // into "0" for the keyboard.
            if (ValMax != double.MinValue)
                {
            valMaxValL.Text = ValMax.ToString();
                }
            else
                {
                valMaxValL.Text = "---";
                }

            if (ValMin != double.MinValue)
                {
            valMinValL.Text = ValMin.ToString();
                }
            else
                {
                valMinValL.Text = "---";
                }

            // Safe to index directly because Set_OnError clamps OnError to the array length.
            valErrL.Text = Constants_Enums.YesNo[OnError];
            // Brought to front on every repaint so the panel stays above the screen drawn under
            // it.
            this.BringToFront();
            }

     #endregion // EventHandlers_and_Delegates
		}
    }
