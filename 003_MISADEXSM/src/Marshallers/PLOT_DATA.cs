using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// Every field points to native data, so the struct is 8 pointer widths long: 64 bytes in a
    /// 64-bit process.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PLOT_DATA
    {
        public System.IntPtr freqs;
        public System.IntPtr delays;
        public System.IntPtr FRs_filters_dB;
        public System.IntPtr FRs_filters_pha;
        /// <summary>
        /// The two columns must keep the LF, HF order.
        /// </summary>
        public System.IntPtr dump_factor;        //!<2xNTypes: Columns are in this order: LF, HF
        public System.IntPtr headrooms;          //!<2xNTypes: Columns are in this order: LF, HF
        public System.IntPtr headrooms_whos;     //!<2x1: Columns are in this order: LF, HF
        public System.IntPtr AREAS;              //!<Array a coverage areas, see documentation
    }
}
