/*
 * Bridges the managed speaker and cluster model to the native calc_omni library. It marshals
 * systems, clusters, filters and points into native emx structures, calls the library, and copies
 * the results back into managed arrays. Preparation methods build the user-EQ filter sets and
 * convert balloon data into a C_SYS. The map, frequency-response and scaling methods then take
 * that C_SYS as emxArrayCsys_ptr and refuse a zero pointer. Each calculation allocates its own
 * native buffers and computes ambient parameters before the engine call that reads them. Band data
 * use resolution * 10 bins, and quick-map levels are summed energetically.
 */
using MISADEX.CR.CPL;
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using MISADEX.SM.Types.Dtos;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace MISADEX.SM
{
    /// <summary>
    /// Holds no state but the logger and the cached all-pass filter. The C_SYS array passed in as
    /// emxArrayCsys_ptr is handed to the library as it is and is never released here, so its
    /// lifetime stays with the caller.
    /// </summary>
    public static class AcousticEngine
    {
        /// <summary>
        /// Must run before any other calc_omni entry point. The static constructor calls it once,
        /// so the first use of any member of this class readies the library.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_omni_initialize")]
        static extern void calc_omni_initialize();

        private static Logger Log;
        /// <summary>
        /// Runs once, before the first member of the class is used. If the native library cannot be
        /// loaded or its initialise call throws, the type initialiser fails and every later use of
        /// the class throws TypeInitializationException.
        /// </summary>
        static AcousticEngine()
        {
            calc_omni_initialize();
            Log = NLog.LogManager.GetCurrentClassLogger();
        }

        #region dll imports
        /// <summary>
        /// Fills CLU_MAP from the clusters in CLU, the C_SYS data, the multichannel filters, the
        /// ambient parameters and the two user-EQ sets. airabs_OnOff is 1 or 0, and tot_time
        /// receives four timing values that CalcClusterMap logs at trace level.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_cluster_maps_EP")]
        static extern void calc_cluster_maps_EP(
            IntPtr CLU_MAP,
            IntPtr CLU,
            IntPtr MULTICH_FILT,
            IntPtr b_C_SYS,
            IntPtr b_AMBIENT_PARAM,
            byte airabs_OnOff,
            IntPtr clu_inp_filt_FRs,
            IntPtr clu_elements_filt_FRs,
            IntPtr error_code,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 4)] double[] tot_time
        );

        /// <summary>
        /// Combines the cluster maps in CLU_MAP into TOT_MAP_AMP2, a points × bins float matrix.
        /// On_Off holds one flag per cluster; f_trans and trans_width come from the FTrans and
        /// TransWidth settings.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_tot_map")]
        static extern void calc_tot_map
        (
            IntPtr TOT_MAP_AMP2,
            IntPtr CLU_MAP,
            IntPtr On_Off,
            double f_trans,
            double trans_width
        );

        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_map_band_dB")]
        static extern void calc_map_band_dB
        (
            IntPtr MAP_BAND_dB, IntPtr TOT_MAP_AMP2,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 2)] double[] band
        );

        /// <summary>
        /// Fills a buffer from Alloc_AMBIENT_PARAM with temperature, relative humidity and
        /// pressure. Every engine call here that takes b_AMBIENT_PARAM is preceded by this call on
        /// the same buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_ambient_param")]
        static extern void calc_ambient_param(IntPtr b_AMBIENT_PARAM, double t_Celsius, double h_rel, double p_a);

        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_map_band_dB_realSPL")]
        static extern void calc_map_band_dB_realSPL(IntPtr MAP_BAND_dB, IntPtr headrooms_dB, IntPtr headrooms_whos, IntPtr TOT_MAP_AMP2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 2)] double[] vis_band, ushort signal_type, ushort inp_level_mode, ushort vis_level_mode, IntPtr input_level_dBu, IntPtr CLU, IntPtr b_C_SYS, IntPtr MULTICH_FILT, IntPtr sweep_mode_add_dB, IntPtr error_code);
        /// <summary>
        /// Same entry point as the declaration above, with the longer parameter list used by the
        /// level calls here. input_level_dBu and sweep_mode_add_dB each point to a single double
        /// that callers can read back after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_map_band_dB_realSPL")]
        static extern void calc_map_band_dB_realSPL(IntPtr MAP_BAND_dB, IntPtr headrooms_dB, IntPtr headrooms_whos, IntPtr TOT_MAP_AMP2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 2)] double[] vis_band, IntPtr signal_shape_freqs, IntPtr signal_shape_values_dB, ushort inp_level_mode, ushort vis_level_mode, IntPtr input_level_dBu, IntPtr CLU, IntPtr b_C_SYS, IntPtr MULTICH_FILT, ushort weighting_curve_mode, IntPtr given_weighting_freqs, IntPtr given_weighting_values_dB, IntPtr b_CLU_INP_FILT, IntPtr b_CLU_ELEMENTS_FILT, IntPtr weighted_MAP_BAND_dB, IntPtr sweep_mode_add_dB, IntPtr error_code);
        /// <summary>
        /// Returns the total source count over the clusters. Callers use it to size headrooms_dB as
        /// N doubles and headrooms_whos as a 4 × N ushort matrix.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_tot_sou_N")]
        static extern ushort calc_tot_sou_N(IntPtr CLU, IntPtr CSYS);

        /// <summary>
        /// Writes one value per entry of the system's source array into ball_N, using the presets
        /// in Gpreset_inds. Callers size that buffer to system.source.Length and feed the values,
        /// cast to ushort, into the DIM source array.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_ball_N")]
        static extern ushort calc_ball_N(IntPtr b_SYS, IntPtr Gpreset_inds, IntPtr ball_N);

        /// <summary>
        /// Receives a partly filled DIM through b_DIM. The struct is read back afterwards, so the
        /// dimensions it holds after this call size the C_SYS arrays.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_out_dim")]
        static extern ushort calc_out_dim(IntPtr b_DIM, IntPtr b_SYS, ushort oct_fract, IntPtr Gpreset_inds);

        /// <summary>
        /// Takes one preset index, unlike convert_speaker_balloons, which takes the whole index
        /// array together with a previous C_SYS.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "convert_speaker_preliminar")]
        static extern ushort convert_speaker_preliminar(IntPtr b_C_SYS, IntPtr b_SYS, ushort oct_fract, ushort Gpreset_ind);

        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "convert_speaker_balloons")]
        static extern ushort convert_speaker_balloons(
            IntPtr b_C_SYS,
            IntPtr b_SYS,
            IntPtr C_SYS_in,
            ushort oct_fract,
            IntPtr Gpreset_inds);

        /// <summary>
        /// Returns a double that FrequencyResponseWithPhase stores as DistanceDelayMillisec. The
        /// five float outputs must be preallocated: three with oct_fract * 10 entries and two with
        /// impulseSize entries. delayCompensationMilliseconds points to one double that is read
        /// back after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_FR_IR")]
        static extern double calc_FR_IR(
                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 3)] double[] pointCoordXyz,
                 ushort oct_fract,
                 IntPtr CLU,
                 IntPtr MULTICH_FILT,
                 IntPtr b_C_SYS,
                 IntPtr b_AMBIENT_PARAM,
                 IntPtr b_CLU_INP_FILT,
                 IntPtr b_CLU_ELEMENTS_FILT,
                 byte airAbsorptionEnabled,
                 ushort delayCompensationMode,
                 uint sampleRate,
                 ushort impulseSize,
                 ushort inputLevelMode,
                 double inputLevelDbu,
                 IntPtr delayCompensationMilliseconds,
                 IntPtr magnitudeValuesDb,
                 IntPtr phaseUnwrappedValues,
                 IntPtr frequencyAxis,
                 IntPtr impulseResponse,
                 IntPtr timeAxis

        );

        /// <summary>
        /// Takes no points or maps. It writes 10 * oct_fract weighting values, per-source
        /// headrooms, the sweep add and a 16-bit error code into preallocated buffers, and may
        /// update the input level double.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("calc_omni", EntryPoint = "calc_scaling_signal")]
        static extern void calc_scaling_signal(
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 2)] double[] vis_band,
                IntPtr signal_shape_freqs,
                IntPtr signal_shape_values,
                ushort inp_level_mode,
                ushort vis_level_mode,
                IntPtr input_level_dBu,
                IntPtr MULTICH_FILT,
                IntPtr CLU,
                IntPtr b_C_SYS,
                ushort oct_fract,
                IntPtr b_CLU_INP_FILT,
                IntPtr b_CLU_ELEMENTS_FILT,
                IntPtr weighting_signal_dB,
                IntPtr headrooms_dB,
                IntPtr headrooms_whos,
                IntPtr sweep_mode_add_dB,
                IntPtr error_code
        );

    #endregion
    #region filters

    /// <summary>
    /// Builds clusterNum neutral cluster filters, each a 1 × (resolution * 10) row of 1+0i, so
    /// multiplying a response by it leaves the response unchanged. Resolution 24 gives 240 bins;
    /// clusterNum 0 gives an empty list. UserFilterPrepare takes item [0] of a one-filter call for
    /// any setting without a UserFilter.
    /// </summary>
    public static List<UserEqClusterFilter> GetFlatClusterUserEqFilter(int clusterNum, int resolution)
        {
            var filter = new List<UserEqClusterFilter>();

            int flatResolution = resolution * 10;
            for (int j = 0; j < clusterNum; j++)
            {
                var userEq = new UserEqClusterFilter();
                var fr = new Marshallers.DoubleComplex[1, flatResolution];
                for (int i = 0; i < flatResolution; i++)
                {
                    fr[0, i] = new Marshallers.DoubleComplex();
                    fr[0, i].re = 1;
                    fr[0, i].im = 0;
                }
                userEq.FrequencyResponse = fr;
                filter.Add(userEq);
            }
            return filter;
        }

        /// <summary>
        /// Copies the cluster's UserFilter bins in order into a single row. The row length follows
        /// UserFilter.Length, so the resolution * 10 check belongs to the caller: UserFilterPrepare
        /// throws before calling when the lengths differ. A null UserFilter throws
        /// NullReferenceException here.
        /// </summary>
        public static UserEqClusterFilter GetSmartClusterUserEqFilter(SmartClusterSettings cluster)
        {
            int flatResolution = cluster.UserFilter.Length;
            var userEq = new UserEqClusterFilter();
            var fr = new Marshallers.DoubleComplex[1, flatResolution];
            for (int i = 0; i < flatResolution; i++)
            {
                fr[0, i] = new Marshallers.DoubleComplex();
                fr[0, i] = cluster.UserFilter[i];
            }
            userEq.FrequencyResponse = fr;
            return userEq;
        }

        /// <summary>
        /// The same row copy as GetSmartClusterUserEqFilter, reading the point-source array's
        /// UserFilter.
        /// </summary>
        public static UserEqClusterFilter GetPointSourceArrayUserEqFilter(PointSourcesSettings ps)
        {
            int flatResolution = ps.UserFilter.Length;
            var userEq = new UserEqClusterFilter();
            var fr = new Marshallers.DoubleComplex[1, flatResolution];
            for (int i = 0; i < flatResolution; i++)
            {
                fr[0, i] = new Marshallers.DoubleComplex();
                fr[0, i] = ps.UserFilter[i];
            }
            userEq.FrequencyResponse = fr;
            return userEq;
        }

        /// <summary>
        /// The same row copy again, reading the subwoofer cluster's filter from ElSet.UserFilter.
        /// </summary>
        public static UserEqClusterFilter GetSubwClusterUserEqFilter(SubWClusterSettings cluster)
        {
            int flatResolution = cluster.ElSet.UserFilter.Length;
            var userEq = new UserEqClusterFilter();
            var fr = new Marshallers.DoubleComplex[1, flatResolution];
            for (int i = 0; i < flatResolution; i++)
            {
                fr[0, i] = new Marshallers.DoubleComplex();
                fr[0, i] = cluster.ElSet.UserFilter[i];
            }
            userEq.FrequencyResponse = fr;
            return userEq;
        }

        /// <summary>
        /// Gives one flat element filter per cluster, with one row per element. For example, sys_N
        /// {4, 2} at resolution 24 gives a 6 × 240 matrix of 1+0i.
        /// </summary>
        public static List<UserEqElementFilter> GetFlatElementUserEqFilter(List<LatitudeCluster> clusters, SpeakerPack pack, int resolution)
        {
            var filter = new List<UserEqElementFilter>();

            int flatResolution = resolution * 10;

            foreach (var cluster in clusters)
            {
                // Each sys_N count is cast to int before summing. An empty sys_N gives 0 rows, so
                // the matrix is 0 × bins.
                var elementNumber = cluster.sys_N.Sum(x => (int)x);

                var userEq = new UserEqElementFilter();
                var fr = new Marshallers.DoubleComplex[elementNumber, flatResolution];

                for (int j = 0; j < elementNumber; j++)
                {
                    for (int i = 0; i < flatResolution; i++)
                    {
                        fr[j, i] = new Marshallers.DoubleComplex();
                        fr[j, i].re = 1;
                        fr[j, i].im = 0;
                    }
                }
                userEq.FrequencyResponse = fr;
                filter.Add(userEq);
            }
            return filter;
        }

        /// <summary>
        /// Builds the cluster-level and element-level user-EQ lists that later calls take as
        /// clusterUserEq and elementsUserEq. Each handled setting appends exactly one entry to each
        /// list, so the two lists stay index-aligned. Their order is smart clusters, then
        /// point-source arrays, then subwoofer clusters, following the settings lists and not the
        /// order of clusters. The method also sets inp_filter_ind and elements_filter_YN on the
        /// matching LatitudeCluster objects, which callers see changed.
        /// </summary>
        public static Tuple<List<UserEqClusterFilter>, List<UserEqElementFilter>> UserFilterPrepare(
            List<LatitudeCluster> clusters,
            List<SmartClusterSettings> smartClusters,
            List<SubWClusterSettings> subClusters,
            List<PointSourcesSettings> psArrays,
            SpeakerPack pack,
            int resolution,
            bool isMatrix = false
            )
        {
            var cl_filters = new List<UserEqClusterFilter>();
            var el_filters = new List<UserEqElementFilter>();


            var smartClusterNumber = 0;
            var subNumber = 0;
            var psNumber = 0;
            var clusterNumber = 0;
            // A null list counts as zero in the sum check below.
            if (clusters != null) clusterNumber = clusters.Count();
            if (smartClusters != null) smartClusterNumber = smartClusters.Count();
            if (subClusters != null) subNumber = subClusters.Count();
            if (psArrays != null) psNumber = psArrays.Count();


            // Each LatitudeCluster has to come from exactly one settings entry. For example, 3
            // clusters pass with 2 smart clusters, 1 subwoofer cluster and no point sources.
            // Matrix mode skips this check because it only reads the first entries.
            if (clusterNumber != smartClusterNumber + subNumber + psNumber && !isMatrix)
            {
                throw new ArgumentOutOfRangeException("Invalid cluster or point source number");
            }

            if (!isMatrix)
            {
                foreach (var cluster in smartClusters)
                {
                    // Matched by name against clusterId. If a name appears twice in clusters, only
                    // the first match is ever updated.
                    var sysCluster = clusters.FirstOrDefault(x => x.name == cluster.clusterId);
                    if (cluster.UserFilter != null)
                    {
                        // A custom filter must have exactly resolution * 10 bins, for example 240
                        // at resolution 24. Any other length throws, and clusters handled earlier
                        // keep the flags already set on them.
                        if (cluster.UserFilter.Length != resolution * 10)
                        {
                            throw new System.InvalidOperationException("Cluster filter lenght != resolution");
                        }
                        // Marks the cluster as carrying its own input filter. The else branch does
                        // not reset inp_filter_ind, so a cluster without a UserFilter keeps
                        // whatever value it already had.
                        sysCluster.inp_filter_ind = 1;
                        var clusterUserEq = GetSmartClusterUserEqFilter(cluster);
                        cl_filters.Add(clusterUserEq);
                    }
                    else
                    {
                        var clusterUserEq = GetFlatClusterUserEqFilter(1, resolution)[0];
                        cl_filters.Add(clusterUserEq);
                    }

                    // One element with a UserFilter is enough to build the full per-element
                    // matrix; elements without one get flat rows in it.
                    if (cluster.lineArrayElements.Where(element => element.UserFilter != null).Count() > 0)
                    {
                        sysCluster.elements_filter_YN = true;
                        var elementFr = GetElementUserEqFilter(sysCluster, cluster, pack, resolution);
                        el_filters.Add(elementFr);
                    }
                    else
                    {
                        // Set explicitly in both branches, so a true value left over from an
                        // earlier call is cleared when no element has a custom filter.
                        sysCluster.elements_filter_YN = false;
                        var elFilter = GetFlatElementUserEqFilter(new List<LatitudeCluster> { sysCluster }, pack, resolution)[0];
                        el_filters.Add(elFilter);
                    }
                }

            }
            else
            {
                // Matrix mode reads only the first smart cluster and the first LatitudeCluster and
                // ignores point sources and subwoofers. It always builds flat element filters and
                // returns one entry per list; both input lists need at least one item or indexing
                // throws.
                var cluster = smartClusters[0];
                var sysCluster = clusters[0];

                if (cluster.UserFilter != null)
                {
                    if (cluster.UserFilter.Length != resolution * 10)
                    {
                        throw new System.InvalidOperationException("Cluster filter lenght != resolution");
                    }
                    sysCluster.inp_filter_ind = 1;

                    var clusterUserEq = GetSmartClusterUserEqFilter(cluster);
                    cl_filters.Add(clusterUserEq);
                }
                else
                {
                    var clusterUserEq = GetFlatClusterUserEqFilter(1, resolution)[0];
                    cl_filters.Add(clusterUserEq);
                }
                sysCluster.elements_filter_YN = false;
                var elFilter = GetFlatElementUserEqFilter(new List<LatitudeCluster> { sysCluster }, pack, resolution)[0];
                el_filters.Add(elFilter);
                return new Tuple<List<UserEqClusterFilter>, List<UserEqElementFilter>>(cl_filters, el_filters);

            }
            // Point-source arrays are optional: null skips them. When present, their filters
            // follow all smart-cluster entries and are matched through arrayId.
            if (psArrays != null)
            {
                foreach (var cluster in psArrays)
                {
                    var sysCluster = clusters.FirstOrDefault(x => x.name == cluster.arrayId);
                    if (cluster.UserFilter != null)
                    {
                        if (cluster.UserFilter.Length != resolution * 10)
                        {
                            throw new System.InvalidOperationException("Point source filter lenght != resolution");
                        }
                        sysCluster.inp_filter_ind = 1;
                        var clusterUserEq = GetPointSourceArrayUserEqFilter(cluster);
                        cl_filters.Add(clusterUserEq);
                    }
                    else
                    {
                        var clusterUserEq = GetFlatClusterUserEqFilter(1, resolution)[0];
                        cl_filters.Add(clusterUserEq);
                    }

                    // Same rule as for smart clusters, using pointSourceArrayElements and
                    // GetPointSourceElementUserEqFilter.
                    if (cluster.pointSourceArrayElements.Where(element => element.UserFilter != null).Count() > 0)
                    {
                        sysCluster.elements_filter_YN = true;
                        var elementFr = GetPointSourceElementUserEqFilter(sysCluster, cluster, pack, resolution);
                        el_filters.Add(elementFr);
                    }
                    else
                    {
                        sysCluster.elements_filter_YN = false;
                        var elFilter = GetFlatElementUserEqFilter(new List<LatitudeCluster> { sysCluster }, pack, resolution)[0];
                        el_filters.Add(elFilter);
                    }
                }
            }
            
            // Subwoofer clusters are matched by MechSet.name, and their entries come last in both
            // lists.
            foreach (var cluster in subClusters)
            {
                var sysCluster = clusters.FirstOrDefault(x => x.name == cluster.MechSet.name);
                if (cluster.ElSet.UserFilter != null)

                {
                    if (cluster.ElSet.UserFilter.Length != resolution * 10)
                    {
                        throw new System.InvalidOperationException("Cluster filter lenght != resolution");
                    }
                    sysCluster.inp_filter_ind = 1;
                    var clusterUserEq = GetSubwClusterUserEqFilter(cluster);
                    cl_filters.Add(clusterUserEq);
                }
                else
                {
                    var clusterUserEq = GetFlatClusterUserEqFilter(1, resolution)[0];
                    cl_filters.Add(clusterUserEq);
                }

                // Any configuration whose elec_subwstack_set1 has UserFilters switches the cluster
                // to a per-element matrix; otherwise all its rows are flat.
                if (cluster.ElSet.elec_subwconf_set.Where(conf => conf.elec_subwstack_set1.UserFilters != null).Count() > 0)
                {
                    sysCluster.elements_filter_YN = true;
                    var elementFr = GetSubwElementUserEqFilter(sysCluster, cluster, pack, resolution);

                    el_filters.Add(elementFr);
                }
                else
                {
                    sysCluster.elements_filter_YN = false;
                    var elFilter = GetFlatElementUserEqFilter(new List<LatitudeCluster> { sysCluster }, pack, resolution)[0];
                    el_filters.Add(elFilter);
                }

            }

            return new Tuple<List<UserEqClusterFilter>, List<UserEqElementFilter>>(cl_filters, el_filters);
        }

        /// <summary>
        /// Row j takes the j-th line-array element whose model is in pack.systems, and rows run up
        /// to the sum of sys_N. At least that many matching elements must exist, or indexing throws
        /// ArgumentOutOfRangeException. A custom row reads resolution * 10 entries from the
        /// element's filter; elements without one get 1+0i.
        /// </summary>
        public static UserEqElementFilter GetElementUserEqFilter(LatitudeCluster cluster, SmartClusterSettings smartCluster, SpeakerPack pack, int resolution)
        {
            int Gdir_preset_range = resolution * 10;
            int allSysElementNumber = cluster.sys_N.Sum(x => (int)x);
            UserEqElementFilter userEqElementFilter = new UserEqElementFilter();
            var userFilters = new Marshallers.DoubleComplex[allSysElementNumber, Gdir_preset_range];
            // This query is deferred: ToList re-evaluates it on every row. The row order is
            // therefore the order of lineArrayElements after filtering by model.
            var elTypes = smartCluster.lineArrayElements.Where(element => pack.systems.Contains(element.model));

            for (int j = 0; j < allSysElementNumber; j++)
            {
                var Ul = elTypes.ToList()[j].UserFilter;
                if (Ul != null)
                {
                    for (int i = 0; i < Gdir_preset_range; i++)
                    {
                        userFilters[j, i] = new Marshallers.DoubleComplex();
                        userFilters[j, i].re = Ul[i].re;
                        userFilters[j, i].im = Ul[i].im;
                    }
                }
                else
                {
                    for (int i = 0; i < Gdir_preset_range; i++)
                    {
                        userFilters[j, i] = new Marshallers.DoubleComplex();
                        userFilters[j, i].re = 1;
                        userFilters[j, i].im = 0;
                    }
                }
            }
            userEqElementFilter.FrequencyResponse = userFilters;
            return userEqElementFilter;
        }

        /// <summary>
        /// Fills rows exactly as GetElementUserEqFilter does, but over pointSourceArrayElements,
        /// with the same count and length preconditions.
        /// </summary>
        public static UserEqElementFilter GetPointSourceElementUserEqFilter(LatitudeCluster cluster, PointSourcesSettings psArray, SpeakerPack pack, int resolution)
        {
            int G_preset_range = resolution * 10;
            int allSysElementNumber = cluster.sys_N.Sum(x => (int)x);
            UserEqElementFilter userEqElementFilter = new UserEqElementFilter();
            var userFilters = new Marshallers.DoubleComplex[allSysElementNumber, G_preset_range];
            var elTypes = psArray.pointSourceArrayElements.Where(element => pack.systems.Contains(element.model));

            for (int j = 0; j < allSysElementNumber; j++)
            {
                var Ul = elTypes.ToList()[j].UserFilter;
                if (Ul != null)
                {
                    for (int i = 0; i < G_preset_range; i++)
                    {
                        userFilters[j, i] = new Marshallers.DoubleComplex();
                        userFilters[j, i].re = Ul[i].re; 
                        userFilters[j, i].im = Ul[i].im; 
                    }
                }
                else
                {
                    for (int i = 0; i < G_preset_range; i++)
                    {
                        userFilters[j, i] = new Marshallers.DoubleComplex();
                        userFilters[j, i].re = 1;
                        userFilters[j, i].im = 0;
                    }
                }
            }
            userEqElementFilter.FrequencyResponse = userFilters;
            return userEqElementFilter;
        }

        /// <summary>
        /// Rows are filled in stack order from the flattened UserFilters. Each row has to have
        /// resolution * 10 bins, and the total must not exceed the sum of sys_N. Rows with no stack
        /// entry are set to 1+0i.
        /// </summary>
        public static UserEqElementFilter GetSubwElementUserEqFilter(LatitudeCluster cluster, SubWClusterSettings subCluster, SpeakerPack pack, int resolution)
        {
            int Gdir_preset_range = resolution * 10;
            int allSysElementNumber = cluster.sys_N.Sum(x => (int)x);
            UserEqElementFilter userEqElementFilter = new UserEqElementFilter();
            var userFilters = new Marshallers.DoubleComplex[allSysElementNumber, Gdir_preset_range];
            // Flattens the UserFilters of every stack in configuration order, skipping
            // configurations that have none. Each flattened entry fills one row, and each needs at
            // least resolution * 10 bins.
            var elTypes = subCluster.ElSet.elec_subwconf_set.Where(element => element.elec_subwstack_set1.UserFilters != null).SelectMany(element => element.elec_subwstack_set1.UserFilters);

            var j = 0;

            foreach (var Ul in elTypes)
            {
                for (int i = 0; i < Gdir_preset_range; i++)
                {
                    userFilters[j, i] = new Marshallers.DoubleComplex();
                    userFilters[j, i].re = Ul[i].re;
                    userFilters[j, i].im = Ul[i].im;
                }
                j++;
            }
            // j continues from the last custom row. For example, 3 flattened entries with sys_N
            // summing to 5 give custom rows 0–2 and flat rows 3–4.
            for (; j < allSysElementNumber; j++)
            {
                for (int i = 0; i < Gdir_preset_range; i++)
                {
                    userFilters[j, i] = new Marshallers.DoubleComplex();
                    userFilters[j, i].re = 1;
                    userFilters[j, i].im = 0;
                }
            }
            userEqElementFilter.FrequencyResponse = userFilters;
            return userEqElementFilter;
        }


        #endregion filters

        #region calcClusterMap
        /// <summary>
        /// Convert multibaloon to csys with preliminary delay
        /// </summary>
        public static C_SYS ConvertMultiBallonPreliminary(LatitudeSystem system, int octoFract, ushort[] gpresetInd)
        {
            // Builds a C_SYS sized from the native dimension pass and fills it with
            // convert_speaker_preliminar for the first preset only. The order matters: calc_ball_N
            // gives per-source counts, the counts size the DIM source array, calc_out_dim then
            // completes the dimensions, and only after that can the C_SYS arrays be allocated. The
            // returned value is the csys built here, whose array fields are the same pointers
            // copied into outPtr for the conversion.
            Stopwatch sw = Stopwatch.StartNew();
            var sysnPointer = Marshallers.SystemMarshaller.AllocSys(system);
            sw.Stop();
            Log.Debug($"[multib preliminary] prealloc sys in  {sw.ElapsedMilliseconds}");
            sw.Reset();
            sw.Start();

            // One double per source entry, so calc_ball_N can write a count for each.
            var ballonSourcePtr = Marshallers.Common.Alloc_emxArray_real_T(new double[system.source.Length]);
            var presetPtr = Marshallers.Common.Alloc_emxArray_uint16_T(gpresetInd);

            calc_ball_N(sysnPointer, presetPtr, ballonSourcePtr);

            var arrayData = Marshallers.Common.emxArray_real_T_toDoubleArray(ballonSourcePtr);

            var dimAlloc = new LatitudeDIM();
            DIM ddim;

            ddim = new DIM();
            // Only these four fields start as zero pairs. The remaining DIM arrays are built from
            // the system below, and calc_out_dim's results are read back through dimPtr.
            ddim.Gdir_preset = new ushort[] { 0, 0 };
            ddim.source_N = new ushort[] { 0, 0 };
            ddim.source_positions = new ushort[] { 0, 0 };
            ddim.sou_bandXX = new ushort[] { 0, 0 };

            // The counts arrive as doubles and are truncated to ushort; for example, 12.0 becomes
            // 12.
            ddim.source = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_SOURCE(arrayData.Select(x => (ushort)x).ToArray());
            ddim.Gsou_fil = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_GSOURCE_FILTER(system.Gsou_fil);
            ddim.Ginp_fil = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_INPUT_FILTER(system.Ginp_fil);
            ddim.Iinp_fil = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_INPUT_FILTER(system.Iinp_fil);
            ddim.Iext_set = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_EXTERNAL_SET(system.Iext_set);

            // StructureToPtr with fDeleteOld false copies the struct into the fresh AllocHGlobal
            // block without trying to free anything already there.
            var dimPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<DIM>(ddim));
            System.Runtime.InteropServices.Marshal.StructureToPtr(ddim, dimPtr, false);


            var dim_numbers = calc_out_dim(dimPtr, sysnPointer, (ushort)octoFract, presetPtr);

            dimAlloc = DIMMarshaller.dimPtrToLatitudeDim(dimPtr);

            // One row per source overall. For example, source_N {3, 5} gives shapes 8 × 3 and 8 ×
            // 2.
            var sourceSumNumber = system.source_N.Sum(val => val);
            dimAlloc.source_positions = new ushort[] { (ushort)sourceSumNumber, 3 };
            dimAlloc.sou_bandXX = new ushort[] { (ushort)sourceSumNumber, 2 };

            C_SYS csys;
            csys = new C_SYS();
            csys.source_N = Common.Alloc_emxArray_uint16_T(system.source_N);
            csys.source_flip = Common.Alloc_emxArray_boolean_T(system.source_flip);
            csys.source_rot = Common.Alloc_emxArray_int16_T(system.source_rot);
            csys.Iext_set = Marshallers.SysExternalSetMarshallers.Alloc_emxArray_SysEternalSet(system.Iext_set);
            // Positions and band tables are allocated as zero-filled arrays shaped like the
            // system's own tables; only their sizes come from the system here.
            csys.source_positions = Common.Alloc_emxArray_real32_T(new float[system.source_positions.GetLength(0), system.source_positions.GetLength(1)]);
            csys.source = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_SOURCE(system.source, dimAlloc.source);
            csys.sou_bandXX = Common.Alloc_emxArray_uint16_T(new ushort[system.sou_band48.GetLength(0), system.sou_band48.GetLength(1)]);
            csys.Gsou_fil = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_GSOURCE_FILTER(system.Gsou_fil, dimAlloc.Gsou_fil);
            csys.Ginp_fil = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_INPUT_FILTER(system.Ginp_fil, dimAlloc.Ginp_fil);
            // Gdir_preset takes both dimensions from calc_out_dim's output, so it can only be
            // sized after that call.
            csys.Gdir_preset = Common.Alloc_emxArray_uint16_T(new ushort[dimAlloc.Gdir_preset[0], dimAlloc.Gdir_preset[1]]);
            csys.Iinp_fil = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_INPUT_FILTER(system.Iinp_fil, dimAlloc.Iinp_fil);

            var outPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<C_SYS>(csys));
            System.Runtime.InteropServices.Marshal.StructureToPtr(csys, outPtr, false);

            // The DIM, count and preset buffers are released before the conversion, which only
            // receives outPtr, the system pointer, the resolution and one preset index.
            DIMMarshaller.DIM_release(dimPtr);
            Marshallers.Common.Release_emxArray(ballonSourcePtr);
            Marshallers.Common.Release_emxArray(presetPtr);
            sw.Stop();
            Log.Debug($"[multib preliminary] prealloc Csys in  {sw.ElapsedMilliseconds} ms");
            sw.Reset();
            sw.Start();
            // Only gpresetInd[0] is passed on; an empty array throws IndexOutOfRangeException.
            convert_speaker_preliminar(outPtr, sysnPointer, (ushort)octoFract, gpresetInd[0]);
            sw.Stop();
            Log.Debug($"[multib preliminary] preliminar convert csys in {sw.ElapsedMilliseconds} ms");
            // The system pointer is released after the conversion because that call reads it.
            SystemMarshaller.SYSrelease(sysnPointer);

            return csys;
        }

        /// <summary>
        /// Convert multibaloon to csys
        /// </summary>
        public static C_SYS ConvertMultiBallon(LatitudeSystem system, C_SYS csysOld, int octoFract, ushort[] gpresetInd)
        {
            // Repeats the sizing steps of ConvertMultiBallonPreliminary. It then runs
            // convert_speaker_balloons with every preset index and with csysOld marshalled as the
            // input C_SYS. The result is read back from outPtr with C_SYSPtrtoCsys.
            Stopwatch sw = Stopwatch.StartNew();
            var sysnPointer = Marshallers.SystemMarshaller.AllocSys(system);
            sw.Stop();
            Log.Debug($"[multib] prealloc sys in  {sw.ElapsedMilliseconds} ms with");
            sw.Reset();
            sw.Start();


            var ballonSourcePtr = Marshallers.Common.Alloc_emxArray_real_T(new double[system.source.Length]);

            var presetPtr = Marshallers.Common.Alloc_emxArray_uint16_T(gpresetInd);

            calc_ball_N(sysnPointer, presetPtr, ballonSourcePtr);


            var arrayData = Marshallers.Common.emxArray_real_T_toDoubleArray(ballonSourcePtr);

            var dimAlloc = new LatitudeDIM();
            DIM ddim;

            ddim = new DIM();
            ddim.Gdir_preset = new ushort[] { 0, 0 };
            ddim.source_N = new ushort[] { 0, 0 };
            ddim.source_positions = new ushort[] { 0, 0 };
            ddim.sou_bandXX = new ushort[] { 0, 0 };

            ddim.source = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_SOURCE(arrayData.Select(x => (ushort)x).ToArray());
            ddim.Gsou_fil = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_GSOURCE_FILTER(system.Gsou_fil);
            ddim.Ginp_fil = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_INPUT_FILTER(system.Ginp_fil);
            ddim.Iinp_fil = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_INPUT_FILTER(system.Iinp_fil);
            ddim.Iext_set = Marshallers.DIMMarshaller.Alloc_emxArray_DIM_EXTERNAL_SET(system.Iext_set);

            var dimPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<DIM>(ddim));
            System.Runtime.InteropServices.Marshal.StructureToPtr(ddim, dimPtr, false);


            var dim_numbers = calc_out_dim(dimPtr, sysnPointer, (ushort)octoFract, presetPtr);

            dimAlloc = DIMMarshaller.dimPtrToLatitudeDim(dimPtr);

            var sourceSumNumber = system.source_N.Sum(val => val);
            dimAlloc.source_positions = new ushort[] { (ushort)sourceSumNumber, 3 };
            dimAlloc.sou_bandXX = new ushort[] { (ushort)sourceSumNumber, 2 };

            C_SYS csys;
            csys = new C_SYS();
            csys.source_N = Common.Alloc_emxArray_uint16_T(system.source_N);
            csys.source_flip = Common.Alloc_emxArray_boolean_T(system.source_flip);
            csys.source_rot = Common.Alloc_emxArray_int16_T(system.source_rot);
            csys.Iext_set = Marshallers.SysExternalSetMarshallers.Alloc_emxArray_SysEternalSet(system.Iext_set);
            csys.source_positions = Common.Alloc_emxArray_real32_T(new float[system.source_positions.GetLength(0), system.source_positions.GetLength(1)]);
            csys.source = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_SOURCE(system.source, dimAlloc.source);
            csys.sou_bandXX = Common.Alloc_emxArray_uint16_T(new ushort[system.sou_band48.GetLength(0), system.sou_band48.GetLength(1)]);
            csys.Gsou_fil = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_GSOURCE_FILTER(system.Gsou_fil, dimAlloc.Gsou_fil);
            csys.Ginp_fil = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_INPUT_FILTER(system.Ginp_fil, dimAlloc.Ginp_fil);
            csys.Gdir_preset = Common.Alloc_emxArray_uint16_T(new ushort[dimAlloc.Gdir_preset[0], dimAlloc.Gdir_preset[1]]);
            csys.Iinp_fil = Marshallers.CsysMarshaller.Alloc_emxArray_C_SYS_INPUT_FILTER(system.Iinp_fil, dimAlloc.Iinp_fil);

            var outPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<C_SYS>(csys));
            System.Runtime.InteropServices.Marshal.StructureToPtr(csys, outPtr, false);

            // oldPtr is sized from C_SYS and receives a copy of csysOld's fields, so the native
            // side sees the same array pointers that csysOld holds.
            var oldPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<C_SYS>(csys));
            System.Runtime.InteropServices.Marshal.StructureToPtr(csysOld, oldPtr, false);
            sw.Stop();
            Log.Debug($"[multib] Prealloc Csys in  {sw.ElapsedMilliseconds} ms");
            sw.Reset();
            sw.Start();
            // Receives the full preset array, while the preliminary conversion takes only its
            // first entry.
            convert_speaker_balloons(outPtr, sysnPointer, oldPtr, (ushort)octoFract, presetPtr);


            DIMMarshaller.DIM_release(dimPtr);
            Marshallers.Common.Release_emxArray(ballonSourcePtr);
            Marshallers.Common.Release_emxArray(presetPtr);
            Marshallers.CsysMarshaller.C_SYS_release(oldPtr);
            SystemMarshaller.SYSrelease(sysnPointer);

            // Read after the input buffers are released; it depends only on outPtr.
            var csys_t = Marshallers.CsysMarshaller.C_SYSPtrtoCsys(outPtr);
            sw.Stop();
            Log.Debug($"multiballon convert csys in {sw.ElapsedMilliseconds} ms");
            return csys_t;
        }

        /// <summary>
        /// CalcClusterMap with its inputs kept beside the maps it gives (signalMap).
        /// </summary>
        public static async Task<MISADEX.SM.CalcClusterMapDto> CalcClusterMapDto(Point3D[] points, int octo_fract, LatitudeCluster[] clusters, IntPtr emxArrayCsys_ptr, AcousticSettings acousticSettings, MultiChannelFilter[] filters, UserEqClusterFilter[] clusterUserEq, UserEqElementFilter[] elementsUserEq)
        {
            // Awaits CalcClusterMap with the same arguments and stores the inputs beside its
            // result. The arrays are copied into new lists, so later changes to those arrays do
            // not alter the lists, but the items themselves are shared. filters and settings are
            // stored as the references given.
            return new MISADEX.SM.CalcClusterMapDto
            {
                clustersToCalculate = clusters.ToList(),
                filters = filters,
                clusterFilters = clusterUserEq.ToList(),
                clusterElementFilters = elementsUserEq.ToList(),
                settings = acousticSettings,
                resolution = octo_fract,
                signalMap = await CalcClusterMap(points, octo_fract, clusters, emxArrayCsys_ptr, acousticSettings, filters, clusterUserEq, elementsUserEq)
            };
        }

        /// <summary>
        /// Calc cluster maps
        /// </summary>
        public static async Task<List<ClusterMap>> CalcClusterMap(Point3D[] points, int octo_fract, LatitudeCluster[] clusters, IntPtr emxArrayCsys_ptr, AcousticSettings acousticSettings, MultiChannelFilter[] filters, UserEqClusterFilter[] clusterUserEq, UserEqElementFilter[] elementsUserEq)
        {
            // This is an async method, so a zero pointer does not throw at the call; instead the
            // returned task faults with NotSupportedException.
            if (emxArrayCsys_ptr == IntPtr.Zero)
            {
                throw new NotSupportedException("InitCsysArray should be called before to use this kind of call");
            }
            // The native work runs on a thread-pool thread so the awaiting caller is not blocked.
            // Every buffer is allocated and released inside this delegate.
            return await Task.Run<List<ClusterMap>>(() => {

            List<ClusterMap> result = new List<ClusterMap>();
            // One native array holds all the clusters. The map below is sized for the points,
            // octo_fract * 10 bins and clusters.Length clusters, so the returned list always holds
            // exactly one ClusterMap.
            var emxClusterArray = Marshallers.ClusterMarshaller.Alloc_emxArray_CLUSTER(clusters);

            var csys_ptr = emxArrayCsys_ptr;
            var cluster_map_raw = Marshallers.ClusterMarshaller.Alloc_CLUSTER_MAP(points, octo_fract, clusters.Length);

            var atTemp = acousticSettings.Temperature;
            var atHumidity = acousticSettings.Humidity;
            var atPressure = acousticSettings.Pressure;


            // The native side takes a byte flag: 1 when air absorption is on, otherwise 0.
            byte ao = acousticSettings.AirAbsorption ? (byte)1 : (byte)0;

            var outPtr = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            // Receives four timing values from the library, logged at trace level.
            double[] tot_time = new double[4];

            var inp_clu_ptr = Marshallers.ClusterFilterMarshaller.Alloc_emxArray_CLU_INP_FILT(clusterUserEq);
            var elements_ptr = Marshallers.ElementFiltersMarshaller.Alloc_emxArray_CLU_ELEMENTS_FILT(elementsUserEq);

            // Two bytes for the native 16-bit error code; this method does not read it.
            IntPtr errorCode = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            // The first block of a fresh GUID tags the start and finish log lines of one call, so
            // concurrent calls can be told apart.
            Guid uuid = Guid.NewGuid();
            Log.Debug($"CalcClusterMap {uuid.ToString().Split('-')[0]} points: {points.Length} clusters : { string.Join(", ", clusters.Select(x => x.name))}");

            var sw = Stopwatch.StartNew();
            // Must come before calc_cluster_maps_EP, which reads the ambient parameters written
            // here.
            calc_ambient_param(outPtr, atTemp, atHumidity, atPressure);
            var filterPtr = Marshallers.MultiChannelFilterMarshallers.Alloc_emxArray_MULTICHANNEL_FILTER(filters);
            calc_cluster_maps_EP(cluster_map_raw, emxClusterArray, filterPtr, csys_ptr, outPtr, ao, inp_clu_ptr, elements_ptr, errorCode, tot_time);


            // Converted to managed form before CLUSTER_MAP_release below frees the native map.
            var resultSingular = Marshallers.ClusterMarshaller.CLUSTER_MAPtoClusterMap(cluster_map_raw);

            result.Add(resultSingular);

            sw.Stop();

            Log.Trace($"Engine 1 internal times (seconds) : {tot_time[0]} {tot_time[1]} {tot_time[2]} {tot_time[3]} ");
            Log.Debug($"CalcClusterMap {uuid.ToString().Split('-')[0]} in {sw.ElapsedMilliseconds} ms");
            AmbientParametersMarshallers.AMBIENT_PARAM_release(outPtr);
            Marshallers.ClusterMarshaller.emxArray_CLUSTER_release(emxClusterArray);
            Marshallers.ClusterMarshaller.CLUSTER_MAP_release(cluster_map_raw);
            Marshallers.ClusterFilterMarshaller.emxArray_CLU_INP_FILT_release(inp_clu_ptr);
            Marshallers.ElementFiltersMarshaller.emxArray_CLU_ELEMENTS_FILT_release(elements_ptr);
            Marshallers.MultiChannelFilterMarshallers.emxArray_MULTICHANNEL_FILTER_release(filterPtr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(errorCode);
            return result;
            });
        }


        /// <summary>
        /// Turns cluster maps that are already computed into per-point levels. First calc_tot_map
        /// combines the maps into a points × bins amplitude-squared matrix under the onoff flags.
        /// Then calc_map_band_dB_realSPL reduces that matrix to one unweighted and one weighted
        /// value per point for the visualisation band. All maps are expected to share the point set
        /// of maps[0].
        /// </summary>
        public static async Task<WeightedPoint3DdB[]> CalcTotMapRealSPL2020(
            ClusterMap[] maps,
            LatitudeCluster[] clusters,
                bool[] onoff,
                int octo_fract,
                IntPtr emxArrayCsys_ptr,
                AcousticSettings acousticSettings,
                MultiChannelFilter[] filters,
                SignalShape[] signalShapes,
                WeightingCurveMode weightingCurveMode,
                WeightingData[] weightingDatas,
                InputLevelMode inputLevelMode,
                double inputLevel,
                VisualizationLevelMode visualiaztionMode,
                UserEqClusterFilter[] clusterUserEq,
                UserEqElementFilter[] elementsUserEq
            )
        {
            return await Task.Run<WeightedPoint3DdB[]>(() =>
            {
                var emxClusterArray = Marshallers.ClusterMarshaller.Alloc_emxArray_CLUSTER(clusters);

                var csys_ptr = emxArrayCsys_ptr;
                var cluster_map_raw = Marshallers.ClusterMarshaller.Alloc_CLUSTER_MAP(maps, octo_fract);

                var fTrans = acousticSettings.FTrans;
                var tWidth = acousticSettings.TransWidth;
                var visBand = acousticSettings.Visband;

                // The point count and the coordinates come from maps[0]; lpoints columns 0, 1 and
                // 2 are read as x, y and z.
                int pointsNumber = maps[0].lpoints.GetLength(0);
                // One row per point and octo_fract * 10 bins per row; for example, 500 points at
                // resolution 24 give 500 × 240.
                IntPtr totMap = Marshallers.Common.Alloc_emxArray_real32_T(new float[pointsNumber, octo_fract * 10]);
                IntPtr on_off = Marshallers.Common.Alloc_emxArray_boolean_T(onoff);
                var inp_clu_ptr = Marshallers.ClusterFilterMarshaller.Alloc_emxArray_CLU_INP_FILT(clusterUserEq);
                var elements_ptr = Marshallers.ElementFiltersMarshaller.Alloc_emxArray_CLU_ELEMENTS_FILT(elementsUserEq);
                calc_tot_map(
                    totMap,
                    cluster_map_raw,
                    on_off,
                    fTrans,
                    tWidth
                    );

                // Allocated from dimensions, giving one float per point for the unweighted level.
                IntPtr dB_ptr = Marshallers.Common.Alloc_emxArray_real32_T(new int[] { pointsNumber, 1 });

                // The native call takes the input level through a pointer to one double, so its
                // eight bytes are copied into unmanaged memory. BitConverter uses the machine's
                // byte order, which the in-process library shares.
                var inputLevelPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                var input_level_doubles = BitConverter.GetBytes(inputLevel);

                System.Runtime.InteropServices.Marshal.Copy(input_level_doubles, 0, inputLevelPtr, input_level_doubles.Length);

                // Sizes the headroom outputs: for example, 6 sources give 6 doubles and a 4 × 6
                // ushort matrix.
                var csys_ball_number = calc_tot_sou_N(emxClusterArray, csys_ptr);

                var headroms_dB = Marshallers.Common.Alloc_emxArray_real_T(new double[csys_ball_number]);
                var headrooms_whos = Marshallers.Common.Alloc_emxArray_uint16_T(new ushort[4, csys_ball_number]);

                var ma_ptrFilter = Marshallers.MultiChannelFilterMarshallers.Alloc_emxArray_MULTICHANNEL_FILTER(filters);
                var sweep_mode_add_dB = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);

                IntPtr errorCode = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
                // Frequencies and values are split from the same SignalShape array, so entry i of
                // each belongs together; the weighting points below are split the same way.
                var signal_shape_freqs = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
                var signal_shape_values_dB = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());

                var weightingDataFrequencies = Marshallers.Common.Alloc_emxArray_real_T(weightingDatas.Select(x => x.Frequency).ToArray());
                var weightingDataValues = Marshallers.Common.Alloc_emxArray_real_T(weightingDatas.Select(x => x.dB).ToArray());

                var cl_inp_level_mode = (ushort)(int)inputLevelMode;
                var cl_visualization_level_mode = (ushort)(int)visualiaztionMode;
                var cl_wheighting_curve_mode = (ushort)(byte)weightingCurveMode;


                IntPtr weighted_dB_ptr = Marshallers.Common.Alloc_emxArray_real32_T(new int[] { pointsNumber, 1 });

                calc_map_band_dB_realSPL(
                    dB_ptr,
                    headroms_dB,
                    headrooms_whos,
                    totMap,
                    visBand,
                    signal_shape_freqs,
                    signal_shape_values_dB,
                    cl_inp_level_mode,
                    cl_visualization_level_mode,
                    inputLevelPtr,
                    emxClusterArray,
                    csys_ptr,
                    ma_ptrFilter,
                    cl_wheighting_curve_mode,
                    weightingDataFrequencies,
                    weightingDataValues,
                    inp_clu_ptr,
                    elements_ptr,
                    weighted_dB_ptr,
                    sweep_mode_add_dB,
                    errorCode
                );


                var dB = Marshallers.Common.emxArray_real32_TtoFloatArray(dB_ptr);
                var weighted_dB = Marshallers.Common.emxArray_real32_TtoFloatArray(weighted_dB_ptr);

                var result = new WeightedPoint3DdB[pointsNumber];
                for (var j = 0; j < result.Length; j++)
                {
                    result[j] = new WeightedPoint3DdB();
                    result[j].x = maps[0].lpoints[j, 0];
                    result[j].y = maps[0].lpoints[j, 1];
                    result[j].z = maps[0].lpoints[j, 2];
                    // SPL and weightedSPL are the two outputs of the same native call, in point
                    // order.
                    result[j].SPL = dB[j];
                    result[j].weightedSPL = weighted_dB[j];
                }


                // Every native buffer allocated in this delegate is released before returning; the
                // result holds only managed values.
                Marshallers.Common.Release_emxArray(totMap);
                Marshallers.ClusterMarshaller.emxArray_CLUSTER_release(emxClusterArray);
                Marshallers.ClusterMarshaller.CLUSTER_MAP_release(cluster_map_raw);
                Marshallers.Common.Release_emxArray(on_off);
                Marshallers.Common.Release_emxArray(dB_ptr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(headroms_dB);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(headrooms_whos);
                Marshallers.MultiChannelFilterMarshallers.emxArray_MULTICHANNEL_FILTER_release(ma_ptrFilter);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(sweep_mode_add_dB);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(inputLevelPtr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(errorCode);
                Marshallers.ClusterFilterMarshaller.emxArray_CLU_INP_FILT_release(inp_clu_ptr);
                Marshallers.ElementFiltersMarshaller.emxArray_CLU_ELEMENTS_FILT_release(elements_ptr);
                Marshallers.Common.Release_emxArray(signal_shape_freqs);
                Marshallers.Common.Release_emxArray(signal_shape_values_dB);
                Marshallers.Common.Release_emxArray(weightingDataFrequencies);
                Marshallers.Common.Release_emxArray(weightingDataValues);
                Marshallers.Common.Release_emxArray(weighted_dB_ptr);

                return result;
            });
        }


        /// <summary>
        /// Single-map form of the method above: the same native sequence over one ClusterMap whose
        /// lpoints give the coordinates. The start, allocation time and finish are logged under one
        /// GUID tag.
        /// </summary>
        public static async Task<WeightedPoint3DdB[]> CalcTotMapRealSPL2020(
            ClusterMap map,
            LatitudeCluster[] clusters,
        bool[] onoff,
        int octo_fract,
        IntPtr emxArrayCsys_ptr,
        AcousticSettings acousticSettings,
        MultiChannelFilter[] filters,
        SignalShape[] signalShapes,
        WeightingCurveMode weightingCurveMode,
        WeightingData[] weightingDatas,
        InputLevelMode inputLevelMode,
        double inputLevel,
        VisualizationLevelMode visualiaztionMode,
        UserEqClusterFilter[] clusterUserEq,
        UserEqElementFilter[] elementsUserEq
    )
        {
            return await Task.Run<WeightedPoint3DdB[]>(() => {
                Guid uuid = Guid.NewGuid();
                var sw = Stopwatch.StartNew();
                Log.Debug($"CalcTotMapRealSPL2020 {uuid.ToString().Split('-')[0]} clusters : { string.Join(", ", clusters.Select(x => x.name))}");
                var emxClusterArray = Marshallers.ClusterMarshaller.Alloc_emxArray_CLUSTER(clusters);
                var csys_ptr = emxArrayCsys_ptr;
                var cluster_map_raw = Marshallers.ClusterMarshaller.Alloc_CLUSTER_MAP(map);

                var fTrans = acousticSettings.FTrans;
                var tWidth = acousticSettings.TransWidth;
                var visBand = acousticSettings.Visband;

                int pointsNumber = map.lpoints.GetLength(0);
                IntPtr totMap = Marshallers.Common.Alloc_emxArray_real32_T(new float[pointsNumber, octo_fract * 10]);
                IntPtr on_off = Marshallers.Common.Alloc_emxArray_boolean_T(onoff);
                var inp_clu_ptr = Marshallers.ClusterFilterMarshaller.Alloc_emxArray_CLU_INP_FILT(clusterUserEq);
                var elements_ptr = Marshallers.ElementFiltersMarshaller.Alloc_emxArray_CLU_ELEMENTS_FILT(elementsUserEq);
                // Logs the allocation time so far; the stopwatch keeps running until the final
                // log.
                Log.Trace($"CalcTotMapRealSPL2020 {uuid.ToString().Split('-')[0]} alloc raw data in {sw.ElapsedMilliseconds} ms");
                calc_tot_map(
                    totMap,
                    cluster_map_raw,
                    on_off,
                    fTrans,
                    tWidth
                    );

                IntPtr dB_ptr = Marshallers.Common.Alloc_emxArray_real32_T(new int[] { pointsNumber, 1 });

                var inputLevelPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
                var input_level_doubles = BitConverter.GetBytes(inputLevel);

                System.Runtime.InteropServices.Marshal.Copy(input_level_doubles, 0, inputLevelPtr, input_level_doubles.Length);

                var csys_ball_number = calc_tot_sou_N(emxClusterArray, csys_ptr);

                var headroms_dB = Marshallers.Common.Alloc_emxArray_real_T(new double[csys_ball_number]);
                var headrooms_whos = Marshallers.Common.Alloc_emxArray_uint16_T(new ushort[4, csys_ball_number]);

                var ma_ptrFilter = Marshallers.MultiChannelFilterMarshallers.Alloc_emxArray_MULTICHANNEL_FILTER(filters);
                var sweep_mode_add_dB = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);

                IntPtr errorCode = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
                var signal_shape_freqs = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
                var signal_shape_values_dB = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());

                var weightingDataFrequencies = Marshallers.Common.Alloc_emxArray_real_T(weightingDatas.Select(x => x.Frequency).ToArray());
                var weightingDataValues = Marshallers.Common.Alloc_emxArray_real_T(weightingDatas.Select(x => x.dB).ToArray());

                var cl_inp_level_mode = (ushort)(int)inputLevelMode;
                var cl_visualization_level_mode = (ushort)(int)visualiaztionMode;
                var cl_wheighting_curve_mode = (ushort)(byte)weightingCurveMode;

                var weighted_dB_ptr = Marshallers.Common.Alloc_emxArray_real32_T(new int[] { pointsNumber, 1 });

                calc_map_band_dB_realSPL(
                    dB_ptr,
                    headroms_dB,
                    headrooms_whos,
                    totMap,
                    visBand,
                    signal_shape_freqs,
                    signal_shape_values_dB,
                    cl_inp_level_mode,
                    cl_visualization_level_mode,
                    inputLevelPtr,
                    emxClusterArray,
                    csys_ptr,
                    ma_ptrFilter,
                    cl_wheighting_curve_mode,
                    weightingDataFrequencies,
                    weightingDataValues,
                    inp_clu_ptr,
                    elements_ptr,
                    weighted_dB_ptr,
                    sweep_mode_add_dB,
                    errorCode
                );
                var dB = Marshallers.Common.emxArray_real32_TtoFloatArray(dB_ptr);
                var weighted_dB = Marshallers.Common.emxArray_real32_TtoFloatArray(weighted_dB_ptr);

                var result = new WeightedPoint3DdB[pointsNumber];
                for (var j = 0; j < result.Length; j++)
                {
                    result[j] = new WeightedPoint3DdB();
                    result[j].x = map.lpoints[j, 0];
                    result[j].y = map.lpoints[j, 1];
                    result[j].z = map.lpoints[j, 2];
                    result[j].SPL = dB[j];
                    result[j].weightedSPL = weighted_dB[j];
                }

                Marshallers.Common.Release_emxArray(totMap);
                Marshallers.ClusterMarshaller.emxArray_CLUSTER_release(emxClusterArray);
                Marshallers.ClusterMarshaller.CLUSTER_MAP_release(cluster_map_raw);
                Marshallers.Common.Release_emxArray(on_off);
                Marshallers.Common.Release_emxArray(dB_ptr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(headroms_dB);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(headrooms_whos);
                Marshallers.MultiChannelFilterMarshallers.emxArray_MULTICHANNEL_FILTER_release(ma_ptrFilter);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(sweep_mode_add_dB);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(inputLevelPtr);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(errorCode);
                Marshallers.ClusterFilterMarshaller.emxArray_CLU_INP_FILT_release(inp_clu_ptr);
                Marshallers.ElementFiltersMarshaller.emxArray_CLU_ELEMENTS_FILT_release(elements_ptr);
                Marshallers.Common.Release_emxArray(signal_shape_freqs);
                Marshallers.Common.Release_emxArray(signal_shape_values_dB);
                Marshallers.Common.Release_emxArray(weightingDataFrequencies);
                Marshallers.Common.Release_emxArray(weightingDataValues);
                Marshallers.Common.Release_emxArray(weighted_dB_ptr);
                Log.Debug($"CalcTotMapRealSPL2020 {uuid.ToString().Split('-')[0]} in {sw.ElapsedMilliseconds} ms");
                return result;
            });
        }

        /// <summary>
        /// A frequency and dB pair. Arrays of these are split into two parallel native arrays,
        /// frequencies and values, in the same order.
        /// </summary>
        public struct SignalShape
        {
            public double Frequency;
            public double dB;
        }
        /// <summary>
        /// Same pair shape, used for the user weighting-curve points that are sent alongside the
        /// weighting mode.
        /// </summary>
        public struct WeightingData
        {
            public double Frequency;
            public double dB;
        }

        /// <summary>
        /// Values 0–7 are the curve codes the library receives. For example, C = 3 + 0x100 = 259,
        /// and (ushort)(byte) narrows it back to 3.
        /// </summary>
        public enum WeightingCurveMode : int
        {
            ZWeighting = 0,
            AWeighting = 1,
            BWeighting = 2,
            CWeighting = 3,
            DWeighting = 4,
            DynamicDiffuseField = 5,
            DynamicDirectField = 6,
            UserWeightingCurve = 7,
            // Names the later-version controllers use and send as weightedSPL keys (ToString), so
            // each is its own value; its low byte is the curve passed on. M has no curve above.
            M = 8,
            Z = ZWeighting + 0x100,
            Linear = ZWeighting + 0x200,
            SPL = ZWeighting + 0x300,
            A = AWeighting + 0x100,
            B = BWeighting + 0x100,
            C = CWeighting + 0x100,
            D = DWeighting + 0x100,
            DirectSound = DynamicDirectField + 0x100,
            Custom = UserWeightingCurve + 0x100,
            I = UserWeightingCurve + 0x200
        }

        /// <summary>
        /// Sent as ushort. It also chooses which read-back value FrequencyResponse2020 adds to its
        /// dB matrix.
        /// </summary>
        public enum InputLevelMode : int
        {
            ClasterMax = 0,
            DbuUserInput = 1
        }

        /// <summary>
        /// Sent as ushort vis_level_mode to the level and scaling calls.
        /// </summary>
        public enum VisualizationLevelMode : int
        {
            Independent = 0,
            Dependent = 1
        }

        /// <summary>
        /// Magnitude, phase and frequency hold oct_fract * 10 values each; the impulse response and
        /// time axis hold impulseSize values. DelayCompensationMillisec is read back from the delay
        /// buffer, and DistanceDelayMillisec is calc_FR_IR's return value.
        /// </summary>
        public struct FrequencyResponseOutData
        {
            public float[] PhaseUnwrappedRad;
            public float[] MagnitudeValues;
            public float[] FrequencyAxis;

            public float[] ImpulseResponse;
            public float[] TimeAxis;

            public double DelayCompensationMillisec;
            public double DistanceDelayMillisec;
        }
        /// <summary>
        /// Synchronous, single-cluster and single-point. calc_FR_IR fills preallocated magnitude,
        /// phase, frequency, impulse and time buffers. Unlike the level calls, the input level is
        /// passed by value. The delay compensation travels through an eight-byte buffer whose value
        /// after the call is returned.
        /// </summary>
        public static FrequencyResponseOutData FrequencyResponseWithPhase(Point3D point,
                            int oct_fract,
                            LatitudeCluster cluster,
                            System.IntPtr emxArrayCsys_ptr,
                            AcousticSettings acousticSettings,
                            MultiChannelFilter[] filters,
                            InputLevelMode inputLevelMode,
                            double inputLevel,
                            ushort impulseSize,
                            uint sampleRate,
                            DelayCompensationMode delayCompensationMode,
                            double delayCompensation,
                            UserEqClusterFilter[] clusterUserEq,
                            UserEqElementFilter[] elementsUserEq
                            )
        {
            // Thrown directly to the caller, since this method is not async.
            if (emxArrayCsys_ptr == IntPtr.Zero)
            {
                throw new NotSupportedException("InitCsysArray should be called before to use this method");
            }
            // Only this cluster is marshalled, as a single CLUSTER and not an array; it is freed
            // with CLUSTER_release.
            var cluster_raw = Marshallers.ClusterMarshaller.Alloc_CLUSTER(cluster);
            var csys_ptr = emxArrayCsys_ptr;

            var atTemp = acousticSettings.Temperature;
            var atHumidity = acousticSettings.Humidity;
            var atPressure = acousticSettings.Pressure;

            byte ao = acousticSettings.AirAbsorption ? (byte)1 : (byte)0;

            IntPtr inp_clu_ptr = Marshallers.ClusterFilterMarshaller.Alloc_emxArray_CLU_INP_FILT(clusterUserEq);
            IntPtr elements_ptr = Marshallers.ElementFiltersMarshaller.Alloc_emxArray_CLU_ELEMENTS_FILT(elementsUserEq);

            // Seeded with the caller's delayCompensation. The value found in the buffer after the
            // call is what ends up in DelayCompensationMillisec, so any change made on the native
            // side is reported.
            var delayCompensationPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            var delayCompensationMilisecDouble = BitConverter.GetBytes(delayCompensation);
            System.Runtime.InteropServices.Marshal.Copy(delayCompensationMilisecDouble, 0, delayCompensationPtr, delayCompensationMilisecDouble.Length);

            IntPtr outPtr = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();

            Guid uuid = Guid.NewGuid();
            var globalSw = Stopwatch.StartNew();
            Log.Debug($"FrequencyResponseWithPhase {uuid.ToString().Split('-')[0]} point: x: {point.x} y: {point.y} z:{point.z} cluster : {cluster.name}");
            calc_ambient_param(outPtr, atTemp, atHumidity, atPressure);
            var filterPtr = Marshallers.MultiChannelFilterMarshallers.Alloc_emxArray_MULTICHANNEL_FILTER(filters);
            // The point is packed as x, y, z to match the three-double array the import declares.
            var coord = new double[3];
            coord[0] = point.x;
            coord[1] = point.y;
            coord[2] = point.z;

            var cl_inp_level_mode = (ushort)(int)inputLevelMode;
            // Outputs are allocated at their final lengths before the call; for example,
            // resolution 24 and impulseSize 1024 give three 240-float and two 1024-float arrays.
            var magnitudeValuesDb = Marshallers.Common.Alloc_emxArray_real32_T(new float[oct_fract * 10]);
            var phaseUnwrappedRad = Marshallers.Common.Alloc_emxArray_real32_T(new float[oct_fract * 10]);
            var frequencyAxis = Marshallers.Common.Alloc_emxArray_real32_T(new float[oct_fract * 10]);
            var impulseResponse = Marshallers.Common.Alloc_emxArray_real32_T(new float[impulseSize]);
            var timeAxis = Marshallers.Common.Alloc_emxArray_real32_T(new float[impulseSize]);
            var distDelayMs = calc_FR_IR(
                coord,
                (ushort)oct_fract,
                cluster_raw,
                filterPtr,
                csys_ptr,
                outPtr,
                inp_clu_ptr,
                elements_ptr,
                ao,
                (ushort)delayCompensationMode,
                sampleRate,
                impulseSize,
                cl_inp_level_mode,
                inputLevel,
                delayCompensationPtr,
                magnitudeValuesDb,
                phaseUnwrappedRad,
                frequencyAxis,
                impulseResponse,
                timeAxis);

            var bufferDouble = new double[1];
            System.Runtime.InteropServices.Marshal.Copy(delayCompensationPtr, bufferDouble, 0, 1);
            var delayCompMs = bufferDouble[0];
            var magnitudeValuesDbFloat = Marshallers.Common.emxArray_real32_TtoFloatArray(magnitudeValuesDb);
            var phaseUnwrappedRadFloat = Marshallers.Common.emxArray_real32_TtoFloatArray(phaseUnwrappedRad);
            var frequencyAxisFloat = Marshallers.Common.emxArray_real32_TtoFloatArray(frequencyAxis);
            var impulseResponseFloat = Marshallers.Common.emxArray_real32_TtoFloatArray(impulseResponse);
            var timeAxisFloat = Marshallers.Common.emxArray_real32_TtoFloatArray(timeAxis);



            var output = new FrequencyResponseOutData()
            {
                DelayCompensationMillisec = delayCompMs,
                MagnitudeValues = magnitudeValuesDbFloat,
                PhaseUnwrappedRad = phaseUnwrappedRadFloat,
                FrequencyAxis = frequencyAxisFloat,
                TimeAxis = timeAxisFloat,
                ImpulseResponse = impulseResponseFloat,
                DistanceDelayMillisec = distDelayMs
            };
            Log.Debug($"FrequencyResponseWithPhase uuid {uuid.ToString().Split('-')[0]} in {globalSw.ElapsedMilliseconds} ms");
            // Everything allocated here is freed after the copies are made; the returned struct
            // holds managed arrays only.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(delayCompensationPtr);
            Marshallers.Common.Release_emxArray(magnitudeValuesDb);
            Marshallers.Common.Release_emxArray(phaseUnwrappedRad);
            Marshallers.Common.Release_emxArray(frequencyAxis);
            Marshallers.Common.Release_emxArray(impulseResponse);
            Marshallers.Common.Release_emxArray(timeAxis);
            AmbientParametersMarshallers.AMBIENT_PARAM_release(outPtr);
            Marshallers.ClusterFilterMarshaller.emxArray_CLU_INP_FILT_release(inp_clu_ptr);
            Marshallers.ElementFiltersMarshaller.emxArray_CLU_ELEMENTS_FILT_release(elements_ptr);
            Marshallers.ClusterMarshaller.CLUSTER_release(cluster_raw);
            Marshallers.MultiChannelFilterMarshallers.emxArray_MULTICHANNEL_FILTER_release(filterPtr);
            return output;
        }


        /// <summary>
        /// Computes cluster maps for the points, then sums them with every cluster switched on. It
        /// runs the level step to obtain the input level and sweep add that are written back. The
        /// returned matrix is built here from the amplitude-squared total map, with one dB value
        /// per point and bin, and comes with a matching frequency axis.
        /// </summary>
        public static Tuple<float[,], float[]> FrequencyResponse2020(
                Point3D[] points,
                int oct_fract,
                LatitudeCluster[] clusters,
                System.IntPtr emxArrayCsys_ptr,
                AcousticSettings acousticSettings,
                MultiChannelFilter[] filters,
                SignalShape[] signalShapes,
                WeightingCurveMode weightingCurveMode,
                WeightingData[] weightingDatas,
                InputLevelMode inputLevelMode,
                double inputLevel,
                VisualizationLevelMode visualizationMode,
                UserEqClusterFilter[] clusterUserEq,
                UserEqElementFilter[] elementsUserEq

            )
        {
            if (emxArrayCsys_ptr == IntPtr.Zero)
            {
                throw new NotSupportedException("InitCsysArray should be called before to use this method");
            }
            var emxClusterArray = Marshallers.ClusterMarshaller.Alloc_emxArray_CLUSTER(clusters);
            var csys_ptr = emxArrayCsys_ptr;

            var cluster_map_raw = Marshallers.ClusterMarshaller.Alloc_CLUSTER_MAP(points, oct_fract, clusters.Length);


            var atTemp = acousticSettings.Temperature;
            var atHumidity = acousticSettings.Humidity;
            var fTrans = acousticSettings.FTrans;
            var tWidth = acousticSettings.TransWidth;
            var atPressure = acousticSettings.Pressure;
            var visBand = acousticSettings.Visband;

            byte ao = acousticSettings.AirAbsorption ? (byte)1 : (byte)0;

            double[] tot_time = new double[4];
            IntPtr inp_clu_ptr = Marshallers.ClusterFilterMarshaller.Alloc_emxArray_CLU_INP_FILT(clusterUserEq);
            IntPtr elements_ptr = Marshallers.ElementFiltersMarshaller.Alloc_emxArray_CLU_ELEMENTS_FILT(elementsUserEq);
            IntPtr errorCode = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);

            IntPtr inputLevelPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            var input_level_doubles = BitConverter.GetBytes(inputLevel);
            System.Runtime.InteropServices.Marshal.Copy(input_level_doubles, 0, inputLevelPtr, input_level_doubles.Length);

            IntPtr outPtr = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            Guid uuid = Guid.NewGuid();
           
            var globalSw = Stopwatch.StartNew();
            Log.Debug($"FrequencyResponse2020 {uuid.ToString().Split('-')[0]} points : {points.Length} clusters : { string.Join(", ", clusters.Select(x => x.name))}");
            calc_ambient_param(outPtr, atTemp, atHumidity, atPressure);
            var filterPtr = Marshallers.MultiChannelFilterMarshallers.Alloc_emxArray_MULTICHANNEL_FILTER(filters);

            // The same map step as CalcClusterMap, but synchronous and kept native so that
            // calc_tot_map can read it directly.
            calc_cluster_maps_EP(cluster_map_raw, emxClusterArray, filterPtr, csys_ptr, outPtr, ao, inp_clu_ptr, elements_ptr, errorCode, tot_time);
            IntPtr totMap = Marshallers.Common.Alloc_emxArray_real32_T(new float[points.Length, oct_fract * 10]);
            // Every cluster is enabled; unlike CalcTotMapRealSPL2020, this method has no onoff
            // parameter.
            bool[] clustersEnabled = new bool[clusters.Length];
            for (int i = 0; i < clusters.Length; i++)
            {
                clustersEnabled[i] = true;
            }
        
            IntPtr on_off = Marshallers.Common.Alloc_emxArray_boolean_T(clustersEnabled);
            calc_tot_map(
                totMap,
                cluster_map_raw,
                on_off,
                fTrans,
                tWidth
                );

            IntPtr dB_ptr = Marshallers.Common.Alloc_emxArray_real32_T(new int[] { points.Length, 1 });

            var csys_ball_number = calc_tot_sou_N(emxClusterArray, csys_ptr);

            var headroms_dB = Marshallers.Common.Alloc_emxArray_real_T(new double[csys_ball_number]);
            var headrooms_whos = Marshallers.Common.Alloc_emxArray_uint16_T(new ushort[4, csys_ball_number]);

            var sweep_mode_add_dB = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);

            IntPtr signal_shape_freqs = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
            IntPtr signal_shape_values_dB = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());

            IntPtr weightingDataFrequencies = Marshallers.Common.Alloc_emxArray_real_T(weightingDatas.Select(x => x.Frequency).ToArray());
            IntPtr weightingDataValues = Marshallers.Common.Alloc_emxArray_real_T(weightingDatas.Select(x => x.dB).ToArray());

            var cl_inp_level_mode = (ushort)(int)inputLevelMode;
            var cl_visualization_level_mode = (ushort)(int)visualizationMode;
            var cl_wheighting_curve_mode = (ushort)(byte)weightingCurveMode;

            IntPtr weighted_dB_ptr = Marshallers.Common.Alloc_emxArray_real32_T(new int[] { points.Length, 1 });

            calc_map_band_dB_realSPL(
                dB_ptr,
                headroms_dB,
                headrooms_whos,
                totMap,
                visBand,
                signal_shape_freqs,
                signal_shape_values_dB,
                cl_inp_level_mode,
                cl_visualization_level_mode,
                inputLevelPtr,
                emxClusterArray,
                csys_ptr,
                filterPtr,
                cl_wheighting_curve_mode,
                weightingDataFrequencies,
                weightingDataValues,
                inp_clu_ptr,
                elements_ptr,
                weighted_dB_ptr,
                sweep_mode_add_dB,
                errorCode
            );

            // Both pointer outputs are read after the level call: the input-level buffer, seeded
            // with inputLevel, and the sweep add.
            var bufferDouble = new double[1];
            System.Runtime.InteropServices.Marshal.Copy(inputLevelPtr, bufferDouble, 0, 1);
            var input_level_dBu = bufferDouble[0];
            System.Runtime.InteropServices.Marshal.Copy(sweep_mode_add_dB, bufferDouble, 0, 1);
            var sweepModeAdd = bufferDouble[0];

            // Reads the total map, giving points × (oct_fract * 10) amplitude-squared values.
            var dB_raw = Marshallers.Common.emxArray_real32_TtoFloatMatrix(totMap);

            // Stays 0 for any mode value other than the two checked below.
            var add = 0.0;

            //Adds sdBu to map data. If input level mode is DbuUserInput, relation between sdBu und Pa is set -2.214 dB.
            if (inputLevelMode == InputLevelMode.ClasterMax)
            {
                add = sweepModeAdd;
            }
            else if (inputLevelMode == InputLevelMode.DbuUserInput)
            {
                add = input_level_dBu - 2.214;
            }

            for (var i = 0; i < dB_raw.GetLength(0); i++)
            {
                for (var j = 0; j < dB_raw.GetLength(1); j++)
                {
                    // For example, DbuUserInput with 4 dBu gives add 1.786, and an
                    // amplitude-squared 1000 becomes 30 + 1.786 = 31.786 dB. A zero entry becomes
                    // negative infinity.
                    dB_raw[i, j] = (float)(10 * Math.Log10(dB_raw[i, j]) + add);
                }
            }

            // A fixed 1/48-octave grid of 480 points from 19.9725 Hz spans ten octaves, and every
            // step-th point is kept, where step = 48 / oct_fract. When oct_fract divides 48,
            // exactly oct_fract * 10 points are kept. For example, oct_fract 3 gives step 16 and
            // 30 points starting 19.97, 25.16, 31.70 Hz, and oct_fract 24 gives step 2 and 240
            // points.
            var startBand = 19.9725f;
            float[] dB_freq_axis_full = new float[480];
            float[] dB_freq_axis = new float[oct_fract * 10];
            var k = 0;
            var step = 48 / oct_fract;
            for (var i = 0; i < 480; i++)
            {
                dB_freq_axis_full[i] = (float)(startBand * Math.Pow(2, i / 48.0));
                if (i % step == 0)
                {

                    dB_freq_axis[k] = dB_freq_axis_full[i];
                    k = k + 1;
                }
            }
            Log.Debug($"FrequencyResponse2020 uuid {uuid.ToString().Split('-')[0]} in {globalSw.ElapsedMilliseconds} ms");
            // All native buffers are freed here, including the C_SYS-independent map buffers;
            // emxArrayCsys_ptr is left to the caller.
            AmbientParametersMarshallers.AMBIENT_PARAM_release(outPtr);
            Marshallers.Common.Release_emxArray(totMap);
            Marshallers.ClusterMarshaller.emxArray_CLUSTER_release(emxClusterArray);
            Marshallers.ClusterMarshaller.CLUSTER_MAP_release(cluster_map_raw);
            Marshallers.Common.Release_emxArray(on_off);
            Marshallers.Common.Release_emxArray(dB_ptr);
            Marshallers.Common.Release_emxArray(weighted_dB_ptr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(headroms_dB);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(headrooms_whos);
            Marshallers.MultiChannelFilterMarshallers.emxArray_MULTICHANNEL_FILTER_release(filterPtr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(sweep_mode_add_dB);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(inputLevelPtr);
            Marshallers.Common.Release_emxArray(signal_shape_freqs);
            Marshallers.Common.Release_emxArray(signal_shape_values_dB);
            Marshallers.Common.Release_emxArray(weightingDataFrequencies);
            Marshallers.Common.Release_emxArray(weightingDataValues);
            Marshallers.ClusterFilterMarshaller.emxArray_CLU_INP_FILT_release(inp_clu_ptr);
            Marshallers.ElementFiltersMarshaller.emxArray_CLU_ELEMENTS_FILT_release(elements_ptr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(errorCode);
            return new Tuple<float[,], float[]>(dB_raw, dB_freq_axis);
        }
        #endregion

        #region scalingSignal

        /// <summary>
        /// UInt16 values 1–4 are passed straight to calc_FR_IR; no member has the value 0.
        /// </summary>
        public enum DelayCompensationMode : UInt16
        {
            UseUserDelay = 1,
            UseUserDelayAsLatency = 2,
            UseJustDistance = 3,
            CalcBestDelay = 4
        }
        
        /// <summary>
        /// Runs the level scaling without points or maps. calc_scaling_signal fills the weighting
        /// signal (10 * oct_fract values), the per-source headrooms, the sweep add and the error
        /// code, and the input-level buffer is read back afterwards. Of the calculation methods
        /// here, it is the only one that reads the native error code.
        /// </summary>
        public static ScalingSignalDto ScalingSignal(
            int oct_fract,
            LatitudeCluster[] clusters,
            System.IntPtr emxArrayCsys_ptr,
            AcousticSettings acousticSettings,
            MultiChannelFilter[] filters,
            SignalShape[] signalShapes,
            InputLevelMode inputLevelMode,
            double inputLevel,
            VisualizationLevelMode visualizationMode,
            UserEqClusterFilter[] clusterUserEq,
            UserEqElementFilter[] elementsUserEq

        )
        {
            if (emxArrayCsys_ptr == IntPtr.Zero)
            {
                throw new NotSupportedException("InitCsysArray should be called before to use this method");
            }
            var emxClusterArray = Marshallers.ClusterMarshaller.Alloc_emxArray_CLUSTER(clusters);
            var csys_ptr = emxArrayCsys_ptr;

            var atTemp = acousticSettings.Temperature;
            var atHumidity = acousticSettings.Humidity;
            var atPressure = acousticSettings.Pressure;
            var visBand = acousticSettings.Visband;

            IntPtr inp_clu_ptr = Marshallers.ClusterFilterMarshaller.Alloc_emxArray_CLU_INP_FILT(clusterUserEq);
            IntPtr elements_ptr = Marshallers.ElementFiltersMarshaller.Alloc_emxArray_CLU_ELEMENTS_FILT(elementsUserEq);
            IntPtr errorCode = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);

            var inputLevelPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            var input_level_doubles = BitConverter.GetBytes(inputLevel);
            System.Runtime.InteropServices.Marshal.Copy(input_level_doubles, 0, inputLevelPtr, input_level_doubles.Length);

            IntPtr outPtr = AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            Guid uuid = Guid.NewGuid();
          
            var globalSw = Stopwatch.StartNew();
            Log.Debug($"ScalingSignal {uuid.ToString().Split('-')[0]} clusters : { string.Join(", ", clusters.Select(x => x.name))}");
            calc_ambient_param(outPtr, atTemp, atHumidity, atPressure);
         
            var filterPtr = Marshallers.MultiChannelFilterMarshallers.Alloc_emxArray_MULTICHANNEL_FILTER(filters);
            // The source count sizes the headroom outputs exactly as in the map calls.
            var ball_number = calc_tot_sou_N(emxClusterArray, csys_ptr);
            var headroms_dB = Marshallers.Common.Alloc_emxArray_real_T(new double[ball_number]);
            var headrooms_whos = Marshallers.Common.Alloc_emxArray_uint16_T(new ushort[4, ball_number]);
            var sweep_mode_add_dB = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);

            var signal_shape_freqs = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.Frequency).ToArray());
            var signal_shape_values_dB = Marshallers.Common.Alloc_emxArray_real_T(signalShapes.Select(x => x.dB).ToArray());

            // The enums are cast straight to ushort; this call takes no weighting mode.
            var inputLevelMode_par = (ushort)inputLevelMode;
            var visualizationMode_par = (ushort)visualizationMode;
            var octoFract = (ushort)oct_fract;

            var weighting_signal_dB = Marshallers.Common.Alloc_emxArray_real_T(new double[10 * oct_fract]);
            calc_scaling_signal(
                visBand,
                signal_shape_freqs,
                signal_shape_values_dB,
                inputLevelMode_par,
                visualizationMode_par,
                inputLevelPtr,
                filterPtr,
                emxClusterArray,
                csys_ptr,
                octoFract,
                inp_clu_ptr,
                elements_ptr,
                weighting_signal_dB,
                headroms_dB,
                headrooms_whos,
                sweep_mode_add_dB,
                errorCode
                );

            // Copied to managed arrays before release. headrooms_whos comes back holding the 4 × N
            // values.
            var headrooms_dBDouble = Marshallers.Common.emxArray_real_T_toDoubleArray(headroms_dB);
            var headrooms_whosUshort = Marshallers.Common.emxArray_uint16_TtoUshortArray(headrooms_whos);
            var weighting_signal_dBDouble = Marshallers.Common.emxArray_real_T_toDoubleArray(weighting_signal_dB);
            var result = new ScalingSignalDto();
            result.headroomsDb = headrooms_dBDouble;
            result.headroomsWhos = headrooms_whosUshort;
            result.weightingSignalDb = weighting_signal_dBDouble;

            var bufferDouble = new double[1];
            System.Runtime.InteropServices.Marshal.Copy(inputLevelPtr, bufferDouble, 0, 1);
            var inputLevelDbu = bufferDouble[0];
            System.Runtime.InteropServices.Marshal.Copy(sweep_mode_add_dB, bufferDouble, 0, 1);
            var sweepModeAdd = bufferDouble[0];

            result.inputLevelDbu = inputLevelDbu;
            result.sweepModeAddDb = sweepModeAdd;

            // The two bytes are read as a signed 16-bit value and reinterpreted as ushort, so a
            // native 65535 comes back as 65535 and not as -1.
            var errCode = System.Runtime.InteropServices.Marshal.ReadInt16(errorCode);
            result.errorCode = (ushort)errCode;
            Log.Debug($"calc_scaling_signal uuid {uuid.ToString().Split('-')[0]} in {globalSw.ElapsedMilliseconds} ms");

            AmbientParametersMarshallers.AMBIENT_PARAM_release(outPtr);
            Marshallers.ClusterMarshaller.emxArray_CLUSTER_release(emxClusterArray);
      
            System.Runtime.InteropServices.Marshal.FreeHGlobal(headroms_dB);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(headrooms_whos);
            Marshallers.MultiChannelFilterMarshallers.emxArray_MULTICHANNEL_FILTER_release(filterPtr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(sweep_mode_add_dB);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(inputLevelPtr);
            Marshallers.Common.Release_emxArray(signal_shape_freqs);
            Marshallers.Common.Release_emxArray(signal_shape_values_dB);
            Marshallers.Common.Release_emxArray(weighting_signal_dB);
          
            Marshallers.ClusterFilterMarshaller.emxArray_CLU_INP_FILT_release(inp_clu_ptr);
            Marshallers.ElementFiltersMarshaller.emxArray_CLU_ELEMENTS_FILT_release(elements_ptr);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(errorCode);
            return result;
        }


        #endregion scalingSignal

        /// <summary>
        /// Returns a native AMBIENT_PARAM already filled from the three values. The caller owns it
        /// and, as the calculation methods here do, should free it with AMBIENT_PARAM_release.
        /// </summary>
        public static IntPtr CalcAmbientParameterHelper(double temperature, double humidity, double pressure)
        {
            IntPtr param_ptr = Marshallers.AmbientParametersMarshallers.Alloc_AMBIENT_PARAM();
            calc_ambient_param(param_ptr, temperature, humidity, pressure);
            return param_ptr;
        }
    
        /// <summary>
        /// Builds an all-pass multichannel filter: elementNumber rows of 240 bins at 1+0i and zero
        /// delays, tagged with one system type. The bin count is fixed, matching what resolution 24
        /// gives elsewhere. The method also replaces the cached filter, so DummyFilterHelper
        /// afterwards returns the last filter built here.
        /// </summary>
        public static MultiChannelFilter[] GetDummyFilter(int elementNumber, int sysType)
        {
            var allPassFilter = new MultiChannelFilter()
            {
                sys_type_inds = new ushort[] { (ushort)sysType },
                FRs = new Marshallers.DoubleComplex[elementNumber, 240],
            };

            for (int i = 0; i < elementNumber; i++)
            {
                for (int j = 0; j < 240; j++)
                {
                    allPassFilter.FRs[i, j] = new Marshallers.DoubleComplex();
                    allPassFilter.FRs[i, j].re = 1;
                    allPassFilter.FRs[i, j].im = 0;
                }
            }
            allPassFilter.delays = new double[elementNumber];
            for (int i = 0; i < elementNumber; i++)
            {
                allPassFilter.delays[i] = 0;
            }
            var filter = new MultiChannelFilter[] { allPassFilter };
            _dummyFilterHelper = filter;
            return filter;
        }
        /// <summary>
        /// Shared cache behind DummyFilterHelper; it stays null until the getter or GetDummyFilter
        /// sets it.
        /// </summary>
        private static MultiChannelFilter[] _dummyFilterHelper = null;
        /// <summary>
        /// On first read, builds an all-pass filter with 8 elements and system type 1, then returns
        /// the same array instance every time after. A change made by one caller is therefore seen
        /// by all.
        /// </summary>
        public static MultiChannelFilter[] DummyFilterHelper
        {
            get
            {
                if (_dummyFilterHelper == null)
                {
                    var allPassFilter = new MultiChannelFilter()
                    {
                        sys_type_inds = new ushort[] { 1 },
                        FRs = new Marshallers.DoubleComplex[8, 240],
                    };
                    for (int i = 0; i < 8; i++)
                    {
                        for (int j = 0; j < 240; j++)
                        {
                            allPassFilter.FRs[i, j] = new Marshallers.DoubleComplex();
                            allPassFilter.FRs[i, j].re = 1;
                            allPassFilter.FRs[i, j].im = 0;
                        }
                    }
                    allPassFilter.delays = new double[8];
                    for (int i = 0; i < 8; i++)
                    {
                        allPassFilter.delays[i] = 0;
                    }
                    _dummyFilterHelper = new MultiChannelFilter[1] { allPassFilter};
                }
                return _dummyFilterHelper;
            }
        }

        /// <summary>
        /// Readies the pack's systems of each cluster at the resolution (as CreateClusters does) when
        /// readyAtResolution is set, after checking that clustersFiltersMapping gives each cluster its
        /// multichannel filter: a cluster without one is refused with ArgumentException.
        /// </summary>
        public static void SetupMultipleFilters(SmartClusterSettings[] clusters, Dictionary<string, int> clustersFiltersMapping, int resolution, SpeakerPack pack, bool readyAtResolution)
        {
            // A null clusters array is treated as empty. The mapping check and the readying happen
            // per cluster in order, so when a later cluster lacks a mapping, the earlier ones are
            // already readied before the exception.
            foreach (var cluster in clusters ?? new SmartClusterSettings[0])
            {
                if (clustersFiltersMapping == null || !clustersFiltersMapping.ContainsKey(cluster.clusterId))
                    throw new ArgumentException($"No multichannel filter is mapped for cluster {cluster.clusterId}");
                // pack.locker serialises CsysResolutionHelper calls on the same pack among threads
                // that take this lock.
                if (readyAtResolution)
                    lock (pack.locker)
                        LatitudeDataProvider.CsysResolutionHelper(cluster, null, pack, resolution);
            }
        }

        /// <summary>
        /// The levels of quick-map cells from the sources listed: each source adds the cell's level (the
        /// energetic mean of its Map, which holds the source's input gain already: the kernels' element
        /// gains carry it), summed energetically; no source leaves
        /// negative infinity. AWeight does the same after A-weighting each Map column, a column per
        /// octave of the ten-octave axis from 19.9725 Hz that the cluster maps are computed on.
        /// </summary>
        public static void Calc3DdB(ClusterMap[] maps, int resolution, NamedSensitivities[] list)
        {
            // Overwrites both fields on every map, replacing anything left by Calc3DdBSub or an
            // earlier call.
            foreach (var map in maps)
            {
                map.dBValue = SourcesLevel(map, list, false);
                map.AWeight = SourcesLevel(map, list, true);
            }
        }

        /// <summary>
        /// Adds the sources listed to the levels Calc3DdB gave the cells, energetically.
        /// </summary>
        public static void Calc3DdBSub(ClusterMap[] maps, int resolution, NamedSensitivities[] list)
        {
            foreach (var map in maps)
            {
                // Energetic sum of the old and new levels: for example, 90 dB plus 90 dB gives
                // 10·log10(2·10^9) ≈ 93.01 dB. A negative-infinity term adds zero energy, so
                // summing onto an empty result works.
                map.dBValue = 10 * Math.Log10(Math.Pow(10, map.dBValue / 10) + Math.Pow(10, SourcesLevel(map, list, false) / 10));
                map.AWeight = 10 * Math.Log10(Math.Pow(10, map.AWeight / 10) + Math.Pow(10, SourcesLevel(map, list, true) / 10));
            }
        }

        /// <summary>
        /// Averages the energy over every cell of Map, then adds 10·log10 of the source count,
        /// since each listed source contributes the same level. For example, a mean of 80 dB with 4
        /// sources gives 86.02 dB, and an empty list gives negative infinity.
        /// </summary>
        private static double SourcesLevel(ClusterMap map, NamedSensitivities[] list, bool aWeighted)
        {
            double energy = 0;
            for (var octave = 0; octave < map.Map.GetLength(1); octave++)
            {
                double weightingDb = 0;
                if (aWeighted)
                {
                    // The A-weighting (IEC 61672) at the octave's centre.
                    var fSquared = Math.Pow(19.9725 * Math.Pow(2, octave + 0.5), 2);
                    // fSquared is f², so fSquared * fSquared is f⁴. The +2.0 dB brings the curve
                    // to about 0 dB at 1 kHz. Octave 0 centres at about 28.25 Hz and octave 9 at
                    // about 14.46 kHz.
                    weightingDb = 20 * Math.Log10(12194.0 * 12194.0 * fSquared * fSquared / ((fSquared + 20.6 * 20.6) * Math.Sqrt((fSquared + 107.7 * 107.7) * (fSquared + 737.9 * 737.9)) * (fSquared + 12194.0 * 12194.0))) + 2.0;
                }
                // The weighting is added in dB before conversion, so each cell contributes 10^((L
                // + A)/10) of energy.
                for (var row = 0; row < map.Map.GetLength(0); row++)
                    energy += Math.Pow(10, (map.Map[row, octave] + weightingDb) / 10);
            }
            // Map.Length counts every cell, so this is the mean over rows and octaves together.
            var level = 10 * Math.Log10(energy / map.Map.Length);
            return level + 10 * Math.Log10(list.Length);
        }
    }
}
