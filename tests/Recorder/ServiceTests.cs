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

// The main form as Main builds it, with its message loop on its own thread.
public class RecorderUi : IDisposable
{
	/// <summary>
	/// Assigned on the UI thread before `ready` is set, so it is already filled in when the
	/// constructor returns.
	/// </summary>
	public MainForm Form;
	public Thread Ui;
	/// <summary>
	/// A fresh temporary folder for each fixture instance. It holds the projects, logs, reports and
	/// the USB folder, and Dispose deletes all of it.
	/// </summary>
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "service" + Guid.NewGuid().ToString("N"));
	public string Usb { get { return Dir + "/usb"; } }
	/// <summary>
	/// Field initializers run before the constructor body, so these are the static paths as they
	/// were before this fixture overwrote them; Dispose writes them back in this same order.
	/// </summary>
	readonly string[] paths = { Constants_Enums.StorageDir, Constants_Enums.ProjectsStorage, Constants_Enums.PrjDir, Constants_Enums.ReportsStorage,
		Constants_Enums.USBStorageDir, Constants_Enums.UpdateDir, Constants_Enums.UpdateFile };

	// A project of its own in a folder of the test, as StartTests does; the USB stick is a folder too.
	public RecorderUi()
	{
		// The project folder and its LastProjName.rmt, whose first line names the project
		// "Сервис", are written before the form exists, so the form finds them when it starts.
		Directory.CreateDirectory(Usb);
		Directory.CreateDirectory(Dir + "/Projects/Сервис");
		File.WriteAllLines(Dir + "/Projects/LastProjName.rmt", new[] { "Сервис", "46", "[46]PMT59" });
		File.WriteAllLines(Dir + "/Projects/Сервис/Device.rmt", new[] { "Service", "5" });
		// These statics are set before the UI thread is started, so the form created there is
		// built with the test folders.
		Constants_Enums.StorageDir = Dir;
		Constants_Enums.ProjectsStorage = Dir + "\\Projects";
		Constants_Enums.PrjDir = Dir + "\\Projects\\";
		Constants_Enums.ReportsStorage = Dir + "\\Reports";
		Constants_Enums.USBStorageDir = Usb;
		Constants_Enums.UpdateDir = Usb + "\\Update";
		Constants_Enums.UpdateFile = Usb + "\\Update\\Update.rmt";
		// The constructor waits on this event until the form is shown and the timer is running.
		// Application.Run starts after Set, so calls made through Invoke wait in the queue until
		// the message loop begins.
		ManualResetEvent ready = new ManualResetEvent(false);
		Ui = new Thread(() =>
		{
			// This property is static, so the test thread can read controls directly, as the tests
			// do with StatusBar and Visible outside OnUi.
			Control.CheckForIllegalCrossThreadCalls = false;
			Form = new MainForm();
			Form.Show();
			// A modal dialog runs its own message loop on this same thread, so this timer keeps
			// ticking while the dialog is open and can feed it keys every 50 ms.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += DialogKeys.AnswerDialog;
			timer.Start();
			ready.Set();
			Application.Run(Form);
		});
		// Windows Forms needs an STA thread. Making it a background thread means a message loop
		// that never ends cannot keep the test process alive.
		Ui.SetApartmentState(ApartmentState.STA);
		Ui.IsBackground = true;
		Ui.Start();
		ready.WaitOne();
	}

	/// <summary>
	/// The form is closed only if its thread is still running and the form is not yet disposed; the
	/// update mode can dispose it before this runs. Join waits at most 10 s, and clean-up continues
	/// either way.
	/// </summary>
	public void Dispose()
	{
		Threads.StopWatchDog();
		Threads.StopThreads();
		if (Ui.IsAlive && !Form.IsDisposed)
		{
			Form.Invoke(new MethodInvoker(Form.Close));
			Ui.Join(10000);
		}
		// ScreenTests waits for MainForm.MForm to become non-null, so clearing it here makes the
		// next fixture wait for its own form.
		MainForm.MForm = null;
		Constants_Enums.StorageDir = paths[0];
		Constants_Enums.ProjectsStorage = paths[1];
		Constants_Enums.PrjDir = paths[2];
		Constants_Enums.ReportsStorage = paths[3];
		Constants_Enums.USBStorageDir = paths[4];
		Constants_Enums.UpdateDir = paths[5];
		Constants_Enums.UpdateFile = paths[6];
		Directory.Delete(Dir, true);
	}

	// Runs on the form's thread, from the top panel of the menu, as the administrator.
	public void OnUi(MethodInvoker test)
	{
		// Invoke blocks the test thread until `test` has run on the form's thread.
		Form.Invoke((MethodInvoker)delegate
		{
			// Clears any key handler left behind by an earlier test before keys are sent.
			Form.OnValmetraMenuKeyPressed = null;
			// Presses Return up to 100 times, 50 ms apart, until MenuMode turns on. If it never
			// does, the loop simply ends and the test goes on.
			for (int i = 0; i < 100 && !Form.MenuMode; i++)
			{
				Press(Keys.Return);
				Thread.Sleep(50);
			}
			while (Focused() != Form.NewMenu.menu.BaseNode) Press(Keys.Left);
			Form.AccessC.CurrentUserID = 0;
			// The menu is redrawn after the user changes.
			Form.NewMenu.menu.ReDraw();
			// Both lists are emptied so that Seen.Last() or Seen[0] in a test refers only to
			// dialogs that test opened.
			DialogKeys.steps.Clear();
			DialogKeys.Seen.Clear();
			test();
		});
	}

	/// <summary>
	/// Follows SelectedItem.NextPanel down from the base node and stops at the first focused panel.
	/// If no panel in the chain is focused, it returns the deepest one.
	/// </summary>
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
			// Presses Down at most 40 times. If the name is not reached, the Assert.Equal below
			// fails and names the missing item. Because Return follows each item, the next name is
			// searched for in the panel that Return opened.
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
			// DoEvents after each key lets the messages that key caused, such as paints or newly
			// shown forms, run before the next key is sent.
			Application.DoEvents();
		}
	}
}

