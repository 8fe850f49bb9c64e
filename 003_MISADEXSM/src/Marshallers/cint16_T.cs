/*
 * Complex value made of two signed 16-bit parts, real then imaginary, four bytes in total.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cint16_T
    {
        public System.Int16 re;
        public System.Int16 im;
    }
}
