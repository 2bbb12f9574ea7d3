/*
 * A borderless 300x200 wait window that shows a bold caption and a status line, and can also show
 * a progress bar and a cancel hint. Each Show overload and ShowDialog reset the bar to 0, decide
 * what is visible, store the cancel callback in pBreak and then display the form. With KeyPreview
 * on, InfoForm_KeyDown runs pBreak on Esc or F8 and saves a screenshot on PrintScreen through
 * MainForm.MForm.BitmapSave. StatusLbl, ProgressBar and InfoPanel are public fields.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SELVETIX;

namespace Menu
{
	public class InfoForm : System.Windows.Forms.Form
	{
		public delegate void BreakHandler() ;
		public System.Windows.Forms.Panel InfoPanel;
		private System.Windows.Forms.Panel panel3;
		public System.Windows.Forms.Label StatusLbl;
		public System.Windows.Forms.ProgressBar ProgressBar;
		private System.Windows.Forms.Label ESCLabel;
		private System.Windows.Forms.Label InfoTextLbl;
		/// <summary>
		/// Callback run on Esc or F8. Every Show and ShowDialog call replaces it, so a handler from
		/// an earlier caller never outlives its own display.
		/// </summary>
		private BreakHandler pBreak ;

		public InfoForm()
		{
			//
			// Required for Windows Form Designer support
			//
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
			this.InfoPanel = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.ESCLabel = new System.Windows.Forms.Label();
			this.ProgressBar = new System.Windows.Forms.ProgressBar();
			this.StatusLbl = new System.Windows.Forms.Label();
			this.InfoTextLbl = new System.Windows.Forms.Label();
			this.InfoPanel.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// InfoPanel
			// 
			this.InfoPanel.BackColor = System.Drawing.Color.CornflowerBlue;
			this.InfoPanel.Controls.Add(this.panel3);
			this.InfoPanel.Location = new System.Drawing.Point(1, 1);
			this.InfoPanel.Name = "InfoPanel";
			this.InfoPanel.Size = new System.Drawing.Size(300, 200);
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.White;
			this.panel3.Controls.Add(this.ESCLabel);
			this.panel3.Controls.Add(this.ProgressBar);
			this.panel3.Controls.Add(this.StatusLbl);
			this.panel3.Controls.Add(this.InfoTextLbl);
			this.panel3.Location = new System.Drawing.Point(8, 8);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(284, 184);
			// 
			// ESCLabel
			// 
			this.ESCLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.ESCLabel.Location = new System.Drawing.Point(74, 137);
			this.ESCLabel.Name = "ESCLabel";
			this.ESCLabel.Size = new System.Drawing.Size(136, 15);
			this.ESCLabel.Text = "ESC-отмена";
			this.ESCLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.ESCLabel.Visible = false;
			// 
			// ProgressBar
			// 
			this.ProgressBar.Location = new System.Drawing.Point(6, 152);
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.Size = new System.Drawing.Size(272, 8);
			this.ProgressBar.Value = 14;
			this.ProgressBar.Visible = false;
			// 
			// StatusLbl
			// 
			this.StatusLbl.Location = new System.Drawing.Point(6, 160);
			this.StatusLbl.Name = "StatusLbl";
			this.StatusLbl.Size = new System.Drawing.Size(272, 16);
			this.StatusLbl.Text = "идёт процесс";
			this.StatusLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// InfoTextLbl
			// 
			this.InfoTextLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
			this.InfoTextLbl.Location = new System.Drawing.Point(8, 8);
			this.InfoTextLbl.Name = "InfoTextLbl";
			this.InfoTextLbl.Size = new System.Drawing.Size(268, 136);
			this.InfoTextLbl.Text = "Ждите... Выполняется загрузка конфигурации. Это может занять несколько минут.";
			this.InfoTextLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// InfoForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(300, 200);
			this.ControlBox = false;
			this.Controls.Add(this.InfoPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Location = new System.Drawing.Point(250, 200);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoForm";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InfoForm_KeyDown);
			this.InfoPanel.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Hides the bar and the cancel hint and sets pBreak to null, so Esc and F8 do nothing
		/// while this wait window is up.
		/// </summary>
		public new void Show(string Name, string Text) 
		{
			ProgressBar.Value = 0 ;
			ProgressBar.Visible =  false  ;
			ESCLabel.Visible =  false  ;
			pBreak = null ;
			InfoTextLbl.Text = Name ;
			StatusLbl.Text = Text ;
			base.Show() ;
			Application.DoEvents() ; // окно рисуется, только когда его показ обработан
		}

		/// <summary>
		/// Changes only the two texts. Bar, callback and visibility keep whatever the last Show
		/// set.
		/// </summary>
		public void SetText(string Name, string Text) 
		{
			InfoTextLbl.Text = Name ;
			StatusLbl.Text = Text ;
		}

		private void InfoForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Отмена по нажатию клавиши "Esc" или "F8"

			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
			{
				// Without a stored handler the keys are ignored.
				if (pBreak != null)
				pBreak() ;
			}
			if (e.KeyCode == Keys.Snapshot)
			{
				MainForm.MForm.BitmapSave(true);
			}
		}
		
		/// <summary>
		/// The cancel hint is visible exactly when pBreak is non-null, and the bar exactly when
		/// Progress is true. The call returns after DoEvents, so Esc or F8 is only handled when the
		/// caller later pumps messages.
		/// </summary>
		public new void Show(string Name, string Text, BreakHandler pBreak, bool Progress) 
		{
			ProgressBar.Value = 0 ;
			if (Progress)
			{
				ProgressBar.Visible =  true ;
			}
			else
			{
				ProgressBar.Visible =  false ;
			}					
			this.pBreak = pBreak ;
			if (pBreak != null)
			{
				ESCLabel.Visible =  true ;
			}
			else
			{
				ESCLabel.Visible =  false ;
			}
			InfoTextLbl.Text = Name ;
			StatusLbl.Text = Text ;
			base.Show() ;
			Application.DoEvents() ; // окно рисуется, только когда его показ обработан
		}
		
		/// <summary>
		/// Same setup as the four-argument Show, but base.ShowDialog is modal and returns only once
		/// the form is closed or hidden.
		/// </summary>
		public void ShowDialog(string Name, string Text, BreakHandler pBreak, bool Progress) 
		{
			ProgressBar.Value = 0 ;
			if (Progress)
				ProgressBar.Visible = true ;
			else
				ProgressBar.Visible = false ;

			this.pBreak = pBreak ;
			if (pBreak != null)
				ESCLabel.Visible = true ;
			else
				ESCLabel.Visible = false ;
			InfoTextLbl.Text = Name ;
			StatusLbl.Text = Text ;
			base.ShowDialog() ;
		}
	}
}
