/*
 * A borderless, maximized splash window shows a stretched full-window image with a label and a
 * read-only-looking text box, plus a second image kept hidden; each of the two public show methods
 * picks a layout, then displays the form.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SELVETIX
{
	/// <summary>
	/// Summary description for LogoForm.
	/// </summary>
	public class LogoForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox;
		/// <summary>
		/// Stays hidden until Show59big15 replaces the main picture with it.
		/// </summary>
		private System.Windows.Forms.PictureBox Pb59L1024;
		private System.Windows.Forms.Label PMT59Label;
		private System.Windows.Forms.TextBox TextBox59;

		public LogoForm()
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SELVETIX.LogoForm));
			pictureBox = new System.Windows.Forms.PictureBox();
			TextBox59 = new System.Windows.Forms.TextBox();
			Pb59L1024 = new System.Windows.Forms.PictureBox();
			PMT59Label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pictureBox
			// 
			pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			pictureBox.Location = new System.Drawing.Point(0, 0);
			pictureBox.Name = "pictureBox";
			pictureBox.Size = new System.Drawing.Size(640, 480);
			pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// textBox59
			// 
			TextBox59.BackColor = System.Drawing.Color.Black;
			TextBox59.ForeColor = System.Drawing.Color.White;
			TextBox59.Location = new System.Drawing.Point(488, 536);
			TextBox59.Name = "TextBox59";
			TextBox59.Size = new System.Drawing.Size(296, 23);
			TextBox59.TabIndex = 2;
			TextBox59.TabStop = false;
			TextBox59.Text = "Created by John Doe and Jane Roe";
			// 
			// Pb59L1024
			// 
			Pb59L1024.Image = ((System.Drawing.Image)(resources.GetObject("Pb59L1024.Image")));
			Pb59L1024.Location = new System.Drawing.Point(222, 152);
			Pb59L1024.Name = "Pb59L1024";
			Pb59L1024.Size = new System.Drawing.Size(376, 232);
			Pb59L1024.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			Pb59L1024.Visible = false;
			// 
			// PMT59Label
			// 
			PMT59Label.BackColor = System.Drawing.Color.Black;
			PMT59Label.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			PMT59Label.ForeColor = System.Drawing.Color.LightGreen;
			PMT59Label.Location = new System.Drawing.Point(105, 439);
			PMT59Label.Name = "PMT59Label";
			PMT59Label.Size = new System.Drawing.Size(78, 30);
			PMT59Label.Text = "PMT59";
			PMT59Label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// LogoForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.ControlBox = false;
			this.Controls.Add(PMT59Label);
			this.Controls.Add(Pb59L1024);
			this.Controls.Add(TextBox59);
			this.Controls.Add(pictureBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogoForm";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Hides the label and text box, leaving only the main picture visible.
		/// </summary>
		public void Show69M()
		{
			pictureBox.Size = new Size(800, 456);
			PMT59Label.Visible = false;
			TextBox59.Visible = false;
			Show();
		}

		/// <summary>
		/// Hides every other control and shows Pb59L1024 alone, placed at the origin at 1024x768.
		/// </summary>
		public void Show59big15()
		{
			pictureBox.Size = new Size(1024, 768);
			PMT59Label.Visible = false;
			TextBox59.Visible = false;
			pictureBox.Visible = false;
			Pb59L1024.Visible = true;
			Pb59L1024.Location = new System.Drawing.Point(0, 0);
			Pb59L1024.Size = new Size(1024, 768);
			Show();
		}
	}

}
