/*
 * Helpers shared by the settings classes for turning parsed content into plain strings. They join
 * list items with spaces or look up a single key, and fall back to empty strings instead of
 * throwing when a key or a dictionary is missing.
 */
using System.Collections.Generic;
using System.Text;

namespace Utilities.Device
{
    internal class SettingParserExtention
    {
        public static string GetAllSettingValues(List<string> listContent)
        {
            StringBuilder valueNameBuilder = new StringBuilder();

            // Example: ["a", "b"] becomes "a b" with the trailing space trimmed, and an empty list
            // returns an empty string; a null list throws when Count is read.
            if (listContent.Count != 0)
            {
                foreach (string name in listContent)
                {
                    valueNameBuilder.Append(name).Append(" ");
                }

                return valueNameBuilder.ToString().TrimEnd();
            }
            else
            {
                valueNameBuilder.Append(string.Empty);
            }
            return valueNameBuilder.ToString();
        }

        public static string GetSettingValue(string settingName, Dictionary<string, string> settingContent)
        {
            string valueString = string.Empty;
            if (settingContent != null && settingContent.TryGetValue(settingName, out valueString))
            {
                // Returns the stored value as found, which is null if the dictionary holds null
                // for that key.
                return valueString;
            }
            return string.Empty;
        }
    }
}
