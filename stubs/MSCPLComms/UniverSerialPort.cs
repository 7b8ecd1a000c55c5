// Stand-in for MSCPLComms.UniverSerialPort: polls the ports of the device file for the devices
// that speak the supported protocols, and sends commands to them, over the simulated bus.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace MSCPLComms
{
    public delegate void PollEvent(string EventName, string info);

    public class UniverSerialPort : MarshalByRefObject
    {
        public event PollEvent PolingEvent;

        private List<ProtocolType> _Poll_Supported_protocols = new List<ProtocolType>(new ProtocolType[] { ProtocolType.CCTALK });
        private bool _AttachCheckSum = true;
        private bool _RetriesExausted;
        private string _StatusMessage;
        private Dictionary<string, OpenPortInfo> _PortsInfo;
        private Dictionary<string, BasePort> _Ports = new Dictionary<string, BasePort>();
        private List<string> _ClosedPorts = new List<string>();
        private Dictionary<string, int> _DeviceIds = new Dictionary<string, int>();
        private readonly object _PollLock = new object();

        public UniverSerialPort()
        {
        }

        /// <summary>
        /// Only devices that speak one of these protocols are found by a poll.
        /// </summary>
        public List<ProtocolType> Poll_Supported_protocols
        {
            get { return _Poll_Supported_protocols; }
            set { _Poll_Supported_protocols = value; }
        }

        /// <summary>
        /// True: Send frames the command (address, length, checksum); false: the data given to
        /// Send is already a whole frame.
        /// </summary>
        public bool AttachCheckSum
        {
            get { return _AttachCheckSum; }
            set { _AttachCheckSum = value; }
        }

        /// <summary>
        /// True when the last send got no reply.
        /// </summary>
        public bool RetriesExausted
        {
            get { return _RetriesExausted; }
        }

        public string StatusMessage
        {
            get { return _StatusMessage; }
        }

        public ArrayList BlockedPortsAList
        {
            get
            {
                SimulatedBus.Load();
                return new ArrayList(SimulatedBus.BlockedPorts);
            }
        }

        public void PollAllPortsAsync()
        {
            Thread t = new Thread(PollAllPorts);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Asks every open, unblocked port for its devices: with GlobalVars.FullScanRequired, or
        /// on a port not polled before, every ccTalk address; otherwise the devices known there.
        /// </summary>
        public void PollAllPorts()
        {
            lock (_PollLock)
            {
                bool full = GlobalVars.FullScanRequired;
                Dictionary<string, OpenPortInfo> result = new Dictionary<string, OpenPortInfo>();
                foreach (string name in PortsEnum.EnumeratePorts(false))
                {
                    if (SimulatedBus.BlockedPorts.Contains(name) || _ClosedPorts.Contains(name)) continue;
                    Raise("OnePollingStart", name);
                    OpenPortInfo known = _PortsInfo != null && _PortsInfo.ContainsKey(name) ? _PortsInfo[name] : null;
                    OpenPortInfo opi = new OpenPortInfo();
                    opi.Port = GetPort(name);
                    foreach (ProtocolType protocol in _Poll_Supported_protocols)
                    {
                        List<int> addresses = new List<int>();
                        if (protocol != ProtocolType.CCTALK)
                            addresses.Add(0);
                        else if (full || known == null)
                            for (int a = 2; a < 256; a++) addresses.Add(a);
                        else
                            foreach (ValidatorInfo vi in known.ValidatorsBySerialNumberDict.Values)
                                if (vi.Protocol == protocol) addresses.Add(vi.CCTalkAddress);
                        foreach (int address in addresses)
                        {
                            ValidatorInfo vi = Describe(opi.Port, protocol, address);
                            if (vi == null) continue;
                            opi.ValidatorsBySerialNumberDict[vi.SerialNumber] = vi;
                            if (!opi.Responded.Contains(protocol)) opi.Responded.Add(protocol);
                        }
                        Raise("OnePortPollingComplete30", name);
                    }
                    opi.Port.Status.StatusMess = name + ": " + opi.ValidatorsBySerialNumberDict.Count + " devices found";
                    result[name] = opi;
                    Raise("OnePortPollingComplete", name);
                }
                _PortsInfo = result;
                GlobalVars.FullScanRequired = false;
            }
            // Outside the lock: a handler may wait on the UI thread, which may be asking for the result.
            Raise("AllPollingComplete", "");
        }

        private void Raise(string eventName, string info)
        {
            PollEvent handler = PolingEvent;
            if (handler != null)
                handler(eventName, info);
        }

        private BasePort GetPort(string name)
        {
            lock (_Ports)
            {
                if (!_Ports.ContainsKey(name))
                    _Ports[name] = new BasePort(name);
                return _Ports[name];
            }
        }

        /// <summary>
        /// Asks a device found before who it is now; null when it does not answer.
        /// </summary>
        internal ValidatorInfo Describe(ValidatorInfo vi)
        {
            return Describe(GetPort(vi.PortName), vi.Protocol, vi.CCTalkAddress);
        }

        /// <summary>
        /// Asks the device at the address who it is; null when nothing answers.
        /// </summary>
        private ValidatorInfo Describe(BasePort port, ProtocolType protocol, int address)
        {
            Func<byte, CRCType, byte[]> ask = (header, crc) => port.Transfer(protocol, BaseProtocol.Frame(address, new byte[] { header }, crc));
            if (ask(254, CRCType.CHECKSUM) == null)
                return null;
            ValidatorInfo vi = new ValidatorInfo();
            vi.PortName = port.Name;
            vi.Protocol = protocol;
            vi.ProductCode = BaseProtocol.Text(ask(244, CRCType.CHECKSUM));
            vi.SerialNumber = BaseProtocol.Text(ask(242, CRCType.CHECKSUM));
            vi.SoftwareRevision = BaseProtocol.Text(ask(241, CRCType.CHECKSUM));
            vi.ConfigNumber = BaseProtocol.Text(ask(243, CRCType.CHECKSUM));
            if (vi.ConfigNumber == "") vi.ConfigNumber = null;
            if (protocol == ProtocolType.CCTALK)
            {
                vi.CCTalkAddress = address;
                if (ask(254, CRCType.CRC16) != null)
                    vi.CurrentCRCType = CRCType.CRC16;
            }
            if (vi.SerialNumber == null) return null;
            string key = port.Name + "|" + protocol + "|" + vi.SerialNumber;
            lock (_DeviceIds)
            {
                if (!_DeviceIds.ContainsKey(key))
                    _DeviceIds[key] = _DeviceIds.Count + 1;
                vi.DeviceID = _DeviceIds[key];
            }
            return vi;
        }

        /// <summary>
        /// The ports and devices of the last poll, once a poll that is running has ended.
        /// </summary>
        public Dictionary<string, OpenPortInfo> GetOpenPortsInfo()
        {
            lock (_PollLock)
                return _PortsInfo;
        }

        /// <summary>
        /// The ports and devices of the last poll, without waiting; null before the first.
        /// </summary>
        public Dictionary<string, OpenPortInfo> GetOpenPortsInfoNow()
        {
            return _PortsInfo;
        }

        /// <summary>
        /// The devices of the last poll, in the order they were first found.
        /// </summary>
        internal List<ValidatorInfo> Devices()
        {
            List<ValidatorInfo> devices = new List<ValidatorInfo>();
            Dictionary<string, OpenPortInfo> ports = GetOpenPortsInfo();
            if (ports != null)
                foreach (OpenPortInfo opi in ports.Values)
                    devices.AddRange(opi.ValidatorsBySerialNumberDict.Values);
            devices.Sort((a, b) => a.DeviceID.CompareTo(b.DeviceID));
            return devices;
        }

        private ValidatorInfo Device(int deviceId)
        {
            return Devices().Find(v => v.DeviceID == deviceId);
        }

        public OpenPortInfo DeviceInfo(int deviceId)
        {
            ValidatorInfo vi = Device(deviceId);
            Dictionary<string, OpenPortInfo> ports = _PortsInfo;
            return vi == null || ports == null || !ports.ContainsKey(vi.PortName) ? null : ports[vi.PortName];
        }

        public bool PollDevice(int deviceId, ProtocolType protocol)
        {
            byte[] poll = new byte[] { 254 };
            return Send(deviceId, protocol, ref poll, 500, false) == ResponseType.GOOD_RESPONSE;
        }

        public ResponseType SendCCTalkCommand(int deviceId, ref byte[] data, int timeout, bool onlyValraraDevice)
        {
            return Send(deviceId, ProtocolType.CCTALK, ref data, timeout, onlyValraraDevice);
        }

        /// <summary>
        /// Sends a command (header, then data) to a device found by the last poll and puts its
        /// reply data in data; without a reply data stays as it was.
        /// </summary>
        public ResponseType Send(int deviceId, ProtocolType protocol, ref byte[] data, int timeout, bool onlyValraraDevice)
        {
            ValidatorInfo vi = Device(deviceId);
            if (vi == null || vi.Protocol != protocol)
                return Fail("No " + protocol + " device with id = " + deviceId);
            return SendTo(GetPort(vi.PortName), protocol, vi.CCTalkAddress, ref data);
        }

        /// <summary>
        /// Sends to the one device of that protocol that the last poll found.
        /// </summary>
        public ResponseType Send(ProtocolType protocol, ref byte[] data, int timeout, bool onlyValraraDevice)
        {
            List<ValidatorInfo> found = Devices().FindAll(v => v.Protocol == protocol);
            if (found.Count != 1)
                return Fail(found.Count + " " + protocol + " devices found, one expected");
            return SendTo(GetPort(found[0].PortName), protocol, found[0].CCTalkAddress, ref data);
        }

        /// <summary>
        /// Sends on the named port, to the device of that protocol found there (ccTalk address 0,
        /// every device, when none was found).
        /// </summary>
        public ResponseType Send(string portName, ProtocolType protocol, ref byte[] data, int timeout, bool onlyValraraDevice)
        {
            if (!IsPort(portName))
                return Fail("No port " + portName);
            ValidatorInfo vi = Devices().Find(v => v.PortName == portName && v.Protocol == protocol);
            return SendTo(GetPort(portName), protocol, vi == null ? 0 : vi.CCTalkAddress, ref data);
        }

        /// <summary>
        /// Sends a whole ccTalk frame as it is; destination 0 reaches every device on the port.
        /// </summary>
        public ResponseType SendRaw(string portName, ref byte[] frame)
        {
            if (!IsPort(portName))
                return Fail("No port " + portName);
            return SendTo(GetPort(portName), ProtocolType.CCTALK, 0, ref frame, false);
        }

        private static bool IsPort(string portName)
        {
            SimulatedBus.Load();
            return portName != null && SimulatedBus.Ports.Contains(portName);
        }

        private ResponseType SendTo(BasePort port, ProtocolType protocol, int address, ref byte[] data)
        {
            return SendTo(port, protocol, address, ref data, _AttachCheckSum);
        }

        private ResponseType SendTo(BasePort port, ProtocolType protocol, int address, ref byte[] data, bool attachCheckSum)
        {
            if (_ClosedPorts.Contains(port.Name))
                return Fail(port.Name + " is closed");
            if (data == null || data.Length == 0 || data.Length > 256)
                return Fail("Command of " + (data == null ? 0 : data.Length) + " bytes");
            byte[] frame = attachCheckSum ? BaseProtocol.Frame(address, data, CRCType.CHECKSUM) : data;
            byte[] reply = port.Transfer(protocol, frame);
            _StatusMessage = port.Status.StatusMess;
            _RetriesExausted = reply == null;
            if (reply == null)
                return ResponseType.TIMEOUT;
            data = reply;
            return ResponseType.GOOD_RESPONSE;
        }

        private ResponseType Fail(string message)
        {
            _StatusMessage = message;
            _RetriesExausted = true;
            return ResponseType.TIMEOUT;
        }

        public bool OpenPort(string portName)
        {
            if (!IsPort(portName) || SimulatedBus.BlockedPorts.Contains(portName))
                return false;
            _ClosedPorts.Remove(portName);
            return true;
        }

        public void ClosePort(string portName)
        {
            if (!_ClosedPorts.Contains(portName))
                _ClosedPorts.Add(portName);
        }
    }
}
