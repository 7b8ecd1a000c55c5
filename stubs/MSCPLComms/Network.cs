// Stand-in for the network side of MSCPLComms: the message that the TCP command port and the
// remoting port carry, the remoting object that other programs call, and its channel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace MSCPLComms
{
    public enum TcpCommands
    {
        VERIFY_DEVICE,
        DAQ_COMMAND,
        GET_ALLPORTS,
        SCAN_ALLPORTS,
        POLLONE,
        SEND
    }

    public enum ExecType
    {
        local,
        usb
    }

    public enum Operation
    {
        Read_op,
        Write_op
    }

    public enum PortCommands
    {
        OPEN,
        CLOSE
    }

    /// <summary>
    /// A USB DAQ request and its answer: Command is a DAQLib.DAQCommands value.
    /// </summary>
    [Serializable]
    public struct DaqData
    {
        public byte DeviceEnum;
        public byte Command;
        public byte Chan;
        public float V;
        public byte dir1to8;
        public byte dir8to16;
        public byte state1to8;
        public byte state9to16;
        public byte Update;
    }

    /// <summary>
    /// One request to the serial module and, filled in by it, its answer.
    /// </summary>
    [Serializable]
    public class TCP_data_struct
    {
        public TcpCommands _Command;
        public int _ResponseType;
        public int _IntDeviceID = -1;
        public int _ProtocolType = (int)ProtocolType.CCTALK;
        public int _TimeOut = 500;
        public int OnlyValraraDevice;
        public int _TxBuffLen;
        public byte[] _TxBuffer = new byte[10000];
        public int _RxBuffLen;
        public byte[] _RxBuffer = new byte[10000];
        public string ErrorDescription;
        public DaqData Dao;

        public byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, this);
            return ms.ToArray();
        }

        public void FromArray(byte[] data)
        {
            object other = new BinaryFormatter().Deserialize(new MemoryStream(data));
            foreach (FieldInfo f in typeof(TCP_data_struct).GetFields())
                f.SetValue(this, f.GetValue(other));
        }

        public void WriteErrorDescription(string text)
        {
            ErrorDescription = text;
        }

        /// <summary>
        /// The text in the transmit buffer: "reference|config" or a config path.
        /// </summary>
        public string GetConfigPath()
        {
            return Encoding.UTF8.GetString(_TxBuffer, 0, _TxBuffLen);
        }

        /// <summary>
        /// Writes a line "port;protocols" for each port, then "port;product code;serial;revision;
        /// device id;ccTalk address" for each of its devices, into the receive buffer.
        /// </summary>
        public void AddPorts(Dictionary<string, OpenPortInfo> ports, bool useUsbApiOnly)
        {
            StringBuilder sb = new StringBuilder();
            if (ports != null)
                foreach (string name in PortsEnum.EnumeratePorts(useUsbApiOnly))
                {
                    if (!ports.ContainsKey(name)) continue;
                    OpenPortInfo opi = ports[name];
                    sb.Append(name + ";" + string.Join(",", opi.Responded.ConvertAll(p => p.ToString()).ToArray()) + "\n");
                    foreach (ValidatorInfo vi in opi.ValidatorsBySerialNumberDict.Values)
                        sb.Append(name + ";" + vi.ProductCode + ";" + vi.SerialNumber + ";" + vi.SoftwareRevision + ";"
                            + vi.DeviceID + ";" + vi.CCTalkAddress + "\n");
                }
            byte[] text = Encoding.UTF8.GetBytes(sb.ToString());
            _RxBuffLen = Math.Min(text.Length, _RxBuffer.Length);
            Array.Copy(text, _RxBuffer, _RxBuffLen);
        }
    }

    public delegate void RunSerialDelegate(ref TCP_data_struct data, ExecType et, string PortName, bool AttachCheckSum);
    public delegate bool RunPortCommand(string PortName, PortCommands pc);
    public delegate ResponseType DirectOpsDelegate(Operation op, int Address, ref byte[] data, int Timeout, out string ErrorDescription);
    public delegate void SetObjectDel(string Key, object Val);
    public delegate object GetObjectDel(string Key);
    public delegate ResponseType SendCCTalkCommandDelegate(int DevID, int TimeOut, ref byte[] data, bool OnlyValraraDevice, out string ErrorDescription);
    public delegate string GetSerialModuleVersionDeleg();
    public delegate UniverSerialPort GetUniversalPortDeleg();

    /// <summary>
    /// The object that other programs reach on the remoting port; each call raises the event
    /// that the serial module handles and returns its answer.
    /// </summary>
    public class SerialRemotingObject : MarshalByRefObject
    {
        public static event RunSerialDelegate ObjRxEvent;
        public static event RunPortCommand PortEvent;
        public static event DirectOpsDelegate DirectMemAccEvent;
        public static event SetObjectDel SetObjEvent;
        public static event GetObjectDel GetObjEvent;
        public static event SendCCTalkCommandDelegate CCtalkEventCommand;
        public static event GetSerialModuleVersionDeleg VersionCommand;
        public static event GetUniversalPortDeleg GetUniPortEvent;

        public void RunCommand(ref TCP_data_struct data, ExecType et, string PortName, bool AttachCheckSum)
        {
            ObjRxEvent(ref data, et, PortName, AttachCheckSum);
        }

        public bool PortCommand(string PortName, PortCommands pc)
        {
            return PortEvent(PortName, pc);
        }

        public ResponseType DirectMemoryAccess(Operation op, int Address, ref byte[] data, int Timeout, out string ErrorDescription)
        {
            return DirectMemAccEvent(op, Address, ref data, Timeout, out ErrorDescription);
        }

        public void SetObject(string Key, object Val)
        {
            SetObjEvent(Key, Val);
        }

        public object GetObject(string Key)
        {
            return GetObjEvent(Key);
        }

        public ResponseType SendCCTalkCommand(int DevID, int TimeOut, ref byte[] data, bool OnlyValraraDevice, out string ErrorDescription)
        {
            return CCtalkEventCommand(DevID, TimeOut, ref data, OnlyValraraDevice, out ErrorDescription);
        }

        public string GetSerialModuleVersion()
        {
            return VersionCommand();
        }

        public UniverSerialPort GetUniversalPort()
        {
            return GetUniPortEvent();
        }
    }

    public class LogInterProc
    {
        /// <summary>
        /// A TCP remoting channel on the port whose formatter takes every serializable type.
        /// </summary>
        public static IChannel CreateServerChannel(int port)
        {
            BinaryServerFormatterSinkProvider server = new BinaryServerFormatterSinkProvider();
            server.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary props = new Hashtable();
            props["port"] = port;
            props["name"] = "SerialModule" + port;
            return new TcpChannel(props, new BinaryClientFormatterSinkProvider(), server);
        }
    }
}
