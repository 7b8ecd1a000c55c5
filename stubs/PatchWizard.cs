// Stand-in for the config patch engine (PatchWizard, PatchGen): reads a .cfg file (one
// Name=Value a line), places its variables with the map file ql3_001.zrq of the working
// directory (one "name address length" a line), and compares or uploads them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MSCPLComms;

namespace PatchGen
{
    /// <summary>
    /// One config variable: where the map puts it, its value in the config, and the value it
    /// was compared with (from the reference file or from the device).
    /// </summary>
    public class VariableInfoHolder
    {
        public string Name;
        public int Address = -1;
        public int Length;
        public string Value;
        public string OtherValue;
        public string OtherSource;

        /// <summary>
        /// The value as the device stores it: little-endian in the variable's length.
        /// </summary>
        public byte[] Bytes()
        {
            long v = long.Parse(Value);
            byte[] b = new byte[Length];
            for (int i = 0; i < Length; i++) b[i] = (byte)(v >> (8 * i));
            return b;
        }
    }
}

namespace PatchWizard
{
    public delegate void ItemProcessed(int Total, int Current, string Name);

    public class PatchGenerator
    {
        public const string MapFile = "ql3_001.zrq";

        public event ItemProcessed ItemProcessedEvent;
        /// <summary>
        /// Set while a run goes on: it ends before the next variable.
        /// </summary>
        public bool StopProcessing;

        public PatchGenerator(Form owner)
        {
        }

        private static Dictionary<string, string> ReadConfig(string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return values;
        }

        /// <summary>
        /// Without a reference: every variable of the config that the map knows (the others go to
        /// notAvailable). With one: the variables whose values differ between the two files.
        /// </summary>
        public Hashtable GenerateVarsInfoHt(string configPath, string referencePath, out Hashtable notAvailable)
        {
            notAvailable = new Hashtable();
            Dictionary<string, string> config = ReadConfig(configPath);
            Dictionary<string, string> reference = referencePath == null ? null : ReadConfig(referencePath);
            Dictionary<string, string[]> map = new Dictionary<string, string[]>();
            foreach (string line in File.ReadAllLines(MapFile))
            {
                string[] w = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 3) map[w[0]] = w;
            }
            List<string> names = new List<string>(config.Keys);
            if (reference != null)
                foreach (string name in reference.Keys)
                    if (!config.ContainsKey(name)) names.Add(name);

            Hashtable ht = new Hashtable();
            for (int i = 0; i < names.Count && !StopProcessing; i++)
            {
                string name = names[i];
                PatchGen.VariableInfoHolder vi = new PatchGen.VariableInfoHolder();
                vi.Name = name;
                config.TryGetValue(name, out vi.Value);
                if (map.ContainsKey(name))
                {
                    vi.Address = Convert.ToInt32(map[name][1], map[name][1].StartsWith("0x") ? 16 : 10);
                    vi.Length = int.Parse(map[name][2]);
                }
                if (reference != null)
                {
                    vi.OtherSource = "reference";
                    reference.TryGetValue(name, out vi.OtherValue);
                    if (vi.Value != vi.OtherValue) ht[name] = vi;
                    Processed(names.Count, i + 1, GenerateNewNameForVarification(vi));
                }
                else if (vi.Address < 0)
                    notAvailable[name] = vi;
                else
                    ht[name] = vi;
            }
            return ht;
        }

        private void Processed(int total, int current, string name)
        {
            ItemProcessed handler = ItemProcessedEvent;
            if (handler != null)
                handler(total, current, name);
        }

        private static List<PatchGen.VariableInfoHolder> ByAddress(Hashtable ht)
        {
            List<PatchGen.VariableInfoHolder> vars = new List<PatchGen.VariableInfoHolder>();
            foreach (PatchGen.VariableInfoHolder vi in ht.Values) vars.Add(vi);
            vars.Sort((a, b) => a.Address.CompareTo(b.Address));
            return vars;
        }

        /// <summary>
        /// Reads each variable from the device's memory and compares it with the config's value;
        /// true when all match and the run was not stopped.
        /// </summary>
        public bool CompareHtAndValidator(Hashtable ht, Validator v)
        {
            bool all = true;
            List<PatchGen.VariableInfoHolder> vars = ByAddress(ht);
            for (int i = 0; i < vars.Count; i++)
            {
                if (StopProcessing) return false;
                PatchGen.VariableInfoHolder vi = vars[i];
                byte[] expected = vi.Bytes();
                byte[] read = v.ReadByteArray((short)vi.Address, (byte)vi.Length, 500);
                vi.OtherSource = "device";
                vi.OtherValue = read == null ? "no reply" : Value(read).ToString();
                if (read == null || Value(read) != Value(expected)) all = false;
                Processed(vars.Count, i + 1, GenerateNewNameForVarification(vi));
            }
            return all;
        }

        private static long Value(byte[] b)
        {
            long v = 0;
            for (int i = b.Length - 1; i >= 0; i--) v = v << 8 | b[i];
            return v;
        }

        /// <summary>
        /// Writes each variable into the device's memory; error is "Aborted" when stopped.
        /// </summary>
        public bool UploadConfigToValidator(Hashtable ht, Validator v, out string error)
        {
            error = null;
            List<PatchGen.VariableInfoHolder> vars = ByAddress(ht);
            for (int i = 0; i < vars.Count; i++)
            {
                if (StopProcessing)
                {
                    error = "Aborted";
                    return false;
                }
                v.WriteByteArray((short)vars[i].Address, vars[i].Bytes(), 500);
                byte[] back = v.ReadByteArray((short)vars[i].Address, (byte)vars[i].Length, 500);
                if (back == null || Value(back) != Value(vars[i].Bytes()))
                {
                    error = vars[i].Name + " not written: " + v.StatusMessage;
                    return false;
                }
                Processed(vars.Count, i + 1, vars[i].Name + "=" + vars[i].Value);
            }
            return true;
        }

        public string GenerateNewNameForVarification(PatchGen.VariableInfoHolder vi)
        {
            return vi.Name + ": config " + (vi.Value ?? "none") + ", " + vi.OtherSource + " " + (vi.OtherValue ?? "none");
        }
    }
}
