using System;

namespace NorreTra.VideoWall.Native.VWLib.Types
{

    /// <summary>
    /// Flags to indentify members of VwLibInitOpt structure
    /// </summary>
    [Flags]
    public enum VwLibOptionFlag
    {
        /// <summary>
        /// Flags marks which option fields are meaningful; NONE means no member of the options
        /// structure is used.
        /// </summary>
        VwLibOptionFlag_NONE        = 0,
        /// <summary>
        /// Bit 0 selects the background colour option; further options take the following bits.
        /// </summary>
        VwLibOptionFlag_BKG_COLOR   = 1 << 0,
        /// <summary>
        /// FORCE32 sets every low bit, so testing it with HasFlag matches any flag combination;
        /// treat it only as a width sentinel.
        /// </summary>
        VwLibOptionFlag_FORCE32     = 0x7FFFFFFF,
    }

    /// <summary>
    /// VwLibOpt init option structure
    /// </summary>
    public struct VwLibOptions
    {
        /// <summary>Initial background color</summary>
        public VwInitBkgFlag    eBkgFlags;

        /// <summary>Custom initial color</summary>
        public VwColor32        oBkgColor;
    }
}
