using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SELVETIX.Variables;

namespace SELVETIX
{
	/// <summary>
	/// Главное окно регистратора и его запуск. Все части программы обращаются к нему через
	/// MForm: прибор (Device), пользователи (AccessC), меню (NewMenu), общие окна, формы экранов,
	/// строка состояния, панель управления и журналы.
	/// </summary>
	public partial class MainForm : Form
	{
		public static MainForm MForm;
		/// <summary>
		/// Версия и дата выпуска (обновление с флэшки сравнивает с ними); байты версии и даты
		/// идут в регистры 0x404-0x407.
		/// </summary>
		public static string ReleaseVersion = "1.0.0";
		public static string ReleaseDate = "31.01.2006";
		public static byte RV1 = 1, RV2 = 0, DV = 31, MV = 1, YV = 6;

		public DeviceVariables Device;
		public Identify_User_class AccessC;
		public RMTMenu.RMT_Menu NewMenu;
		public StartDemoForm StartForm;
		public MessageForm Message;
		public Menu.InfoForm InfoBox;
		public Menu.UniSelMenuForm UniSelForm;
		public Menu.VirtualKeyboard.VirtualKeyboardFullForm Keyboard;
		public Chart.GraphikForm GraphikF;
		public Chart.GistogrammForm GistF;
		public Chart.TableForm TableF;
		public Chart.TablePerfForm TablePerfF;
		public Chart.DiskretForm DiskretF;
		public MnemoScreenForm MnemoF;

		/// <summary>
		/// Обработчик клавиш открытого окна меню; окно ставит его и снимает (null).
		/// </summary>
		public OnKeyPressed OnValmetraMenuKeyPressed;
		public bool MenuMode;
		public bool PSpeedEnabled;
		/// <summary>
		/// Таймер окна обслуживает флаги прибора, пока он установлен (Reboot снимает).
		/// </summary>
		public bool TimerEnableFlag;
		/// <summary>
		/// Пункты панели управления экрана: ShowScreen считает их (4, с лентой 6, плюс каналы).
		/// </summary>
		public int ChCount, CountPunkts, CurrPunkt;

