/*
 * Reads a fixed XML file once, on the first lookup, into a flat map. Each key is the chain of
 * element names from the root to the element holding the text, joined by '/'. Every Get overload
 * ends in the string overload, which triggers Load. The typed overloads pass their default as a
 * string and parse the result, falling back to the default when the stored text does not parse.
 * Nothing reloads the map after the first load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Utilities.Device
{
    /// <summary>
    /// Provide application access to configuration settings.
    /// Settings are found in /rw/config/settings.xml and are structured
    /// hierarchically.  The nodes from the settings.xml are concatenated as
    /// in the following example
    ///
    /// configuration_settings
    ///   Spectrometer
    ///     ExposureDelay = 20;
    ///
    /// could be accessed with
    /// float delay = ReadOnlySettings.Get("Configuration_settings/Spectrometer/ExposureDelay", 20);
    /// </summary>
    public static class ReadOnlySettings
    {
        /// <summary>
        /// Lookups are case-sensitive because the default string comparer is used.
        /// </summary>
        private static Dictionary<string, string> settings = new Dictionary<string, string>();
        private static bool alreadyLoaded = false;

        public static string Get(string name)
        {
            return Get(name, string.Empty);
        }

        public static string Get(string name, string defaultValue)
        {
            Load();
            string valueStr = defaultValue;
            // TryGetValue sets valueStr to null on a miss, so the default is assigned again below.
            if(!settings.TryGetValue(name, out valueStr))
            {
                valueStr = defaultValue;
            }
            return valueStr;
        }
        public static bool Get(string name, bool defaultValue)
        {
            bool value;
            // The default is passed as "True" or "False", which bool.TryParse accepts; a stored
            // value such as "yes" fails to parse and yields the default.
            if(!bool.TryParse(Get(name, defaultValue.ToString()), out value))
            {
                value = defaultValue;
            }
            return value;
        }

        public static int Get(string name, int defaultValue)
        {
            int value;
            // int.TryParse here uses the current culture, while the default string is formatted
            // with the invariant culture.
            if(!int.TryParse(Get(name, defaultValue.ToString(CultureInfo.InvariantCulture)), out value))
            {
                value = defaultValue;
            }
            return value;
        }

        public static long Get(string name, long defaultValue)
        {
            long value;
            if (!long.TryParse(Get(name, defaultValue.ToString(CultureInfo.InvariantCulture)), out value))
            {
                value = defaultValue;
            }
            return value;
        }

        public static double Get(string name, double defaultValue)
        {
            double value;
            // Invariant culture with AllowThousands: a stored "1,234.5" parses to 1234.5.
            if(!double.TryParse(Get(name, defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                value = defaultValue;
            }
            return value;
        }

        private static void Load()
        {
            if (alreadyLoaded)
            {
                return;
            }
            // Set before the file check, so a missing file is not looked for again and the map
            // stays empty for the process lifetime.
            alreadyLoaded = true;

            string path = "/rw/config/settings.xml";
            FileInfo fileProperties = new FileInfo(path);

            if(!fileProperties.Exists)
            {
                return;
            }

            List<string> pathList = new List<string>();
            using (XmlTextReader reader = new XmlTextReader(path))
            {
                // A null resolver stops external DTDs and entities from being fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Self-closing elements raise no EndElement, so pushing them would
                            // leave the path stack one name too deep.
                            if (!reader.IsEmptyElement)
                            {
                                pathList.Add(reader.Name);
                            }
                            break;
                        case XmlNodeType.Text:
                            // Only Text nodes are stored; whitespace and CDATA nodes fall through
                            // the switch.
                            AddSetting(pathList, reader.Value);
                            break;
                        case XmlNodeType.EndElement:
                            if (pathList.Count > 0)
                            {
                                pathList.RemoveAt(pathList.Count - 1);
                            }
                            break;
                    }
                }
            }
        }

        private static void AddSetting(List<string> path, string value)
        {
            // Text outside any element has no key and is dropped.
            if (path.Count == 0)
            {
                return;
            }
            StringBuilder nameBuilder = new StringBuilder();
            foreach (string name in path)
            {
                if (nameBuilder.Length != 0)
                {
                    nameBuilder.Append("/");
                }
                nameBuilder.Append(name);
            }
            // Example: text 20 inside configuration_settings/Spectrometer/ExposureDelay is stored
            // under that key, and a repeated path overwrites the earlier value.
            settings[nameBuilder.ToString()] = value;
        }
    }
}
