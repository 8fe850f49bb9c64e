/*
 * Reuses C_SYS field names. Five of them stay pointers, while source_N, source_positions,
 * sou_bandXX and Gdir_preset become inline two-element UInt16 arrays rather than pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct DIM
	{
		public System.IntPtr source;
		public System.IntPtr Gsou_fil;
		public System.IntPtr Ginp_fil;
		public System.IntPtr Iinp_fil;
		public System.IntPtr Iext_set;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] source_N;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] source_positions;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] sou_bandXX;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] Gdir_preset;
	}
}