/// <summary>
/// Shares the "Recorder" collection with ScreenTests and UpdateModeTests, so xUnit runs them one
/// after another; all three change the static Constants_Enums paths and MainForm.MForm.
/// </summary>
[Collection("Recorder")]
public class ServiceTests : IClassFixture<RecorderUi>
{
	readonly RecorderUi r;
	readonly MainForm form;

	/// <summary>
	/// One RecorderUi serves every test in this class, so changes such as the moved clock or added
	/// pens carry over from one test to the next.
	/// </summary>
	public ServiceTests(RecorderUi r)
	{
		this.r = r;
		form = r.Form;
	}

	[Fact]
	public void DateAndTimeSetThroughTheDeviceClockAreShown()
	{
		// The stand-in keeps the clock in $TMPDIR/coredll-clock: this process gets a clock of its own.
		string tmp = Environment.GetEnvironmentVariable("TMPDIR");
		Environment.SetEnvironmentVariable("TMPDIR", r.Dir);
		// The year is read before any change, so both dialogs below are checked against it.
		int year = form.Device.Now_Time.Year;
		try
		{
			r.OnUi(() =>
			{
				DialogKeys.Answer(Keys.Right, Keys.Right, Keys.Up, Keys.Return);   // day, month, year + 1
				r.Open("Дата и время");
				Assert.Equal(year + 1, Menu.Time.GetDateTime().Year);
				Assert.Equal(year + 1, form.Device.Now_Time.Year);
				Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Событие после смены даты", 0));   // the journals stamp the new date
				Assert.StartsWith(form.Device.Now_Time.ToString("dd.MM.yyyy"), form.EventLog.Items[0].ToString());
				Assert.StartsWith(form.Device.Now_Time.ToString("dd.MM.yyyy"), File.ReadAllLines(r.Dir + "/Logs/Events.log").Last());
			});
			// Gives the status bar time to show the new date before it is checked.
			Thread.Sleep(1200);
			Assert.Contains(form.StatusBar.Controls.Cast<Control>(), c => c.Text.StartsWith(form.Device.Now_Time.ToString("dd.MM.yyyy")));
			r.OnUi(() =>
			{
				// The 31st in a 30-day month is refused and the dialog stays open for a valid date.
				List<object> keys = new List<object> { Keys.Right };
				keys.AddRange(Enumerable.Repeat((object)Keys.Up, 11));                            // December
				keys.Add(Keys.Left);
				keys.AddRange(Enumerable.Repeat((object)Keys.Up, 30));                            // the 31st
				keys.AddRange(new object[] { Keys.Right, Keys.Down, Keys.Return, Keys.Up, Keys.Right, Keys.Up, Keys.Return });   // November, then December of the next year
				DialogKeys.Answer(keys.ToArray());
				r.Open("Дата и время");
				// The second dialog raises the year once more, so the year is the starting year
				// plus two.
				Assert.Equal(new DateTime(year + 2, 12, 31), form.Device.Now_Time.Date);
			});
		}
		finally
		{
			Environment.SetEnvironmentVariable("TMPDIR", tmp);
			// TMPDIR is restored first, so Menu.Time reads the process's usual clock again, and
			// the device clock is set back to it.
			form.Device.Set_Time(Menu.Time.GetDateTime());
		}
	}

