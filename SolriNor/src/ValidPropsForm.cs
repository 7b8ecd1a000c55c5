/*
 * Read-only two-column list of a ValidatorInfo's properties, built on GenericSavForm with an XML
 * file name passed to the base constructor. The Load handler adds four rows straight from the info
 * object, then a Verifiable row worked out from the product code and the software revision. The
 * Shown handler then fixes the window's outer size. Load reads _vinf, so the form has to be made
 * with the two-argument constructor before it is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MSCPLComms;
using GenericSaveForm;

namespace SolriNor
{
    public class ValidPropsForm : GenericSaveForm.GenericSavForm
    {
        /// <summary>
        /// Assigned only by the two-argument constructor. The parameterless one leaves it null, and
        /// the Load handler dereferences it.
        /// </summary>
        private ValidatorInfo _vinf;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader_name;
        private System.Windows.Forms.ColumnHeader columnHeader_val;
        private System.ComponentModel.IContainer components = null;
        
        public ValidPropsForm ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// The base constructor runs first with the XML file name. _vinf is set before
        /// InitializeComponent, and the Load handler only reads it later, when the form is shown.
        /// </summary>
        public ValidPropsForm (string XmlFile, ValidatorInfo vinf)
            : base (XmlFile)
        {
            this._vinf = vinf;
            InitializeComponent ();
        }

        /// <summary>
        /// The four rows are added in a fixed order, Config Name, Product Code, Serial Number,
        /// Software Revision, each pairing a label with the raw string from _vinf.
        /// </summary>
        private void ValidPropsForm_Load (object sender, EventArgs e)
        {
            ListViewItem lvi;
            lvi = new ListViewItem (new string[] { "Config Name", _vinf.ConfigNumber });
            listView1.Items.Add (lvi);
            lvi = new ListViewItem (new string[] { "Product Code", _vinf.ProductCode });
            listView1.Items.Add (lvi);
            lvi = new ListViewItem (new string[] { "Serial Number", _vinf.SerialNumber });
            listView1.Items.Add (lvi);
            lvi = new ListViewItem (new string[] { "Software Revision", _vinf.SoftwareRevision });
            listView1.Items.Add (lvi);
            // Stays 0 when SoftwareRevision is null or not a whole number. For example, "3.80"
            // makes int.Parse throw, which is swallowed, so the row reads "No".
            int sR = 0;
            try
            {
                sR = int.Parse (this._vinf.SoftwareRevision);
            }
            catch
            {
            }
            // Exact, case-sensitive match on the product code and a strict comparison: "MS3" with
            // revision "376" gives Yes, and with "375" gives No.
            if (_vinf.ProductCode == "MS3" && sR > 375)
            {
                lvi = new ListViewItem (new string[] { "Verifiable", "Yes" });
                listView1.Items.Add (lvi);
            }
            else
            {
                lvi = new ListViewItem (new string[] { "Verifiable", "No" });
                listView1.Items.Add (lvi);
            }
        }

        private void ValidPropsForm_Shown (object sender, EventArgs e)
        {
            // Size is the outer size including the border and caption, unlike the 292x93
            // ClientSize set in InitializeComponent.
            this.Size = new System.Drawing.Size (298, 127);
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        private void InitializeComponent ()
        {
            this.listView1 = new System.Windows.Forms.ListView ();
            this.columnHeader_name = new System.Windows.Forms.ColumnHeader ();
            this.columnHeader_val = new System.Windows.Forms.ColumnHeader ();
            this.SuspendLayout ();
            // 
            // listView1
            // 
            this.listView1.BackColor = System.Drawing.SystemColors.Control;
            this.listView1.Columns.AddRange (new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_name,
            this.columnHeader_val});
            // Filling the form lets the list take the whole 292x93 client area.
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new System.Drawing.Point (0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size (292, 93);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader_name
            // 
            this.columnHeader_name.Text = "Name";
            // Together with the Value column's 159, this gives 288 pixels, which fits inside the
            // 292-pixel client width without a horizontal scrollbar.
            this.columnHeader_name.Width = 129;
            // 
            // columnHeader_val
            // 
            this.columnHeader_val.Text = "Value";
            this.columnHeader_val.Width = 159;
            // 
            // ValidPropsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size (292, 93);
            this.Controls.Add (this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ValidPropsForm";
            this.ShowIcon = false;
            this.Text = " Properties";
            this.TopMost = true;
            // Load fills the list before the first display, and Shown runs after the form first
            // becomes visible.
            this.Shown += new System.EventHandler (this.ValidPropsForm_Shown);
            this.Load += new System.EventHandler (this.ValidPropsForm_Load);
            this.ResumeLayout (false);
        }
    }
}
