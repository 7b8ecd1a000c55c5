/*
 * Drives the running program's Config Operations form and the VERIFY_DEVICE TCP command against
 * the simulated bus. Before every fact, the device file is rewritten and the program rescans.
 * Config files are written into the fixture's folder, and the form is opened from the tree's menu.
 * Button handlers are called by name through Window.Call, and message boxes are answered through
 * Ui. The map file ql3_001.zrq in the working directory places the variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MSCPLComms;
using Xunit;

/// <summary>
/// Config operations: the tree menu's ConfigVerifyForm, and VERIFY_DEVICE on the TCP port.
/// </summary>
[Collection("Program")]
public class ConfigTests
{
    /// <summary>
    /// Six variables; the upload and verify status texts below count 5 of them.
    /// </summary>
    private const string Config = "Root.AutoCal=5\nRoot.Coins.Enable=3\nRoot.Coins.Inhibit=0\nRoot.Sorter.Path=2\nRoot.Timeout=70000\nRoot.Unknown=1\n";
    private readonly ProgramFixture P;

    public ConfigTests(ProgramFixture fixture)
    {
        P = fixture;
        // xUnit builds a new instance for each fact, so every test starts on one QL3 validator on
        // COM1, whatever a previous test left.
        Devices("PORT COM1\nDEVICE COM1 CCTALK QL3 100231 375 CFG12 2 CRC16\n");
    }

    private void Devices(string text)
    {
        P.SetDevices(text);
        // The rescan makes the tree, and thus the device menu, reflect the new device file.
        P.Rescan();
    }

    private string File(string name, string text)
    {
        string path = Path.Combine(P.Dir, name);
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Opens Config operations from the device menu of the tree.
    /// </summary>
    private Form Open()
    {
        // The click is posted so that the test thread is free to wait for the form by its title.
        Ui.Post(() => P.Get<ToolStripMenuItem>("verifyConfigToolStripMenuItem").PerformClick());
        return Ui.WaitForForm("Config Operations");
    }

    private static string Status(Form f)
    {
        return Ui.Run(() => Window.Get<ToolStripStatusLabel>(f, "toolStripStatusLabel_stat").Text);
    }

    /// <summary>
    /// Clicks a button of the form, with Stop clicked during the run when stop is set.
    /// </summary>
    private static void Press(Form f, string button, bool stop = false)
    {
        Ui.Run(() =>
        {
            // The Stop click is queued with BeginInvoke before the handler call, so it can only be
            // processed once the UI thread pumps messages, not before the run starts.
            if (stop) f.BeginInvoke((Action)(() => Window.Get<Button>(f, "button_stop").PerformClick()));
            Window.Call(f, button + "_Click", null, EventArgs.Empty);
        });
    }

    private static string Answer(Form f, string button, string message)
    {
        // The handler is posted because it waits in a message box; done is awaited only after the
        // box is answered.
        ManualResetEvent done = Ui.Post(() => Window.Call(f, button + "_Click", null, EventArgs.Empty));
        Form box = Ui.WaitForForm(message);
        string text = Window.Texts(box);
        Ui.Answer(box, DialogResult.OK);
        Assert.True(done.WaitOne(10000));
        return text;
    }

    [Fact]
    public void BrowseIsRememberedAndVerifyComparesWithTheValidatorsMemory()
    {
        // Deleting ConfigVerify.xml means the remembered path checked later can only come from
        // this test's browse.
        System.IO.File.Delete("ConfigVerify.xml");
        string config = File("browse.cfg", Config);
        Form form = Open();
        Ui.Post(() => Window.Get<Button>(form, "button_browse").PerformClick());
        Form open = Ui.WaitForForm("Open");
        Ui.Run(() =>
        {
            // The Open dialog's unnamed combo box takes the file name.
            Window.Find<ComboBox>(open, "").Text = config;
            Window.Find<Button>(open, "Open").PerformClick();
        });
        Assert.True(Ui.WaitUntil(() => Window.Get<TextBox>(form, "textBox_path").Text == config));

        Press(form, "button_verify");
        // Against the device's memory the config fails; the simulated validator holds 0 for
        // Root.Timeout.
        Assert.Equal("Status : failed", Status(form));
        Assert.Contains("Root.Timeout: config 70000, device 0", Ui.Run(() => Window.Get<ListBox>(form, "listBox_result").Items.Cast<string>().ToArray()));
        Assert.Equal(100, Ui.Run(() => Window.Get<ProgressBar>(form, "progressBar1").Value));

        // Stopped at once, the run leaves only 2 lines in the result list.
        Press(form, "button_verify", true);
        Assert.Equal("Status : failed", Status(form));
        Assert.Equal(2, Ui.Run(() => Window.Get<ListBox>(form, "listBox_result").Items.Count));

        Press(form, "button_verify");
        Ui.Run(() => form.Close());
        form = Open();
        // Reopening the form shows the path from the earlier browse.
        Assert.Equal(config, Ui.Run(() => Window.Get<TextBox>(form, "textBox_path").Text));
        Ui.Run(() => Window.Get<TextBox>(form, "textBox_path").Text = config + ".missing");
        // A path with no file behind it is reported in a message box that names it.
        Assert.Contains("File to verify not found:" + config + ".missing", Answer(form, "button_verify", "File to verify not found"));
        Ui.Run(() => form.Close());

        // Another QL3 device line, for which the form answers that the function is not supported.
        Devices("PORT COM1\nDEVICE COM1 CCTALK QL3 7 374 - 2 CHECKSUM\n");
        form = Open();
        Ui.Run(() => Window.Get<TextBox>(form, "textBox_path").Text = config);
        Answer(form, "button_verify", "Your validator does not support this functionality");
        Ui.Run(() => form.Close());
    }

    [Fact]
    public void UploadIsHiddenButWritesTheConfigIntoTheValidatorAndStopAbortsIt()
    {
        string config = File("upload.cfg", Config);
        Form form = Open();
        Ui.Run(() => Window.Get<TextBox>(form, "textBox_path").Text = config);
        // The button is hidden, but its handler is still called directly.
        Assert.False(Ui.Run(() => Window.Get<Button>(form, "button_upload").Visible));

        // A stopped upload reports aborted; a full upload then writes 5 variables, and the verify
        // right after matches all 5.
        Press(form, "button_upload", true);
        Assert.Equal("Status : upload aborted", Status(form));
        Press(form, "button_upload");
        Assert.Equal("Status : complete(5 variables uploaded)", Status(form));
        Press(form, "button_verify");
        Assert.Equal("Status : complete(5 variables verified)", Status(form));
        Ui.Run(() => form.Close());
    }

    [Fact]
    public void WithoutTheMapFileEveryInputIsDisabled()
    {
        // The map file is moved away and always restored, so later tests still find it.
        System.IO.File.Move("ql3_001.zrq", "ql3_001.zrq.away");
        try
        {
            Form form = Open();
            Assert.Equal("Status : Map file not found (do not have a permission?)", Status(form));
            // Only the status strip, the list box and the progress bar may stay enabled.
            Assert.False(Ui.Run(() => form.Controls.Cast<Control>().Any(c => c.Enabled && !(c is StatusStrip) && !(c is ListBox) && !(c is ProgressBar))));
            Ui.Run(() => form.Close());
        }
        finally
        {
            System.IO.File.Move("ql3_001.zrq.away", "ql3_001.zrq");
        }
    }

    private static TCP_data_struct Verify(string paths)
    {
        // The payload is the config paths in UTF-8, separated by |.
        return ServiceTests.Tcp(ServiceTests.Request(TcpCommands.VERIFY_DEVICE, -1, ProtocolType.CCTALK, Encoding.UTF8.GetBytes(paths)));
    }

    [Fact]
    public void VerifyDevicePassesWhenOnlyAutoCalDiffersAndLogsOtherDifferences()
    {
        string reference = File("reference.cfg", Config);
        string autoCal = File("autocal.cfg", Config.Replace("Root.AutoCal=5", "Root.AutoCal=6"));
        string other = File("other.cfg", Config.Replace("Root.Timeout=70000", "Root.Timeout=9"));
        string zeros = File("zeros.cfg", "Root.AutoCal=0\nRoot.Timeout=0\n");
        System.IO.File.Delete("VerLog.log");

        // Two files that differ only in Root.AutoCal pass; a difference in Root.Timeout answers
        // TIMEOUT and is logged in VerLog.log.
        Assert.Equal((int)ResponseType.GOOD_RESPONSE, Verify(reference + "|" + autoCal)._ResponseType);
        Assert.Equal((int)ResponseType.TIMEOUT, Verify(reference + "|" + other)._ResponseType);
        Assert.Contains("0,Root.Timeout: config 9, reference 70000", System.IO.File.ReadAllText("VerLog.log"));
        // Given a single path, the all-zero config passes, while the full config gives TIMEOUT.
        Assert.Equal((int)ResponseType.GOOD_RESPONSE, Verify(zeros)._ResponseType);
        Assert.Equal((int)ResponseType.TIMEOUT, Verify(reference)._ResponseType);
    }
}
