/*
 * Internal wrapper holding a single pointer to native segment data.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SEGM
    {
    public System.IntPtr segm;
    }
}
