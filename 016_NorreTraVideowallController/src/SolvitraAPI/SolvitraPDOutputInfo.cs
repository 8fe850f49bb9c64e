using System;
using NorreTra.VideoWall.Native.SolvitraAPI.Types;
using NorreTra.Common;

namespace NorreTra.VideowallController.SolvitraAPI
{
    /// <summary>
    /// Provides information about an output device.
    /// </summary>
    public class SolvitraPDOutputInfo
    {
        /// <summary>
        /// Gets or sets whether the device is detected (monitor connected) or not.
        /// </summary>
        public bool MonitorDetected { get; set; }

        /// <summary>
        /// Gets or sets the structure version.
        /// </summary>
        public uint Version { get; set; }

        /// <summary>
        /// Gets or sets the monitor index.
        /// </summary>
        public uint MonitorIndex { get; set; }

        /// <summary>
        /// Gets or sets the display device left coordinate.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the display device top coordinate.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the display device right coordinate.
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Gets or sets the display device bottom coordinate.
        /// </summary>
        public int Bottom { get; set; }

        /// <summary>
        /// Gets or sets the display device name.
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets the output device usage.
        /// </summary>
        public MTXAPI_OUTPUT_USAGE Usage { get; set; }

        /// <summary>
        /// Compatibility flag.
        /// </summary>
        public bool Compatible;

        /// <summary>
        /// Gets the device bounds.
        /// </summary>
        public NorreTra.Common.Rectangle OutputBounds{ get{ return new NorreTra.Common.Rectangle(Left,Top,Right, Bottom);} } 
    };
}
