using System;
using System.Runtime.Serialization;
namespace NorreTra.Common
{
    /// <summary>
    /// Data record for one audio track, serialized both as a data contract and with the binary
    /// formatter. Every member is marked as required.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AudioTrackInfo
    {
        /// <summary>
        /// Name of the track
        /// </summary>
        [DataMember(IsRequired = true)]
        public string AudioTrackName { get; set; }
        /// <summary>
        /// Name of the input
        /// </summary>
        [DataMember(IsRequired = true)]
        public string SourceName { get; set; }
        /// <summary>
        /// The attribute sits above the doc comment here, but it still applies to the property
        /// below.
        /// </summary>
        [DataMember(IsRequired = true)]
        /// <summary>
        /// Name of the AudioOutput
        /// </summary>
        public string DestinationName { get; set; }
        /// <summary>
        /// A null volume or mute state is allowed by the type. The 0 to 100 range is not checked
        /// here.
        /// </summary>
        [DataMember(IsRequired = true)]
        /// <summary>
        /// Volume between 0 and 100
        /// </summary>
        public Nullable<int> Volume { get; set; }
        /// <summary>
        /// Wether this track is muted
        /// </summary>
        [DataMember(IsRequired = true)]
        public Nullable<MuteState> Mute { get; set; }
        /// <summary>
        /// Wether this track is active
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IsActive { get; set; }
        public AudioTrackInfo()
        { }

        /// <summary>
        /// Object who has been just deserialized.
        /// A property or field can return a replacement for deserialization purpose
        /// </summary>
        public object OnDeserializing(string fieldName, object value)
        {
            return value;
        }
    }
}
