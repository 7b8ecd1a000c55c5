/*
 * Displays timestamped messages in a list, filtered by a severity chosen with three radio buttons,
 * and can also append each message to a log file. Messages come in through AddMessage, either
 * directly or from the instance's "Main" LocMessanger, whose MessageOut runs on that messenger's
 * queue thread. PostStaticMessage sends through a static "MessIn" messenger, and the PostOffice
 * delivers that to every other registered messenger, so each control's "Main" one receives it.
 * AddMessage puts messages in a locked queue and UpdateList drains it; a WinTimer thread also
 * calls UpdateList every 3 s. Draining waits for the window handle, then logs each message if
 * enabled and marshals it with BeginInvoke to the UI thread, where AddToList filters and shows it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GenericSaveForm
{
    public class AsyncMessControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set once the window handle exists; until then UpdateList leaves messages in _locQ,
        /// because BeginInvoke needs a handle.
        /// </summary>
        private bool _handleCreated;
        private Logger _Logger;
        private bool _WithWritingToFile;
        private WinTimer _timer = new WinTimer();
        /// <summary>
        /// Also serves as the lock guarding itself, since it is touched from the UI thread, the
        /// timer thread and the messenger's queue thread.
        /// </summary>
        private Queue<D_Mess> _locQ = new Queue<D_Mess>();
        /// <summary>
        /// Starts as Error, matching radioButton_errors being checked in InitializeComponent.
        /// </summary>
        private MessClass _CurrMessClass = MessClass.Error;
        /// <summary>
        /// Static, so all controls of this type share one instance.
        /// </summary>
        static private LocMessanger _LocMessangerIn = new LocMessanger("MessIn");
        private LocMessanger _LocMessangerMain = new LocMessanger("Main");

        private ErrorList errorList1;
        private Label label1;
        private Button button_clear;
        private Panel panel1;
        private Grouper grouper1;
        private RadioButton radioButton_info;
        private RadioButton radioButton_warn;
        private RadioButton radioButton_errors;
        private Label label_count_mess;
        private Label label3;
        private Button button1; private System.ComponentModel.IContainer components = null;
        public AsyncMessControl()
        {
            InitializeComponent();
            _Logger = new Logger("ErrorLog.log");
            _LocMessangerMain.MessageOut += new MessDel(_LocMessangerMain_MessageOut);
            this.HandleCreated += new EventHandler(LogPanel_HandleCreated);
            // Period is in milliseconds, and Start() without an immediate tick means the timer's
            // first drain comes about 3 s after construction.
            _timer.Period = 3000;
            _timer._Tick += new TickDelegate(_timer__Tick);
            _timer.Start();
        }
        public bool LastOnTop
        {
            get { return errorList1.LastOnTop; }
            set { errorList1.LastOnTop = value; }
        }
        public void Clear()
        {
            errorList1.Clear();
        }
        public void SetMessageClass(MessClass mc)
        {
            // Setting Checked below raises CheckedChanged, which sets _CurrMessClass to the same
            // value; a value other than these three changes the filter but leaves the buttons as
            // they are.
            _CurrMessClass = mc;
            switch (mc)
            {
                case MessClass.Error:
                    radioButton_errors.Checked = true;
                    break;
                case MessClass.Info:
                    radioButton_info.Checked = true;
                    break;
                case MessClass.Warning:
                    radioButton_warn.Checked = true;
                    break;
            }
        }
        static public void PostStaticMessage(MessClass mtype, string txt)
        {
            _LocMessangerIn.SendAsync(mtype, txt);
        }

        /// <summary>
        /// Runs on the "Main" messenger's queue thread, not the UI thread.
        /// </summary>
        private void _LocMessangerMain_MessageOut(D_Mess dm)
        {
            AddMessage(dm);
        }

        private void _timer__Tick()
        {
            UpdateList();
        }

        public string LoggerFileName
        {
            get { return _Logger.FileName; }
            set { _Logger.FileName = value; }
        }
        public bool WithWritingToFile
        {
            get { return _WithWritingToFile; }
            set { _WithWritingToFile = value; }
        }

        private void UpdateList()
        {
            if (!_handleCreated)
                return;
            // The lock is held for the whole drain, so an AddMessage from another thread waits
            // until the queue is empty; null messages and messages with null text are dropped.
            lock (_locQ)
            while (_locQ.Count > 0)
            {
                D_Mess mess = _locQ.Dequeue();
                if (mess != null)
                    if (mess.Message != null)
                        AddMessageInternal(mess._MessClass, mess.Message);
            }
        }
        private void LogPanel_HandleCreated(object sender, EventArgs e)
        {
            // The flag must be set before UpdateList, which otherwise returns at once. The
            // BeginInvoke calls that UpdateList queues run only after this handler returns, so the
            // clear below does not remove the drained messages.
            _handleCreated = true;
            UpdateList();
            errorList1.AddMessage(MessClass.Error, "");
            button_clear_Click(null, null);
        }

        private void button_clear_Click(object sender, EventArgs e)
        {
            errorList1.Clear();
            label_count_mess.Text = errorList1.Count.ToString();
        }
        public void AddMessage(D_Mess dm)
        {
            lock (_locQ)
                _locQ.Enqueue(dm);
            UpdateList();
        }
        public void AddMessage(MessClass mtype, string txt)
        {
            D_Mess dm = new D_Mess();
            dm._MessClass = mtype;
            dm.Message = txt;
            AddMessage(dm);
        }
        private void AddMessageInternal(MessClass mtype, string txt)
        {
            // This timestamp goes only into the file line; AddToList stamps the displayed text
            // separately when it runs on the UI thread.
            string dt = DateTime.Now.ToString("dd MMM yyyy HH:mm:ss,");
            if (_WithWritingToFile)
            {
                _Logger.Log(dt + mtype.ToString() + "," + txt);
            }
            // A message that reaches this point has already been written to the file when that is
            // enabled, even if it is never shown.
            if (!_handleCreated)
                return;
            // Any exception from BeginInvoke is swallowed, which drops the message from the
            // display only.
            try
            {
                this.BeginInvoke((TickDelegate)delegate
                {
                    AddToList(mtype, txt);
                });
            }
            catch (Exception t)
            {
            }
        }
        private void AddToList(MessClass mtype, string txt)
        {
            // A message is shown only when its MessClass value is not greater than the selected
            // one; the count label is refreshed either way.
            if (mtype <= _CurrMessClass)
            {
                string dt = DateTime.Now.ToString("dd MMM yyyy HH:mm:ss,");
                errorList1.AddMessage(mtype, dt + txt);
            }
            label_count_mess.Text = errorList1.Count.ToString();
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            errorList1.Clear();
            label_count_mess.Text = "0";
        }

        private void radioButton_errors_CheckedChanged_1(object sender, EventArgs e)
        {
            if (radioButton_errors.Checked)
                _CurrMessClass = MessClass.Error;
        }



        private void radioButton_warn_CheckedChanged_1(object sender, EventArgs e)
        {
            if (radioButton_warn.Checked)
                _CurrMessClass = MessClass.Warning;
        }

        private void radioButton_info_CheckedChanged_1(object sender, EventArgs e)
        {
            if (radioButton_info.Checked)
                _CurrMessClass = MessClass.Info;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the static _LocMessangerIn stops its queue thread for every instance of
            // this control, not just this one.
            _LocMessangerMain.Dispose();
            _LocMessangerIn.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // The timer is stopped last, and its Dispose waits 100 ms before aborting the tick
            // thread.
            _timer.Dispose();
        }

        /// <summary>
        /// Only button1's Click and the three radio buttons' CheckedChanged get handlers here, and
        /// the button labelled "All" selects MessClass.Info.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.button_clear = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label_count_mess = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.errorList1 = new GenericSaveForm.ErrorList();
            this.grouper1 = new GenericSaveForm.Grouper();
            this.radioButton_info = new System.Windows.Forms.RadioButton();
            this.radioButton_warn = new System.Windows.Forms.RadioButton();
            this.radioButton_errors = new System.Windows.Forms.RadioButton();
            this.panel1.SuspendLayout();
            this.grouper1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(516, 647);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Messages ";
            // 
            // button_clear
            // 
            this.button_clear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_clear.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button_clear.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_clear.Location = new System.Drawing.Point(313, 642);
            this.button_clear.Name = "button_clear";
            this.button_clear.Size = new System.Drawing.Size(121, 23);
            this.button_clear.TabIndex = 9;
            this.button_clear.Text = "Clear";
            this.button_clear.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.grouper1);
            this.panel1.Controls.Add(this.label_count_mess);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 457);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(616, 49);
            this.panel1.TabIndex = 16;
            // 
            // label_count_mess
            // 
            this.label_count_mess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_count_mess.AutoSize = true;
            this.label_count_mess.ForeColor = System.Drawing.Color.Navy;
            this.label_count_mess.Location = new System.Drawing.Point(268, 18);
            this.label_count_mess.Name = "label_count_mess";
            this.label_count_mess.Size = new System.Drawing.Size(13, 13);
            this.label_count_mess.TabIndex = 19;
            this.label_count_mess.Text = "0";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(182, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Messages ";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button1.BackgroundImage = global::GenericSaveForm.Properties.Resources.GrayButton;
            this.button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button1.Location = new System.Drawing.Point(20, 13);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(121, 23);
            this.button1.TabIndex = 17;
            this.button1.Text = "Clear";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // errorList1
            // 
            this.errorList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorList1.LastOnTop = false;
            this.errorList1.Location = new System.Drawing.Point(0, 0);
            this.errorList1.Margin = new System.Windows.Forms.Padding(4);
            this.errorList1.Name = "errorList1";
            this.errorList1.Size = new System.Drawing.Size(616, 457);
            this.errorList1.TabIndex = 0;
            // 
            // grouper1
            // 
            this.grouper1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.grouper1.BackgroundColor = System.Drawing.Color.White;
            this.grouper1.BackgroundGradientColor = System.Drawing.Color.White;
            this.grouper1.BackgroundGradientMode = GenericSaveForm.Grouper.GroupBoxGradientMode.None;
            this.grouper1.BorderColor = System.Drawing.Color.Black;
            this.grouper1.BorderThickness = 1F;
            this.grouper1.Controls.Add(this.radioButton_info);
            this.grouper1.Controls.Add(this.radioButton_warn);
            this.grouper1.Controls.Add(this.radioButton_errors);
            this.grouper1.CustomGroupBoxColor = System.Drawing.Color.White;
            this.grouper1.GroupImage = null;
            this.grouper1.GroupTitle = "";
            this.grouper1.Location = new System.Drawing.Point(326, -4);
            this.grouper1.Name = "grouper1";
            this.grouper1.Padding = new System.Windows.Forms.Padding(20);
            this.grouper1.PaintGroupBox = false;
            this.grouper1.RoundCorners = 4;
            this.grouper1.ShadowColor = System.Drawing.Color.DarkGray;
            this.grouper1.ShadowControl = false;
            this.grouper1.ShadowThickness = 3;
            this.grouper1.Size = new System.Drawing.Size(244, 47);
            this.grouper1.TabIndex = 16;
            // 
            // radioButton_info
            // 
            this.radioButton_info.AutoSize = true;
            this.radioButton_info.Location = new System.Drawing.Point(185, 20);
            this.radioButton_info.Name = "radioButton_info";
            this.radioButton_info.Size = new System.Drawing.Size(36, 17);
            this.radioButton_info.TabIndex = 5;
            this.radioButton_info.TabStop = true;
            this.radioButton_info.Text = "All";
            this.radioButton_info.UseVisualStyleBackColor = true;
            this.radioButton_info.CheckedChanged += new System.EventHandler(this.radioButton_info_CheckedChanged_1);
            // 
            // radioButton_warn
            // 
            this.radioButton_warn.AutoSize = true;
            this.radioButton_warn.ForeColor = System.Drawing.Color.Green;
            this.radioButton_warn.Location = new System.Drawing.Point(93, 20);
            this.radioButton_warn.Name = "radioButton_warn";
            this.radioButton_warn.Size = new System.Drawing.Size(70, 17);
            this.radioButton_warn.TabIndex = 4;
            this.radioButton_warn.TabStop = true;
            this.radioButton_warn.Text = "Warnings";
            this.radioButton_warn.UseVisualStyleBackColor = true;
            this.radioButton_warn.CheckedChanged += new System.EventHandler(this.radioButton_warn_CheckedChanged_1);
            // 
            // radioButton_errors
            // 
            this.radioButton_errors.AutoSize = true;
            this.radioButton_errors.Checked = true;
            this.radioButton_errors.ForeColor = System.Drawing.Color.Red;
            this.radioButton_errors.Location = new System.Drawing.Point(10, 20);
            this.radioButton_errors.Name = "radioButton_errors";
            this.radioButton_errors.Size = new System.Drawing.Size(52, 17);
            this.radioButton_errors.TabIndex = 3;
            this.radioButton_errors.TabStop = true;
            this.radioButton_errors.Text = "Errors";
            this.radioButton_errors.UseVisualStyleBackColor = true;
            this.radioButton_errors.CheckedChanged += new System.EventHandler(this.radioButton_errors_CheckedChanged_1);
            // 
            // AsyncMessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.errorList1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_clear);
            this.Controls.Add(this.panel1);
            this.Name = "AsyncMessControl";
            this.Size = new System.Drawing.Size(616, 506);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.grouper1.ResumeLayout(false);
            this.grouper1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
