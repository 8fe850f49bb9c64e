/*
 * Wraps two native libraries, calc_array_geom and venue_geom_engine, behind static methods that
 * copy managed loudspeaker, venue and acoustic settings into native structures, call one or more
 * entry points, and convert the outputs back to managed objects. Each method that calls native
 * code allocates native copies of its inputs through the marshaller classes, sizes output buffers
 * from its inputs or from an earlier native sizing call, makes the call, reads the results back,
 * and then releases its own native allocations. Cluster creation converts each settings entry
 * through LatitudeDataProvider, computes geometry with calc_array_geom_EP, and completes a cluster
 * with one of the fill_*_cluster entry points. The autosplay paths build venue sections with
 * SectionBuilder, derive compact sections and target-point counts, and only then run the splay
 * optimizer. The static constructor initializes both libraries before any entry point can be
 * reached.
 */
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using static MISADEX.SM.Marshallers.Common;

namespace MISADEX.SM
{
    /// <summary>
    /// Holds no state apart from the logger: every native buffer is created and freed within a
    /// single call, except the C_SYS pointer a caller passes to AcousticAutosplay, which stays the
    /// caller's to release.
    /// </summary>
    public static class LineArrayEngine
    {
        /// <summary>
        /// Assigned in the static constructor after both native initializers have run, and used
        /// only for the Trace lines that time the batch Create* methods.
        /// </summary>
        static Logger Log;

        #region DLL_BINDING

        /// <summary>
        /// Returns its result directly as a double. CalcMaxFreq is the only caller and supplies the
        /// segment emxArray, the reference point and the ambient parameters it allocates for the
        /// call.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_max_freq_simple")]
        static extern double calc_max_freq_simple(IntPtr emxArray_AREAS_SEGM, double[] ref_point, double points_res,
            IntPtr b_AMBIENT_PARAM, double ref_rel_dist, double att_ref_dB);


        /// <summary>
        /// Writes into a geometry structure that the caller has already sized from Gel_N. Arguments
        /// go in the order geometry, bar emxArray, box emxArray, mechanical settings, and every
        /// caller in this class follows that order.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_array_geom_EP")]
        static extern void calc_array_geom_EP(IntPtr b_ARRAY_GEOM, IntPtr bar, IntPtr box, IntPtr b_MECH_ARRAY_SET);

        /// <summary>
        /// Used by AutoSplay. The mechanical settings pointer is both input and output, because
        /// AutoSplay reads the new splay back from it. sys_type_range is the two-element array from
        /// calc_points_N, and targ_points is the matrix that calc_targ_points filled.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "autosplay")]
        static extern void autosplay(
            IntPtr b_MECH_ARRAY_SET, 
            IntPtr splay_fine_steps, 
            IntPtr box2venue_ang_dist, 
            IntPtr Z_1stpoint_offset, 
            byte main_bar_meth, 
            double main_bar_step, 
            IntPtr targ_points, 
            ushort[] sys_type_range, 
            IntPtr bar, 
            IntPtr box
        );

        /// <summary>
        /// Writes one ushort per compact section into C_SECT_dims. CalcCompactSectionDim sizes that
        /// buffer from the group_inds of the last section.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_C_SECT_dims")]
        static extern void calc_C_SECT_dims(IntPtr C_SECT_dims, IntPtr b_SECT, double first_dist, double overshoot);

        /// <summary>
        /// Fills a C_SECT emxArray that was preallocated with the dimensions calc_C_SECT_dims
        /// returned for the same first_dist and overshoot values.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "convert_sect")]
        static extern void convert_sect(IntPtr b_C_SECT, IntPtr b_SECT, double first_dist, double overshoot);

        /// <summary>
        /// Called once, from the static constructor, before any other calc_array_geom entry point.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_array_geom_initialize")]
        static extern void calc_array_geom_initialize();

        /// <summary>
        /// Writes a single ushort count through points_N and two values into sys_type_range. A
        /// ushort[] is blittable, so the native writes land directly in the managed array that the
        /// caller holds.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_points_N")]
        static extern void calc_points_N(IntPtr b_MECH_ARRAY_SET, ushort sys_types_to_skip, ushort sys_type2splay_N, IntPtr points_N
          , ushort[] sys_type_range);

        /// <summary>
        /// Fills a preallocated points-by-4 targ_points matrix from the compact sections and
        /// stretch_fact.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_targ_points")]
        static extern void calc_targ_points(IntPtr b_C_SECT, double stretch_fact, IntPtr targ_points);

        [DllImport("calc_array_geom", EntryPoint = "autosplay_acou_targpoints")]
        static extern void autosplay_acou_targpoints(IntPtr b_MECH_ARRAY_SET
            , IntPtr ELEC_ARRAY_SET
            , IntPtr CLU
            , IntPtr b_C_SYS
            , IntPtr b_AMBIENT_PARAM
            , ushort oct_fract
            , IntPtr bar
            , IntPtr box
            , IntPtr b_C_SECT
            , IntPtr b_AREAS_SEGM
            , double points_res
            , IntPtr b_ACOU_METRICS_SET
            , ushort[] sys_type_range
            , byte main_bar_meth
            , IntPtr targ_points
            , double[] stretch_factor_range
            , ushort stretch_factor_steps_N
            , double SPL_FR_slider
            , IntPtr priorities
            , IntPtr areas_targ_SPL);

        /// <summary>
        /// Called by AcousticAutosplay. Unlike autosplay, it takes raw SECT sections together with
        /// first_dist and overshoot. It writes scalar results through final_SPL_delta and
        /// stretch_fact, and array results into testpoints, SPLs and norm_FRs, all of which the
        /// caller preallocates.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "autosplay_acou_z_wrap_2023")]
        static extern void autosplay_acou_z_wrap_2023(IntPtr b_MECH_ARRAY_SET
            , IntPtr ELEC_ARRAY_SET
            , IntPtr CLU
            , IntPtr b_C_SYS
            , IntPtr b_AMBIENT_PARAM
            , ushort oct_fract
            , IntPtr bar
            , IntPtr box
            , double max_top_height
            , double min_bottom_height
            , byte height_YN
            , double box2venue_ang_thres
            , IntPtr b_SECT
            , double first_dist
            , double overshoot
            , IntPtr b_AREAS_SEGM
            , double points_res
            , IntPtr b_ACOU_METRICS_SET
            , ushort[] sys_type_range
            , byte main_bar_meth
            , IntPtr targ_points
            , double[] stretch_factor_range
            , ushort opt_steps_N
            , double targ_SPL_delta
            , ushort mode
            , IntPtr final_SPL_delta
            , IntPtr stretch_fact
            , IntPtr testpoints
            , IntPtr SPLs
            , IntPtr norm_FRs
                                            );

        /// <summary>
        /// Returns the test-point count as a double. AcousticAutosplay truncates it to int to size
        /// the testpoints, SPLs and norm_FRs buffers.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_testpoints_N_only_front")]
        static extern double calc_testpoints_N_only_front(IntPtr b_AREAS_SEGM, double points_res, double first_dist, double[] ref_point);

        /// <summary>
        /// Writes one double through each of the first three pointers. CalcAlignDelay allocates 8
        /// bytes for each and frees them after copying the values out.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "calc_align_delay")]
        static extern void calc_align_delay(IntPtr curr_clu_delay, IntPtr point2ref_dist, IntPtr point2curr_dist, IntPtr ref_clu, IntPtr curr_clu, double[] point_xyz, double c);

        /// <summary>
        /// Completes CLU from one array's geometry and its mechanical and electrical settings. The
        /// geometry must already have been computed by calc_array_geom_EP.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "fill_array_cluster")]
        static extern void fill_array_cluster(IntPtr CLU, IntPtr NAME, IntPtr b_ARRAY_GEOM, IntPtr b_MECH_ARRAY_SET, IntPtr b_ELEC_ARRAY_SET);

        /// <summary>
        /// Point-source counterpart of fill_array_cluster: it takes no geometry, only the
        /// mechanical and electrical point-source structures.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "fill_ps_cluster")]
        static extern void fill_ps_cluster(IntPtr CLU, IntPtr NAME, IntPtr b_MECH_PS_SET, IntPtr b_ELEC_PS_SET);


        /// <summary>
        /// Multi-array variant that takes emxArrays of geometries, mechanical settings and
        /// electrical settings with one entry per array. CreateClusterMatrix also passes the
        /// cluster's three filter fields as separate scalars, with the boolean converted to a byte.
        /// </summary>
        [DllImport("calc_array_geom", EntryPoint = "fill_homo_multiple_array_cluster")]
        static extern void fill_homo_multiple_array_cluster(IntPtr CLU, IntPtr NAME, IntPtr b_ARRAY_GEOM, IntPtr b_MECH_ARRAY_SET, IntPtr b_ELEC_ARRAY_SET,
            ushort inp_filter_ind, byte elements_filter_YN, ushort multich_filter_ind);

