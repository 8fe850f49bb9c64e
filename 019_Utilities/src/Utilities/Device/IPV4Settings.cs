/*
 * Holds IPv4 address settings read from the "IPv4" section, with the gateway alone able to come
 * from the "IPv4.Configuration" section.
 */
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class IPV4Settings
    {
        public IPV4Settings(System.Collections.Generic.Dictionary<string, string> content, System.Collections.Generic.Dictionary<string, string> contentConfiguration)
        {
            Address = SettingParserExtention.GetSettingValue("Address", content);
            Method = SettingParserExtention.GetSettingValue("Method", content);
            Netmask = SettingParserExtention.GetSettingValue("Netmask", content);
            Gateway = SettingParserExtention.GetSettingValue("Gateway", content);
            // An empty or whitespace-only gateway counts as absent, so the configured value is
            // used; if both are absent the result is an empty string.
            if (string.IsNullOrWhiteSpace(Gateway))
            {
                Gateway = SettingParserExtention.GetSettingValue("Gateway", contentConfiguration);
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