		[STAThread]
		public static void Main()
		{
			// Как на приборе: рабочие потоки меняют элементы окна сами.
			Control.CheckForIllegalCrossThreadCalls = false;
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Запуск в порядке, которого требуют вызываемые классы: заставка с журналом загрузки,
		/// прибор (порты), пользователи, общие окна, меню, формы экранов, последний проект,
		/// рабочие потоки и сторожевой таймер. Стартовый экран показывается при показе окна.
		/// </summary>
		public MainForm()
		{
			MForm = this;
			InitializeComponent();
			Constants_Enums.ErrorEvent += new VarERROREventHandler(OnErrorEvent);
			Constants_Enums.EVENTEvent += new VarEVENTEventHandler(OnEVENTEvent);

			StartForm = new StartDemoForm();
			StartForm.StartPosition = FormStartPosition.Manual;
			StartForm.Show(Constants_Enums.ScrXres, Constants_Enums.ScrYres, "PMT 59", "Регистратор многоканальный технологический ( PMT 59 )");
			Application.DoEvents();
			StartForm.LoadLogAdd("Версия " + ReleaseVersion + " от " + ReleaseDate);
			Device = new DeviceVariables(false);
			Threads.Device = Device;

			StartForm.LoadLogAdd("Загрузка пользователей...");
			LoadUsers();
			UniSelForm = new Menu.UniSelMenuForm();
			Message = new MessageForm();
			Keyboard = new Menu.VirtualKeyboard.VirtualKeyboardFullForm();
			InfoBox = new Menu.InfoForm();
			StartForm.LoadLogAdd("Загрузка меню...");
			NewMenu = new RMTMenu.RMT_Menu();
			GraphikF = new Chart.GraphikForm();
			GistF = new Chart.GistogrammForm();
			TableF = new Chart.TableForm();
			TablePerfF = new Chart.TablePerfForm();
			DiskretF = new Chart.DiskretForm();
			MnemoF = new MnemoScreenForm();
			foreach (Form f in new Form[] { GraphikF, GistF, TableF, TablePerfF, DiskretF, MnemoF })
			{
				// Формы экранов - окна поверх главного; клавиши с них идут сюда же.
				f.StartPosition = FormStartPosition.Manual;
				f.ShowInTaskbar = false;
				f.Owner = this;
				f.KeyPreview = true;
				f.KeyDown += new KeyEventHandler(ScreenForm_KeyDown);
				f.KeyUp += new KeyEventHandler(ScreenForm_KeyUp);
			}
			foreach (Form f in new Form[] { UniSelForm, Message, Keyboard, InfoBox })
			{
				f.StartPosition = FormStartPosition.Manual;
				f.VisibleChanged += new EventHandler(DialogHidden);
			}

			string prj = Constants_Enums.DefaultPrjName;
			string last = Constants_Enums.ProjectsStorage + "\\LastProjName.rmt";
			if (File.Exists(last))
			{
				using (StreamReader sr = new StreamReader(last))
				{
					string s = sr.ReadLine();
					if (!String.IsNullOrEmpty(s)) prj = s.Trim();
				}
			}
			StartForm.LoadLogAdd("Загрузка конфигурации '" + prj + "'...");
			if (!Device.LoadProject(prj, false))
				StartForm.LoadLogAdd(Constants_Enums.ProjectLoadErrText);
			DevNameLbl.Text = Device.DeviceName + " : " + Device.PrjName;

			StartForm.LoadLogAdd("Запуск потоков...");
			Threads.StartThreads();
			Threads.StartWatchDog();
			Device.KeyWasPressed(); // заставка отсчитывает время ожидания от запуска
			StartForm.LoadLogAdd("Запуск завершён.");
			this.Shown += new EventHandler(MainForm_Shown);
		}

		/// <summary>
		/// Пользователи из ProjectsStorage\Users\&lt;индекс&gt;\User.rmt, после администратора по
		/// умолчанию (индекс 0), которого заменяет только его сохранённая запись.
		/// </summary>
		void LoadUsers()
		{
			AccessC = new Identify_User_class();
			string dir = Constants_Enums.ProjectsStorage + "\\Users";
			if (!Directory.Exists(dir)) return;
			SortedList<int, Identify_User_class.UserClass> users = new SortedList<int, Identify_User_class.UserClass>();
			foreach (string d in Directory.GetDirectories(dir))
			{
				int idx;
				if (!Int32.TryParse(Path.GetFileName(d), out idx) || users.ContainsKey(idx)) continue;
				Identify_User_class.UserClass user = new Identify_User_class.UserClass("", "");
				user.Index = idx;
				if (user.LoadSettings()) users.Add(idx, user);
			}
			// Администратор (индекс 0) остаётся, если его настройки не сохранены
			if (users.ContainsKey(0)) AccessC.User.Clear();
			foreach (Identify_User_class.UserClass user in users.Values) AccessC.User.Add(user);
			AccessC.User.TrimToSize();
		}

		void MainForm_Shown(object sender, EventArgs e)
		{
			StartForm.Disable();
			Device.ShowScreen();
			TimerEnableFlag = true;
			UITimer.Enabled = true;
		}

		/// <summary>
		/// Закрытый или скрытый диалог отдаёт фокус окну под ним: верхнему открытому диалогу,
		/// иначе последнему показанному окну или главному окну. Без оконного менеджера X сам
		/// фокус не возвращает, и клавиши уходили бы скрытому окну.
		/// </summary>
		public void DialogHidden(object sender, EventArgs e)
		{
			if (((Form)sender).Visible) return;
			Form next = this;
			foreach (Form f in Application.OpenForms)
				if (f != sender && f.Visible && (f.Modal || !next.Modal)) next = f;
			next.Focus();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Закрытое окно больше не получает оповещений журналов.
			Constants_Enums.ErrorEvent -= new VarERROREventHandler(OnErrorEvent);
			Constants_Enums.EVENTEvent -= new VarEVENTEventHandler(OnEVENTEvent);
			base.OnFormClosed(e);
		}

		#region Журналы и порты
		/// <summary>
		/// Строка журнала со своим цветом (код ErrorEventArgs/EVENTEventArgs).
		/// </summary>
		class LogItem
		{
			public string Text;
			public Color Color;
			public LogItem(string Text, Color Color)
			{
				this.Text = global::Menu.Time.GetDateTime().ToString("dd.MM.yyyy HH:mm:ss") + "  " + Text;
				this.Color = Color;
			}
			public override string ToString()
			{
				return Text;
			}
		}

		void OnErrorEvent(object sender, ErrorEventArgs e)
		{
			AddLog(ErrorLog, new LogItem(e.ErrorParcel, e.color));
			if (e.ErrorType == (int)Constants_Enums.e_MSGTypes.Critical) AddLog(ErrList, new LogItem(e.ErrorParcel, e.color));
		}

		void OnEVENTEvent(object sender, EVENTEventArgs e)
		{
			AddLog(EventLog, new LogItem(e.EVENTParcel, e.color));
		}

		void AddLog(ListBox log, LogItem item)
		{
			if (log.IsHandleCreated && log.InvokeRequired)
			{
				log.BeginInvoke(new MethodInvoker(delegate { AddLog(log, item); }));
				return;
			}
			log.Items.Insert(0, item);
			if (log.Items.Count > 1000) log.Items.RemoveAt(1000);
		}

		void Log_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0) return;
			ListBox log = (ListBox)sender;
			LogItem item = (LogItem)log.Items[e.Index];
			e.DrawBackground();
			using (Brush b = new SolidBrush((e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : item.Color))
				e.Graphics.DrawString(item.Text, e.Font, b, e.Bounds.X, e.Bounds.Y);
		}

