/*
 * Lays out acoustic metric settings field by field for marshalling; SPL_calc_band and
 * FR_check_band are copied inline as fixed two-element double arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct ACOU_METRICS_SET
	{
		public byte average_percentiles;
		public double perc_ref;
		public byte pondFR_YN;
		public byte pondSPL_YN;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public double[] SPL_calc_band;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public double[] FR_check_band;
		public System.UInt16 env_width;
	};
}
