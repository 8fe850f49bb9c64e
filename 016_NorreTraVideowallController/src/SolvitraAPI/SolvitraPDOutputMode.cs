using System;

namespace NorreTra.VideowallController.SolvitraAPI
{
    /// <summary>
    /// Provides information about an output device mode.
    /// </summary>
    public class SolvitraPDOutputMode
    {
        /// <summary>
        /// Gets or sets whether the mode is available.
        /// </summary>
        public bool Available { get; set; }

        /// <summary>
        /// Gets or sets the mode horizontal resolution.
        /// </summary>
        public uint Width { get; set; }

        /// <summary>
        /// Gets or sets the mode vertical resolution.
        /// </summary>
        public uint Height { get; set; }

        /// <summary>
        /// Gets or sets the refresh rate.
        /// </summary>
        public uint RefreshRate { get; set; }

        /// <summary>
        /// Gets or sets the video signal standard.
        /// </summary>
        public NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_VIDEO_SIGNAL_STANDARD VidStandard { get; set; }

        /// <summary>
        /// Structure version.
        /// </summary>
        public uint Version = 0;
    };        
}
