using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace NorreTra.Common
{
    /// <summary>
    /// An ip source information
    /// </summary>
    [System.Serializable]
    [XmlRoot(ElementName = "SourceInfo")]
    [DataContract]
    public class SourceIPInfo : SourceVideoStreamInfo
    {
        /// <summary>
        /// Creates a new PCInputStream
        /// </summary>
        /// <param name="name">Name of the source on the controller</param>
        public SourceIPInfo(string name)
            : base(name)
        {
            // autoRecovery is assigned through its field, so HasAutoRecovery stays false.
            // recoveryAttempts and attemptDelay are assigned through their fields too, so their Has flags
            // stay false.
            autoRecovery = true;
            recoveryAttempts = 0;
            attemptDelay = 0;
            synchronous =false;
        }

        /// <summary>
        /// Used by deserializers. The recovery defaults above are not applied, so autoRecovery is
        /// false and every Has flag is false.
        /// </summary>
        internal SourceIPInfo()
        {
            
        }

        /// <summary>
        /// Type of the source
        /// </summary>
        [DataMember(IsRequired = true)]
        public override SourceType Type
        {
            get
            {
                return SourceType.IPSource;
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
            set
            {
                uri = value;
                // Assigning null still counts as defined.
                HasURI = true;
            }
        }

        /// <summary>
        /// True if the AutoRecovery parameter has been defined by user
        /// </summary>
        public bool HasAutoRecovery
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true, if we need a multicast connection.
        /// </summary>
        [DataMember(IsRequired = true)]
        public State? Multicast
        {

            get
            {
                return multicast;
            }
            set
            {
                multicast = value;
            }
        }

        /// <summary>
        /// Set to true, limit initial RTP header reading to 150 ms and optimize generated packets for low latency IP overlap
        /// </summary>
        [DataMember(IsRequired = false)]
        public State? LowLatency
        {

            get
            {
                return lowLatency;
            }
            set
            {
                lowLatency = value;
            }
        }

        /// <summary>
        /// Set to true, Optimize speed of RTP decoding by processing 8 word packet by Serial Digital Interface(SDI) mediaType through our RTP engine 
        /// </summary>
        [DataMember(IsRequired = false)]
        public State? LargePacket
        {

            get
            {
                return largePacket;
            }
            set
            {
                largePacket = value;
            }
        }

        /// <summary>
        /// Set to true, Ignore Multicast mode prerequisite imposed by specification on MPEG-TS packet resender to enable unicast based resending
        /// at the cost of possible reduced efficiency. Option not applicable to RTMP connections
        /// </summary>
        [DataMember(IsRequired = false)]
        public State? ExtendedMediaStreaming
        {

            get
            {
                return extendedMediaStreaming;
            }
            set
            {
                extendedMediaStreaming = value;
            }
        }

        /// <summary>
        /// Set to true, automatically recover if no streams are lost
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool AutoRecovery
        {
            get
            {
                return autoRecovery;
            }

            set
            {
                // Setting the Has flag in the setter tells a user-supplied value apart from the
                // constructor default.
                HasAutoRecovery = true;
                autoRecovery = value;
            }
        }

        /// <summary>
        /// True if the RecoveryAttempts parameter has been defined by user
        /// </summary>
        public bool HasRecoveryAttempts
        {
            get;
            set;
        }

        /// <summary>
        /// If AutoRecovery == true, determines number of reconnection attempts before giving up
        /// </summary>
        [DataMember(IsRequired = true)]
        public uint RecoveryAttempts
        {
            get
            {
                return recoveryAttempts;
            }
            // Marks the value as user-defined even when it is 0.
            set
            {
                HasRecoveryAttempts = true;
                recoveryAttempts = value;
            }
        }

        /// <summary>
        /// True if the AttemptDelay parameter has been defined by user
        /// </summary>
        public bool HasAttemptDelay
        {
            get;
            set;
        }

        /// <summary>
        /// Source reconnection attempt delay in milliseconds
        /// </summary>
        [DataMember(IsRequired = true)]
        public uint AttemptDelay
        {
            get
            {
                return attemptDelay;
            }
            set
            {
                HasAttemptDelay = true;
                attemptDelay = value;
            }
        }

        /// <summary>
        /// True if the RecoveryStartDelay parameter has been defined by user
        /// </summary>
        public bool HasRecoveryStartDelay
        {
            get;
            set;
        }

        /// <summary>
        /// The delay before recovery attempts begins
        /// </summary>
        [DataMember(IsRequired = false)]
        public uint RecoveryStartDelay
        {
            get
            {
                return recoveryStartDelay;
            }
            // Has no constructor default: recoveryStartDelay starts at 0 and HasRecoveryStartDelay
            // starts at false.
            set
            {
                HasRecoveryStartDelay = true;
                recoveryStartDelay = value;
            }
        }

        /// <summary>
        /// Set/Get this parameter to make the first connection attempt synchronous. If there is
        /// enough resources to render the source, the call to connect will be synchronized with
        ///  the source be available and it's first frame buffers allocated. Otherwise an error
        /// will be returned. By default, a video wall canvas update is required before the
        /// connection with the source is established. If not available (new different reference signal,
        /// or had to update/restart the   connection), the connection is asynchroneous with renders until
        /// the first buffer is available for that specific source and it's command returns OK immediately.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool SynchronousConnection
        {
            get
            {
                return synchronous;
            }
            set
            {
                synchronous = value;
            }
        }

        /// <summary>
        /// Extra latency introduced while using Almost Time Locked mode. Values from
        /// 16 to 96 msec where each step is video frame interval.
        /// Only accepted on pc (UDP\TCP\HTTP), RTSP, Appledownload,
        /// RTMP, TCPStream sources. This information should really be obtained
        /// from the source by a specific query based on frame rate from the
        /// content creator or from predefined database per URI path.
        /// </summary>
        [DataMember(IsRequired = false)]
        public uint? ExtraLatency
        {
            get
            {
                return extraLatency;
            }
            set
            {
                extraLatency = value;

            }
        }


        /// <summary>
        /// Enable or disable interleaving over RTSP while connecting to server.
        /// </summary>
        [DataMember(IsRequired = false)]
        public State? RTSPInterleave
        {

            get
            {
                return rtspInterleave;
            }
            set
            {
                rtspInterleave = value;
            }
        }

        /// <summary>
        /// Set to true will cause the decoder to try reconnecting until successful, or shutdown
        /// is called, whichever comes first, when the initial connection likely is to fail.
        /// </summary>
        [DataMember(IsRequired = false)]
        public State? EndlessInitialConnectionAttempts
        {

            get
            {
                return endlessInitialConnectionAttempts;
            }
            set
            {
                endlessInitialConnectionAttempts = value;
            }
        }
        /// <summary>
        /// Forces the Active field to false at deserialize time.
        /// </summary>
        /// <param name="fieldName">name of the field to deserialize</param>
        /// <param name="value">value of the field deserialized</param>
        /// <returns>the object to set the field to</returns>
        public new object OnDeserializing(string fieldName, object value)
        {
            // The name match ignores case. Active is always forced to false, whatever value was
            // stored.
            if (fieldName.Equals("Active", StringComparison.InvariantCultureIgnoreCase ))
            {
                Active = false;
                return Active;
            }

            return value;
        }
        

        private string uri;
        
        private State? multicast;
        /// <summary>
        /// Null means not specified. The controller default applies instead of On or Off.
        /// </summary>
        private State? lowLatency = default(State?);
        private State? largePacket = default(State?);
        private State? extendedMediaStreaming = default(State?);
        
        private bool autoRecovery;
        private uint recoveryAttempts;
        private uint attemptDelay;
        private uint recoveryStartDelay;
        private uint? extraLatency;
        private State? rtspInterleave = default(State?);
        private State? endlessInitialConnectionAttempts = default(State?);
        private bool synchronous;
    }
}
