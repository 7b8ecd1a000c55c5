/*
 * Drives the running tray program's main form through a shared fixture, the way a user would.
 * Tests set the device description with SetDevices, start a scan or click a menu item, and then
 * read back the tree, status labels, log list or dialogs. All window work goes through Ui.Run on
 * the one UI thread. Modal dialogs are opened with Ui.Post and closed from the test thread with
 * Ui.WaitForForm and Ui.Answer. Every test shares one program instance, so a test that changes
 * devices, settings or files puts the fixture's defaults back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using SolriNor;
using Xunit;

/// <summary>
/// Shares the Program collection with ServiceTests, so both classes run one after the other against
/// the same running program rather than in parallel.
/// </summary>
[Collection("Program")]
public class ProgramTests
{
    /// <summary>
    /// Fixture handed in by xUnit; every test reads and drives the program's form through it.
    /// </summary>
    private readonly ProgramFixture P;

    public ProgramTests(ProgramFixture fixture)
    {
        P = fixture;
    }

    [Fact]
    public void StartRestoresSettingsListsPortsStartsServersCountsDaqScansAndHides()
    {
        // ShowUI is set back to false below, so the start done by the fixture is expected to have
        // ended with the form hidden.
        Assert.True(P.HiddenAfterStart);
        // With ShowUI on, the start timer's tick must leave the form visible. The flag is cleared
        // again afterwards, so later tests keep the hidden start.
        GloabalUserSettingsContainer._UserSettings.ShowUI = true;
        Ui.Run(() =>
        {
            P.Form.Show();
            // Invokes the private timer handler through reflection, as the timer would, with a
            // null sender.
            Window.Call(P.Form, "timer_start_Tick", null, EventArgs.Empty);
            Assert.True(P.Form.Visible);
            P.Form.Hide();
        });
        GloabalUserSettingsContainer._UserSettings.ShowUI = false;
        // The fixture's settings file holds SingleMode true, so the mode label reads Single; the
        // settings test shows Multiple once SingleMode is off.
        Assert.Equal("Single", Ui.Run(() => P.Get<ToolStripStatusLabel>("toolStripStatusLabel_mode").Text));
        // One DAQ device is counted, matching the single HYTEK USB DAQ line in the default scan.
        Assert.Equal(1, P.Get<CommandExec>("_CommandExec").DAQ_DeviceNum);
        // The command server listens on 45876, the same port that ServiceTests sends its framed
        // requests to.
        using (TcpClient client = new TcpClient("localhost", 45876))
            Assert.True(client.Connected);
    }

    [Fact]
    public void WithoutPortsTheStartSaysSoUnlessSilent()
    {
        // Start may replace the global settings holder, so the current one is kept and put back in
        // finally.
        UserSettingsHolder settings = GloabalUserSettingsContainer._UserSettings;
        try
        {
            // An empty device description leaves no serial ports, which makes start show its
            // warning.
            P.SetDevices("");
            // Post, not Run, because start blocks in a modal message box until the test answers
            // it. The event is set once Start and Hide have both returned.
            ManualResetEvent started = Ui.Post(() => P.Start().Hide());
            Ui.Answer(Ui.WaitForForm("No serial ports detected"), DialogResult.OK);
            Assert.True(started.WaitOne(10000));

            // SilentMode must suppress the warning. SingleMode is written too, so the restored
            // settings keep the fixture's mode.
            File.WriteAllText(P.SettingsFile, "{\"SilentMode\":true,\"SingleMode\":true}");
            started = Ui.Post(() => P.Start().Hide());
            Assert.True(started.WaitOne(10000));
            // No open window may carry the warning text. OpenForms is read on the UI thread.
            Assert.False(Ui.Run(() => Application.OpenForms.Cast<Form>().Any(f => Window.Texts(f).Contains("No serial ports"))));
        }
        finally
        {
            // Puts back the devices, the settings file and the holder. The logger is pointed back
            // at the form's log so that later tests find their messages in its list.
            P.SetDevices(ProgramFixture.Devices);
            File.WriteAllText(P.SettingsFile, "{\"SingleMode\":true}");
            GloabalUserSettingsContainer._UserSettings = settings;
            Logger.SetLoggerHolder(P.Get<LogForm>("_LogForm"));
        }
    }

    [Fact]
    public void ScanShowsPortsDevicesDaqStatusAndDevicesOnline()
    {
        P.SetDevices(ProgramFixture.Devices);
        // Each port is a top-level line followed by its devices, indented two spaces; the
        // bracketed number is the node's image. In the default list, QL3 at revision 375 gets 3,
        // SP-1 gets 4, the Nama MS2 gets 2, the blocked COM3 gets 6 and the DAQ gets 7.
        Assert.Equal(new[]
        {
            "COM1, CCTalk [0]",
            "  QL3, 375, #100231, CFG12, CCTAddress=2, CRC16 [3]",
            "  SP-1, 102, #7788, CCTAddress=40, CHECKSUM [4]",
            "COM2, Nama [0]",
            "  MS2, 210, #55 [2]",
            "COM3 Blocked [6]",
            "HYTEK USB DAQ [7]"
        }, P.Rescan());
    }

    [Fact]
    public void DeviceImagesFollowTheProductCodeRules()
    {
        // DEVICE fields are port, protocol, product code, serial, software revision, config name
        // ('-' for none), ccTalk address (-1 for none) and checksum type. For example, "QL3 100231
        // 375 CFG12 2 CRC16" is shown as "QL3, 375, #100231, CFG12, CCTAddress=2, CRC16".
        P.SetDevices("PORT COM1\n" +
            "DEVICE COM1 CCTALK SP-2 1 1 - 3 CHECKSUM\nDEVICE COM1 CCTALK SP-3 2 1 - 4 CHECKSUM\n" +
            "DEVICE COM1 CCTALK RFID-1 3 1 - 5 CHECKSUM\nDEVICE COM1 CCTALK QL1 4 1 - 6 CHECKSUM\n" +
            "DEVICE COM1 CCTALK MSC 5 1 - 7 CHECKSUM\nDEVICE COM1 CCTALK XYZ 6 1 - 8 CHECKSUM\n" +
            "DEVICE COM1 CCTALK SP-1/QL1 7 1 - 9 CHECKSUM\nDEVICE COM1 CCTALK MS3 8 376 - 10 CHECKSUM\n" +
            "DEVICE COM1 CCTALK QL3 9 375 - 11 CHECKSUM\nDEVICE COM1 CCTALK QL3 10 380 - 12 CHECKSUM\n" +
            "DEVICE COM1 CCTALK - 12 1 - 13 CHECKSUM\nDEVICE COM2 NAMA QL2 11 1 - -1 CHECKSUM\n");
        try
        {
            // Expected images by product: SP-2 and SP-3 get 5, RFID-1 gets 8, and QL1, MSC and
            // SP-1/QL1 get 1. MS3 at 376 and QL3 at 375 get 3, unknown XYZ and a blank product get
            // 9, and the Nama QL2 gets 2.
            Assert.Equal(new[]
            {
                "COM1, CCTalk [0]",
                "  SP-2, 1, #1, CCTAddress=3, CHECKSUM [5]",
                "  SP-3, 1, #2, CCTAddress=4, CHECKSUM [5]",
                "  RFID-1, 1, #3, CCTAddress=5, CHECKSUM [8]",
                "  QL1, 1, #4, CCTAddress=6, CHECKSUM [1]",
                "  MSC, 1, #5, CCTAddress=7, CHECKSUM [1]",
                "  XYZ, 1, #6, CCTAddress=8, CHECKSUM [9]",
                "  SP-1/QL1, 1, #7, CCTAddress=9, CHECKSUM [1]",
                "  MS3, 376, #8, CCTAddress=10, CHECKSUM [3]",
                "  QL3, 375, #9, CCTAddress=11, CHECKSUM [3]",
                "  , 1, #12, CCTAddress=13, CHECKSUM [9]",
                "COM2, Nama [0]",
                "  QL2, 1, #11 [2]",
                "HYTEK USB DAQ [7]"
            }, P.Rescan());
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
        }
    }

    [Fact]
    public void EveryScanEntryFindsWhatTheBusNowHolds()
    {
        // Three ways to start a scan: the two menu items, and the S key sent to the tree through
        // its protected OnKeyDown.
        Action[] entries =
        {
            () => P.Click("rescanToolStripMenuItem"),
            () => P.Click("scanToolStripMenuItem"),
            () => Ui.Run(() => Window.Call(P.Get<TreeView>("treeView1"), "OnKeyDown", new KeyEventArgs(Keys.S)))
        };
        try
        {
            for (int i = 0; i < entries.Length; i++)
            {
                // Each entry adds its own Nama port (COM5, COM6 or COM7, with serials 90, 91 and
                // 92), so a pass proves that this entry itself scanned.
                P.SetDevices(ProgramFixture.Devices + "DEVICE COM" + (5 + i) + " NAMA QL2 9" + i + " 1 - -1 CHECKSUM\n");
                entries[i]();
                // The test waits because the scan ends asynchronously. The shared loop variable i
                // is still current here, since WaitUntil returns before the loop advances.
                Assert.True(Ui.WaitUntil(() => P.Get<TreeView>("treeView1").Nodes.Cast<TreeNode>().Any(n => n.Text == "COM" + (5 + i) + ", Nama")), "scan entry " + i);
            }
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
            // Rescans so the tree shows the default devices again for the next test.
            P.Rescan();
        }
    }

    /// <summary>
    /// Returns the texts of rows in the log form's error list that end with the given text. The
    /// list is the single ErrorList among the children of the form's first control.
    /// </summary>
    private string[] Logged(string end)
    {
        return Ui.Run(() => P.Get<LogForm>("_LogForm").Controls[0].Controls.OfType<GenericSaveForm.ErrorList>().Single()
            .Items.Cast<ListViewItem>().Select(i => i.Text).Where(t => t.EndsWith(end)).ToArray());
    }

    [Fact]
    public void ALeftClickOnTheTrayIconRescansAndARightClickOnlyOpensItsMenu()
    {
        // As Mono raises them: NotifyIcon.OnMouseUp opens the menu on a right click, then raises Click and MouseClick.
        Action<MouseButtons> click = b => Ui.Run(() => Window.Call(P.Get<NotifyIcon>("notifyIcon1"), "OnMouseUp", new MouseEventArgs(b, 1, 0, 0, 0)));
        // A right click opens this menu, and a left click should rescan.
        ContextMenuStrip menu = P.Get<ContextMenuStrip>("contextMenuStrip_rmouse");
        P.Click("showLogToolStripMenuItem");
        LogForm log = P.Get<LogForm>("_LogForm");
        // The All filter is chosen so the manual rescan entries can be counted in the list.
        Ui.Run(() => Window.Find<RadioButton>(log, "All").Checked = true);
        // The count is taken first because earlier tests may already have logged manual rescans;
        // exactly one more is expected after the left click.
        int before = Logged(",Manual rescan").Length;
        // The added COM5 shows in the tree only after a rescan, so a changed tree proves a rescan
        // ran.
        P.SetDevices(ProgramFixture.Devices + "DEVICE COM5 NAMA QL2 95 1 - -1 CHECKSUM\n");
        try
        {
            List<string> tree = P.Tree();
            // A right click must show the menu and leave the tree unchanged, meaning no rescan
            // happened.
            click(MouseButtons.Right);
            Assert.True(Ui.Run(() => menu.Visible));
            Assert.Equal(tree, P.Tree());
            click(MouseButtons.Left);
            Assert.True(Ui.WaitUntil(() => P.Tree().Contains("COM5, Nama [0]") && Logged(",Manual rescan").Length == before + 1));
        }
        finally
        {
            // Closes the menu, restores the Errors filter and hides the log, so later tests see
            // the usual state.
            Ui.Run(() => { menu.Close(); Window.Find<RadioButton>(log, "Errors").Checked = true; log.Hide(); });
            P.SetDevices(ProgramFixture.Devices);
            P.Rescan();
        }
    }

    /// <summary>
    /// Selects the named node, opens the properties dialog from its menu item and returns its rows
    /// as name=value. The click is posted because the dialog is modal; done confirms the handler
    /// returned after OK.
    /// </summary>
    private List<string> Properties(string node)
    {
        Ui.Run(() => P.Get<TreeView>("treeView1").SelectedNode = P.Node(node));
        ManualResetEvent done = Ui.Post(() => P.Get<ToolStripMenuItem>("propertiesToolStripMenuItem").PerformClick());
        Form props = Ui.WaitForForm(" Properties");
        List<string> rows = Ui.Run(() => Window.Get<ListView>(props, "listView1").Items.Cast<ListViewItem>()
            .Select(i => i.Text + "=" + i.SubItems[1].Text).ToList());
        Ui.Answer(props, DialogResult.OK);
        Assert.True(done.WaitOne(10000));
        return rows;
    }

    [Fact]
    public void PropertiesListTheDeviceAndVerifiableOnlyForMs3Above375()
    {
        // The QL3 at revision 375 must show Verifiable=No, and the MS3 at 376 must show Yes.
        P.SetDevices("PORT COM1\nDEVICE COM1 CCTALK QL3 100231 375 CFG12 2 CRC16\nDEVICE COM2 CCTALK MS3 9 376 - 3 CHECKSUM\n");
        try
        {
            P.Rescan();
            // Config Name, Serial Number and Software Revision come straight from the QL3's DEVICE
            // fields.
            Assert.Equal(new[] { "Config Name=CFG12", "Product Code=QL3", "Serial Number=100231", "Software Revision=375", "Verifiable=No" },
                Properties("QL3"));
            Assert.Equal("Verifiable=Yes", Properties("MS3").Last());
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
            P.Rescan();
        }
    }

    /// <summary>
    /// Hovers the node first, because the address item acts on the hovered device. The dialog must
    /// open showing the current address, which is the text after the last '=' of the node name (2
    /// for "CCTAddress=2").
    /// </summary>
    private void SetAddress(string node, string text)
    {
        Ui.Run(() => Window.Call(P.Get<TreeView>("treeView1"), "OnNodeMouseHover", new TreeNodeMouseHoverEventArgs(P.Node(node))));
        ManualResetEvent done = Ui.Post(() => P.Get<ToolStripMenuItem>("setCCTalkAddressToolStripMenuItem").PerformClick());
        Form dialog = Ui.WaitForForm("Set CCTalkAddress");
        Ui.Run(() =>
        {
            Assert.Equal(node.Split('=').Last(), Window.Get<TextBox>(dialog, "textBox_address").Text);
            Window.Get<TextBox>(dialog, "textBox_address").Text = text;
            Window.Get<Button>(dialog, "button_set").PerformClick();
        });
        Assert.True(done.WaitOne(10000));
    }

    [Fact]
    public void SetCCTalkAddressMovesTheHoveredDeviceAndIgnoresTextThatIsNotAByte()
    {
        P.SetDevices(ProgramFixture.Devices);
        P.Rescan();
        try
        {
            // After the move, a scan completes and the QL3 line shows address 77 instead of 2.
            SetAddress("QL3, 375, #100231, CFG12, CCTAddress=2", "77");
            Assert.True(P.ScanComplete());
            Assert.True(Ui.WaitUntil(() => P.Tree().Contains("  QL3, 375, #100231, CFG12, CCTAddress=77, CRC16 [3]")));

            // 300 does not fit a byte (0 to 255), so the address stays 77 even after a full
            // rescan.
            SetAddress("QL3, 375, #100231, CFG12, CCTAddress=77", "300");
            Assert.Contains("  QL3, 375, #100231, CFG12, CCTAddress=77, CRC16 [3]", P.Rescan());
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
            P.Rescan();
        }
    }

    [Fact]
    public void RandomizeGivesEveryCCTalkDeviceOnThePortANewAddress()
    {
        P.SetDevices(ProgramFixture.Devices);
        P.Rescan();
        try
        {
            // Selecting COM1 and raising the tree menu's Opening event prepares the menu for that
            // port before the randomize item is clicked.
            Ui.Run(() =>
            {
                P.Get<TreeView>("treeView1").SelectedNode = P.Node("COM1");
                Window.Call(P.Get<ContextMenuStrip>("contextMenuStripTree"), "OnOpening", new System.ComponentModel.CancelEventArgs());
            });
            ManualResetEvent done = Ui.Post(() => P.Get<ToolStripMenuItem>("randomizeCCTalkAddrToolStripMenuItem").PerformClick());
            Ui.Answer(Ui.WaitForForm("You sure ?"), DialogResult.Yes);
            Assert.True(done.WaitOne(10000));
            Assert.True(P.ScanComplete());
            // Takes the number after "CCTAddress=", so "…CCTAddress=2, CRC16 [3]" gives "2". Both
            // ccTalk devices on COM1 must leave their old addresses 2 and 40, and must differ from
            // each other.
            List<string> addresses = P.Tree().Where(l => l.Contains("CCTAddress=")).Select(l => l.Split('=')[1].Split(',')[0]).ToList();
            Assert.Equal(2, addresses.Count);
            Assert.DoesNotContain("2", addresses);
            Assert.DoesNotContain("40", addresses);
            Assert.NotEqual(addresses[0], addresses[1]);
        }
        finally
        {
            P.SetDevices(ProgramFixture.Devices);
            P.Rescan();
        }
    }

    [Fact]
    public void ShowLogListsTheMessagesByItsFilterAndOpensAgainAfterClosing()
    {
        // A fresh id keeps messages from earlier tests out of the counts.
        string id = Guid.NewGuid().ToString("N");
        Logger.Log(ErrorLevel.FATAL_ERROR, "fatal " + id);
        Logger.Log(ErrorLevel.WARNING, "warning " + id);
        P.Click("showLogToolStripMenuItem");
        LogForm log = P.Get<LogForm>("_LogForm");
        Func<string[]> shown = () => Logged(id);
        // Under the default filter only the fatal message is listed.
        Assert.True(Ui.WaitUntil(() => shown().Length == 1));
        Assert.EndsWith("fatal " + id, shown()[0]);

        // After switching to All, the new verbose message joins the fatal one, making two rows.
        Ui.Run(() => Window.Find<RadioButton>(log, "All").Checked = true);
        Logger.Log(ErrorLevel.VERBOSE, "verbose " + id);
        Assert.True(Ui.WaitUntil(() => shown().Length == 2));

        // Closing must only hide the log, not dispose it, so the same instance reopens with its
        // rows kept.
        Ui.Run(() => log.Close());
        Assert.False(Ui.Run(() => log.Visible || log.IsDisposed));
        P.Click("showLogToolStripMenuItem");
        Assert.True(Ui.Run(() => log.Visible));
        Assert.Equal(2, shown().Length);
        Ui.Run(() => log.Hide());
    }

    /// <summary>
    /// Opens the settings dialog from its menu item and lets edit change and close it on the UI
    /// thread. It then waits for the menu handler to return. Controls are found by their text.
    /// </summary>
    private void Settings(Action<Form> edit)
    {
        ManualResetEvent done = Ui.Post(() => P.Get<ToolStripMenuItem>("settingsToolStripMenuItem").PerformClick());
        Form settings = Ui.WaitForForm("Settings");
        Ui.Run(() => edit(settings));
        Assert.True(done.WaitOne(10000));
    }

    [Fact]
    public void SettingsOkSavesAndAppliesAndCancelKeepsThem()
    {
        UserSettingsHolder before = GloabalUserSettingsContainer._UserSettings;
        // With the file deleted, only OK can have written the file read back below.
        File.Delete(P.SettingsFile);
        try
        {
            Settings(f =>
            {
                Window.Find<CheckBox>(f, "SingleMode").Checked = false;
                Window.Find<CheckBox>(f, "EnableLogging").Checked = true;
                Window.Find<Button>(f, "OK").PerformClick();
            });
            // OK applies the settings at once: the mode label becomes Multiple and file logging
            // turns on.
            Assert.Equal("Multiple", Ui.Run(() => P.Get<ToolStripStatusLabel>("toolStripStatusLabel_mode").Text));
            Assert.True(Logger.WriteToFile);
            UserSettingsHolder saved = UserSettingsHolder.Restore(P.SettingsFile);
            Assert.False(saved.SingleMode);
            Assert.True(saved.EnableLogging);

            // Cancel must neither apply the edits nor change the global settings.
            Settings(f =>
            {
                Window.Find<CheckBox>(f, "SingleMode").Checked = true;
                Window.Find<CheckBox>(f, "EnableLogging").Checked = false;
                Window.Find<Button>(f, "Cancel").PerformClick();
            });
            Assert.Equal("Multiple", Ui.Run(() => P.Get<ToolStripStatusLabel>("toolStripStatusLabel_mode").Text));
            Assert.True(Logger.WriteToFile);
            Assert.False(GloabalUserSettingsContainer._UserSettings.SingleMode);

            // Restoring a truncated file must not throw and yields SingleMode false. A missing
            // file gives FullRescan false.
            File.WriteAllText(P.SettingsFile, "{\"SingleMode\":tr");
            Assert.False(UserSettingsHolder.Restore(P.SettingsFile).SingleMode);
            Assert.False(SettingsHolder.Restore(P.SettingsFile + ".missing").FullRescan);
        }
        finally
        {
            // Sets the earlier holder back with the fixture's values, then calls ApplyMode so the
            // label reads Single again.
            before.SingleMode = true;
            before.EnableLogging = false;
            GloabalUserSettingsContainer._UserSettings = before;
            File.WriteAllText(P.SettingsFile, "{\"SingleMode\":true}");
            Ui.Run(() => Window.Call(P.Form, "ApplyMode"));
        }
    }

    [Fact]
    public void SaveStateWritesTheStateAndAsksFirstWhenTheScanIsLocked()
    {
        File.Delete(P.StateFile);
        // The exit item writes the state file.
        P.Click("exitToolStripMenuItem");
        Assert.True(File.Exists(P.StateFile));

        File.Delete(P.StateFile);
        // With ScanLocked, saving asks first: No leaves no file, and Yes writes it.
        GloabalUserSettingsContainer._UserSettings.ScanLocked = true;
        try
        {
            foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
            {
                ManualResetEvent done = Ui.Post(() => P.Get<ToolStripMenuItem>("exitToolStripMenuItem").PerformClick());
                Ui.Answer(Ui.WaitForForm("The state file is locked, overwrite?"), answer);
                Assert.True(done.WaitOne(10000));
                Assert.Equal(answer == DialogResult.Yes, File.Exists(P.StateFile));
            }
        }
        finally
        {
            GloabalUserSettingsContainer._UserSettings.ScanLocked = false;
        }
    }

    [Fact]
    public void AboutShowsTheNameAndVersion()
    {
        ManualResetEvent done = Ui.Post(() => P.Get<ToolStripMenuItem>("aboutToolStripMenuItem").PerformClick());
        // The about box text includes the version of the form's assembly.
        Form about = Ui.WaitForForm("Valrara Serial Module v." + typeof(SerialModForm).Assembly.GetName().Version);
        Ui.Answer(about, DialogResult.OK);
        Assert.True(done.WaitOne(10000));
    }

    [Fact]
    public void TheCloseButtonOnlyHidesTheWindowAndShowBringsItBack()
    {
        P.Click("showToolStripMenuItem");
        Assert.True(Ui.Run(() => P.Form.Visible));
        // Closing the main form must hide it, not dispose it, so the show item can bring it back.
        Ui.Run(() => P.Form.Close());
        Assert.False(Ui.Run(() => P.Form.Visible || P.Form.IsDisposed));
        P.Click("showToolStripMenuItem");
        Assert.True(Ui.Run(() => P.Form.Visible));
        Ui.Run(() => P.Form.Hide());
    }

    [Fact]
    public void AfterASendTheTrayBlinksCountsTheDevicesAndEndsWaitScreen()
    {
        // Starts a process named WaitScreen, copied from /bin/sleep so it would run 60 seconds;
        // after the send the program must end it within 5 seconds.
        string waitScreen = Path.Combine(P.Dir, "WaitScreen");
        File.Copy("/bin/sleep", waitScreen, true);
        Process wait = Process.Start(waitScreen, "60");
        try
        {
            // The tray text is cleared, so the count read below must come from this rescan.
            Ui.Run(() => P.Get<NotifyIcon>("notifyIcon1").Text = "");
            P.Rescan();
            // Waits until blinking has stopped and the current icon image index is 1.
            Assert.True(Ui.WaitUntil(() => !P.Get<bool>("BlinkerEnabled") && P.Get<int>("CurrNotifyImageIndex") == 1));
            // Three devices are counted: QL3, SP-1 and MS2 from the default list. The DAQ is not
            // included.
            Assert.Equal("Valrara Serial Module\n3 devices online", Ui.Run(() => P.Get<NotifyIcon>("notifyIcon1").Text));
            Assert.True(wait.WaitForExit(5000));
        }
        finally
        {
            // Ends the process if the program did not, so it does not outlive the test.
            if (!wait.HasExited) wait.Kill();
        }
    }
}
