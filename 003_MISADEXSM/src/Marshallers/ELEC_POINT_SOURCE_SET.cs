/*
 * Electrical settings for a point source, laid out like the array settings but with one more
 * field.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ELEC_POINT_SOURCE_SET
    {
        public double inp_gain_dB;
        public double inp_delay;
        /// <summary>
        /// This extra polarity byte sits between the delay and filter index, so every later offset
        /// differs from ELEC_ARRAY_SET and the two structs cannot be swapped.
        /// </summary>
        public byte invert_polarity_YN;
        public UInt16 inp_filter_ind;
        public byte elements_filter_YN;
        public System.IntPtr Gpreset_inds;
        public System.IntPtr Ipreset_inds;
        public UInt16 multi_filter_ind;
        public System.IntPtr ampli_chann_inds;
        public System.IntPtr ampli_gains_dB;
        public System.IntPtr sys_gains_dB;
        public System.IntPtr sys_delays;
    }
}
