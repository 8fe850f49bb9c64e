/*
 * ELEC_ARRAY_SET array header, default-aligned, pointing at element data and a separate sizes
 * buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 0)]
    public struct emxArray_ELEC_ARRAY_SET
    {
        public System.IntPtr data;
        public System.IntPtr size;
        public int allocatedSize;
        public int numDimensions;
        public System.Byte canFreeData;
    }
}
