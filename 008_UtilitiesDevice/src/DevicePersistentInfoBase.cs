using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities.Device
{
    /// <summary>
    /// Base class to retrieve persistent device information. To use this class must
    /// create a class which inherits from this class and implement the accessors for
    /// defines properties declare in this one
    /// </summary>
    public abstract class DevicePersistentInfoBase
    {
        /// <summary>
        /// Path off the file with persistent information at the moment of device creation, which can not be modified
        /// Contains the manufacturer, sn_number, pcb_number, sku, board_type (wac/hac/gravier), antenna type and DVB profiles information
        /// Used by device to identify unique devices and identify device checksums at product initialization
        /// </summary>
        protected static readonly string Info1 = "/etc/device/info1.gg";
        /// <summary>
        /// Path off the file with persistent information at the moment of device creation, which can not be modified
        /// Contains the manufacturer, sn_number, pcb_number, sku, board_type (wac/hac/gravier), antenna type and DVB profiles information
        /// Used by device to identify unique devices and identify device checksums at product initialization
        /// </summary>
        protected static readonly string Info1Alt = "/rw/firmware/info1.gg";
        /// <summary>
        /// Path off the file created by Firmware application at manufacturing process.
        /// Contains software versions, mac addresses, product codes and relation of the devices bound to this box
        /// </summary>
        protected static readonly string Info2 = "/etc/device/info2.gg";
        /// <summary>
        /// Path off the file created by Firmware application at manufacturing process.
        /// Contains software versions, mac addresses, product codes and relation of the devices bound to this box
        /// </summary>
        protected static readonly string Info2Alt = "/rw/firmware/info2.gg";
        /// <summary>
        /// Path off the file created by mftlib application at device manufacturing.
        /// Contains HAC rev ID, HDMI profile data
        /// </summary>
        protected static readonly string Info3 = "/rw/firmware/info3.gg";
        /// <summary>
        /// Path off the file created by mftlib application at device manufacturing.
        /// Contains HAC rev ID, HDMI profile data
        /// </summary>
        protected static readonly string Info4 = "/rw/firmware/info4.gg";

        /// <summary>
        /// Contains the data of all persistent info files merged into one dictionary
        /// </summary>
        public Dictionary<string, string> CombinedPersistentInfo { get; private set; }

        /// <summary>
        /// Contains the raw data read from info1.gg file and with field names normalized 
        /// </summary>
        public Dictionary<string, string> PersistentInfo1 { get; private set; }

        /// <summary>
        /// Contains the raw data read from info2.gg file and with field names normalized 
        /// </summary>
        public Dictionary<string, string> PersistentInfo2 { get; private set; }

        /// <summary>
        /// Contains the raw data read from info3.gg file and with field names normalized 
        /// </summary>
        public Dictionary<string, string> PersistentInfo3 { get; private set; }

        /// <summary>
        /// Contains the raw data read from info4.gg file and with field names normalized 
        /// </summary>
        public Dictionary<string, string> PersistentInfo4 { get; private set; }

        /// <summary>
        /// Implement this method to read the dictionary from the given file
        /// </summary>
        protected abstract Dictionary<string, string> GetPersistentInfoFromFile(string filePath);

        /// <summary>
        /// Looks a key up in upper-invariant form, so callers may pass any case but the
        /// dictionaries must already hold upper-case keys for a hit. A null dict or key throws
        /// before the lookup.
        /// </summary>
        public string GetDictionaryValueOrDefault(Dictionary<string, string> dict, string key, string defaultValue = null)
        {
            string value;
            if (dict.TryGetValue((key.ToUpperInvariant()), out value))
                return value;
            return defaultValue;
        }
        
        /// <summary>
        /// Reads from the merged view; before Initialize has run CombinedPersistentInfo is null and
        /// this throws.
        /// </summary>
        public string GetValueFromCombinedPersistentInfo(string key, string defaultValue = null)
        {
            return GetDictionaryValueOrDefault(CombinedPersistentInfo, key, defaultValue);
        }

        /// <summary>
        /// Call it to initialize the class. Called in the constructor of the child class
        /// </summary>
        protected void Initialize()
        {
            // A null result from the primary path falls back to the alternate path; an empty
            // dictionary does not, so the implementation must return null for a missing or
            // unreadable file to get the fallback.
            PersistentInfo1 = GetPersistentInfoFromFile(Info1) ?? GetPersistentInfoFromFile(Info1Alt);
            PersistentInfo2 = GetPersistentInfoFromFile(Info2) ?? GetPersistentInfoFromFile(Info2Alt);
            // Info3 and Info4 have no alternate path and may stay null; null entries are skipped
            // below.
            PersistentInfo3 = GetPersistentInfoFromFile(Info3);
            PersistentInfo4 = GetPersistentInfoFromFile(Info4);

            // Order matters: later dictionaries overwrite earlier ones on duplicate keys, so info4
            // wins over info3, info2 and info1.
            List<Dictionary<string, string>> dictList = new List<Dictionary<string, string>>();
            if (PersistentInfo1 != null)
            {
                dictList.Add(PersistentInfo1);
            }

            if (PersistentInfo2 != null)
            {
                dictList.Add(PersistentInfo2);
            }

            if (PersistentInfo3 != null)
            {
                dictList.Add(PersistentInfo3);
            }

            if (PersistentInfo4 != null)
            {
                dictList.Add(PersistentInfo4);
            }

            CombinedPersistentInfo = MergeDictionaries(dictList);
        }

        /// <summary>
        /// Last writer wins on a duplicate key. With no files read the result is an empty
        /// dictionary, never null.
        /// </summary>
        private Dictionary<string, string> MergeDictionaries(List<Dictionary<string, string>> list)
        {
            // 40 is only an initial capacity; the dictionary grows past it as needed.
            Dictionary<string, string> merged = new Dictionary<string, string>(40);
            foreach(Dictionary<string, string> dict in list)
            {
                foreach(string key in dict.Keys)
                {
                    merged[key] = dict[key];
                }
            }
            return merged;
        }
    }
}
