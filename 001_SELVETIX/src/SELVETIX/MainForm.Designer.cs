using System.Drawing;
using System.Windows.Forms;
using SELVETIX.Variables;

namespace SELVETIX
{
	/// <summary>
	/// Элементы главного окна: строка состояния сверху, панель управления экраном снизу,
	/// журналы, список ошибок и дерево теста устройств (показываются из меню).
	/// </summary>
	public partial class MainForm
	{
		public Panel StatusBar, ControlPnl, PSpeedPnl, ChPnl, TestUstPnl;
		public Label ModeNameLbl, ArhivPnl, EmulPnl, ScrNumTxt, PSpeedTxt, ArhiveBtn, PrevUstBtn, NextUstBtn, MnemoToolPanel, ErrListLabel;
		public Label Ch1btn, Ch2btn, Ch3btn, Ch4btn, Ch5btn, Ch6btn, Ch7btn, Ch8btn, Ch9btn, Ch10btn, Ch11btn, Ch12btn;
		public ListBox ErrorLog, EventLog, ErrList;
		public TreeView PeriferalTestTree;
		Label DevNameLbl, ClockLbl, RecLbl;
		Label[] ChBtn;
		Timer UITimer;

		Label NewLabel(Control parent, string text, int x, int y, int w, int h, Color back, Color fore, float size)
		{
			Label l = new Label();
			l.Text = text;
			l.Bounds = new Rectangle(x, y, w, h);
			l.BackColor = back;
			l.ForeColor = fore;
			l.Font = new Font("Tahoma", size, FontStyle.Bold);
			l.TextAlign = ContentAlignment.MiddleCenter;
			parent.Controls.Add(l);
			return l;
		}

		ListBox NewLog(bool ownerDraw)
		{
			ListBox l = new ListBox();
			l.Font = new Font("Tahoma", 10F, FontStyle.Regular);
			l.Visible = false;
			l.TabStop = false;
			if (ownerDraw)
			{
				l.DrawMode = DrawMode.OwnerDrawFixed;
				l.DrawItem += new DrawItemEventHandler(Log_DrawItem);
			}
			Controls.Add(l);
			return l;
		}

		void InitializeComponent()
		{
			int W = Constants_Enums.ScrXres, H = Constants_Enums.ScrYres;
			SuspendLayout();
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(0, 0);
			ClientSize = new Size(W, H);
			BackColor = Color.White;
			Text = "PMT59";
			KeyPreview = true;
			KeyUp += new KeyEventHandler(ScreenForm_KeyUp);

			StatusBar = new Panel();
			StatusBar.Bounds = new Rectangle(0, 0, W, 30);
			StatusBar.BackColor = Color.MidnightBlue;
			Controls.Add(StatusBar);
			ModeNameLbl = NewLabel(StatusBar, "", 0, 0, 300, 30, Color.MidnightBlue, Color.White, 11F);
			ModeNameLbl.TextAlign = ContentAlignment.MiddleLeft;
			DevNameLbl = NewLabel(StatusBar, "", 300, 0, 186, 30, Color.MidnightBlue, Color.LightGray, 9F);
			ArhivPnl = NewLabel(StatusBar, "АРХИВ", 550, 4, 60, 22, Color.Gold, Color.Black, 9F);
			EmulPnl = NewLabel(StatusBar, "ЭМУЛ.", 488, 4, 60, 22, Color.Orange, Color.Black, 9F);
			RecLbl = NewLabel(StatusBar, "REC", 612, 4, 36, 22, Color.Red, Color.White, 9F);
			ClockLbl = NewLabel(StatusBar, "", 650, 0, 150, 30, Color.MidnightBlue, Color.White, 9F);
			ArhivPnl.Visible = EmulPnl.Visible = RecLbl.Visible = false;

			ControlPnl = new Panel();
			ControlPnl.Bounds = new Rectangle(0, H - 50, W, 50);
			ControlPnl.BackColor = Color.Black;
			ControlPnl.Visible = false;
			Controls.Add(ControlPnl);
			ScrNumTxt = NewLabel(ControlPnl, "", 0, 0, 50, 50, Color.SteelBlue, Color.White, 16F);
			ArhiveBtn = NewLabel(ControlPnl, "Архив", 52, 0, 66, 50, Color.DimGray, Color.White, 10F);
			PSpeedPnl = new Panel();
			PSpeedPnl.Bounds = new Rectangle(120, 0, 130, 50);
			ControlPnl.Controls.Add(PSpeedPnl);
			PSpeedTxt = NewLabel(PSpeedPnl, "", 0, 0, 130, 50, Color.Transparent, Color.White, 10F);
			ChPnl = new Panel();
			ChPnl.Bounds = new Rectangle(256, 0, 12 * 45, 50);
			ControlPnl.Controls.Add(ChPnl);
			ChBtn = new Label[12];
			for (int i = 0; i < 12; i++)
				ChBtn[i] = NewLabel(ChPnl, (i + 1).ToString(), i * 45, 3, 42, 44, Color.Gray, Color.White, 12F);
			Ch1btn = ChBtn[0]; Ch2btn = ChBtn[1]; Ch3btn = ChBtn[2]; Ch4btn = ChBtn[3]; Ch5btn = ChBtn[4]; Ch6btn = ChBtn[5];
			Ch7btn = ChBtn[6]; Ch8btn = ChBtn[7]; Ch9btn = ChBtn[8]; Ch10btn = ChBtn[9]; Ch11btn = ChBtn[10]; Ch12btn = ChBtn[11];
			TestUstPnl = new Panel();
			TestUstPnl.Bounds = new Rectangle(52, 0, 198, 50);
			TestUstPnl.Visible = false;
			ControlPnl.Controls.Add(TestUstPnl);
			TestUstPnl.BringToFront();
			PrevUstBtn = NewLabel(TestUstPnl, "▲ Уставка", 0, 0, 98, 50, Color.DarkOrange, Color.Black, 9F);
			NextUstBtn = NewLabel(TestUstPnl, "▼ Уставка", 100, 0, 98, 50, Color.DarkOrange, Color.Black, 9F);
			PrevUstBtn.Visible = NextUstBtn.Visible = false;

			MnemoToolPanel = NewLabel(this, "Стрелки - сдвиг элемента, Ввод - следующий элемент, Ins - добавить элемент, Del - удалить элемент, Esc - сохранить и выйти", 0, H - 50, W, 50, Color.LightYellow, Color.Black, 10F);
			MnemoToolPanel.Visible = false;
			ErrorLog = NewLog(true);
			EventLog = NewLog(true);
			ErrList = NewLog(true);
			ErrList.Bounds = new Rectangle(W / 2, 80, W / 2 - 10, 240);
			ErrListLabel = NewLabel(this, "Ошибки оборудования", W / 2, 56, W / 2 - 10, 24, Color.SteelBlue, Color.White, 10F);
			ErrListLabel.Visible = false;
			PeriferalTestTree = new TreeView();
			PeriferalTestTree.Font = new Font("Tahoma", 11F, FontStyle.Regular);
			PeriferalTestTree.Visible = false;
			PeriferalTestTree.TabStop = false;
			PeriferalTestTree.HideSelection = false; // клавиши идут через окно, фокуса у дерева нет
			Controls.Add(PeriferalTestTree);

			UITimer = new Timer();
			UITimer.Interval = 500;
			UITimer.Tick += new System.EventHandler(UITimer_Tick);
			ResumeLayout(false);
		}
	}
}
