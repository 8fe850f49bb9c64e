/*
 * Per-configuration subwoofer electrical settings: stack gain, delay and polarity pointers, a
 * filter index, two inline substacks, then amplifier channel and gain pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ELEC_SUBWCONF_SET
    {
        public System.IntPtr stacks_gains_dB;
        public System.IntPtr stacks_delays;
        public System.IntPtr stacks_polinv;
        public UInt16 multi_filter_ind;
        /// <summary>
        /// Substacks are embedded by value, so changing ELEC_SUBSTACK_SET shifts the offsets of the
        /// amplifier fields below.
        /// </summary>
        public ELEC_SUBSTACK_SET elec_subwstack_set1;
        public ELEC_SUBSTACK_SET elec_subwstack_set2;
        public System.IntPtr ampli_channels;
        public System.IntPtr ampli_gains_dB;
    }
}
