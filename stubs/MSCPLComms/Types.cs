// Stand-in for the serial communication library MSCPLComms: the result, protocol and device
// description types, the port and the ccTalk framing. The devices behind the ports are simulated
// by SimulatedBus from the device file.
using System;
using System.Collections.Generic;
using System.Text;

namespace MSCPLComms
{
    public enum ResponseType
    {
        GOOD_RESPONSE = 0,
        OK = 0,
        USB_PACKET_ERROR = 1,
        TIMEOUT = 2
    }

    public enum ProtocolType
    {
        TALRANOR,
        CCTALK,
        NAMA
    }

    /// <summary>
    /// How a device checks the frames it takes: the 8-bit ccTalk checksum, or CRC-16 as well.
    /// </summary>
    public enum CRCType
    {
        CHECKSUM,
        CRC16
    }

    public static class GlobalVars
    {
        /// <summary>
        /// Set: the next poll asks every address on every port, not only the devices known.
        /// </summary>
        public static bool FullScanRequired = true;
    }

    [Serializable]
    public class ValidatorInfo
    {
        public string ProductCode;
        public string SerialNumber;
        public string SoftwareRevision;
        public string ConfigNumber;
        public int CCTalkAddress = -1;
        public CRCType CurrentCRCType;
        public int DeviceID;
        internal string PortName;
        internal ProtocolType Protocol;
    }

    [Serializable]
    public class PortStatus
    {
        public string StatusMess;
    }

    public delegate void SendStartDelegate(object obj);

    /// <summary>
    /// One serial port of the device file; Transfer hands a frame to the devices on it.
    /// </summary>
    [Serializable]
    public class BasePort
    {
        public static event SendStartDelegate SendStartEvent;

        public string Name;
        public PortStatus Status = new PortStatus();

        public BasePort(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The reply data of the one device that took the frame; null when none did, or when
        /// several answered at once and garbled each other.
        /// </summary>
        internal byte[] Transfer(ProtocolType protocol, byte[] frame)
        {
            SendStartDelegate started = SendStartEvent;
            if (started != null)
                started(this);
            List<byte[]> replies = SimulatedBus.Transfer(Name, protocol, frame);
            if (replies.Count == 1)
            {
                Status.StatusMess = Name + ": reply of " + replies[0].Length + " bytes";
                return replies[0];
            }
            Status.StatusMess = Name + (replies.Count == 0 ? ": no reply" : ": " + replies.Count + " devices answered at once")
                + " to " + BaseProtocol.CodeToLine(frame);
            return null;
        }
    }

    [Serializable]
    public class OpenPortInfo
    {
        public BasePort Port;
        public Dictionary<string, ValidatorInfo> ValidatorsBySerialNumberDict = new Dictionary<string, ValidatorInfo>();
        internal List<ProtocolType> Responded = new List<ProtocolType>();

        public bool HasProtocolresponded(ProtocolType protocol)
        {
            return Responded.Contains(protocol);
        }
    }

    /// <summary>
    /// ccTalk frames: destination, data length, source, header, data, then the checksum that
    /// makes all bytes add up to 0, or with CRC-16 the CRC's low byte in place of the source and
    /// its high byte at the end.
    /// </summary>
    public class BaseProtocol
    {
        internal const byte Host = 1;

        public static string CodeToLine(byte[] code)
        {
            if (code == null) return "null";
            return BitConverter.ToString(code).Replace('-', ' ');
        }

        internal static byte[] Frame(int address, byte[] command, CRCType crc)
        {
            byte[] frame = new byte[command.Length + 4];
            frame[0] = (byte)address;
            frame[1] = (byte)(command.Length - 1);
            frame[2] = Host;
            Array.Copy(command, 0, frame, 3, command.Length);
            if (crc == CRCType.CRC16)
            {
                ushort c = Crc16(frame);
                frame[2] = (byte)c;
                frame[frame.Length - 1] = (byte)(c >> 8);
            }
            else
            {
                int sum = 0;
                for (int i = 0; i < frame.Length - 1; i++) sum += frame[i];
                frame[frame.Length - 1] = (byte)(256 - sum % 256);
            }
            return frame;
        }

        internal static bool ChecksumOk(byte[] frame)
        {
            int sum = 0;
            foreach (byte b in frame) sum += b;
            return sum % 256 == 0;
        }

        internal static bool Crc16Ok(byte[] frame)
        {
            ushort c = Crc16(frame);
            return frame[2] == (byte)c && frame[frame.Length - 1] == (byte)(c >> 8);
        }

        /// <summary>
        /// CRC-CCITT (polynomial 0x1021, start 0) over every byte but the source and the last.
        /// </summary>
        private static ushort Crc16(byte[] frame)
        {
            ushort crc = 0;
            for (int i = 0; i < frame.Length - 1; i++)
            {
                if (i == 2) continue;
                crc ^= (ushort)(frame[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        internal static string Text(byte[] reply)
        {
            return reply == null ? null : Encoding.ASCII.GetString(reply);
        }
    }

    public class PortsEnum
    {
        /// <summary>
        /// The ports of the device file, blocked ones included; with useUsbApiOnly only the USB ones.
        /// </summary>
        public static List<string> EnumeratePorts(bool useUsbApiOnly)
        {
            SimulatedBus.Load();
            List<string> ports = new List<string>();
            foreach (string port in SimulatedBus.Ports)
                if (!useUsbApiOnly || SimulatedBus.UsbPorts.Contains(port))
                    ports.Add(port);
            return ports;
        }
    }
}
