using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NorreTra.Common
{
    /// <summary>
    /// An input (camera, external source, etc.) source information
    /// </summary>
    [System.Serializable]
    [DataContract]
    [XmlRoot(ElementName = "SourceInfo")]
    public class SourceInputInfo : SourceVideoStreamInfo
    {
        /// <summary>
        /// The numeric values are part of the serialized contract; keep them when adding members.
        /// </summary>
        public enum ConnectionType
        {
            // NONE and displayport are the callers' other spellings; in this ascending order
            // ToString still gives UNDEFINED and DisplayPort.
            NONE = 0,
            UNDEFINED = 0,
            HDMI = 1,
            DisplayPort = 2,
            displayport = 2,
            SDI = 3,
            DVI = 4,
        }

        /// <summary>
        /// Members after None are numbered implicitly, so inserting one in the middle renumbers the
        /// rest.
        /// </summary>
        public enum InactiveActionType
        {
            None = 0,
            Default,
            DefaultImage,
            CustomImage,
            ColorFill,
            // The actions as SetSource takes them by name.
            MuteVideo,
            LastImage,
            SourceImageFile,
            Command,
            Blank,
            IMAGE,
            COLOR,
        };

        public enum InactiveActionTriggers
        {
            Detection = 0,
            Inactivity,
            ResetSource,
            AllTheTime,
        };

        /// <summary>
        /// Creates an new PCInputStream
        /// </summary>
        /// <param name="name">Name of the source on the controller</param>
        public SourceInputInfo(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Used by deserializers. It leaves the inactive-action properties at their type defaults:
        /// None, Detection and null.
        /// </summary>
        internal SourceInputInfo()
        {

        }

        /// <summary>
        /// Type of the source
        /// </summary>
        [DataMember(IsRequired = true)]
        public override SourceType Type
        {
            // Fixed per subclass, so it has no setter.
            get
            {
                return SourceType.Input;
            }
        }

        /// <summary>
        /// Input device index
        /// </summary>
        [DataMember(IsRequired = true)]
        public uint Index
        {
            get;
            set;
        }

        /// <summary>
        /// Type of the Connection
        /// </summary>
        [DataMember(IsRequired = true)]
        public ConnectionType Connection
        {
            get;
            set;
        }

        /// <summary>
        /// Defines the inactive action to use for this input
        /// </summary>
        [DataMember(IsRequired = false)]
        public InactiveActionType InactiveAction
        {
            get;
            set;
        }

        /// <summary>
        /// Defines the inactive action state to use for this input
        /// </summary>
        [DataMember(IsRequired = false)]
        public InactiveActionTriggers InactiveActionTrigger
        {
            get;
            set;
        }

        /// <summary>
        /// parameter for inactive action, can be filename for image action or color value for ColorFill action
        /// </summary>
        [DataMember(IsRequired = false)]
        public string InactiveActionParam
        {
            get;
            set;
        }

        [DataMember(IsRequired = false)]
        public uint? BoardID
        {
            get;
            set;
        }

        [DataMember(IsRequired = false)]
        public uint? InputID
        {
            get;
            set;
        }
        /// <summary>
        /// Older configuration files don't contain InactiveAction, InactiveActionTrigger and InactiveActionParam,
        /// this function sets the values of these properties to default when they are missing at deserialize time.
        /// </summary>
        /// <param name="fieldName">fieldname of property or elements</param>
        /// <param name="value">value of property or element</param>
        /// <returns>value of proproperty or element to serialize/deserialize</returns>
        public object OnDeserializing(string fieldName, object value)
        {
            // Each missing field returns early with its default. The other fields pass through
            // unchanged.
            if (fieldName.Equals("InactiveAction") && value == null)
            {
                InactiveAction = InactiveActionType.None;
                return InactiveAction;
            }
            if (fieldName.Equals("InactiveActionTrigger") && value == null)
            {
                // A missing trigger defaults to Inactivity, not to the enum's zero value
                // Detection.
                InactiveActionTrigger = InactiveActionTriggers.Inactivity;
                return InactiveActionTrigger;
            }
            if (fieldName.Equals("InactiveActionParam") && value == null)
            {
                // A missing parameter stays null; there is no image file name or fill color.
                InactiveActionParam = null;
                return InactiveActionParam;
            }
            return value;
        }

    }
}
