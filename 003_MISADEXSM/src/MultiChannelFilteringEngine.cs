/*
 * Wraps the native multichannel_filtering library so that a MultiChannelFilter's frequency
 * responses can be turned into FIR coefficient matrices. The static constructor calls the
 * library's initialize entry point, and the runtime runs it before any static member of the class
 * is used. Because of that, initialization always comes before FirGenerator's native call.
 * FirGenerator marshals the filter to native memory and preallocates the output arrays that the
 * native routine writes into. It then copies the results back into managed arrays and frees every
 * native buffer it allocated.
 */
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM
{
    public static class MultiChannelFilteringEngine
    {
        [DllImport("multichannel_filtering", EntryPoint = "calc_multich_wrap")]
        private static extern void calc_multich_wrap(IntPtr MULTICH_FILTER, IntPtr b_PLOT_DATA, ushort vis_smooth, IntPtr b_AMBIENT_PARAM, IntPtr CLU, IntPtr b_C_SYS, ushort oct_fract, byte flown_stack, ushort n_sys_type_proc, IntPtr SEGM, IntPtr SECT, double points_res, double decay_law, IntPtr audience_avoid_ignore, double first_dist, double overshoot, IntPtr b_ACOU_METRICS_SET, double[] stretch_factor_range, double SPL_FR_slider, ushort autodelay_steps_N, IntPtr dump_freqs, IntPtr dump_values, ushort gradient_steps_N, double f_trans, double trans_width, byte airabs_OnOff, IntPtr BOX, ushort target_mode);

        [DllImport("multichannel_filtering", EntryPoint = "calc_multich_wrap_2020")]
        private static extern void calc_multich_wrap_2020(IntPtr MULTICH_FILTER, IntPtr b_PLOT_DATA, ushort vis_smooth, IntPtr b_AMBIENT_PARAM, IntPtr CLU, IntPtr b_C_SYS, ushort oct_fract, byte flown_stack, ushort sys_type_ind, IntPtr ampli_channel_inds, IntPtr SEGM, IntPtr SECT, double points_res, IntPtr audience_avoid_ignore, double first_dist, double overshoot, IntPtr b_ACOU_METRICS_SET, double[] stretch_factor_range, double SPL_FR_slider, ushort autodelay_steps_N, ushort dump_mode, IntPtr dump_freqs, IntPtr dump_values, double intensity, ushort gradient_steps_N, double f_trans, double trans_width, double max_high_freq, double max_high_freq_width, byte airabs_OnOff, IntPtr BOX, ushort FR_target_mode, IntPtr given_target_freqs, IntPtr given_target_values_dB, ushort SPL_target_mode, double decay_law, double SPL_delta_reduction, double decay_law_thresh, double target_SPL_delta, ushort filters_weighting_mode, IntPtr signal_shape_freqs, IntPtr signal_shape_values_dB, ushort inp_level_mode, double input_level_dBu, ushort weighting_curve_mode);

        [DllImport("multichannel_filtering", EntryPoint = "FRs_to_FIRs")]
        private static extern void FRs_to_FIRs(IntPtr MULTICH_FILTER, System.UInt16 SR, System.UInt16 taps_N, System.Byte include_delays_YN, System.Double tukey_win_ratio, IntPtr FIRs, IntPtr W);

        [DllImport("multichannel_filtering", EntryPoint = "calc_testpoints_dim_EP")]
        private static extern void calc_testpoints_dim_EP(IntPtr testpoints_dim, IntPtr AREAS_SEGM, double point_res, double first_dist, double[] ref_point);

        [DllImport("multichannel_filtering", EntryPoint = "multichannel_filtering_initialize")]
        private static extern void multichannel_filtering_initialize();

        #region Static Constructor

        /// <summary>
        /// The runtime runs this once per application domain before the first static member access,
        /// so multichannel_filtering_initialize precedes FRs_to_FIRs without callers doing
        /// anything.
        /// </summary>
        static MultiChannelFilteringEngine()
        {
            multichannel_filtering_initialize();
        }

        #endregion

        /// <summary>
        /// Returns a matrix with one row per row of filter.FRs and tapsNumber columns. sampleRate
        /// and tapsNumber are narrowed to ushort for the native call, so values above 65535 wrap
        /// modulo 65536; for example, 96000 is passed as 30464.
        /// </summary>
        public static double[,] FirGenerator(MultiChannelFilter filter, uint sampleRate, uint tapsNumber, bool includeDelay, double tukeyWinRation = 8)
        {
            IntPtr MULTICH_FILTER = MultiChannelFilterMarshallers.Alloc_MULTICHANNEL_FILTER(filter);
            // The native routine fills these buffers in place, so their shapes must be fixed
            // before the call: FIRs gets FRs row count by tapsNumber, and W gets a vector of
            // tapsNumber.
            IntPtr FIRs = Common.Alloc_emxArray_real_T(new double[filter.FRs.GetLength(0), tapsNumber]);
            IntPtr W = Common.Alloc_emxArray_real_T(new double[tapsNumber]);

            // The native signature takes the flag as a byte, so true maps to 1 and false to 0.
            byte yn = (byte)(includeDelay ? 1 : 0);
            FRs_to_FIRs(MULTICH_FILTER, (ushort)sampleRate, (ushort)tapsNumber, yn, tukeyWinRation, FIRs, W);

            // Results are read back into managed arrays, then the native buffers are released.
            double[,] firs = Common.emxArray_real_T_toDoubleMatrix(FIRs);
            double[] w = Common.emxArray_real_T_toDoubleArray(W);
            // The releases come after both conversions, because reading FIRs or W after
            // Release_emxArray would touch freed native memory.
            MultiChannelFilterMarshallers.MULTICHANNEL_FILTER_release(MULTICH_FILTER);
            Common.Release_emxArray(FIRs);
            Common.Release_emxArray(W);

            return firs;
        }
    }
}
