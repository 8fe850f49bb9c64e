/*
 * Holds the settings of a VLC-played source as a serializable data contract, with its Type fixed
 * to SourceType.VLC. Both constructors set the same defaults: audio volume 100, network caching
 * 1000, program 0, multicast off, a fresh ProcAmpInfo, and no state or video format. URI records
 * through HasURI whether it was ever assigned, while ForceMulticast, NetworkCaching and Program
 * can only be changed from inside the class.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NorreTra.Common
{
    /// <summary>
    /// A vlc source information
    /// </summary>
    [System.Serializable]
    [XmlRoot(ElementName = "SourceInfo")]
    [DataContract]
    public class SourceVLCInfo : SourceInfo
    {
        /// <summary>
        /// Creates a new PCInputStream
        /// </summary>
        /// <param name="name">Name of the source on the controller</param>
        public SourceVLCInfo(string name)
            : base(name)
        {
            // Each instance starts with its own ProcAmpInfo, so color settings of two new sources
            // are independent objects.
            ProcAmps = new ProcAmpInfo();
            state = default(StreamState?);
            audioVolume = 100;
            forceMulticast = false;
            networkCaching = 1000;
            program = 0;
            this.videoFormat = default(Common.VideoFormat?);
        }

        /// <summary>
        /// This constructor repeats the named constructor's defaults rather than chaining to it, so
        /// a default added to one has to be added to the other.
        /// </summary>
        public SourceVLCInfo()
        {
            ProcAmps = new ProcAmpInfo();
            state = default(StreamState?);
            audioVolume = 100;
            forceMulticast = false;
            networkCaching = 1000;
            program = 0;
            this.videoFormat = default(Common.VideoFormat?);
        }

        /// <summary>
        /// Type of the source
        /// </summary>
        [DataMember(IsRequired = true)]
        public override SourceType Type
        {
            get
            {
                return SourceType.VLC;
            }
        }

        /// <summary>
        /// True if the URI parameter has been defined by user
        /// </summary>
        public bool HasURI
        {
            get;
            set;
        }

        /// <summary>
        /// Source URI
        /// </summary>
        [DataMember(IsRequired = true)]
        public string URI
        {
            get
            {
                return uri;
            }
            // Any assignment, even of null, marks URI as user-defined; reading it never changes
            // HasURI.
            set
            {
                uri = value;
                HasURI = true;
            }
        }

        /// <summary>
        /// Force a specific video format instead of using WxH and ColorSpace. If video format is set
        /// then those properties are ignored
        /// </summary>
        [DataMember(IsRequired = true)]
        public Common.VideoFormat? VideoFormat
        {
            get
            {
                return videoFormat;
            }

            set
            {
                videoFormat = value;
            }
        }

        /// <summary>
        /// State of the stream
        /// </summary>
        [DataMember(IsRequired = true)]
        public StreamState? State
        {
            get
            {
                return state;
            }

            set
            {
                state = value;
            }
        }

        /// <summary>
        /// AudioVolume is nullable; it starts at 100 but may be set to null, and no range is
        /// enforced here.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int? AudioVolume
        {
            get
            {
                return audioVolume;
            }

            set
            {
                audioVolume = value;
            }
        }

        /// <summary>
        /// Color processing parameters
        /// </summary>
        [DataMember(IsRequired = true)]
        public ProcAmpInfo ProcAmps
        {
            get;
            set;
        }

        /// <summary>
        /// The field is left out of binary serialization, while the data contract still carries the
        /// value through the ForceMulticast property.
        /// </summary>
        [NonSerialized]
        bool forceMulticast;
        [DataMember(IsRequired = true)]
        public bool ForceMulticast
        {
            get
            {
                return forceMulticast;
            }
            // The private setter stops outside code from changing the value while still giving the
            // data contract serializer a member to assign on deserialization.
            private set
            {
                forceMulticast = value;
            }
        }

        [NonSerialized]
        int networkCaching;
        /// <summary>
        /// NetworkCaching follows the same field and private-setter pattern as ForceMulticast,
        /// starting at 1000.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int NetworkCaching
        {
            get
            {
                return networkCaching;
            }
            private set
            {
                networkCaching = value;
            }
        }

        [NonSerialized]
        int program;

        [DataMember(IsRequired = true)]
        public int Program
        {
            get
            {
                return program;
            }
            private set
            {
                program = value;
            }
        }

        /// <summary>
        /// A null state means no stream state has been set; both constructors leave it null.
        /// </summary>
        private StreamState? state;
        private int? audioVolume;
        private string uri;
        private Common.VideoFormat? videoFormat;
    }
}
