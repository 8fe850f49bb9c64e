/*
 * Byte-packed layout of an array's electrical settings for native calls: scalar input gain, delay
 * and filter indices, then pointers to separately held per-element index, gain and delay data.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// Pack = 1 leaves no padding, so field order and types must match the native side byte for
    /// byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ELEC_ARRAY_SET
    {
        public double inp_gain_dB;
        public double inp_delay;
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
