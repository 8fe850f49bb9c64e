using System;
using System.Runtime.Serialization;

namespace NorreTra.Common
{
    /// <summary>
    /// This class contain common informations about a source
    /// </summary>
    [Serializable]
    [DataContract]
    public class SourceVideoStreamInfo : SourceInfo
    {
        /// <summary>
        /// Initializes a new instance of the SourceVideoStreamInfo class.
        /// </summary>
        /// <param name="name">Name of the source</param>
        public SourceVideoStreamInfo(string name)
            : base(name)
        {
            // Filter is set through its backing field so HasFiltering stays false until a caller
            // assigns Filter.
            ProcAmps = new ProcAmpInfo();
            filter = SourceFiltering.Adaptive;
            colorDecimation = NorreTra.Common.State.OFF;
            PrescaleSize = null;
            AudioTrackExists = false;

        }

        /// <summary>
        /// Parameterless constructor for deserializers; it must apply the same defaults as the
        /// named constructor.
        /// </summary>
        public SourceVideoStreamInfo()
        {
            ProcAmps = new ProcAmpInfo();
            filter = SourceFiltering.Adaptive;
            colorDecimation = NorreTra.Common.State.OFF;
            PrescaleSize = null;
            AudioTrackExists = false;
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
        /// True if the Filter parameter has been defined by user
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool HasFiltering
        {
            get;
            set;
        }

        /// <summary>
        /// Source filtering
        /// </summary>
        [DataMember(IsRequired = true)]
        public SourceFiltering Filter
        {
            get
            {
                return filter;
            }

            set
            {
                // Any assignment, even one that repeats the current value, marks the filtering as
                // user-defined.
                HasFiltering = true;
                filter = value;
            }
        }

        /// <summary>
        /// Source color decimation
        /// </summary>
        [DataMember(IsRequired = true)]
        public State? ColorDecimation
        {
            get
            {
                return colorDecimation;
            }

            set
            {
                colorDecimation = value;
            }
        }

        /// <summary>
        /// Resize the source image buffer before rendering if this parameter is specified.
        /// Only resizing down is supported
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Size PrescaleSize
        {
            get;
            set;

        }

        /// <summary>
        /// Is there an audio track associated to this source
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool? AudioTrackExists
        {
            get;
            set;

        }
        /// <summary>
        /// Supplies default values for PrescaleSize and AudioTrackExists when they are missing at deserialize time.
        /// </summary>
        /// <param name="fieldName">name of the field to deserialize</param>
        /// <param name="value">value of the field deserialized</param>
        /// <returns>the object to set the field to</returns>
        public object OnDeserializing(string fieldName, object value)
        {
            if (fieldName.Equals("PrescaleSize") && value == null)
            {
                // A missing PrescaleSize becomes a zero size instead of staying null.
                PrescaleSize = new Size(0d, 0d);
                return PrescaleSize;
            }
            if (fieldName.Equals("AudioTrackExists") && value == null)
            {
                // AudioTrackExists is set to false on the instance, but the incoming value is
                // still what gets returned.
                AudioTrackExists = false;
            }

            return value;
        }

        private SourceFiltering filter;
        private State? colorDecimation;
    }
}
