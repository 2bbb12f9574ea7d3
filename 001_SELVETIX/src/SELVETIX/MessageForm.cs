using System;
using System.Drawing;
using System.Windows.Forms;

namespace SELVETIX
{
	/// <summary>
	/// Модальное окно сообщения (кнопка OK) или вопроса (кнопки Да/Нет).
	/// Клавиши прибора: Влево/Вправо - выбор кнопки, Enter - нажать выбранную,
	/// Esc или F8 - "Нет" (сообщение просто закрывается).
	/// </summary>
	public class MessageForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Выполняется после закрытия окна ответом "Да" или OK
		/// </summary>
		public delegate void sfHandler();

		/// <summary>
		/// Вид окна (третий аргумент ShowDialog): 0 - вопрос Да/Нет, 1 - сообщение с OK
		/// </summary>
		public enum Buttons : byte
		{
			Yes_No = 0,
			OK = 1
		}
		public static class MessageForm_Type
		{
			public const byte QueryYesNo = 0;
			public const byte Warning = 1;
		}
		public static class DialogTypeEnum
		{
			public const byte Question = 0;
			public const byte Warning = 1;
		}

		private System.Windows.Forms.Panel InfoPanel;
		private System.Windows.Forms.Label CaptionLbl;
		private System.Windows.Forms.Label TextLbl;
		private System.Windows.Forms.Panel YesPnl;
		private System.Windows.Forms.Label YesLbl;
		private System.Windows.Forms.Panel NoPnl;
		private System.Windows.Forms.Label NoLbl;
		/// <summary>
		/// true - вопрос Да/Нет, false - сообщение с OK
		/// </summary>
		private bool Question = false;
		/// <summary>
		/// Выбранная кнопка вопроса: 0 - "Да", 1 - "Нет"
		/// </summary>
		private byte CurrPunkt = 0;

		public MessageForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Код, автоматически созданный конструктором форм Windows
		private void InitializeComponent()
		{
			this.InfoPanel = new System.Windows.Forms.Panel();
			this.CaptionLbl = new System.Windows.Forms.Label();
			this.TextLbl = new System.Windows.Forms.Label();
			this.YesPnl = new System.Windows.Forms.Panel();
			this.YesLbl = new System.Windows.Forms.Label();
			this.NoPnl = new System.Windows.Forms.Panel();
			this.NoLbl = new System.Windows.Forms.Label();
			this.InfoPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// InfoPanel
			// 
			this.InfoPanel.BackColor = System.Drawing.Color.White;
			this.InfoPanel.Controls.Add(this.CaptionLbl);
			this.InfoPanel.Controls.Add(this.TextLbl);
			this.InfoPanel.Controls.Add(this.YesPnl);
			this.InfoPanel.Controls.Add(this.NoPnl);
			this.InfoPanel.Location = new System.Drawing.Point(4, 4);
			this.InfoPanel.Name = "InfoPanel";
			this.InfoPanel.Size = new System.Drawing.Size(312, 132);
			// 
			// CaptionLbl
			// 
			this.CaptionLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.CaptionLbl.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.CaptionLbl.Location = new System.Drawing.Point(6, 4);
			this.CaptionLbl.Name = "CaptionLbl";
			this.CaptionLbl.Size = new System.Drawing.Size(300, 18);
			this.CaptionLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// TextLbl
			// 
			this.TextLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular);
			this.TextLbl.Location = new System.Drawing.Point(6, 26);
			this.TextLbl.Name = "TextLbl";
			this.TextLbl.Size = new System.Drawing.Size(300, 70);
			this.TextLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// YesPnl
			// 
			this.YesPnl.BackColor = System.Drawing.Color.MediumBlue;
			this.YesPnl.Controls.Add(this.YesLbl);
			this.YesPnl.Name = "YesPnl";
			this.YesPnl.Size = new System.Drawing.Size(80, 22);
			// 
			// YesLbl
			// 
			this.YesLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.YesLbl.ForeColor = System.Drawing.Color.White;
			this.YesLbl.Location = new System.Drawing.Point(0, 3);
			this.YesLbl.Name = "YesLbl";
			this.YesLbl.Size = new System.Drawing.Size(80, 16);
			this.YesLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// NoPnl
			// 
			this.NoPnl.BackColor = System.Drawing.Color.Silver;
			this.NoPnl.Controls.Add(this.NoLbl);
			this.NoPnl.Name = "NoPnl";
			this.NoPnl.Size = new System.Drawing.Size(80, 22);
			// 
			// NoLbl
			// 
			this.NoLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.NoLbl.ForeColor = System.Drawing.Color.Black;
			this.NoLbl.Location = new System.Drawing.Point(0, 3);
			this.NoLbl.Name = "NoLbl";
			this.NoLbl.Size = new System.Drawing.Size(80, 16);
			this.NoLbl.Text = "Нет";
			this.NoLbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// MessageForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.CornflowerBlue;
			this.ClientSize = new System.Drawing.Size(320, 140);
			this.ControlBox = false;
			this.Controls.Add(this.InfoPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Location = new System.Drawing.Point(228, 240);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MessageForm_KeyDown);
			this.InfoPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		public DialogResult ShowDialog(string Text1, string Text2, int MsgType)
		{
			return ShowDialog(Text1, Text2, MsgType, null);
		}

