// The display screens on the recorder's own main form: a screen is set up as
// the menu sets it and shown with Device.ShowScreen; what the screen forms draw is read back from the
// screen (Xvfb) and must stand where the pens' values put it. The workers are stopped, so the values
// are the ones the test gives. Run with tests/env.sh under Xvfb like the recorder.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SELVETIX;
using SELVETIX.Variables;
using Visual = Registrator_RMT59_V2.Visual_components;
using Xunit;

[Collection("Recorder")]
public class ScreenTests : IClassFixture<ScreenTests.Recorder>
{
    static MainForm form;
    static DeviceVariables dev;

    public class Recorder : IDisposable
    {
        readonly string[] paths = { Constants_Enums.StorageDir, Constants_Enums.ProjectsStorage, Constants_Enums.PrjDir };
        readonly string dir = Path.Combine(Path.GetTempPath(), "screens" + Guid.NewGuid().ToString("N"));
        readonly Thread ui;

        public Recorder()
        {
            Directory.CreateDirectory(dir + "/Projects");
            Constants_Enums.StorageDir = dir;
            Constants_Enums.ProjectsStorage = dir + "\\Projects";
            Constants_Enums.PrjDir = dir + "\\Projects\\";
            ui = new Thread(MainForm.Main);
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            for (int i = 0; i < 600 && (MainForm.MForm == null || !MainForm.MForm.TimerEnableFlag); i++) Thread.Sleep(100);
            form = MainForm.MForm;
            dev = form.Device;
            Threads.StopWatchDog();
            Threads.StopThreads();
            UI(() =>
            {
                while (dev.Pen.Count < 3) dev.AddPen("");
                foreach (PenClass p in dev.Pen) { p.Set_MinVal("0"); p.Set_MaxVal("100"); }
                dev.DataBase.Initiate(dev.PrjName, dev.Now_Time);
            });
        }

        public void Dispose()
        {
            Threads.StopThreads();
            UI(() => { while (!dev.HideScreen()) Application.DoEvents(); form.Close(); });
            ui.Join(10000);
            MainForm.MForm = null;
            Constants_Enums.StorageDir = paths[0];
            Constants_Enums.ProjectsStorage = paths[1];
            Constants_Enums.PrjDir = paths[2];
            Directory.Delete(dir, true);
        }
    }

    static void UI(Action a)
    {
        form.Invoke(new MethodInvoker(() => a()));
    }

    static PenClass Pen(int i)
    {
        return (PenClass)dev.Pen[i];
    }

    static PenClass.UstClass Ust(int pen, byte type, string value)
    {
        Pen(pen).AddUst("");
        PenClass.UstClass u = (PenClass.UstClass)Pen(pen).Ust[Pen(pen).Ust.Count - 1];
        u.Set_Type(type);
        u.Set_Value(value);
        u.Cost = 0;
        return u;
    }

    // The first screen with pens 1-3 at 20, 50 and 80 and no setpoints, set up by setup and shown
    // live or from the archive at time at (then the data type is the archive).
    static ScreenClass Show(Action<ScreenClass> setup, DateTime? at = null)
    {
        ScreenClass s = null;
        UI(() =>
        {
            while (!dev.HideScreen()) Application.DoEvents();
            if (dev.Screen.Count == 0) dev.AddScreen("");
            dev.Set_ActiveScreen(0);
            s = dev.SelectedScreen();
            s.Pen.Clear();
            s.DPen.Clear();
            for (int i = 0; i < 3; i++)
            {
                Pen(i).Ust.Clear();
                Pen(i).cValue = 20 + 30 * i;
                s.AddPen(i, 0);
            }
            s.Type = 0;
            s.Align = 0;
            s.Graphic.Visible = s.Gistogram.Visible = s.Table.Visible = 0;
            s.Graphic.DiskrEnable = s.Graphic.UstEnable = 0;
            s.Graphic.PaperSpeed = 7;
            setup(s);
            dev.TypeOfScreenData = at == null ? 0 : 1;
            if (at == null) dev.ShowScreen(); else dev.ShowScreen(at.Value);
        });
        Thread.Sleep(1500);
        return s;
    }

