/*
 * Three unmanaged pointers, then two UInt16 fields, dir_ind and symm, marshalled in order.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct C_SYS_BALLON
	{
		public System.IntPtr LFRs;
		public System.IntPtr ang;
		public System.IntPtr on_axis_FR_NtF;
		public System.UInt16 dir_ind;
		public System.UInt16 symm;
	};
}