		/// <summary>
		/// Показывает окно и ждёт ответа. MsgType: 0 - вопрос Да/Нет (ответ Yes или No),
		/// иначе сообщение (ответ OK). OnOk выполняется после ответа "Да" или OK.
		/// </summary>
		public DialogResult ShowDialog(string Text1, string Text2, int MsgType, sfHandler OnOk)
		{
			// Null becomes empty so the length comparison below cannot throw.
			if (Text1 == null) Text1 = "";
			if (Text2 == null) Text2 = "";
			// Вызовы передают заголовок и текст в разном порядке (текст, заголовок) и
			// (заголовок, текст), поэтому заголовком служит более короткая строка.
			if (Text1.Length <= Text2.Length)
			{
				CaptionLbl.Text = Text1;
				TextLbl.Text = Text2;
			}
			else
			{
				CaptionLbl.Text = Text2;
				TextLbl.Text = Text1;
			}
			// Any MsgType other than 0 gives a plain message with OK.
			Question = (MsgType == 0);
			// Every new window starts with "Да" selected.
			CurrPunkt = 0;
			MyLayout();

			DialogResult Res = base.ShowDialog();
			if (OnOk != null && (Res == DialogResult.Yes || Res == DialogResult.OK))
				OnOk();
			return Res;
		}

		/// <summary>
		/// Высота текста подгоняется под его длину, кнопки встают под текст.
		/// </summary>
		private void MyLayout()
		{
			int TextHeight = 18;
			using (Graphics g = this.CreateGraphics())
			{
				// MeasureString wraps at the label width. A measured 33.2 gives 34 + 4 = 38 px;
				// the height is capped at 300.
				TextHeight = (int)Math.Ceiling(g.MeasureString(TextLbl.Text, TextLbl.Font, TextLbl.Width).Height) + 4;
			}
			if (TextHeight > 300) TextHeight = 300;
			TextLbl.Height = TextHeight;

			// Buttons sit 8 px below the text; the panel ends 8 px below them and the window adds
			// a 4 px border.
			int BtnY = TextLbl.Bottom + 8;
			if (Question)
			{
				YesLbl.Text = "Да";
				// Both buttons sit 10 px from the centre line, 20 px apart.
				YesPnl.Location = new Point(InfoPanel.Width / 2 - YesPnl.Width - 10, BtnY);
				NoPnl.Location = new Point(InfoPanel.Width / 2 + 10, BtnY);
				NoPnl.Visible = true;
			}
			else
			{
				YesLbl.Text = "OK";
				YesPnl.Location = new Point((InfoPanel.Width - YesPnl.Width) / 2, BtnY);
				NoPnl.Visible = false;
			}
			MenuKeyUpDown();
			InfoPanel.Height = BtnY + YesPnl.Height + 8;
			this.ClientSize = new Size(InfoPanel.Width + 8, InfoPanel.Height + 8);

			// Проверки местоположения окна
			if (this.Location.Y + this.Height > Variables.Constants_Enums.ScrYres)
				this.Location = new Point(this.Location.X, Variables.Constants_Enums.ScrYres - 10 - this.Height);
			if (this.Location.X + this.Width > Variables.Constants_Enums.ScrXres)
				this.Location = new Point(Variables.Constants_Enums.ScrXres - 10 - this.Width, this.Location.Y);
		}

		/// <summary>
		/// Перерисовка кнопок по выбранной
		/// </summary>
		private void MenuKeyUpDown()
		{
			YesPnl.BackColor = CurrPunkt == 0 ? Color.MediumBlue : Color.Silver;
			YesLbl.ForeColor = CurrPunkt == 0 ? Color.White : Color.Black;
			NoPnl.BackColor = CurrPunkt == 1 ? Color.MediumBlue : Color.Silver;
			NoLbl.ForeColor = CurrPunkt == 1 ? Color.White : Color.Black;
		}

		private void MessageForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// F12 and F2 only toggle the flag and leave the window open.
			if (e.KeyCode == Keys.F12 || e.KeyCode == Keys.F2)
			{
				MainForm.MForm.Device.NeedToButtonSave = !MainForm.MForm.Device.NeedToButtonSave;
				return;
			}
			if (Question && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right))
			{
				CurrPunkt = (byte)(e.KeyCode == Keys.Left ? 0 : 1);
				MenuKeyUpDown();
			}
			// Установка DialogResult закрывает модальное окно
			if (e.KeyCode == Keys.Return)
			{
				if (!Question)
					this.DialogResult = DialogResult.OK;
				else if (CurrPunkt == 0)
					this.DialogResult = DialogResult.Yes;
				else
					this.DialogResult = DialogResult.No;
			}
			// Escape and F8 never answer "Да", so OnOk runs after them only for an OK message.
			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
				this.DialogResult = Question ? DialogResult.No : DialogResult.OK;

			//printScreen
			if (e.KeyCode == Keys.Snapshot)
				MainForm.MForm.BitmapSave(true);
		}
	}
}
