/*
 * A keyboard test screen that draws tiles for REC, F, ESC, Enter and the four arrows, and changes
 * them as keys are pressed. A caller passes key-down events to OnMenuKeyDown. Each press toggles
 * that key's flag and colours its inner tile orange when the flag is set and blue when it is
 * cleared. ShowTest resets every flag and colour, moves the panel back inside the screen and
 * attaches it to the main form if it has no parent. A second Escape press closes the test, and a
 * success label appears once all eight flags are set together.
 */
using System.Windows.Forms;
using SELVETIX.Variables;
using System.Drawing;

namespace Menu
{
    /// <summary>
    /// Derives from Panel, so it is hosted as a child control of the main form rather than as a
    /// window of its own.
    /// </summary>
    public class KeyboardTestForm : Panel
    {
        Panel panel1;
        Label TopLbl;
        Panel panel2;
        Panel panel17;
        Label label8;
        Panel panel5;
        Label label2;
        Panel panel3;
        Label label1;
        Panel panel14;
        Label label7;
        Panel panel12;
        Label label6;
        Panel panel10;
        Label label5;
        Panel panel8;
        Label label4;
        Panel panel6;
        Label label3;
        /// <summary>
        /// Inner tiles whose BackColor shows the matching flag; each sits at (2,2) inside a white
        /// panel 4 pixels larger, leaving a 2-pixel white border.
        /// </summary>
        Panel RecPnl;
        Panel FPnl;
        Panel EnterPnl;
        Panel LeftPnl;
        Panel UpPnl;
        Panel RightPnl;
        Panel DownPnl;
        Panel EscPnl;
        Label EscLabel;
        Label OKLabel;

        /// <summary>
        /// One flag per tile; true means the tile is currently shown orange.
        /// </summary>
        bool RecBtn = false;
        bool FBtn = false;
        bool EscBtn = false;
        bool UpBtn = false;
        bool LeftBtn = false;
        bool DownBtn = false;
        bool RightBtn = false;
        bool EnterBtn = false;

