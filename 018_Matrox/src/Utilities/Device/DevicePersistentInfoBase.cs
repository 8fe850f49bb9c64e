/*
 * Loads up to three key/value info files through the subclass's GetPersistentInfoFromFile and
 * merges them into one lookup table. Initialize tries a primary path and then an alternate path
 * for the first two files. It then merges info1, info2 and info3 in that order, so a key found in
 * a later file replaces the same key from an earlier one. Lookups uppercase the key, so entries
 * are found only when they were stored under uppercase keys.
 */
using System;
using System.Collections.Generic;
using Matrox;

namespace Utilities.Device
{
    public abstract class DevicePersistentInfoBase
    {
        protected static readonly string Info1 = "/etc/device/info1.gg";
        protected static readonly string Info1Alt = "/rw/firmware/info1.gg";
        protected static readonly string Info2 = "/etc/device/info2.gg";
        protected static readonly string Info2Alt = "/rw/firmware/info2.gg";
        protected static readonly string Info3 = "/rw/firmware/info3.gg";

        protected Dictionary<string, string> PersistentInfo1 { get; private set; }
        protected Dictionary<string, string> PersistentInfo2 { get; private set; }
        protected Dictionary<string, string> PersistentInfo3 { get; private set; }

        protected Dictionary<string, string> CombinedPersistentInfo { get; private set; }

        /// <summary>
        /// Empty dictionaries let lookups made before Initialize return defaults instead of failing
        /// on null.
        /// </summary>
        public DevicePersistentInfoBase()
        {
            PersistentInfo1 = new Dictionary<string, string>();
            PersistentInfo2 = new Dictionary<string, string>();
            PersistentInfo3 = new Dictionary<string, string>();
            CombinedPersistentInfo = new Dictionary<string, string>();
        }

        /// <summary>
        /// The key is uppercased with the invariant culture, so "model" looks up "MODEL". A missing
        /// key returns defaultValue, and a null key throws.
        /// </summary>
        public string GetDictionaryValueOrDefault(Dictionary<string, string> dict, string key, string defaultValue = null)
        {
            string value;
            if (dict.TryGetValue(key.ToUpperInvariant(), out value))
            {
                return value;
            }

            // If something not found
            return defaultValue;
        }

        public string GetValueFromCombinedPersistentInfo(string key, string defaultValue = null)
        {
            return GetDictionaryValueOrDefault(CombinedPersistentInfo, key, defaultValue);
        }

        protected abstract Dictionary<string, string> GetPersistentInfoFromFile(string filePath);

        /// <summary>
        /// ?? falls through only on null, so a reader that returns an empty dictionary counts as
        /// found and the alternate path is not read. The subclass must set whatever its reader
        /// needs before calling this.
        /// </summary>
        protected void Initialize()
        {
            PersistentInfo1 = GetPersistentInfoFromFile(Info1) ??  // Try default
                              GetPersistentInfoFromFile(Info1Alt) ??           // Try alternate
                              new Dictionary<string, string>();
            PersistentInfo2 = GetPersistentInfoFromFile(Info2) ??  // Try default
                              GetPersistentInfoFromFile(Info2Alt) ??           // Try alternate
                              new Dictionary<string, string>();

            PersistentInfo3 = GetPersistentInfoFromFile(Info3) ?? new Dictionary<string, string>();  // No alternate for this file
            CombinedPersistentInfo = MergeDictionaries(new List<Dictionary<string, string>> { PersistentInfo1 , PersistentInfo2 , PersistentInfo3 });
        }

        /// <summary>
        /// Later dictionaries overwrite earlier ones: SKU present in both info1 and info3 ends up
        /// with info3's value. Keys are copied as they are.
        /// </summary>
        private Dictionary<string, string> MergeDictionaries(List<Dictionary<string, string>> list)
        {
            Dictionary<string, string> returnList = new Dictionary<string, string>();
            foreach (Dictionary<string, string> item in list)
            {
                foreach (string key in item.Keys)
                {
                    returnList[key] = item[key];
                }
            }

            return returnList;
        }
    }
}
