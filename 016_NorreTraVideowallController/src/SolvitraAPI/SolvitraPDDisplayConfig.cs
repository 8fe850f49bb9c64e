using System;
using System.Linq;

namespace NorreTra.VideowallController.SolvitraAPI
{
    /// <summary>
    /// Provides information about a display.
    /// </summary>
    public class SolvitraPDDisplayConfig
    {
        /// <summary>
        /// Parameterless constructor for creating a display configuration before its members are
        /// set.
        /// </summary>
        public SolvitraPDDisplayConfig() { }

        /// <summary>
        /// Gets or sets whether this is the primary display. To be primary,
        /// the display outputs must be connected sources and the display must not be extended.
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets the structure version.
        /// </summary>
        public uint Version { get; set; }

        /// <summary>
        /// Gets or sets the number of display outputs the display device uses.
        /// </summary>
        public uint UsedOutputCount { get; set; }

        /// <summary>
        /// Gets or sets the number of output devices this adapter provides.
        /// </summary>
        public uint OutputCount { get; set; }

        /// <summary>
        /// Gets or sets the display identifier. It can be the same as the parent adapter.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the display device capabilities. Can be cloned or extended.
        /// </summary>
        public NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_CONFIG_USAGE UsageCapability { get; set; }

        /// <summary>
        /// Gets or sets the display device configured usage. The word Configured is used to differentiate it from the actual usage,
        /// example: if cloning was configure Config_Usage_Clone and the second monitor is disconnected
        /// the usage will be Config_Usage_Clone not Config_Usage_Normal_Settings.
        /// </summary>
        public NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_CONFIG_USAGE Usage { get; set; }

        /// <summary>
        /// Gets or sets the display device pixel format used by the terminal server display driver.
        /// </summary>
        public NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_PIXEL_FORMAT PixelFormat { get; set; }

        /// <summary>
        /// Gets or sets the display device bounds.
        /// </summary>
        public NorreTra.Common.Rectangle Bounds { get; set; }

        /// <summary>
        /// Gets or sets the output device configurations.
        /// </summary>
        public SolvitraPDOutputConfig[] SolvitraPDOutputs { get; set; }
    }       
}