        [DllImport("calc_array_geom", EntryPoint = "fill_multiple_array_cluster")]
        static extern void fill_multiple_array_cluster(IntPtr CLU, IntPtr NAME, IntPtr b_ARRAY_GEOM, IntPtr b_MECH_ARRAY_SET, IntPtr b_ELEC_ARRAY_SET,
            ushort inp_filter_ind, byte elements_filter_YN, ushort multich_filter_ind);


        /// <summary>
        /// Initializes venue_geom_engine. Called once, from the static constructor.
        /// </summary>
        [DllImport("venue_geom_engine", EntryPoint = "make_ASsect_initialize")]
        static extern void make_ASsect_initialize();

        /// <summary>
        /// Second pass of SectionBuilder. It fills sections that were preallocated from
        /// calc_SECT_dim_ord_EP's counts, following the ord_inds ordering and the caller's distance
        /// and height thresholds.
        /// </summary>
        [DllImport("venue_geom_engine", EntryPoint = "make_ASsect_EP")]
        static extern void make_ASsect_EP(IntPtr b_SECT, IntPtr ord_inds, IntPtr b_SEGM, double[] ref_point, double dist_diff_thres, double h_diff_thres);

        /// <summary>
        /// First pass of SectionBuilder. It writes one point count per segment into SECT_points_N
        /// and an ordering into ord_inds; the caller sizes both buffers to the segment count.
        /// </summary>
        [DllImport("venue_geom_engine", EntryPoint = "calc_SECT_dim_ord_EP")]
        static extern void calc_SECT_dim_ord_EP(IntPtr SECT_points_N, IntPtr ord_inds, IntPtr b_SEGM, double[] ref_point);
        #endregion

        /// <summary>
        /// Runs once, before any member of the class is first used, so both native libraries are
        /// initialized before any entry point is called. If either initializer throws, every later
        /// access to the class raises TypeInitializationException for the rest of the process.
        /// </summary>
        static LineArrayEngine()
        {
            LineArrayEngine.calc_array_geom_initialize();
            LineArrayEngine.make_ASsect_initialize();
            Log = NLog.LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Builds one LatitudeCluster per settings entry, keyed by clusterId. A null input returns
        /// an empty dictionary. A repeated clusterId makes Dictionary.Add throw ArgumentException
        /// after the earlier clusters have already been built. Each entry first gets resolution
        /// handling against the shared pack, then is converted to mechanical and electrical
        /// settings and passed to CreateCluster along with fresh array copies of pack.bars and
        /// pack.boxes.
        /// </summary>
        public static Dictionary<string, LatitudeCluster> CreateClusters(SmartClusterSettings[] clusters, int resolution, SpeakerPack pack)
        {
            Dictionary<string, LatitudeCluster> endpointCluster = new Dictionary<string, LatitudeCluster>();
            // The first GUID segment tags the start log line and the full GUID tags the end line,
            // so the two lines can be matched by that prefix.
            var guid = Guid.NewGuid();
            var stamp = guid.ToString().Split('-')[0];
            var stopwatch = Stopwatch.StartNew();


            // The null-coalescing fallback keeps string.Join working when clusters is null, so the
            // start line is still logged.
            Log.Trace("CreateClusters " + stamp + " clusters : " + string.Join(", ", clusters?.Select(x => x.clusterId) ?? Enumerable.Empty<string>()));

            if (clusters != null)
                clusters.ToList().ForEach(cluster =>
                {
                    // Only the resolution helper call runs under pack.locker. Settings conversion
                    // and cluster creation happen after the lock has been released.
                    lock (pack.locker)
                        LatitudeDataProvider.CsysResolutionHelper(cluster, null, pack, resolution);

                    // Item1 is the MechanicalArraySettings and Item2 the
                    // ElectronicalArraySettings, in the same order as CreateCluster's last two
                    // parameters.
                    var settings = LatitudeDataProvider.SettingsConverter(cluster, pack.bars, pack.mecSys);
                    endpointCluster.Add(cluster.clusterId, CreateCluster(cluster.clusterId, pack.bars.ToArray(), pack.boxes.ToArray(), settings.Item1, settings.Item2));
                });

            stopwatch.Stop();
            Log.Trace($"CreateClusters {guid} in {stopwatch.ElapsedMilliseconds} ms");

            return endpointCluster;
        }

        /// <summary>
        /// Builds one combined LatitudeCluster per matrix, keyed by matrixId. A null or empty input
        /// returns an empty dictionary. Within a matrix, each element gets resolution handling
        /// under pack.locker and settings conversion, and its settings are stored under its
        /// clusterId. A repeated clusterId inside one matrix, or a repeated matrixId, makes Add
        /// throw ArgumentException.
        /// </summary>
        public static Dictionary<string, LatitudeCluster> CreateClustersMatrix(SmartClusterMatrix[] matrixes, int resolution, SpeakerPack pack)
        {
            var endpointMatrixes = new Dictionary<string, LatitudeCluster>();

            var stopwatch = Stopwatch.StartNew();


            Log.Trace("CreateClustersMatrix - matrixes : " + string.Join(", ", matrixes?.Select(x => x.matrixId) ?? Enumerable.Empty<string>()));

            if (matrixes != null && matrixes.Length != 0)
                for (var i = 0; i < matrixes.Length; i++)
                {
                    var geometries = new Dictionary<string, ArrayGeometry>();

                    var mecSettings = new Dictionary<string, MechanicalArraySettings>();
                    var elecSettings = new Dictionary<string, ElectronicalArraySettings>();

                    for (var j = 0; j < matrixes[i].matrixElements.Count; j++)
                    {
                        lock (pack.locker)
                            LatitudeDataProvider.CsysResolutionHelper(matrixes[i].matrixElements[j], null, pack, resolution);

                        var settings = LatitudeDataProvider.SettingsConverter(matrixes[i].matrixElements[j], pack.bars, pack.mecSys);


                        // Both settings dictionaries are filled in element order.
                        // CreateClusterMatrix later reads their Values by position alongside
                        // matrixElements, so the two orders must stay aligned.
                        mecSettings.Add(matrixes[i].matrixElements[j].clusterId, settings.Item1);
                        elecSettings.Add(matrixes[i].matrixElements[j].clusterId, settings.Item2);
                        geometries.Add(matrixes[i].matrixElements[j].clusterId, CreateClusterGeometry(pack.bars.ToArray(), pack.boxes.ToArray(), settings.Item1));
                    }
                    endpointMatrixes.Add(matrixes[i].matrixId, CreateClusterMatrix(matrixes[i].matrixId, matrixes[i].matrixElements.ToArray(), pack.bars.ToArray(), pack.boxes.ToArray(), mecSettings, elecSettings));
                }

            stopwatch.Stop();
            Log.Trace($"CreateClustersMatrix in {stopwatch.ElapsedMilliseconds} ms");

            return endpointMatrixes;
        }

        /// <summary>
        /// Point-source counterpart of CreateClusters. It is keyed by arrayId and uses the
        /// point-source resolution helper and settings converter; null input returns an empty
        /// dictionary, and a repeated arrayId throws from Add.
        /// </summary>
        public static Dictionary<string, LatitudeCluster> CreatePointSources(PointSourcesSettings[] pointSources, int resolution, SpeakerPack pack)
        {
            Dictionary<string, LatitudeCluster> endpointCluster = new Dictionary<string, LatitudeCluster>();
            var guid = Guid.NewGuid();
            var stamp = guid.ToString().Split('-')[0];
            var stopwatch = Stopwatch.StartNew();


            Log.Trace("CreatePointSources " + stamp + " clusters : " + string.Join(", ", pointSources?.Select(x => x.arrayId) ?? Enumerable.Empty<string>()));

            if (pointSources != null)
                pointSources.ToList().ForEach(pointSource =>
                {

                    // As in CreateClusters, only the resolution helper holds the pack lock.
                    lock (pack.locker)
                        LatitudeDataProvider.CsysResolutionHelperPointSource(pointSource, pack, resolution);

                    var settings = LatitudeDataProvider.PointSourceSettingsConverter(pointSource, pack.bars, pack.mecSys);
                    endpointCluster.Add(pointSource.arrayId, CreatePointSource(pointSource.arrayId, pack.bars.ToArray(), pack.boxes.ToArray(), settings.Item1, settings.Item2));
                });

            stopwatch.Stop();
            Log.Trace($"CreatePointSources {guid} in {stopwatch.ElapsedMilliseconds} ms");

            return endpointCluster;
        }




        /// <summary>
        /// Makes two native calls: calc_array_geom_EP computes the array geometry from bars, boxes
        /// and mechanical settings, and fill_array_cluster then completes a cluster template from
        /// that geometry and the electrical settings. The template's per-system buffers are
        /// zero-filled and sized from the sum of box_N. Example: box_N {4, 2} gives barsNum 6, so
        /// sys_pos is 6 by 6 and sys_gains and sys_delays each hold 6 entries.
        /// </summary>
        public static LatitudeCluster CreateCluster(string name,
            LatitudeBar[] bars,
            Box[] boxes,
            MechanicalArraySettings mecSettings,
            ElectronicalArraySettings elSettings)
        {
            var geo = new ArrayGeometry();

            // User populates an MechanicalArraySettings structure, allocating memory, and
            // invokes calc_array_geom().
            IntPtr emxArrayBar_ptr = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            // emxArrayBar_ptr holds the boxes and emxArrayBox_ptr holds the bars. The geometry
            // call passes them in the native bar-then-box order, and each pointer is released with
            // the release function that matches its contents.
            IntPtr emxArrayBox_ptr = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);

            IntPtr b_MECH_ARRAY_SET_ptr = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(mecSettings);
            // The geometry buffer is sized from Gel_N before calc_array_geom_EP fills it.
            IntPtr b_ARRAY_GEOM_ptr = ArrayGeomMarshallers.Alloc_ARRAY_GEOM(mecSettings.Gel_N);

            calc_array_geom_EP(b_ARRAY_GEOM_ptr, emxArrayBox_ptr, emxArrayBar_ptr, b_MECH_ARRAY_SET_ptr);

            geo = ArrayGeomMarshallers.ARRAY_GEOMtoArrayGeometry(b_ARRAY_GEOM_ptr);


            var clu = new LatitudeCluster();
            var barsNum = 0; foreach (var i in mecSettings.box_N) barsNum += i;
            clu.name = name;
            clu.pos = new double[] { 0, 0, 0, 0, 0, 0 };
            clu.sys_N = mecSettings.box_N;
            clu.sys_ind = mecSettings.box_inds;
            clu.sys_pos = new double[barsNum, 6];
            // The single-array template uses inp_filter_ind 1 and elements_filter_YN true. The
            // matrix path uses 0 for inp_filter_ind.
            clu.inp_filter_ind = 1;
            clu.Gpreset_inds = elSettings.Gpreset_inds;
            clu.Ipreset_inds = elSettings.Ipreset_inds;
            clu.sys_gains = new double[barsNum];
            clu.sys_delays = new double[barsNum];
            clu.multi_filter_ind = 0;
            clu.elements_filter_YN = true;

            // The template is copied into native memory and fill_array_cluster writes into that
            // copy, so the finished cluster has to be read back from emxCLUSTER rather than from
            // clu.
            var emxCLUSTER = ClusterMarshaller.Alloc_CLUSTER(clu);
            var emxName = name.Alloc_emxArray_char_T();

            IntPtr b_ELEC_ARRAY_SET_ptr = ElectricalSettingsMarshallers.Alloc_ELEC_ARRAY_SET(elSettings);
            fill_array_cluster(emxCLUSTER, emxName, b_ARRAY_GEOM_ptr, b_MECH_ARRAY_SET_ptr, b_ELEC_ARRAY_SET_ptr);

            // clu is replaced by the native result before CLUSTER_release frees emxCLUSTER.
            // Reading it after the release would touch freed memory.
            clu = ClusterMarshaller.CLUSTERToLatitudeCluster(emxCLUSTER);


            // Release runs only after both reads-back, and each of the seven allocations above
            // gets exactly one release.
            SystemMarshaller.emxArray_SYS_BOX_release(emxArrayBar_ptr);
            BarMarshallers.emxArray_SYS_BAR_release(emxArrayBox_ptr);
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(b_MECH_ARRAY_SET_ptr);
            ArrayGeomMarshallers.ARRAY_GEOM_release(b_ARRAY_GEOM_ptr);
            ClusterMarshaller.CLUSTER_release(emxCLUSTER);
            emxName.Release_emxArray();
            ElectricalSettingsMarshallers.ELEC_ARRAY_SET_release(b_ELEC_ARRAY_SET_ptr);


            return clu;
        }

