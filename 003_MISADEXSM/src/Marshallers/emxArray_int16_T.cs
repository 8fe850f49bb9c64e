/*
 * Header for int16_T arrays; Pack = 0 applies the platform's default alignment to its five fields.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 0)]
    public struct emxArray_int16_T
    {
        public System.IntPtr data;
        public System.IntPtr size;
        public int allocatedSize;
        public int numDimensions;
        public System.Byte canFreeData;
    }
}
