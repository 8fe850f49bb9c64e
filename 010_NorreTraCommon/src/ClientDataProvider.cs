/*
 * Holds a client ID, name and value triple, and each setter raises its matching Has flag, so the
 * flags record which fields were assigned. ShouldSerialize keeps those flags out of the serialized
 * form, and Clone returns a shallow copy.
 */
using System;
using System.Runtime.Serialization;

namespace NorreTra.Common
{
    [Serializable]
    [DataContract]
    public class ClientDataProvider : ICloneable
    {
        /// <summary>
        /// The fields are assigned directly and then all three flags are raised, so a constructed
        /// instance counts every field as present even when an argument is null.
        /// </summary>
        public ClientDataProvider(string clientID, string name, string value)
        {
            this.clientID = clientID;
            this.name = name;
            this.value = value;

            HasName = true;
            HasClientID = true;
            HasValue = true;
        }

        private string clientID;
        private string name;
        private string value;

        [DataMember(IsRequired = true)]
        public string Name
        {
            get { return name; }
            // Assigning any value, null included, marks the name as present.
            set { name = value; HasName = true; }
        }

        [DataMember(IsRequired = true)]
        public string ClientID
        {
            get { return clientID; }
            set { clientID = value; HasClientID = true; }
        }

        [DataMember(IsRequired = true)]
        public string Value
        {
            get { return this.value; }
            set { this.value = value; HasValue = true; }
        }

        public bool HasName { get; set; }
        public bool HasClientID { get; set; }
        public bool HasValue { get; set; }

        /// <summary>
        /// Returns false for names beginning with "Has" so the presence flags are not serialized,
        /// and true for everything else.
        /// </summary>
        public bool? ShouldSerialize(string fieldName)
        {
            return !fieldName.StartsWith("Has");
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
