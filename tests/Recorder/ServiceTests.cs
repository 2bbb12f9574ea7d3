// The menu's service part on a running main form: date and time (through the coredll stand-in's
// clock), the time-span dialog, the journals, the service tests, math channels, archive search and
// archive management, and the update mode. Keys go through MainForm.KeyPressed; modal dialogs get
// their keys from a UI timer, and the texts they showed are kept. The USB stick is a folder of the
// test. Run with tests/env.sh under Xvfb like the recorder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MenuVALMETRA;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;

// The main form as Main builds it, its message loop on its own thread, the USB stick in a temp folder.
public class RecorderUi : IDisposable
{
	public MainForm Form;
	public Thread Ui;
	public readonly string Usb = Path.Combine(Path.GetTempPath(), "usb" + Guid.NewGuid().ToString("N"));
	readonly string[] paths = { Constants_Enums.USBStorageDir, Constants_Enums.UpdateDir, Constants_Enums.UpdateFile };
	readonly Queue<object> steps = new Queue<object>();
	public readonly List<string> Seen = new List<string>();
	int idle;

	public RecorderUi()
	{
		Directory.CreateDirectory(Usb);
		Constants_Enums.USBStorageDir = Usb;
		Constants_Enums.UpdateDir = Usb + "\\Update";
		Constants_Enums.UpdateFile = Usb + "\\Update\\Update.rmt";
		ManualResetEvent ready = new ManualResetEvent(false);
		Ui = new Thread(() =>
		{
			Control.CheckForIllegalCrossThreadCalls = false;
			Form = new MainForm();
			Form.Show();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += AnswerDialog;
			timer.Start();
			ready.Set();
			Application.Run(Form);
		});
		Ui.SetApartmentState(ApartmentState.STA);
		Ui.IsBackground = true;
		Ui.Start();
		ready.WaitOne();
	}

	public void Dispose()
	{
		Threads.StopWatchDog();
		Threads.StopThreads();
		if (Ui.IsAlive) Form.Invoke(new MethodInvoker(Form.Close));
		Ui.Join(10000);
		MainForm.MForm = null;
		Constants_Enums.USBStorageDir = paths[0];
		Constants_Enums.UpdateDir = paths[1];
		Constants_Enums.UpdateFile = paths[2];
		Directory.Delete(Usb, true);
	}

	// Runs on the form's thread, from the top panel of the menu, as the administrator.
	public void OnUi(MethodInvoker test)
	{
		Form.Invoke((MethodInvoker)delegate
		{
			Form.OnValmetraMenuKeyPressed = null;
			for (int i = 0; i < 100 && !Form.MenuMode; i++)
			{
				Press(Keys.Return);
				Thread.Sleep(50);
			}
			while (Focused() != Form.NewMenu.menu.BaseNode) Press(Keys.Left);
			Form.AccessC.CurrentUserID = 0;
			Form.NewMenu.menu.ReDraw();
			steps.Clear();
			Seen.Clear();
			test();
		});
	}

	public SubMenuPanel Focused()
	{
		SubMenuPanel p = Form.NewMenu.menu.BaseNode;
		while (!p.Focused && p.SelectedItem != null && p.SelectedItem.NextPanel != null) p = p.SelectedItem.NextPanel;
		return p;
	}

	// Selects each named item in turn and presses Enter on it.
	public MenuItemClass Open(params string[] names)
	{
		MenuItemClass item = null;
		foreach (string name in names)
		{
			for (int i = 0; i < 40 && Focused().SelectedItem.Name != name; i++) Press(Keys.Down);
			item = Focused().SelectedItem;
			Assert.Equal(name, item.Name);
			Press(Keys.Return);
		}
		return item;
	}

	public void Press(params Keys[] keys)
	{
		foreach (Keys k in keys)
		{
			Form.KeyPressed(new KeyEventArgs(k));
			Application.DoEvents();
		}
	}

	// The next modal dialogs get these steps, one per timer tick: text is typed, keys are pressed.
	public void Answer(params object[] input)
	{
		foreach (object step in input) steps.Enqueue(step);
	}

	// A dialog nobody answers is closed with Esc after a second, so a test fails instead of hanging.
	void AnswerDialog(object sender, EventArgs e)
	{
		Form dialog = null;
		foreach (Form f in Application.OpenForms)
			if (f.Modal && f.Visible) dialog = f;
		if (dialog == null) return;
		string text = String.Join(" ", Texts(dialog).ToArray());
		if (Seen.Count == 0 || Seen[Seen.Count - 1] != text) Seen.Add(text);
		if (steps.Count == 0)
		{
			if (++idle > 20) Raise(dialog, "OnKeyDown", new KeyEventArgs(Keys.Escape));
			return;
		}
		idle = 0;
		object step = steps.Dequeue();
		if (step is string)
			foreach (char c in (string)step) Raise(dialog, "OnKeyPress", new KeyPressEventArgs(c));
		else
			Raise(dialog, "OnKeyDown", new KeyEventArgs((Keys)step));
	}

	static IEnumerable<string> Texts(Control c)
	{
		foreach (Control child in c.Controls)
		{
			if (child.Visible && child.Text.Length > 0) yield return child.Text;
			foreach (string s in Texts(child)) yield return s;
		}
	}

	static void Raise(Form f, string method, EventArgs e)
	{
		typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { e });
	}
}

[Collection("Recorder")]
public class ServiceTests : IClassFixture<RecorderUi>
{
	readonly RecorderUi r;
	readonly MainForm form;

	public ServiceTests(RecorderUi r)
	{
		this.r = r;
		form = r.Form;
	}