        SELVETIX.OnKeyPressed OnParentMenuKeyPressed;
        public KeyboardTestForm(SELVETIX.OnKeyPressed OnParentMenuKeyPressed)
            : base()
        {
            InitializeComponent();
            this.OnParentMenuKeyPressed = OnParentMenuKeyPressed;
            // Stays hidden until ShowTest is called.
            this.Visible = false;
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.TopLbl = new Label();
            this.panel2 = new Panel();
            this.panel17 = new Panel();
            this.RecPnl = new Panel();
            this.label8 = new Label();
            this.panel5 = new Panel();
            this.FPnl = new Panel();
            this.label2 = new Label();
            this.panel3 = new Panel();
            this.EnterPnl = new Panel();
            this.label1 = new Label();
            this.panel14 = new Panel();
            this.LeftPnl = new Panel();
            this.label7 = new Label();
            this.panel12 = new Panel();
            this.UpPnl = new Panel();
            this.label6 = new Label();
            this.panel10 = new Panel();
            this.RightPnl = new Panel();
            this.label5 = new Label();
            this.panel8 = new Panel();
            this.DownPnl = new Panel();
            this.label4 = new Label();
            this.panel6 = new Panel();
            this.EscPnl = new Panel();
            this.label3 = new Label();
            this.EscLabel = new Label();
            this.OKLabel = new Label();

            //panel1
            //
            this.panel1.BackColor = Color.YellowGreen;
            this.panel1.Controls.Add(this.TopLbl);
            //панель с надписью
            this.panel1.Location = new Point(1, 1);
            this.panel1.Size = new Size(334, 22);
            //
            // TopLbl Надпись
            //
            this.TopLbl.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            this.TopLbl.ForeColor = Color.Black;
            this.TopLbl.Location = new Point(4, 2);
            this.TopLbl.Size = new Size(292, 17);
            this.TopLbl.Text = "Тест клавиатуры";

            // 
            // panel2
            // 
            this.panel2.BackColor = Color.DimGray;
            this.panel2.Controls.Add(this.OKLabel);
            this.panel2.Controls.Add(this.EscLabel);
            this.panel2.Controls.Add(this.panel17);
            this.panel2.Controls.Add(this.panel5);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.panel14);
            this.panel2.Controls.Add(this.panel12);
            this.panel2.Controls.Add(this.panel10);
            this.panel2.Controls.Add(this.panel8);
            this.panel2.Controls.Add(this.panel6);
            this.panel2.Location = new Point(1, 24);
            this.panel2.Size = new Size(334, 99);
            // 
            // panel17
            // 
            this.panel17.BackColor = Color.White;
            this.panel17.Controls.Add(RecPnl);
            this.panel17.Location = new Point(7, 5);
            this.panel17.Size = new Size(55, 37);
            this.RecPnl.BackColor = Color.MediumBlue;
            this.RecPnl.Controls.Add(this.label8);
            this.RecPnl.Location = new Point(2, 2);
            this.RecPnl.Size = new Size(51, 33);
            // 
            // label8
            // 
            this.label8.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label8.ForeColor = Color.White;
            this.label8.Location = new Point(8, 8);
            this.label8.Size = new Size(35, 20);
            this.label8.Text = "REC";
            this.label8.TextAlign = ContentAlignment.TopCenter;
            // 
            // panel5
            // 
            this.panel5.BackColor = Color.White;
            this.panel5.Controls.Add(this.FPnl);
            this.panel5.Location = new Point(77, 5);
            this.panel5.Size = new Size(55, 37);
            this.FPnl.BackColor = Color.MediumBlue;
            this.FPnl.Controls.Add(this.label2);
            this.FPnl.Location = new Point(2, 2);
            this.FPnl.Size = new Size(51, 33);
            // 
            // label2
            // 
            this.label2.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label2.ForeColor = Color.White;
            this.label2.Location = new Point(8, 8);
            this.label2.Size = new Size(35, 20);
            this.label2.Text = "F";
            this.label2.TextAlign = ContentAlignment.TopCenter;
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.White;
            this.panel3.Controls.Add(EnterPnl);
            this.panel3.Location = new Point(272, 5);
            this.panel3.Size = new Size(55, 37);
            this.EnterPnl.BackColor = Color.MediumBlue;
            this.EnterPnl.Controls.Add(this.label1);
            this.EnterPnl.Location = new Point(2, 2);
            this.EnterPnl.Size = new Size(51, 33);
            // 
            // label1
            // 
            this.label1.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Bold);
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(8, 8);
            this.label1.Size = new Size(35, 20);
            this.label1.Text = "<=\"";
            this.label1.TextAlign = ContentAlignment.TopCenter;
            // 
            // panel14
            // 
            this.panel14.BackColor = Color.White;
            this.panel14.Controls.Add(LeftPnl);
            this.panel14.Location = new Point(162, 55);
            this.panel14.Size = new Size(42, 37);
            this.LeftPnl.BackColor = Color.MediumBlue;
            this.LeftPnl.Controls.Add(this.label7);
            this.LeftPnl.Location = new Point(2, 2);
            this.LeftPnl.Size = new Size(38, 33);
            // 
            // label7
            // 
            this.label7.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.label7.ForeColor = Color.White;
            this.label7.Location = new Point(2, 5);
            this.label7.Size = new Size(35, 20);
            this.label7.Text = "<";
            this.label7.TextAlign = ContentAlignment.TopCenter;
            // 
            // panel12
            // 
            this.panel12.BackColor = Color.White;
            this.panel12.Controls.Add(UpPnl);
            this.panel12.Location = new Point(217, 5);
            this.panel12.Size = new Size(42, 37);
            this.UpPnl.BackColor = Color.MediumBlue;
            this.UpPnl.Controls.Add(this.label6);
            this.UpPnl.Location = new Point(2, 2);
            this.UpPnl.Size = new Size(38, 33);
            // 
            // label6
            // 
            this.label6.Font = new Font("Microsoft Sans Serif", 20F, FontStyle.Bold);
            this.label6.ForeColor = Color.White;
            this.label6.Location = new Point(3, 5);
            this.label6.Size = new Size(32, 20);
            this.label6.Text = "^";
            this.label6.TextAlign = ContentAlignment.TopCenter;
            // 
            // panel10
            // 
            this.panel10.BackColor = Color.White;
            this.panel10.Controls.Add(RightPnl);
            this.panel10.Location = new Point(272, 55);
            this.panel10.Size = new Size(42, 37);
            this.RightPnl.BackColor = Color.MediumBlue;
            this.RightPnl.Controls.Add(this.label5);
            this.RightPnl.Location = new Point(2, 2);
            this.RightPnl.Size = new Size(38, 33);
            // 
            // label5
            // 
            this.label5.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.label5.ForeColor = Color.White;
            this.label5.Location = new Point(2, 5);
            this.label5.Size = new Size(35, 20);
            this.label5.Text = ">";
            this.label5.TextAlign = ContentAlignment.TopCenter;
            // 
            // panel8
            // 
            this.panel8.BackColor = Color.White;
            this.panel8.Controls.Add(DownPnl);
            this.panel8.Location = new Point(217, 55);
            this.panel8.Size = new Size(42, 37);
            this.DownPnl.BackColor = Color.MediumBlue;
            this.DownPnl.Controls.Add(this.label4);
            this.DownPnl.Location = new Point(2, 2);
            this.DownPnl.Size = new Size(38, 33);
            // 
            // label4
            // 
            this.label4.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            this.label4.ForeColor = Color.White;
            this.label4.Location = new Point(2, 10);
            this.label4.Size = new Size(35, 20);
            this.label4.Text = "V";
            this.label4.TextAlign = ContentAlignment.TopCenter;
            // 
            // panel6
            // 
            this.panel6.BackColor = Color.White;
            this.panel6.Controls.Add(EscPnl);
            this.panel6.Location = new Point(147, 5);
            this.panel6.Size = new Size(55, 37);
            this.EscPnl.BackColor = Color.DarkOrange;
            this.EscPnl.Controls.Add(this.label3);
            this.EscPnl.Location = new Point(2, 2);
            this.EscPnl.Size = new Size(51, 33);
            // 
            // label3
            // 
            this.label3.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label3.ForeColor = Color.White;
            this.label3.Location = new Point(8, 8);
            this.label3.Size = new Size(35, 20);
            this.label3.Text = "ESC";
            this.label3.TextAlign = ContentAlignment.TopCenter;