    // What the control shows now, read from the screen.
    static Bitmap Grab(Control c)
    {
        Rectangle r = Rectangle.Empty;
        UI(() => r = new Rectangle(c.PointToScreen(Point.Empty), c.ClientSize));
        Bitmap b = new Bitmap(r.Width, r.Height);
        using (Graphics g = Graphics.FromImage(b)) g.CopyFromScreen(r.Location, Point.Empty, r.Size);
        return b;
    }

    // Pixels of colour c in each column (byRow false) or row (true) of b.
    static int[] Count(Bitmap b, Color c, bool byRow)
    {
        int[] n = new int[byRow ? b.Height : b.Width];
        for (int x = 0; x < b.Width; x++)
            for (int y = 0; y < b.Height; y++)
                if (b.GetPixel(x, y).ToArgb() == c.ToArgb()) n[byRow ? y : x]++;
        return n;
    }

    static int ArgMax(int[] n)
    {
        return Array.IndexOf(n, n.Max());
    }

    // Counts of a chart's columns or rows with those of the frame and the perforation bands (blue
    // holes) beside the paper left out.
    static int[] Paper(int[] n)
    {
        for (int i = 0; i < 28; i++) n[i] = n[n.Length - 1 - i] = 0;
        return n;
    }

    [Theory]
    [InlineData(0, 7)]
    [InlineData(1, 9)]
    public void TrendDrawsPensAtTheirValuesMovesWithTimeAndLabelsIt(byte align, byte speed)
    {
        Show(s => { s.Graphic.Visible = 1; s.Align = align; s.Graphic.PaperSpeed = speed; });
        Bitmap b1 = Grab(form.GraphikF);
        DateTime t1 = DateTime.Now;
        Thread.Sleep(2000);
        Bitmap b2 = Grab(form.GraphikF);
        double rows = (DateTime.Now - t1).TotalMilliseconds / new[] { 90000, 45000, 15000, 7500, 3750, 1500, 750, 250, 125, 62 }[speed];
        // The trace of each pen runs along time at the place of its value: across the paper for the
        // vertical chart (x grows with the value), down it for the horizontal one (y falls).
        int[] at = new int[3];
        for (int i = 0; i < 3; i++)
        {
            int[] n1 = Count(b1, Pen(i).wPen.Color, align == 1), n2 = Paper(Count(b2, Pen(i).wPen.Color, align == 1));
            at[i] = ArgMax(n2);
            int grown = n2[at[i]] - n1[at[i]];
            Assert.InRange(grown, rows * 0.5, rows * 1.5 + 2);
        }
        int step = align == 0 ? 1 : -1;
        Assert.True(step * (at[1] - at[0]) > 100, string.Join(",", at));
        Assert.InRange(at[2] - at[1] - (at[1] - at[0]), -2, 2);
        // Time labels: black text on the strip beside the paper's edge, one text line high along
        // time, never smeared by the moving paper.
        int[] runs = new int[600];
        int run = 0, k = 0, len = align == 0 ? b2.Height : b2.Width;
        for (int t = 0; t < len; t++)
        {
            bool text = false;
            for (int a = 30; a < 90 && !text; a++)
                text = (align == 0 ? b2.GetPixel(a, t) : b2.GetPixel(t, a)).GetBrightness() < 0.3;
            if (text) run++;
            else if (run > 0) { runs[k++] = run; run = 0; }
        }
        Assert.True(k >= 3, "labels: " + k);
        Assert.InRange(runs.Max(), 5, 14);
    }

    [Fact]
    public void SetpointMarksTheChartAtItsValue()
    {
        Show(s => { s.Graphic.Visible = 1; s.Graphic.UstEnable = 1; Ust(0, 1, "60"); });
        Bitmap b = Grab(form.GraphikF);
        int[] n = Count(b, Color.Red, false);
        // The line of a max setpoint and its red tick run down the whole paper at 60 of 0..100,
        // the paper lying between the perforation bands (25 pixels) inside the 3-pixel frame.
        int lp = 3 + 25, rp = b.Width - 1 - 3 - 25, x60 = lp + (int)(60 / (100.0 / (rp - lp + 1)));
        int[] full = Enumerable.Range(0, n.Length).Where(x => n[x] > b.Height / 2).ToArray();
        Assert.NotEmpty(full);
        Assert.All(full, x => Assert.InRange(x, x60 - 3, x60 + 2));
    }

