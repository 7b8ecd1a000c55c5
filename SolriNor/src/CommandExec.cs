/*
 * Serves device commands to clients through two entry points. The first is a socket server on
 * Port: each packet it receives is decoded into a TCP_data_struct, run through ExecuteCommand, and
 * sent back to the same client. The second is a remoting singleton on RemotingPort, whose static
 * events are wired to the handlers below. The remoting handlers move hardware work onto the thread
 * that owns the UI control by calling Control.Invoke. The object path hands its struct across that
 * hop through the shared txsv_temp field, under a lock. ExecuteCommand picks a branch from the
 * command code: port polling, a verify dialog, DAQ I/O, or a serial send with one retry after a
 * poll.
 */
using System;
using System.Collections.Generic;
using MSCPLComms;
using DAQLib;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Windows.Forms;

namespace SolriNor
{
    public class CommandExec
    {
        /// <summary>
        /// Port the socket server listens on; it is started in the constructor.
        /// </summary>
        private const int Port = 45876;
        /// <summary>
        /// Separate port used for the remoting server channel.
        /// </summary>
        private const int RemotingPort = 45877;

        /// <summary>
        /// Backing field for the UniverSerialPort property. The constructor never assigns it, so it
        /// must be set from outside before any handler that touches serial ports runs.
        /// </summary>
        private UniverSerialPort _UniverSerialPort;

        /// <summary>
        /// Created in the constructor; the DAQLib property can replace it.
        /// </summary>
        private DAQ _DAQLib;

        public DAQ DAQLib {
            get { return this._DAQLib; }
            set { this._DAQLib = value; }
        }

        /// <summary>
        /// Set by EnumerateDAQ and stamped into every outgoing packet's Dao.DeviceEnum as a byte.
        /// For example, 3 devices gives DeviceEnum 3.
        /// </summary>
        public int DAQ_DeviceNum {
            get { return this._DAQ_DeviceNum; }
            set { this._DAQ_DeviceNum = value; }
        }

        private DotNetRemoting.AsyncSockServer _AsyncSockServer;
        /// <summary>
        /// Last client count that RefreshClientsList displayed, used to skip relabelling when the
        /// count has not changed.
        /// </summary>
        private int CurrClientsCnt = 0;
        private int _DAQ_DeviceNum = 0;
        /// <summary>
        /// Hand-off slot between SerialRemotingObject_ObjRxEvent on the caller's thread and
        /// RunCommand on the control's thread. It is only touched inside the lock in that handler.
        /// </summary>
        private TCP_data_struct txsv_temp;
        /// <summary>
        /// Target for every Invoke call. RefreshClientsList casts it to SerialModForm, so the
        /// control passed in must be of that type.
        /// </summary>
        private Control _control;

