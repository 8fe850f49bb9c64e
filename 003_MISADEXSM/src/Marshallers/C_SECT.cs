/*
 * An internal pair of unmanaged pointers, points and dist, in layout order.
 */
namespace MISADEX.SM.Marshallers
{
	struct C_SECT
	{
		public System.IntPtr points;
		public System.IntPtr dist;
	}
}
