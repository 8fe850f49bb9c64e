using System;
using System.Runtime.Serialization;
namespace NorreTra.Common
{
    /// <summary>
    /// Information about a text overlay
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class TextOverlayInfo : ICloneable
    {
        /// <summary>
        /// Creates a new instance of the TextOverlayInfo class and assigns default values to its properties
        /// </summary>
        public TextOverlayInfo()
        {
            // The order matters. These property setters raise the Has flags, and the block below
            // clears them, so a new instance reports nothing as user-defined.
            this.Alignment = OverlayAlignment.MiddleCenter;
            System.Drawing.Color color = System.Drawing.Color.FromArgb(255, 255, 255, 255);
            // Opaque white gives the value 0xFFFFFFFF, which is -1 as an int.
            this.textColor = color.ToArgb();
            color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            // Fully transparent black gives 0.
            this.backgroundColor = color.ToArgb();
            this.backGroundMode = BackgroundMode.Transparent;
            this.faceName = "Arial";
            this.fontSize = 24;
            this.proportionalMode = Common.ProportionalMode.NonProportional;
            this.scrollSpeed = 0;
            this.blendingType = Common.BlendingType.Default;
            this.alpha = 255;
            this.dstColorKey = 0;

             // True if the value field has been defined
            this.HasBackGroundMode = false;
            this.HasAlignment = false;
            this.HasTextColor = false;
            this.HasBackgroundColor = false;
            this.HasFaceName = false;
            this.HasFontSize = false;
            this.HasProportionalMode = false;
            this.HasScrollSpeed = false;
            this.HasBlinking = false;
            this.HasBlendingType = false;
            this.HasAlpha = false;
            this.HasDstColorKey = false;
        }

        /// <summary>
        /// Creates a new instance of the TextOverlayInfo class and assigns values from another instance
        /// </summary>
        /// <param name="info">The instance of TextOverlayInfo to copy its values from</param>
        public TextOverlayInfo(TextOverlayInfo info)
        {

            // Copies the backing fields directly, so the Has flags come only from the source
            // object's flags assigned below.
            this.Message = info.Message;
            this.Alignment = info.Alignment;
            this.textColor = info.textColor;
            this.backgroundColor = info.backgroundColor;
            this.backGroundMode = info.backGroundMode;
            this.faceName = info.faceName;
            this.fontSize = info.fontSize;
            this.proportionalMode = info.proportionalMode ;
            this.scrollSpeed = info.scrollSpeed;
            this.blendingType = info.blendingType ;
            this.blinking = info.blinking != null ? new Point<int>(info.blinking) : null;

            this.alpha = info.alpha;
            this.dstColorKey = info.dstColorKey;

             // True if the value field has been defined
            this.HasBackGroundMode = info.HasBackGroundMode;
            this.HasAlignment = info.HasAlignment;
            this.HasTextColor = info.HasTextColor;
            this.HasBackgroundColor = info.HasBackgroundColor;
            this.HasFaceName = info.HasFaceName;
            this.HasFontSize = info.HasFontSize;
            this.HasProportionalMode = info.HasProportionalMode;
            this.HasScrollSpeed = info.HasScrollSpeed;
            this.HasBlinking = info.HasBlinking;
            this.HasBlendingType = info.HasBlendingType;
            this.HasAlpha = info.HasAlpha;
            this.HasDstColorKey = info.HasDstColorKey;
        }
        /// <summary>
        /// Runtime display state that binary serialization does not persist.
        /// </summary>
        [NonSerialized]
        public int subWindowID;
        [NonSerialized]
        public bool isDisplayed;

        /// <summary>
        /// Text message
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Position of the text in the selected window
        /// </summary>
        [DataMember(IsRequired = true)]
        public OverlayAlignment Alignment
        {
            get
            {
                return this.alignment;
            }

            set
            {
                this.alignment = value;
                this.HasAlignment = true;
            }
        }

        /// <summary>
        /// Text Color in 32bits ARGB representation(For text usage only) . Argb mask 0xFF000000
        /// </summary>
        [DataMember(IsRequired = true)]
        public int TextColor
        {
            get
            {
                return this.textColor;
            }

            set
            {
                this.textColor = value;
                this.HasTextColor = true;
            }
        }

        /// <summary>
        /// Text Background Color in 32bits ARGB representation(For text usage only) . Argb mask 0xFF000000
        /// </summary>
        [DataMember(IsRequired = true)]
        public int BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }

