using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace GenericSaveForm
{
    /// <summary>
    /// Form that keeps its location, size and one settings object in an XML file: read back
    /// before the form loads, written when it closes. Without a file name nothing is kept.
    /// </summary>
    public class GenericSavForm : Form
    {
        /// <summary>
        /// What the XML file holds; Settings is the settings object, serialized by its own type.
        /// </summary>
        public class SavedState
        {
            public Rectangle Bounds;
            [XmlAnyElement]
            public XmlElement Settings;
        }

        private string _XmlFile;
        private SavedState _State;
        private object _SettingsObject;

        public GenericSavForm()
        {
        }

        public GenericSavForm(string XmlFile)
        {
            _XmlFile = XmlFile;
        }

        /// <summary>
        /// The form's settings object: the one read from the XML file, else a new instance.
        /// </summary>
        public object GetSettingsObject(Type type)
        {
            if (_SettingsObject != null)
                return _SettingsObject;
            if (_State != null && _State.Settings != null)
            {
                try
                {
                    _SettingsObject = new XmlSerializer(type).Deserialize(new XmlNodeReader(_State.Settings));
                }
                catch
                {
                }
            }
            if (_SettingsObject == null)
                _SettingsObject = Activator.CreateInstance(type);
            return _SettingsObject;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (_XmlFile != null)
            {
                try
                {
                    using (FileStream fs = File.OpenRead(_XmlFile))
                        _State = (SavedState)new XmlSerializer(typeof(SavedState)).Deserialize(fs);
                }
                catch
                {
                    _State = null;
                }
                if (_State != null && _State.Bounds.Width > 0 && _State.Bounds.Height > 0)
                {
                    StartPosition = FormStartPosition.Manual;
                    Bounds = _State.Bounds;
                }
            }
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_XmlFile != null)
            {
                try
                {
                    SavedState state = new SavedState();
                    state.Bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                    if (_SettingsObject != null)
                    {
                        XmlDocument doc = new XmlDocument();
                        using (XmlWriter w = doc.CreateNavigator().AppendChild())
                            new XmlSerializer(_SettingsObject.GetType()).Serialize(w, _SettingsObject);
                        state.Settings = doc.DocumentElement;
                    }
                    else if (_State != null)
                        state.Settings = _State.Settings;
                    using (FileStream fs = File.Create(_XmlFile))
                        new XmlSerializer(typeof(SavedState)).Serialize(fs, state);
                }
                catch
                {
                }
            }
            base.OnFormClosed(e);
        }
    }
}
