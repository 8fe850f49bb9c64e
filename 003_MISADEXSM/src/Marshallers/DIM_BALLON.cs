/*
 * Reuses C_SYS_BALLON field names, but every field here is an inline two-element UInt16 array.
 * That includes dir_ind and symm, which are single UInt16 values in C_SYS_BALLON.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct DIM_BALLON
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] LFRs;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] ang;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] on_axis_FR_NtF;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] dir_ind;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] symm;
	}
}