	[Fact]
	public void TimeSpanDialogSetsTheRecordingStart()
	{
		r.OnUi(() =>
		{
			r.Open("Архив", "Параметры архивации");
			// Item 3 of this panel is the one that Open reaches below by the name "Время начала:
			// ".
			MenuItemClass start = r.Focused().GetItem(3);
			string old = start.GetValStr();
			DialogKeys.Answer(Keys.None, Keys.Up, Keys.Right, Keys.Up, Keys.Up, Keys.Return);   // after its first paint
			r.Open("Время начала: ");
			// Only the first eight characters, hh:mm:ss, are compared.
			Assert.Equal("01:02:00", start.GetValStr().Substring(0, 8));
			Assert.NotEqual(old, start.GetValStr());
		});
	}

	[Fact]
	public void JournalsShowErrorsCopyToUsbAndDeviceInfoAppears()
	{
		// The Guid makes the message unique, so Contains cannot match an older entry.
		string err = "ошибка " + Guid.NewGuid().ToString("N");
		r.OnUi(() =>
		{
			Constants_Enums.SetErrorEvent(this, new SELVETIX.ErrorEventArgs(err, 1));
			Application.DoEvents();
			r.Open("Архив", "Журналы", "Журнал ошибок");
			Assert.True(form.ErrorLog.Visible);
			// The new error is expected at Items[0], the top of the list.
			Assert.Contains(err, form.ErrorLog.Items[0].ToString());
			r.Press(Keys.Escape);
			Assert.False(form.ErrorLog.Visible);

			// Return answers the dialog that the export opens.
			DialogKeys.Answer(Keys.Return);
			r.Open("Выгрузка журналов");
			// The export folder on the USB is named from the device's ZavNumber.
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
			// Return on the same item turns the emulation off again.
			Assert.False(form.Device.ChanValEmul);

			r.Open("Тест устройств ввода/вывода");
			Assert.True(form.PeriferalTestTree.Visible);
			// The tree has one node for each peripheral.
			Assert.Equal(form.Device.Periferals.Count, form.PeriferalTestTree.Nodes.Count);
			r.Press(Keys.Escape);
			Assert.False(form.PeriferalTestTree.Visible);

			r.Open("Тест клавиатуры");
			Menu.KeyboardTestForm keyb = form.Controls.OfType<Menu.KeyboardTestForm>().Single();
			Assert.True(keyb.Visible);
			// Child index 0 is the top of the z-order.
			Assert.Equal(0, form.Controls.GetChildIndex(keyb));            // over the menu
			r.Press(Keys.Up, Keys.Escape, Keys.Escape);
			Assert.False(keyb.Visible);
			// Once the test form is closed, no key handler is left, so keys go back to the menu.
			Assert.Null(form.OnValmetraMenuKeyPressed);

			r.Open("Тест дискретных входов/выходов");
			Menu.DVVTestForm dvv = form.Controls.OfType<Menu.DVVTestForm>().Single();
			Assert.True(dvv.Visible);
			r.Press(Keys.Escape);
			Assert.False(dvv.Visible);

			DialogKeys.Answer(Keys.Return);
			r.Open("Тест USB");
			Assert.Contains(Constants_Enums.USBflashTestOkText, DialogKeys.Seen.Last());
			// The USB test leaves a file of four lines on the stick.
			Assert.Equal(4, File.ReadAllLines(r.Usb + "/USBtest.rmt").Length);
		});
	}

