using System;
using System.Linq;

namespace NorreTra.VideowallController.SolvitraAPI
{
    /// <summary>
    /// Provides information about an output device.
    /// </summary>
    public class SolvitraPDOutputConfig
    {
        /// <summary>
        /// Parameterless constructor; the modes, the parent adapter and the bounds start out null
        /// until they are set.
        /// </summary>
        public SolvitraPDOutputConfig() { }

        /// <summary>
        /// Gets or sets whether the output is used by the configured display device.
        /// </summary>
        public bool Used { get; set; }

        /// <summary>
        /// Gets or sets whether a monitor is detected.
        /// </summary>
        public bool MonitorDetected { get; set; }

        /// <summary>
        /// Gets or sets the structure version.
        /// </summary>
        public uint Version { get; set; }

        /// <summary>
        /// Gets or sets the number of modes.
        /// </summary>
        public uint ModeCount { get; set; }

        /// <summary>
        /// Gets or sets the monitor index.
        /// </summary>
        public uint MonitorIndex { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the monitor
        /// can be a serial number this is derived from the EDID.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets this devices rotation in the desktop area with respect to the
        /// display upright position as it was determined by the BCD settings.
        /// </summary>
        public NorreTra.VideoWall.Native.SolvitraAPI.Types.MTXAPI_ORIENTATION Orientation { get; set; }

        /// <summary>
        /// Gets or sets the device bounds.
        /// </summary>
        public NorreTra.Common.Rectangle Bounds { get; set; }

        /// <summary>
        /// Gets or sets the adapter the output belongs to.
        /// </summary>
        public SolvitraPDAdapterInfo ParentAdapter { get; set; }

        /// <summary>
        /// Gets or sets the selected mode.
        /// </summary>
        public SolvitraPDOutputMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the default mode.
        /// </summary>
        public SolvitraPDOutputMode DefaultMode { get; set; }

        /// <summary>
        /// Gets or sets the supported modes.
        /// </summary>
        public SolvitraPDOutputMode[] Modes { get; set; }
    };       
}
