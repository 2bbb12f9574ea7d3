// The recorder's start (MainForm.Main, as the starter runs PMT59.exe): the load log shows the three
// ports (opened or their error), the project named on line 1 of LastProjName.rmt and the stored users
// are loaded, the workers run on the device, and Enter takes the keys into the menu; a user's X keys
// log in and come back from the dialogs. The device folders point at a folder of the test. Run with
// tests/env.sh (MONO_IOMAP) under Xvfb.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;

// The tests share the device folders (\Storage Card2 …) and the recorder's statics: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[Collection("Recorder")]
public class StartTests
{
	[Fact]
	public void RecorderStartsWithLastProjectAndUsers()
	{
		Run(f =>
		{
			string[] log = f.StartForm.LoadLog.Items.Cast<object>().Select(o => o.ToString().Trim()).ToArray();
			Assert.Equal(3, log.Count(s => s.StartsWith("Порт СОМ3") || s.StartsWith("Rx3") || s.StartsWith("Связь с") || s.StartsWith("Внутренний порт") || s.StartsWith("СОМ-порт")));
			Assert.Same(f.Device, Threads.Device);
			Assert.Equal("Линия 1", f.Device.PrjName);
			Assert.Equal("Boiler", f.Device.DeviceName);
			Assert.Equal("Operator", ((NamesClass)f.AccessC.User[1]).Name);
			Assert.NotNull(Threads.PenEmul_interface);
			f.Invoke(new MethodInvoker(delegate { f.KeyPressed(new KeyEventArgs(Keys.Return)); }));
			Assert.True(f.MenuMode);
		});
	}

	// A user's keys are X key events on the display (xdotool), with no window manager: after each
	// modal dialog (keyboard, message, date) the keys come back to the recorder, and the date
	// dialog's first Up moves the day.
	[Fact]
	public void XKeysLogInAndComeBackFromDialogs()
	{
		Run(f =>
		{
			X("mousemove 400 300");
			X("key Return");
			Until(() => f.MenuMode);
			X("key Return", "key Return", "key 1", "key F9");
			Until(() => DialogKeys.Dialog() is MessageForm);
			X("key Return");
			Until(() => DialogKeys.Dialog() == null);
			Assert.Equal(-1, f.AccessC.CurrentUserID);
			X("key Return", "key Return", "key 0", "key F9");
			Until(() => DialogKeys.Dialog() is MessageForm);
			X("key Return");
			Until(() => f.AccessC.CurrentUserID == 0 && DialogKeys.Dialog() == null);
			X("key Down", "key Down", "key Down", "key Down", "key Return");
			Until(() => DialogKeys.Dialog() is Menu.TimeForm);
			int day = Convert.ToInt32(DialogKeys.Dialog().Controls.Find("Day", false)[0].Text);
			X("key Up");
			Until(() => Convert.ToInt32(DialogKeys.Dialog().Controls.Find("Day", false)[0].Text) != day);
			X("key Escape");
			Until(() => DialogKeys.Dialog() == null);
			X("key Up");
			Until(() => DialogKeys.Focused().SelectedItem.Name == "Архив");
		});
	}

	static void X(params string[] commands)
	{
		foreach (string c in commands)
		{
			System.Diagnostics.Process.Start("xdotool", c).WaitForExit();
			Thread.Sleep(300);
		}
	}

	static void Until(Func<bool> done)
	{
		for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
		Assert.True(done());
	}

	// MainForm.Main as the starter runs PMT59.exe, over a device storage of the test that holds the
	// last project "Линия 1" and a stored user.
	static void Run(Action<MainForm> test)
	{
		string[] paths = { Constants_Enums.StorageDir, Constants_Enums.ProjectsStorage, Constants_Enums.PrjDir };
		string dir = Path.Combine(Path.GetTempPath(), "start" + Guid.NewGuid().ToString("N"));
		Constants_Enums.StorageDir = dir;
		Constants_Enums.ProjectsStorage = dir + "\\Projects";
		Constants_Enums.PrjDir = dir + "\\Projects\\";
		Directory.CreateDirectory(dir + "/Projects/Линия 1");
		Directory.CreateDirectory(dir + "/Projects/Users/3");
		File.WriteAllLines(dir + "/Projects/LastProjName.rmt", new[] { "Линия 1", "46", "[46]PMT59" });
		File.WriteAllLines(dir + "/Projects/Линия 1/Device.rmt", new[] { "Boiler", "5" });
		File.WriteAllLines(dir + "/Projects/Users/3/User.rmt", new[] { "Operator", "123", "1" });
		Thread ui = new Thread(MainForm.Main);
		ui.SetApartmentState(ApartmentState.STA);
		ui.IsBackground = true;
		ui.Start();
		try
		{
			for (int i = 0; i < 600 && (MainForm.MForm == null || !MainForm.MForm.TimerEnableFlag); i++) Thread.Sleep(100);
			Assert.True(MainForm.MForm.TimerEnableFlag);
			test(MainForm.MForm);
		}
		finally
		{
			Threads.StopWatchDog();
			Threads.StopThreads();
			if (MainForm.MForm != null) MainForm.MForm.Invoke(new MethodInvoker(MainForm.MForm.Close));
			ui.Join(10000);
			MainForm.MForm = null;
			Constants_Enums.StorageDir = paths[0];
			Constants_Enums.ProjectsStorage = paths[1];
			Constants_Enums.PrjDir = paths[2];
			Directory.Delete(dir, true);
		}
	}
}
