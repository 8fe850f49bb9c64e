/*
 * Six pointers to native result arrays for level plots: distances, neutral and target SPLs, SPL
 * gains, neutral responses and response gains.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PLOT_DATA_AUTOSHADEv1
    {
        public System.IntPtr distances;
        public System.IntPtr neut_SPLs;
        public System.IntPtr targ_SPLs;
        public System.IntPtr SPLs_gains;
        public System.IntPtr neut_FRs_dB;
        public System.IntPtr FRs_dB_gains;
    }
}