	[Fact]
	public void DateAndTimeSetThroughTheDeviceClockAreShown()
	{
		string clock = Path.Combine(Environment.GetEnvironmentVariable("TMPDIR") ?? "/tmp", "coredll-clock");
		string saved = File.Exists(clock) ? File.ReadAllText(clock) : null;
		int year = DateTime.Now.Year;
		try
		{
			r.OnUi(() =>
			{
				r.Answer(Keys.Right, Keys.Right, Keys.Up, Keys.Return);   // day, month, year + 1
				r.Open("Дата и время");
				Assert.Equal(year + 1, Menu.Time.GetDateTime().Year);
				Assert.Equal(year + 1, form.Device.Now_Time.Year);
			});
			Thread.Sleep(1200);
			Assert.Contains(form.StatusBar.Controls.Cast<Control>(), c => c.Text.StartsWith(form.Device.Now_Time.ToString("dd.MM.yyyy")));
		}
		finally
		{
			if (saved == null) File.Delete(clock); else File.WriteAllText(clock, saved);
			form.Device.Set_Time(Menu.Time.GetDateTime());
		}
	}

	[Fact]
	public void TimeSpanDialogSetsTheRecordingStart()
	{
		r.OnUi(() =>
		{
			r.Open("Архив", "Параметры архивации");
			MenuItemClass start = r.Focused().GetItem(3);
			string old = start.GetValStr();
			r.Answer(Keys.Up, Keys.Right, Keys.Up, Keys.Up, Keys.Return);
			r.Open("Время начала: ");
			Assert.Equal("01:02:00", start.GetValStr().Substring(0, 8));
			Assert.NotEqual(old, start.GetValStr());
		});
	}

	[Fact]
	public void JournalsShowErrorsCopyToUsbAndDeviceInfoAppears()
	{
		string err = "ошибка " + Guid.NewGuid().ToString("N");
		r.OnUi(() =>
		{
			Constants_Enums.SetErrorEvent(this, new SELVETIX.ErrorEventArgs(err, 1));
			Application.DoEvents();
			r.Open("Архив", "Журналы", "Журнал ошибок");
			Assert.True(form.ErrorLog.Visible);
			Assert.Contains(err, form.ErrorLog.Items[0].ToString());
			r.Press(Keys.Escape);
			Assert.False(form.ErrorLog.Visible);

			r.Answer(Keys.Return);
			r.Open("Выгрузка журналов");
			Assert.Contains(err, File.ReadAllText(r.Usb + "/PMT" + form.Device.ZavNumber + "_Logs/Errors.log"));

			r.Open("Версии оборудования и ПО");
			Menu.VIPProperties vip = form.Controls.OfType<Menu.VIPProperties>().Single();
			Assert.True(vip.Visible);
			r.Press(Keys.Escape);
			Assert.False(vip.Visible);
		});
	}

	[Fact]
	public void ServiceTestsRunFromTheMenu()
	{
		r.OnUi(() =>
		{
			r.Open("Настройка прибора", "Тесты", "Эмуляция входных значений: ");
			Assert.True(form.Device.ChanValEmul);
			Assert.True(form.EmulPnl.Visible);
			r.Press(Keys.Return);
			Assert.False(form.Device.ChanValEmul);

			r.Open("Тест устройств ввода/вывода");
			Assert.True(form.PeriferalTestTree.Visible);
			Assert.Equal(form.Device.Periferals.Count, form.PeriferalTestTree.Nodes.Count);
			r.Press(Keys.Escape);
			Assert.False(form.PeriferalTestTree.Visible);

			r.Open("Тест клавиатуры");
			Menu.KeyboardTestForm keyb = form.Controls.OfType<Menu.KeyboardTestForm>().Single();
			Assert.True(keyb.Visible);
			r.Press(Keys.Up, Keys.Escape, Keys.Escape);
			Assert.False(keyb.Visible);
			Assert.Null(form.OnValmetraMenuKeyPressed);

			r.Open("Тест дискретных входов/выходов");
			Menu.DVVTestForm dvv = form.Controls.OfType<Menu.DVVTestForm>().Single();
			Assert.True(dvv.Visible);
			r.Press(Keys.Escape);
			Assert.False(dvv.Visible);

			r.Answer(Keys.Return);
			r.Open("Тест USB");
			Assert.Contains(Constants_Enums.USBflashTestOkText, r.Seen.Last());
			Assert.Equal(4, File.ReadAllLines(r.Usb + "/USBtest.rmt").Length);
		});
	}

	[Fact]
	public void PenFormulaOverAChannelAndInvalidFormulaRefused()
	{
		DeviceVariables dev = new DeviceVariables(true);
		PeriferalsClass.Channal_class ch = dev.AddPeriferal("М").AddChannal("0");
		ch.Value = 21;
		PenClass calc = dev.AddPen("");
		calc.AddData(0, 0);
		calc.Set_Calc("D1*2+1");
		calc.RefreshPenValues(false);
		Assert.Equal(43, calc.cValue);

		r.OnUi(() =>
		{
			PenClass pen = form.Device.Pen.Count > 0 ? (PenClass)form.Device.Pen[0] : form.Device.AddPen("");
			string old = pen.Calc;
			r.Open("Настройка прибора", "Перья", pen.Name);
			r.Answer("+(", Keys.F9, Keys.Return);
			r.Open("Расчёт: ");
			Assert.Contains(Constants_Enums.ErrFuncText.Trim(), String.Join(" ", r.Seen.ToArray()));
			pen.Set_Calc(old);
		});
	}
}
