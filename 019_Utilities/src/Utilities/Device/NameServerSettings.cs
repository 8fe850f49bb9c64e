using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    public class NameServerSettings
    {
        public NameServerSettings(System.Collections.Generic.List<string> content)
        {
            Nameservers = SettingParserExtention.GetAllSettingValues(content);
        }
        [DataMember]
        public string Nameservers { get; private set; }
    }
}
