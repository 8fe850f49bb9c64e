/*
 * A cluster record, mostly unmanaged pointers, plus two UInt16 index fields and the byte
 * elements_filter_YN. Declaration order defines the native layout.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct CLUSTER
	{
		public System.IntPtr name;
		public System.IntPtr pos;
		public System.IntPtr sys_N;
		public System.IntPtr sys_ind;
		public System.IntPtr sys_pos;
		public System.UInt16 inp_filter_ind;
		public System.Byte elements_filter_YN;
		public System.IntPtr Gpreset_inds;
		public System.IntPtr Ipreset_inds;
		public System.IntPtr sys_gains;
		public System.IntPtr sys_delays;
		public System.UInt16 multi_filter_ind;
	}
}
