/*
 * Extends ListView so that each change of client size stretches the last column over the width the
 * other columns leave free. It keeps a 24-pixel margin when the vertical scroll bar is shown and 4
 * pixels otherwise.
 */
using System;
using System.Windows.Forms;

namespace GenericSaveForm
{
    public class ListViewEx : ListView
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int Index);

        private const int WS_VSCROLL = 0x200000;
        private const int GWL_STYLE = (-16);

        public ListViewEx()
            : base()
        {
            this.ClientSizeChanged += new EventHandler(ListViewEx_ClientSizeChanged);
        }
        private void ListViewEx_ClientSizeChanged(object sender, EventArgs e)
        {
            BeginUpdate();
            bool Vis= IsScrollbarVisible(this.Handle);
            ResizeHeaders(Vis);
            EndUpdate();
        }
        private void ResizeHeaders(bool vis)
        {
            if (Columns.Count == 0) return;
            int w = 0;
            for (int i = 0; i < Columns.Count - 1; i++)
            {
                w += Columns[i].Width;
            }
            // Example: Width 300 with columns of 100 and 80 before the last gives w = 180 and wr =
            // 120, then 96 with the scroll bar or 116 without; wr is assigned as is, even at zero
            // or below.
            int wr = Width - w;
            if (vis)
                wr -= 24;
            else
                wr -= 4;

            Columns[Columns.Count - 1].Width = wr;
        }

        private static bool IsScrollbarVisible(IntPtr hWnd)
        {
            bool visible = false;
            int style = WS_VSCROLL;
            int rc = GetWindowLong(hWnd, GWL_STYLE);
            // Tests the WS_VSCROLL bit in the style bits that GetWindowLong returns for GWL_STYLE.
            visible = ((rc & style) != 0);
            return visible;
        }

    }
}
