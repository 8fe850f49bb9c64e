/*
 * Base for settings objects persisted as XML. Save writes the current object to FileName through
 * SimpleXmlSerializer. Derived classes use the static Load with their expected type. AutoSaveNow
 * saves only while AutoSave is true.
 */
using System;
using System.Xml.Serialization;
using Utilities.Internal.Shared;

namespace Utilities.Device
{
    [Serializable()]
    public class SettingsBase
    {
        /// <summary>
        /// The fields are excluded from binary serialization, and their properties carry XmlIgnore,
        /// so neither the flag nor the path is stored with the settings.
        /// </summary>
        [NonSerialized()]
        private bool autoSave = true;
        [NonSerialized()]
        private string fileName = "/rw/config/Settings.xml";

        [XmlIgnore]
        public bool AutoSave
        {
            get { return this.autoSave; }
            set { this.autoSave = value; }
        }

        [XmlIgnore]
        protected string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        public void Save()
        {
            Save(this, fileName);
        }

        static protected SettingsBase Load(string file, Type expectedType)
        {
            // The cast throws InvalidCastException when the loaded object is not a SettingsBase; a
            // null result passes through.
            return (SettingsBase) SimpleXmlSerializer.Load(file, expectedType);
        }

        static protected void Save(SettingsBase obj, string file)
        {
            SimpleXmlSerializer.Save(obj, file);
        }

        protected void AutoSaveNow()
        {
            // With AutoSave false, changes persist only through an explicit Save call.
            if ( autoSave == true )
            {
                Save();
            }
        }
    }
}
