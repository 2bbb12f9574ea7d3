// The menu's jobs on the shipped default project: each test starts the
// recorder on a copy of 001_SELVETIX/Projects/Default project in a folder of the test, works the panel
// with keys through MainForm.KeyPressed (modal dialogs answered from a UI timer, as in MenuTests), and
// where the job changes the configuration, restarts the recorder on the same folder and finds the change.
// The project's I/O module answers on the internal bus (stubs/peers/io_module.py). Run with tests/env.sh under Xvfb.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MenuVALMETRA;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;
using static DialogKeys;

[Collection("Recorder")]
public class MenuJobsTests : IDisposable
{
	static MainForm form;
	static DeviceVariables Device { get { return form.Device; } }
	string dir = Path.Combine(Path.GetTempPath(), "jobs" + Guid.NewGuid().ToString("N"));
	string[] paths = { Constants_Enums.StorageDir, Constants_Enums.ProjectsStorage, Constants_Enums.PrjDir, Constants_Enums.COMin };
	Peers bus = new Peers();
	Thread ui;

	public MenuJobsTests()
	{
		string shipped = Path.Combine(Peers.Root, "001_SELVETIX", "Projects", Constants_Enums.DefaultPrjName);
		foreach (string f in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
		{
			string to = dir + "/Projects/" + Constants_Enums.DefaultPrjName + f.Substring(shipped.Length);
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		Constants_Enums.StorageDir = dir;
		Constants_Enums.ProjectsStorage = dir + "\\Projects";
		Constants_Enums.PrjDir = dir + "\\Projects\\";
		bus.Start("io_module.py", "2", "37", "12.5", "48", "--", "3", "79");
		Constants_Enums.COMin = bus.A;
		Start();
	}

	void Start()
	{
		ManualResetEvent ready = new ManualResetEvent(false);
		ui = new Thread(() =>
		{
			form = new MainForm();
			form.Show();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += AnswerDialog;
			timer.Start();
			ready.Set();
			Application.Run(form);
		});
		ui.SetApartmentState(ApartmentState.STA);
		ui.IsBackground = true;
		ui.Start();
		ready.WaitOne();
	}

	void Stop()
	{
		Threads.StopWatchDog();
		Threads.StopThreads();
		foreach (COM_port p in new[] { Device.COM, Device.oCOM, Device.COM3 }) if (p != null) p.Close();
		form.Invoke(new MethodInvoker(form.Close));
		ui.Join(10000);
		MainForm.MForm = null;
	}

	// The recorder is stopped and started again on the same folders, as after a power cut.
	void Restart()
	{
		Stop();
		Start();
	}

	public void Dispose()
	{
		Stop();
		Constants_Enums.StorageDir = paths[0];
		Constants_Enums.ProjectsStorage = paths[1];
		Constants_Enums.PrjDir = paths[2];
		Constants_Enums.COMin = paths[3];
		bus.Dispose();
		Directory.Delete(dir, true);
	}

	static readonly object[] Clear = Enumerable.Repeat((object)Keys.Back, 20).ToArray();

	[Fact]
	public void ViewDataShowsTheChosenScreenAndTheKeysSwitchScreens()
	{
		OnUi(() =>
		{
			Assert.Equal("Экран 1", Device.SelectedScreen().Name);
			Go("Просмотр данных");
			Assert.Equal("Экран 1", Focused().GetItem(0).GetValStr());
			Go("Экран: ", "Экран 2");
			Assert.Equal("Экран 2", Focused().GetItem(0).GetValStr());
			Go("Данные: ", "Текущие");
			Assert.Equal("Текущие", Focused().GetItem(1).GetValStr());
			Leave();
			Assert.False(form.MenuMode);
			Assert.Equal(1, Device.ActiveScreen);
			Assert.True(form.TablePerfF.Visible);
			Assert.False(form.GraphikF.Visible);
			for (int i = 0; i < 50 && Device.ActiveScreen == 1; i++) { Press(Keys.Right); Thread.Sleep(100); }  // once the screen is drawn
			Assert.Equal(0, Device.ActiveScreen);
			Assert.True(form.GraphikF.Visible);
		});
	}

	[Fact]
	public void ModuleAndChannelShowTheProjectAndKeepTheirChanges()
	{
		OnUi(() =>
		{
			PeriferalsClass per = (PeriferalsClass)Device.Periferals[0];
			Go("Настройка прибора", "Периферийные устройства", "Список устройств", per.Name);
			Assert.Equal("2", Value("Адрес : "));
			Assert.Equal("[37]", Value("Тип : "));
			Answer(Clear); Answer("Boiler", Keys.F9);
			Go("Имя : ", "Каналы", ((NamesClass)per.Channal[1]).Name);
			Answer(Clear); Answer("Pressure", Keys.F9);
			Go("Имя : ");
			Leave();
		});
		Restart();
		PeriferalsClass stored = (PeriferalsClass)Device.Periferals[0];
		Assert.Equal("Boiler", stored.Name);
		Assert.Equal("Pressure", ((NamesClass)stored.Channal[1]).Name);
	}

	// The Modbus channels of one device copied onto another replace its channels, also after a restart.
	[Fact]
	public void ChannelsCopiedOntoAnotherDeviceAreKept()
	{
		OnUi(() =>
		{
			PeriferalsClass from = Device.AddPeriferal("Source"), to = Device.AddPeriferal("Target");
			from.Type = to.Type = 0;
			from.ExternalDevice = to.ExternalDevice = true;
			from.AddChannal("4").MdAddr = 1283;
			from.AddChannal("4").MdAddr = 1284;
			to.AddChannal("4").MdAddr = 7;
			Assert.True(Device.SaveProject(Device.PrjName, true, false));
			Answer(Keys.Return);                                            // "copy?"
			Go("Настройка прибора", "Периферийные устройства", "Список устройств", "Source", "Копировать ", "Target");
			Leave();
		});
		Restart();
		PeriferalsClass stored = Device.Periferals.Cast<PeriferalsClass>().Single(p => p.Name == "Target");
		Assert.Equal(new ushort[] { 1283, 1284 }, stored.Channal.Cast<PeriferalsClass.Channal_class>().Select(c => c.MdAddr));
	}

	// A pen shows its formula and the module's value; a unit picked from the list and a name typed
	// on the keyboard are stored on leaving the panel.
	[Fact]
	public void PenShowsItsValueAndKeepsAPickedUnitAndATypedName()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "Перья", ((PenClass)Device.Pen[0]).Name);
			Assert.Equal("D1", Value("Расчёт: "));
			for (int i = 0; i < 100 && ((PenClass)Device.Pen[0]).cValue != 12.5; i++) Thread.Sleep(50);
			Assert.Equal(12.5, double.Parse(Value("Текущее значение : "), System.Globalization.CultureInfo.InvariantCulture));
			Answer(Clear); Answer("Flow", Keys.F9);
			Go("Имя: ", "Единицы измерения", "Из списка   ", "кПа");
			Leave();
		});
		Restart();
		Assert.Equal("Flow", ((PenClass)Device.Pen[0]).Name);
		Assert.Equal("кПа", ((PenClass)Device.Pen[0]).Get_RazmStr());
	}

	[Fact]
	public void ScreenTypePickedFromTheListIsKept()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "Экраны", ((ScreenClass)Device.Screen[0]).Name);
			Assert.Equal("Графики", Value("Тип экрана: "));
			Go("Тип экрана: ", "Мнемосхема");
			Assert.Equal(2, ((ScreenClass)Device.Screen[0]).Get_Type());
			Leave();
		});
		Restart();
		Assert.Equal(2, ((ScreenClass)Device.Screen[0]).Get_Type());
	}

	// The mnemo editor: a value field over a pen and a lamp over an event added, the field moved, the
	// lamp deleted, Esc saves.
	[Fact]
	public void MnemoElementsAddedMovedAndDeletedWithTheKeysAreKept()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "Экраны", ((ScreenClass)Device.Screen[0]).Name);
			Go("Тип экрана: ", "Мнемосхема");
			Go("Мнемосхема");
			Press(Keys.Insert); Pick("Цифровое поле"); Pick(((PenClass)Device.Pen[0]).Name);
			Press(Keys.Insert); Pick("Лампа"); Pick(((EventClass)Device.Event[0]).Name);
			Press(Keys.Return);                                             // the field
			for (int i = 0; i < 5; i++) { Press(Keys.Right); Press(Keys.Down); }
			Press(Keys.Return);
			Press(Keys.Delete);                                             // the lamp
			Press(Keys.Escape);
			Leave();
		});
		Restart();
		ScreenClass.MnemoClass.PlotElementClass el = (ScreenClass.MnemoClass.PlotElementClass)((ScreenClass)Device.Screen[0]).Mnemo.ElementsArray.Cast<object>().Single();
		Assert.Equal(Registrator_RMT59_V2.Visual_components.ComponentType.DigitalField, el.Component.Type);
		Assert.Equal(new System.Drawing.Point(30, 30), el.Component.Location);
		Assert.Same(Device.Pen[0], el.AssociatedPen);
	}

	// The shared list picker (not modal) takes the keys from its first paint.
	static void Pick(string name)
	{
		Menu.UniSelMenuForm sel = form.UniSelForm;
		for (int i = 0; i < 50 && !sel.Visible; i++) { Application.DoEvents(); Thread.Sleep(20); }
		sel.Refresh();
		for (int i = 0; i < 60 && ((NamesClass)sel.pList[sel.CurrPunkt - 1]).Name != name; i++) Raise(sel, "OnKeyDown", new KeyEventArgs(Keys.Down));
		Raise(sel, "OnKeyDown", new KeyEventArgs(Keys.Return));
		Application.DoEvents();
	}

	// The relay and analog-output lists hold those channels of the modules (added to the project first).
	[Fact]
	public void RelayAndAnalogOutputSettingsAreKept()
	{
		PeriferalsClass per = (PeriferalsClass)Device.Periferals[0];
		per.AddChannal("2");
		per.AddChannal("3");
		Assert.True(per.SaveSettings(true));
		Restart();
		OnUi(() =>
		{
			per = (PeriferalsClass)Device.Periferals[0];
			Go("Настройка прибора", "Реле", ((NamesClass)per.Channal[2]).Name);
			Assert.Equal("0", Value("Расчёт: "));
			Answer(Clear); Answer("1", Keys.F9);
			Go("Расчёт: ", "Мажоритарная логика: ", Constants_Enums.MajorType[1]);
			Press(Keys.Escape); Press(Keys.Escape);                        // back to the setup panel
			Go("Аналоговые выходы", ((NamesClass)per.Channal[3]).Name);
			Answer(Clear); Answer("50", Keys.F9);
			Go("Верхняя граница: ");
			Leave();
		});
		Restart();
		per = (PeriferalsClass)Device.Periferals[0];
		PeriferalsClass.Channal_class relay = (PeriferalsClass.Channal_class)per.Channal[2];
		Assert.Equal("1", relay.Get_Calc());
		Assert.Equal(Constants_Enums.MajorType[1], relay.Get_sMajor());
		Assert.Equal("50", ((PeriferalsClass.Channal_class)per.Channal[3]).Get_SdPH());
	}

	// A PID module (type 79, at address 3 of the bus) added to the project: the settings of its second
	// regulator are kept.
	[Fact]
	public void PidSettingsAreKept()
	{
		PeriferalsClass per = Device.AddPeriferal("ПИД");
		per.Address = 3;
		per.Type = 79;
		OnUi(() =>
		{
			Go("Настройка прибора", "ПИД-регуляторы", per.Name, "ПИД 2", "Источник данных: ", Constants_Enums.ChanPIDSrc[2]);
			Answer(Clear); Answer("42", Keys.F9);
			Go("Уставка: ", "Направление работы: ", Constants_Enums.ChanPIDrGHC[1]);
			Leave();
		});
		Restart();
		PeriferalsClass.PIDreg_class pid = (PeriferalsClass.PIDreg_class)((PeriferalsClass)Device.Periferals[1]).PIDs[1];
		Assert.Equal(Constants_Enums.ChanPIDSrc[2], pid.Get_SSrrG());
		Assert.Equal(42, pid.rGSt);
		Assert.Equal(1, pid.rGHC);
	}

	[Fact]
	public void DeviceSettingsShowTheProjectAndKeepAPickedStartScreen()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "Настройки прибора");
			Assert.Equal(Device.DeviceName, Value("Имя прибора: "));
			Assert.Equal("1", Value("Сетевой адрес: "));
			Assert.Equal("Экран 1", Value("Стартовый экран: "));
			Go("Стартовый экран: ", "Экран 2");
			Leave();
		});
		Restart();
		Assert.Equal(1, Device.StartScreen);
		Assert.Equal("Экран 2", Device.SelectedScreen().Name);
	}

	// The Ethernet panel applies the port to the adapter; the project keeps it from the next save.
	[Fact]
	public void EthernetPortTypedOnTheKeyboardReachesTheAdapterAndIsSaved()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "Настройки Ethernet");
			Assert.Equal("502", Value("Порт TCP: "));
			Assert.Equal("192.0.2.2", Value("IP-адрес: "));
			Answer(Clear); Answer("5020", Keys.F9);
			Go("Порт TCP: ");
			Answer(Keys.Return);                                            // "updated"
			Leave();
		});
		Assert.Equal(5020, Device.NetAdapter.Port);
		Assert.True(Device.SaveProject(Device.PrjName, false, false));
		Restart();
		Assert.Equal(5020, Device.NetAdapter.Port);
	}

	// The project's one event is the built-in alarm: its name is fixed, its formula is not.
	[Fact]
	public void AlarmEventFormulaIsKept()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "События", ((EventClass)Device.Event[0]).Name);
			Assert.False(Focused().GetItem(0).Active);
			Assert.Equal("0", Value("Расчёт: "));
			Answer(Clear); Answer("1", Keys.F9);
			Go("Расчёт: ");
			Leave();
		});
		Restart();
		Assert.Equal("1", ((EventClass)Device.Event[0]).Calc);
	}

	[Fact]
	public void ReportAddedAndNamedIsKept()
	{
		OnUi(() =>
		{
			Go("Архив", "Отчёты", "Добавить");
			Go(((ReportClass)Device.Report[0]).Name);
			Answer(Clear); Answer("Shift", Keys.F9);
			Go("Имя: ");
			Leave();
		});
		Restart();
		Assert.Equal("Shift", ((ReportClass)Device.Report[0]).Name);
	}

	[Fact]
	public void UserNameIsKept()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "Пользователи", ((NamesClass)form.AccessC.User[0]).Name);
			Answer(Clear); Answer("Chief", Keys.F9);
			Go("Имя: ");
			Leave();
		});
		Restart();
		Assert.Equal("Chief", ((NamesClass)form.AccessC.User[0]).Name);
	}

	static void Go(params string[] names)
	{
		foreach (string name in names)
		{
			for (int i = 0; i < 60 && Focused().SelectedItem.Name != name; i++) Press(Keys.Down);
			Assert.Equal(name, Focused().SelectedItem.Name);
			Press(Keys.Return);
		}
	}

	// The value the focused panel shows beside the item.
	static string Value(string name)
	{
		SubMenuPanel p = Focused();
		for (int i = 0; i < p.ItemsCount; i++)
			if (p.GetItem(i).Name == name) return p.GetItem(i).GetValStr();
		throw new ArgumentException(name);
	}

	// Esc up to the main panel (each panel's exit code runs), then out of the menu.
	static void Leave()
	{
		while (Focused() != form.NewMenu.menu.BaseNode) Press(Keys.Escape);
		Press(Keys.Escape);
	}

	// Each test runs on the form's thread, at the top panel of the menu, as the administrator.
	static void OnUi(MethodInvoker test)
	{
		form.Invoke((MethodInvoker)delegate
		{
			for (int i = 0; i < 100 && !form.MenuMode; i++)
			{
				Press(Keys.Return);
				Thread.Sleep(50);
			}
			form.AccessC.CurrentUserID = 0;
			form.NewMenu.menu.ReDraw();
			steps.Clear();
			test();
		});
	}
}