        /// <summary>
        /// Geometry-only part of CreateCluster. It performs the same allocation and
        /// calc_array_geom_EP call, converts the filled geometry, and returns it without building a
        /// cluster. Here emxArrayBox_ptr holds the boxes and emxArrayBar_ptr the bars, and the call
        /// passes bars before boxes.
        /// </summary>
        public static ArrayGeometry CreateClusterGeometry(LatitudeBar[] bars,
            Box[] boxes,
            MechanicalArraySettings mecSettings)
        {
            var geo = new ArrayGeometry();

            // User populates an MechanicalArraySettings structure, allocating memory, and
            // invokes calc_array_geom().
            IntPtr emxArrayBox_ptr = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            IntPtr emxArrayBar_ptr = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);

            IntPtr b_MECH_ARRAY_SET_ptr = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(mecSettings);
            IntPtr b_ARRAY_GEOM_ptr = ArrayGeomMarshallers.Alloc_ARRAY_GEOM(mecSettings.Gel_N);

            calc_array_geom_EP(b_ARRAY_GEOM_ptr, emxArrayBar_ptr, emxArrayBox_ptr, b_MECH_ARRAY_SET_ptr);

            geo = ArrayGeomMarshallers.ARRAY_GEOMtoArrayGeometry(b_ARRAY_GEOM_ptr);

            SystemMarshaller.emxArray_SYS_BOX_release(emxArrayBox_ptr);
            BarMarshallers.emxArray_SYS_BAR_release(emxArrayBar_ptr);
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(b_MECH_ARRAY_SET_ptr);
            ArrayGeomMarshallers.ARRAY_GEOM_release(b_ARRAY_GEOM_ptr);

            return geo;
        }

        /// <summary>
        /// Merges several arrays into one cluster. The bar and box emxArrays are allocated once and
        /// shared by the per-array loop. Inside the loop, each array's mechanical settings and
        /// geometry buffer are allocated, used and released once its geometry has been converted.
        /// The geometries and both settings lists are then packed into emxArrays for
        /// fill_homo_multiple_array_cluster. Settings are paired with clusters by position, so
        /// clusters, mecSettings and elecSettings must have the same length and order.
        /// </summary>
        public static LatitudeCluster CreateClusterMatrix(string name
        , SmartClusterSettings[] clusters
        , LatitudeBar[] bars
        , Box[] boxes
        , Dictionary<string, MechanicalArraySettings> mecSettings
        , Dictionary<string, ElectronicalArraySettings> elecSettings)
        {
            #region Fill Structures
            // Values are taken in the dictionaries' enumeration order and indexed by cluster
            // position in the loops below.
            var mecSet = mecSettings.Values.ToArray();
            var elSet = elecSettings.Values.ToArray();
            // User populates a Box array, allocating memory, and invokes
            // calc_array_geom() for each array. Then, user initializes a cluster
            IntPtr emxArrayBox_ptr = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            IntPtr emxArrayBar_ptr = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);

            // The array is sized from mecSet but filled by cluster index, so clusters.Length must
            // not exceed mecSet.Length or the write at index j throws.
            var geometries = new ArrayGeometry[mecSet.Length];

            for (var j = 0; j < clusters.Length; j++)
            {
                var geo = new ArrayGeometry();

                IntPtr b_MECH_ARRAY_SET_ptr = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(mecSet[j]);
                IntPtr b_ARRAY_GEOM_ptr = ArrayGeomMarshallers.Alloc_ARRAY_GEOM(mecSet[j].Gel_N);

                // Each array's geometry is computed against the same shared bar and box arrays,
                // with bars passed before boxes.
                calc_array_geom_EP(b_ARRAY_GEOM_ptr, emxArrayBar_ptr, emxArrayBox_ptr, b_MECH_ARRAY_SET_ptr);

                geo = ArrayGeomMarshallers.ARRAY_GEOMtoArrayGeometry(b_ARRAY_GEOM_ptr);
                geometries[j] = geo;

                MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(b_MECH_ARRAY_SET_ptr);
                ArrayGeomMarshallers.ARRAY_GEOM_release(b_ARRAY_GEOM_ptr);
            }

            IntPtr emxArrayArrGeom_ptr = ArrayGeomMarshallers.Alloc_emxArray_ARRAY_GEOM(geometries);
            ArrayGeomMarshallers.emxArray_ARRAY_GEOMtoArrayGeometry(emxArrayArrGeom_ptr);

