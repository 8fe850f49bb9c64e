/*
 * Wraps a single unmanaged pointer, FRs, for native interop.
 */
namespace MISADEX.SM.Marshallers
{
	public struct CLU_INP_FILT
	{
		public System.IntPtr FRs;
	}
}
