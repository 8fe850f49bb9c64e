/*
 * Builds serializable IPv4 settings from two dictionaries. The primary content supplies address,
 * method, netmask and gateway. The configuration content is consulted only for gateway and method,
 * and only when the primary value is null, empty or whitespace.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Utilities.Device
{
    [DataContract]
    [Serializable]
    public class IPV4Settings
    {
        public IPV4Settings(Dictionary<string, string> content, Dictionary<string, string> contentConfiguration)
        {
            Address = SettingParserExtention.GetSettingValue("Address", content);
            Method = SettingParserExtention.GetSettingValue("Method", content);
            Netmask = SettingParserExtention.GetSettingValue("Netmask", content);
            
            // Gateway can be located at different places depending in fetching method
            
            Gateway = SettingParserExtention.GetSettingValue("Gateway", content);

            // fetching gateway or method from configuration content
            if (string.IsNullOrWhiteSpace(Gateway))
            {
                // Example: content has no Gateway key, so Gateway starts as an empty string and is
                // replaced by the configuration's Gateway entry, or stays empty if that is missing
                // too.
                Gateway = SettingParserExtention.GetSettingValue("Gateway", contentConfiguration);
            }
            // Address and Netmask have no fallback and stay empty when content lacks them.
            if (string.IsNullOrWhiteSpace(Method))
            {
                Method = SettingParserExtention.GetSettingValue("Method", contentConfiguration);
            }
        }

        [DataMember]
        public string Address { get; private set; }

        [DataMember]
        public string Method { get; private set; }
    
        [DataMember]
        public string Netmask { get; private set; }
        
        [DataMember]
        public string Gateway { get; private set; }
    }
}
