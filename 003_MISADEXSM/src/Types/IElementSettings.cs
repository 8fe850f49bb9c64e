using System;
using MISADEX.SM.Marshallers;
using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    /// <summary>
    /// Lets bars and speaker frames be handled together; IElementSettings.2.cs gives it their
    /// model name.
    /// </summary>
    public partial interface IElementSettings { }

    public class BarSettings : IElementSettings
    {
        public string model { get; set; }
    }

    /// <summary>
    /// generalPreset and inputPreset are strings because they hold either a preset name or an
    /// index, depending on the mode; parse them with that in mind.
    /// </summary>
    public class SpeakerFrameSettings : IElementSettings
    {
        public string model { get; set; }
        public double[] allowedSplay { get; set; }
        public double splayAngle { get; set; }
        public string generalPreset { get; set; }  // Latitude: stores general preset name; TRAP and Array(old): stores general preset index
        public string inputPreset { get; set; }    // Latitude: stores input preset name; TRAP and Array(old): stores input preset index
        public double ampliGain { get; set; }
        public double gain { get; set; }
        public double systemDelay { get; set; }
        public UInt16 channelInd { get; set; }
        public UInt16 mcfSectionInd { get; set; }
        /// <summary>
        /// In JSON this is "userFilter", with a lower-case first letter.
        /// </summary>
        [JsonProperty("userFilter")] public DoubleComplex[] UserFilter { get; set; }
        public String role { get; set; } // additional key for band-filter separation
    }
}
