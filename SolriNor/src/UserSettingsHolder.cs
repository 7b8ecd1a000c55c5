using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace SolriNor
{
    /// <summary>
    /// The user's settings, kept in serusersett.json.
    /// </summary>
    public class UserSettingsHolder
    {
        public bool UseUsbAPIOnly;
        public bool ScanLocked;
        public bool EnableLogging;
        public ErrorLevel _ErrorLevel;
        public bool SilentMode;
        public bool ShowUI;
        public bool SingleMode;

        /// <summary>
        /// Never throws on reading; a missing or unreadable file yields all-default settings.
        /// </summary>
        public static UserSettingsHolder Restore(string path)
        {
            return JsonFile.Read<UserSettingsHolder>(path);
        }

        public void Save(string path)
        {
            JsonFile.Write(path, this);
        }
    }

    /// <summary>
    /// The scan state, kept in serstate.json.
    /// </summary>
    public class SettingsHolder
    {
        public bool FullRescan;

        public static SettingsHolder Restore(string path)
        {
            return JsonFile.Read<SettingsHolder>(path);
        }

        public void Save(string path)
        {
            JsonFile.Write(path, this);
        }
    }

    /// <summary>
    /// Holds default settings until a caller assigns another instance.
    /// </summary>
    public static class GloabalUserSettingsContainer
    {
        public static UserSettingsHolder _UserSettings = new UserSettingsHolder();
    }

    public static class GloabalStateContainer
    {
        public static SettingsHolder _StateSettings = new SettingsHolder();
    }

    internal static class JsonFile
    {
        /// <summary>
        /// The object in the file; a missing or broken file gives a new one.
        /// </summary>
        public static T Read<T>(string path) where T : new()
        {
            // Any failure, from a missing file to malformed JSON, ends in a new T, so callers
            // cannot tell these cases apart.
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    object o = new DataContractJsonSerializer(typeof(T)).ReadObject(fs);
                    // A file holding JSON null also falls through to a new T.
                    if (o != null) return (T)o;
                }
            }
            catch (Exception)
            {
            }
            return new T();
        }

        public static void Write(string path, object o)
        {
            // File.Create empties an existing file first; write errors reach the caller.
            using (FileStream fs = File.Create(path))
                new DataContractJsonSerializer(o.GetType()).WriteObject(fs, o);
        }
    }
}