        /// <summary>
        /// Socket event handlers are attached before StartServer, so connections and data that
        /// arrive at once are already handled.
        /// </summary>
        public CommandExec (Control control)
        {
            _control = control;
            _DAQLib = new DAQ ();

            _AsyncSockServer = new DotNetRemoting.AsyncSockServer (control);
            _AsyncSockServer.StatEvent += new DotNetRemoting.StatusMessageRx (_AsyncSockServer_StatEvent);
            _AsyncSockServer.DataRxEvent += new DotNetRemoting.DataRxDelegate (_AsyncSockServer_DataRxEvent);

            _AsyncSockServer.StartServer (Port);

            // Register remoting server
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType (typeof (SerialRemotingObject), "SerialModuleRemote", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            // Channel built by LogInterProc on RemotingPort and registered with ensureSecurity set
            // to false. The SerialRemotingObject events below are static, so constructing a second
            // CommandExec would add a second set of handlers to them.
            IChannel ch = LogInterProc.CreateServerChannel (RemotingPort);
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel (ch, false);

            //register events
            SerialRemotingObject.ObjRxEvent += new RunSerialDelegate (SerialRemotingObject_ObjRxEvent);
            SerialRemotingObject.PortEvent += new RunPortCommand (SerialRemotingObject_PortEvent);
            SerialRemotingObject.DirectMemAccEvent += new DirectOpsDelegate (SerialRemotingObject_DirectMemAccEvent);
            SerialRemotingObject.SetObjEvent += new SetObjectDel (SerialRemotingObject_SetObjEvent);
            SerialRemotingObject.GetObjEvent += new GetObjectDel (SerialRemotingObject_GetObjEvent);
            SerialRemotingObject.CCtalkEventCommand += new SendCCTalkCommandDelegate (SerialRemotingObject_CCtalkEventCommand);
            SerialRemotingObject.VersionCommand += new GetSerialModuleVersionDeleg (SerialRemotingObject_VersionCommand);
            SerialRemotingObject.GetUniPortEvent += new GetUniversalPortDeleg (SerialRemotingObject_GetUniPortEvent);
        }

        /// <summary>
        /// Gives remote callers this process's UniverSerialPort instance, which is null until the
        /// property is set.
        /// </summary>
        UniverSerialPort SerialRemotingObject_GetUniPortEvent ()
        {
            return this._UniverSerialPort;
        }

        /// <summary>
        /// Reports the version of the process's entry executable. The "SerialModuleRevision" key
        /// below instead reports the assembly that contains this class.
        /// </summary>
        string SerialRemotingObject_VersionCommand ()
        {
            return Assembly.GetEntryAssembly ().GetName ().Version.ToString ();
        }

        /// <summary>
        /// Only the key "SerialModuleRevision" is recognised; every other key returns null.
        /// </summary>
        object SerialRemotingObject_GetObjEvent (string Key)
        {
            switch (Key)
            {
                case "SerialModuleRevision":
                    return Assembly.GetExecutingAssembly ().GetName ().Version.ToString ();
                default:
                    return null;
            }
        }

        void SerialRemotingObject_SetObjEvent (string Key, object Val)
        {
        }

        /// <summary>
        /// Unlike the memory-access and port handlers, this one runs the send on the remoting
        /// caller's thread, without Invoke. Any exception is turned into TIMEOUT, with the message
        /// in ErrorDescription.
        /// </summary>
        private MSCPLComms.ResponseType SerialRemotingObject_CCtalkEventCommand (int DevID, int TimeOut, ref byte[] bArr, bool OnlyValraraDevice, out string ErrorDescription)
        {
            ErrorDescription = "";
            MSCPLComms.ResponseType Resp = MSCPLComms.ResponseType.TIMEOUT;
            try
            {
                // Built before the send because bArr is passed by ref and may hold the reply
                // afterwards. For DevID 2 the text starts ",dev:2,code:" followed by the request
                // bytes in line form.
                string codestr = ",dev:" + DevID.ToString () + ",code:" + BaseProtocol.CodeToLine (bArr);

                Resp = UniverSerialPort.SendCCTalkCommand (DevID, ref bArr, TimeOut, OnlyValraraDevice);

                // The port's status message is always returned. On TIMEOUT the request description
                // is appended so the failing device and code can be seen.
                ErrorDescription = UniverSerialPort.StatusMessage;
                if (Resp == ResponseType.TIMEOUT)
                {
                    ErrorDescription += codestr;
                }
                return Resp;

            }
            catch (Exception ex)
            {
                ErrorDescription = ("Message(event)," + ex.Message);
                return MSCPLComms.ResponseType.TIMEOUT;
            }
        }

        /// <summary>
        /// Control.Invoke takes an object array and cannot return ref or out values. The arguments
        /// therefore go into an InvokeParamContainer, and after the blocking Invoke its Data and
        /// Mess fields are copied back to bArr and ErrorDescription.
        /// </summary>
        private MSCPLComms.ResponseType SerialRemotingObject_DirectMemAccEvent (Operation op, int Address, ref byte[] bArr, int Timeout, out string ErrorDescription)
        {
            ErrorDescription = null;
            InvokeParamContainer ic = new InvokeParamContainer ();
            ic.op = op;
            ic.Address = Address;
            ic.Data = bArr;
            ic.Timeout = Timeout;

            RunDirMemAcc del = new RunDirMemAcc (RunDirectMemAcc);
            ResponseType Resp = (ResponseType)_control.Invoke (del, new object[] { ic });
            bArr = ic.Data;
            ErrorDescription = ic.Mess;
            return Resp;
        }
        /// <summary>
        /// Delegate type used to marshal RunDirectMemAcc through Control.Invoke.
        /// </summary>
        public delegate MSCPLComms.ResponseType RunDirMemAcc (InvokeParamContainer ic);

        /// <summary>
        /// Runs on the control's thread. A null array gives TIMEOUT with a message. A read uses the
        /// array's length as the byte count and replaces Data with the bytes read; a write sends
        /// Data. Both report GOOD_RESPONSE, and the device's own status is passed back only as text
        /// in Mess. Any other operation gives TIMEOUT.
        /// </summary>
        ResponseType RunDirectMemAcc (InvokeParamContainer ic)
        {
            Operation op = ic.op;
            int Address = ic.Address;
            byte[] bArr = ic.Data;
            if (bArr == null)
            {
                ic.Mess = "RunDirectMemAcc : Array = null";
                return ResponseType.TIMEOUT;
            }
            else
            {
                Validator DevReg = new Validator (UniverSerialPort);

                switch (op)
                {
                    case Operation.Read_op:
                        // The count is cast to byte, so lengths above 255 wrap: 300 becomes 44.
                        // Address is likewise cast to short.
                        int len = bArr.Length;
                        bArr = DevReg.ReadByteArray ((short)Address, (byte)len, ic.Timeout);
                        ic.Mess = DevReg.StatusMessage;
                        ic.Data = bArr;
                        return ResponseType.GOOD_RESPONSE;
                    case Operation.Write_op:
                        DevReg.WriteByteArray ((short)Address, bArr, ic.Timeout);
                        ic.Mess = DevReg.StatusMessage;
                        ic.Data = bArr;
                        return ResponseType.GOOD_RESPONSE;
                }
                return ResponseType.TIMEOUT;
            }
        }

        /// <summary>
        /// Opening and closing ports is marshalled onto the control's thread; the boxed bool result
        /// is unboxed after Invoke returns.
        /// </summary>
        bool SerialRemotingObject_PortEvent (string PortName, PortCommands pc)
        {
            RunPortCommand del = new RunPortCommand (this.RunPortCommand);
            return (bool)_control.Invoke (del, new object[] { PortName, pc });
        }

        /// <summary>
        /// OPEN returns OpenPort's result. Any other command closes the port and always reports
        /// true.
        /// </summary>
        bool RunPortCommand (string PortName, PortCommands pc)
        {
            if (pc == PortCommands.OPEN)
            {
                return this._UniverSerialPort.OpenPort (PortName);
            }
            else
            {
                this._UniverSerialPort.ClosePort (PortName);
                return true;
            }
        }

        /// <summary>
        /// The lock serialises concurrent remote calls, so one caller cannot overwrite txsv_temp or
        /// the shared AttachCheckSum setting between the copy-in and the copy-back.
        /// </summary>
        void SerialRemotingObject_ObjRxEvent (ref TCP_data_struct txsv, ExecType et, string PortName, bool AttachCheckSum)
        {
            lock (this)
            {
                _UniverSerialPort.AttachCheckSum = AttachCheckSum;

                this.txsv_temp = txsv;
                this._control.Invoke (new RunExecDelegate (this.RunCommand), new object[] { et, PortName });
                // The result is copied back into the caller's ref parameter only after Invoke has
                // finished RunCommand.
                txsv = this.txsv_temp;
            }
        }

        private delegate void RunExecDelegate (ExecType et, string PortName);
        /// <summary>
        /// Stamps the device count, then executes with ClientID -1 because no socket client is
        /// involved. Afterwards it appends the port's status text; any exception in that last step
        /// is ignored.
        /// </summary>
        void RunCommand (ExecType et, string PortName)
        {
            this.txsv_temp.Dao.DeviceEnum = (byte)this._DAQ_DeviceNum;

            ExecuteCommand (-1, ref this.txsv_temp, et, PortName);
            try
            {
                if (_UniverSerialPort != null && (this._UniverSerialPort.StatusMessage != null))
                    this.txsv_temp.WriteErrorDescription (this._UniverSerialPort.StatusMessage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Connect and disconnect events refresh the status bar count. BUF_FULL is logged as a
        /// fatal error and every other status as informational.
        /// </summary>
        private void _AsyncSockServer_StatEvent (DotNetRemoting.StatusMessage sm)
        {
            if (sm.Status == DotNetRemoting.status.CLIENTCONNECTED || sm.Status == DotNetRemoting.status.CLIENTDISCONNECTED)
            {
                this.RefreshClientsList ();
            }

            if (sm.Status == DotNetRemoting.status.BUF_FULL)
                Logger.Log (ErrorLevel.FATAL_ERROR, sm.ToString ());
            else
                Logger.Log (ErrorLevel.INFORMATIONAL, sm.ToString ());
        }

        /// <summary>
        /// Handles each received packet. If decoding fails the error text is written into the
        /// struct, which is still passed to ExecuteCommand. A reply is sent to the same ClientID in
        /// every case.
        /// </summary>
        private void _AsyncSockServer_DataRxEvent (int ClientID, byte[] Data)
        {
            TCP_data_struct txsv = new TCP_data_struct ();
            try
            {
                txsv.FromArray (Data);
            }
            catch (System.Exception e)
            {
                txsv.WriteErrorDescription ("Error:Conv from array:" + e.Message);
            }

            ExecuteCommand (ClientID, ref txsv, ExecType.local, null);
            TcpSend (ClientID, txsv);
        }

        /// <summary>
        /// Stores the device count and returns it. If Enumerate throws, it returns 0 and leaves the
        /// previous _DAQ_DeviceNum unchanged.
        /// </summary>
        public int EnumerateDAQ ()
        {
            try
            {
                _DAQ_DeviceNum = DAQLib.Enumerate ();
                Logger.Log (ErrorLevel.INFORMATIONAL, "Enumerate:Number of _DAQ_DeviceNum = " + _DAQ_DeviceNum.ToString ());
                return DAQ_DeviceNum;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Stamps the current device count into the packet before serialising it for the client.
        /// </summary>
        private void TcpSend (int ClientID, TCP_data_struct dstr)
        {
            dstr.Dao.DeviceEnum = (byte)DAQ_DeviceNum;
            byte[] bArr = dstr.ToArray ();
            _AsyncSockServer.Send (ClientID, bArr);
        }

        /// <summary>
        /// Zero or null clients always shows "No Clients " and resets the counter. Otherwise the
        /// label changes only when the count differs from the last one shown: going from 2 to 3
        /// shows "Clients 3", while staying at 3 leaves the label as it is.
        /// </summary>
        private void RefreshClientsList ()
        {
            SerialModForm sf = (SerialModForm)this._control;

            int[] clients = _AsyncSockServer.GetClientsIDs ();

            if (clients == null || clients.Length == 0)
            {
                sf.toolStripStatusLabel_clients.Text = "No Clients ";
                this.CurrClientsCnt = 0;
            }
            else
            {
                if (this.CurrClientsCnt != clients.Length)
                {
                    if (clients != null && clients.Length != 0)
                    {
                        sf.toolStripStatusLabel_clients.Text = "Clients " + clients.Length.ToString ();
                    }
                    else
                    {
                        sf.toolStripStatusLabel_clients.Text = "";
                    }
                }
                this.CurrClientsCnt = clients.Length;
            }

        }

        /// <summary>
        /// Restricts polling to TALRANOR and CCTALK before each poll. Returns false only when an
        /// exception was caught and logged.
        /// </summary>
        public bool PollAllPorts (bool Async)
        {
            try
            {
                Logger.Log (ErrorLevel.INFORMATIONAL, "PollAllPorts");

                List<ProtocolType> supported = new List<ProtocolType> ();
                supported.Add (ProtocolType.TALRANOR);
                supported.Add (ProtocolType.CCTALK);
                UniverSerialPort.Poll_Supported_protocols = supported;
                if (Async)
                    UniverSerialPort.PollAllPortsAsync ();
                else
                    UniverSerialPort.PollAllPorts ();

                return true;
            }
            catch (Exception e)
            {
                Logger.Log (ErrorLevel.FATAL_ERROR, "CommandExec.PollAllPorts()" + e.Message);
                return false;
            }
        }

        public UniverSerialPort UniverSerialPort
        {
            get { return this._UniverSerialPort; }
            set { this._UniverSerialPort = value; }
        }

        /// <summary>
        /// Reads txsv._Command and writes the response code, error text and reply data back into
        /// txsv. Command codes not listed leave txsv untouched. Exceptions not caught by a branch
        /// give TIMEOUT with the message.
        /// </summary>
        private void ExecuteCommand (int ClientID, ref TCP_data_struct txsv,
                    ExecType et, string PortName)
        {
            try
            {
                switch (txsv._Command)
                {
                    // Polls synchronously, then shows a modal dialog that blocks this thread until
                    // the user closes it. OK maps to GOOD_RESPONSE and anything else to TIMEOUT.
                    case TcpCommands.VERIFY_DEVICE:
                        this.PollAllPorts (false);
                        string ConfigPath = txsv.GetConfigPath ();
                        ConfigVerifyForm cv = new ConfigVerifyForm ("ConfigVerify.xml", this.UniverSerialPort, ConfigPath);
                        if (cv.ShowDialog () == DialogResult.OK)
                        {
                            txsv._ResponseType = (int)ResponseType.GOOD_RESPONSE;
                        }
                        else
                        {
                            txsv._ResponseType = (int)ResponseType.TIMEOUT;
                        }
                        cv.Dispose ();
                        break;
                    // Opens DAQ device 0 on every request. Results are written straight into
                    // txsv.Dao through ref arguments. An unrecognised Dao.Command leaves the
                    // response unchanged.
                    case TcpCommands.DAQ_COMMAND:
                        this.DAQLib.Open (0);
                        if (!this.DAQLib.IsOpen)
                        {
                            txsv._ResponseType = (int)ResponseType.TIMEOUT;
                            txsv.WriteErrorDescription ("Can't connect to USB DAQ");
                        }
                        else
                            switch (txsv.Dao.Command)
                            {
                                case (byte)DAQCommands.ANALOG:
                                    DAQLib.ReadAnalog (txsv.Dao.Chan, 0, ref txsv.Dao.V);
                                    break;
                                case (byte)DAQCommands.DIO:
                                    // The Update byte becomes a bool: 0 is false and any other
                                    // value is true.
                                    DAQLib.DIO (0, txsv.Dao.dir1to8, txsv.Dao.dir8to16, ref txsv.Dao.state1to8, ref txsv.Dao.state9to16, Convert.ToBoolean (txsv.Dao.Update));
                                    break;
                            }
                        break;
                    // Uses the current port information. Only when that is null does it poll
                    // synchronously and ask again; a failed poll is logged and the second result
                    // is still used.
                    case TcpCommands.GET_ALLPORTS:
                        try
                        {
                            Dictionary<string, OpenPortInfo> ports;
                            ports = this.UniverSerialPort.GetOpenPortsInfoNow ();
                            if (ports == null)
                            {
                                Logger.Log (ErrorLevel.INFORMATIONAL, "GET_ALLPORTS polling ports...");
                                bool RetStatus;
                                RetStatus = this.PollAllPorts (false);
                                if (RetStatus == false)
                                    Logger.Log (ErrorLevel.FATAL_ERROR, "GET_ALLPORTS polling ports 2 failed");
                                ports = this.UniverSerialPort.GetOpenPortsInfoNow ();
                            }
                            txsv.AddPorts (ports, GloabalUserSettingsContainer._UserSettings.UseUsbAPIOnly);
                            Logger.Log (ErrorLevel.INFORMATIONAL, "GET_ALLPORTS request finish");

                        }
                        catch (Exception ex1)
                        {
                            txsv._ResponseType = (int)ResponseType.TIMEOUT;

                            txsv.WriteErrorDescription ("GetAllPorts:" + ex1.Message);
                            Logger.Log (ErrorLevel.FATAL_ERROR, "GET_ALLPORTS(11)," + ex1.Message);
                        }
                        break;
                    // Sets the global FullScanRequired flag before the synchronous poll. It then
                    // reads GetOpenPortsInfo, unlike the Now variant used by GET_ALLPORTS.
                    case TcpCommands.SCAN_ALLPORTS:
                        GlobalVars.FullScanRequired = true;

                        this.PollAllPorts (false);
                        Dictionary<string, OpenPortInfo> ports1 = this.UniverSerialPort.GetOpenPortsInfo ();
                        txsv.AddPorts (ports1, GloabalUserSettingsContainer._UserSettings.UseUsbAPIOnly);
                        Logger.Log (ErrorLevel.INFORMATIONAL, "SCAN_ALLPORTS request finish");

                        break;
                    // Device id -1 is rejected with TIMEOUT; otherwise PollDevice's bool is mapped
                    // to GOOD_RESPONSE or TIMEOUT.
                    case TcpCommands.POLLONE:

                        Logger.Log (ErrorLevel.INFORMATIONAL, "Poll one device request start");
                        if (txsv._IntDeviceID == -1)
                        {
                            txsv.WriteErrorDescription ("No device with id = -1");
                            txsv._ResponseType = (int)ResponseType.TIMEOUT;
                            break;
                        }
                        bool RetStatus2 = this.UniverSerialPort.PollDevice (txsv._IntDeviceID, (ProtocolType)txsv._ProtocolType);
                        if (RetStatus2)
                        {
                            txsv._ResponseType = (int)ResponseType.GOOD_RESPONSE;
                        }
                        else
                        {
                            txsv._ResponseType = (int)ResponseType.TIMEOUT;
                        }
                        Logger.Log (ErrorLevel.INFORMATIONAL, "Poll one device request finish");
                        break;
                    // Length must be between 0 and 10000 inclusive; 10001 is rejected with
                    // TIMEOUT. Two copies of the request are made because Send takes the array by
                    // ref and may replace it with the reply, so the retry needs an untouched copy.
                    case TcpCommands.SEND:
                        {
                            try
                            {
                                Logger.Log (ErrorLevel.INFORMATIONAL, "Send request start");

                                if (txsv._TxBuffLen < 0 || txsv._TxBuffLen > 10000)
                                {
                                    txsv.WriteErrorDescription ("usp.send():errror, txbufflen =" + txsv._TxBuffLen);
                                    txsv._ResponseType = (int)ResponseType.TIMEOUT;

                                    break;
                                }
                                byte[] TxArr = new byte[txsv._TxBuffLen];
                                Array.Copy (txsv._TxBuffer, TxArr, txsv._TxBuffLen);

                                byte[] TxArrRetry = new byte[txsv._TxBuffLen];
                                Array.Copy (txsv._TxBuffer, TxArrRetry, txsv._TxBuffLen);

                                try
                                {
                                    ResponseType resp = ResponseType.TIMEOUT;

                                    // Non-USB requests are sent by device id, or by protocol only
                                    // when the id is -1. USB requests go to PortName, which only
                                    // the remoting path supplies.
                                    if (et != ExecType.usb)
                                    {
                                        if (txsv._IntDeviceID != -1)
                                        {
                                            resp = this.UniverSerialPort.Send (txsv._IntDeviceID, (ProtocolType)txsv._ProtocolType, ref TxArr, txsv._TimeOut, (txsv.OnlyValraraDevice > 0));
                                        }
                                        else
                                        {
                                            resp = this.UniverSerialPort.Send ((ProtocolType)txsv._ProtocolType, ref TxArr, txsv._TimeOut, (txsv.OnlyValraraDevice > 0));
                                        }
                                    }
                                    else
                                    {
                                        resp = this.UniverSerialPort.Send (PortName, (ProtocolType)txsv._ProtocolType, ref TxArr, txsv._TimeOut, (txsv.OnlyValraraDevice > 0));
                                    }

                                    txsv._ResponseType = (int)resp;
                                    // If the port reports exhausted retries, all ports are polled
                                    // synchronously and the request is resent once from the
                                    // pristine copy. The retry's result replaces the first one.
                                    if (this.UniverSerialPort.RetriesExausted)
                                    {
                                        this.PollAllPorts (false);
                                        if (et != ExecType.usb)
                                        {
                                            if (txsv._IntDeviceID != -1)
                                            {
                                                resp = this.UniverSerialPort.Send (txsv._IntDeviceID, (ProtocolType)txsv._ProtocolType, ref TxArrRetry, txsv._TimeOut, (txsv.OnlyValraraDevice > 0));
                                            }
                                            else
                                            {
                                                resp = this.UniverSerialPort.Send ((ProtocolType)txsv._ProtocolType, ref TxArrRetry, txsv._TimeOut, (txsv.OnlyValraraDevice > 0));
                                            }
                                        }
                                        else
                                        {
                                            resp = this.UniverSerialPort.Send (PortName, (ProtocolType)txsv._ProtocolType, ref TxArrRetry, txsv._TimeOut, (txsv.OnlyValraraDevice > 0));
                                        }

                                        // A non-null reply from the retry becomes the reply
                                        // buffer; otherwise TxArr from the first attempt is kept.
                                        if (TxArrRetry != null)
                                        {
                                            TxArr = TxArrRetry;
                                        }
                                        txsv._ResponseType = (int)resp;

                                        Logger.Log (ErrorLevel.WARNING, "Send retry 0123");
                                    }
                                    // Compares the underlying enum values, so every response
                                    // ordered after USB_PACKET_ERROR is treated as an error. The
                                    // text comes from the device's port status, or "unknown error
                                    // 01" when any link in that chain is null.
                                    if (resp > ResponseType.USB_PACKET_ERROR)
                                    {
                                        txsv._ResponseType = (int)resp;
                                        OpenPortInfo DeviceInfo = this.UniverSerialPort.DeviceInfo (txsv._IntDeviceID);
                                        if (DeviceInfo != null && DeviceInfo.Port != null && DeviceInfo.Port.Status != null && DeviceInfo.Port.Status.StatusMess != null)
                                        {
                                            txsv.WriteErrorDescription (DeviceInfo.Port.Status.StatusMess);
                                        }
                                        else
                                        {
                                            txsv.WriteErrorDescription ("unknown error 01");
                                        }
                                    }
                                }
                                catch (Exception sendex)
                                {
                                    txsv.WriteErrorDescription ("usp.Send," + sendex.Message);
                                    txsv._ResponseType = (int)ResponseType.TIMEOUT;
                                }

                                // A null reply gives TIMEOUT. Otherwise its length and bytes go
                                // into the reply fields, and an Array.Copy into a _RxBuffer that
                                // is too short is caught below as TIMEOUT.
                                if (TxArr == null)
                                {
                                    txsv.WriteErrorDescription ("usp.Send_error, No Data Returned, Response=" + (ResponseType.TIMEOUT));
                                    txsv._ResponseType = (int)ResponseType.TIMEOUT;
                                    break;
                                }

                                txsv._RxBuffLen = TxArr.Length;
                                Array.Copy (TxArr, txsv._RxBuffer, TxArr.Length);
                            }
                            catch (Exception ex5)
                            {
                                txsv._ResponseType = (int)ResponseType.TIMEOUT;
                                txsv.WriteErrorDescription ("after _AsyncSockServer.Send()," + ex5.Message);
                            }
                        }
                        break;

                }
            }
            catch (Exception e)
            {
                Logger.Log (ErrorLevel.FATAL_ERROR, "Exception:" + e.Message);
                txsv._ResponseType = (int)ResponseType.TIMEOUT;
                txsv.WriteErrorDescription ("Exception:" + e.Message);
            }
        }
    }

    /// <summary>
    /// Carries the memory-access arguments through Control.Invoke. Data and Mess are written on the
    /// control's thread and read back after Invoke returns.
    /// </summary>
    public class InvokeParamContainer
    {
        public Operation op;
        public int Address;
        public byte[] Data;
        public int Timeout;
        public string Mess;
    }

}
