/*
 * Holds IPv6 settings read by key from one string dictionary. Each missing key yields an empty
 * string, so PrefixLength and Privacy stay text and are never parsed into numbers or flags.
 */
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class IPV6Settings
    {
        public IPV6Settings(System.Collections.Generic.Dictionary<string, string> content)
        {
            Address = SettingParserExtention.GetSettingValue("Address", content);
            Method = SettingParserExtention.GetSettingValue("Method", content);
            Gateway = SettingParserExtention.GetSettingValue("Gateway", content);
            PrefixLength = SettingParserExtention.GetSettingValue("PrefixLength", content);
            Privacy = SettingParserExtention.GetSettingValue("Privacy", content);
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
