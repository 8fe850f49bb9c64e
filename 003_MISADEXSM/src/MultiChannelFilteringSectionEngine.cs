/*
 * Wraps a native multichannel filtering library in static methods that turn managed inputs into
 * native array structures through marshaller helpers, call one native routine, copy the results
 * back into managed objects and free the native buffers. The static constructor runs both native
 * initialize routines before any wrapper can run. AutoShade returns per-source gains, shading plot
 * data and an error code. MultiChannelFiltering and MultiChannelFilteringMultiSection both return
 * a filter and plot data: the first derives its test-point areas from segments, the second takes
 * areas with ready-made points. FirGenerator turns a filter's frequency responses into FIR
 * coefficient rows. Each method allocates its output buffers from input sizes before the native
 * call and converts them to managed objects before releasing them.
 */
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MISADEX.SM
{
    /// <summary>
    /// The class holds no fields. The only shared state is the native library setup done once by
    /// the static constructor, and every method blocks until its native call returns.
    /// </summary>
    public static class MultiChannelFilteringSectionEngine
    {
        #region DLL Imports

        [DllImport("multichannel_filtering_section", EntryPoint="calc_multich_wrap")]
        private static extern void calc_multich_wrap(
            IntPtr MULTICH_FILTER,
            IntPtr b_PLOT_DATA,
            ushort vis_smooth,
            IntPtr b_AMBIENT_PARAM,
            IntPtr CLU,
            IntPtr b_C_SYS,
            ushort oct_fract,
            byte flown_stack,
            ushort n_sys_type_proc,
            IntPtr SEGM,
            IntPtr SECT,
            double points_res,
            double decay_law,
            IntPtr audience_avoid_ignore,
            double first_dist,
            double overshoot,
            IntPtr b_ACOU_METRICS_SET,
            Double[] stretch_factor_range,
            double SPL_FR_slider,
            ushort autodelay_steps_N,
            IntPtr dump_freqs,
            IntPtr dump_values,
            ushort gradient_steps_N,
            double f_trans,
            double trans_width,
            byte airabs_OnOff,
            IntPtr BOX,
            ushort target_mode);

        /// <summary>
        /// Native routine for filtering over several system types. The caller preallocates
        /// MULTICH_FILTER_REAL and b_PLOT_DATA for it to fill. stretch_factor_range is a managed
        /// double array that the marshaller passes as a pointer to its first element.
        /// </summary>
        [DllImport("multichannel_filtering_section", EntryPoint = "calc_multich_wrap_multitype")]
        private static extern void calc_multich_wrap_multitype(
            IntPtr MULTICH_FILTER_REAL,
            IntPtr b_PLOT_DATA,
            ushort vis_smooth,
            IntPtr b_AMBIENT_PARAM,
            IntPtr CLU,
            IntPtr b_C_SYS,
            ushort oct_fract,
            byte flown_stack,
            IntPtr sys_type_inds,
            IntPtr ampli_channel_inds,
            IntPtr SEGM,
            IntPtr SECT,
            double points_res,
            IntPtr audience_avoid_ignore,
            double first_dist,
            double overshoot,
            IntPtr b_ACOU_METRICS_SET,
            Double[] stretch_factor_range,
            double SPL_FR_slider,
            ushort autodelay_steps_N,
            ushort dump_mode,
            IntPtr dump_freqs,
            IntPtr dump_values,
            double intensity,
            ushort gradient_steps_N,
            double f_trans,
            double trans_width,
            double max_high_freq,
            double max_high_freq_width,
            byte airabs_OnOff,
            IntPtr BOXES,
            ushort FR_target_mode,
            IntPtr given_target_freqs,
            IntPtr given_target_values_dB,
            ushort SPL_target_mode,
            double decay_law,
            double SPL_delta_reduction,
            double decay_law_thresh,
            double target_SPL_delta,
            ushort filters_weighting_mode,
            IntPtr signal_shape_freqs,
            IntPtr signal_shape_values_dB,
            ushort inp_level_mode,
            double input_level_dBu,
            ushort weighting_curve_mode,
            double sample_rate,
            ushort taps_N,
            byte include_delays_YN);

        /// <summary>
        /// Variant of the multitype routine that takes AREAS_TESTPOINTS, which are areas with
        /// explicit points, instead of segments and sections. It also drops the SPL target mode and
        /// decay parameters and adds air-absorption relaxation, the LP threshold and an avoidance
        /// flag.
        /// </summary>
        [DllImport("multichannel_filtering_section", EntryPoint = "calc_multich_wrap_extTargetSpl")]
        private static extern void calc_multich_wrap_extTargetSpl(        
            IntPtr MULTICH_FILTER_REAL,
            IntPtr b_PLOT_DATA,
            ushort vis_smooth,
            IntPtr b_AMBIENT_PARAM,
            IntPtr CLU,
            IntPtr b_C_SYS,
            ushort oct_fract,
            byte flown_stack,
            IntPtr sys_type_inds,
            IntPtr ampli_channel_inds,
            IntPtr AREAS_TESTPOINTS,
            IntPtr b_ACOU_METRICS_SET,            
            ushort dump_mode,
            IntPtr dump_freqs,
            IntPtr dump_values,
            double intensity,
            ushort gradient_steps_N,
            double f_trans,
            double trans_width,
            double max_high_freq,
            double max_high_freq_width,            
            double air_abs_relax_coeff,
            double LP_thresh_dB,
            byte avoidance_also_HF_YN,
            byte airabs_OnOff,
            IntPtr BOXES,
            ushort FR_target_mode,
            IntPtr given_target_freqs,
            IntPtr given_target_values_dB,
            ushort filters_weighting_mode,
            IntPtr signal_shape_freqs,
            IntPtr signal_shape_values_dB,
            ushort inp_level_mode,
            double input_level_dBu,
            ushort weighting_curve_mode,
            double sample_rate,
            ushort taps_N,
            byte include_delays_YN);

        /// <summary>
        /// Fills FIRs, one row of taps_N coefficients per frequency response, and W, a taps_N-long
        /// vector. SR and taps_N are 16-bit here, so callers narrow their values.
        /// </summary>
        [DllImport("multichannel_filtering_section", EntryPoint="FRs_to_FIRs")]
        private static extern void FRs_to_FIRs(
            IntPtr MULTICH_FILTER,
            ushort SR,
            ushort taps_N,
            byte include_delays_YN,
            double tukey_win_ratio,
            IntPtr FIRs,
            IntPtr W);

        /// <summary>
        /// Writes into testpoints_dim one test-point count per area in AREAS_SEGM. The count
        /// depends on the point resolution, the first distance, the overshoot and the reference
        /// point.
        /// </summary>
        [DllImport("multichannel_filtering_section", EntryPoint = "calc_testpoints_dim_multitype_EP")]
        private static extern void calc_testpoints_dim_multitype_EP(
            IntPtr testpoints_dim,
            IntPtr AREAS_SEGM,
            Double point_res,
            Double first_dist,
            Double overshoot,
            Double[] ref_point);

        /// <summary>
        /// Returns the audience test-point count as a double. AutoShade truncates it to Int32 to
        /// size its plot data.
        /// </summary>
        [DllImport("multichannel_filtering_section", EntryPoint = "calc_audience_testpoints_N_fd")]
        private static extern Double calc_audience_testpoints_N_fd(
            IntPtr b_SEGM,
            Double points_res,
            IntPtr audience_avoid_ignore,
            Double first_dist,
            Double[] ref_point);

        /// <summary>
        /// Writes one gain per source into gains and a single double into error_code. It also fills
        /// PLOT_DATA, which the caller allocates.
        /// </summary>
        [DllImport("multichannel_filtering_section", EntryPoint = "autoshade")]
        private static extern void autoshade(
            IntPtr PLOT_DATA,
            IntPtr CLU,
            byte flown_stack,
            IntPtr b_C_SYS,
            IntPtr ampli_channel_inds,
            ushort bott_sys_type_to_skip,
            IntPtr b_AMBIENT_PARAM,
            ushort oct_fract,
            byte airabs_OnOff,
            IntPtr b_SEGM,
            double first_dist,
            double points_res,
            IntPtr audience_avoid_ignore,
            IntPtr b_ACOU_METRICS_SET,
            double sep_dist,
            double targ_SPL_delta,
            double max_att_dB,
            ushort max_att_el_N,
            Double[] att_exp_range,
            ushort exp_steps_N,
            ushort mode,
            IntPtr gains,
            IntPtr error_code);

        /// <summary>
        /// Comes from the calc_omni library rather than the filtering library. It fills a
        /// preallocated ambient parameter structure from temperature in Celsius, relative humidity
        /// and air pressure.
        /// </summary>
        [DllImport("calc_omni", EntryPoint = "calc_ambient_param")]
        private static extern void calc_ambient_param(IntPtr b_AMBIENT_PARAM, Double t_Celsius, Double h_rel, Double p_a);

        [DllImport("multichannel_filtering_section", EntryPoint = "multichannel_filtering_initialize")]
        private static extern void multichannel_filtering_initialize();

        [DllImport("calc_omni", EntryPoint = "calc_omni_initialize")]
        private static extern void calc_omni_initialize();

        #endregion

        /// <summary>
        /// Cast to UInt16 and passed as the native mode argument, so these numeric values are what
        /// reach autoshade. Numbering starts at 1.
        /// </summary>
        public enum AutoShadeMode : ushort
        {
            SPLDeltaMatch = 1,
            MinimizeFRShape = 2,
            TradeOff = 3
        }

        /// <summary>
        /// Runs once, before the first use of any member of this class. If either native library
        /// cannot be loaded, the resulting exception is wrapped in a TypeInitializationException,
        /// and the class stays unusable for the rest of the process.
        /// </summary>
        static MultiChannelFilteringSectionEngine()
        {
            multichannel_filtering_initialize();
            calc_omni_initialize();
        }

        /// <summary>
        /// Runs the native autoshade routine for one cluster over the given segments. It returns
        /// the shading plot data, one gain per source (the sum of cluster.sys_N) and the native
        /// error code truncated to Int32. emxArrayCsys is borrowed from the caller and is not
        /// released here.
        /// </summary>
        public static Tuple<PlotDataAutoShadeV1, Double[], Int32> AutoShade(
            LatitudeCluster cluster, 
            Byte flownStack,
            IntPtr emxArrayCsys,
            UInt16[] ampliChannelsInds,
            AcousticSettings acousticSettings,
            UInt16 resolution,
            Segment[] segments,
            Double pointResolution,
            Int16[] audienceAvoidIgnore,
            AcousticMetricsSet metricsSet,
            Double sep_dist,
            Double targ_SPL_delta,            
            Double first_dist,
            Double max_att_dB,
            UInt16 max_att_el_N,
            Double[] att_exp_range,
            UInt16 exp_steps_N,
            AutoShadeMode mode
            )
        {
            // Marshalled copy of the cluster, released after the results have been read.
            IntPtr clu = ClusterMarshaller.Alloc_CLUSTER(cluster);
            // The coordinate-system array belongs to the caller, so it is passed through and not
            // freed in this method.
            IntPtr b_c_sys = emxArrayCsys;
            IntPtr ampli_channel_inds = Common.Alloc_emxArray_uint16_T(ampliChannelsInds);
            // Every call passes 0 as the bottom system type to skip, and no parameter of this
            // method changes it.
            UInt16 bott_sys_type_to_skip = 0;
            IntPtr audience_avoid_ignore = Common.Alloc_emxArray_int16_T(audienceAvoidIgnore);
            IntPtr b_acou_metrics_set = AcousticMetricsSetMarshallers.Alloc_ACOU_METRICS_SET(metricsSet);
            IntPtr b_SEGM = SectionMarshallers.Alloc_emxArray_SEGM(segments);

            // Gain buffer length is the total source count across all cluster systems. For
            // example, sys_N = {4, 6} gives 10 gains.
            Int32 sourcesLength = 0;
            foreach (UInt16 i in cluster.sys_N)
                sourcesLength += i;

            // Converts the bool to the 0/1 byte the native boolean parameters use.
            Byte b_air_absorption = (acousticSettings.AirAbsorption == true) ? (byte)1 : (byte)0;

            // Zero-filled buffer of sourcesLength doubles for autoshade to write the gains into.
            IntPtr DLL_gains = Common.Alloc_emxArray_real_T(new double[sourcesLength]);

            // Unmanaged slot sized for one double, since the native error_code parameter is a
            // double. It is read back with Marshal.Copy after the call.
            IntPtr DLL_error_code = Marshal.AllocHGlobal(sizeof(double));

            // Reference point at the cluster's x and y with z set to 0. It is used here only to
            // count test points.
            double[] ref_point = new double[] { cluster.pos[0], cluster.pos[1], 0 };

            // Plot data has to be sized before autoshade runs, so the test-point count is asked of
            // the native side first, with the same segments, resolution, avoid/ignore flags and
            // first distance. The double count is truncated toward zero, so 123.0 becomes 123.
            IntPtr plot_data = PlotDataAutoShadeMarshaller.Alloc_PLOT_DATA_AUTOSHADEv1((Int32)calc_audience_testpoints_N_fd(b_SEGM, pointResolution, audience_avoid_ignore, first_dist, ref_point), resolution);

            Double temperature = acousticSettings.Temperature;
            Double humidity = acousticSettings.Humidity;
            Double airPressure = acousticSettings.Pressure;
            
            IntPtr ambient = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            // Fills the ambient structure in place from temperature, humidity and pressure.
            // autoshade reads it along with the air-absorption flag.
            calc_ambient_param(ambient, temperature, humidity, airPressure);
            AmbientParametersMarshallers.ptrTo_AMBIENT_PARAM(ambient);            
            
            autoshade(plot_data, clu, flownStack, b_c_sys, ampli_channel_inds, bott_sys_type_to_skip, ambient, resolution, b_air_absorption, b_SEGM, first_dist, pointResolution, audience_avoid_ignore, b_acou_metrics_set, sep_dist, targ_SPL_delta, max_att_dB, max_att_el_N, att_exp_range, exp_steps_N, (UInt16)mode, DLL_gains, DLL_error_code);

            // Plot data and gains are copied into managed objects here, before the release calls
            // below free the native buffers they are read from.
            var DLL_plot_data_autoshade = PlotDataAutoShadeMarshaller.PLOT_DATA_AUTOSHADEToPlotDataAutoShade(plot_data);
            Double[] gains = Common.emxArray_real_T_toDoubleArray(DLL_gains);
            Double[] DLL_error_code_arr = new Double[1];
            Double errorCode = 0;

            // Copies the single double the native side wrote into a managed array and then into
            // errorCode.
            Marshal.Copy(DLL_error_code, DLL_error_code_arr, 0, 1);
            errorCode = DLL_error_code_arr[0];

            //release all
            ClusterMarshaller.CLUSTER_release(clu);
            Common.Release_emxArray(ampli_channel_inds);
            Common.Release_emxArray(audience_avoid_ignore);
            AcousticMetricsSetMarshallers.ACOU_METRICS_SET_release(b_acou_metrics_set);
            SectionMarshallers.emxArray_SEGM_release(b_SEGM);            
            Common.Release_emxArray(DLL_gains);            
            Marshal.FreeHGlobal(DLL_error_code);            
            // Plot data is released only after the conversion above has copied it.
            PlotDataAutoShadeMarshaller.PLOT_DATA_AUTOSHADEv1_release(plot_data);
            Marshal.FreeHGlobal(ambient);

            // The error code is cast from double to Int32, which truncates any fraction, so 2.0
            // becomes 2.
            return new Tuple<PlotDataAutoShadeV1, Double[], Int32>(DLL_plot_data_autoshade, gains, (Int32)errorCode);
        }

        /// <summary>
        /// Runs multitype filtering over segments. Sections are built in managed code from the
        /// segments, and test-point counts come from the native side for every segment not flagged
        /// -1. Output buffers are sized from the systems' filter groups and source counts, and the
        /// method returns the converted filter and plot data. emxArrayCsys belongs to the caller
        /// and is not freed.
        /// </summary>
        public static Tuple<MultiChannelFilterReal, PlotData> MultiChannelFiltering(
            /*PARAM*/ List<LatitudeSystem> systems,
            UInt16 visualizationSmoothing,
            UInt16 resolution,
            Double temperature,
            Double humidity,
            Double pressure,
            LatitudeCluster cluster,
            MechanicalArraySettings settings,
            IntPtr emxArrayCsys, //cluster Csys
            Boolean flownStack,
            UInt16 sysTypeToProcess,
            Segment[] segments,
            Double pointsResolution,
            Double decayLaw,
            Int16[] audienceAvoidIgnore,
            Double firstDistance,
            Double overShoot,
            AcousticMetricsSet metricsSet,
            Double[] stretchFactorRange,
            Double splFrSlider,
            UInt16 autoDelayStepNumber,
            Double[] dump_freqs,
            Double[] dump_values,
            UInt16 gradientStepsNumber,
            Double frequencyTransition,
            Double transitionWidth,
            Double distanceDifferenceThreshold,
            Double heightDifferenceThreshold,
            FRTargetMode targetMode,
            Boolean airAbsorptionEnabled,
            InputLevelMode inputLevelMode,
            Double inputLevelDbu,
            WeightingCurveMode weightingCurveMode,
            FiltersWeightingMode filtersWeightingMode,
            SplTargetMode splTargetMode,
            MultiChannelTarget[] mcfTargets,
            SignalShape[] signalShapes,
            UInt16[] ampliChannelsInds,
            DumpingMode dumpingMode,
            Double intensity,
            Double maxHighFreq,
            Double maxHighFreqWidth,
            Double splDeltaReduction,
            Double decayLawThresh,
            Double targetSplDelta,
            UInt16[] requiredMcfSections,
            Double sampleRate,
            UInt16 tapsNumber,
            Byte includeDelays,
            String callSource
            )
        {
            //REV.02, does not change
            IntPtr clu = ClusterMarshaller.Alloc_CLUSTER(cluster);
            // Borrowed coordinate-system array, passed as is and not released in this method.
            IntPtr b_c_sys = emxArrayCsys;
            IntPtr b_acou_metrics_set = AcousticMetricsSetMarshallers.Alloc_ACOU_METRICS_SET(metricsSet);
            IntPtr b_SEGM = SectionMarshallers.Alloc_emxArray_SEGM(segments);
            IntPtr audience_avoid_ignore = Common.Alloc_emxArray_int16_T(audienceAvoidIgnore);
            IntPtr dump_freqs_ptr = Common.Alloc_emxArray_real_T(dump_freqs);
            IntPtr dump_vals_ptr = Common.Alloc_emxArray_real_T(dump_values);
            // Converts the flown-stack bool to the 0/1 byte the native routine expects.
            Byte b_flownStack = (flownStack == false) ? (byte)0 : (byte)1;
            IntPtr ambient = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            // The ambient pointer used from here on is the one returned by
            // CalcAmbientParameterHelper. That pointer is freed with FreeHGlobal once the results
            // are copied.
            ambient = AcousticEngine.CalcAmbientParameterHelper(temperature, humidity, pressure);
            // Reference point at the main bar's x and y with z set to 0. It is shared by the
            // section builder and the test-point dimension call, so both work from the same
            // origin.
            Double[] ref_point = new double[] { settings.main_bar_coord[0], settings.main_bar_coord[1], 0 };
            // LineArrayEngine.SectionBuilder derives sections from all segments using the
            // reference point and the two difference thresholds. The result is marshalled and
            // passed as SECT.
            IntPtr b_AREAS_SEGM = SectionMarshallers.Alloc_emxArray_SECT(LineArrayEngine.SectionBuilder(segments, ref_point, distanceDifferenceThreshold, heightDifferenceThreshold));

            //REV.03, uses systems
            Box[] boxes = new Box[systems.Count];
            // Totals that size the native filter and plot data: total filter groups and total
            // source points across all systems.
            Int32 totalIextNumber = 0;
            Int32 totalPointsNumber = 0;
            // Only the first Iext_set entry of each system counts toward filter groups, and
            // systems with a null or empty Iext_set add nothing. For example, filt_groups_N values
            // 3 and 5 with source_N {2, 2} and {4} give 8 groups and 8 points.
            for (Int32 i = 0; i < systems.Count; i++)
            {
                //get boxes collection
                boxes[i] = systems[i].box;

                //get iext collection size
                if (systems[i].Iext_set != null && systems[i].Iext_set.Length > 0)
                    totalIextNumber += (Int32)systems[i].Iext_set[0].filt_groups_N;

                //get points number size
                Int32 numOfActualSources = 0;
                // Sums this system's per-element source counts into an Int32, so UInt16 values
                // cannot overflow for realistic system counts.
                foreach (UInt16 n in systems[i].source_N)
                    numOfActualSources += n;

                totalPointsNumber += numOfActualSources;
            }

            //ALLOCATE DATA
            IntPtr b_sys_box = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);            

            //REV.07, 2022-11-30
            Int32 peakIgnoreCount = audienceAvoidIgnore.Where(x => x == -1).Count();
            UInt16 b_resolution = resolution;
            // Segments flagged -1 in audienceAvoidIgnore are left out of test-point counting. For
            // example, flags {0, -1, 1, 0, -1} over five segments keep three. audienceAvoidIgnore
            // needs at least segments.Length entries, or the indexing below throws.
            Segment[] toBePeakCalced = new Segment[segments.Length - peakIgnoreCount];
            Int32 peakIndex = 0;
            for(Int32 i = 0; i < segments.Length; i++)
            {
                // Only -1 excludes a segment; every other flag value keeps it, in its original
                // order.
                if(audienceAvoidIgnore[i] != -1)
                {
                    toBePeakCalced[peakIndex] = segments[i];
                    peakIndex++;
                }
            }
            // The kept segments are copied into an N×1 two-dimensional array, the shape marshalled
            // here for the dimension call. b_SEGM is marshalled from the flat array instead.
            Segment[,] bulk = new Segment[toBePeakCalced.Length, 1];
            for(Int32 i = 0; i < toBePeakCalced.Length; i++)
            {
                bulk[i, 0] = toBePeakCalced[i];
            }
            
            // Zero-filled buffer with one slot per kept segment. calc_testpoints_dim_multitype_EP
            // writes each area's test-point count into it.
            IntPtr b_hull = Common.Alloc_emxArray_uint16_T(new UInt16[segments.Length - peakIgnoreCount]);

            IntPtr peakBulk = SectionMarshallers.Alloc_emxArray_SEGM(bulk);
            // Counts test points per kept segment with the same resolution, first distance,
            // overshoot and reference point that the main call receives.
            calc_testpoints_dim_multitype_EP(b_hull, peakBulk, pointsResolution, firstDistance, overShoot, ref_point);
            // Managed copy of the per-area counts, used only to size the plot data below.
            UInt16[] DLL_testpoints_dim = Common.emxArray_uint16_TtoUshortArray(b_hull);
            //======

            //REV.02, checks square with systems
            IntPtr multichannels_filter = MultiChannelFilterRealMarshallers.Alloc_MULTICHANNEL_FILTER(totalIextNumber, (Int32)b_resolution, sampleRate, tapsNumber);
            // Plot data is sized by filter groups, frequency resolution, kept-segment count, total
            // source points and per-area test-point counts. The kept-segment count equals the
            // length of DLL_testpoints_dim.
            IntPtr plot_data = PlotDataMarshallers.Alloc_PLOT_DATA(totalIextNumber, b_resolution, segments.Length - peakIgnoreCount, totalPointsNumber, DLL_testpoints_dim); //REV.19 2023-01-09

            //REV.02, checks square with systems
            IntPtr DLL_dspec_sys_type_inds = Common.Alloc_emxArray_uint16_T(ampliChannelsInds);
            // Targets are split into parallel frequency and dB arrays taken in the same order, so
            // entry k of each describes the same target point.
            IntPtr DLL_given_target_freqs = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.Frequency).ToArray());
            IntPtr DLL_given_target_values_dB = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.dB).ToArray());
            // The managed enums are cast to UInt16 because the native routine takes modes as
            // 16-bit integers.
            UInt16 SPL_target_mode = (UInt16)splTargetMode;
            UInt16 filters_weighting_mode = (UInt16)filtersWeightingMode;
            // Signal shapes are split the same way into parallel frequency and dB arrays.
            IntPtr DLL_signal_shape_freqs = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
            IntPtr DLL_signal_shape_values_dB = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());
            UInt16 inp_level_mode = (UInt16)inputLevelMode;
            Double input_level_dBu = inputLevelDbu;
            UInt16 weighting_curve_mode = (UInt16)weightingCurveMode;
            UInt16 dumping_mode = (UInt16)dumpingMode;
            Double b_intensity = intensity;
            Double b_max_high_freq = maxHighFreq;
            Double b_max_high_freq_width = maxHighFreqWidth;
            Double spl_delta_reduction = splDeltaReduction;
            Double decay_law_thresh = decayLawThresh;
            Double target_SPL_delta = targetSplDelta;
            Double sample_rate = sampleRate;
            UInt16 b_taps_n = tapsNumber;
            Byte b_include_delays = includeDelays;

            //REV.03 requiredMCFSection calculated upstream
            IntPtr b_required_MCF_sections = Common.Alloc_emxArray_uint16_T(requiredMcfSections);

            // The required MCF sections fill the native sys_type_inds slot, and ampliChannelsInds
            // fills ampli_channel_inds. b_SEGM holds every segment together with its avoid/ignore
            // flags, while b_AREAS_SEGM carries the built sections.
            calc_multich_wrap_multitype(
                multichannels_filter,
                plot_data,
                visualizationSmoothing,
                ambient,
                clu,
                b_c_sys,
                b_resolution,
                b_flownStack,
                b_required_MCF_sections,
                DLL_dspec_sys_type_inds,
                b_SEGM,
                b_AREAS_SEGM,
                pointsResolution,
                audience_avoid_ignore,
                firstDistance,
                overShoot,
                b_acou_metrics_set,
                stretchFactorRange,
                splFrSlider,
                autoDelayStepNumber,
                dumping_mode,
                dump_freqs_ptr,
                dump_vals_ptr,
                b_intensity,
                gradientStepsNumber,
                frequencyTransition,
                transitionWidth,
                b_max_high_freq,
                b_max_high_freq_width,
                (byte)((airAbsorptionEnabled) ? 1 : 0),
                b_sys_box,
                (UInt16)targetMode,
                DLL_given_target_freqs,
                DLL_given_target_values_dB,
                SPL_target_mode,
                decayLaw,
                spl_delta_reduction,
                decay_law_thresh,
                target_SPL_delta,
                filters_weighting_mode,
                DLL_signal_shape_freqs,
                DLL_signal_shape_values_dB,
                inp_level_mode,
                input_level_dBu,
                weighting_curve_mode,
                sample_rate,
                b_taps_n,
                b_include_delays
                );

            //Dispose
            Common.Release_emxArray(DLL_dspec_sys_type_inds);
            // Target and signal-shape arrays are inputs only, so they can be freed as soon as the
            // call returns.
            Common.Release_emxArray(DLL_given_target_freqs);
            Common.Release_emxArray(DLL_given_target_values_dB);
            Common.Release_emxArray(DLL_signal_shape_freqs);
            Common.Release_emxArray(DLL_signal_shape_values_dB);

            // Filter and plot data are converted to managed objects before their native buffers
            // are released further down.
            MultiChannelFilterReal output_filter = MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTERToMultiChannelFilter(multichannels_filter);
            PlotData output_plot_data = PlotDataMarshallers.PLOT_DATAToPlotData(plot_data);

            var output = new Tuple<MultiChannelFilterReal, PlotData>(output_filter, output_plot_data);

            // Frees the remaining input arrays, which have no further use after the call.
            Common.Release_emxArray(audience_avoid_ignore);
            Common.Release_emxArray(dump_freqs_ptr);
            Common.Release_emxArray(dump_vals_ptr);            
            
            //REV.23 dispose SEGM and L pointers
            SectionMarshallers.emxArray_SEGM_release(b_SEGM);
            // Both output buffers are released only now that output holds managed copies.
            PlotDataMarshallers.PLOT_DATA_release(plot_data);
            MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTER_release(multichannels_filter);
            ClusterMarshaller.CLUSTER_release(clu);
            AcousticMetricsSetMarshallers.ACOU_METRICS_SET_release(b_acou_metrics_set);
            Marshal.FreeHGlobal(ambient);
            // Frees the built sections, the test-point count buffer and the N×1 segment bulk used
            // for counting.
            SectionMarshallers.emxArray_SECT_release(b_AREAS_SEGM);
            Common.Release_emxArray(b_hull); //REV.19 2023-01-09
            SectionMarshallers.emxArray_SEGM_release(peakBulk);
            //=======

            return output;            
        }

        /// <summary>
        /// Multitype filtering over areas that already carry their test points, through the
        /// extTargetSpl native routine. Each area's test-point count is the row count of its points
        /// array, so no section building or native counting is needed. Filter and plot data are
        /// sized the same way as in MultiChannelFiltering. emxArrayCsys is borrowed from the
        /// caller.
        /// </summary>
        public static Tuple<MultiChannelFilterReal, PlotData> MultiChannelFilteringMultiSection(
            /*PARAM*/
            List<LatitudeSystem> systems,
            UInt16 visualizationSmoothing,
            UInt16 resolution,            
            Double temperature,
            Double humidity,
            Double pressure,            
            LatitudeCluster cluster,
            MechanicalArraySettings settings,
            IntPtr emxArrayCsys, //cluster Csys
            Boolean flownStack,
            UInt16 sysTypeToProcess,
            AreaTestPointsSPL[] areas,
            AcousticMetricsSet metricsSet,
            Double[] dump_freqs,
            Double[] dump_values,
            UInt16 gradientStepsNumber,
            Double frequencyTransition,
            Double transitionWidth,
            FRTargetMode targetMode,
            Boolean airAbsorptionEnabled,
            InputLevelMode inputLevelMode,
            Double inputLevelDbu,
            WeightingCurveMode weightingCurveMode,
            FiltersWeightingMode filtersWeightingMode,
            MultiChannelTarget[] mcfTargets,
            SignalShape[] signalShapes,
            UInt16[] ampliChannelsInds,
            DumpingMode dumpingMode,
            Double intensity,
            Double maxHighFreq,
            Double maxHighFreqWidth,
            UInt16[] requiredMcfSections,
            Double sampleRate,
            UInt16 tapsNumber,
            Byte includeDelays,
            Double airAbsRelaxCoeff,
            Double lpThreshDb,
            Byte avoidanceAlsoHf,
            //REV.13
            String callSource
            )
        {
            // Marshalled cluster, released after the outputs are converted.
            IntPtr clu = ClusterMarshaller.Alloc_CLUSTER(cluster);
            IntPtr b_c_sys = emxArrayCsys;
            IntPtr b_acou_metrics_set = AcousticMetricsSetMarshallers.Alloc_ACOU_METRICS_SET(metricsSet);
            IntPtr dump_freqs_ptr = Common.Alloc_emxArray_real_T(dump_freqs);
            IntPtr dump_vals_ptr = Common.Alloc_emxArray_real_T(dump_values);
            Byte b_flownStack = (flownStack == false) ? (byte)0 : (byte)1;
            IntPtr ambient = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            // The ambient pointer used and later freed is the one returned by
            // CalcAmbientParameterHelper from temperature, humidity and pressure.
            ambient = AcousticEngine.CalcAmbientParameterHelper(temperature, humidity, pressure);
            
            Box[] boxes = new Box[systems.Count];
            Int32 totalIextNumber = 0;
            Int32 totalPointsNumber = 0;
            // Same totals as in MultiChannelFiltering: only the first Iext_set entry's
            // filt_groups_N counts per system, and points are the summed source_N values.
            for (Int32 i = 0; i < systems.Count; i++)
            {
                //get boxes collection
                boxes[i] = systems[i].box;
                
                //get iext collection size
                if (systems[i].Iext_set != null && systems[i].Iext_set.Length > 0) //REV.02
                    totalIextNumber += (Int32)systems[i].Iext_set[0].filt_groups_N;

                //get points number size
                Int32 numOfActualSources = 0;
                foreach (UInt16 n in systems[i].source_N)
                    numOfActualSources += n;

                totalPointsNumber += numOfActualSources;
            }

            //ALLOCATE DATA
            IntPtr b_sys_box = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            UInt16 b_resolution = resolution;

            // Marshals the areas with their points as the AREAS_TESTPOINTS input.
            IntPtr b_AREAS = AreaMarshallers.Alloc_emxArray_AREAS_TESTPOINTS_SPL(areas);
            // Zero-filled buffer of one slot per area. It is only read back into a managed array
            // and then released.
            IntPtr b_testpoints_dim = Common.Alloc_emxArray_uint16_T(new UInt16[areas.Length]); //always 1xN
            // Managed array of areas.Length entries, overwritten below with the real counts.
            UInt16[] DLL_testpoints_dim = Common.emxArray_uint16_TtoUshortArray(b_testpoints_dim);
            
            for (Int32 i = 0; i < areas.Length; i++)
            {
                // An area's point count is the first dimension of its points array. For example, a
                // 250×3 points array gives 250.
                DLL_testpoints_dim[i] = (UInt16)areas[i].points.GetLength(0);
            }
            
            // Filter buffer sized by total filter groups, resolution, sample rate and tap count,
            // for the native routine to fill.
            IntPtr multichannels_filter = MultiChannelFilterRealMarshallers.Alloc_MULTICHANNEL_FILTER(totalIextNumber, (Int32)b_resolution, sampleRate, tapsNumber);            
            // The plot data area count is areas.Length, matching the per-area counts just
            // computed.
            IntPtr plot_data = PlotDataMarshallers.Alloc_PLOT_DATA(totalIextNumber, b_resolution, areas.Length, totalPointsNumber, DLL_testpoints_dim);

            IntPtr DLL_dspec_sys_type_inds = Common.Alloc_emxArray_uint16_T(ampliChannelsInds);
            IntPtr DLL_given_target_freqs = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.Frequency).ToArray());
            IntPtr DLL_given_target_values_dB = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.dB).ToArray());
            UInt16 filters_weighting_mode = (UInt16)filtersWeightingMode;
            IntPtr DLL_signal_shape_freqs = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
            IntPtr DLL_signal_shape_values_dB = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());
            UInt16 inp_level_mode = (UInt16)inputLevelMode;
            Double input_level_dBu = inputLevelDbu;
            UInt16 weighting_curve_mode = (UInt16)weightingCurveMode;
            UInt16 dumping_mode = (UInt16)dumpingMode;
            Double b_intensity = intensity;
            Double b_max_high_freq = maxHighFreq;
            Double b_max_high_freq_width = maxHighFreqWidth;
            Double sample_rate = sampleRate;
            UInt16 b_taps_n = tapsNumber;
            Byte b_include_delays = includeDelays;
            IntPtr b_required_MCF_sections = Common.Alloc_emxArray_uint16_T(requiredMcfSections);

            // Unlike MultiChannelFiltering, this call sends no segments, sections, SPL target mode
            // or decay parameters. It adds the air-absorption relaxation coefficient, the LP
            // threshold and the avoidance-also-HF flag.
            calc_multich_wrap_extTargetSpl(
                multichannels_filter,
                plot_data,
                visualizationSmoothing,
                ambient,
                clu,
                b_c_sys,
                b_resolution,
                b_flownStack,
                b_required_MCF_sections,
                DLL_dspec_sys_type_inds,
                b_AREAS,
                b_acou_metrics_set,
                dumping_mode,
                dump_freqs_ptr,
                dump_vals_ptr,
                b_intensity,
                gradientStepsNumber,
                frequencyTransition,
                transitionWidth,
                b_max_high_freq,
                b_max_high_freq_width,
                airAbsRelaxCoeff,
                lpThreshDb,
                avoidanceAlsoHf,
                (byte)((airAbsorptionEnabled) ? 1 : 0),
                b_sys_box,
                (UInt16)targetMode,
                DLL_given_target_freqs,
                DLL_given_target_values_dB,
                filters_weighting_mode,
                DLL_signal_shape_freqs,
                DLL_signal_shape_values_dB,
                inp_level_mode,
                input_level_dBu,
                weighting_curve_mode,
                sample_rate,
                b_taps_n,
                b_include_delays
                );

            //Dispose
            Common.Release_emxArray(DLL_dspec_sys_type_inds);
            // Input-only target and signal-shape arrays are freed right after the call.
            Common.Release_emxArray(DLL_given_target_freqs);
            Common.Release_emxArray(DLL_given_target_values_dB);
            Common.Release_emxArray(DLL_signal_shape_freqs);
            Common.Release_emxArray(DLL_signal_shape_values_dB);

            // Outputs are copied into managed objects before PLOT_DATA_release and
            // MULTICHANNEL_FILTER_release run below.
            MultiChannelFilterReal output_filter = MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTERToMultiChannelFilter(multichannels_filter);
            PlotData output_plot_data = PlotDataMarshallers.PLOT_DATAToPlotData(plot_data);
            
            var output = new Tuple<MultiChannelFilterReal, PlotData>(output_filter, output_plot_data);

            // Native outputs and inputs are freed once output holds the managed results.
            PlotDataMarshallers.PLOT_DATA_release(plot_data);
            MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTER_release(multichannels_filter);            
            ClusterMarshaller.CLUSTER_release(clu);
            AreaMarshallers.emxArray_emxArray_AREAS_TESTPOINTS_SPL_release(b_AREAS);
            Common.Release_emxArray(dump_freqs_ptr);
            Common.Release_emxArray(dump_vals_ptr);
            Marshal.FreeHGlobal(ambient);
            // Frees the count buffer. Only its managed copy was used for sizing.
            Common.Release_emxArray(b_testpoints_dim);

            return output;
        }
        
        /// <summary>
        /// Converts each frequency response in filter.FRs into a FIR of tapsNumber coefficients and
        /// returns them as a matrix with one row per response. tukeyWinRation is forwarded
        /// unchanged to the native routine and defaults to 8.
        /// </summary>
        public static Double[,] FirGenerator( 
            MultiChannelFilterReal filter,
            UInt32 sampleRate,
            UInt32 tapsNumber,
            Boolean includeDelay,
            double tukeyWinRation = 8)
        {
            // Native copy of the filter, released after the FIRs are read.
            IntPtr MULTICH_FILTER = MultiChannelFilterRealMarshallers.Alloc_MULTICHANNEL_FILTER(filter);
            // Zero matrix of FRs rows by tapsNumber columns for the native routine to fill.
            IntPtr FIRs = Common.Alloc_emxArray_real_T(new double[filter.FRs.GetLength(0), tapsNumber]); //REV.25 2024-10-04 overload issue
            // Tap-length vector that the native routine fills alongside the FIRs.
            IntPtr W = Common.Alloc_emxArray_real_T(new double[tapsNumber]); //REV.25 2024-10-04 overload issue            

            // Converts the flag to a 0/1 byte. In the call, sampleRate and tapsNumber are narrowed
            // to UInt16, so values up to 65535, such as 48000 Hz and 1024 taps, pass unchanged.
            byte includeDelays = (includeDelay == false) ? (byte)0 : (byte)1; 

            //REV.25 2024-10-04
            FRs_to_FIRs(MULTICH_FILTER, (UInt16)sampleRate, (UInt16)tapsNumber, includeDelays, tukeyWinRation, FIRs, W);

            // Copies the FIR matrix into managed memory before the native buffers are released
            // below.
            Double[,] output = Common.emxArray_real_T_toDoubleMatrix(FIRs); //dot matrix
            Common.emxArray_real_T_toDoubleArray(W);
            // The native filter copy and both output arrays are freed only after the conversion.
            MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTER_release(MULTICH_FILTER);
            Common.Release_emxArray(FIRs);
            Common.Release_emxArray(W);

            return output;
        }
    }
}
