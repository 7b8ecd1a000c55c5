using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolriNor;
using Xunit;

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}

/// <summary>
/// The program started as Program.Main starts it, once for all the tests of the collection,
/// on a device file of the tests' own; its settings files go to a folder of the tests' own.
/// </summary>
public class ProgramFixture
{
    public const string Devices =
        "PORT COM1\nPORT COM2\nPORT COM3 blocked\n" +
        "DEVICE COM1 CCTALK QL3 100231 375 CFG12 2 CRC16\n" +
        "DEVICE COM1 CCTALK SP-1 7788 102 - 40 CHECKSUM\n" +
        "DEVICE COM2 NAMA MS2 55 210 - -1 CHECKSUM\n" +
        "DAQ 1.25 3.30 0.00\n";

    public readonly string Dir = Path.Combine(Path.GetTempPath(), "solrinor_" + Guid.NewGuid().ToString("N"));
    public readonly SerialModForm Form;
    public readonly bool HiddenAfterStart;

    public ProgramFixture()
    {
        Directory.CreateDirectory(Dir);
        SetDevices(Devices);
        File.WriteAllText(SettingsFile, "{\"SingleMode\":true}");
        Form = Ui.Run(() => Start());
        Assert.True(ScanComplete());
        HiddenAfterStart = Ui.WaitUntil(() => !Form.Visible);
    }

    public string SettingsFile { get { return Path.Combine(Dir, "serusersett.json"); } }
    public string StateFile { get { return Path.Combine(Dir, "serstate.json"); } }

    /// <summary>
    /// A new SerialModForm, shown as Application.Run shows it (on the UI thread); its settings
    /// files are the tests' own.
    /// </summary>
    public SerialModForm Start()
    {
        SerialModForm f = new SerialModForm();
        typeof(SerialModForm).GetField("UserSettingsFileName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(f, SettingsFile);
        typeof(SerialModForm).GetField("StateFileName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(f, StateFile);
        f.Show();
        return f;
    }

    /// <summary>
    /// Points the simulated bus at a new device file with this text.
    /// </summary>
    public void SetDevices(string text)
    {
        string file = Path.Combine(Dir, "devices" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, text);
        Environment.SetEnvironmentVariable("SOLRINOR_DEVICES", file);
    }

    public T Get<T>(string field)
    {
        return Window.Get<T>(Form, field);
    }

    public void Click(string menuItem)
    {
        Ui.Run(() => Get<ToolStripMenuItem>(menuItem).PerformClick());
    }

    public bool ScanComplete()
    {
        return Ui.WaitUntil(() => Get<ToolStripStatusLabel>("toolStripStatusLabel_status").Text == "Scan Complete");
    }

    /// <summary>
    /// The tree as lines "text [image]", children indented by two spaces.
    /// </summary>
    public List<string> Tree()
    {
        return Ui.Run(() =>
        {
            List<string> lines = new List<string>();
            foreach (TreeNode n in Get<TreeView>("treeView1").Nodes)
            {
                lines.Add(n.Text + " [" + n.ImageIndex + "]");
                foreach (TreeNode c in n.Nodes)
                    lines.Add("  " + c.Text + " [" + c.ImageIndex + "]");
            }
            return lines;
        });
    }

    public TreeNode Node(string startsWith)
    {
        return Ui.Run(() => Get<TreeView>("treeView1").Nodes.Cast<TreeNode>()
            .SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>()))
            .First(n => n.Text.StartsWith(startsWith)));
    }

    /// <summary>
    /// Rescans through the tree's Scan menu and waits for the tree.
    /// </summary>
    public List<string> Rescan()
    {
        Click("scanToolStripMenuItem");
        Assert.True(ScanComplete());
        return Tree();
    }

    /// <summary>
    /// Starts an exe of the tests' folder (SolriNor.exe, or Tests.exe for Child.Main) under Mono
    /// in a child process, with this device file text and these user settings.
    /// </summary>
    public static Process StartChild(string exe, string devices, string settings)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string devicesFile = Path.Combine(Path.GetTempPath(), "child_devices_" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(devicesFile, devices);
        File.WriteAllText(Path.Combine(dir, "serusersett.json"), settings);
        ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, exe) + "\"");
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        psi.WorkingDirectory = dir;
        psi.EnvironmentVariables["SOLRINOR_DEVICES"] = devicesFile;
        return Process.Start(psi);
    }

    /// <summary>
    /// What a child printed, once it has ended by itself.
    /// </summary>
    public static string Output(Process p, int seconds = 60)
    {
        bool ended = p.WaitForExit(seconds * 1000);
        if (!ended) p.Kill();
        Assert.True(ended, "the child did not end");
        return p.StandardOutput.ReadToEnd();
    }
}
