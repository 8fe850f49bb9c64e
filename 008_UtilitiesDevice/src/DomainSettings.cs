/*
 * Joins a list of domain strings into one space-separated Domains value that can be serialized
 * through its data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    [Serializable]
    public class DomainSettings
    {
        public DomainSettings(List<string> content)
        {
            Domains = SettingParserExtention.GetAllSettingValues(content);          
        }

        [DataMember]
        public string Domains { get; private set; }             
    }
}