    [Fact]
    public void HistogramBarsStandAsHighAsTheValues()
    {
        Show(s => s.Gistogram.Visible = 1);
        Bitmap b = Grab(form.GistF);
        int[] h = Enumerable.Range(0, 3).Select(i => Count(b, Pen(i).wPen.Color, false).Max()).ToArray();
        Assert.InRange(h[2] / (double)h[0], 3.8, 4.2);
        Assert.InRange(h[1] / (double)h[0], 2.35, 2.65);
    }

    [Fact]
    public void TableShowsEachValueInItsCellAndRedrawsIt()
    {
        Show(s => s.Table.Visible = 1);
        Bitmap b1 = Grab(form.TableF);
        int[][] rows = Enumerable.Range(0, 3).Select(i => Count(b1, Pen(i).wPen.Color, true)).ToArray();
        for (int i = 0; i < 3; i++)
        {
            // The pen's name and value lie in its own third of the table, the cells stand in pen order.
            int third = b1.Height / 3, inside = rows[i].Skip(i * third).Take(third).Sum();
            Assert.True(inside > 500 && inside > 5 * (rows[i].Sum() - inside), "pen " + i);
        }
        Pen(1).cValue = 7;
        Thread.Sleep(1000);
        Bitmap b2 = Grab(form.TableF);
        Assert.NotEqual(Count(b1, Pen(1).wPen.Color, true).Sum(), Count(b2, Pen(1).wPen.Color, true).Sum());
        Assert.Equal(Count(b1, Pen(2).wPen.Color, true), Count(b2, Pen(2).wPen.Color, true));
    }

    [Fact]
    public void DiscreteStripFillsTheLaneOfAnActiveSetpoint()
    {
        Show(s =>
        {
            s.Graphic.Visible = 1;
            s.Graphic.DiskrEnable = 1;
            Ust(0, 1, "10");
            Ust(1, 1, "90");
            for (int i = 0; i < 2; i++) { Pen(0).RefreshPenValues(true); Pen(1).RefreshPenValues(true); }
            s.AddDPen(0, 2);
            s.AddDPen(1, 2);
        });
        Bitmap b = Grab(form.DiskretF);
        // Below the pens' boxes (rows 6-13), on: the lane's band runs across the lane in the pen's
        // colour; off: only its edge line.
        int on = Count(b, Pen(0).wPen.Color, true).Skip(16).Max(), off = Count(b, Pen(1).wPen.Color, true).Skip(16).Max();
        Assert.True(on >= 10, "on " + on);
        Assert.InRange(off, 1, 3);
    }

    [Fact]
    public void ExtendedTableColoursAnAlarmCell()
    {
        PenClass.UstClass u = null;
        Show(s => { s.Type = 1; u = Ust(0, 1, "10"); for (int i = 0; i < 2; i++) Pen(0).RefreshPenValues(true); });
        Assert.True(u.Event);
        int alarm = Count(Grab(form.TablePerfF), Color.OrangeRed, true).Sum();
        Assert.True(alarm > 200, "alarm " + alarm);
        Pen(0).cValue = 2;
        for (int i = 0; i < 2; i++) Pen(0).RefreshPenValues(true);
        Thread.Sleep(1500);
        Assert.Equal(0, Count(Grab(form.TablePerfF), Color.OrangeRed, true).Sum());
    }