            set
            {
                this.backgroundColor = value;
                this.HasBackgroundColor = true;
            }
        }

        /// <summary>
        /// Text Background Mode (Show or not the background color, used by TextOverlay only)
        /// </summary>
        [DataMember(IsRequired = true)]
        public BackgroundMode BackGroundMode
        {
            get
            {
                return this.backGroundMode;
            }

            set
            {
                this.backGroundMode = value;
                this.HasBackGroundMode = true;
            }
        }

        /// <summary>
        /// The font name of the text (For text usage only)
        /// </summary>
        [DataMember(IsRequired = true)]
        public string FaceName
        {
            get
            {
                return this.faceName;
            }

            set
            {
                this.faceName = value;
                this.HasFaceName = true;
            }
        }

        /// <summary>
        /// The font size of the text (For text usage only)
        /// </summary>
        [DataMember(IsRequired = true)]
        public int FontSize
        {
            get
            {
                return this.fontSize;
            }

            set
            {
                this.fontSize = value;
                this.HasFontSize = true;
            }

        }

        /// <summary>
        /// The proportional mode of the text (For text usage only). The scrolling moves in the full screen if NonProportional or only in the account pixel if Proportional.
        /// </summary>
        [DataMember(IsRequired = true)]
        public ProportionalMode ProportionalMode
        {
            get
            {
                return this.proportionalMode;
            }

            set
            {
                this.proportionalMode = value;
                this.HasProportionalMode = true;
            }
        }

        /// <summary>
        /// The scrolling speed of the text (For text usage only)
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ScrollSpeed
        {
            get
            {
                return this.scrollSpeed;
            }

            set
            {
                this.scrollSpeed = value;
                this.HasScrollSpeed = true;
            }

        }

        /// <summary>
        /// Set to true if the textOverlay blinks
        /// </summary>
        [DataMember(IsRequired = true)]
        public Point<int> Blinking
        {
            get
            {
                return this.blinking;
            }

            set
            {
                this.blinking = value;
                this.HasBlinking = true;
            }

        }

        /// <summary>
        /// The blending type of the textOverlay
        /// </summary>
        [DataMember(IsRequired = true)]
        public BlendingType BlendingType
        {
            get
            {
                return this.blendingType;
            }

            set
            {
                this.blendingType = value;
                this.HasBlendingType = true;
            }
        }

        /// <summary>
        /// Alpha factor written in the Alpha channel (if the appliance supports the ARGB pixel format) or used as a factor for the alpha blending in both per-pixel and static mode (if the appliance doesn't support the ARGB pixel format)
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Alpha
        {
            get
            {
                return this.alpha;
            }

            set
            {
                this.alpha = value;
                this.HasAlpha = true;
            }
        }

        /// <summary>
        /// Specifies DstColorKey factor use for ColorKey blending
        /// </summary>
        [DataMember(IsRequired = false)]
        public int DstColorKey
        {
            get
            {
                return this.dstColorKey;
            }

            set
            {
                this.dstColorKey = value;
                this.HasDstColorKey = true;
            }
        }

        /// <summary>
        /// Private auto-properties act as backing stores. Only the public properties raise the Has
        /// flags.
        /// </summary>
        private OverlayAlignment alignment { get; set; }

        private int textColor { get; set; }

        private int backgroundColor { get; set; }

        private BackgroundMode backGroundMode { get; set; }

        private string faceName { get; set; }

        private int fontSize { get; set; }

        private ProportionalMode proportionalMode { get; set; }

        private int scrollSpeed { get; set; }

        private Point<int> blinking { get; set; }

        private BlendingType blendingType { get; set; }

        private int alpha { get; set; }

        private int dstColorKey { get; set; }

        // True if the value field has been defined
        public bool HasAlignment
        {
            get;
            set;
        }

        public bool HasTextColor
        {
            get;
            set;
        }

        public bool HasBackgroundColor
        {
            get;
            set;
        }

        public bool HasBackGroundMode
        {
            get;
            set;
        }

        public bool HasFaceName
        {
            get;
            set;
        }

        public bool HasFontSize
        {
            get;
            set;
        }

        public bool HasProportionalMode
        {
            get;
            set;
        }

        public bool HasScrollSpeed
        {
            get;
            set;
        }

        public bool HasBlinking
        {
            get;
            set;
        }

        public bool HasBlendingType
        {
            get;
            set;
        }

        public bool HasAlpha
        {
            get;
            set;
        }

        public bool HasDstColorKey
        {
            get;
            set;
        }

        /// <summary>
        /// False when Message is null, and also whenever DstColorKey has been assigned.
        /// </summary>
        public bool IsInfosValid()
        {
            if (Message == null || HasDstColorKey == true)
                return false;
            
            return true;
        }
       
        /// <summary>
        /// Keeps every Has flag out of serialized output. The flags therefore always read false
        /// again after a round trip.
        /// </summary>
        public bool? ShouldSerialize(string fieldName)
        {
            return !(fieldName.StartsWith("Has"));
        }

        /// <summary>
        /// Older configuration files don't contain DstColorKey,
        /// this code sets its value to default when it is missing at deserialize time.
        /// </summary>
        /// <param name="fieldName">fieldname of property or elements</param>
        /// <param name="value">value of property or element</param>
        /// <returns>value of proproperty or element to serialize/deserialize</returns>
        public object OnDeserializing(string fieldName, object value)
        {
            // The name match ignores case. A missing DstColorKey becomes 0 without raising
            // HasDstColorKey, so IsInfosValid still passes.
            if(fieldName.Equals("DstColorKey", StringComparison.InvariantCultureIgnoreCase ) && value == null)
            {
                this.dstColorKey = 0;
                return this.dstColorKey;
            }
            else
                return value;
        }

        /// <summary>
        /// MemberwiseClone shares references. Blinking is copied into a new point so the two
        /// instances don't share it; Message is an immutable string.
        /// </summary>
        public object Clone()
        {
            //clone the instance and copy the blinking point if not null

            TextOverlayInfo TextOverlayInfoClone = (TextOverlayInfo)this.MemberwiseClone();
            if (blinking != null)
            {
                TextOverlayInfoClone.blinking =  new Point<int>(blinking);
            }
            return TextOverlayInfoClone;

        }
    }
}