	[Fact]
	public void PenFormulaOverAChannelAndInvalidFormulaRefused()
	{
		// A device of its own, separate from the form's device, with channel D1 set to 21.
		DeviceVariables dev = new DeviceVariables(true);
		PeriferalsClass.Channal_class ch = dev.AddPeriferal("М").AddChannal("0");
		ch.Value = 21;
		PenClass calc = dev.AddPen("");
		calc.AddData(0, 0);
		// Each formula is worked out from its text at first, from its tree after that.
		string[] formulas = { "D1*2+1", "D1*-2", "D1/-2", "D1*-(1+1)", "D1+1>3", "grad003D1", "D1>3&D1<20|D1=21" };
		// With D1 = 21 the values are: 21*2+1 = 43; 21*-2 = -42; 21/-2 = -10.5; 21*-(1+1) = -42;
		// 22>3 gives 1; and the last formula gives 1 because D1 = 21.
		double[] values = { 43, -42, -10.5, -42, 1, 0, 1 };
		for (int f = 0; f < formulas.Length; f++)
		{
			calc.Set_Calc(formulas[f]);
			// Three refreshes, so both the first evaluation and the later ones are checked.
			for (int i = 0; i < 3; i++)
			{
				calc.RefreshPenValues(false);
				Assert.Equal(values[f], calc.cValue);
			}
		}

		r.OnUi(() =>
		{
			PenClass pen = form.Device.Pen.Count > 0 ? (PenClass)form.Device.Pen[0] : form.Device.AddPen("");
			string old = pen.Calc;
			r.Open("Настройка прибора", "Перья", pen.Name);
			// Two answers are queued: the unbalanced text for the input dialog, then Return for
			// the error message that follows it.
			DialogKeys.Answer(Typed("2*(3"));
			DialogKeys.Answer(Keys.Return);
			r.Open("Расчёт: ");
			Assert.Contains(Constants_Enums.ErrFuncText.Trim(), String.Join(" ", DialogKeys.Seen.ToArray()));
			// The old formula is restored through Set_Calc whatever the dialog did.
			pen.Set_Calc(old);
		});
	}

	// Records 0..5 every 20 s from midnight of 01.01.2020 for the first pen of the selected screen,
	// which is shown as archive data.
	PenClass ArchivedPen(DateTime t0)
	{
		DeviceVariables dev = form.Device;
		// Adds a screen when none is selected.
		ScreenClass scr = dev.SelectedScreen() ?? dev.AddScreen("");
		if (scr.Pen.Count == 0)
		{
			dev.AddPen("");
			scr.AddPen(dev.Pen.Count - 1, 0);
		}
		dev.TypeOfScreenData = 1;
		scr.Graphic.Visible = 1;
		scr.Type = 0;
		PenClass pen = (PenClass)scr.Pen[0];
		// The pen's lock is held while arDB is filled and the block is written, so nothing else
		// that locks the pen runs between the two steps.
		lock (pen)
		{
			// Six records, at t0 plus 0, 20, 40, 60, 80 and 100 s, with values 0 to 5.
			for (int i = 0; i < 6; i++) pen.arDB.Add(new DB.PenData(t0.AddSeconds(i * 20), i, 0));
			Assert.True(dev.DataBase.AddBlock(pen), dev.DataBase.LastErrorMsg);
		}
		return pen;
	}

	object[] Typed(string text)
	{
		// Twenty Backspaces clear up to 20 characters, then the text is typed and F9 is sent. Keys
		// and strings are mixed in one object array.
		return Enumerable.Repeat((object)Keys.Back, 20).Concat(new object[] { text, Keys.F9 }).ToArray();
	}

