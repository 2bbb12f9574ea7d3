// Projects, users, events and reports from the recorder's menu:
// the main form as in MenuTests, its device folders in a folder of the test, keys through
// MainForm.KeyPressed, modal dialogs answered from a UI timer. Run with tests/env.sh under Xvfb.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MenuVALMETRA;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;
using static DialogKeys;

/// <summary>
/// Shares the collection with the other recorder classes, so none of them runs at the same time as
/// this one.
/// </summary>
[Collection("Recorder")]
public class ProjectsUsersReportsTests : IClassFixture<ProjectsUsersReportsTests.Recorder>
{
	static MainForm form;
	/// <summary>
	/// Set by the fixture before the form is built; the tests build their expected paths from it
	/// with "/", while Constants_Enums is given "\\" paths to the same folders.
	/// </summary>
	static string dir;

	public class Recorder : IDisposable
	{
		Thread ui;
		/// <summary>
		/// Field initializers run before the constructor body, so these are the paths in force
		/// before this class; Dispose puts them back in the same order.
		/// </summary>
		string[] paths = { Constants_Enums.StorageDir, Constants_Enums.ProjectsStorage, Constants_Enums.PrjDir, Constants_Enums.ReportsStorage, Constants_Enums.USBStorageDir, Constants_Enums.ProjectsUSB };

