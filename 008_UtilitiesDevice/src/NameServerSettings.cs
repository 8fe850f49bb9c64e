/*
 * Produces a single space-separated name server string, preferring the configuration list and
 * using the content list only when the configuration yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    [Serializable]
    public class NameServerSettings
    {
        public NameServerSettings(List<string> content, List<string> contentConfiguration)
        {
            // Stays empty when both lists are null.
            Nameservers = string.Empty; // by default it is empty
            
            if (contentConfiguration != null)
            {
                Nameservers = SettingParserExtention.GetAllSettingValues(contentConfiguration);    
            }
           
            // Also reached when the configuration list is empty, because GetAllSettingValues then
            // returns an empty string.
            if (string.IsNullOrWhiteSpace(Nameservers) && content != null)
            {
                Nameservers = SettingParserExtention.GetAllSettingValues(content);
            }
        }       

        [DataMember]
        public string Nameservers { get; private set; }       
    }
}
