using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// The fixed array and the pointers must stay in this order, with no padding between them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MECH_ARRAY_SET
    {
        public System.IntPtr bar_inds;      //<! Bars selected for the array
        public System.IntPtr box_inds;      //<! Boxes selected for the array
        public System.IntPtr box_N;         //<! Number of boxes selected for the array
        public UInt16 Gel_N;                //<! Number of boxes per side of the nominal G cluster
        public byte flown_stack;            //<! Defines if the array is flown or stack
        /// <summary>
        /// The marshaller copies exactly 5 doubles, so the managed array must hold 5 elements when
        /// it is sent.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public double[] main_bar_coord;     //! Position of the rigging hole for main bar clustering
        public System.IntPtr allowed_splay; //!Possible splays between boxes for adding steering.
        /// <summary>
        /// The indices are 1-based, so 1 selects the first entry of allowed_splay.
        /// </summary>
        public System.IntPtr splay_inds;    //!Indexes to match boxes with data in the splays lists. Array size = net array box count; each number can range from 1 (when only one box is possible for the set splay) to n = splays.length.
        public System.IntPtr Gpreset_inds;  //<! G-Preset indices for each source, index+1=1 means no-preset or without preset.
    }
}