	[Fact]
	public void ArchiveSearchFindsTheFirstRecordAtOrAfterATime()
	{
		DateTime t0 = new DateTime(2020, 1, 1);
		ArchivedPen(t0);
		try
		{
			r.OnUi(() =>
			{
				r.Press(Keys.Escape);                                    // out of the menu, to the archive search
				Menu.ArhivFindForm find = form.Controls.OfType<Menu.ArhivFindForm>().Single();
				Assert.True(find.Visible);
				Assert.Equal(0, form.Controls.GetChildIndex(find));
				r.Press(Keys.Down, Keys.Down, Keys.Down);                // minimum time
				// With records at 00:00, 00:20 and 00:40, the first one at or after 00:00:30 is
				// the record at 00:00:40, which has value 2.
				DialogKeys.Answer(Typed("01.01.2020 00:00:30"));
				r.Press(Keys.Return);
				r.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down);
				DialogKeys.Answer(Keys.Right, Keys.Return);                       // found: don't jump to it
				r.Press(Keys.Return);
				Assert.Contains("Время: 01.01.2020 00:00:40; Значение: 2;", String.Join(" ", DialogKeys.Seen.ToArray()));

				r.Press(Keys.Up, Keys.Up, Keys.Up, Keys.Up);
				// A time later than every record, so the search finds nothing.
				DialogKeys.Answer(Typed("01.01.2099 00:00:00"));
				r.Press(Keys.Return);
				r.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down);
				DialogKeys.Answer(Keys.Return);
				r.Press(Keys.Return);
				Assert.Contains(Constants_Enums.ArhNoFindText, DialogKeys.Seen.Last());
				r.Press(Keys.Escape);
				Assert.False(find.Visible);
			});
		}
		finally
		{
			form.Device.TypeOfScreenData = 0;
			// Removes the archived day whatever the result of the test.
			form.Device.DataBase.DelDays(form.Device.PrjName, t0);
		}
	}

	static void Key(Form f, Keys k)
	{
		// Raises the form's own OnKeyDown through DialogKeys.Raise, for forms that take keys
		// directly rather than through MainForm.KeyPressed.
		DialogKeys.Raise(f, "OnKeyDown", new KeyEventArgs(k));
		Application.DoEvents();
	}

	[Fact]
	public void ArchiveDayCopiedToUsbAndDeleted()
	{
		DateTime t0 = new DateTime(2020, 1, 1);
		PenClass pen = ArchivedPen(t0);
		string prj = form.Device.PrjName;
		try
		{
			r.OnUi(() =>
			{
				// Sets the private pSupervizored field of the current user through reflection,
				// then redraws the menu for that user.
				typeof(Identify_User_class.UserClass).GetField("pSupervizored", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form.AccessC.CurrentUser, true);
				form.NewMenu.menu.ReDraw();
				r.Open("Архив", "Работа с архивами");
				Menu.MemoryStateForm msf = Application.OpenForms.OfType<Menu.MemoryStateForm>().Single();
				msf.Refresh();
				// Presses Down as many times as the project's index in DirList. If the project is
				// not in the list, IndexOf gives -1 and no key is pressed.
				for (int i = msf.DirList.IndexOf(prj); i > 0; i--) Key(msf, Keys.Down);
				Key(msf, Keys.Return);
				ArhivDataSelect sel = Application.OpenForms.OfType<ArhivDataSelect>().Single();
				ListBox days = sel.Controls.OfType<ListBox>().Single();
				while (!days.SelectedItem.ToString().StartsWith("01.01.2020")) Key(sel, Keys.Down);
				// The queued Return answers the confirmation; the copy should then leave the day's
				// file under ARHrep on the USB.
				DialogKeys.Answer(Keys.Return);
				Key(sel, Keys.Return);
				Assert.True(File.Exists(Path.Combine(r.Usb, "ARHrep", form.Device.Name, prj, "DB", pen.DBName, "20200101.dat")));
				DialogKeys.Answer(Keys.Return);
				// F1 with a queued Return removes the day, and GetDays must then no longer contain
				// t0.
				Key(sel, Keys.F1);
				Assert.DoesNotContain(t0, form.Device.DataBase.GetDays(prj).Cast<DateTime>());
				Key(sel, Keys.Escape);
				Key(msf, Keys.Escape);
				Assert.False(msf.Visible);
			});
		}
		finally
		{
			form.Device.TypeOfScreenData = 0;
			form.Device.DataBase.DelDays(prj, t0);
		}
	}

	[Fact]
	public void ReportCopiedToUsb()
	{
		// Listed before it and left out: a folder of a report with no file yet, and one of no report.
		ReportClass none = form.Device.AddReport(""), rep = form.Device.AddReport("");
		rep.Razm = "Б";
		string root = Constants_Enums.ReportsStorage + "/" + form.Device.PrjName + "/", dir = root + rep.Index;
		Directory.CreateDirectory(root + none.Index);
		// Folder "0" holds a file ("old") but belongs to no report.
		Directory.CreateDirectory(root + "0");
		File.WriteAllText(root + "0/Report.selvetix", "old");
		Directory.CreateDirectory(dir);
		File.WriteAllText(dir + "/Report.selvetix", "page");
		try
		{
			r.OnUi(() =>
			{
				r.Open("Копирование отчётов");
				Menu.MemoryStateForm msf = Application.OpenForms.OfType<Menu.MemoryStateForm>().Single();
				msf.Refresh();
				DialogKeys.Answer(Keys.Return);
				Key(msf, Keys.Return);
				Key(msf, Keys.Escape);
			});
			// Single requires exactly one Report.rmt on the USB: the one for `rep`.
			string copy = Directory.GetFiles(r.Usb + "/ARHrep", "Report.rmt", SearchOption.AllDirectories).Single();
			Assert.Equal(File.ReadAllText(dir + "/Report.selvetix"), File.ReadAllText(copy));
			// The first line of RepInfo.rmt holds the report's Razm.
			Assert.Equal("Б", File.ReadAllLines(Path.GetDirectoryName(copy) + "/RepInfo.rmt")[0]);
		}
		finally
		{
			// Both reports are removed from the device, and their folders are deleted.
			foreach (ReportClass made in new[] { none, rep })
			{
				form.Device.Report.Remove(made);
				Directory.Delete(root + made.Index, true);
			}
			Directory.Delete(root + "0", true);
		}
	}
}

