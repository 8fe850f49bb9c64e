/*
 * Copies the Method and URL entries of a proxy dictionary into serializable string properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    [Serializable]
    public class ProxySettings
    {
        public ProxySettings(Dictionary<string, string> content)
        {
            // Absent keys or a null dictionary give empty strings.
            Method = SettingParserExtention.GetSettingValue("Method", content);
            URL = SettingParserExtention.GetSettingValue("URL", content);
        }

        [DataMember]
        public string URL { get; private set; }

        [DataMember]
        public string Method { get; private set; }       
    }
}
