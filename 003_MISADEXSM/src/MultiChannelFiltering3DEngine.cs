/*
 * Wraps two native multichannel 3D filtering routines behind two public static methods. The two
 * methods share one body and differ only in the native entry point they call. Each method turns
 * the managed systems, cluster, test-point areas, targets and modes into native buffers, and
 * preallocates the filter and plot-data output buffers from counts it derives. It then calls the
 * routine, converts both outputs back to managed objects, and releases its native buffers. The
 * static constructor initializes both native libraries before the first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.InteropServices;
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;

namespace MISADEX.SM
{
    public static class MultiChannelFiltering3DEngine
    {
        /// <summary>
        /// Called by MultiChannelFiltering3DLineArrays. Arguments are passed by position, so their
        /// order and types must match the native signature exactly. The first two pointers are
        /// output buffers that the caller allocates and sizes, and the two out doubles return
        /// timings that are copied onto the plot data.
        /// </summary>
        [DllImport("multi_channel_filtering_3d", EntryPoint = "MCF3D_KH7H")]
        static extern void MCF3D_KH7H(
        IntPtr MULTICH_FILTER_REAL,
        IntPtr b_PLOT_DATA,
        UInt16 vis_smooth,
        IntPtr b_AMBIENT_PARAM,
        IntPtr CLU,
        IntPtr b_C_SYS,
        UInt16 oct_fract,
        byte flown_stack,
        IntPtr sys_type_inds,
        IntPtr b_AREAS_TESTPOINTS,
        IntPtr audience_avoid,
        Double audience_weight,
        IntPtr b_ACOU_METRICS_SET,
        UInt16 dump_mode,
        IntPtr dump_freqs,
        IntPtr dump_values,
        Double intensity,
        UInt16 gradient_steps_N,
        byte gradient_onlyMagnitude,
        Double max_high_freq,
        Double max_high_freq_width,
        byte airabs_OnOff,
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
        out double time_direct_problem,
        out double time_inverse_problem);

        /// <summary>
        /// Has the same parameter list as MCF3D_KH7H and is called by
        /// MultiChannelFiltering3DMatrix. A change to either declaration must be matched in the
        /// call inside the corresponding method.
        /// </summary>
        [DllImport("multi_channel_filtering_3d", EntryPoint = "MCF3D_general")]
        static extern void MCF3D_general(
        IntPtr MULTICH_FILTER_REAL,
        IntPtr b_PLOT_DATA,
        UInt16 vis_smooth,
        IntPtr b_AMBIENT_PARAM,
        IntPtr CLU,
        IntPtr b_C_SYS,
        UInt16 oct_fract,
        byte flown_stack,
        IntPtr sys_type_inds,
        IntPtr b_AREAS_TESTPOINTS,
        IntPtr audience_avoid,
        Double audience_weight,
        IntPtr b_ACOU_METRICS_SET,
        UInt16 dump_mode,
        IntPtr dump_freqs,
        IntPtr dump_values,
        Double intensity,
        UInt16 gradient_steps_N,
        byte gradient_onlyMagnitude,
        Double max_high_freq,
        Double max_high_freq_width,
        byte airabs_OnOff,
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
        out double time_direct_problem,
        out double time_inverse_problem);

        /// <summary>
        /// Takes an ambient-parameter buffer plus temperature in degrees Celsius, relative humidity
        /// and pressure.
        /// </summary>
        [DllImport("calc_omni", EntryPoint = "calc_ambient_param")]
        static extern void calc_ambient_param(
        IntPtr b_AMBIENT_PARAM,
        Double t_Celsius,
        Double h_rel,
        Double p_a);

        /// <summary>
        /// Prepares the multi_channel_filtering_3d library before MCF3D_KH7H or MCF3D_general is
        /// called.
        /// </summary>
        [DllImport("multi_channel_filtering_3d", EntryPoint = "MCF3D_initialize")]
        static extern void MCF3D_initialize();

        /// <summary>
        /// Prepares the calc_omni library before its routines are called.
        /// </summary>
        [DllImport("calc_omni", EntryPoint = "calc_omni_initialize")]
        static extern void calc_omni_initialize();


        /// <summary>
        /// The runtime runs this once, before any static member of the class is first used, so both
        /// libraries are initialized before either filtering method reaches native code.
        /// </summary>
        static MultiChannelFiltering3DEngine()
        {
            MCF3D_initialize();
            calc_omni_initialize();
        }

        /// <summary>
        /// Builds every native input, runs MCF3D_KH7H and returns the converted filters together
        /// with the plot data. The caller keeps ownership of emxArrayCsys: it is passed through
        /// unchanged and is not released here. Every other buffer is allocated and released inside
        /// this call.
        /// </summary>
        public static Tuple<MultiChannelFilterReal, PlotData3D> MultiChannelFiltering3DLineArrays(
          List<LatitudeSystem> systems,
          UInt16 visualizationSmoothing,
          UInt16 resolution, // OctFrac
          double temperature,
          double humidity,
          double pressure,
          LatitudeCluster cluster,
          MechanicalArraySettings settings,
          IntPtr emxArrayCsys,
          Boolean flownStack,
          UInt16 sysTypeToProcess,
          AreaTestPoints[] areas,
          Double decayLaw,
          Int16[] audienceAvoidIgnore,
          AcousticMetricsSet metricsSet,
          double[] dump_freqs,
          double[] dump_values,
          UInt16 gradientStepsNumber,
          double distanceDifferenceThreshold,
          double heightDifferenceThreshold,
          // Params from filter params:
          FRTargetMode targetMode,
          bool airAbsorptionEnabled,
          InputLevelMode inputLevelMode,
          double inputLevelDbu,
          WeightingCurveMode weightingCurveMode,
          FiltersWeightingMode filtersWeightingMode,
          SplTargetMode splTargetMode,
          // Modle targets
          MultiChannelTarget[] mcfTargets,
          SignalShape[] signalShapes,
          DumpingMode dumpingMode,
          double intensity,
          double maxHighFreq,
          double maxHighFreqWidth,
          double splDeltaReduction,
          double decayLawThresh,
          double targetSplDelta,
          UInt16[] requiredMcfSections,
          double sampleRate,
          UInt16 tapsNumber,
          double audienceWeight,
          bool gradientOnlyMagnitude,
          string callSource,
          List<LatitudeAudienceArea> latitudeAreas)
        {
            // The cluster is marshalled into a native structure that is released with
            // CLUSTER_release after the results are read.
            IntPtr ptrCSys_trans = ClusterMarshaller.Alloc_CLUSTER(cluster);
            IntPtr ptrCSys_mapped = emxArrayCsys;
            IntPtr ptrAcousticMetricsSet = AcousticMetricsSetMarshallers.Alloc_ACOU_METRICS_SET(metricsSet); 
            IntPtr ptrAreaPoints = AreaMarshallers.Alloc_emxArray_AREAS_TESTPOINTS(areas);
            // The -1 entries of audienceAvoidIgnore also reduce the number of areas counted for
            // the plot buffer below.
            IntPtr ptrAcuFilterInds = Common.Alloc_emxArray_int16_T(audienceAvoidIgnore); 

            IntPtr ptrDumpFreqs = Common.Alloc_emxArray_real_T(dump_freqs);
            IntPtr ptrDumpValues = Common.Alloc_emxArray_real_T(dump_values);
            // The native routine takes flags as bytes, so true becomes 1 and false becomes 0.
            Byte flownStack2 = (byte)(flownStack == false ? 0 : 1);

            IntPtr ptrAmbientParam = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            // The pointer passed to the native call is the one returned here from temperature,
            // humidity and pressure. It is freed with Marshal.FreeHGlobal at the end, so the
            // helper has to return AllocHGlobal memory.
            ptrAmbientParam = AcousticEngine.CalcAmbientParameterHelper(temperature, humidity, pressure);

            Box[] boxes = new Box[systems.Count];
            // N of filters:
            int totalFiltersCount = 0;
            // Sums the sources across all systems; together with totalFiltersCount it sizes the
            // output buffers.
            int totalSourceCount = 0;
            for (int i = 0; i < systems.Count; i++)
            {
                boxes[i] = systems[i].box;
                // A system with a null or empty Iext_set adds no filters, and only the first
                // external set counts. For example, systems with first-set filt_groups_N of 4 and
                // 6 plus one with a null set give 10 filters.
                if (systems[i].Iext_set != null && systems[i].Iext_set.Length != 0)
                {
                    totalFiltersCount += systems[i].Iext_set[0].filt_groups_N;
                }

                int totalCountInSystem = 0;
                // source_N must not be null, because foreach over null throws. For example,
                // source_N {3, 2} and {4} across two systems give a total of 9 sources.
                foreach (var count in systems[i].source_N)
                {
                    totalCountInSystem += count;
                }
                totalSourceCount += totalCountInSystem;
            }

            var totalAreasCount = areas.Length;
            // Areas flagged with -1 are left out of the plot data. For example, 5 areas with flags
            // {0, -1, 0, -1, 0} leave 3 plotted areas. There must be no more -1 entries than
            // areas, or the array size below turns negative and throws.
            var audienceAvoidCount = audienceAvoidIgnore.Where(x => x == -1).Count();

            // One slot per plotted area. The slots hold each area's test-point count, which
            // Alloc_PLOT_DATA needs in order to size the per-area arrays.
            IntPtr resInds = Common.Alloc_emxArray_uint16_T(new ushort[totalAreasCount - audienceAvoidCount]);
            var resIndsArr = Common.emxArray_uint16_TtoUshortArray(resInds);
            for (int i = 0; i < totalAreasCount - audienceAvoidCount; i++)
            {
                // The slots are filled from the first N areas in array order, using the row count
                // of each area's point matrix. A count above 65535 wraps in the unchecked ushort
                // cast.
                resIndsArr[i] = (ushort)areas[i].points.GetLength(0);
            }

            // The output filter buffer is preallocated for the native routine to fill. It is sized
            // by filter count, resolution, sample rate and tap count, so these values must match
            // the arguments passed in the call.
            IntPtr ptrMCF = MultiChannelFilterRealMarshallers.Alloc_MULTICHANNEL_FILTER(totalFiltersCount, (int)resolution, sampleRate, tapsNumber);
            // The plot buffer is sized by filter count, resolution, plotted areas, total sources
            // and per-area point counts, all derived above.
            IntPtr ptrPlotData = PlotDataMarshallers.Alloc_PLOT_DATA(totalFiltersCount, resolution, totalAreasCount - audienceAvoidCount, totalSourceCount, resIndsArr);

            // Targets are split into two parallel arrays: index i of the frequencies pairs with
            // index i of the dB values. The signal shapes below are split the same way.
            IntPtr targetFreqs = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.Frequency).ToArray());
            IntPtr targetValues = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.dB).ToArray());

            // Enums cross the boundary as their numeric values, so each enum's values must equal
            // the codes that the native routine expects.
            UInt16 splTargetMode2 = (UInt16)splTargetMode;
            UInt16 filtersWeightingMode2 = (UInt16)filtersWeightingMode;
            IntPtr signalShapeFreqs = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
            IntPtr signalShapeValues = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());

            UInt16 inputLevelMode2 = (UInt16)inputLevelMode;
            UInt16 weightingCurveMode2 = (UInt16)weightingCurveMode;
            UInt16 dumpingMode2 = (UInt16)dumpingMode;

            byte gradientOnlyMagnitude2 = (byte)(gradientOnlyMagnitude ? 1 : 0);

            IntPtr ptrRequiredMcfSections = Common.Alloc_emxArray_uint16_T(requiredMcfSections);

            double time_direct_problem;
            double time_inverse_problem;

            // The remaining timing outputs are written through the two out arguments; every other
            // result lands in ptrMCF and ptrPlotData.
            MCF3D_KH7H(
                ptrMCF,
                ptrPlotData,
                visualizationSmoothing,
                ptrAmbientParam,
                ptrCSys_trans,
                ptrCSys_mapped,
                resolution,
                flownStack2,
                ptrRequiredMcfSections,
                ptrAreaPoints,
                ptrAcuFilterInds,
                audienceWeight,
                ptrAcousticMetricsSet,
                dumpingMode2,
                ptrDumpFreqs,
                ptrDumpValues,
                intensity,
                gradientStepsNumber,
                gradientOnlyMagnitude2,
                maxHighFreq,
                maxHighFreqWidth,
                airAbsorptionEnabled == true ? (byte)1 : (byte)0,
                (ushort)targetMode,
                targetFreqs,
                targetValues,
                splTargetMode2,
                decayLaw,
                splDeltaReduction,
                decayLawThresh,
                targetSplDelta,
                filtersWeightingMode2,
                signalShapeFreqs,
                signalShapeValues,
                inputLevelMode2,
                inputLevelDbu,
                weightingCurveMode2,
                sampleRate,
                tapsNumber,
                out time_direct_problem,
                out time_inverse_problem);

            // Both outputs are converted to managed objects before their native buffers are
            // released below; converting after release would read freed memory.
            MultiChannelFilterReal filters = MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTERToMultiChannelFilter(ptrMCF);
            // latitudeAreas is handed to the conversion alongside the native plot data.
            PlotData3D plotData = PlotDataMarshallers.PLOT_DATAToPlotData3D(ptrPlotData, latitudeAreas);

            // The native timings are stored on the nullable properties of the plot data, which
            // stay null until this point.
            plotData.time_direct_problem = time_direct_problem;
            plotData.time_inverse_problem = time_inverse_problem;

            var outValues = new Tuple<MultiChannelFilterReal, PlotData3D>(filters, plotData);

            Common.Release_emxArray(targetFreqs);
            Common.Release_emxArray(targetValues);
            Common.Release_emxArray(signalShapeFreqs);
            Common.Release_emxArray(signalShapeValues);

            // The output buffers are freed here, after the managed copies in outValues have been
            // built.
            PlotDataMarshallers.PLOT_DATA_release(ptrPlotData);
            MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTER_release(ptrMCF);


            ClusterMarshaller.CLUSTER_release(ptrCSys_trans);
            AcousticMetricsSetMarshallers.ACOU_METRICS_SET_release(ptrAcousticMetricsSet);
            Common.Release_emxArray(ptrAcuFilterInds);
            Common.Release_emxArray(ptrDumpFreqs);
            Common.Release_emxArray(ptrDumpValues);
            // The ambient buffer is freed with FreeHGlobal instead of through a marshaller release
            // helper.
            Marshal.FreeHGlobal(ptrAmbientParam);

            Common.Release_emxArray(resInds);
            Common.Release_emxArray(ptrRequiredMcfSections);
            AreaMarshallers.emxArray_emxArray_AREAS_TESTPOINTS_release(ptrAreaPoints);

            return outValues;
        }

        /// <summary>
        /// Identical to MultiChannelFiltering3DLineArrays in inputs, derived counts, buffer
        /// allocation, conversion and release, except that it calls MCF3D_general. Any change to
        /// one method's argument handling has to be repeated here.
        /// </summary>
        public static Tuple<MultiChannelFilterReal, PlotData3D> MultiChannelFiltering3DMatrix(
          List<LatitudeSystem> systems,
          UInt16 visualizationSmoothing,
          UInt16 resolution, // OctFrac
          double temperature,
          double humidity,
          double pressure,
          LatitudeCluster cluster,
          MechanicalArraySettings settings,
          IntPtr emxArrayCsys,
          Boolean flownStack,
          UInt16 sysTypeToProcess,
          AreaTestPoints[] areas,
          Double decayLaw,
          Int16[] audienceAvoidIgnore,
          AcousticMetricsSet metricsSet,
          double[] dump_freqs,
          double[] dump_values,
          UInt16 gradientStepsNumber,
          double distanceDifferenceThreshold,
          double heightDifferenceThreshold,
          // Params from filter params:
          FRTargetMode targetMode,
          bool airAbsorptionEnabled,
          InputLevelMode inputLevelMode,
          double inputLevelDbu,
          WeightingCurveMode weightingCurveMode,
          FiltersWeightingMode filtersWeightingMode,
          SplTargetMode splTargetMode,
          // Modle targets
          MultiChannelTarget[] mcfTargets,
          SignalShape[] signalShapes,
          DumpingMode dumpingMode,
          double intensity,
          double maxHighFreq,
          double maxHighFreqWidth,
          double splDeltaReduction,
          double decayLawThresh,
          double targetSplDelta,
          UInt16[] requiredMcfSections,
          double sampleRate,
          UInt16 tapsNumber,
          double audienceWeight,
          bool gradientOnlyMagnitude,
          string callSource,
          List<LatitudeAudienceArea> latitudeAreas)
        {
            IntPtr ptrCSys_trans = ClusterMarshaller.Alloc_CLUSTER(cluster);
            IntPtr ptrCSys_mapped = emxArrayCsys;
            IntPtr ptrAcousticMetricsSet = AcousticMetricsSetMarshallers.Alloc_ACOU_METRICS_SET(metricsSet);
            IntPtr ptrAreaPoints = AreaMarshallers.Alloc_emxArray_AREAS_TESTPOINTS(areas);
            IntPtr ptrAcuFilterInds = Common.Alloc_emxArray_int16_T(audienceAvoidIgnore);

            IntPtr ptrDumpFreqs = Common.Alloc_emxArray_real_T(dump_freqs);
            IntPtr ptrDumpValues = Common.Alloc_emxArray_real_T(dump_values);
            Byte flownStack2 = (byte)(flownStack == false ? 0 : 1);

            IntPtr ptrAmbientParam = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            ptrAmbientParam = AcousticEngine.CalcAmbientParameterHelper(temperature, humidity, pressure);

            Box[] boxes = new Box[systems.Count];
            // N of filters:
            int totalFiltersCount = 0;
            int totalSourceCount = 0;
            // Same counting as in the line-array method: first-set filter groups plus the sum of
            // source_N for each system.
            for (int i = 0; i < systems.Count; i++)
            {
                boxes[i] = systems[i].box;
                if (systems[i].Iext_set != null && systems[i].Iext_set.Length != 0)
                {
                    totalFiltersCount += systems[i].Iext_set[0].filt_groups_N;
                }
                    
                int totalCountInSystem = 0;
                foreach (var count in systems[i].source_N)
                {
                    totalCountInSystem += count;                    
                }
                totalSourceCount += totalCountInSystem;
            }

            var totalAreasCount = areas.Length;
            // The -1 flags again remove areas from the plot count, and the per-area point counts
            // are taken from the first areas in order.
            var audienceAvoidCount = audienceAvoidIgnore.Where(x => x == -1).Count();

            IntPtr resInds = Common.Alloc_emxArray_uint16_T(new ushort[totalAreasCount - audienceAvoidCount]);
            var resIndsArr = Common.emxArray_uint16_TtoUshortArray(resInds);
            for (int i = 0; i < totalAreasCount - audienceAvoidCount; i++)
            {
                resIndsArr[i] = (ushort)areas[i].points.GetLength(0);
            }

            IntPtr ptrMCF = MultiChannelFilterRealMarshallers.Alloc_MULTICHANNEL_FILTER(totalFiltersCount, (int)resolution, sampleRate, tapsNumber);
            IntPtr ptrPlotData = PlotDataMarshallers.Alloc_PLOT_DATA(totalFiltersCount, resolution, totalAreasCount - audienceAvoidCount, totalSourceCount, resIndsArr);

            IntPtr targetFreqs = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.Frequency).ToArray());
            IntPtr targetValues = Common.Alloc_emxArray_real_T(mcfTargets.Select(x => x.dB).ToArray());

            UInt16 splTargetMode2 = (UInt16)splTargetMode;
            UInt16 filtersWeightingMode2 = (UInt16)filtersWeightingMode;
            IntPtr signalShapeFreqs = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
            IntPtr signalShapeValues = Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());

            UInt16 inputLevelMode2 = (UInt16)inputLevelMode;
            UInt16 weightingCurveMode2 = (UInt16)weightingCurveMode;
            UInt16 dumpingMode2 = (UInt16)dumpingMode;

            byte gradientOnlyMagnitude2 = (byte)(gradientOnlyMagnitude ? 1 : 0);

            IntPtr ptrRequiredMcfSections = Common.Alloc_emxArray_uint16_T(requiredMcfSections);

            double time_direct_problem;
            double time_inverse_problem;

            // This native call is the only step that differs from the line-array method.
            MCF3D_general(
                ptrMCF,
                ptrPlotData,
                visualizationSmoothing,
                ptrAmbientParam,
                ptrCSys_trans,
                ptrCSys_mapped,
                resolution,
                flownStack2,
                ptrRequiredMcfSections,
                ptrAreaPoints,
                ptrAcuFilterInds,
                audienceWeight,
                ptrAcousticMetricsSet,
                dumpingMode2,
                ptrDumpFreqs,
                ptrDumpValues,
                intensity,
                gradientStepsNumber,
                gradientOnlyMagnitude2,
                maxHighFreq,
                maxHighFreqWidth,
                airAbsorptionEnabled == true ? (byte)1: (byte)0,
                (ushort)targetMode,
                targetFreqs,
                targetValues,
                splTargetMode2,
                decayLaw,
                splDeltaReduction,
                decayLawThresh,
                targetSplDelta,
                filtersWeightingMode2,
                signalShapeFreqs,
                signalShapeValues,
                inputLevelMode2,
                inputLevelDbu,
                weightingCurveMode2,
                sampleRate,
                tapsNumber,
                out time_direct_problem,
                out time_inverse_problem);

            // The results are converted before PLOT_DATA_release and MULTICHANNEL_FILTER_release
            // run below.
            MultiChannelFilterReal filters = MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTERToMultiChannelFilter(ptrMCF);
            PlotData3D plotData = PlotDataMarshallers.PLOT_DATAToPlotData3D(ptrPlotData, latitudeAreas);

            plotData.time_direct_problem = time_direct_problem;
            plotData.time_inverse_problem = time_inverse_problem;

            var outValues = new Tuple<MultiChannelFilterReal, PlotData3D>(filters, plotData);

            Common.Release_emxArray(targetFreqs);
            Common.Release_emxArray(targetValues);
            Common.Release_emxArray(signalShapeFreqs);
            Common.Release_emxArray(signalShapeValues);

            PlotDataMarshallers.PLOT_DATA_release(ptrPlotData);
            MultiChannelFilterRealMarshallers.MULTICHANNEL_FILTER_release(ptrMCF);


            ClusterMarshaller.CLUSTER_release(ptrCSys_trans);
            AcousticMetricsSetMarshallers.ACOU_METRICS_SET_release(ptrAcousticMetricsSet);
            Common.Release_emxArray(ptrAcuFilterInds);
            Common.Release_emxArray(ptrDumpFreqs);
            Common.Release_emxArray(ptrDumpValues);
            Marshal.FreeHGlobal(ptrAmbientParam);

            Common.Release_emxArray(resInds);
            Common.Release_emxArray(ptrRequiredMcfSections);
            AreaMarshallers.emxArray_emxArray_AREAS_TESTPOINTS_release(ptrAreaPoints);

            return outValues;
        }
    }
}