// The update mode ends the recorder with Application.Exit, which closes every form of the process:
// it runs in an application domain of its own.
[Collection("Recorder")]
public class UpdateModeTests
{
	/// <summary>
	/// MarshalByRefObject makes Update run inside the other domain; only the returned strings come
	/// back.
	/// </summary>
	public class Run : MarshalByRefObject
	{
		public string[] Update()
		{
			// This RecorderUi, and the statics it changes, live only in the new domain.
			RecorderUi r = new RecorderUi();
			Directory.CreateDirectory(r.Usb + "/Update");
			// The file gives version 9.9.9, which the first dialog is expected to show.
			File.WriteAllLines(r.Usb + "/Update/Update.rmt", new[] { "9.9.9", "01.01.2030" });
			r.OnUi(() =>
			{
				DialogKeys.Answer(Keys.Return, Keys.Return);                      // the versions, then "yes"
				r.Open("Настройка прибора", "Настройки прибора", "Обновление ПО");
			});
			// Dispose skips Close when the update has already disposed the form.
			r.Dispose();
			// Seen[0] is the versions dialog and Seen[1] the confirmation.
			return new[] { r.Form.IsDisposed.ToString(), (Threads.General_interface == null).ToString(), DialogKeys.Seen[0], DialogKeys.Seen[1] };
		}
	}

	[Fact]
	public void NewerUpdateOnUsbStopsTheRecorder()
	{
		// The new domain gets the current domain's setup, so it loads the same assemblies.
		AppDomain domain = AppDomain.CreateDomain("update", null, AppDomain.CurrentDomain.SetupInformation);
		string[] result = ((Run)domain.CreateInstanceAndUnwrap(typeof(Run).Assembly.FullName, typeof(Run).FullName)).Update();
		Assert.Equal("True", result[0]);
		Assert.Equal("True", result[1]);
		Assert.Contains("9.9.9", result[2]);
		Assert.Contains(Constants_Enums.UpdateText0, result[3]);
	}
}
