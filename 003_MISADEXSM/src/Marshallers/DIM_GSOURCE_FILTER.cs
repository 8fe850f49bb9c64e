/*
 * A single FR field stored inline as two UInt16 values, not as a pointer.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct DIM_GSOURCE_FILTER
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] FR;
	}
}