    // The screen's picture, kept in the project, is drawn behind the elements once the screen is loaded.
    [Fact]
    public void MnemoComponentsShowTheValuesAndMoveInEditMode()
    {
        ScreenClass.MnemoClass.PlotElementClass digital = null, bar = null, gauge = null;
        ScreenClass s = Show(scr =>
        {
            scr.Type = 2;
            Assert.True(scr.SaveSettings(false));
            using (Bitmap pic = new Bitmap(40, 40))
            using (FileStream f = File.Create(Constants_Enums.PrjDir + dev.PrjName + "\\Screens\\" + scr.Index + "\\" + scr.Mnemo.ImageFileName))
            {
                using (Graphics g = Graphics.FromImage(pic)) g.Clear(Color.Navy);
                pic.Save(f, System.Drawing.Imaging.ImageFormat.Png);
            }
            Assert.True(scr.LoadSettings());
            scr.Mnemo.ElementsArray.Clear();
            digital = Element(scr, Visual.ComponentType.DigitalField, 0, new Rectangle(20, 20, 150, 50));
            bar = Element(scr, Visual.ComponentType.GistogrammField, 1, new Rectangle(200, 20, 60, 200));
            gauge = Element(scr, Visual.ComponentType.GaugeField, 2, new Rectangle(300, 20, 200, 160));
        });
        Bitmap screen = Grab(form.MnemoF);
        Assert.True(Count(screen, Color.Navy, true).Sum() > screen.Width * screen.Height / 2);
        Assert.True(Count(Grab(digital.Component), Color.Black, true).Sum() > 100);
        int full = Count(Grab(bar.Component), Color.Lime, true).Count(n => n > 0);
        Pen(1).cValue = 25;
        Thread.Sleep(1000);
        Assert.InRange(Count(Grab(bar.Component), Color.Lime, true).Count(n => n > 0) * 2.0 / full, 0.9, 1.1);
        // The gauge's hand points to the right at 80 (270 degrees from 30 to 330) and to the left at 20.
        Color hand = ((Visual.AGPgauge)gauge.Component).ArrowSunColor;
        Func<double> handX = () =>
        {
            int[] n = Count(Grab(gauge.Component), hand, false);
            return Enumerable.Range(0, n.Length).Sum(x => (double)x * n[x]) / n.Sum();
        };
        Assert.True(handX() > 100);
        Pen(2).cValue = 20;
        Thread.Sleep(1000);
        Assert.True(handX() < 100);

        UI(() =>
        {
            form.MnemoF.Show(s, true, 0, form.StatusBar.Height, 800, 500);
            form.OnValmetraMenuKeyPressed = form.MnemoF.MnemoScreenForm_KeyDown;
            form.KeyPressed(new KeyEventArgs(Keys.Right));
            form.OnValmetraMenuKeyPressed = null;
        });
        Assert.Equal(304, gauge.Component.Left);
    }

    static ScreenClass.MnemoClass.PlotElementClass Element(ScreenClass s, Visual.ComponentType type, int pen, Rectangle r)
    {
        ScreenClass.MnemoClass.PlotElementClass e = s.Mnemo.AddElement(type);
        e.Component.Bounds = r;
        e.BaseColor = Color.Lime;
        e.AssociatedPen = Pen(pen);
        return e;
    }

    [Fact]
    public void ArchiveViewRedrawsTheArchiveAndScrolls()
    {
        // Pen 1 held 30 for two minutes, then 70; the view shows the time 80 s after the change on
        // top, at 250 ms a row: the change lies 320 rows below the pens' border (row 18).
        DateTime t0 = dev.Now_Time.AddMinutes(-10);
        for (int k = 0; k < 120; k++) Pen(0).arDB.Add(new DB.PenData(t0.AddSeconds(k * 2), k < 60 ? 30 : 70, 0));
        Assert.True(dev.DataBase.AddBlock(Pen(0)), dev.DataBase.LastErrorMsg);
        ScreenClass s = Show(scr => scr.Graphic.Visible = 1, t0.AddSeconds(200));
        try
        {
            Func<int[]> change = () =>
            {
                Bitmap b = Grab(form.GraphikF);
                int[] n = Paper(Count(b, Pen(0).wPen.Color, false));
                int x70 = ArgMax(n);
                for (int x = x70 - 3; x <= x70 + 3; x++) n[x] = 0;
                int x30 = ArgMax(n);
                // Inside the red frame the 70 column ends where the 30 column begins.
                int y70 = Enumerable.Range(3, b.Height - 6).Last(y => b.GetPixel(x70, y).ToArgb() == Pen(0).wPen.Color.ToArgb());
                int y30 = Enumerable.Range(3, b.Height - 6).First(y => b.GetPixel(x30, y).ToArgb() == Pen(0).wPen.Color.ToArgb());
                return new[] { x30, x70, y30, y70, (b.Width - 56) * 40 / 100 };
            };
            int[] c = change();
            Assert.InRange(c[1] - c[0], c[4] - 3, c[4] + 3);
            Assert.InRange(c[2], 330, 360);
            Assert.InRange(c[3], 330, 360);
            // Held Up: the paper runs into the future, so the change moves down.
            DateTime top = dev.ArhDT;
            s.UpBtn = true;
            Thread.Sleep(1000);
            s.UpBtn = false;
            Thread.Sleep(500);
            Assert.True(dev.ArhDT > top.AddSeconds(1));
            Assert.True(change()[2] > c[2] + 3);
        }
        finally
        {
            UI(() => { while (!dev.HideScreen()) Application.DoEvents(); dev.TypeOfScreenData = 0; });
        }
    }