            // 
            // EscLabel
            // 
            this.EscLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.EscLabel.ForeColor = Color.White;
            this.EscLabel.Location = new Point(10, 50);
            this.EscLabel.Size = new Size(150, 20);
            this.EscLabel.Text = "ESC - выход";
            this.EscLabel.Visible = false;
            // 
            // OKLabel
            // 
            this.OKLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.OKLabel.ForeColor = Color.White;
            this.OKLabel.Location = new Point(10, 75);
            this.OKLabel.Size = new Size(150, 20);
            this.OKLabel.Text = "Тест ОК.";
            this.OKLabel.Visible = false;

            // 
            // KeyboardTestForm
            // 
            this.BackColor = Color.Black;
            this.ClientSize = new Size(336, 124);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Text = "Просмотр";
        }



        #region Events
        public void OnMenuKeyDown(KeyEventArgs e)
        {

            // Each key inverts its flag, so pressing the same key twice turns its tile blue again.
            if (e.KeyCode == Keys.Down)
            {
                DownBtn = !DownBtn;
                if (DownBtn)
                {
                    DownPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    DownPnl.BackColor = Color.MediumBlue;
                }
            }
            if (e.KeyCode == Keys.Up)
            {
                UpBtn = !UpBtn;
                if (UpBtn)
                {
                    UpPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    UpPnl.BackColor = Color.MediumBlue;
                }
            }
            if (e.KeyCode == Keys.Left)
            {
                LeftBtn = !LeftBtn;
                if (LeftBtn)
                {
                    LeftPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    LeftPnl.BackColor = Color.MediumBlue;
                }
            }
            if (e.KeyCode == Keys.Right)
            {
                RightBtn = !RightBtn;
                if (RightBtn)
                {
                    RightPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    RightPnl.BackColor = Color.MediumBlue;
                }
            }
            if (e.KeyCode == Keys.Return)
            {
                EnterBtn = !EnterBtn;
                if (EnterBtn)
                {
                    EnterPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    EnterPnl.BackColor = Color.MediumBlue;
                }
            }
            // F8 acts as a second Escape key. The first press only lights the tile, and any press
            // while EscBtn is already true exits, so this block never sets the flag back to false.
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
            {
                if (EscBtn)
                {
                    this.Visible = false;
                    // The main form's handler field is cleared before the menu is redrawn;
                    // DoEvents processes pending window messages so the hidden area repaints
                    // before ReDraw.
                    SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = null;
                    Application.DoEvents();
                    SELVETIX.MainForm.MForm.NewMenu.menu.ReDraw();
                    // Returning skips the remaining checks, so the exit press never shows the
                    // success label.
                    return;
                }
                EscBtn = !EscBtn;
                if (EscBtn)
                {
                    EscPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    EscPnl.BackColor = Color.MediumBlue;
                }
            }
            // F9 and F1 both drive the F tile, just as F12 and F2 both drive the REC tile below.
            if ((e.KeyCode == Keys.F9) || (e.KeyCode == Keys.F1))
            {
                FBtn = !FBtn;
                if (FBtn)
                {
                    FPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    FPnl.BackColor = Color.MediumBlue;
                }
            }
            if (e.KeyCode == Keys.F12 || e.KeyCode == Keys.F2)
            {
                RecBtn = !RecBtn;
                if (RecBtn)
                {
                    RecPnl.BackColor = Color.DarkOrange;
                }
                else
                {
                    RecPnl.BackColor = Color.MediumBlue;
                }
            }
            // Print Screen saves a bitmap through the main form and changes no flag.
            if (e.KeyCode == Keys.Snapshot)
            {
                SELVETIX.MainForm.MForm.BitmapSave(true);
            }
            // Once shown, the exit hint stays visible; only ShowTest hides it again.
            if (EscBtn)
            {
                EscLabel.Visible = true;
            }
            // Needs all eight flags true at the same moment, for example after one press of each
            // key in any order; pressing a non-Escape key a second time clears its flag first.
            if (RecBtn && FBtn && EscBtn && UpBtn && LeftBtn && DownBtn && RightBtn && EnterBtn)
            {
                OKLabel.Visible = true;
            }
        }

        public void ShowTest()
        {
            // Resets all state so each showing starts with every tile blue and both hint labels
            // hidden.
            EscLabel.Visible = false;
            OKLabel.Visible = false;
            RecBtn = false;
            RecPnl.BackColor = Color.MediumBlue;
            FBtn = false;
            FPnl.BackColor = Color.MediumBlue;
            EscBtn = false;
            EscPnl.BackColor = Color.MediumBlue;
            UpBtn = false;
            UpPnl.BackColor = Color.MediumBlue;
            LeftBtn = false;
            LeftPnl.BackColor = Color.MediumBlue;
            DownBtn = false;
            DownPnl.BackColor = Color.MediumBlue;
            RightBtn = false;
            RightPnl.BackColor = Color.MediumBlue;
            EnterBtn = false;
            EnterPnl.BackColor = Color.MediumBlue;

            // Keeps a 10-pixel margin from the bottom edge: with ScrYres 240 and Height 124, a
            // panel at Y 200 moves to Y 106.
            if (Location.Y + Height > Constants_Enums.ScrYres)
            {
                Location = new Point(Location.X, Constants_Enums.ScrYres - 10 - Height);
            }
            // Applies the same 10-pixel margin against the right edge of the screen.
            if (Location.X + Width > Constants_Enums.ScrXres)
            {
                Location = new Point(Constants_Enums.ScrXres - 10 - Width, Location.Y);
            }
            // Attaches the panel to the main form only when it has no parent yet; later calls
            // reuse the existing parent.
            if (this.Parent == null)
                SELVETIX.MainForm.MForm.Controls.Add(this);
            this.BringToFront();
            this.Show();
        }
        #endregion


    }
}
