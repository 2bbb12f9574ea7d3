/*
 * A splash window shown while the program starts. InitializeComponent lays it out for an
 * 800-pixel-wide screen. Show(X, Y, …) then resizes and recentres it for the client size given,
 * and LoadLogAdd appends progress lines to the list box. Disable only hides the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SELVETIX
{
	public class StartDemoForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.ListBox LoadLog;
		public System.Windows.Forms.Label VersionLbl;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label CaptLabel;
		private System.Windows.Forms.Label TextLbl;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label4;
		public StartDemoForm()
		{
			InitializeComponent();
		}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartDemoForm));
			LoadLog = new System.Windows.Forms.ListBox(); 
			CaptLabel = new System.Windows.Forms.Label();
			VersionLbl = new System.Windows.Forms.Label();
			TextLbl = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			panel1 = new System.Windows.Forms.Panel();
			label4 = new System.Windows.Forms.Label();
			pictureBox1 = new System.Windows.Forms.PictureBox();
			panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// LoadLog
			// 
			LoadLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold); 
			LoadLog.Location = new System.Drawing.Point(8, 152);
			LoadLog.Name = "LoadLog";
			LoadLog.Size = new System.Drawing.Size(784, 394);
			LoadLog.TabIndex = 2;
			LoadLog.TabStop = false;
			// 
			// CaptLabel
			// 
			CaptLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 50F, System.Drawing.FontStyle.Bold); 
			CaptLabel.ForeColor = System.Drawing.Color.Firebrick;
			CaptLabel.Location = new System.Drawing.Point(112, 48);
			CaptLabel.Name = "CaptLabel";
			CaptLabel.Size = new System.Drawing.Size(576, 80);
			CaptLabel.Text = "MultiScreen";
			CaptLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// VersionLbl
			// 
			VersionLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular); 
			VersionLbl.Location = new System.Drawing.Point(128, 576);
			VersionLbl.Name = "VersionLbl";
			VersionLbl.Size = new System.Drawing.Size(500, 16);
			VersionLbl.Text = "  Copyright © 2006 НПП \"Пример\" by John Example, version 1.0.0000, date 31.01.2006";
			VersionLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// TextLbl
			// 
			TextLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular); 
			TextLbl.ForeColor = System.Drawing.Color.Green;
			TextLbl.Location = new System.Drawing.Point(112, 118);
			TextLbl.Name = "TextLbl";
			TextLbl.Size = new System.Drawing.Size(576, 24);
			TextLbl.Text = "Регистратор многоканальный технологический ( PMT 59 )";
			TextLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label2
			// 
			label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold); 
			label2.ForeColor = System.Drawing.Color.White;
			label2.Location = new System.Drawing.Point(616, 2);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(176, 16);
			label2.Text = "Scientific Industrial Company";
			label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// panel1
			// 
			panel1.BackColor = System.Drawing.Color.RoyalBlue;
			panel1.Controls.Add(label4);
			panel1.Controls.Add(label2);
			panel1.Location = new System.Drawing.Point(0, 40);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(800, 16);
			// 
			// label4
			// 
			label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold); 
			label4.ForeColor = System.Drawing.Color.White;
			label4.Location = new System.Drawing.Point(0, 2);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(232, 16);
			label4.Text = "Научно-Производственное Предприятие";
			label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pictureBox1
			// 
			pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image"))); 
			pictureBox1.Location = new System.Drawing.Point(0, 0);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new System.Drawing.Size(800, 40);
			pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			// 
			// StartDemoForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.ControlBox = false;
			this.Controls.Add(panel1);
			this.Controls.Add(TextLbl);
			this.Controls.Add(LoadLog);
			this.Controls.Add(CaptLabel);
			this.Controls.Add(VersionLbl);
			this.Controls.Add(pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StartDemoForm";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.StartDemoForm_Load);
			panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Positions are recomputed from X and Y because the designer layout assumes an 800-wide
		/// client area.
		/// </summary>
		public void Show(int X, int Y, string Caption, string text)
		{
			this.ClientSize = new System.Drawing.Size(X,Y);
			CaptLabel.Text=Caption;
			// (X-576)/2 centres the 576-wide label. For example, X=640 gives 32 and X=800 gives
			// 112, which is the designer value.
			CaptLabel.Location = new System.Drawing.Point((X-576)/2,48);
			TextLbl.Text=text;
			TextLbl.Location = new System.Drawing.Point((X-576)/2,118);
			// The banner picture and the blue strip are both 800 wide, so they are hidden at any
			// other width.
			if (X !=800)
			{
				panel1.Visible=false;
				pictureBox1.Visible=false;
			}
			// The list keeps a 12-pixel margin on each side and leaves room for the header and the
			// version line. For example, 640x480 gives 616x287.
			LoadLog.Size = new System.Drawing.Size(X-24,Y-193);
			VersionLbl.Location=new System.Drawing.Point((X-500)/2, Y-20);
			base.Show();
		}
		public void LoadLogAdd(string Mess)
		{
			LoadLog.Items.Add("  "+Mess);
			// Refresh repaints the list at once, so each line shows even while the caller keeps
			// the UI thread busy.
			LoadLog.Refresh();
		}
		private void StartDemoForm_Load(object sender, System.EventArgs e)
		{

		}
		public void Disable()
		{
			this.Hide();
		}
		private const int CycleFreq=330;
	}
}
