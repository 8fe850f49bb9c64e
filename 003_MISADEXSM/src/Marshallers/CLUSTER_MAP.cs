/*
 * Two unmanaged pointers, L_points and complex_values, in layout order.
 */
namespace MISADEX.SM.Marshallers
{
	public struct CLUSTER_MAP
	{
		public System.IntPtr L_points;
		public System.IntPtr complex_values;
	}
}
