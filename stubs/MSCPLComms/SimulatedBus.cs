// Stand-in for the validators on the serial ports and the USB DAQ: a simulated bus read from the
// device file (devices.txt beside this assembly, or the file that SOLRINOR_DEVICES names). The
// file is read again when it changes; until then the devices keep their addresses and memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MSCPLComms
{
    /// <summary>
    /// One simulated device: it takes the frames meant for it and answers the requests it knows.
    /// </summary>
    internal class SimDevice
    {
        public string Port;
        public ProtocolType Protocol;
        public string ProductCode;
        public string SerialNumber;
        public string SoftwareRevision;
        public string ConfigNumber;
        public int Address;
        public CRCType Crc;
        public byte[] Memory = new byte[65536];

        public bool Takes(ProtocolType protocol, byte[] frame)
        {
            if (protocol != Protocol || frame.Length < 5 || frame[1] != frame.Length - 5) return false;
            if (Protocol == ProtocolType.CCTALK && frame[0] != 0 && frame[0] != Address) return false;
            return BaseProtocol.ChecksumOk(frame) || (Crc == CRCType.CRC16 && BaseProtocol.Crc16Ok(frame));
        }

        /// <summary>
        /// The reply data to a request, or null for none: 254 simple poll, 244 product code,
        /// 243 config number, 242 serial number, 241 software revision, 251 new address,
        /// 250 random address, 216 read memory and 217 write memory (address low and high byte,
        /// then the length to read or the bytes to write).
        /// </summary>
        public byte[] Answer(byte header, byte[] data, List<SimDevice> portDevices, Random random)
        {
            switch (header)
            {
                case 254: return new byte[0];
                case 244: return ProductCode == null ? null : Encoding.ASCII.GetBytes(ProductCode);
                case 243: return Encoding.ASCII.GetBytes(ConfigNumber ?? "");
                case 242: return Encoding.ASCII.GetBytes(SerialNumber);
                case 241: return Encoding.ASCII.GetBytes(SoftwareRevision);
                case 251:
                    if (data.Length != 1) return null;
                    Address = data[0];
                    return new byte[0];
                case 250:
                    int address;
                    do address = random.Next(2, 256);
                    while (address == Address || portDevices.Exists(d => d != this && d.Address == address));
                    Address = address;
                    return new byte[0];
                case 216:
                    if (data.Length != 3 || (data[0] | data[1] << 8) + data[2] > Memory.Length) return null;
                    byte[] read = new byte[data[2]];
                    Array.Copy(Memory, data[0] | data[1] << 8, read, 0, read.Length);
                    return read;
                case 217:
                    if (data.Length < 2 || (data[0] | data[1] << 8) + data.Length - 2 > Memory.Length) return null;
                    Array.Copy(data, 2, Memory, data[0] | data[1] << 8, data.Length - 2);
                    return new byte[0];
            }
            return null;
        }
    }

    internal static class SimulatedBus
    {
        public static List<string> Ports = new List<string>();
        public static List<string> UsbPorts = new List<string>();
        public static List<string> BlockedPorts = new List<string>();
        public static List<SimDevice> Devices = new List<SimDevice>();
        /// <summary>
        /// Each DAQ's analog input volts.
        /// </summary>
        public static List<double[]> Daqs = new List<double[]>();
        private static string _LoadedFile;
        private static DateTime _LoadedTime;
        private static Random _Random = new Random();
        private static readonly object _Lock = new object();

        public static string FilePath
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("SOLRINOR_DEVICES");
                if (string.IsNullOrEmpty(file))
                    file = Path.Combine(Path.GetDirectoryName(typeof(SimulatedBus).Assembly.Location), "devices.txt");
                return Path.GetFullPath(file);
            }
        }

        /// <summary>
        /// Reads the device file when it is new or has changed; a missing file is an empty bus.
        /// </summary>
        public static void Load()
        {
            lock (_Lock)
            {
                string file = FilePath;
                DateTime time = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                if (file == _LoadedFile && time == _LoadedTime) return;
                _LoadedFile = file;
                _LoadedTime = time;
                Ports = new List<string>();
                UsbPorts = new List<string>();
                BlockedPorts = new List<string>();
                Devices = new List<SimDevice>();
                Daqs = new List<double[]>();
                if (!File.Exists(file)) return;
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] w = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (w.Length == 0 || w[0].StartsWith("#")) continue;
                    switch (w[0].ToUpperInvariant())
                    {
                        case "PORT":
                            AddPort(w[1]);
                            for (int i = 2; i < w.Length; i++)
                            {
                                if (w[i].Equals("blocked", StringComparison.OrdinalIgnoreCase)) BlockedPorts.Add(w[1]);
                                if (w[i].Equals("usb", StringComparison.OrdinalIgnoreCase)) UsbPorts.Add(w[1]);
                            }
                            break;
                        case "DEVICE":
                            SimDevice d = new SimDevice();
                            d.Port = w[1];
                            d.Protocol = (ProtocolType)Enum.Parse(typeof(ProtocolType), w[2], true);
                            d.ProductCode = w[3] == "-" ? null : w[3];
                            d.SerialNumber = w[4];
                            d.SoftwareRevision = w[5];
                            d.ConfigNumber = w[6] == "-" ? null : w[6];
                            d.Address = int.Parse(w[7]);
                            d.Crc = (CRCType)Enum.Parse(typeof(CRCType), w[8], true);
                            AddPort(d.Port);
                            Devices.Add(d);
                            break;
                        case "DAQ":
                            double[] volts = new double[w.Length - 1];
                            for (int i = 1; i < w.Length; i++)
                                volts[i - 1] = double.Parse(w[i], CultureInfo.InvariantCulture);
                            Daqs.Add(volts);
                            break;
                    }
                }
            }
        }

        private static void AddPort(string port)
        {
            if (!Ports.Contains(port)) Ports.Add(port);
        }

        /// <summary>
        /// Hands a frame to every device on the port and gathers the replies of those that took it.
        /// </summary>
        public static List<byte[]> Transfer(string port, ProtocolType protocol, byte[] frame)
        {
            lock (_Lock)
            {
                List<byte[]> replies = new List<byte[]>();
                if (BlockedPorts.Contains(port)) return replies;
                List<SimDevice> portDevices = Devices.FindAll(d => d.Port == port);
                foreach (SimDevice d in portDevices)
                {
                    if (!d.Takes(protocol, frame)) continue;
                    byte[] data = new byte[frame.Length - 5];
                    Array.Copy(frame, 4, data, 0, data.Length);
                    byte[] reply = d.Answer(frame[3], data, portDevices, _Random);
                    if (reply != null) replies.Add(reply);
                }
                return replies;
            }
        }
    }
}
