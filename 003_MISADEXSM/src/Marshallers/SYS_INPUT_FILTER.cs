/*
 * Input filter record: name, LIR and LFR pointers, then two 16-bit band48 values stored inline as
 * a fixed two-element array.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SYS_INPUT_FILTER
    {
        public System.IntPtr name;
        public System.IntPtr LIR;
        public System.IntPtr LFR;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public UInt16[] band48;
    }
}
