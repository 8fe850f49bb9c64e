/*
 * Array header named ALLOWED_SPLAY: data and size pointers, allocated size, dimension count and a
 * one-byte canFreeData flag.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 0)]
    public struct emxArray_ALLOWED_SPLAY
    {
        public System.IntPtr data;
        public System.IntPtr size;
        public int allocatedSize;
        public int numDimensions;
        public System.Byte canFreeData;
    }
}
