/*
 * Reuses C_SYS_SOURCE names: ball stays an unmanaged pointer, while the other four fields are
 * inline two-element UInt16 arrays.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct DIM_SOURCE
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] input_steps;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] FR_1V1m_bandlim;
		public System.IntPtr ball;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] MIV_curve;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] impedance_curve;
	}
}
