/*
 * Holds four optional picture adjustments as nullable ints. Range-checked setters record in a Has
 * flag that a value was explicitly assigned. Constructors write the backing fields directly, so
 * every flag starts false, and HasAnyValue reports whether any setter has run since.
 * ShouldSerialize keeps the flags out of serialized output.
 */
namespace NorreTra.Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class ProcAmpInfo
    {
        public bool HasBrightness { get; set; }
        public bool HasContrast { get; set; }
        public bool HasHue { get; set; }
        public bool HasSaturation { get; set; }

        /// <summary>
        /// Defaults are 50 for contrast, saturation and brightness and 0 for hue, overriding the
        /// null field initialisers; no flag is set.
        /// </summary>
        public ProcAmpInfo()
        {
            contrast = 50;
            saturation = 50;
            brightness = 50;
            hue = 0;
        }

        /// <summary>
        /// Stores the arguments as given, null included, without range checks, and leaves every
        /// flag false.
        /// </summary>
        public ProcAmpInfo(
            int? brightness,
            int? contrast,
            int? hue,
            int? saturation)
        {
            this.brightness = brightness;
            this.contrast = contrast;
            this.hue = hue;
            this.saturation = saturation;

            HasBrightness = false;
            HasContrast = false;
            HasHue = false;
            HasSaturation = false;
        }

        public ProcAmpInfo(ProcAmpInfo info)
        {
            this.contrast = info.contrast;
            this.brightness = info.brightness;
            this.hue = info.hue;
            // Saturation goes through the checked setter, so an out-of-range source value throws
            // here; the flag that setter raises is cleared again below.
            this.Saturation = info.Saturation;

            HasContrast = false;
            HasBrightness = false;
            HasHue = false;
            HasSaturation = false;
        }

        // Nullable : http://msdn.microsoft.com/en-us/library/2cf62fcy(v=vs.80).aspx
        // Doc in http://msdn.microsoft.com/en-us/library/0c3ehhsb%28v=vs.80%29.aspx

        [DataMember(IsRequired = true)]
        public int? Brightness
        {
            get
            {
                return brightness;
            }
            set
            {
                // Lifted comparisons with null are false, so assigning null passes the check and
                // still sets HasBrightness. For example, 101 throws and leaves the old value and
                // flag unchanged.
                if (value < 0 ||
                    value > 100)
                {
                    throw new ArgumentOutOfRangeException();
                }

                brightness = value;
                HasBrightness = true;
            }
        }

        [DataMember(IsRequired = true)]
        public int? Contrast
        {
            get
            {
                return contrast;
            }
            set
            {
                if (value < 0 ||
                    value > 100)
                {
                    throw new ArgumentOutOfRangeException();
                }

                contrast = value;
                HasContrast = true;
            }
        }

        [DataMember(IsRequired = true)]
        public int? Hue
        {
            get
            {
                return hue;
            }
            set
            {
                // Hue is signed, -180..180, unlike the other three, which are 0..100.
                if (value < -180 ||
                    value > 180)
                {
                    throw new ArgumentOutOfRangeException();
                }

                hue = value;
                HasHue = true;
            }
        }

        [DataMember(IsRequired = true)]
        public int? Saturation
        {
            get
            {
                return saturation;
            }
            set
            {
                if (value < 0 ||
                    value > 100)
                {
                    throw new ArgumentOutOfRangeException();
                }

                saturation = value;
                HasSaturation = true;
            }
        }

        /// <summary>
        /// True if any of the four setters has run since construction.
        /// </summary>
        public bool HasAnyValue()
        {
            return HasBrightness || HasContrast || HasHue || HasSaturation;
        }

        // Allow us not to serialize all the Has params
        public bool? ShouldSerialize(string fieldName)
        {
            if (fieldName.StartsWith("Has"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// These initialisers are overwritten by every constructor.
        /// </summary>
        private int? brightness = null;
        private int? contrast = null;
        private int? hue = null;
        private int? saturation = null;
    }
}
