// The on-screen menu: the tree RMT_Menu builds on the main form, and keys going through the main
// form (MenuMode) into the menu, its virtual keyboard and its messages. The modal dialogs are
// answered from a UI timer with the device's keys. Run with tests/env.sh under Xvfb like the recorder.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using MenuVALMETRA;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;
using static DialogKeys;

/// <summary>
/// xUnit runs the classes of one collection one after another; the other recorder classes also
/// build a MainForm on their own UI thread, stop Threads and clear MainForm.MForm, so run in
/// parallel they would run into each other.
/// </summary>
[Collection("Recorder")]
public class MenuTests : IClassFixture<MenuTests.Recorder>
{
    static MainForm form;

    // The main form as Main builds it, with its message loop on its own thread; stopped after the
    // tests of this class like the recorder's exit.
    public class Recorder : IDisposable
    {
        Thread ui;

        /// <summary>
        /// xUnit builds the fixture once before the first test of the class and disposes it after
        /// the last, so every test of the class shares one form and whatever menu state the
        /// previous test left.
        /// </summary>
        public Recorder()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            // The form is created on the thread that then runs its message loop, because a
            // WinForms control belongs to the thread that creates it and Invoke marshals calls to
            // that thread.
            ui = new Thread(() =>
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                form = new MainForm();
                form.Show();
                // Created on the UI thread, so its Tick runs there, also inside a modal dialog's
                // own message loop; that is how AnswerDialog reaches a dialog that is blocking the
                // test's call.
                timer = new System.Windows.Forms.Timer();
                timer.Interval = 50;
                timer.Tick += AnswerDialog;
                timer.Start();
                // Set after Show and before Application.Run, which does not return; a test's
                // Invoke sent before the loop starts is queued to the form's handle and runs once
                // it does.
                ready.Set();
                Application.Run(form);
            });
            // WinForms needs a single-threaded apartment on its message-loop thread; as a
            // background thread it does not keep the test process alive if the loop never ends.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();
        }

        public void Dispose()
        {
            // The recorder's threads stop before the form closes; Close goes through Invoke so it
            // runs on the UI thread and ends Application.Run, Join waits at most 10 s, and MForm
            // is cleared only after that.
            Threads.StopWatchDog();
            Threads.StopThreads();
            form.Invoke(new MethodInvoker(form.Close));
            ui.Join(10000);
            MainForm.MForm = null;
        }
    }

    // The menu's handlers (CreatePenPanel/CreateChanPanel build the "Перо"/"Канал" panels).
    static readonly string[] Handlers = ("AddAnalData AddDiskrData AddEventData AddPVIData AddRelData AddScreenSygnalData AddSygnalData " +
        "AddUserAccessRecord BeforeEscapeFrom BeforeRedrawChanListPanel BeforeRedrawCopyPerifListPanel BeforeRedrawDataTypePanel " +
        "BeforeRedrawEthernetPanel BeforeRedrawEventDataListPanel BeforeRedrawEventListPanel BeforeRedrawEventPropertiesPanel " +
        "BeforeRedrawGMPanel BeforeRedrawGistogrammPanel BeforeRedrawGraphikPanel BeforeRedrawPID1DataPanel BeforeRedrawPID2DataPanel " +
        "BeforeRedrawPIDCurr2 BeforeRedrawPIDListPanel BeforeRedrawPIDPropertiesPanel BeforeRedrawPVIDataListPanel BeforeRedrawPVIListPanel " +
        "BeforeRedrawPVIPropertiesPanel BeforeRedrawPenListPanel BeforeRedrawPerifPropertiesPanel BeforeRedrawRelayListPanel " +
        "BeforeRedrawRelayPropertiesPanel BeforeRedrawReportListPanel BeforeRedrawScreenPropertiesPanel BeforeRedrawScreensPanel " +
        "BeforeRedrawSettingsPanel BeforeRedrawTablePanel BeforeRedrawUserListPanel BeforeRedrawUserPropertiesPanel CopyPerifData " +
        "DelAnalData DelDiskrData DelEventData DelEvnt DelPVIData DelPeriferal DelRelData DelReportData DelUserAccessRecord " +
        "ExecuteAccess ExecuteArhWorkSel ExecuteBackTColor ExecuteChEmul ExecuteChannal ExecuteCopyReports ExecuteDIOTest ExecuteDataType " +
        "ExecuteDateTimePar ExecuteErrLog ExecuteEthernetPanel ExecuteEvent ExecuteEventColor ExecuteEvntLog ExecuteIOTest ExecuteKeybTest " +
        "ExecuteKonfDel ExecuteKonfLoad ExecuteLoad ExecuteMnemoProp ExecuteNew ExecutePVI ExecutePen ExecutePerif ExecuteProgramming " +
        "ExecuteRefreshPerif ExecuteRelUstTest ExecuteReport ExecuteSave ExecuteScreensSel ExecuteTests ExecuteUSBKonfLoad ExecuteUSBLoad " +
        "ExecuteUSBSave ExecuteUSBTest ExecuteUser ExecuteWatch ExecuteWatchReports OnCloseLogMenu OnExitEthernetPanel " +
        "OnExitEventPropertiesPanel OnExitGraphikPanel OnExitPVIPropertiesPanel OnExitRelayPropertiesPanel OnExitReportPropertiesPanel " +
        "OnExitScreenPropertiesPanel OnExitSettingsPanel OnExitTablePanel OnExitUserPropertiesPanel").Split(' ');

    /// <summary>
    /// The walk collects each panel's name in brackets and the method names of its delegates and
    /// items; the pen and channel panels are checked by name, since their builders are not stored
    /// as delegates.
    /// </summary>
    [Fact]
    public void EveryHandlerIsReachableFromTheMainPanel()
    {
        OnUi(() =>
        {
            HashSet<string> found = new HashSet<string>();
            // The seen set stops the walk at a panel reached a second time, so a panel linked from
            // several items is visited once.
            Walk(form.NewMenu.menu.BaseNode, found, new HashSet<SubMenuPanel>());
            foreach (string h in Handlers) Assert.Contains(h, found);
            Assert.Contains("[Перо: ]", found);
            Assert.Contains("[Канал: ]", found);
        });
    }

    [Fact]
    public void WrongPasswordIsRefusedAndTheRightOneUnlocksSetupUntilTheMenuIsLeft()
    {
        OnUi(() =>
        {
            form.AccessC.CurrentUserID = -1;
            Identify_User_class.UserClass admin = (Identify_User_class.UserClass)form.AccessC.User[0];
            Select("Пользователь");
            // Enter opens the user list; the answers are queued before the next Enter because
            // Enter on the first user opens the password keyboard, which blocks until the timer
            // answers it.
            Press(Keys.Return);
            // The password with a "9" appended, e.g. "1234" becomes "12349", so it cannot match.
            Answer(admin.Password + "9", Keys.F9, Keys.Return);           // keyboard, then the message
            Press(Keys.Return);                                           // the first user
            Assert.Equal(-1, form.AccessC.CurrentUserID);
            Assert.False(form.NewMenu.menu.BaseNode.GetItem(2).Active);

            Press(Keys.Return);                                           // every row of the keyboard and back
            Answer(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Up, Keys.Up,
                admin.Password, Keys.F9, Keys.Return);
            Press(Keys.Return);
            Assert.Equal(0, form.AccessC.CurrentUserID);
            Assert.True(form.NewMenu.menu.BaseNode.GetItem(2).Active);

            // Re-entering takes up to 100 presses of Return 50 ms apart, about 5 s, for MenuMode
            // to come back.
            Press(Keys.Escape);                                           // leaving logs the user out
            for (int i = 0; i < 100 && !form.MenuMode; i++) { Press(Keys.Return); Thread.Sleep(50); }
            Assert.Equal(-1, form.AccessC.CurrentUserID);
            Assert.False(form.NewMenu.menu.BaseNode.GetItem(2).Active);   // locked again at the next entry
        });
    }

    [Fact]
    public void OutOfRangeAddressIsRefusedByTheKeyboard()
    {
        OnUi(() =>
        {
            LogInAndOpen("Настройка прибора", "Настройки прибора");
            Select("Сетевой адрес: ");
            MenuItemClass address = Focused().SelectedItem;
            string old = address.GetValStr();
            // Three Backspaces empty the field, "241" is refused so the keyboard stays open after
            // the first F9, and the second entry, 77, is taken.
            Answer(Keys.Back, Keys.Back, Keys.Back, "241", Keys.F9, Keys.Back, Keys.Back, Keys.Back, "77", Keys.F9);
            Press(Keys.Return);
            // Right after this check the old value is written back through the item's
            // Set_Val_Handler, because later tests use the same form.
            Assert.Equal("77", address.GetValStr());
            ((Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler)address.ItemObject)(old);
        });
    }

    [Fact]
    public void SetpointTestReturnsToTheTestsPanel()
    {
        OnUi(() =>
        {
            // Opening the setpoint relay test leaves menu mode; Escape is then repeated until
            // MenuMode is on again, up to 100 times.
            LogInAndOpen("Настройка прибора", "Тесты", "Реле уставок");
            Assert.False(form.MenuMode);
            Press(Keys.Down);
            for (int i = 0; i < 100 && !form.MenuMode; i++) { Press(Keys.Escape); Thread.Sleep(50); }
            Assert.Equal("Реле уставок", Focused().SelectedItem.Name);
            Press(Keys.Up);                                               // item 0 of Тесты (ExecuteTests)
            Assert.StartsWith("Эмуляция", Focused().SelectedItem.Name);
        });
    }

    static void Walk(SubMenuPanel panel, HashSet<string> found, HashSet<SubMenuPanel> seen)
    {
        if (panel == null || !seen.Add(panel)) return;
        found.Add("[" + panel.Name + "]");
        foreach (Delegate d in new Delegate[] { panel.BeforeRedraw, panel.EscProcedure, panel.CanAddedFunc })
            if (d != null) found.Add(d.Method.Name);
        for (int i = 0; i < panel.ItemsCount; i++)
        {
            if (panel.GetItem(i).ExecuteItem != null) found.Add(panel.GetItem(i).ExecuteItem.Method.Name);
            Walk(panel.GetItem(i).NextPanel, found, seen);
        }
    }

    // Each test runs on the form's thread and starts at the top panel of the menu.
    static void OnUi(MethodInvoker test)
    {
        form.Invoke((MethodInvoker)delegate
        {
            // Invoke blocks the test thread until the delegate ends and hands an exception thrown
            // in it, such as a failed assert, back to the test.
            for (int i = 0; i < 100 && !form.MenuMode; i++)
            {
                Press(Keys.Return);
                Thread.Sleep(50);
            }
            while (Focused() != form.NewMenu.menu.BaseNode) Press(Keys.Left);
            form.NewMenu.menu.ReDraw();
            // Each test starts with steps emptied of anything an earlier test left.
            steps.Clear();
            test();
        });
    }

    static void Select(string name)
    {
        // Up to 30 Down presses; when the name is not reached the assert fails instead of going on
        // with the wrong item.
        for (int i = 0; i < 30 && Focused().SelectedItem.Name != name; i++) Press(Keys.Down);
        Assert.Equal(name, Focused().SelectedItem.Name);
    }

    // As the administrator, each item selected and entered in turn.
    static void LogInAndOpen(params string[] path)
    {
        // ReDraw follows the change of user before any item is selected.
        form.AccessC.CurrentUserID = 0;
        form.NewMenu.menu.ReDraw();
        foreach (string name in path)
        {
            Select(name);
            Press(Keys.Return);
        }
    }

    static System.Windows.Forms.Timer timer;
}