		public Recorder()
		{
			// A new folder per run, "pur" followed by 32 hex digits, so runs do not share
			// projects, users or logs.
			dir = Path.Combine(Path.GetTempPath(), "pur" + Guid.NewGuid().ToString("N"));
			Constants_Enums.StorageDir = dir;
			Constants_Enums.ProjectsStorage = dir + "\\Projects";
			Constants_Enums.PrjDir = dir + "\\Projects\\";
			Constants_Enums.ReportsStorage = dir + "\\Reports";
			Constants_Enums.USBStorageDir = dir + "\\USB";
			Constants_Enums.ProjectsUSB = dir + "\\USB\\Projects";
			// The USB folder and the default project with its Device.rmt are on disk before the UI
			// thread builds the form below.
			Directory.CreateDirectory(dir + "/USB");
			Directory.CreateDirectory(dir + "/Projects/" + Constants_Enums.DefaultPrjName);
			File.WriteAllLines(dir + "/Projects/" + Constants_Enums.DefaultPrjName + "/Device.rmt", new[] { "PMT", "1" });
			ManualResetEvent ready = new ManualResetEvent(false);
			ui = new Thread(() =>
			{
				form = new MainForm();
				form.Show();
				timer = new System.Windows.Forms.Timer();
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

		/// <summary>
		/// The recorder's threads stop first, then the form and its loop, then the paths are
		/// restored; the folder is deleted last.
		/// </summary>
		public void Dispose()
		{
			Threads.StopWatchDog();
			Threads.StopThreads();
			form.Invoke(new MethodInvoker(form.Close));
			ui.Join(10000);
			MainForm.MForm = null;
			Constants_Enums.StorageDir = paths[0];
			Constants_Enums.ProjectsStorage = paths[1];
			Constants_Enums.PrjDir = paths[2];
			Constants_Enums.ReportsStorage = paths[3];
			Constants_Enums.USBStorageDir = paths[4];
			Constants_Enums.ProjectsUSB = paths[5];
			Directory.Delete(dir, true);
		}
	}

	/// <summary>
	/// Sixteen Backspace keys, one object each, empty a field of up to 16 characters before new
	/// text is typed.
	/// </summary>
	static readonly object[] Clear = Enumerable.Repeat((object)Keys.Back, 16).ToArray();

	[Fact]
	public void ProjectsAreSavedLoadedCreatedDeletedAndCopiedThroughUsb()
	{
		OnUi(() =>
		{
			// The steps depend on each other: Линия saved, Линия2 created empty, Линия loaded
			// back, Линия2 deleted, Линия saved to USB as Флэш, Флэш loaded from USB.
			Go("Настройка прибора", "Настройки прибора", "Конфигурации");
			// One pen marks the saved project: Линия2 starts with none and Линия loads back with
			// exactly one.
			form.Device.AddPen("");
			Answer("Линия", Keys.F9, Keys.Return);                       // name, "saved"
			Go("Сохранить как...");
			Assert.Equal("Линия", File.ReadAllLines(dir + "/Projects/LastProjName.rmt")[0]);

			Answer(Keys.Return, "Линия2", Keys.F9);                       // "load?", name
			Go("Новая");
			Assert.Equal("Линия2", form.Device.PrjName);
			Assert.Empty(form.Device.Pen);

			Answer(Keys.Return, Keys.Return);                            // "load?", "loaded"
			Go("Загрузить", "Линия");
			Assert.Equal("Линия", form.Device.PrjName);
			Assert.Single(form.Device.Pen);
			Assert.Equal("Линия", File.ReadAllLines(dir + "/Projects/LastProjName.rmt")[0]);

			Answer(Keys.Return, Keys.Return);                            // "delete?", "deleted"
			Go("Удалить", "Линия2");
			Assert.False(Directory.Exists(dir + "/Projects/Линия2"));

			Answer(Clear); Answer("Флэш", Keys.F9, Keys.Return);          // name, "copied"
			Go("Сохранить на USB");
			Assert.Single(Directory.GetDirectories(dir + "/USB/Projects/Флэш/Pens"));
			Assert.Equal("Линия", form.Device.PrjName);

			Answer(Keys.Return, Keys.Return);                            // "load?", "loaded"
			Go("Загрузить с USB", "Флэш");
			Assert.Equal("Флэш", form.Device.PrjName);
			Assert.True(File.Exists(dir + "/Projects/Флэш/Device.rmt"));
			// Loading from USB copies the project into internal storage and leaves PrjDir pointing
			// there.
			Assert.Equal(Constants_Enums.ProjectsStorage + "\\", Constants_Enums.PrjDir);
		});
	}

	[Fact]
	public void NewUserWithPasswordAndOneRightLogsInAndIsStored()
	{
		OnUi(() =>
		{
			Go("Настройка прибора", "Пользователи", "Добавить");
			// Добавить appends, so the new user is the last one in the list.
			Identify_User_class.UserClass user = (Identify_User_class.UserClass)form.AccessC.User[form.AccessC.User.Count - 1];
			Go(user.Name);
			Answer(Clear); Answer("Илья", Keys.F9);
			Go("Имя: ");
			Answer(Clear); Answer("abc7", Keys.F9);
			Go("Пароль: ");
			Go("Права доступа", "Добавить", Constants_Enums.AccessArray[RMTMenu.UserLevelType.Level3]);
			Top();                                                      // leaving saves the user

			// A fresh UserClass with the same Index reads the stored settings, so the checks see
			// what was written to disk, not the object the menu edited.
			Identify_User_class.UserClass stored = new Identify_User_class.UserClass("", "");
			stored.Index = user.Index;
			Assert.True(stored.LoadSettings());
			Assert.Equal("Илья", stored.Name);
			Assert.Equal("abc7", stored.Password);
			Assert.True(stored.AccessGrantedFor(RMTMenu.UserLevelType.Level3));

			form.AccessC.CurrentUserID = -1;
			// Queued before Go: Enter on Илья opens the password keyboard, and Return closes the
			// message that follows.
			Answer("abc8", Keys.F9, Keys.Return);                        // wrong password
			Go("Пользователь", "Илья");
			Assert.Equal(-1, form.AccessC.CurrentUserID);
			Answer("abc7", Keys.F9, Keys.Return);
			Go("Пользователь", "Илья");
			Assert.Same(user, form.AccessC.CurrentUser);
			Assert.False(form.NewMenu.menu.BaseNode.GetItem(2).Active);   // no "device setup" right
			Assert.True(form.NewMenu.menu.BaseNode.GetItem(4).Active);    // the archive right
			Assert.False(form.NewMenu.menu.BaseNode.GetItem(6).Visible);  // only with full access
			form.AccessC.CurrentUserID = 0;
		});
	}

	[Fact]
	public void EventWithFormulaFiresAndIsJournalled()
	{
		// Assigned inside the UI-thread lambda; Invoke returns only after it has run, so ev is set
		// when the test thread uses it.
		EventClass ev = null;
		OnUi(() =>
		{
			Go("Настройка прибора", "События", "Добавить");
			ev = (EventClass)form.Device.Event[form.Device.Event.Count - 1];
			Go(ev.Name);
			Answer(Clear); Answer("1", Keys.F9);
			Go("Расчёт: ");
			Assert.Equal("1", ev.Calc);
		});
		ev.RefreshEvent();                                                  // a cycle of the modules' thread
		Assert.True(ev.Event);
		// Pending messages run on the UI thread before the event log's items are read.
		form.Invoke((MethodInvoker)delegate { Application.DoEvents(); });
		Assert.Contains(form.EventLog.Items.Cast<object>(), o => o.ToString().EndsWith(ev.Name + "->Событие произошло."));
		Assert.Contains(ev.Name + "->Событие произошло.", File.ReadAllText(Constants_Enums.StorageDir + "\\Logs\\Events.log"));
	}

	// A report by event: each time its event goes on and off one page is computed and saved; the
	// viewer pages through the saved pages (the last one is the live page).
	[Fact]
	public void ReportIsComputedOverEachPeriodSavedAndShownByTheViewer()
	{
		EventClass trigger = null;
		ReportClass rep = null;
		OnUi(() =>
		{
			trigger = form.Device.AddEvent("");
			rep = form.Device.AddReport("");
			rep.Set_Calc("7");
			rep.Set_ReportType(0);
			// The sync source is addressed by position after all pens, e.g. with 1 pen and the
			// trigger at event index 1 the index is 2.
			rep.SyncObject = new DPenClass(form.Device.Pen.Count + form.Device.Event.IndexOf(trigger), 0, form.Device);
			rep.Set_ReportState(1);
		});
		// On, off, on: the "0" closes one period, read back as page 0, and the last "1" opens the
		// live page, so OnLine follows the event each time.
		foreach (string f in new[] { "1", "0", "1" })
		{
			trigger.Set_Calc(f);
			trigger.RefreshEvent();                                         // the cycle of the modules' thread
			rep.RefreshReport();
			Assert.Equal(f == "1", rep.OnLine);
		}
		DateTime on = DateTime.MinValue, off = on, maxT = on, minT = on;
		double av = 0, max = 0, min = 0, integr = 0;
		int n = 0, breaks = 0;
		Assert.True(rep.ReadReport(0, ref on, ref off, ref av, ref n, ref max, ref maxT, ref min, ref minT, ref integr, ref breaks));
		// av is divided by n, so it holds the sum: with every sample 7, n = 3 gives av = 21; the
		// time of the maximum must lie inside the period.
		Assert.True(n > 0 && av / n == 7 && max == 7 && min == 7 && on <= maxT && maxT <= off);

		OnUi(() =>
		{
			Go("Просмотр данных", "Отчёты");
			// Single fails if the form holds no report viewer or more than one.
			Control viewer = form.Controls.OfType<Menu.ReportViewForm>().Single();
			Assert.True(viewer.Visible);
			Assert.Contains("Всего: 2", Texts(viewer));
			Press(Keys.Down);
			Assert.Contains(Texts(viewer), t => t.StartsWith("Максимальное :         7 "));
			Press(Keys.Escape);
			Assert.False(viewer.Visible);
		});
	}

	/// <summary>
	/// Depth first, each control's text before its children's, so text of nested labels is found
	/// too.
	/// </summary>
	static List<string> Texts(Control c)
	{
		List<string> l = new List<string> { c.Text };
		foreach (Control k in c.Controls) l.AddRange(Texts(k));
		return l;
	}

	// Opens the items by name, one panel after another (Enter on each).
	static void Go(params string[] names)
	{
		// Up to 60 Down presses per name, then Enter even when the item opens a dialog, which is
		// why answers are queued before Go is called.
		foreach (string name in names)
		{
			for (int i = 0; i < 60 && Focused().SelectedItem.Name != name; i++) Press(Keys.Down);
			Assert.Equal(name, Focused().SelectedItem.Name);
			Press(Keys.Return);
		}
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
			// A set OnValmetraMenuKeyPressed gets one Escape before Top walks back to the base
			// panel.
			if (form.OnValmetraMenuKeyPressed != null) Press(Keys.Escape);
			Top();
			form.AccessC.CurrentUserID = 0;
			form.NewMenu.menu.ReDraw();
			steps.Clear();
			test();
		});
	}

	static void Top()
	{
		// At most 20 Left presses, stopping at the base panel; there is no assert, so a deeper
		// menu would stay where it is.
		for (int i = 0; i < 20 && Focused() != form.NewMenu.menu.BaseNode; i++) Press(Keys.Left);
	}

	static System.Windows.Forms.Timer timer;
}
