using System.Drawing;
using System.Windows.Forms;

namespace GenericSaveForm
{
    /// <summary>
    /// One-column list of messages, coloured by class like the filter buttons of AsyncMessControl.
    /// </summary>
    public class ErrorList : ListView
    {
        private bool _LastOnTop;

        public ErrorList()
        {
            View = View.Details;
            HeaderStyle = ColumnHeaderStyle.None;
            FullRowSelect = true;
            Columns.Add("Message");
        }

        /// <summary>
        /// True: new entries go to the top of the list; false: to the bottom.
        /// </summary>
        public bool LastOnTop
        {
            get { return _LastOnTop; }
            set { _LastOnTop = value; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public void AddMessage(MessClass mc, string txt)
        {
            ListViewItem lvi = new ListViewItem(txt);
            if (mc == MessClass.Error)
                lvi.ForeColor = Color.Red;
            else if (mc == MessClass.Warning)
                lvi.ForeColor = Color.Green;
            if (_LastOnTop)
                Items.Insert(0, lvi);
            else
                Items.Add(lvi);
        }

        public new void Clear()
        {
            Items.Clear();
        }

        protected override void OnClientSizeChanged(System.EventArgs e)
        {
            base.OnClientSizeChanged(e);
            Columns[0].Width = ClientSize.Width;
        }
    }
}
