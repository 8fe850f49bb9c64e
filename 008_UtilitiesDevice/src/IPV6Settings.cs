/*
 * Builds serializable IPv6 settings by reading five keys from the primary content dictionary. Any
 * key whose value is null, empty or whitespace is then filled from the configuration dictionary.
 * Each key falls back on its own, so one object can mix values from both sources.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Utilities.Device
{
    [DataContract]
    [Serializable]
    public class IPV6Settings
    {
        public IPV6Settings(Dictionary<string, string> content, Dictionary<string, string> contentConfiguration)
        {
            Address = SettingParserExtention.GetSettingValue("Address", content);
            Method = SettingParserExtention.GetSettingValue("Method", content);
            Gateway = SettingParserExtention.GetSettingValue("Gateway", content);
            PrefixLength = SettingParserExtention.GetSettingValue("PrefixLength", content);
            Privacy = SettingParserExtention.GetSettingValue("Privacy", content);

            // fetching address, gateway or method from configuration content
            if (string.IsNullOrWhiteSpace(Address))
            {
                // Example: content holds Method and Gateway but no Address. Address comes from
                // configuration while Method and Gateway keep their content values.
                Address = SettingParserExtention.GetSettingValue("Address", contentConfiguration);
            }
            if (string.IsNullOrWhiteSpace(Method))
            {
                Method = SettingParserExtention.GetSettingValue("Method", contentConfiguration);
            }
            if (string.IsNullOrWhiteSpace(Gateway))
            {
                Gateway = SettingParserExtention.GetSettingValue("Gateway", contentConfiguration);
            }
            if (string.IsNullOrWhiteSpace(PrefixLength))
            {
                PrefixLength = SettingParserExtention.GetSettingValue("PrefixLength", contentConfiguration);
            }               
            // When neither dictionary has a key, GetSettingValue leaves the property as an empty
            // string, unless a dictionary stores null for that key.
            if (string.IsNullOrWhiteSpace(Privacy))
            {
                Privacy = SettingParserExtention.GetSettingValue("Privacy", contentConfiguration);
            }                 
        }

        [DataMember]
        public string Address { get; private set; }

        [DataMember]
        public string Method { get; private set; }

        [DataMember]
        public string PrefixLength { get; private set; }

        [DataMember]
        public string Gateway { get; private set; }

        [DataMember]
        public string Privacy { get; private set; }


    }
}