		/// <summary>
		/// Ошибки портов (в тексте - имя порта) идут в журнал ошибок.
		/// </summary>
		public void OnCOMPortExchangeError(object sender, PortErrorEventArgs e)
		{
			Constants_Enums.SetErrorEvent(sender, new ErrorEventArgs("Ошибка СОМ-порта (" + e.ErrorCode + "): " + e.ErrorParcel, 0));
		}

		/// <summary>
		/// Сигналы портов и посылки платы (COM3) идут в журнал событий.
		/// </summary>
		public void COM_InputEvent(object sender, PortInputEventArgs e)
		{
			string parcel = e.Signal == InputSignals.RX ? ((COM_port)sender).ReceiveSimple() : "";
			Constants_Enums.SetEVENTEvent(sender, new EVENTEventArgs("СОМ-порт: " + e.Signal + (e.State ? " вкл. " : " выкл. ") + parcel, 0));
		}
		#endregion

		#region Таймер окна
		/// <summary>
		/// Выполняет в потоке окна то, что рабочие потоки и внешний порт отмечают флагами.
		/// </summary>
		void UITimer_Tick(object sender, EventArgs e)
		{
			if (!TimerEnableFlag) return;
			try
			{
				if (Device.NeedToSaveParameters)
				{
					Device.NeedToSaveParameters = false;
					Device.SaveProject(Device.PrjName, true, false);
				}
				if (Device.DeviceName_New || Device.PrjName_New)
				{
					Device.DeviceName_New = false;
					Device.PrjName_New = false;
					DevNameLbl.Text = Device.DeviceName + " : " + Device.PrjName;
				}
				bool onScreen = !MenuMode && OnValmetraMenuKeyPressed == null;
				if (Device.NeedToScreenRedrawByCOMPort || Device.TypeOfScreenData_new)
				{
					if (onScreen && Device.HideScreen())
					{
						Device.NeedToScreenRedrawByCOMPort = false;
						Device.TypeOfScreenData_new = false;
						Device.ShowScreen();
					}
				}
				else if (onScreen && Device.ScreenScroll != 0 && Device.TypeOfScreenData == 0 && !Device.PenUstValEmul
					&& Device.Now_Time >= Device.NextScreenSwitchTime)
				{
					SwitchScreen(1);
				}
				ClockLbl.Text = Device.Now_Time.ToString("dd.MM.yyyy HH:mm:ss");
				RecLbl.Visible = Device.NeedToButtonSave;
				ScreenClass scr = Device.SelectedScreen();
				for (int i = 0; i < ChBtn.Length; i++)
					if (scr != null && i < ChCount && i < scr.Pen.Count) ChBtn[i].BackColor = ((PenClass)scr.Pen[i]).Get_Color();
				if (PeriferalTestTree.Visible) PeriferalTestTreeRefresh();
			}
			catch (Exception ex)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка обслуживания окна: " + ex.Message, 0));
			}
		}
		#endregion

