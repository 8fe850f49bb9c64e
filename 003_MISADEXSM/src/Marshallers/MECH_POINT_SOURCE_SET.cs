using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// The six-double reference coordinate is marshalled inline, which takes 48 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MECH_POINT_SOURCE_SET
    {
        public System.IntPtr box_inds;  //<! Boxes selected for the array
        public System.IntPtr box_N;     //<! Number of boxes selected for the array
        /// <summary>
        /// The managed array must hold exactly 6 elements for the marshaller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public double[] main_ref_coord; //<! Position of the rigging hole for main bar clustering
        public System.IntPtr sys_pos;    //<! Position indicators for each System. 1 = In, 2 = Hanging, 3 = Parked
    }
}
