using System;
using NorreTra.VideoWall.Native.SolvitraAPI.Types;
using NorreTra.Common;

namespace NorreTra.VideowallController.SolvitraAPI
{
    /// <summary>
    /// Provides information about an output device.
    /// </summary>
    public class SolvitraPDSubOutputInfo
    {
        /// <summary>
        /// Initializes <see cref="SolvitraPDSubOutputInfo"/> class instance.
        /// </summary>
        public SolvitraPDSubOutputInfo() { }

        /// <summary>
        /// Gets or sets the compatability of the device.
        /// </summary>
        public bool Compatible { get; set; }

        /// <summary>
        /// Private and never set in this class; IsEmptyViewport computes the answer from the
        /// coordinates instead.
        /// </summary>
        private bool EmptyViewport { get; set; }

        /// <summary>
        /// Gets or sets the structure version.
        /// </summary>
        public uint Version { get; set; }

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
        /// Gets the sub-output bounds.
        /// </summary>
        public NorreTra.Common.Rectangle SubOutputBounds { get { return new NorreTra.Common.Rectangle(Left, Top, Right, Bottom); } }

        /// <summary>
        /// Checks if this output is empty viewport
        /// </summary>
        /// <returns></returns>
        public bool IsEmptyViewport()
        {
            // Only a sub-output whose four coordinates are all zero counts as an empty viewport;
            // any nonzero edge means it is in use.
            return (Left == 0 && Top == 0 && Right == 0 && Bottom == 0);
        }

    };        
}
