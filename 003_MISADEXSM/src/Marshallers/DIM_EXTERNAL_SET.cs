/*
 * Seven fields, each stored inline as two UInt16 values. The whole struct is therefore fourteen
 * consecutive UInt16 values with no pointers, covering the filt_groups and groups_families field
 * sets.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct DIM_EXTERNAL_SET
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] filt_groups_N;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] filt_groups;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] filt_groups_pos;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] filt_groups_names;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] groups_families_N;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] groups_families;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] groups_families_names;
	}
}
