/*
 * Names a compatible system and, separately for flown and stacked use, gives splay-name and splay
 * pointers plus a one-byte flag for each mode.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SYS_COMPATIBLE
    {
        public System.IntPtr name;
        public System.IntPtr splay_flo_names;
        public System.IntPtr splay_flo;
        public byte flo_YN;
        public System.IntPtr splay_sta_names;
        public System.IntPtr splay_sta;
        public byte sta_YN;
    }
}
