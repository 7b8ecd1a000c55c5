using System.Windows.Forms;
using GenericSaveForm;

namespace SolriNor
{
    /// <summary>
    /// The log window: the Logger's messages in the library's message panel. Closing it only
    /// hides it, so the same window can be shown again.
    /// </summary>
    public class LogForm : Form
    {
        private AsyncMessControl asyncMessControl1;

        public LogForm()
        {
            asyncMessControl1 = new AsyncMessControl();
            ClientSize = asyncMessControl1.Size;
            asyncMessControl1.Dock = DockStyle.Fill;
            asyncMessControl1.LastOnTop = true;
            Controls.Add(asyncMessControl1);
            Text = "  Serial Module Log";
        }

        public void AddMessage(ErrorLevel level, string message)
        {
            MessClass mc = level == ErrorLevel.FATAL_ERROR ? MessClass.Error
                : level == ErrorLevel.WARNING ? MessClass.Warning : MessClass.Info;
            asyncMessControl1.AddMessage(mc, message);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        }
    }
}
