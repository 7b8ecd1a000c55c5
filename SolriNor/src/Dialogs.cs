using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SolriNor
{
    /// <summary>
    /// A small dialog: a message and an OK button.
    /// </summary>
    public class MessageDialog : Form
    {
        /// <summary>
        /// Builds a fixed-size tool window around one label and one OK button. AutoSize with
        /// GrowAndShrink fits the form to its contents, and the button sits at the fixed position
        /// 12,48.
        /// </summary>
        public MessageDialog(string title, string message)
        {
            Label label = new Label();
            label.Text = message;
            label.AutoSize = true;
            label.Location = new Point(12, 12);
            Button ok = new Button();
            ok.Text = "OK";
            // The button's DialogResult closes a ShowDialog call with OK without a click handler;
            // AcceptButton lets Enter do the same.
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(12, 48);
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            Text = title;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }
    }

    /// <summary>
    /// The version comes from the executing assembly, the one containing this class, unlike the
    /// main form's title, which uses the calling assembly.
    /// </summary>
    public class AboutForm : MessageDialog
    {
        public AboutForm()
            : base("  About", "Valrara Serial Module v." + Assembly.GetExecutingAssembly().GetName().Version)
        {
        }
    }

    /// <summary>
    /// Shown when the main form closes with ScanLocked set and SilentMode off.
    /// </summary>
    public class SaveStateWarningForm : MessageDialog
    {
        public SaveStateWarningForm()
            : base("  Warning", "The scan is locked: the state was not saved.")
        {
        }
    }

    /// <summary>
    /// Edits every user setting; OK writes them into GloabalUserSettingsContainer._UserSettings,
    /// Cancel leaves them as they were.
    /// </summary>
    public class SettingsForm : Form
    {
        private FlowLayoutPanel panel = new FlowLayoutPanel();
        private ComboBox comboBox_errorLevel = new ComboBox();

        /// <summary>
        /// Builds one check box per public bool field of UserSettingsHolder, found by reflection,
        /// so a new public bool field appears here with no further code. The field name is the
        /// check box text, and the FieldInfo kept in Tag is what the OK handler writes back to.
        /// </summary>
        public SettingsForm()
        {
            UserSettingsHolder settings = GloabalUserSettingsContainer._UserSettings;
            panel.FlowDirection = FlowDirection.TopDown;
            panel.Dock = DockStyle.Fill;
            panel.AutoSize = true;
            foreach (FieldInfo f in typeof(UserSettingsHolder).GetFields())
            {
                // Fields of any other type get no check box; the error level has its own combo box
                // below.
                if (f.FieldType != typeof(bool)) continue;
                CheckBox cb = new CheckBox();
                cb.Text = f.Name;
                cb.Tag = f;
                cb.AutoSize = true;
                cb.Checked = (bool)f.GetValue(settings);
                panel.Controls.Add(cb);
            }
            Label label = new Label();
            label.Text = "Log file level";
            label.AutoSize = true;
            panel.Controls.Add(label);
            comboBox_errorLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox_errorLevel.Items.AddRange(new object[] { ErrorLevel.FATAL_ERROR, ErrorLevel.WARNING, ErrorLevel.INFORMATIONAL, ErrorLevel.VERBOSE });
            // The items are boxed ErrorLevel values, so the stored level is matched by value.
            comboBox_errorLevel.SelectedItem = settings._ErrorLevel;
            panel.Controls.Add(comboBox_errorLevel);
            Button ok = new Button();
            ok.Text = "OK";
            // OK has no DialogResult of its own: the handler writes the values first and then sets
            // the form's DialogResult, which closes the dialog. Cancel closes without touching the
            // settings.
            ok.Click += new EventHandler(button_ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Text = "  Settings";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }

        /// <summary>
        /// Writes into the shared settings object in place; saving to file is left to the caller.
        /// </summary>
        private void button_ok_Click(object sender, EventArgs e)
        {
            UserSettingsHolder settings = GloabalUserSettingsContainer._UserSettings;
            // Only the check boxes carry a FieldInfo Tag; the label, combo box and buttons are
            // skipped.
            foreach (Control c in panel.Controls)
                if (c is CheckBox)
                    ((FieldInfo)c.Tag).SetValue(settings, ((CheckBox)c).Checked);
            settings._ErrorLevel = (ErrorLevel)comboBox_errorLevel.SelectedItem;
            DialogResult = DialogResult.OK;
        }
    }
}
