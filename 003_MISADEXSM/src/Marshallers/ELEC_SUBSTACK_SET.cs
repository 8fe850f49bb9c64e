/*
 * Five pointers carrying a stack's preset indices and per-unit gains, delays and polarity
 * inversion; ELEC_SUBWCONF_SET embeds it by value twice.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ELEC_SUBSTACK_SET
    {
        public System.IntPtr Gpreset_inds;
        public System.IntPtr Ipreset_inds;
        public System.IntPtr units_gains_dB;
        public System.IntPtr units_delays;
        public System.IntPtr units_pol_inv;
    }
}
