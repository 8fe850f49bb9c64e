/*
 * Complex double-precision value, real then imaginary, sixteen bytes with no padding.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct creal_T
    {
        public double re;
        public double im;
    };
}
