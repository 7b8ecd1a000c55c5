using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("CollectionsByName", "Tests")]

/// <summary>
/// One UI thread for every test: WinForms under Mono wants all windows on one thread. Tests hand
/// work to it and wait on it from their own thread.
/// </summary>
static class Ui
{
    private static Form _Host;

    static Ui()
    {
        // The thread must not touch this class's statics while this constructor runs.
        ManualResetEvent ready = new ManualResetEvent(false);
        Form host = null;
        Thread t = new Thread(() =>
        {
            host = new Form();
            IntPtr h = host.Handle;
            ready.Set();
            Application.Run();
        });
        t.SetApartmentState(ApartmentState.STA);
        t.IsBackground = true;
        t.Start();
        ready.WaitOne();
        _Host = host;
    }

    public static T Run<T>(Func<T> f)
    {
        return (T)_Host.Invoke(f);
    }

    public static void Run(Action a)
    {
        _Host.Invoke(a);
    }

    /// <summary>
    /// Starts a on the UI thread without waiting, for work that opens a modal dialog; the
    /// returned event is set when a has returned.
    /// </summary>
    public static ManualResetEvent Post(Action a)
    {
        ManualResetEvent done = new ManualResetEvent(false);
        _Host.BeginInvoke((Action)(() => { try { a(); } finally { done.Set(); } }));
        return done;
    }

    public static bool WaitUntil(Func<bool> condition, int ms = 15000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end)
        {
            if (Run(condition)) return true;
            Thread.Sleep(50);
        }
        return false;
    }

    /// <summary>
    /// Waits for an open form whose text contains the given text, or for a message box with it.
    /// </summary>
    public static Form WaitForForm(string text, int ms = 15000)
    {
        Form found = null;
        WaitUntil(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && Window.Texts(f).Contains(text))) != null, ms);
        Assert(found != null, "no window with " + text);
        return found;
    }

    /// <summary>
    /// Closes a dialog as its user would, with the given result.
    /// </summary>
    public static void Answer(Form dialog, DialogResult result)
    {
        Run(() => { dialog.DialogResult = result; });
    }

    private static void Assert(bool ok, string what)
    {
        if (!ok) throw new Xunit.Sdk.XunitException(what);
    }
}

/// <summary>
/// Reading and driving a window as its user does, where the window keeps the part private.
/// </summary>
static class Window
{
    /// <summary>
    /// The texts a user reads on a window: its title, its controls and a message box's message,
    /// which Mono's MessageBox keeps in a field of its own.
    /// </summary>
    public static string Texts(Form f)
    {
        System.Reflection.FieldInfo message = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        return f.Text + "|" + (message != null ? message.GetValue(f) : "") + "|" + string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text));
    }

    public static T Get<T>(object o, string field)
    {
        return (T)o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(o);
    }

    /// <summary>
    /// Calls a private handler or a protected On... method, as the window system would.
    /// </summary>
    public static object Call(object o, string method, params object[] args)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.MethodInfo m = t.GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
            if (m != null) return m.Invoke(o, args);
        }
        throw new MissingMethodException(o.GetType().Name, method);
    }

    public static T Find<T>(Control parent, string text) where T : Control
    {
        foreach (Control c in parent.Controls)
        {
            if (c is T && c.Text == text) return (T)c;
            T inner = Find<T>(c, text);
            if (inner != null) return inner;
        }
        return null;
    }
}