            IntPtr emxArrayMech_ptr = MechanicalSettingsMarshallers.Alloc_emxArray_MECH_ARRAY_SET(mecSet);
            MechanicalSettingsMarshallers.emxArray_MECH_ARRAY_SETtoMechanicalArraySettings(emxArrayMech_ptr);

            IntPtr emxArrayElec_ptr = ElectricalSettingsMarshallers.Alloc_emxArray_ELEC_ARRAY_SET(elSet);
            ElectricalSettingsMarshallers.emxArray_ELEC_ARRAY_SETtoElectronicalArraySettings(emxArrayElec_ptr);

            var clu = new LatitudeCluster();

            // Ipreset and Gpreset lengths are summed separately, and totalSystems adds up every
            // box_N entry of every array. Example: arrays with box_N {4, 2} and {3} give
            // totalSystems 9.
            ushort totalSystems = 0;
            int totalIpreset = 0;
            int totalGpreset = 0;

            for (var i = 0; i < clusters.Length; i++)
            {
                totalIpreset += elSet[i].Ipreset_inds.Length;
                totalGpreset += elSet[i].Gpreset_inds.Length;
            }

            for (var i = 0; i < clusters.Length; i++)
                foreach (ushort j in mecSet[i].box_N)
                    totalSystems += j;

            // The combined cluster has a single system-count entry holding the total and a single
            // system index taken from the first array's first box index. CreateCluster, by
            // contrast, copies box_N and box_inds unchanged. Both mecSet and its first box_inds
            // must be non-empty.
            ushort[] sys_N = new ushort[1];
            ushort[] sys_ind = new ushort[1];
            ushort[] Ipreset_inds = new ushort[totalIpreset];
            ushort[] Gpreset_inds = new ushort[totalGpreset];


            sys_N[0] = totalSystems;
            sys_ind[0] = mecSet[0].box_inds[0];

            // Presets are concatenated in cluster order. Example: Ipreset_inds of lengths 2 and 3
            // give the 5-element array a0, a1, b0, b1, b2, and ii ends at totalIpreset.
            int ii = 0;
            for (var i = 0; i < clusters.Length; i++)
                for (int z = 0; z < elSet[i].Ipreset_inds.Length; z++)
                {
                    Ipreset_inds[ii] = elSet[i].Ipreset_inds[z];
                    ii++;
                }

            // Gpreset_inds are concatenated the same way, and jj ends at totalGpreset.
            int jj = 0;
            for (var i = 0; i < clusters.Length; i++)
                for (int z = 0; z < elSet[i].Gpreset_inds.Length; z++)
                {
                    Gpreset_inds[jj] = elSet[i].Gpreset_inds[z];
                    jj++;
                }

            clu.name = name;
            clu.pos = new double[] { 0, 0, 0, 0, 0, 0 };
            clu.sys_N = sys_N;
            clu.sys_ind = sys_ind;
            // sys_pos, sys_gains and sys_delays are zero-filled with one row or entry per system
            // across all arrays, matching the combined count in sys_N.
            clu.sys_pos = new double[totalSystems, 6];
            // The matrix template uses inp_filter_ind 0. The same three filter fields are also
            // passed as scalars to the native call below.
            clu.inp_filter_ind = 0;
            clu.Gpreset_inds = Gpreset_inds;
            clu.Ipreset_inds = Ipreset_inds;
            clu.sys_gains = new double[totalSystems];
            clu.sys_delays = new double[totalSystems];
            clu.multi_filter_ind = 0;
            clu.elements_filter_YN = true;
            #endregion

            var emxCLUSTER = ClusterMarshaller.Alloc_CLUSTER(clu);

            var emxName = name.Alloc_emxArray_char_T();

            // elements_filter_YN is sent as byte 1 when true and 0 otherwise.
            fill_homo_multiple_array_cluster(emxCLUSTER, emxName
                , emxArrayArrGeom_ptr
                , emxArrayMech_ptr
                , emxArrayElec_ptr,
                clu.inp_filter_ind,
                clu.elements_filter_YN == true ? (byte)1 : (byte)0,
                clu.multi_filter_ind);

            // The merged cluster is read back from native memory before any buffer is released.
            clu = ClusterMarshaller.CLUSTERToLatitudeCluster(emxCLUSTER);


            #region FREE
            // The shared bar and box arrays are released once, after the loop that used them has
            // finished.
            SystemMarshaller.emxArray_SYS_BOX_release(emxArrayBox_ptr);
            BarMarshallers.emxArray_SYS_BAR_release(emxArrayBar_ptr);

            emxName.Release_emxArray();
            ArrayGeomMarshallers.emxArray_ARRAY_GEOM_release(emxArrayArrGeom_ptr);
            MechanicalSettingsMarshallers.emxArray_MECH_ARRAY_SET_release(emxArrayMech_ptr);
            ElectricalSettingsMarshallers.emxArray_ELEC_ARRAY_SET_release(emxArrayElec_ptr);

