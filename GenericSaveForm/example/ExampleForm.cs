using System;
using System.Windows.Forms;
using GenericSaveForm;

namespace GenericSaveFormExample
{
    /// <summary>
    /// The library's controls on one form: a message panel left of a splitter, a list on the right.
    /// The form keeps its place and size in Example.xml.
    /// </summary>
    public class ExampleForm : GenericSavForm
    {
        public ExampleForm()
            : base("Example.xml")
        {
            Text = "GenericSaveForm example";
            Width = 1100;
            Height = 500;
            ListViewEx list = new ListViewEx();
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.Columns.Add("Name", 120);
            list.Columns.Add("Value");
            list.Items.Add(new ListViewItem(new string[] { "Started", DateTime.Now.ToString() }));
            UserSplitter splitter = new UserSplitter();
            splitter.Dock = DockStyle.Left;
            AsyncMessControl messages = new AsyncMessControl();
            messages.Dock = DockStyle.Left;
            messages.Width = 620;
            messages.SetMessageClass(MessClass.Info);
            Controls.Add(list);
            Controls.Add(splitter);
            Controls.Add(messages);
            messages.AddMessage(MessClass.Info, "Example started");
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
