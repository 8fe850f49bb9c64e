/*
 * Electrical settings for a subwoofer array: input gain, delay and filter indices plus pointers to
 * per-configuration gains, delays and configuration settings.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ELEC_SUBWARRAY_SET
    {
        public double inp_gain_dB;
        public double inp_delay;
        public UInt16 inp_filter_ind;
        public System.IntPtr confs_gains_dB;
        public System.IntPtr confs_delays;
        public UInt16 multi_filter_ind;
        public System.IntPtr elec_subwconf_set;
    }
}