		/// <summary>
		/// Снимок экрана в StorageDir\Screenshots.
		/// </summary>
		public void BitmapSave(bool WithDialogs)
		{
			try
			{
				string dir = Constants_Enums.StorageDir + "\\Screenshots";
				if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
				string file = dir + "\\" + Device.Now_Time.ToString("yyyyMMdd_HHmmss") + ".bmp";
				if (ImageEditor.BitmapFile.SaveToFile(this, file, 24, Constants_Enums.ScrXres, Constants_Enums.ScrYres, WithDialogs))
					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Снимок экрана: " + file, 0));
			}
			catch (Exception ex)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохранения снимка экрана: " + ex.Message, 0));
			}
		}

		#region Тест устройств ввода/вывода
		/// <summary>
		/// Дерево модулей и их каналов; значения каналов обновляет таймер окна.
		/// </summary>
		public void PeriferalTestTreeLoad()
		{
			PeriferalTestTree.BeginUpdate();
			PeriferalTestTree.Nodes.Clear();
			lock (Device.Periferals.SyncRoot)
			{
				foreach (PeriferalsClass p in Device.Periferals)
				{
					TreeNode node = PeriferalTestTree.Nodes.Add(p.Name + " [" + p.Get_Address() + "] " + p.Get_TypeS());
					foreach (PeriferalsClass.Channal_class ch in p.Channal)
						node.Nodes.Add(new TreeNode(ChannalText(ch)) { Tag = ch });
				}
			}
			PeriferalTestTree.EndUpdate();
			if (PeriferalTestTree.Nodes.Count > 0) PeriferalTestTree.SelectedNode = PeriferalTestTree.Nodes[0];
		}

		string ChannalText(PeriferalsClass.Channal_class ch)
		{
			return ch.Name + " : " + ch.Val() + " " + ch.GetError();
		}

		void PeriferalTestTreeRefresh()
		{
			foreach (TreeNode node in PeriferalTestTree.Nodes)
				foreach (TreeNode chn in node.Nodes)
				{
					string s = ChannalText((PeriferalsClass.Channal_class)chn.Tag);
					if (chn.Text != s) chn.Text = s;
				}
		}

		public void OnPeriferalTestTreeKeyDown(KeyEventArgs e)
		{
			TreeNode node = PeriferalTestTree.SelectedNode;
			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
			{
				CloseMenuView(PeriferalTestTree);
				return;
			}
			if (node == null) return;
			if (e.KeyCode == Keys.Up && node.PrevVisibleNode != null) PeriferalTestTree.SelectedNode = node.PrevVisibleNode;
			if (e.KeyCode == Keys.Down && node.NextVisibleNode != null) PeriferalTestTree.SelectedNode = node.NextVisibleNode;
			if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Return) node.Expand();
			if (e.KeyCode == Keys.Left) node.Collapse();
			if (e.KeyCode == Keys.Snapshot) BitmapSave(true);
		}
		#endregion

		public void OnErrorLogKeyDown(KeyEventArgs e)
		{
			LogKeyDown(ErrorLog, e);
		}

		public void OnEventLogKeyDown(KeyEventArgs e)
		{
			LogKeyDown(EventLog, e);
		}

		void LogKeyDown(ListBox log, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
			{
				CloseMenuView(log);
				return;
			}
			if (e.KeyCode == Keys.Up && log.SelectedIndex > 0) log.SelectedIndex--;
			if (e.KeyCode == Keys.Down && log.SelectedIndex < log.Items.Count - 1) log.SelectedIndex++;
			if (e.KeyCode == Keys.Snapshot) BitmapSave(true);
		}

		/// <summary>
		/// Закрывает окно, открытое из меню поверх него, и возвращает клавиши меню.
		/// </summary>
		void CloseMenuView(Control view)
		{
			view.Visible = false;
			OnValmetraMenuKeyPressed = null;
			ModeNameLbl.Text = AccessC.CurrentUser != null ? "Главное меню ( " + AccessC.CurrentUser.Name + " )" : "Главное меню";
			Application.DoEvents();
			NewMenu.menu.ReDraw();
		}
	}
}