    [Fact]
    public void ScreensSwitchWithTheirLayout()
    {
        Show(s => { s.Graphic.Visible = s.Gistogram.Visible = s.Table.Visible = 1; });
        Form[] parts = { form.GistF, form.GraphikF, form.TableF };
        Assert.All(parts, f => Assert.True(f.Visible));
        for (int i = 0; i < 3; i++)
            for (int j = i + 1; j < 3; j++)
                Assert.False(parts[i].Bounds.IntersectsWith(parts[j].Bounds), parts[i].Bounds + " " + parts[j].Bounds);
        Assert.Equal(new Rectangle(0, form.StatusBar.Height, 799, 599 - form.ControlPnl.Height - form.StatusBar.Height + 1),
            Rectangle.Union(Rectangle.Union(parts[0].Bounds, parts[1].Bounds), parts[2].Bounds));
        UI(() =>
        {
            if (dev.Screen.Count < 2) dev.AddScreen("").Type = 1;
            ((ScreenClass)dev.Screen[1]).AddPen(0, 0);
            form.KeyPressed(new KeyEventArgs(Keys.Right));
        });
        Thread.Sleep(1000);
        Assert.Equal("2", form.ScrNumTxt.Text);
        Assert.True(form.TablePerfF.Visible);
        Assert.False(form.GraphikF.Visible);
    }

    [Fact]
    public void SetpointTestSweepsThePenAndTheScreenshotKeyWritesTheScreen()
    {
        Show(s => { });
        Ust(0, 1, "50");
        Pen(0).cValue = 50;
        UI(() => { while (!dev.HideScreen()) Application.DoEvents(); Assert.True(dev.SetTestMode()); });
        Threads.StartThreads();
        try
        {
            Thread.Sleep(1500);
            double[] v = Enumerable.Range(0, 5).Select(i => { Thread.Sleep(300); return Pen(0).cValue; }).ToArray();
            Assert.True(form.GistF.Visible);
            Assert.All(v, x => Assert.InRange(x, 50 - 6.25 - 0.5, 50 + 6.25 + 0.5));
            Assert.True(v.Distinct().Count() > 2);

            UI(() => form.KeyPressed(new KeyEventArgs(Keys.Snapshot)));
            Bitmap screen = Grab(form);
            string shot = Directory.GetFiles(Constants_Enums.StorageDir + "/Screenshots", "*.bmp").Single();
            using (Bitmap b = new Bitmap(shot))
            {
                Assert.Equal(new Size(800, 600), b.Size);
                Point menu = form.ModeNameLbl.Location;
                Assert.Equal(screen.GetPixel(menu.X + 2, menu.Y + 2), b.GetPixel(menu.X + 2, menu.Y + 2));
                Assert.True(Count(b, Pen(0).wPen.Color, true).Sum() > 1000);
            }
        }
        finally
        {
            Threads.StopThreads();
            UI(() => { while (!dev.HideScreen()) Application.DoEvents(); dev.CloseTestMode(); });
        }
    }
}
