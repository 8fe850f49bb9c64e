/*
 * Complex single-precision value, real part first, occupying eight bytes.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct creal32_T
    {
        public float re;
        public float im;
    };
}
