/*
 * An internal record that mixes scalar doubles, byte fields, a UInt16 holes_N and pointers to
 * unmanaged data. Its coordinate-like fields are fixed inline double arrays of two or three
 * elements. Structs are laid out sequentially by default, so field order sets the native layout.
 * Reordering a field or changing an array's SizeConst shifts every field after it.
 */
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	struct BAR
	{
		public System.IntPtr name;
		public System.Double width;
		public System.Double depth;
		public System.Double height;
		public System.Double front_overhang;
		public System.Double weight;
		public System.Double rig_added_weight;
		/// <summary>
		/// Stored inline as three doubles rather than as a pointer, unlike the two-element fields
		/// that follow.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public System.Double[] mass_center_coord;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.Double[] pivot_sup;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.Double[] pivot_inf;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.Double[] reg_point;
		public System.Double pivot_width;
		public System.Double reg_width;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.Double[] pullup_rig_coord;
		public System.Byte pullup_YN;
		public System.Byte inhibit_PTV;
		public System.UInt16 holes_N;
		public System.IntPtr holes_names;
		public System.IntPtr rig_holes_Y;
		public System.IntPtr rig_holes_Z;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.Double[] front_tip;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.Double[] rear_tip;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.Double[] ballast_pos;
		public System.Double ballast_max_weight;
		public System.Byte ballast_YN;
		public System.IntPtr compat_sys;
		public System.IntPtr payload_cases;
		public System.IntPtr payload_values;
		public System.IntPtr STL;
	}
}
