/*
 * A per-area result record of sixteen unmanaged pointers. PlotDataMarshallers allocates each one
 * as a real emxArray sized by the area's test-point count, reads them back into PlotArea or
 * PlotArea3D, and then releases them.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct AREA
	{
		public System.IntPtr testpoints_xyz;
		public System.IntPtr SPL_neut;
		public System.IntPtr SPL_delays;
		public System.IntPtr SPL_targ_nom;
		public System.IntPtr SPL_targ_blend;
		public System.IntPtr SPL_targ_calc;
		public System.IntPtr FRs_dB_neut;
		public System.IntPtr FRs_pha_neut;
		public System.IntPtr FRs_dB_delays;
		public System.IntPtr FRs_pha_delays;
		public System.IntPtr FRs_targ_dB_nom;
		public System.IntPtr FRs_targ_pha_nom;
		public System.IntPtr FRs_targ_dB_blend;
		public System.IntPtr FRs_targ_pha_blend;
		public System.IntPtr FRs_targ_dB_calc;
		public System.IntPtr FRs_targ_pha_calc;
	}
}
