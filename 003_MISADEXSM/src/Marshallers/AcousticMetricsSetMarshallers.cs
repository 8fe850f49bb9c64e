/*
 * Copies an acoustic metrics setting object into a native ACOU_METRICS_SET block in unmanaged
 * memory and frees it again. The pointer from Alloc_ACOU_METRICS_SET stays with the caller until
 * it is passed to ACOU_METRICS_SET_release.
 */
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    public static class AcousticMetricsSetMarshallers
    {
        public static IntPtr Alloc_ACOU_METRICS_SET(AcousticMetricsSet set)
        {
            ACOU_METRICS_SET structure = new ACOU_METRICS_SET();

            // Booleans travel as bytes, true as 1 and false as 0, as the two pond flags below do
            // too.
            structure.average_percentiles = (byte)(set.average_percentiles ? 1 : 0);
            structure.perc_ref = set.perc_ref;
            structure.pondFR_YN = (byte)(set.pondFR_YN ? 1 : 0);
            structure.pondSPL_YN = (byte)(set.pondSPL_YN ? 1 : 0);
            structure.SPL_calc_band = set.SPL_calc_band;
            structure.FR_check_band = set.FR_check_band;
            structure.env_width = set.env_width;

            IntPtr structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));

            Marshal.StructureToPtr(structure, structPtr, false);

            return structPtr;
        }

        public static void ACOU_METRICS_SET_release(IntPtr ptr)
        {
            Marshal.FreeHGlobal(ptr);
        }
    }
}
