/*
 * Four native pointers, whos, elec_set, elec_G_D and XYZ_ang, bundled in byte-packed order for a
 * subwoofer array.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SUBWARRAY_DATALIST
    {
        public System.IntPtr whos;
        public System.IntPtr elec_set;
        public System.IntPtr elec_G_D;
        public System.IntPtr XYZ_ang;
    }
}
