// Stand-in for MSCPLComms.Validator: the validator found by the last poll (the first one when
// there are several), asked through UniverSerialPort; its memory is read and written with the
// simulated devices' requests 216 and 217.
namespace MSCPLComms
{
    public class Validator
    {
        private UniverSerialPort _Port;
        private string _StatusMessage;

        public Validator(UniverSerialPort port)
        {
            _Port = port;
        }

        public string StatusMessage
        {
            get { return _StatusMessage; }
        }

        private ValidatorInfo Found()
        {
            System.Collections.Generic.List<ValidatorInfo> devices = _Port.Devices();
            if (devices.Count == 0)
                _StatusMessage = "No validator found";
            return devices.Count == 0 ? null : devices[0];
        }

        /// <summary>
        /// The validator's own description, asked again; null when there is none.
        /// </summary>
        public ValidatorInfo GetDevicesDescription()
        {
            ValidatorInfo vi = Found();
            return vi == null ? null : _Port.Describe(vi);
        }

        private bool Send(ValidatorInfo vi, ref byte[] data)
        {
            bool ok = _Port.Send(vi.DeviceID, vi.Protocol, ref data, 500, false) == ResponseType.GOOD_RESPONSE;
            _StatusMessage = _Port.StatusMessage;
            return ok;
        }

        /// <summary>
        /// length bytes of the validator's memory from address; null when it does not answer.
        /// </summary>
        public byte[] ReadByteArray(short address, byte length, int timeout)
        {
            ValidatorInfo vi = Found();
            if (vi == null) return null;
            byte[] data = new byte[] { 216, (byte)address, (byte)(address >> 8), length };
            return Send(vi, ref data) ? data : null;
        }

        public void WriteByteArray(short address, byte[] data, int timeout)
        {
            ValidatorInfo vi = Found();
            if (vi == null) return;
            byte[] command = new byte[data.Length + 3];
            command[0] = 217;
            command[1] = (byte)address;
            command[2] = (byte)(address >> 8);
            data.CopyTo(command, 3);
            Send(vi, ref command);
        }
    }
}
