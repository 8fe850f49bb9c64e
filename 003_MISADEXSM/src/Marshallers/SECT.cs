/*
 * Internal byte-packed struct pairing a pointer to point data with a 16-bit group index.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SECT
    {
    public System.IntPtr points;
    public UInt16 group_inds;
    }
}
