using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// nom_imp is a 4-byte float, not a double, so it must stay float to keep later offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SYS_SOURCE
    {
        public System.IntPtr name;
        public float nom_imp;
        public UInt16 pow_hand;
        //========================================================================================
        // Basic Sources Characteristics
        //========================================================================================
        public System.IntPtr input_steps;    //!<[N,3] array with input steps table, each row is [N_phase dz dp] where all args are doubles (N = 1,2,3...nmax)
        public System.IntPtr sensLFR_bandlim;    //!<[1 x 2 doubles] with [LIR LFR] LFR always must be less than Lso. LIR sets the high-pass frequency of the LFR so that LFE's can be well calculated.
        public System.IntPtr MIV_curve;      //!<Maximum Input Voltage Curve [N,2] Values outside this range will saturate [dB Values]
        public System.IntPtr impedance_curve;//!<Impedance Curve [N,2] [dB + j] where j = (i*Z/W)
        //========================================================================================
        // Ballon LFRs
        //========================================================================================
        public System.IntPtr ball;           //<! NULL or BALLON struct

    }
}
