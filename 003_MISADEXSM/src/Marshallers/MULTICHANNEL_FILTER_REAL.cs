/*
 * Begins with the same three pointers as MULTICHANNEL_FILTER, then adds a delay-inclusion byte,
 * sample rate, tap count and a FIR pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MULTICHANNEL_FILTER_REAL
    {
        public System.IntPtr sys_type_inds;
        public System.IntPtr FRs;
        public System.IntPtr delays;
        public byte delays_included_YN;
        public double sample_rate;
        public UInt16 taps_N;
        public System.IntPtr FIRs;
    }
}
