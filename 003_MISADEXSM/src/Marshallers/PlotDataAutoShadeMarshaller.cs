/*
 * Prepares, reads and frees an unmanaged auto-shade plot-data struct made of six real-valued emx
 * arrays. Alloc creates four zero-filled vectors of length pointNumber and two zero-filled
 * matrices of pointNumber x resolution*10. It then copies the struct into HGlobal memory and
 * returns the pointer. The conversion method copies each array back into managed arrays and
 * matrices. The release method frees each inner array and then the struct itself.
 */
using System;

namespace MISADEX.SM.Marshallers
{
    internal static class PlotDataAutoShadeMarshaller
    {
        /// <summary>
        /// Allocate auto-shade plot data struct in unmanged memory
        /// </summary>
        /// <param name="pointNumber">Max number of points</param>
        /// <param name="resolution">Number of octave entries for PEQ settings and/or Delay and Gain settings per octave</param>
        /// <returns>Pointer to the allocated structure</returns>
        public static IntPtr Alloc_PLOT_DATA_AUTOSHADEv1(int pointNumber, int resolution)
        {
            // Only the six array fields are assigned below; any other field keeps its default
            // value.
            PLOT_DATA_AUTOSHADEv1 autoShadeData = new PLOT_DATA_AUTOSHADEv1();

            // With pointNumber 50, each of these four vectors holds 50 zeros.
            autoShadeData.distances = Common.Alloc_emxArray_real_T(new double[pointNumber]);
            autoShadeData.neut_SPLs = Common.Alloc_emxArray_real_T(new double[pointNumber]);
            autoShadeData.targ_SPLs = Common.Alloc_emxArray_real_T(new double[pointNumber]);
            autoShadeData.SPLs_gains = Common.Alloc_emxArray_real_T(new double[pointNumber]);
            // Columns are resolution*10, so resolution 3 with pointNumber 50 gives a 50 x 30
            // matrix.
            autoShadeData.neut_FRs_dB = Common.Alloc_emxArray_real_T(new double[pointNumber, resolution * 10]);
            autoShadeData.FRs_dB_gains = Common.Alloc_emxArray_real_T(new double[pointNumber, resolution * 10]);

            // The caller owns this pointer and must pass it to PLOT_DATA_AUTOSHADEv1_release once
            // it has finished converting.
            IntPtr autoShadeDatav1Arr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(autoShadeData));
            System.Runtime.InteropServices.Marshal.StructureToPtr(autoShadeData, autoShadeDatav1Arr, false);
            return autoShadeDatav1Arr;
        }

        /// <summary>
        /// Converts unmanged memory of PLOT_DATA_AUTOSHADEv1 to managed format 
        /// </summary>
        /// <param name="ptr">Pointer to PLOT_DATA_AUTOSHADEv1</param>
        /// <returns>Converted plot data auto-shade</returns>
        public static Types.PlotDataAutoShadeV1 PLOT_DATA_AUTOSHADEToPlotDataAutoShade(IntPtr ptr)
        {
            Types.PlotDataAutoShadeV1 plotDataV1 = new Types.PlotDataAutoShadeV1();

            // Only the struct header is copied, and the array contents are read through its
            // pointers, so ptr must not yet have been released.
            PLOT_DATA_AUTOSHADEv1 autoShadeData = (PLOT_DATA_AUTOSHADEv1)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(PLOT_DATA_AUTOSHADEv1));

            plotDataV1.distances = Common.emxArray_real_T_toDoubleArray(autoShadeData.distances);
            plotDataV1.neut_SPLs = Common.emxArray_real_T_toDoubleArray(autoShadeData.neut_SPLs);
            plotDataV1.targ_SPLs = Common.emxArray_real_T_toDoubleArray(autoShadeData.targ_SPLs);
            plotDataV1.SPLs_gains = Common.emxArray_real_T_toDoubleArray(autoShadeData.SPLs_gains);
            // The two 2-D arrays are converted to matrices rather than flat arrays, which keeps
            // the pointNumber x resolution*10 shape.
            plotDataV1.neut_FRs_dB = Common.emxArray_real_T_toDoubleMatrix(autoShadeData.neut_FRs_dB);
            plotDataV1.FRs_dB_gains = Common.emxArray_real_T_toDoubleMatrix(autoShadeData.FRs_dB_gains);

            return plotDataV1;
        }

        public static void PLOT_DATA_AUTOSHADEv1_release(IntPtr ptr)
        {
            // The inner array pointers are read from the struct before anything is freed, because
            // freeing ptr first would lose them.
            PLOT_DATA_AUTOSHADEv1 autoShadeData = (PLOT_DATA_AUTOSHADEv1)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(PLOT_DATA_AUTOSHADEv1));
            Common.Release_emxArray(autoShadeData.distances);
            Common.Release_emxArray(autoShadeData.neut_SPLs);
            Common.Release_emxArray(autoShadeData.targ_SPLs);
            Common.Release_emxArray(autoShadeData.SPLs_gains);
            Common.Release_emxArray(autoShadeData.neut_FRs_dB);
            Common.Release_emxArray(autoShadeData.FRs_dB_gains);
            // The struct block is freed last, after every array it points to.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        }
    }
}
