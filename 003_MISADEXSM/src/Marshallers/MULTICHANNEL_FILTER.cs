/*
 * Three pointers to native multichannel filter data: system type indices, frequency responses and
 * delays.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MULTICHANNEL_FILTER
    {
        public System.IntPtr sys_type_inds;
        public System.IntPtr FRs;
        public System.IntPtr delays;
    }
}
