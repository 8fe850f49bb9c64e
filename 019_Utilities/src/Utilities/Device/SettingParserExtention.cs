/*
 * Shared helpers that flatten list sections to one string and read single keys with empty-string
 * fallbacks.
 */
using System.Collections.Generic;
using System.Text;

namespace Utilities.Device
{
    internal class SettingParserExtention
    {
        /// <summary>
        /// Joins entries with single spaces and trims the trailing space, e.g. ["a","b"] gives "a
        /// b". An empty list gives an empty string.
        /// </summary>
        public static string GetAllSettingValues(List<string> listContent)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (listContent.Count != 0)
            {
                foreach (string setting in listContent)
                {
                    stringBuilder.Append(setting).Append(" ");
                }
                return stringBuilder.ToString().TrimEnd();
            }
            stringBuilder.Append(string.Empty);
            return stringBuilder.ToString();
        }
        /// <summary>
        /// A null dictionary or a missing key gives an empty string, but a key stored with a null
        /// value returns null.
        /// </summary>
        public static string GetSettingValue(string settingName, Dictionary<string, string> settingContent)
        {
            string sett = string.Empty;
            if (settingContent != null && settingContent.TryGetValue(settingName, out sett))
            {
                return sett;
            }
            return string.Empty;
        }
    }
}
