/*
 * Pointers to a G-source filter's name and band-limited LFR data, in byte-packed order.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SYS_GSOURCE_FILTER
    {
        public System.IntPtr name;
        public System.IntPtr band_lim_LFR;
    }
}
