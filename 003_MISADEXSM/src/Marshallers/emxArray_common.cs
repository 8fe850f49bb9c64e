/*
 * Has exactly the field layout of the typed emxArray headers, so corresponding fields sit at
 * identical offsets.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 0)]
    public struct emxArray_common
    {
        public System.IntPtr data;
        public System.IntPtr size;
        public int allocatedSize;
        public int numDimensions;
        public System.Byte canFreeData;
    }
}
