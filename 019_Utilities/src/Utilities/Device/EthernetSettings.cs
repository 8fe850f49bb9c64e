/*
 * Holds Ethernet link settings read by key from one string dictionary. Each missing key, or a null
 * dictionary, leaves that property as an empty string, so the properties are never null unless a
 * stored value is itself null.
 */
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class EthernetSettings
    {
        public EthernetSettings(System.Collections.Generic.Dictionary<string, string> content)
        {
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
