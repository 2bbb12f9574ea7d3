using System;
using System.Drawing;
using System.Windows.Forms;
using SELVETIX;

namespace StarterPMT69M
{
	/// <summary>
	/// Окно ожидания: секунды до появления \Hard Disk и ошибки порта СОМ3
	/// </summary>
	public class Form1 : Form
	{
		public Label lblCounter;
		public Label label2;
		private Label label1;

		public Form1()
		{
			InitializeComponent();
			this.lblCounter.TextChanged += delegate { Refresh(); };
		}

		/// <summary>
		/// Стартер ждёт без цикла сообщений: показ окна и каждое новое число секунд рисуются
		/// сразу, как на приборе (под Mono окно рисуется, только когда его показ обработан).
		/// </summary>
		public override void Refresh()
		{
			Application.DoEvents();
			base.Refresh();
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.lblCounter = new Label();
			this.label2 = new Label();
			this.label1.Location = new Point(20, 40);
			this.label1.Size = new Size(440, 24);
			this.label1.Text = "Ожидание готовности диска, с:";
			this.lblCounter.Location = new Point(20, 80);
			this.lblCounter.Size = new Size(440, 24);
			this.lblCounter.Text = "0";
			this.label2.Location = new Point(20, 120);
			this.label2.Size = new Size(440, 48);
			this.label2.Text = "";
			this.ClientSize = new Size(480, 200);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblCounter);
			this.Controls.Add(this.label2);
			this.Text = "PMT69M";
		}

		public void OnCOMPortExchangeError(object sender, PortErrorEventArgs e)
		{
			if (this.InvokeRequired && this.IsHandleCreated)
			{
				this.BeginInvoke(new ERROREventHandler(OnCOMPortExchangeError), sender, e);
				return;
			}
			this.label2.Text = "Ошибка порта (" + e.ErrorCode + "): " + e.ErrorParcel;
		}
	}
}
