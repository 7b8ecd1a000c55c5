/*
 * Small dialog with one text box and Set and Cancel buttons. The buttons carry DialogResult OK and
 * Cancel and are also the form's Accept and Cancel buttons, so Enter and Esc close it the same
 * way. The caller presets or reads the text through CCTalkAddrText.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolriNor
{
    /// <summary>
    /// Access for setting a cctalk address on a device
    /// </summary>
    public class SetCCTalkAddressForm : Form
    {
        private System.Windows.Forms.Button button_set;
        private System.Windows.Forms.TextBox textBox_address;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button_cancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.button_set = new System.Windows.Forms.Button();
            this.textBox_address = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button_set
            // 
            this.button_set.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_set.Location = new System.Drawing.Point(231, 8);
            this.button_set.Name = "button_set";
            this.button_set.Size = new System.Drawing.Size(75, 23);
            this.button_set.TabIndex = 0;
            this.button_set.Text = "Set";
            this.button_set.UseVisualStyleBackColor = true;
            // 
            // textBox_address
            // 
            this.textBox_address.Location = new System.Drawing.Point(139, 10);
            this.textBox_address.Name = "textBox_address";
            this.textBox_address.Size = new System.Drawing.Size(70, 20);
            this.textBox_address.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "CCTalk Address";
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(321, 8);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 23);
            this.button_cancel.TabIndex = 3;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // SetCCTalkAddressForm
            // 
            this.AcceptButton = this.button_set;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(417, 38);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox_address);
            this.Controls.Add(this.button_set);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SetCCTalkAddressForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "  Set CCTalkAddress";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        private System.ComponentModel.IContainer components = null;

        public SetCCTalkAddressForm()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Raw text of the box, returned as typed with no parsing or validation; callers must
        /// convert it themselves.
        /// </summary>
        public string CCTalkAddrText
        {
            get { return this.textBox_address.Text; }
            set { this.textBox_address.Text = value; }
        }
    }
}
