/*
 * A modal picker for a time of day. Three boxes hold hour, minute and second; Left and Right move
 * a highlight between them, and Up and Down step the highlighted value within bounds that
 * ShowDialog receives as minutes of the day. ShowDialog turns those bounds into hour and minute
 * limits, loads the start value from Get_Val into TimeS and opens the form. Each step goes through
 * IncDec, which clamps the value, rewrites the box and stores the time back in TimeS, and the
 * Paint handler redraws the boxes from TimeS. Enter hands the shown time to Set_Val and closes;
 * Escape closes without calling it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SELVETIX;
using SELVETIX.Variables;

namespace Menu
{
    public class TimeSForm : Form
    {
        /// <summary>
        /// Number of boxes, so CurrPunkt runs from 1 (Hour) to 3 (Sec).
        /// </summary>
        const byte CountPunkts = 3;

        private byte CurrPunkt = 1;
        private TextBox Sec;
        private TextBox Minute;
        private Label SecLabel;
        private Label MinLabel;
        private Label HourLabel;
        private Label label1;
        private TextBox Hour;

        /// <summary>
        /// Kept from ShowDialog and called on Enter; when null, Enter only closes the form.
        /// </summary>
        private Set_Val_Handler Set_Val;

        /// <summary>
        /// Limits in force. These defaults allow 0:00:00 to 23:59:59, and ShowDialog recomputes all
        /// six on each call.
        /// </summary>
        private int MaxSecVal = 59;
        private int MaxMinVal = 59;
        private int MaxHrVal = 23;
        private int MinSecVal;
        private int MinMinVal;
        private int MinHrVal;


        /// <summary>
        /// The boxes are painted from this value, and IncDec rewrites it after each step.
        /// </summary>
        private TimeSpan TimeS = new TimeSpan(0, 0, 0);

        public delegate TimeSpan Get_Val_Handler();
        public delegate void Set_Val_Handler(TimeSpan val);
        public TimeSForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Sec = new TextBox();
            Minute = new TextBox();
            SecLabel = new Label();
            MinLabel = new Label();
            HourLabel = new Label();
            Hour = new TextBox();
            label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Sec
            // 
            Sec.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            Sec.Location = new System.Drawing.Point(112, 20);
            Sec.Name = "Sec";
            Sec.Size = new System.Drawing.Size(50, 22);
            Sec.TabIndex = 1;
            Sec.TabStop = false;
            Sec.Text = "   0";
            // 
            // Minute
            // 
            Minute.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            Minute.Location = new System.Drawing.Point(58, 20);
            Minute.Name = "Minute";
            Minute.Size = new System.Drawing.Size(50, 22);
            Minute.TabIndex = 2;
            Minute.TabStop = false;
            Minute.Text = "   0";
            // 
            // SecLabel
            // 
            SecLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            SecLabel.Location = new System.Drawing.Point(112, 2);
            SecLabel.Name = "SecLabel";
            SecLabel.Size = new System.Drawing.Size(50, 14);
            SecLabel.Text = "Секунда";
            SecLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // MinLabel
            // 
            MinLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            MinLabel.Location = new System.Drawing.Point(58, 2);
            MinLabel.Name = "MinLabel";
            MinLabel.Size = new System.Drawing.Size(50, 14);
            MinLabel.Text = "Минута";
            MinLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // HourLabel
            // 
            HourLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            HourLabel.Location = new System.Drawing.Point(6, 2);
            HourLabel.Name = "HourLabel";
            HourLabel.Size = new System.Drawing.Size(48, 14);
            HourLabel.Text = "Час";
            HourLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Hour
            // 
            Hour.BackColor = System.Drawing.Color.MediumBlue;
            Hour.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            Hour.ForeColor = System.Drawing.Color.Yellow;
            Hour.Location = new System.Drawing.Point(4, 20);
            Hour.Name = "Hour";
            Hour.Size = new System.Drawing.Size(50, 22);
            Hour.TabIndex = 6;
            Hour.TabStop = false;
            Hour.Text = "   0";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.Green;
            this.label1.Location = new System.Drawing.Point(4, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(158, 20);
            this.label1.Text = "<ESC> - отмена";
            // 
            // TimeSForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(166, 70);
            ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(Sec);
            this.Controls.Add(Minute);
            this.Controls.Add(SecLabel);
            this.Controls.Add(MinLabel);
            this.Controls.Add(HourLabel);
            this.Controls.Add(Hour);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ActiveControl = Hour;
            KeyPreview = true;
            this.Location = new System.Drawing.Point(40, 40);
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "TimeSForm";
            this.Text = "|";
            this.Paint += new PaintEventHandler(TimeSForm_Paint);
            this.KeyDown += new KeyEventHandler(TimeSForm_KeyDown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Any N outside 1 to 3 is ignored, so the key handler can pass the neighbours of box 1 or
        /// box 3 without a range check.
        /// </summary>
        private void MenuKeyUpDown(int N, Color CPanel, Color CLabel)
        {
            switch (N)
            {
                case 1:
                    Hour.BackColor = CPanel;
                    Hour.ForeColor = CLabel;
                    break;
                case 2:
                    Minute.BackColor = CPanel;
                    Minute.ForeColor = CLabel;
                    break;
                case 3:
                    Sec.BackColor = CPanel;
                    Sec.ForeColor = CLabel;
                    break;
            }
        }

        /// <summary>
        /// ID 0 steps box N down, ID 1 steps it up, and any other ID only re-clamps.
        /// Convert.ToUInt16 accepts the leading spaces the boxes are padded with. Text that does
        /// not parse throws, and the empty catch then leaves both the box and TimeS unchanged.
        /// </summary>
        private void IncDec(int N, byte ID)
        {
            ushort T = 0;
            try
            {
                switch (N)
                {
                    case 1:
                        T = Convert.ToUInt16(Hour.Text);
                        break;
                    case 2:
                        T = Convert.ToUInt16(Minute.Text);
                        break;
                    case 3:
                        T = Convert.ToUInt16(Sec.Text);
                        break;
                }

                // Before the limits apply, the ushort range stops the raw step at 0 and 65535.
                switch (ID)
                {
                    case 0:
                        if (T > 0)
                        {
                            T--;
                        }
                        break;
                    case 1:
                        if (T < 0xFFFF)
                        {
                            T++;
                        }
                        break;
                }

                // The minute bounds hold only at the bounds' own hours: with bounds 1:30 to 2:10
                // an hour of 1 allows minutes 30 to 59 and an hour of 2 minutes 0 to 9. A new
                // hour pulls the minutes back inside the bounds.
                switch (N)
                {
                    case 1:
                        if (T > MaxHrVal)
                        {
                            T = (ushort)MaxHrVal;
                        }
                        if (T < MinHrVal)
                        {
                            T = (ushort)MinHrVal;
                        }
                        Hour.Text = "   " + T.ToString();
                        IncDec(2, 2); // ID 2 steps nothing: the minutes are only clamped
                        break;
                    case 2:
                        ushort H = Convert.ToUInt16(Hour.Text);
                        int MaxMin = H >= MaxHrVal ? MaxMinVal : 59;
                        if (T > MaxMin)
                        {
                            T = (ushort)MaxMin;
                        }
                        if (T < MinMinVal && H <= MinHrVal)
                        {
                            T = (ushort)MinMinVal;
                        }
                        Minute.Text = "   " + T.ToString();
                        break;
                    case 3:
                        // Seconds have no hour-dependent limit, so with an upper bound of 2:10 the
                        // time 2:09:59 can still be reached.
                        if (T > MaxSecVal)
                        {
                            T = (ushort)MaxSecVal;
                        }
                        if (T < MinSecVal)
                        {
                            T = (ushort)MinSecVal;
                        }
                        Sec.Text = "   " + T.ToString();
                        break;
                }
                // Built from all three boxes, so the minutes re-clamped after an hour change are
                // kept as well.
                TimeS = new TimeSpan(Convert.ToUInt16(Hour.Text), Convert.ToUInt16(Minute.Text), Convert.ToUInt16(Sec.Text));
            }
            catch
            {
            }
        }

        /// <summary>
        /// KeyPreview sends every key here first, even while a box has focus.
        /// </summary>
        private void TimeSForm_KeyDown(object sender, KeyEventArgs e)
        {
            byte CurrPunkt_1 = this.CurrPunkt;
            if (e.KeyCode == Keys.Right && this.CurrPunkt < CountPunkts)
            {
                this.CurrPunkt++;
            }

            if (e.KeyCode == Keys.Left && this.CurrPunkt > 1)
            {
                this.CurrPunkt--;
            }

            // For example, moving from box 1 to box 2 clears boxes 1 and 3 and highlights box 2; a
            // call with 0 or 4 does nothing.
            if (CurrPunkt_1 != this.CurrPunkt)
            {
                MenuKeyUpDown(this.CurrPunkt - 1, Color.White, Color.Black);
                MenuKeyUpDown(this.CurrPunkt, Color.MediumBlue, Color.Yellow);
                MenuKeyUpDown(this.CurrPunkt + 1, Color.White, Color.Black);

            }

            if (e.KeyCode == Keys.Up)
            {
                IncDec(CurrPunkt, 1);
            }

            if (e.KeyCode == Keys.Down)
            {
                IncDec(CurrPunkt, 0);
            }


            if (e.KeyCode == Keys.Enter)
            {
                // If a box holds text that does not parse, or Set_Val throws, the handler returns
                // and the form stays open with its values.
                try
                {
                    if (Set_Val != null)
                    {
                        Set_Val(new TimeSpan(Convert.ToUInt16(Hour.Text), Convert.ToUInt16(Minute.Text), Convert.ToUInt16(Sec.Text)));
                    }

                }
                catch
                {
                    return;
                }

                // Resets the highlight to Hour, so a later ShowDialog on the same form starts
                // there.
                MenuKeyUpDown(CurrPunkt, Color.White, Color.Black);
                CurrPunkt = 1;
                MenuKeyUpDown(CurrPunkt, Color.MediumBlue, Color.Yellow);
                this.Close();

            }

            // Set_Val is not called. When Get_Val is null, the last stepped value in TimeS carries
            // over to the next ShowDialog.
            if (e.KeyCode == Keys.Escape)
            {
                MenuKeyUpDown(CurrPunkt, Color.White, Color.Black);
                CurrPunkt = 1;
                MenuKeyUpDown(CurrPunkt, Color.MediumBlue, Color.Yellow);
                this.Close();
            }
            if (e.KeyCode == Keys.Snapshot)
            {
                MainForm.MForm.BitmapSave(true);
            }
        }
        /// <summary>
        /// The default bounds of 0 to 1440 minutes allow the whole day, 0:00:00 to 23:59:59.
        /// </summary>
        public void ShowDialog(string Caption, Get_Val_Handler Get_Val, Set_Val_Handler Set_Val)
        {
            ShowDialog(Caption, Get_Val, Set_Val, 0, 1440);
        }
        /// <summary>
        /// MinVal is the first allowed minute of the day and MaxVal the first excluded one; a
        /// MaxVal of 0 is treated as 1440.
        /// </summary>
        public void ShowDialog(string Caption, Get_Val_Handler Get_Val, Set_Val_Handler Set_Val, int MinVal, int MaxVal)
        {
            if (MinVal > 1439)
            {
                MinVal = 1439;
            }

            if (MaxVal > 1440)
            {
                MaxVal = 1440;
            }
            if (MaxVal == 0)
            {
                MaxVal = 1440;
            }

            MinHrVal = (int)Math.Floor((double)((double)MinVal / 60));
            MinMinVal = MinVal - (MinHrVal * 60);
            MinSecVal = 0;

            MaxHrVal = (int)Math.Floor((double)((double)MaxVal / 60));
            MaxMinVal = MaxVal - (MaxHrVal * 60);

            // MaxVal is exclusive, so the upper limit is stepped back one minute. For example, 130
            // gives 2 h 10 min, which becomes 2:09, and 1440 gives 24 h 0 min, which becomes
            // 23:59.
            if (MaxMinVal == 0)
            {
                MaxMinVal = 59;
                if (MaxHrVal > 0)
                {
                    MaxHrVal--;
                }
            }
            else
            {
                MaxMinVal--;
            }

            MaxSecVal = 59;
            this.Text = Caption;

            this.Set_Val = Set_Val;
            // With no Get_Val, the boxes start from whatever TimeS already held.
            if (Get_Val != null)
            {
                TimeS = Get_Val();
            }

            // Keeps the form's corner within the Constants_Enums screen size; the Paint handler
            // then adjusts for the form's full width and height.
            if (this.Location.Y > Constants_Enums.ScrYres)
            {
                this.Location = new Point(this.Location.X, Constants_Enums.ScrYres - 40);
            }

            if (this.Location.Y < 0)
            {
                this.Location = new Point(this.Location.X, 1);
            }

            if (this.Location.X > Constants_Enums.ScrXres)
            {
                this.Location = new Point(Constants_Enums.ScrXres - 10, this.Location.Y);
            }

            // Blocks until the form closes; DoEvents then runs any pending messages before the
            // method returns.
            this.ShowDialog();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// The fields are rewritten from TimeS on every repaint. Stepped values are saved back
        /// to TimeS, so a repaint before Enter keeps them.
        /// </summary>
        private void TimeSForm_Paint(object sender, PaintEventArgs e)
        {
            // Only the Hours, Minutes and Seconds components are shown, so the days of a span of
            // 24 hours or more drop out.
            Hour.Text = "   " + TimeS.Hours.ToString();
            Minute.Text = "   " + TimeS.Minutes.ToString();
            Sec.Text = "   " + TimeS.Seconds.ToString();

            // Moves the form so that its whole height and width lie 10 pixels inside the screen
            // size.
            if (this.Location.Y + this.Height > Constants_Enums.ScrYres)
            {
                this.Location = new Point(this.Location.X, Constants_Enums.ScrYres - 10 - this.Height);
            }

            if (this.Location.X + this.Width > Constants_Enums.ScrXres)
            {
                this.Location = new Point(Constants_Enums.ScrXres - 10 - this.Width, this.Location.Y);
            }
        }
    }
}
