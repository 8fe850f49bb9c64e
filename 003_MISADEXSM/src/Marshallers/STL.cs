/*
 * Holds one filename pointer; SYS_BOX refers to this struct through a pointer that may be null.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STL
    {
        public System.IntPtr filename;
    }
}
