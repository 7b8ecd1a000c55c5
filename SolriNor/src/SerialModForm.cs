/*
 * Runs a tray-resident window that polls the serial ports for NAMA and ccTalk devices through a
 * shared UniverSerialPort and lists each port and the devices found on it in a tree. Form1_Load
 * restores user settings and saved state, builds the port object and a CommandExec, starts the
 * timers and begins an asynchronous poll. The poller's PolingEvent callbacks drive the progress
 * bar and, once every port is done, rebuild the tree. Each send reported by BasePort makes the
 * tray icon blink. Closing the window only hides it until AllowExit is set by the Exit menu or a
 * session end, and then the state is saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GenericSaveForm;
using MSCPLComms;
using System.IO;
using DAQLib;
using System.Diagnostics;
using UtilLib;


namespace SolriNor
{
    public class SerialModForm : GenericSaveForm.GenericSavForm
    {
        /// <summary>
        /// Windows sends this message when the user session is ending; WndProc looks for it.
        /// </summary>
        private static int WM_QUERYENDSESSION = 0x0011;
        /// <summary>
        /// Gate read by OnFormClosing: while false, closing only hides the window to the tray.
        /// </summary>
        private bool AllowExit = false;
        /// <summary>
        /// Only feeds random progress-bar values, because the poller reports no real percentage.
        /// </summary>
        private Random Rand = new Random();
        private int Cycles = 0;
        private UniverSerialPort UniverSerialPort = null;
        /// <summary>
        /// Created in the constructor and registered as the Logger's holder, so log lines from
        /// startup are kept before the log window is ever shown.
        /// </summary>
        private LogForm _LogForm = null;
        /// <summary>
        /// Cache of tray icons built from imageList1_notify, keyed by image index, so each HICON is
        /// made once.
        /// </summary>
        Hashtable IconImages = new Hashtable();
        /// <summary>
        /// Set by each send start and cleared by timer_blink_Tick once the blink has run for more
        /// than a second.
        /// </summary>
        private bool BlinkerEnabled = false;
        internal DateTime BlinkStartTime = DateTime.Now;
        /// <summary>
        /// Tray image index the blink settles on: 1 while devices are online, 2 when none are.
        /// timer_ready_Tick reads it to tell whether devices are present.
        /// </summary>
        private int CurrNotifyImageIndex = 0;
        private bool BlinkState = false;
        private CommandExec _CommandExec = null;
        /// <summary>
        /// Single instance held so the static SessionEnds can reach the form.
        /// </summary>
        static private SerialModForm _SerialModForm = null;
        /// <summary>
        /// Updated on mouse hover, not on selection, and used as the target of Set CCTalk Address.
        /// </summary>
        private TreeNode LastActiveNode = null;
        /// <summary>
        /// Stays at MaxValue until the first send start is reported.
        /// </summary>
        public DateTime LastCommunication = DateTime.MaxValue;
        private bool ExitMenuWasClicked = false;
        private string UserSettingsFileName = "serusersett.json";
        private string StateFileName = "serstate.json";

        private IContainer components = null;
        private TreeView treeView1;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip_rmouse;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem rescanToolStripMenuItem;
        private ImageList imageList_tree;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel_status;
        private ToolStripProgressBar toolStripProgressBar1;
        private ImageList imageList1_notify;
        private ContextMenuStrip contextMenuStripTree;
        private ToolStripMenuItem scanToolStripMenuItem;
        private Timer timer_start;
        internal ToolStripStatusLabel toolStripStatusLabel_clients;
        private ToolStripMenuItem showLogToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private Timer timer_blink;
        private ContextMenuStrip contextMenuStrip_tree;
        private ToolStripMenuItem verifyConfigToolStripMenuItem;
        private ToolStripMenuItem propertiesToolStripMenuItem;
        private ToolStripMenuItem showToolStripMenuItem;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripStatusLabel toolStripStatusLabel_mode;
        private Timer timer_ready;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem setCCTalkAddressToolStripMenuItem;
        private ToolStripMenuItem randomizeCCTalkAddrToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem1;

        public SerialModForm()
        {
            // Both file names are resolved against the executable's folder, so the current working
            // directory does not matter.
            UserSettingsFileName = Path.Combine(Application.StartupPath, UserSettingsFileName);
            StateFileName = Path.Combine(Application.StartupPath,StateFileName);
            _SerialModForm = this;
            // Static event: every send started by any port object blinks this form's tray icon.
            BasePort.SendStartEvent += new SendStartDelegate(BaseProtocol_SendStartEvent);
            _LogForm = new LogForm();         
            Logger.SetLoggerHolder(_LogForm);
            Logger.Log(ErrorLevel.VERBOSE, "Serial Server Started");
            
            string ver_text = System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString();
            
            InitializeComponent();
            Text = "Valrara Serial Module v." + ver_text;
        }        
        void BaseProtocol_SendStartEvent(object  obj)
        {
            // Restarting BlinkStartTime on each send extends the blink, so a burst of sends keeps
            // the icon flashing until one second after the last of them.
            BlinkerEnabled = true; 
            BlinkStartTime = DateTime.Now;
            LastCommunication = DateTime.Now;            
        }
        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            Show();
            toolStripStatusLabel_status.Text = "Scanning... Wait";                                 
        }
        private void notifyIcon1_Click(object sender, EventArgs e)
        {
            // The handler is attached to MouseClick in Form1_Load, so the cast always gets
            // MouseEventArgs; right clicks are left to the tray context menu.
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                // Both flags are raised before polling so the poller and the saved state both see
                // this as a full rescan. Every manual rescan handler follows the same pattern.
                GlobalVars.FullScanRequired = true;                
                GloabalStateContainer._StateSettings.FullRescan = true ;
                Logger.Log(ErrorLevel.VERBOSE, "Manual rescan");
                PollAllPorts(true);
            }
        }
        public static void SessionEnds()
        {
            // Throws if no form has been constructed yet, because _SerialModForm is still null
            // then.
            _SerialModForm.SessionShutdown();
        }
        public  void SessionShutdown()
        {           
            Logger.Log(ErrorLevel.VERBOSE, "Serial Module Session Ends");
            // Errors from closing the DAQ are swallowed so that shutdown always goes on to set
            // AllowExit and close.
            try
            {
                if (_CommandExec != null && _CommandExec.DAQLib != null)
                { 
                    _CommandExec.DAQLib.Close();                    
                }
            }
            catch { ;}
            // Setting AllowExit before Close lets OnFormClosing save state instead of cancelling.
            AllowExit = true;
            Close();
            Logger.Log(ErrorLevel.VERBOSE, "Serial Module before exit");
            Application.Exit();
        }
     
        /// <summary>
        /// Progress callback from UniverSerialPort. It may arrive off the UI thread, which is why
        /// every helper it calls marshals through InvokeRequired.
        /// </summary>
        void usp_PolingEvent(string EventName, string info)
        {
            try
            {
                // Val is 0 to 49, shown as the progress value when a port's polling starts, for
                // example 37 on "OnePollingStart".
                int Val = Rand.Next(50);

                switch (EventName)
                {
                    case "OnePollingStart":
                        ToolStripUpdate(info, Val);
                        break;
                    case "AllPollingComplete":
                        UpdateDeviceTree();
                        break;
                    case "OnePortPollingComplete":
                        SetProgressBar(100);
                        break;
                    case "OnePortPollingComplete30":
                        // Intermediate progress is a random 0 to 69, so the bar can move backwards
                        // between ports.
                        int val = Rand.Next(70);
                        SetProgressBar(val);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ErrorLevel.FATAL_ERROR, "usp_PolingEvent:" + ex.Message);
            }
        }
        delegate void ProgrDel(int val);
        /// <summary>
        /// BeginInvoke posts the call and returns at once, so the caller never waits for the UI
        /// thread.
        /// </summary>
        void SetProgressBar(int val)
        {
             if (this.InvokeRequired == true)
             { 
                ProgrDel pd = SetProgressBar;
                object[] args = new object[] { val };
               BeginInvoke(pd, args);            
             }
             else
             {
                 // Only the upper bound is clamped; callers pass 0 to 100 already.
                 if (val > 100) { val = 100; }
                 toolStripProgressBar1.Value = val; 
             }
        }
        delegate void ToolStrDel(string info, int Val);
        /// <summary>
        /// Shows "Port " plus the port text and resets the tray icon to image 0 while a port is
        /// being polled.
        /// </summary>
        void ToolStripUpdate(string info, int Val)
        {
            if (this.InvokeRequired == true)
            {                
               ToolStrDel pd = ToolStripUpdate;
               object[] args = new object[] { info, Val };
               BeginInvoke(pd, args);
             }
            else
            {
                toolStripProgressBar1.Value = Val;
                toolStripStatusLabel_status.Text = "Port " + info;

                CurrNotifyImageIndex = 0;
                SetNotifyIcon(0);
            }            
        }
        /// <summary>
        /// Disposing the tray icon first removes it from the notification area, and the process is
        /// then ended outright rather than left to unwind.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            notifyIcon1.Dispose();
            base.OnFormClosed(e);
            Process.GetCurrentProcess().Kill();
        }

        private void savestateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveSystemState();
        }
        /// <summary>
        /// With ScanLocked set, the state is saved only when the user answers Yes; No and Cancel
        /// both leave the file untouched.
        /// </summary>
        private void SaveSystemState()
        {
            if (GloabalUserSettingsContainer._UserSettings.ScanLocked == false)
            {
                GloabalStateContainer._StateSettings.Save(StateFileName);
            }
            else
            {
                if (MessageBox.Show("The state file is locked, overwrite?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    GloabalStateContainer._StateSettings.Save(StateFileName);
                }
            }
        }
        /// <summary>
        /// Counts validators only on ports that are both enumerated now and present in the
        /// open-port info. For example, COM3 open with two validators plus COM4 enumerated but not
        /// open gives 2. It also refreshes the tray tooltip with that count, so it has a visible
        /// side effect.
        /// </summary>
        private int GetNumberOnlineDevices()
        {
            try
            {
                Dictionary<string, OpenPortInfo> strPortInfoD = UniverSerialPort.GetOpenPortsInfo();
                // A null info table means no ports are open yet, so the count is 0 and the tooltip
                // is left unchanged.
                if (strPortInfoD == null) { return 0; }
                int NumValidSessions = 0;
                
                List<string> AvPorts = PortsEnum.EnumeratePorts(GloabalUserSettingsContainer._UserSettings.UseUsbAPIOnly);
                foreach (string portName in AvPorts)
                {
                    if (!strPortInfoD.ContainsKey(portName)) { continue; }
                    OpenPortInfo opi = strPortInfoD[portName];
                    if (opi == null) { continue; }
                    if (opi.ValidatorsBySerialNumberDict != null)
                    {
                        foreach (ValidatorInfo vi in opi.ValidatorsBySerialNumberDict.Values)
                        {
                            NumValidSessions++;
                        }
                    }                              
                }
                notifyIcon1.Text = "Valrara Serial Module\n" + NumValidSessions.ToString() + " devices online";
                return NumValidSessions;
            }
            catch (Exception ex)
            {
                // Errors are rethrown with the method name prefixed, so a caller such as
                // timer_blink_Tick sees where the failure came from.
                throw new Exception("GetNumberOnlineDevices()," + ex.Message);
            }
        }  
        /// <summary>
        /// Enumerates only while no device is known and then opens index 0; a second call after a
        /// device is found just logs.
        /// </summary>
        private void EnumerateDAQ_Devices()
        {
            if (_CommandExec.DAQ_DeviceNum < 1)
            {
                _CommandExec.EnumerateDAQ();
                if (_CommandExec.DAQ_DeviceNum < 1)
                { Logger.Log(ErrorLevel.FATAL_ERROR, "No DAQ device found"); }
                else //open the first one
                    _CommandExec.DAQLib.Open(0);
            }
            else
                Logger.Log(ErrorLevel.VERBOSE, "DAQ device found");
        }
        delegate void TreeDel();
        /// <summary>
        /// Rebuilds the whole tree from the current open-port info. Invoke is synchronous, so the
        /// poller's completion callback waits until the tree is rebuilt.
        /// </summary>
        private void UpdateDeviceTree()
        {
            if (this.InvokeRequired == true)
            {
                TreeDel td = UpdateDeviceTree;
                Invoke(td);
            }
            else
            {
                try
                {
                    if (UniverSerialPort == null) { return; }
                    // Disabled first and re-enabled only if some device below has a ccTalk
                    // address, so the menu item reflects the latest scan.
                    setCCTalkAddressToolStripMenuItem.Enabled = false; 
                    Dictionary<string, OpenPortInfo> strPortInfoD = UniverSerialPort.GetOpenPortsInfo();
                    treeView1.Nodes.Clear();
                    TreeNode DaqNode = null;
                    if (_CommandExec.DAQ_DeviceNum > 0)
                    {
                        // The DAQ node is built up front but added after all port nodes, so it
                        // always appears last.
                        DaqNode = new TreeNode("HYTEK USB DAQ", 7, 7);
                    }
                    List<string> AvPorts = PortsEnum.EnumeratePorts(GloabalUserSettingsContainer._UserSettings.UseUsbAPIOnly);
                    foreach (string portName in AvPorts)
                    {
                        int iix = 0;
                        // Port nodes use image 0, or image 6 with " Blocked" appended when the
                        // port is in BlockedPortsAList.
                        TreeNode pn = new TreeNode(portName, iix, iix);
                        if (UniverSerialPort.BlockedPortsAList.Contains(portName) == true)
                        {
                            iix = 6;
                            pn = new TreeNode(portName + " Blocked", iix, iix);
                        }
                        treeView1.Nodes.Add(pn);
                        OpenPortInfo port = null;
                        if (strPortInfoD.ContainsKey(portName)) port = strPortInfoD[portName];
                        // Ports that are enumerated but not open stay in the tree as bare port
                        // nodes with no protocol text or children.
                        if (port == null) { continue; }
                        if (port.HasProtocolresponded(ProtocolType.CCTALK) == true)
                        { pn.Text += ", CCTalk"; }
                        if (port.HasProtocolresponded(ProtocolType.NAMA) == true)
                        { pn.Text += ", Nama"; }
                        // Per-port counter, reset for each port, that limits how many QL3/MS3
                        // nodes this port shows.
                        int xx = 0;
                       
                        if (port.ValidatorsBySerialNumberDict != null)
                        {
                            
                            foreach (ValidatorInfo val in port.ValidatorsBySerialNumberDict.Values)
                            {
                                string text = null;
                                string prodCode = val.ProductCode ?? "";
                                string serNumber = val.SerialNumber;
                                string swRev = val.SoftwareRevision;
                                int iswRev = 0;
                                // A missing or non-numeric revision leaves iswRev at 0.
                                try { if (swRev != null) iswRev = Int32.Parse(swRev); }
                                catch { ;}
                                // Default image 9. The checks below all run in order, so a later
                                // match overrides an earlier one: a code containing both "SP-2"
                                // and "QL1" ends with image 1.
                                int CurrImageIndex = 9;
                                if (prodCode.IndexOf("SP-2") != -1)
                                {
                                    CurrImageIndex = 5; //bill spools
                                }
                                if (prodCode.IndexOf("SP-3") != -1)
                                {
                                    CurrImageIndex = 5; //bill spools
                                }
                                if (prodCode.IndexOf("RFID") != -1)
                                {
                                    CurrImageIndex = 8; //rfid reader
                                }
                                if (prodCode.IndexOf("SP-1") != -1)
                                {
                                    CurrImageIndex = 4; //sp1
                                }
                                if (prodCode.IndexOf("QL3") != -1
                                    || prodCode.IndexOf("MS3") != -1)
                                {
                                    // Once a QL3/MS3 device with revision 375 has been added on
                                    // this port, any later QL3/MS3 entries on the same port are
                                    // skipped. QL3 devices with other revisions do not increment
                                    // xx, so all of them are shown.
                                    if (xx >= 1) { continue; }                                    
                                    CurrImageIndex = 3;
                                    if (iswRev == 375) { xx++; } //first              
                                }
                                if (prodCode.IndexOf("QL2") != -1
                                    || prodCode.IndexOf("MS2") != -1)
                                {
                                    CurrImageIndex = 2;
                                }
                                if (prodCode.IndexOf("QL1") != -1
                                    || prodCode.IndexOf("MSC") != -1)
                                {
                                    CurrImageIndex = 1;
                                }                                
                                // Text format: "product, revision, #serial", optionally followed
                                // by the config number. For example "QL3, 375, #1234, 7".
                                text = prodCode + ", " + swRev + ", #" + serNumber;

                                if (val.ConfigNumber != null)
                                {
                                    text += ", " + val.ConfigNumber;
                                }

                                
                                TreeNode tn = new TreeNode(text, CurrImageIndex, CurrImageIndex);
                                tn.ContextMenuStrip = contextMenuStrip_tree;
                                
                                tn.ForeColor = Color.Blue;
                                // A CCTalkAddress of -1 marks a device without a ccTalk address;
                                // any other value adds the address and CRC type and enables Set
                                // CCTalk Address.
                                if (val.CCTalkAddress != -1)
                                {
                                    tn.Text += ", CCTAddress=" + val.CCTalkAddress;
                                    tn.Text += ", " + val.CurrentCRCType;
                                    setCCTalkAddressToolStripMenuItem.Enabled = true;
                                }
                                // The ValidatorInfo is kept in Tag, so the properties and address
                                // handlers can read the device back from the node.
                                tn.Tag = val;
                                pn.Nodes.Add(tn);
                                // The device menu's Config operations follows whichever device
                                // node was added last, not the node the user clicks; it is enabled
                                // only when that node uses image 3.
                                verifyConfigToolStripMenuItem.Enabled = (tn.ImageIndex == 3);                                
                            }
                        }
                     }
                    
                    if (DaqNode != null)
                    {
                        treeView1.Nodes.Add(DaqNode);
                    }
                    
                    
                    toolStripStatusLabel_status.Text = "Scan Complete";
                    toolStripProgressBar1.Value = 100;
                    treeView1.ExpandAll();
                }
                catch (Exception ex)
                {
                    Logger.Log(ErrorLevel.FATAL_ERROR, "AllPortsPollingComplete:" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Looks in the icon cache first; on a miss it converts the image list bitmap to an Icon
        /// through an HICON and stores it under the same index.
        /// </summary>
        private void SetNotifyIcon(int ImageIndex)
        {
            
            Icon Ico = (Icon)IconImages[ImageIndex];
            if (Ico != null)
            {
                notifyIcon1.Icon = Ico;
                return;
            }
            Image Img = imageList1_notify.Images[ImageIndex];
            Bitmap bmp = new Bitmap(Img);
            Icon icon = Icon.FromHandle(bmp.GetHicon());
            notifyIcon1.Icon = icon;
            IconImages[ImageIndex] = icon;
        }
        /// <summary>
        /// Clears the tree and progress before starting, so the tree stays empty until the poller's
        /// "AllPollingComplete" triggers UpdateDeviceTree. Failures, including a null
        /// UniverSerialPort, are logged rather than thrown.
        /// </summary>
        private void PollAllPorts(bool Async)
        {
            try
            {
                treeView1.Nodes.Clear();
                toolStripProgressBar1.Value = 0;
                toolStripStatusLabel_status.Text = "Scanning";
                WINAPI.Beep(1500, 10);
                Logger.Log(ErrorLevel.VERBOSE, "PollAllPorts");
                // The supported list is rebuilt on every poll and always holds NAMA and CCTALK.
                List<ProtocolType> supported = new List<ProtocolType>();
                supported.Add(ProtocolType.NAMA);
                supported.Add(ProtocolType.CCTALK);                
                UniverSerialPort.Poll_Supported_protocols = supported;
                if (Async == true) 
                { UniverSerialPort.PollAllPortsAsync(); }
                else 
                { UniverSerialPort.PollAllPorts(); }                        
            }
            catch (Exception ex)
            {
                Logger.Log(ErrorLevel.FATAL_ERROR, "PollAllPorts:" + ex.Message);
            }
        }
        private void rescanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GlobalVars.FullScanRequired = true;
            GloabalStateContainer._StateSettings.FullRescan = true ;
            Logger.Log(ErrorLevel.VERBOSE, "Manual rescan(1)");
            PollAllPorts(true);
        }

        /// <summary>
        /// Startup order matters: user settings are restored first because port enumeration depends
        /// on UseUsbAPIOnly and logging depends on the log settings, and the port object must exist
        /// before DAQ enumeration, the device count or polling use it.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                GloabalUserSettingsContainer._UserSettings = UserSettingsHolder.Restore(UserSettingsFileName);
                Logger.WriteToFile = GloabalUserSettingsContainer._UserSettings.EnableLogging;
                Logger.FileErrorLevel = GloabalUserSettingsContainer._UserSettings._ErrorLevel;
                GloabalStateContainer._StateSettings = SettingsHolder.Restore(StateFileName);

                // The updater, if present, runs as a separate process; this form does not wait for
                // it.
                string SoftUpdFn = Application.StartupPath + "\\SoftwareUpdater.exe";
                if (File.Exists(SoftUpdFn))
                {
                    Process p = new Process();
                    p.StartInfo.WorkingDirectory = Application.StartupPath;
                    p.StartInfo.FileName = SoftUpdFn;
                    p.Start();
                }
                List<string> AvPorts = PortsEnum.EnumeratePorts(GloabalUserSettingsContainer._UserSettings.UseUsbAPIOnly);
                // With no ports the method returns before the port object, handlers and timers are
                // created, so the form stays idle with an empty tree.
                if (AvPorts == null || AvPorts.Count == 0)
                {
                    if (!GloabalUserSettingsContainer._UserSettings.SilentMode)
                        MessageBox.Show("Error, No serial ports detected, change settings and restart");
                    return;
                }                
                UniverSerialPort = new UniverSerialPort();                
                UniverSerialPort.PolingEvent += new PollEvent(usp_PolingEvent);
                _CommandExec = new CommandExec(this);
                _CommandExec.UniverSerialPort = UniverSerialPort;
                EnumerateDAQ_Devices(); 
                notifyIcon1.MouseClick += new MouseEventHandler(notifyIcon1_Click);
                notifyIcon1.DoubleClick += new EventHandler(notifyIcon1_DoubleClick);
                GetNumberOnlineDevices();
                timer_blink.Start();
                timer_ready.Start();
                ApplySettings();                
                // timer_start fires once on its default interval and decides whether to hide the
                // window.
                timer_start.Start(); 
                _CommandExec.DAQLib.Close();
                PollAllPorts(true);
                Logger.Log(ErrorLevel.VERBOSE, "User, " + UserSettingsFileName);
                Logger.Log(ErrorLevel.VERBOSE, "State, " + StateFileName);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("SerialModForm.Form1_Load()," + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void ApplySettings()
        {
            
            ApplyMode();
        }
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Show();
        }

        private void scanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GlobalVars.FullScanRequired = true;
            GloabalStateContainer._StateSettings.FullRescan = true;
            Logger.Log(ErrorLevel.VERBOSE, "Manual rescan(3)");
            PollAllPorts(true);
        }

        /// <summary>
        /// Stopped on its first tick so it acts as a one-shot delay after load; the window hides
        /// unless ShowUI is set.
        /// </summary>
        private void timer_start_Tick(object sender, EventArgs e)
        {
            timer_start.Stop();
            if (!GloabalUserSettingsContainer._UserSettings.ShowUI)
                Hide();
        }

        /// <summary>
        /// Alternates the tray image between 0 and 1 on each tick by the parity of Cycles, then
        /// starts another asynchronous poll.
        /// </summary>
        private void timer_pollTimer_Tick(object sender, EventArgs e)
        {
           if ((Cycles++ % 2) == 0)
            {
                CurrNotifyImageIndex = 0;
                SetNotifyIcon(0);
            }
            else
            {
                CurrNotifyImageIndex = 1;
                SetNotifyIcon(1);
            }      
            PollAllPorts(true);
        }  
     
        private void showLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The log form is normally created in the constructor; this recreates it only if the
            // field is null.
            if (_LogForm == null) _LogForm = new LogForm();
            _LogForm.Show();
        }
        private void Form1_Activated(object sender, EventArgs e)
        {
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutForm frm = new AboutForm();
            frm.ShowDialog();
        }

        /// <summary>
        /// Runs every 150 ms. Odd and even ticks alternate between image 0 and the settle image, so
        /// about seven ticks flash before the elapsed time passes 1000 ms. At that point the icon
        /// is fixed on the settle image and blinking stops until the next send.
        /// </summary>
        private void timer_blink_Tick(object sender, EventArgs e)
        {
            if (this.BlinkerEnabled == false) { return; }
            // Calling this on each tick also refreshes the tooltip count while blinking.
            if (GetNumberOnlineDevices() == 0)
            {
                CurrNotifyImageIndex = 2;
            }
            else
            {
                CurrNotifyImageIndex = 1;
            }
            TimeSpan ts = DateTime.Now - BlinkStartTime;
            if (BlinkState)
            {
                SetNotifyIcon(CurrNotifyImageIndex);
            }
            else
            {
                SetNotifyIcon(0);
            }
            BlinkState = !BlinkState;
            if (ts.TotalMilliseconds > 1000) //more than 1 sec
            {
                SetNotifyIcon(CurrNotifyImageIndex);
                BlinkerEnabled = false;
            }
        }
          
        /// <summary>
        /// Only on Windows major version 5 does the form shut itself down here; on other versions
        /// the message goes to base.WndProc untouched. Any exception is shown in a message box
        /// instead of propagating.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_QUERYENDSESSION)
                {
                    int iWinMajorVersion = Environment.OSVersion.Version.Major;
                    if (iWinMajorVersion == 5)
                    {
                        try
                        {
                            if (_CommandExec != null && _CommandExec.DAQLib != null)
                            { _CommandExec.DAQLib.Close(); }
                        }
                        catch { ;}
                        AllowExit = true; 
                        Close();                        
                        Application.Exit();
                    }
                }
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                MessageBox.Show("WndProc()," + ex.Message);
            }
        }

        private void verifyConfigToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The file name carries no folder, so it is resolved against the current working
            // directory.
            ConfigVerifyForm frm = new ConfigVerifyForm("ConfigVerify.xml", UniverSerialPort);
            if (frm.ShowDialog() == DialogResult.OK)
            {            
                MessageBox.Show("ok");
            }
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // If no node is selected, the null dereference is swallowed and no form opens.
                ValidatorInfo val = (ValidatorInfo)treeView1.SelectedNode.Tag;
                ValidPropsForm frm = new ValidPropsForm("Props.xml", val);
                frm.ShowDialog();
            }
            catch 
            { ;}
        }
        /// <summary>
        /// Updates the mode label and re-applies the logger options, so changes made in Settings
        /// take effect without a restart.
        /// </summary>
        private void ApplyMode()
        {
            if (GloabalUserSettingsContainer._UserSettings.SingleMode == true)
            {
                toolStripStatusLabel_mode.Text = "Single";                
                toolStripStatusLabel_mode.ForeColor = Color.Blue;
            }
            else
            {
                toolStripStatusLabel_mode.Text = "Multiple";                                
                toolStripStatusLabel_mode.ForeColor = Color.DarkRed;                
            }
            Logger.WriteToFile = GloabalUserSettingsContainer._UserSettings.EnableLogging;
            Logger.FileErrorLevel = GloabalUserSettingsContainer._UserSettings._ErrorLevel;
 
        }

        private void showToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Show();
        }
        /// <summary>
        /// Every close request hides the window first. Without AllowExit the close is cancelled,
        /// which keeps the app in the tray. With it, state is saved unless ScanLocked, in which
        /// case a warning is shown unless SilentMode is on.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !AllowExit;
            Hide();
            if (AllowExit == false) { return; }
            if (GloabalUserSettingsContainer._UserSettings.ScanLocked == false)
            {
                GloabalStateContainer._StateSettings.Save(StateFileName);
            }
            else
            {                
                if (!GloabalUserSettingsContainer._UserSettings.SilentMode)
                {
                    SaveStateWarningForm frm = new SaveStateWarningForm();
                    frm.ShowDialog();
                }
            }            
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Runs every second. While the tray settle image is 1, meaning devices were online at the
        /// last blink, it ends every process named "WaitScreen".
        /// </summary>
        private void timer_ready_Tick(object sender, EventArgs e)
        {
            if (this.CurrNotifyImageIndex == 1)
            {
                Process[] processes;
                processes = Process.GetProcessesByName("WaitScreen");
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }            
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only an OK result saves the settings file, but ApplyMode runs either way.
            SettingsForm frm = new SettingsForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                GloabalUserSettingsContainer._UserSettings.Save(UserSettingsFileName);
            }
            ApplyMode();
        }

        private void setCCTalkAddressToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Uses the node last hovered over, not the selected one, so the target is
                // whichever device node the mouse passed most recently.
                if (LastActiveNode == null)
                {
                    MessageBox.Show("node is not selected");
                    return;
                }
                ValidatorInfo val = LastActiveNode.Tag as ValidatorInfo;
                // Port and DAQ nodes carry no ValidatorInfo, so the command is silently skipped
                // for them.
                if (val == null) { return; }
                GlobalVars.FullScanRequired = true;
                SetCCTalkAddressForm frm = new SetCCTalkAddressForm();
                frm.CCTalkAddrText = val.CCTalkAddress.ToString();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    byte[] outdata = new byte[2];
                    outdata[0] = 251; //set address
                    // A non-numeric or out-of-range entry makes byte.Parse throw; the outer catch
                    // swallows it and nothing is sent.
                    outdata[1] = byte.Parse(frm.CCTalkAddrText);
                    ResponseType resp = UniverSerialPort.SendCCTalkCommand(val.DeviceID, ref outdata, 500, false);
                    if (resp != ResponseType.OK)
                    {
                        MessageBox.Show("setting cctalk address failed");
                    }
                    GloabalStateContainer._StateSettings.FullRescan = true;
                    Logger.Log(ErrorLevel.VERBOSE, "Setting CCTalk address");
                    PollAllPorts(true);
                }                                
            }
            catch 
            { ;}
        }

        /// <summary>
        /// Sends a fixed five-byte frame to the whole port after confirmation. It marks a full
        /// rescan whatever the response is, because the device addresses may have changed.
        /// </summary>
        private void randomizeCCTalkAddr(string PortName)
        {            
            if (DialogResult.Yes == MessageBox.Show("You sure ?","Warning",MessageBoxButtons.YesNo))
            {

             
                    
                    GlobalVars.FullScanRequired = true;
                    byte[] cmd = new byte[5];
                    cmd[0] = 0;
                    cmd[1] = 0;
                    cmd[2] = 1;
                    cmd[3] = 250; //random address
                    cmd[4] = 5; //serial command
                
                    ResponseType resp = UniverSerialPort.SendRaw(PortName, ref cmd);

                    GloabalStateContainer._StateSettings.FullRescan = true;
                    Logger.Log(ErrorLevel.VERBOSE, "Address Randomize");
                    PollAllPorts(true);
                
            }
        }           

        private void treeView1_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            LastActiveNode = e.Node;
        }

        private void randomizeCCTalkAddrToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            if (this.treeView1.SelectedNode == null) { return; }
            string Txt = null;
            // Takes the text before the first comma as the port name, for example "COM3, CCTalk"
            // gives "COM3".
            int ix = treeView1.SelectedNode.Text.IndexOf(',');
            if (ix != -1)
            {
                Txt = treeView1.SelectedNode.Text.Substring(0, ix);

            }
            else
            {
                Txt = treeView1.SelectedNode.Text;
            }
            Txt = Txt.Trim();
            randomizeCCTalkAddr(Txt);
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
           
        }

        private void contextMenuStripTree_Opening(object sender, CancelEventArgs e)
        {
            try
            {
                // Enabled only when the selected node's text contains "COM"; with no selection the
                // null reference lands in the catch, which disables the item.
                this.randomizeCCTalkAddrToolStripMenuItem.Enabled = (treeView1.SelectedNode.Text.IndexOf("COM") != -1);
            }
            catch
            {
                this.randomizeCCTalkAddrToolStripMenuItem.Enabled = false;
            }
        }

        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // AllowExit must be set before Close, or OnFormClosing would cancel and just hide the
            // window.
            AllowExit = true;
            ExitMenuWasClicked = true;            
            Close();
        }

        private void treeView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Polls without raising the full-rescan flags, unlike the menu rescans.
            if (e.KeyCode == Keys.S)
            {
                PollAllPorts(true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the timers, image lists, context menus
            // and tray icon created in InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. UpdateDeviceTree picks images by position in imageList_tree, and
        /// SetNotifyIcon and the blink logic rely on imageList1_notify indices 0 to 2, so adding to
        /// or reordering either list changes which icons appear. contextMenuStripTree serves the
        /// tree background and port nodes, and each device node gets contextMenuStrip_tree.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SerialModForm));
            this.treeView1 = new TreeView();
            this.contextMenuStripTree = new ContextMenuStrip(this.components);
            this.scanToolStripMenuItem = new ToolStripMenuItem();
            this.randomizeCCTalkAddrToolStripMenuItem = new ToolStripMenuItem();
            this.imageList_tree = new ImageList(this.components);
            this.notifyIcon1 = new NotifyIcon(this.components);
            this.contextMenuStrip_rmouse = new ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new ToolStripMenuItem();
            this.rescanToolStripMenuItem = new ToolStripMenuItem();
            this.showLogToolStripMenuItem = new ToolStripMenuItem();
            this.settingsToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem1 = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.toolStripStatusLabel_status = new ToolStripStatusLabel();
            this.toolStripProgressBar1 = new ToolStripProgressBar();
            this.toolStripStatusLabel_clients = new ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new ToolStripStatusLabel();
            this.toolStripStatusLabel_mode = new ToolStripStatusLabel();
            this.imageList1_notify = new ImageList(this.components);
            this.timer_start = new Timer(this.components);
            this.timer_blink = new Timer(this.components);
            this.contextMenuStrip_tree = new ContextMenuStrip(this.components);
            this.verifyConfigToolStripMenuItem = new ToolStripMenuItem();
            this.propertiesToolStripMenuItem = new ToolStripMenuItem();
            this.setCCTalkAddressToolStripMenuItem = new ToolStripMenuItem();
            this.timer_ready = new Timer(this.components);
            this.contextMenuStripTree.SuspendLayout();
            this.contextMenuStrip_rmouse.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.contextMenuStrip_tree.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.BackColor = Color.FromArgb(244, 254, 235);
            this.treeView1.ContextMenuStrip = this.contextMenuStripTree;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.HotTracking = true;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList_tree;
            this.treeView1.Location = new Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new Size(387, 102);
            this.treeView1.TabIndex = 0;
            this.treeView1.NodeMouseHover += new TreeNodeMouseHoverEventHandler(this.treeView1_NodeMouseHover);
            this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.KeyDown += new KeyEventHandler(this.treeView1_KeyDown);
            // 
            // contextMenuStripTree
            // 
            this.contextMenuStripTree.Items.AddRange(new ToolStripItem[] {
                this.scanToolStripMenuItem,
                this.randomizeCCTalkAddrToolStripMenuItem});
            this.contextMenuStripTree.Name = "contextMenuStripTree";
            this.contextMenuStripTree.Size = new Size(205, 48);
            this.contextMenuStripTree.Opening += new CancelEventHandler(this.contextMenuStripTree_Opening);
            // 
            // scanToolStripMenuItem
            // 
            this.scanToolStripMenuItem.Name = "scanToolStripMenuItem";
            this.scanToolStripMenuItem.Size = new Size(204, 22);
            this.scanToolStripMenuItem.Text = "Scan";
            this.scanToolStripMenuItem.Click += new EventHandler(this.scanToolStripMenuItem_Click);
            // 
            // randomizeCCTalkAddrToolStripMenuItem
            // 
            this.randomizeCCTalkAddrToolStripMenuItem.Enabled = false;
            this.randomizeCCTalkAddrToolStripMenuItem.Name = "randomizeCCTalkAddrToolStripMenuItem";
            this.randomizeCCTalkAddrToolStripMenuItem.Size = new Size(204, 22);
            this.randomizeCCTalkAddrToolStripMenuItem.Text = "Randomize CCTalk addr.";
            this.randomizeCCTalkAddrToolStripMenuItem.Click += new EventHandler(this.randomizeCCTalkAddrToolStripMenuItem_Click_1);
            // 
            // imageList_tree
            // 
            this.imageList_tree.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList_tree.ImageStream")));
            this.imageList_tree.TransparentColor = Color.Transparent;
            this.imageList_tree.Images.SetKeyName(0, "Port.ico");
            this.imageList_tree.Images.SetKeyName(1, "Q1.ico");
            this.imageList_tree.Images.SetKeyName(2, "Q2.ico");
            this.imageList_tree.Images.SetKeyName(3, "Q3.ico");
            this.imageList_tree.Images.SetKeyName(4, "sp1.ico");
            this.imageList_tree.Images.SetKeyName(5, "SPVal.ico");
            this.imageList_tree.Images.SetKeyName(6, "PortBlocked.ico");
            this.imageList_tree.Images.SetKeyName(7, "DAQ.ico");
            this.imageList_tree.Images.SetKeyName(8, "RF.ico");
            this.imageList_tree.Images.SetKeyName(9, "GenericDevice.ico");
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip_rmouse;
            this.notifyIcon1.Icon = ((Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            // 
            // contextMenuStrip_rmouse
            // 
            this.contextMenuStrip_rmouse.Items.AddRange(new ToolStripItem[] {
                this.showToolStripMenuItem,
                this.rescanToolStripMenuItem,
                this.showLogToolStripMenuItem,
                this.settingsToolStripMenuItem,
                this.exitToolStripMenuItem,
                this.exitToolStripMenuItem1,
                this.aboutToolStripMenuItem});
            this.contextMenuStrip_rmouse.Name = "contextMenuStrip_rmouse";
            this.contextMenuStrip_rmouse.Size = new Size(128, 158);
            // 
            // showToolStripMenuItem
            // 
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Size = new Size(127, 22);
            this.showToolStripMenuItem.Text = "Show";
            this.showToolStripMenuItem.Click += new EventHandler(this.showToolStripMenuItem_Click);
            // 
            // rescanToolStripMenuItem
            // 
            this.rescanToolStripMenuItem.Image = Properties.Resources.Scanners___Cameras_256;
            this.rescanToolStripMenuItem.Name = "rescanToolStripMenuItem";
            this.rescanToolStripMenuItem.Size = new Size(127, 22);
            this.rescanToolStripMenuItem.Text = "Scan";
            this.rescanToolStripMenuItem.Click += new EventHandler(this.rescanToolStripMenuItem_Click);
            // 
            // showLogToolStripMenuItem
            // 
            this.showLogToolStripMenuItem.Name = "showLogToolStripMenuItem";
            this.showLogToolStripMenuItem.Size = new Size(127, 22);
            this.showLogToolStripMenuItem.Text = "Show Log";
            this.showLogToolStripMenuItem.Click += new EventHandler(this.showLogToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Image = Properties.Resources.Service;
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new Size(127, 22);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Image = Properties.Resources.save_128;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(127, 22);
            this.exitToolStripMenuItem.Text = "Save State";
            this.exitToolStripMenuItem.Click += new EventHandler(this.savestateToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.Size = new Size(127, 22);
            this.exitToolStripMenuItem1.Text = "Exit";
            this.exitToolStripMenuItem1.Click += new EventHandler(this.exitToolStripMenuItem1_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(127, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripStatusLabel1,
                this.toolStripStatusLabel_status,
                this.toolStripProgressBar1,
                this.toolStripStatusLabel_clients,
                this.toolStripStatusLabel2,
                this.toolStripStatusLabel_mode});
            this.statusStrip1.Location = new Point(0, 102);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(387, 22);
            this.statusStrip1.TabIndex = 9;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new Size(53, 17);
            this.toolStripStatusLabel1.Text = "Status : ";
            // 
            // toolStripStatusLabel_status
            // 
            this.toolStripStatusLabel_status.Font = new Font("Tahoma", 8.25F);
            this.toolStripStatusLabel_status.Name = "toolStripStatusLabel_status";
            this.toolStripStatusLabel_status.Size = new Size(38, 17);
            this.toolStripStatusLabel_status.Text = "Ready";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new Size(100, 16);
            // 
            // toolStripStatusLabel_clients
            // 
            this.toolStripStatusLabel_clients.Name = "toolStripStatusLabel_clients";
            this.toolStripStatusLabel_clients.Size = new Size(0, 17);
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Padding = new Padding(5, 0, 0, 0);
            this.toolStripStatusLabel2.Size = new Size(49, 17);
            this.toolStripStatusLabel2.Text = "Mode :";
            // 
            // toolStripStatusLabel_mode
            // 
            this.toolStripStatusLabel_mode.Name = "toolStripStatusLabel_mode";
            this.toolStripStatusLabel_mode.Size = new Size(39, 17);
            this.toolStripStatusLabel_mode.Text = "Single";
            // 
            // imageList1_notify
            // 
            this.imageList1_notify.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1_notify.ImageStream")));
            this.imageList1_notify.TransparentColor = Color.Transparent;
            this.imageList1_notify.Images.SetKeyName(0, "SM_BlueRounded.ico");
            this.imageList1_notify.Images.SetKeyName(1, "SM_Green.ico");
            this.imageList1_notify.Images.SetKeyName(2, "SM_Orange.ico");
            // 
            // timer_start
            // 
            this.timer_start.Tick += new EventHandler(this.timer_start_Tick);
            // 
            // timer_blink
            // 
            this.timer_blink.Interval = 150;
            this.timer_blink.Tick += new EventHandler(this.timer_blink_Tick);
            // 
            // contextMenuStrip_tree
            // 
            this.contextMenuStrip_tree.Items.AddRange(new ToolStripItem[] {
                this.verifyConfigToolStripMenuItem,
                this.propertiesToolStripMenuItem,
                this.setCCTalkAddressToolStripMenuItem});
            this.contextMenuStrip_tree.Name = "contextMenuStrip1";
            this.contextMenuStrip_tree.Size = new Size(177, 70);
            // 
            // verifyConfigToolStripMenuItem
            // 
            this.verifyConfigToolStripMenuItem.Name = "verifyConfigToolStripMenuItem";
            this.verifyConfigToolStripMenuItem.Size = new Size(176, 22);
            this.verifyConfigToolStripMenuItem.Text = "Config operations";
            this.verifyConfigToolStripMenuItem.Click += new EventHandler(this.verifyConfigToolStripMenuItem_Click);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Size = new Size(176, 22);
            this.propertiesToolStripMenuItem.Text = "Properties";
            this.propertiesToolStripMenuItem.Click += new EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // setCCTalkAddressToolStripMenuItem
            // 
            this.setCCTalkAddressToolStripMenuItem.Enabled = false;
            this.setCCTalkAddressToolStripMenuItem.Name = "setCCTalkAddressToolStripMenuItem";
            this.setCCTalkAddressToolStripMenuItem.Size = new Size(176, 22);
            this.setCCTalkAddressToolStripMenuItem.Text = "Set CCTalk Address";
            this.setCCTalkAddressToolStripMenuItem.Click += new EventHandler(this.setCCTalkAddressToolStripMenuItem_Click);
            // 
            // timer_ready
            // 
            this.timer_ready.Interval = 1000;
            this.timer_ready.Tick += new EventHandler(this.timer_ready_Tick);
            // 
            // SerialModForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(387, 124);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(300, 150);
            this.Name = "SerialModForm";
            this.ShowInTaskbar = false;
            this.Text = "  Valrara Serial Module";
            this.TopMost = true;
            this.Load += new EventHandler(this.Form1_Load);
            this.Activated += new EventHandler(this.Form1_Activated);
            this.contextMenuStripTree.ResumeLayout(false);
            this.contextMenuStrip_rmouse.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenuStrip_tree.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
      }
}
