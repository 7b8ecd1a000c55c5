using System;
using System.Linq;
using System.Windows.Forms;
using SolriNor;

/// <summary>
/// `mono Tests.exe`: starts the program through Program.Main in this process, answers each dialog
/// with OK after printing its texts, and clicks Exit in the tray menu once the program has loaded.
/// `mono Tests.exe splitter`: clicks a UserSplitter's grip, closes its form at once and prints
/// CLOSED once the toggle would have been due.
/// </summary>
public static class Child
{
    [STAThread]
    public static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            Form form = new Form();
            GenericSaveForm.UserSplitter splitter = new GenericSaveForm.UserSplitter();
            splitter.Dock = DockStyle.Left;
            form.Controls.Add(splitter);
            form.Show();
            Window.Call(splitter, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, splitter.Height / 2, 0));
            form.Dispose();
            System.Threading.Thread.Sleep(300);
            Console.WriteLine("CLOSED");
            return;
        }
        DateTime started = DateTime.Now;
        bool exitClicked = false;
        Timer timer = new Timer();
        timer.Interval = 200;
        timer.Tick += (s, e) =>
        {
            Form[] open = Application.OpenForms.Cast<Form>().ToArray();
            foreach (Form f in open)
            {
                if (f is SerialModForm || !f.Visible || !f.Modal) continue;
                Console.WriteLine("DIALOG " + Window.Texts(f));
                f.DialogResult = DialogResult.OK;
            }
            SerialModForm main = open.OfType<SerialModForm>().FirstOrDefault();
            if (main == null || exitClicked || open.Length > 1 || (DateTime.Now - started).TotalSeconds < 3) return;
            exitClicked = true;
            Console.WriteLine("EXIT");
            main.BeginInvoke((Action)(() => Window.Get<ToolStripMenuItem>(main, "exitToolStripMenuItem1").PerformClick()));
        };
        timer.Start();
        typeof(SerialModForm).Assembly.EntryPoint.Invoke(null, null);
        Console.WriteLine("MAIN RETURNED");
    }
}
