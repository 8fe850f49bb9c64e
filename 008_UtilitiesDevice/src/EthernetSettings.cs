/*
 * Copies four named entries from a key/value dictionary into serializable string properties
 * describing an Ethernet connection.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Utilities.Device
{
    [DataContract]
    [Serializable]
    public class EthernetSettings
    {
        public EthernetSettings(Dictionary<string, string> content)
        {
            // A missing key or a null dictionary gives an empty string rather than an exception,
            // so partial content still builds the object.
            Address = SettingParserExtention.GetSettingValue("Address", content);
            Method = SettingParserExtention.GetSettingValue("Method", content);
            Interface = SettingParserExtention.GetSettingValue("Interface", content);
            MTU = SettingParserExtention.GetSettingValue("MTU", content);
        }

        [DataMember]
        public string Address { get; private set; }

        [DataMember]
        public string Method { get; private set; }

        [DataMember]
        public string Interface { get; private set; }

        [DataMember]
        public string MTU { get; private set; }
    }
}
