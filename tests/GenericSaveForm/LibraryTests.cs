/*
 * Exercises the GenericSaveForm controls and helpers with xUnit facts. The subjects are a form
 * that keeps its geometry and a settings object in an XML file, a message panel fed from other
 * threads, a collapsing splitter, a list view whose last column fills the rest, small timers and
 * monitors, and the fastJSON formatter and parameters. Controls are built and read inside Ui.Run,
 * while producers run on threads of their own and the tests poll with Ui.WaitUntil or SpinWait.
 * One splitter case starts Tests.exe as a child process and checks what it prints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GenericSaveForm;
using Xunit;

/// <summary>
/// Settings type that GetSettingsObject is asked for by type; its one field is what the round trip
/// checks.
/// </summary>
public class SampleSettings
{
    public string LastConfigPath;
}

public class GenericSavFormTests
{
    [Fact]
    public void KeepsGeometryAndSettingsAcrossLoadsAndStartsFromDefaultsWithoutFile()
    {
        // A fresh file name on each run means no earlier run's geometry or settings can leak in.
        string file = Path.Combine(Path.GetTempPath(), "gsf_" + Guid.NewGuid().ToString("N") + ".xml");
        Ui.Run(() =>
        {
            GenericSavForm first = new GenericSavForm(file);
            first.Show();
            // Set after Show; the second load expects exactly this location and size back.
            first.Bounds = new Rectangle(40, 50, 333, 222);
            ((SampleSettings)first.GetSettingsObject(typeof(SampleSettings))).LastConfigPath = "a.cfg";
            first.Close();
        });
        // Closing the first form is what wrote the file, so it must exist before the second form
        // loads it.
        Assert.True(File.Exists(file));

        Rectangle bounds = Rectangle.Empty;
        string kept = Ui.Run(() =>
        {
            GenericSavForm second = new GenericSavForm(file);
            second.Show();
            bounds = second.Bounds;
            string path = ((SampleSettings)second.GetSettingsObject(typeof(SampleSettings))).LastConfigPath;
            second.Close();
            return path;
        });
        Assert.Equal("a.cfg", kept);
        Assert.Equal(new Size(333, 222), bounds.Size);
        Assert.Equal(new Point(40, 50), bounds.Location);

        // A file that is not XML must not throw: the third form starts from defaults, so the field
        // stays null.
        File.WriteAllText(file, "not xml");
        string fresh = Ui.Run(() =>
        {
            GenericSavForm third = new GenericSavForm(file);
            third.Show();
            string path = ((SampleSettings)third.GetSettingsObject(typeof(SampleSettings))).LastConfigPath;
            third.Dispose();
            return path;
        });
        Assert.Null(fresh);
        File.Delete(file);
    }
}

public class AsyncMessControlTests
{
    [Fact]
    public void ShowsMessagesFromOtherThreadsByClassCountsClearsAndWritesTheLog()
    {
        string log = Path.Combine(Path.GetTempPath(), "amc_" + Guid.NewGuid().ToString("N") + ".log");
        Form form = null;
        AsyncMessControl panel = null;
        ErrorList list = null;
        Ui.Run(() =>
        {
            form = new Form();
            panel = new AsyncMessControl();
            panel.Dock = DockStyle.Fill;
            panel.LoggerFileName = log;
            // With writing on, messages go to LoggerFileName whatever the view's class filter is,
            // which the file checks at the end rely on.
            panel.WithWritingToFile = true;
            form.Controls.Add(panel);
            form.Show();
            list = panel.Controls.OfType<ErrorList>().Single();
        });
        // The count is read from the label named label_count_mess as text.
        Label count = Ui.Run(() => panel.Controls.OfType<Panel>().Single().Controls.OfType<Label>().Single(l => l.Name == "label_count_mess"));

        // The errors-only view drops the warning but the file gets both.
        new Thread(() =>
        {
            panel.AddMessage(MessClass.Warning, "disk warm");
            panel.AddMessage(MessClass.Error, "disk full");
        }).Start();
        // WaitUntil polls because messages added from another thread reach the list later.
        Assert.True(Ui.WaitUntil(() => list.Count == 1 && list.Items[0].Text.EndsWith("disk full")));
        Assert.Equal("1", Ui.Run(() => count.Text));

        // Widening the filter to Info lets the static post through; PostStaticMessage reaches the
        // panel without a reference to it.
        Ui.Run(() => panel.SetMessageClass(MessClass.Info));
        AsyncMessControl.PostStaticMessage(MessClass.Info, "posted info");
        Assert.True(Ui.WaitUntil(() => list.Count == 2 && list.Items[1].Text.EndsWith("posted info")));

        // Clear empties both the list and the count label.
        Ui.Run(() => panel.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Clear").PerformClick());
        Assert.Equal(0, Ui.Run(() => list.Count));
        Assert.Equal("0", Ui.Run(() => count.Text));

        // Added and posted from several threads at once, each message is written once (the Errors
        // view keeps the warnings out of the list).
        Ui.Run(() => panel.SetMessageClass(MessClass.Error));
        // 4 threads × 250 iterations × 2 messages gives the 2000 Warning lines counted below.
        System.Threading.Tasks.Parallel.For(0, 4, t =>
        {
            for (int i = 0; i < 250; i++)
            {
                panel.AddMessage(MessClass.Warning, "added");
                AsyncMessControl.PostStaticMessage(MessClass.Warning, "posted");
            }
        });
        // Only this burst's lines end in Warning,added or Warning,posted, so earlier messages are
        // not counted.
        Func<int> handled = () => File.ReadAllLines(log).Count(l => l.EndsWith("Warning,added") || l.EndsWith("Warning,posted"));
        // The 15-second limit allows the file writes to lag behind the producers.
        Assert.True(SpinWait.SpinUntil(() => handled() == 2000, 15000));

        string written = File.ReadAllText(log);
        Assert.Contains("Warning,disk warm", written);
        Assert.Contains("Error,disk full", written);
        Assert.Contains("Info,posted info", written);
        // The private messenger is fetched while the form still exists, then checked after
        // disposal.
        LocMessanger main = Window.Get<LocMessanger>(panel, "_LocMessangerMain");
        Ui.Run(() => form.Dispose());
        // A post after the form is disposed is expected to leave the main messenger's text at
        // LocMessanger,Main,0.
        AsyncMessControl.PostStaticMessage(MessClass.Error, "after close");
        Assert.Equal("LocMessanger,Main,0", main.ToString());
    }
}

public class UserSplitterTests
{
    [Fact]
    public void GripClickCollapsesToMinSizeAndTheNextRestoresThePosition()
    {
        Form form = null;
        Panel side = null;
        UserSplitter splitter = null;
        Ui.Run(() =>
        {
            form = new Form();
            form.ClientSize = new Size(600, 400);
            side = new Panel();
            // Both controls dock left; side, added later, is docked first at the form's edge, with
            // the splitter to its right resizing it.
            side.Dock = DockStyle.Left;
            side.Width = 200;
            splitter = new UserSplitter();
            splitter.Dock = DockStyle.Left;
            form.Controls.Add(splitter);
            form.Controls.Add(side);
            form.Show();
        });
        Action clickGrip = () => Ui.Run(() =>
        {
            // A Y of half the splitter's height puts the click on the middle of the grip.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 1, splitter.Height / 2, 0);
            // OnMouseUp is protected, so it is invoked through reflection with a synthetic event.
            typeof(Control).GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(splitter, new object[] { e });
        });

        clickGrip();
        // The first click collapses the splitter: SplitPosition drops to MinSize and side shrinks
        // to 0; WaitUntil allows the toggle to happen later.
        Assert.True(Ui.WaitUntil(() => splitter.SplitPosition == splitter.MinSize && side.Width == 0, 5000));
        clickGrip();
        // The second click restores the 200-pixel width.
        Assert.True(Ui.WaitUntil(() => side.Width == 200, 5000));
        Ui.Run(() => form.Dispose());

        // In a process of its own: the grip is clicked and its form closes before the toggle is due.
        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe") + "\" splitter");
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        // The child prints CLOSED after sleeping past the toggle, so its disposed form must not
        // stop or hang the child first; Output fails the test if the child never ends.
        Assert.Contains("CLOSED", ProgramFixture.Output(System.Diagnostics.Process.Start(psi)));
    }
}

public class ListViewExTests
{
    [Fact]
    public void LastColumnTakesTheWidthTheOthersLeave()
    {
        int last = Ui.Run(() =>
        {
            Form form = new Form();
            form.ClientSize = new Size(400, 300);
            ListViewEx list = new ListViewEx();
            list.View = View.Details;
            list.Dock = DockStyle.Fill;
            list.Columns.Add("a", 100);
            list.Columns.Add("b", 150);
            list.Columns.Add("c", 20);
            form.Controls.Add(list);
            form.Show();
            // The resize comes after Show, so the last column has to follow a later resize and not
            // only the first layout.
            form.ClientSize = new Size(600, 300);
            // This subtracts what the last column would get with no margin, list width minus 250
            // for the other two columns, which leaves only the margin; for example 346 − (600 −
            // 250) = −4.
            int width = list.Columns[2].Width - (list.Width - 250);
            form.Dispose();
            return width;
        });
        // 4 pixels of margin without a vertical scroll bar, 24 with one.
        Assert.Contains(last, new[] { -4, -24 });
    }
}

public class MessageControlTests
{
    [Fact]
    public void WinTimerTicksEveryPeriodOnItsOwnThreadUntilStopped()
    {
        WinTimer timer = new WinTimer();
        timer.Period = 50;
        List<int> threads = new List<int>();
        // The lock is needed because ticks land on another thread while the test reads the list.
        timer._Tick += () => { lock (threads) threads.Add(Thread.CurrentThread.ManagedThreadId); };
        timer.Start();
        Thread.Sleep(400);
        timer.Stop();
        Thread.Sleep(100);
        int ticks;
        lock (threads) ticks = threads.Count;
        // A 50 ms period over 400 ms gives about 8 ticks; the range 3 to 9 allows for a slow
        // start.
        Assert.InRange(ticks, 3, 9);
        Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threads);
        // After Stop plus a 100 ms drain, 200 ms more must add no ticks.
        Thread.Sleep(200);
        lock (threads) Assert.Equal(ticks, threads.Count);
    }

    [Fact]
    public void PeriodTimerIsTrueAtMostOncePerPeriod()
    {
        PeriodTimer pt = new PeriodTimer(300);
        // Now is true on its first read, then false until 300 ms have passed; 350 ms later it is
        // true once more.
        Assert.True(pt.Now);
        Assert.False(pt.Now);
        Thread.Sleep(350);
        Assert.True(pt.Now);
        Assert.False(pt.Now);
    }

    [Fact]
    public void NewObjectMonitorReportsOnlyChanges()
    {
        NewObjectMonitor<string> m = new NewObjectMonitor<string>();
        // IsNew compares with the last value seen: repeating "a" is false, while a change to "b"
        // is true.
        Assert.True(m.IsNew("a"));
        Assert.False(m.IsNew("a"));
        Assert.True(m.IsNew("b"));
    }
}

public class FastJsonTests
{
    [Fact]
    public void PrettyPrintIndentsNestingAndKeepsStringsVerbatim()
    {
        // The string value holds commas, braces, a colon and escaped quotes, none of which may
        // break lines or indent; the space in "[2, 3]" is not kept.
        string pretty = fastJSON.Formatter.PrettyPrint("{\"a\":1,\"b\":[2, 3],\"s\":\"x, {y}: \\\"z\\\"\"}");
        // Each level indents by three spaces, keys are followed by " : ", and lines are joined
        // with Environment.NewLine.
        string expected = string.Join(Environment.NewLine, new[]
        {
            "{",
            "   \"a\" : 1,",
            "   \"b\" : [",
            "      2,",
            "      3",
            "   ],",
            "   \"s\" : \"x, {y}: \\\"z\\\"\"",
            "}"
        });
        Assert.Equal(expected, pretty);
    }

    [Fact]
    public void FixValuesTurnsOffGlobalTypesOnlyWithoutExtensions()
    {
        // FixValues derives UsingGlobalTypes, which stays true while UseExtensions is on and turns
        // false once it is off.
        fastJSON.JSONParameters p = new fastJSON.JSONParameters();
        p.FixValues();
        Assert.True(p.UsingGlobalTypes);
        p.UseExtensions = false;
        p.FixValues();
        Assert.False(p.UsingGlobalTypes);
    }
}