            ClusterMarshaller.CLUSTER_release(emxCLUSTER);
            #endregion
            return clu;
        }







        /// <summary>
        /// Builds a point-source cluster with no geometry step: fill_ps_cluster takes only the
        /// mechanical and electrical point-source structures. The template is set up as in
        /// CreateCluster, except that multi_filter_ind is 1 and elements_filter_YN keeps its
        /// default value. The result is read back from emxCLUSTER before release, as in the other
        /// builders.
        /// </summary>
        public static LatitudeCluster CreatePointSource(string name,
            LatitudeBar[] bars,
            Box[] boxes,
            MechanicalPointSourceSettings mecSettings,
            ElectronicalPointSourceSettings elSettings)
        {
            var geo = new ArrayGeometry();

            IntPtr emxArrayBar_ptr = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            IntPtr emxArrayBox_ptr = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);


            var clu = new LatitudeCluster();
            var barsNum = 0; foreach (var i in mecSettings.box_N) barsNum += i;
            clu.name = name;
            clu.pos = new double[] { 0, 0, 0, 0, 0, 0 };
            clu.sys_N = mecSettings.box_N;
            clu.sys_ind = mecSettings.box_inds;
            clu.sys_pos = new double[barsNum, 6];
            clu.inp_filter_ind = 1;
            clu.Gpreset_inds = elSettings.Gpreset_inds;
            clu.Ipreset_inds = elSettings.Ipreset_inds;
            clu.sys_gains = new double[barsNum];
            clu.sys_delays = new double[barsNum];
            clu.multi_filter_ind = 1;
            
            // The point-source settings go into the mechanical-settings slot of fill_ps_cluster
            // and are freed with the matching MECH_POINT_SOURCE_SET_release.
            IntPtr b_MECH_ARRAY_SET_ptr = MechanicalSettingsMarshallers.Alloc_MECH_POINT_SOURCE_SET(mecSettings);
            MechanicalSettingsMarshallers.MECH_POINT_SOURCE_SETtoMechanicalArraySettings(b_MECH_ARRAY_SET_ptr);

            var emxCLUSTER = ClusterMarshaller.Alloc_CLUSTER(clu);
            var emxName = name.Alloc_emxArray_char_T();

            IntPtr b_ELEC_ARRAY_SET_ptr = ElectricalSettingsMarshallers.Alloc_ELEC_POINT_SOURCE_SET(elSettings);
            fill_ps_cluster(emxCLUSTER, emxName, b_MECH_ARRAY_SET_ptr, b_ELEC_ARRAY_SET_ptr);

            clu = ClusterMarshaller.CLUSTERToLatitudeCluster(emxCLUSTER);


            SystemMarshaller.emxArray_SYS_BOX_release(emxArrayBar_ptr);
            BarMarshallers.emxArray_SYS_BAR_release(emxArrayBox_ptr);
            MechanicalSettingsMarshallers.MECH_POINT_SOURCE_SET_release(b_MECH_ARRAY_SET_ptr);
            ClusterMarshaller.CLUSTER_release(emxCLUSTER);
            emxName.Release_emxArray();
            ElectricalSettingsMarshallers.ELEC_POINT_SOURCE_SET_release(b_ELEC_ARRAY_SET_ptr);
            

            return clu;
        }


        /// <summary>
        /// Calculates the cluster geometry to an array of SYS_BAR
        /// </summary>
        /// <param name="bars"></param>
        /// <param name="boxes"></param>
        /// <param name="mecSettings"></param>
        /// <returns></returns>
        public static ArrayGeometry CalcArrayGeometries(LatitudeBar[] bars, Box[] boxes, MechanicalArraySettings mecSettings)
        {
            var geo = new ArrayGeometry();

            // User populates an MECH_ARRAY_SET structure, allocating memory, and
            // invokes calc_array_geom().
            IntPtr emxArrayBox_ptr = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            // Same sequence as CreateClusterGeometry: bars before boxes in the geometry call, a
            // geometry buffer sized by Gel_N, and the result converted to ArrayGeometry before the
            // four native buffers are released.
            IntPtr emxArrayBar_ptr = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);

            IntPtr b_MECH_ARRAY_SET_ptr = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(mecSettings);
            IntPtr b_ARRAY_GEOM_ptr = ArrayGeomMarshallers.Alloc_ARRAY_GEOM(mecSettings.Gel_N);

            calc_array_geom_EP(b_ARRAY_GEOM_ptr, emxArrayBar_ptr, emxArrayBox_ptr, b_MECH_ARRAY_SET_ptr);

            geo = ArrayGeomMarshallers.ARRAY_GEOMtoArrayGeometry(b_ARRAY_GEOM_ptr);

            SystemMarshaller.emxArray_SYS_BOX_release(emxArrayBox_ptr);
            BarMarshallers.emxArray_SYS_BAR_release(emxArrayBar_ptr);
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(b_MECH_ARRAY_SET_ptr);
            ArrayGeomMarshallers.ARRAY_GEOM_release(b_ARRAY_GEOM_ptr);

            return geo;
        }

        /// <summary>
        /// Optimizates all settings for a given spatial grid
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="bars"></param>
        /// <param name="boxes"></param>
        /// <param name="segments"></param>
        /// <param name="stretchFactor"></param>
        /// <param name="mainBarMeth"></param>
        /// <param name="sysTypesToSkip"></param>
        /// <param name="firstDistance"></param>
        /// <param name="overShoot"></param>
        /// <param name="autosplaySettings"></param>
        /// <returns></returns>
        public static MechanicalArraySettings AutoSplay(MechanicalArraySettings settings, LatitudeBar[] bars, Box[] boxes, Segment[] segments, double stretchFactor, bool mainBarMeth, int sysTypesToSkip, double firstDistance, double overShoot,AutosplayEnvironmentSettings autosplaySettings)
        {
            // The reference point is the main bar's first two coordinates with 0 as the third.
            // SectionBuilder orders the venue sections around it, and through those sections it
            // shapes the target points.
            double[] ref_point = new double[] { settings.main_bar_coord[0], settings.main_bar_coord[1], 0 };
            // Venue segments become sections, then compact sections, both using firstDistance and
            // overShoot; the thresholds come from autosplaySettings.
            CSection[] cSect = ConvertSections(SectionBuilder(segments, ref_point, autosplaySettings),firstDistance, overShoot);
            // Item1 is the number of target points for the systems being splayed, and Item2 is the
            // two-element system-type range that is later passed to autosplay.
            var pointsNum = CalcPointsNum(settings, (ushort)sysTypesToSkip);
            // Each compact section needs at least two target points. Example: 5 points with 3
            // compact sections throws because 5 < 6, while 6 points would pass.
            if (pointsNum.Item1 < 2 * cSect.Count()) { throw new NotSupportedException("Number of loudspeaker too low for number of distinct areas to point."); }

            // The target matrix has one row per point and four columns; calc_targ_points fills it
            // from the compact sections and stretchFactor.
            IntPtr targetPointsEmx = Common.Alloc_emxArray_real_T(new double[pointsNum.Item1, 4]);
            IntPtr emxArrayCsect_ptr = SectionMarshallers.Alloc_emxArray_C_SECT(cSect);

            calc_targ_points(emxArrayCsect_ptr, stretchFactor, targetPointsEmx);

            Common.emxArray_real_T_toDoubleMatrix(targetPointsEmx);

            #region Data Serialization
            IntPtr mm_MECH_ARRAY_SET_ptr = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(settings);
            // Sized to one int16 per element (Gel_N) for autosplay's splay_fine_steps output.
            IntPtr splay_fine_steps = Common.Alloc_emxArray_int16_T(new short[settings.Gel_N]);


            byte main_bar_meth = (byte)((mainBarMeth) ? 1 : 0);
            double main_bar_step = autosplaySettings.mainFrameStep;
            ushort[] sys_type_range = pointsNum.Item2;


            IntPtr emxBarsPtr = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);

            IntPtr emxBoxesPtr = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);

            // A points-by-2 zero matrix is the shape of the box2venue_ang_dist output buffer.
            var dataPoints = new double[pointsNum.Item1, 2];

            IntPtr box2venueDist_ptr = Common.Alloc_emxArray_real_T(dataPoints);
            // Eight bytes hold the single double that autosplay receives as Z_1stpoint_offset.
            IntPtr z_firstPoint_ptr = Marshal.AllocHGlobal(8);

            #endregion

            autosplay(mm_MECH_ARRAY_SET_ptr, splay_fine_steps, box2venueDist_ptr, z_firstPoint_ptr, main_bar_meth, main_bar_step,
                                          targetPointsEmx, sys_type_range, emxBarsPtr, emxBoxesPtr);


            // autosplay writes the splay into the settings structure it was given, so the new
            // settings are read from that pointer before it is released.
            MechanicalArraySettings new_settings = MechanicalSettingsMarshallers.MECH_ARRAY_SETtoMechanicalArraySettings(mm_MECH_ARRAY_SET_ptr);


            // Every native buffer allocated above, including the compact sections and the 8-byte
            // block, is released once here after the read-back.
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(mm_MECH_ARRAY_SET_ptr);
            splay_fine_steps.Release_emxArray();
            targetPointsEmx.Release_emxArray();
            emxArrayCsect_ptr.emxArray_C_SECT_release();
            emxBarsPtr.emxArray_SYS_BAR_release();
            emxBoxesPtr.emxArray_SYS_BOX_release();
            box2venueDist_ptr.Release_emxArray();
            Marshal.FreeHGlobal(z_firstPoint_ptr);

            return new_settings;
        }

        /// <summary>
        /// Runs the native acoustic splay optimizer and returns the resulting mechanical settings,
        /// together with the final SPL delta, stretch factor, test points, SPLs and normalized
        /// frequency responses. It first computes the array geometry and fills a cluster from it,
        /// then builds sections from the venue segments, sizes the target-point and test-point
        /// buffers, and makes a single call to autosplay_acou_z_wrap_2023. emxArrayCsys_ptr is
        /// passed through as the C_SYS argument and is not released here. The mode is sent as its
        /// ushort value.
        /// </summary>
        public static AcousticAutosplayResult AcousticAutosplay
            (
            MechanicalArraySettings settings
            , ElectronicalArraySettings elSettings
            , LatitudeBar[] bars
            , Box[] boxes
            , Segment[] segments
            , AreaSegm[,] areaSegms
            , double points_res
            , AcousticMetricsSet metricsSet
            , double[] stretch_factor_range
            , ushort stretch_factor_steps_N
            , double SPL_FR_slider
            , double[] priorities
            , double[] areas_targ_SPL
            , double maxTopHeight
            , double minBottomHeight
            , bool heightYN
            , double box2venueAngThres
            , double firstDistance
            , double overShoot
            , int sysTypesToSkip
            , bool mainBarMeth
            , int octoFract
            , IntPtr emxArrayCsys_ptr
            , AcousticSettings acousticSettings
            , AutosplayEnvironmentSettings autosplaySettings
            , ushort opt_steps_N
            , double targ_SPL_delta
            , AcousticAutosplayMode acousticAutosplayMode
            )
        {

            // Mechanical settings, electrical settings and a Gel_N-sized geometry buffer come
            // first, because both calc_array_geom_EP and fill_array_cluster read them.
            IntPtr b_MECH_ARRAY_SET_ptr = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(settings);
            IntPtr b_ELEC_ARRAY_SET_ptr = ElectricalSettingsMarshallers.Alloc_ELEC_ARRAY_SET(elSettings);
            IntPtr b_ARRAY_GEOM_ptr = ArrayGeomMarshallers.Alloc_ARRAY_GEOM(settings.Gel_N);

            IntPtr emxArrayBar_ptr = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);
            IntPtr emxArrayBox_ptr = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);

            IntPtr b_C_SYS_ptr = emxArrayCsys_ptr;

            // Temperature, humidity and pressure go to CalcAmbientParameterHelper, which returns a
            // native AMBIENT_PARAM that is released at the end.
            double t_celsius = acousticSettings.Temperature;
            double r_percent = acousticSettings.Humidity;
            double p_mbar = acousticSettings.Pressure;

            IntPtr emxAreasSegm = AreaMarshallers.Alloc_emxArray_AREAS_SEGM(areaSegms);
            IntPtr emxAcouMetrics = AcousticMetricsSetMarshallers.Alloc_ACOU_METRICS_SET(metricsSet);
            IntPtr emxPriorities = priorities.Alloc_emxArray_real_T();
            IntPtr emxAreasTargSpl = areas_targ_SPL.Alloc_emxArray_real_T();

            double max_top_height = maxTopHeight;
            double min_bottom_height = minBottomHeight;
            byte height_YN = (byte)(heightYN ? 1 : 0);
            double box2venue_ang_thres = box2venueAngThres;

            IntPtr b_AMBIENT_PARAM_ptr = AcousticEngine.CalcAmbientParameterHelper(t_celsius, r_percent, p_mbar);

            // Bars are passed before boxes, matching the native argument order.
            calc_array_geom_EP(b_ARRAY_GEOM_ptr, emxArrayBar_ptr, emxArrayBox_ptr, b_MECH_ARRAY_SET_ptr);


            #region FIll Cluster
            LatitudeCluster clu = new LatitudeCluster();
            var barsNum = 0; foreach (var i in settings.box_N) barsNum += i;
            // This cluster is only optimizer input and is never returned, so its name does not
            // reach the caller.
            string name = "dummy";
            clu.name = name;
            clu.pos = new double[] { 0, 0, 0, 0, 0, 0 };
            clu.sys_N = settings.box_N;
            clu.sys_ind = settings.box_inds;
            clu.sys_pos = new double[barsNum, 6];
            clu.inp_filter_ind = 1;
            clu.Gpreset_inds = elSettings.Gpreset_inds;
            clu.Ipreset_inds = elSettings.Ipreset_inds;
            clu.sys_gains = new double[barsNum];
            clu.sys_delays = new double[barsNum];
            clu.multi_filter_ind = 1;

            IntPtr emxCLUSTER = ClusterMarshaller.Alloc_CLUSTER(clu);
            IntPtr emxName = name.Alloc_emxArray_char_T();


            // The cluster is filled from the geometry computed above, so calc_array_geom_EP
            // must run before this call.
            fill_array_cluster(emxCLUSTER, emxName, b_ARRAY_GEOM_ptr, b_MECH_ARRAY_SET_ptr, b_ELEC_ARRAY_SET_ptr);

            #endregion

            #region Data Serialization
            // Built the same way as in AutoSplay, but here the raw sections are passed on, and
            // firstDistance and overShoot go to the native call instead of compact sections being
            // built in managed code.
            double[] ref_point = new double[] { settings.main_bar_coord[0], settings.main_bar_coord[1], 0 };
            Section[] sect = SectionBuilder(segments, ref_point, autosplaySettings);
            var pointsNum = CalcPointsNum(settings, (ushort)sysTypesToSkip);
            // A points-by-4 target buffer, the same shape AutoSplay uses, sized from
            // CalcPointsNum.
            IntPtr targetPointsEmx = Alloc_emxArray_real_T(new double[pointsNum.Item1, 4]);
            IntPtr emxArraySect_ptr = SectionMarshallers.Alloc_emxArray_SECT(sect);
            IntPtr splay_fine_steps = Common.Alloc_emxArray_int16_T(new short[settings.Gel_N]);
            byte main_bar_meth = (byte)((mainBarMeth) ? 1 : 0);
            ushort[] sys_type_range = pointsNum.Item2;
            var dataPoints = new double[pointsNum.Item1, 2];
            IntPtr box2venueDist_ptr = Alloc_emxArray_real_T(dataPoints);
            IntPtr z_firstPoint_ptr = Marshal.AllocHGlobal(8);
            #endregion



            // The test-point count, computed from the area segments, points_res and firstDistance,
            // sizes three output buffers. It arrives as a double and each (int) cast truncates it.
            double testPointsNum = calc_testpoints_N_only_front(emxAreasSegm, points_res, firstDistance, ref_point);
            // norm_FRs gets octoFract * 10 columns. Example: octoFract 3 gives 30 frequency
            // columns per test point.
            int freqBands = octoFract * 10;

            // Each scalar output gets its own 8-byte buffer, read back with Marshal.Copy after the
            // call.
            IntPtr final_SPL_delta_ptr = Marshal.AllocHGlobal(sizeof(double));
            IntPtr stretch_fact_ptr = Marshal.AllocHGlobal(sizeof(double));
            IntPtr testpoints_ptr = Alloc_emxArray_real_T(new double[(int)testPointsNum, 3]);
            IntPtr SPLs_ptr = Common.Alloc_emxArray_real_T(new double[(int)testPointsNum]);
            // norm_FRs is a float matrix with one row per test point and freqBands columns.
            IntPtr norm_FRs_ptr = Alloc_emxArray_real32_T(new float[(int)testPointsNum, freqBands]);


            // The native optimizer updates b_MECH_ARRAY_SET_ptr in place. The splay result is
            // therefore read from that pointer afterwards, and the pointer must not be released
            // before it is read back below.
            autosplay_acou_z_wrap_2023(
              b_MECH_ARRAY_SET_ptr
            , b_ELEC_ARRAY_SET_ptr
            , emxCLUSTER
            , b_C_SYS_ptr
            , b_AMBIENT_PARAM_ptr
            , (ushort)octoFract
            , emxArrayBar_ptr
            , emxArrayBox_ptr
            , max_top_height
            , min_bottom_height
            , height_YN
            , box2venue_ang_thres
            , emxArraySect_ptr
            , firstDistance
            , overShoot
            , emxAreasSegm
            , points_res
            , emxAcouMetrics
            , sys_type_range
            , main_bar_meth

            , targetPointsEmx
            , stretch_factor_range
            , opt_steps_N
            , targ_SPL_delta

            , (ushort)acousticAutosplayMode
            , final_SPL_delta_ptr
            , stretch_fact_ptr
            , testpoints_ptr
            , SPLs_ptr
            , norm_FRs_ptr
            );

            var result = new AcousticAutosplayResult();



            result.mechanicalArraySettings = MechanicalSettingsMarshallers.MECH_ARRAY_SETtoMechanicalArraySettings(b_MECH_ARRAY_SET_ptr);

            // A single one-element array is reused to copy each native double out.
            var doubleArray = new double[1];
            double final_SPL_delta = 0;

            Marshal.Copy(final_SPL_delta_ptr, doubleArray, 0, 1);
            final_SPL_delta = doubleArray[0];
            result.finalSplDelta = final_SPL_delta;

            double stretch_fact = 0;
            Marshal.Copy(stretch_fact_ptr, doubleArray, 0, 1);
            stretch_fact = doubleArray[0];
            result.stretchFact = stretch_fact;

            // The three array outputs are converted to managed arrays before their native buffers
            // are released below.
            result.testpoints = testpoints_ptr.emxArray_real_T_toDoubleMatrix();
            result.Spls = SPLs_ptr.emxArray_real_T_toDoubleArray();
            result.normFrs = norm_FRs_ptr.emxArray_real32_TtoFloatMatrix();

            #region FREE
            // Release starts only after every output has been copied. The caller's C_SYS pointer
            // is not released here.
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(b_MECH_ARRAY_SET_ptr);
            ElectricalSettingsMarshallers.ELEC_ARRAY_SET_release(b_ELEC_ARRAY_SET_ptr);
            ArrayGeomMarshallers.ARRAY_GEOM_release(b_ARRAY_GEOM_ptr);
            ClusterMarshaller.CLUSTER_release(emxCLUSTER);
            emxName.Release_emxArray();

            splay_fine_steps.Release_emxArray();
            targetPointsEmx.Release_emxArray();
            BarMarshallers.emxArray_SYS_BAR_release(emxArrayBar_ptr);
            SystemMarshaller.emxArray_SYS_BOX_release(emxArrayBox_ptr);
            box2venueDist_ptr.Release_emxArray();


            Marshal.FreeHGlobal(z_firstPoint_ptr);

            SectionMarshallers.emxArray_SECT_release(emxArraySect_ptr);

            Marshal.FreeHGlobal(final_SPL_delta_ptr);
            Marshal.FreeHGlobal(stretch_fact_ptr);

            testpoints_ptr.Release_emxArray();
            SPLs_ptr.Release_emxArray();
            norm_FRs_ptr.Release_emxArray();

            AreaMarshallers.emxArray_AREAS_SEGM_release(emxAreasSegm);
            AcousticMetricsSetMarshallers.ACOU_METRICS_SET_release(emxAcouMetrics);
            emxPriorities.Release_emxArray();
            emxAreasTargSpl.Release_emxArray();
            AmbientParametersMarshallers.AMBIENT_PARAM_release(b_AMBIENT_PARAM_ptr);
            #endregion

            return result;
        }

        /// <summary>
        /// Managed copy of the optimizer's outputs: settings read back from the updated mechanical
        /// structure, the two scalar results, and the test-point, SPL and normalized
        /// frequency-response arrays with one row or entry per test point.
        /// </summary>
        public class AcousticAutosplayResult
        {
            public MechanicalArraySettings mechanicalArraySettings;
            public double finalSplDelta;
            public double stretchFact;
            public double[,] testpoints;
            public double[] Spls;
            public float[,] normFrs;
        }

        /// <summary>
        /// Same fields as AcousticAutosplayResult, plus the FreqVar and SPLVar double arrays.
        /// </summary>
        public class AcousticAutosplayOptimizationResult
        {
            public MechanicalArraySettings mechanicalArraySettings;
            public double finalSplDelta;
            public double[] FreqVar;
            public double[] SPLVar;
            public double stretchFact;
            public double[,] testpoints;
            public double[] Spls;
            public float[,] normFrs;
        }


        /// <summary>
        /// Holds the three doubles calc_align_delay writes, copied out of native memory by
        /// CalcAlignDelay.
        /// </summary>
        public class CalcAlignDelayResult
        {
            public double currClusterDelay;
            public double pointToReferenceDist;
            public double pointToCurrentDist;
        }

        /// <summary>
        /// The numeric values are sent unchanged as the optimizer's mode argument, so renumbering
        /// them changes what the native code receives.
        /// </summary>
        public enum AcousticAutosplayMode : ushort
        {
            OptimizeSpl = 1,
            ConstantFr = 2,
            SplFr = 3
        }

        /// <summary>
        /// Calculates maximum plane resolution
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="pointReference"></param>
        /// <param name="referenceRelativeDistance"></param>
        /// <param name="referenceDbAttenuation"></param>
        /// <param name="acousticSettings"></param>
        /// <returns></returns>
        public static double CalcMaxFreq(Segment[] segments, double[] pointReference, double referenceRelativeDistance, double referenceDbAttenuation, AcousticSettings acousticSettings)
        {
            double t_celsius = acousticSettings.Temperature;
            double r_percent = acousticSettings.Humidity;
            double p_mbar = acousticSettings.Pressure;

            // Point resolution for this calculation is fixed at 2 and is not taken from the
            // caller.
            double points_res = 2;


            // Input parameter validation
            if (referenceRelativeDistance < 0 || referenceRelativeDistance > 1)
                throw new ArgumentOutOfRangeException("referenceRelativeDistance", " must be between 0 & 1");

            // The accepted attenuation range is -30 to -1 dB inclusive. Example: -6 passes, while
            // 0 and -31 throw.
            if (referenceDbAttenuation < -30 || referenceDbAttenuation > -1)
                throw new ArgumentOutOfRangeException("referenceDbAttenuation", " must be between 0 & 1");

            // The segments are copied to native memory only once the arguments are checked, so
            // a throw above leaves nothing to release.
            IntPtr emxArraySegm_ptr = SectionMarshallers.Alloc_emxArray_SEGM(segments);
            var b_AMBIENT_PARAM_ptr = AcousticEngine.CalcAmbientParameterHelper(t_celsius, r_percent, p_mbar);
            AmbientParametersMarshallers.ptrTo_AMBIENT_PARAM(b_AMBIENT_PARAM_ptr);

            // Both native buffers are released right after the call, since only the returned
            // double is kept.
            double maxFreq = calc_max_freq_simple(emxArraySegm_ptr, pointReference, points_res,
                b_AMBIENT_PARAM_ptr, referenceRelativeDistance, referenceDbAttenuation);
            SectionMarshallers.emxArray_SEGM_release(emxArraySegm_ptr);
            AmbientParametersMarshallers.AMBIENT_PARAM_release(b_AMBIENT_PARAM_ptr);
            return maxFreq;
        }

        /// <summary>
        /// Computes the delay of currC against refCluster at point_xyz and returns the three
        /// doubles calc_align_delay writes. Both clusters are copied into native memory. The
        /// ambient parameters are built from the acoustic settings and read into a managed struct,
        /// so that its c field can be passed as a scalar. Three 8-byte buffers receive the outputs.
        /// </summary>
        public static CalcAlignDelayResult CalcAlignDelay(LatitudeCluster refCluster, LatitudeCluster currC, double[] point_xyz, AcousticSettings acousticSettings)
        {
            #region init
            IntPtr curr_clu_delay_ptr = Marshal.AllocHGlobal(sizeof(double));
            IntPtr point2ref_dist_ptr = Marshal.AllocHGlobal(sizeof(double));
            IntPtr point2curr_dist_ptr = Marshal.AllocHGlobal(sizeof(double));

            IntPtr ref_clu_ptr = ClusterMarshaller.Alloc_CLUSTER(refCluster);
            IntPtr curr_clu_ptr = ClusterMarshaller.Alloc_CLUSTER(currC);
            #endregion

            var t_celsius   = acousticSettings.Temperature;
            var r_percent   = acousticSettings.Humidity;
            var p_mbar      = acousticSettings.Pressure;
            var b_AMBIENT_PARAM = AcousticEngine.CalcAmbientParameterHelper(t_celsius, r_percent, p_mbar);

            // The managed copy exists only to read c. The native pointer is still released at the
            // end.
            var b_AMBIENT_PARAM_final = AmbientParametersMarshallers.ptrTo_AMBIENT_PARAM(b_AMBIENT_PARAM);

            double c = b_AMBIENT_PARAM_final.c;

            calc_align_delay(curr_clu_delay_ptr, point2ref_dist_ptr, point2curr_dist_ptr, ref_clu_ptr, curr_clu_ptr, point_xyz, c);

            // A single one-element array is reused to copy each of the three output doubles.
            var doubleArray = new double[1];
            double currClusterDelay = 0;
            Marshal.Copy(curr_clu_delay_ptr, doubleArray, 0, 1);
            currClusterDelay = doubleArray[0];
            var pointToReferenceDist = 0d;
            Marshal.Copy(point2ref_dist_ptr, doubleArray, 0, 1);
            pointToReferenceDist = doubleArray[0];
            var pointToCurrentDist = 0d;
            Marshal.Copy(point2curr_dist_ptr, doubleArray, 0, 1);
            pointToCurrentDist = doubleArray[0];

            // All five native buffers and the ambient parameters are freed before the result
            // object is built from the copied values.
            Marshal.FreeHGlobal(curr_clu_delay_ptr);
            Marshal.FreeHGlobal(point2ref_dist_ptr);
            Marshal.FreeHGlobal(point2curr_dist_ptr);
            ClusterMarshaller.CLUSTER_release(ref_clu_ptr);
            ClusterMarshaller.CLUSTER_release(curr_clu_ptr);
            AmbientParametersMarshallers.AMBIENT_PARAM_release(b_AMBIENT_PARAM);



            return new CalcAlignDelayResult()
            {
                currClusterDelay = currClusterDelay,
                pointToReferenceDist = pointToReferenceDist,
                pointToCurrentDist = pointToCurrentDist
            };
        }


        #region Utils Functions
        /// <summary>
        /// Calculates the number of targeting points
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="sysTypesToSkip"></param>
        /// <returns></returns>
        private static Tuple<int, ushort[]> CalcPointsNum(MechanicalArraySettings settings, ushort sysTypesToSkip)
        {
            // The settings are marshalled only for calc_points_N and are freed before the method
            // returns.
            IntPtr settings_ptr = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(settings);

            ushort sys_types_to_skip = sysTypesToSkip;

            // The number of system types to splay is the count of non-zero box_N entries minus the
            // skipped types. Example: box_N {4, 0, 6} with one type skipped gives 2 - 1 = 1, while
            // skipping two gives 0 and throws below.
            ushort sys_type2splay_N = (ushort)(settings.box_N.Where(x => x != 0).Count() - sysTypesToSkip);
            if (sys_type2splay_N < 1) { throw new Exception("sys_type2splay_N must be >=1"); }

            // Two bytes hold the single ushort count written by calc_points_N.
            IntPtr points_N_ptr = Marshal.AllocHGlobal(2);
            ushort[] sys_type_range = new ushort[2];

            calc_points_N(settings_ptr, sys_types_to_skip, sys_type2splay_N, points_N_ptr, sys_type_range);

            var UshortBytes = new byte[2];
            Marshal.Copy(points_N_ptr, UshortBytes, 0, 2);
            ushort calcedPoints = 0;
            // The bytes are reassembled in host byte order, which gives the same value as reading
            // the native ushort directly. Example: bytes 0x10, 0x00 on a little-endian host give
            // 16.
            if (BitConverter.IsLittleEndian)
                calcedPoints = (ushort)((UshortBytes[1] << 8) | UshortBytes[0]); /* Little endian */
            else
                calcedPoints = (ushort)((UshortBytes[0] << 8) | UshortBytes[1]); /* Big endian */

            Marshal.FreeHGlobal(points_N_ptr);
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(settings_ptr);

            // Item1 widens the count to int, and Item2 is the range filled in by the native call.
            return new Tuple<int, ushort[]>(calcedPoints, sys_type_range);
        }

        /// <summary>
        /// Turns venue segments into sections around a reference point in two native passes.
        /// calc_SECT_dim_ord_EP reports a point count per segment and an ordering. The managed side
        /// then preallocates one section per segment with a points-by-3 matrix and group_inds 1,
        /// and make_ASsect_EP fills those sections using the ordering and the thresholds from
        /// autosplaySettings. The returned array is read back from native memory, so it reflects
        /// what make_ASsect_EP wrote.
        /// </summary>
        public static Section[] SectionBuilder(Segment[] segments, double[] barReferencePoint, AutosplayEnvironmentSettings autosplaySettings)
        {
            IntPtr emxArraySegm_ptr = SectionMarshallers.Alloc_emxArray_SEGM(segments);
            Section[] arraySection = new Section[segments.Length];
            var ref_point = barReferencePoint;
            double dist_diff_thres = autosplaySettings.distanceDiffirenceThreshold;
            double h_diff_thres = autosplaySettings.heightDifferenceThreshold;

            var n_segm = segments.Length;
            // Both buffers hold one ushort per segment, and the first native pass overwrites their
            // zeros.
            IntPtr SECT_points_N_ptr = Common.Alloc_emxArray_uint16_T(new ushort[n_segm]);
            IntPtr ord_inds_ptr = Common.Alloc_emxArray_uint16_T(new ushort[n_segm]);
            calc_SECT_dim_ord_EP(SECT_points_N_ptr, ord_inds_ptr, emxArraySegm_ptr, ref_point);
            #region FIll Arrays

            var PointsNum = Common.emxArray_uint16_TtoUshortArray(SECT_points_N_ptr);
            var ord_Inds = Common.emxArray_uint16_TtoUshortArray(ord_inds_ptr);

            // Each section's points matrix is sized to exactly the count reported for its segment,
            // so make_ASsect_EP can write into it. group_inds starts at 1.
            for (int i = 0; i < segments.Length; ++i)
            {
                arraySection[i] = new Section();
                arraySection[i].points = new double[PointsNum[i], 3];
                arraySection[i].group_inds = 1;
            }

            // The preallocated sections are marshalled so that make_ASsect_EP writes into native
            // memory sized by the first pass.
            IntPtr emxArraySect_ptr = SectionMarshallers.Alloc_emxArray_SECT(arraySection);
            #endregion
            make_ASsect_EP(emxArraySect_ptr, ord_inds_ptr, emxArraySegm_ptr, ref_point, dist_diff_thres, h_diff_thres);

            // The sections are read back before any of the four native buffers is released.
            arraySection = SectionMarshallers.emxArray_SECTtoSection(emxArraySect_ptr);
            SECT_points_N_ptr.Release_emxArray();
            ord_inds_ptr.Release_emxArray();
            SectionMarshallers.emxArray_SECT_release(emxArraySect_ptr);
            SectionMarshallers.emxArray_SEGM_release(emxArraySegm_ptr);


            return arraySection;
        }

        /// <summary>
        /// Same two-pass build as the other SectionBuilder overload, with the distance and height
        /// thresholds passed in directly instead of read from AutosplayEnvironmentSettings.
        /// </summary>
        public static Section[] SectionBuilder(Segment[] segments, double[] barReferencePoint, double distanceDifferenceThresold, double heightDifferenceThreshold)
        {
            IntPtr emxArraySegm_ptr = SectionMarshallers.Alloc_emxArray_SEGM(segments);
            Section[] arraySection = new Section[segments.Length];
            var ref_point = barReferencePoint;
            double dist_diff_thres = distanceDifferenceThresold;
            double h_diff_thres = heightDifferenceThreshold;

            var n_segm = segments.Length;
            IntPtr SECT_points_N_ptr = Common.Alloc_emxArray_uint16_T(new ushort[n_segm]);
            IntPtr ord_inds_ptr = Common.Alloc_emxArray_uint16_T(new ushort[n_segm]);
            calc_SECT_dim_ord_EP(SECT_points_N_ptr, ord_inds_ptr, emxArraySegm_ptr, ref_point);
            #region FIll Arrays
            var PointsNum = Common.emxArray_uint16_TtoUshortArray(SECT_points_N_ptr);
            var ord_Inds = Common.emxArray_uint16_TtoUshortArray(ord_inds_ptr);

            for (int i = 0; i < segments.Length; ++i)
            {
                arraySection[i] = new Section();
                arraySection[i].points = new double[PointsNum[i], 3];
                arraySection[i].group_inds = 1;
            }

            IntPtr emxArraySect_ptr = SectionMarshallers.Alloc_emxArray_SECT(arraySection);
            #endregion
            make_ASsect_EP(emxArraySect_ptr, ord_inds_ptr, emxArraySegm_ptr, ref_point, dist_diff_thres, h_diff_thres);

            arraySection = SectionMarshallers.emxArray_SECTtoSection(emxArraySect_ptr);
            SECT_points_N_ptr.Release_emxArray();
            ord_inds_ptr.Release_emxArray();
            SectionMarshallers.emxArray_SECT_release(emxArraySect_ptr);
            SectionMarshallers.emxArray_SEGM_release(emxArraySegm_ptr);


            return arraySection;
        }

        /// <summary>
        /// Convert sections to compact sections
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="firstDistance"></param>
        /// <param name="overShoot"></param>
        /// <returns></returns>
        private static CSection[] ConvertSections(Section[] sections, double firstDistance, double overShoot)
        {
            // Sections are marshalled here and again in CalcCompactSectionDim, and each native
            // copy is released by the method that made it.
            IntPtr emxArraySect_ptr = SectionMarshallers.Alloc_emxArray_SECT(sections);

            // The dimensions must be known first, because the C_SECT emxArray is allocated with
            // one entry per compact section, sized from them.
            var CSectionsDim = CalcCompactSectionDim(sections, firstDistance, overShoot);
            // The number of compact sections is the group_inds of the last section, so sections
            // must be non-empty (an empty array throws IndexOutOfRangeException). Example: a last
            // group_inds of 3 gives three compact sections.
            IntPtr emxArrayC_Sect_ptr = SectionMarshallers.Alloc_emxArray_C_SECT((int)sections[sections.Length - 1].group_inds, CSectionsDim);

            // convert_sect fills the preallocated compact sections using the same firstDistance
            // and overShoot that produced their dimensions.
            convert_sect(emxArrayC_Sect_ptr, emxArraySect_ptr, firstDistance, overShoot);

            var cSect = SectionMarshallers.emxArray_C_SECTtoCSection(emxArrayC_Sect_ptr);
            SectionMarshallers.emxArray_SECT_release(emxArraySect_ptr);
            SectionMarshallers.emxArray_C_SECT_release(emxArrayC_Sect_ptr);

            
            return cSect;
        }

        /// <summary>
        /// Calculate dimensions for compact sections
        /// </summary>
        /// <returns></returns>
        private static ushort[] CalcCompactSectionDim(Section[] sections, double firstDistance, double overShoot)
        {
            // One ushort per compact section, with the count again taken from the last section's
            // group_inds.
            IntPtr emxArrayCSectDim = Common.Alloc_emxArray_uint16_T(new ushort[(int)sections[sections.Length - 1].group_inds]);
            IntPtr emxArraySect_ptr = SectionMarshallers.Alloc_emxArray_SECT(sections);
            SectionMarshallers.emxArray_SECTtoSection(emxArraySect_ptr);
            Common.emxArray_uint16_TtoUshortArray(emxArrayCSectDim);

            // calc_C_SECT_dims writes each compact section's dimension; the values are read back
            // below before both buffers are freed.
            calc_C_SECT_dims(emxArrayCSectDim, emxArraySect_ptr, firstDistance, overShoot);

            var CSectDim = Common.emxArray_uint16_TtoUshortArray(emxArrayCSectDim);
            emxArrayCSectDim.Release_emxArray();
            SectionMarshallers.emxArray_SECT_release(emxArraySect_ptr);

            return CSectDim;
        }
        #endregion

    }
}
