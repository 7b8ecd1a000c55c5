// Stand-in for the USB DAQ driver DAQLib: the DAQs are the DAQ lines of the device file, which
// give the volts on their analog inputs; the digital lines are kept here.
using System.Collections.Generic;
using MSCPLComms;

namespace DAQLib
{
    public enum DAQCommands
    {
        ANALOG = 1,
        DIO = 2
    }

    public class DAQ
    {
        private Dictionary<int, int> _Lines = new Dictionary<int, int>();
        private int _Open = -1;

        /// <summary>
        /// The number of DAQs connected.
        /// </summary>
        public int Enumerate()
        {
            SimulatedBus.Load();
            return SimulatedBus.Daqs.Count;
        }

        public void Open(int device)
        {
            _Open = device < Enumerate() ? device : -1;
        }

        public bool IsOpen
        {
            get { return _Open >= 0; }
        }

        public void Close()
        {
            _Open = -1;
        }

        /// <summary>
        /// The volts on one analog input of a DAQ; 0 for an input the device file does not give.
        /// </summary>
        public void ReadAnalog(int channel, int device, ref float V)
        {
            SimulatedBus.Load();
            double[] volts = SimulatedBus.Daqs[device];
            V = channel >= 0 && channel < volts.Length ? (float)volts[channel] : 0;
        }

        /// <summary>
        /// The 16 digital lines: with update, the lines whose direction bit is set are outputs and
        /// take the given states; the states given back are the lines as they now are.
        /// </summary>
        public void DIO(int device, byte dir1to8, byte dir8to16, ref byte state1to8, ref byte state9to16, bool update)
        {
            int lines;
            _Lines.TryGetValue(device, out lines);
            if (update)
            {
                int outputs = dir1to8 | dir8to16 << 8;
                lines = (lines & ~outputs) | ((state1to8 | state9to16 << 8) & outputs);
                _Lines[device] = lines;
            }
            state1to8 = (byte)lines;
            state9to16 = (byte)(lines >> 8);
        }
    }
}
