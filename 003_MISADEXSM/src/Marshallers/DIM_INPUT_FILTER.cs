/*
 * Counterpart of C_SYS_INPUT_FILTER in which FR is also two inline UInt16 values instead of a
 * pointer.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct DIM_INPUT_FILTER
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] FR;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] bandXX;
	}
}
