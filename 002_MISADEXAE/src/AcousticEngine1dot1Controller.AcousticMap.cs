/*
 * Two HTTP PUT actions compute predicted sound pressure levels at a list of listener points for
 * line-array matrixes, clusters, subwoofers and point sources described in the request. Each
 * action first loads any speaker systems the request names, builds engine clusters at the
 * request's resolution, and prepares user EQ filters. Non-matrix clusters are prepared together;
 * each matrix is then prepared alone with its own element settings. It then computes a per-source
 * signal map once and reuses it for one SPL pass per weighting curve. The first curve's result
 * fills each row's SPL, and the later curves are stored in that row's weightedSPL under the
 * curve's name. Both actions read the shared Session for the speaker pack and the default acoustic
 * settings.
 */
using MISADEX.AE.Types.Requests;
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;


namespace MISADEX.AE
{
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// Quick variant: the signal map comes straight from CalcClusterMap, the SPL-at-240 option
        /// is fixed to a single true flag, and each curve in the list, including the first, gets
        /// its own CalcTotMapRealSPL2020 pass.
        /// </summary>
        [HttpPut]
        [Route("acoustic-quickmap", Name = "predict-quickmap-1.1")]
        public async Task<HttpResponseMessage> AcousticQuickMap([FromBody] QuickMapMatrixRequestData data)
        {
            try
            {
                // A null body or null points list throws here and ends in the generic catch, which
                // returns 500.
                Log.Info("[PUT] QuickMapMatrix 1.1 Points {0}", data.points.Count);

                // Systems are loaded before the null collections are replaced with empty arrays
                // below, so each collection is null-checked here.
                if (data.matrixes != null)
                    foreach (var matrix in data.matrixes)
                        foreach (var matrixSettings in matrix.matrixElements)
                            LoadSystemsOnDemandFromRequest(matrixSettings);

                if (data.clusters != null)
                    foreach (var cluster in data.clusters)
                        LoadSystemsOnDemandFromRequest(cluster);

                if (data.subs != null)
                    foreach (var sub in data.subs)
                        LoadSubwooferOnDemandFromRequest(sub);

                if (data.pointSources != null)
                    foreach (var psPack in data.pointSources)
                        foreach (var source in psPack.pointSourceArrayElements)
                            LoadPointSourceOnDemandFromRequest(source);

                var session = Session;

                var pack = Session.SpeakerPack;
                // Request settings win when they convert to a non-null value; otherwise the
                // session's resolution is used. The same resolution later indexes
                // csysArrayPtrOnResolution, so the pack must hold an entry for it.
                var resolution = AcousticSettingsConverter(data.acousticSettings) != null ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;


                var clusterFilters = new List<UserEqClusterFilter>();
                var clusterElementFilters = new List<UserEqElementFilter>();

                // Empty arrays replace nulls so the builders and the ToList calls below never see
                // null.
                if (data.matrixes == null)
                    data.matrixes = new SmartClusterMatrix[0];

                if (data.clusters == null)
                    data.clusters = new SmartClusterSettings[0];

                if (data.subs == null)
                    data.subs = new SubWClusterSettings[0];

                if (data.pointSources == null)
                    data.pointSources = new PointSourcesSettings[0];

                // Each builder returns LatitudeCluster objects keyed by string; the matrix ones
                // are kept apart until their filters are prepared.
                var matrixes = LineArrayEngine.CreateClustersMatrix(data.matrixes, resolution, pack);

                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);

                var subs = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);

                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

                var linearClusters = matrixes.Any() ? matrixes : new Dictionary<string, LatitudeCluster>();
                var smartClusters = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();
                var subWClusters = subs.Any() ? subs : new Dictionary<string, LatitudeCluster>();
                var pointSourceClusters = pointSources.Any() ? pointSources : new Dictionary<string, LatitudeCluster>();

                // Only smart clusters, subwoofers and point sources go in at this point, so the
                // first filter pass covers just these; matrix clusters are appended after their
                // own passes.
                var lcList = new List<LatitudeCluster>();
                lcList.AddRange(smartClusters.Values);
                lcList.AddRange(subWClusters.Values);
                lcList.AddRange(pointSourceClusters.Values);

                // The false flag marks the non-matrix pass. Item1 holds cluster-level filters and
                // Item2 holds element-level filters; these lists seed the totals that the matrix
                // passes extend.
                var matrixUserFilterClusters = AcousticEngine.UserFilterPrepare(
                    lcList,
                    data.clusters.ToList(),
                    data.subs.ToList(),
                    data.pointSources.ToList(),
                    pack,
                    resolution,
                    false
                );

                clusterFilters = matrixUserFilterClusters.Item1;
                clusterElementFilters = matrixUserFilterClusters.Item2;

                var matrixClusters = new List<LatitudeCluster>();
                matrixClusters.AddRange(matrixes.Values.ToList());

                // matrixIndex pairs the n-th matrix cluster with data.matrixes[n], so
                // matrixes.Values must come out in the same order and count as the request array;
                // with a shorter request array the index lookup throws.
                var matrixIndex = 0;
                matrixClusters.ForEach(lcMatrix =>
                {
                    // Each matrix is prepared on its own with its own element settings and the
                    // true flag, and its filters are appended to the shared lists.
                    var _matrixUserFilterClusters = AcousticEngine.UserFilterPrepare(
                     new List<LatitudeCluster>() { lcMatrix },
                     data.matrixes[matrixIndex].matrixElements.ToList(),
                     data.subs.ToList(),
                     data.pointSources.ToList(),
                     pack,
                     resolution,
                     true
                    );

                    clusterFilters.AddRange(_matrixUserFilterClusters.Item1);
                    clusterElementFilters.AddRange(_matrixUserFilterClusters.Item2);

                    matrixIndex++;
                });

                // Matrix clusters join the list only now, so the map calculation sees every source
                // while the non-matrix filter pass did not.
                lcList.AddRange(matrixes.Values.ToList());

                // With no clusters of any kind the request ends as 404 before any acoustic work.
                if (lcList.Any())
                {
                    // The request's input gain overwrites slot 0 of every cluster, so each cluster
                    // needs at least one slot.
                    lcList.ForEach(ele => ele.Slots[0].InputGain = data.inputGain);

                    // Without request filters the engine's DummyFilterHelper stands in, so the
                    // filters argument is never null.
                    var filters = data.filters != null ? data.filters : AcousticEngine.DummyFilterHelper;

                    // Converted again for the full settings object, with the same fallback to the
                    // session used for resolution.
                    var acousticSettings = AcousticSettingsConverter(data.acousticSettings);

                    if (acousticSettings == null)
                        acousticSettings = session.AcousticSettings;

                    var stopWatch = Stopwatch.StartNew();
                    // The signal map is computed once here and passed to every weighting pass
                    // below, so its cost is not repeated per curve.
                    var signalMap = await AcousticEngine.CalcClusterMap(data.points.ToArray(), resolution, lcList.ToArray(), session.SpeakerPack.csysArrayPtrOnResolution[resolution], acousticSettings, filters, clusterFilters.ToArray(), clusterElementFilters.ToArray());
                    stopWatch.Stop();

                    var weighting_spl_240 = new bool[] { true };

                    var weightingData = data.weightingDatas == null
                                ? new AcousticEngine.WeightingData[0]
                                : data.weightingDatas.Select(x => new AcousticEngine.WeightingData { dB = x.dB, Frequency = x.frequency }).ToArray();

                    // signalShape has no null check, so a request without it fails with 500.
                    var signalShape = data.signalShape.Select(x => new AcousticEngine.SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();

                    // Seven curves always run; Linear is first, so its result becomes the SPL
                    // field of each row.
                    var wMode = new List<AcousticEngine.WeightingCurveMode>() {
                    AcousticEngine.WeightingCurveMode.Linear,
                    AcousticEngine.WeightingCurveMode.A,
                    AcousticEngine.WeightingCurveMode.B,
                    AcousticEngine.WeightingCurveMode.C,
                    AcousticEngine.WeightingCurveMode.D,
                    AcousticEngine.WeightingCurveMode.Z,
                    AcousticEngine.WeightingCurveMode.M
                    };

                    if (weightingData.Count() != 0)
                        wMode.Add(AcousticEngine.WeightingCurveMode.I);


                    var db = new List<MultiWeightedPoint3DdB>();


                    foreach (var wMode_ in wMode)
                    {
                        // One full SPL pass per curve; with eight curves the engine runs eight
                        // times over the same signal map.
                        var weightedPoints = await AcousticEngine.CalcTotMapRealSPL2020(signalMap.ToArray(), lcList.ToArray(), weighting_spl_240, resolution, session.SpeakerPack.csysArrayPtrOnResolution[resolution], acousticSettings, filters, signalShape, wMode_, weightingData, (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode, data.inputLevel, (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode, clusterFilters.ToArray(), clusterElementFilters.ToArray());
                        // The first pass creates one row per point, copying idx and coordinates,
                        // and stores its result in SPL rather than in weightedSPL.
                        if (db.Count == 0)
                        {
                            db.AddRange(weightedPoints.Select(
                                point => new MultiWeightedPoint3DdB
                                {
                                    SPL = point.weightedSPL,
                                    idx = point.idx,
                                    x = point.x,
                                    y = point.y,
                                    z = point.z
                                })
                            );
                        }
                        else
                        {
                            // Later passes change the existing row objects in place. Each row
                            // finds its position by IndexOf, and that position indexes
                            // weightedPoints, so the engine must return points in the same order
                            // and count for every curve.
                            db = new List<MultiWeightedPoint3DdB>(db.Select(point =>
                            {
                                int idx = db.IndexOf(point);
                                // The key is the curve's enum name, for example "A" or "C", so
                                // renaming an enum member changes the JSON keys clients read.
                                point.weightedSPL[wMode_.ToString()] = weightedPoints[idx].weightedSPL;
                                return point;
                            }));
                        }
                    }
                    stopWatch.Stop();

                    // The logged time is read from a watch that was stopped after CalcClusterMap
                    // and not restarted.
                    Log.Info("[PUT] QuickMapMatrix 1.1 DONE in {0} ms ", stopWatch.ElapsedMilliseconds);

                    // The rows, with SPL plus the curve dictionary, are serialized as the JSON
                    // body.
                    return Utils.JsonToHttpResponseFormatter(db);
                }
                else
                    return Utils.JsonToHttpResponseFormatter("Selected Cluster does not exist", System.Net.HttpStatusCode.NotFound);
            }
            catch (UnauthorizedAccessException e)
            {
                // Only access failures map to 401; every other exception falls through to the
                // generic handler below.
                Log.Error(e);
                return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                // The exception text goes only to the log; the 500 response has no body.
                Log.Info("[PUT] QuickMapMatrix ERROR {0}", e.ToString());
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError); ;
            }
        }
        /// <summary>
        /// Full variant: it differs from the quick map by using CalcClusterMapDto, by letting the
        /// request choose the SPL-at-240 flags and the first curve, and by timing the two stages
        /// separately.
        /// </summary>
        [HttpPut]
        [Route("acoustic-map", Name = "predict-acoustic-1.1")]
        public async Task<HttpResponseMessage> Acousticmap([FromUri] string refineTag, [FromBody] AcousticMapRequestData data)
        {
            try
            {
                // As in the quick map, a null body or null points throws and becomes a 500.
                Log.Info("[PUT] Acousticmap 1.1 Points {0}", data.points.Count);
                var session = Session;

                var pack = Session.SpeakerPack;
                int resolution = AcousticSettingsConverter(data.acousticSettings) != null ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;


                var clusterFilters = new List<UserEqClusterFilter>();
                var clusterElementFilters = new List<UserEqElementFilter>();

                // Nulls are replaced first here, so the loading loops below iterate without their
                // own null checks.
                if (data.matrixes == null)
                    data.matrixes = new SmartClusterMatrix[0];

                if (data.clusters == null)
                    data.clusters = new SmartClusterSettings[0];

                if (data.subs == null)
                    data.subs = new SubWClusterSettings[0];

                if (data.pointSources == null)
                    data.pointSources = new PointSourcesSettings[0];


                // Each named system must be loaded before the builders below look it up in the
                // speaker pack.
                foreach (var cluster in data.clusters)
                    LoadSystemsOnDemandFromRequest(cluster);

                foreach (var sub in data.subs)
                    LoadSubwooferOnDemandFromRequest(sub);


                foreach (var matrix in data.matrixes)
                    foreach (var matrixSettings in matrix.matrixElements)
                        LoadSystemsOnDemandFromRequest(matrixSettings);

                if (data.pointSources != null)
                    foreach (var psPack in data.pointSources)
                        foreach (var point in psPack.pointSourceArrayElements)
                            LoadPointSourceOnDemandFromRequest(point);

                // Builds the same four cluster groups as the quick map from the normalized request
                // arrays.
                var matrixes = LineArrayEngine.CreateClustersMatrix(data.matrixes, resolution, pack);

                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);

                var subs = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);

                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

                var linearClusters = matrixes.Any() ? matrixes : new Dictionary<string, LatitudeCluster>();
                var smartClusters = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();
                var subWClusters = subs.Any() ? subs : new Dictionary<string, LatitudeCluster>();
                var pointSourceClusters = pointSources.Any() ? pointSources : new Dictionary<string, LatitudeCluster>();

                // Both branches create an empty list, so the request's lcList never contributes
                // clusters.
                var lcList = data.lcList != null ? new List<LatitudeCluster>() : new List<LatitudeCluster>();
                lcList.AddRange(smartClusters.Values);
                lcList.AddRange(subWClusters.Values);
                lcList.AddRange(pointSourceClusters.Values);

                // Non-matrix filter pass, as in the quick map; the matrix passes below extend
                // these lists.
                var matrixUserFilterClusters = AcousticEngine.UserFilterPrepare(
                    lcList,
                    data.clusters.ToList(),
                    data.subs.ToList(),
                    data.pointSources.ToList(),
                    pack,
                    resolution,
                    false
                );

                clusterFilters = matrixUserFilterClusters.Item1;
                clusterElementFilters = matrixUserFilterClusters.Item2;


                var matrixClusters = new List<LatitudeCluster>();
                matrixClusters.AddRange(matrixes.Values.ToList());

                var matrixIndex = 0;
                // Same positional pairing of matrix clusters with data.matrixes entries as in the
                // quick map, so both must keep the same order and count.
                matrixClusters.ForEach(lcMatrix =>
                {
                    var _matrixUserFilterClusters = AcousticEngine.UserFilterPrepare(
                     new List<LatitudeCluster>() { lcMatrix },
                     data.matrixes[matrixIndex].matrixElements.ToList(),
                     data.subs.ToList(),
                     data.pointSources.ToList(),
                     pack,
                     resolution,
                     true
                    );

                    clusterFilters.AddRange(_matrixUserFilterClusters.Item1);
                    clusterElementFilters.AddRange(_matrixUserFilterClusters.Item2);

                    matrixIndex++;
                });

                // Matrix clusters are appended only after all filter passes, so the map sees every
                // source.
                lcList.AddRange(matrixes.Values.ToList());

                if (lcList.Any())
                {

                    // Every cluster's slot 0 takes the request's input gain, which overrides any
                    // per-cluster value.
                    lcList.ForEach(ele => ele.Slots[0].InputGain = data.inputGain);

                    var filters = data.filters != null ? data.filters : AcousticEngine.DummyFilterHelper;

                    var acousticSettings = AcousticSettingsConverter(data.acousticSettings);

                    if (acousticSettings == null)
                        acousticSettings = session.AcousticSettings;

                    var stopWatch = Stopwatch.StartNew();
                    // The DTO carries the signal map in its signalMap member; that map is reused
                    // by every SPL pass below.
                    var clusterMapDTO = await AcousticEngine.CalcClusterMapDto(data.points.ToArray(), resolution, lcList.ToArray(), session.SpeakerPack.csysArrayPtrOnResolution[resolution], acousticSettings, filters, clusterFilters.ToArray(), clusterElementFilters.ToArray());
                    stopWatch.Stop();

                    Log.Info("[PUT] Acousticmap 1.1 CalcClusterMap DONE in {0} ms ", stopWatch.ElapsedMilliseconds);
                    // A fresh watch times only the SPL stage, so the two log lines give separate
                    // durations.
                    stopWatch = Stopwatch.StartNew();

                    // Without request flags, a single true flag is used, matching the quick map.
                    bool[] options_weighting_spl_240;
                    if (data.weighting_spl_240 == null)
                        options_weighting_spl_240 = new bool[] { true };
                    else
                        options_weighting_spl_240 = data.weighting_spl_240;

                    var weightingData = data.weightingDatas == null
                            ? new AcousticEngine.WeightingData[0]
                            : data.weightingDatas.Select(x => new AcousticEngine.WeightingData { dB = x.dB, Frequency = x.frequency }).ToArray();

                    // A missing signalShape throws here and ends as a 500.
                    var signalShape = data.signalShape.Select(x => new AcousticEngine.SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();

                    var wMode = new List<AcousticEngine.WeightingCurveMode>() {
                    AcousticEngine.WeightingCurveMode.Linear,
                    AcousticEngine.WeightingCurveMode.A,
                    AcousticEngine.WeightingCurveMode.B,
                    AcousticEngine.WeightingCurveMode.C,
                    AcousticEngine.WeightingCurveMode.D,
                    AcousticEngine.WeightingCurveMode.Z,
                    AcousticEngine.WeightingCurveMode.M,
                    };

                    if (weightingData.Count() != 0)
                        wMode.Add(AcousticEngine.WeightingCurveMode.I);


                    // The seeded SPL uses the single curve selected by data.weightingMode. The value is
                    // cast directly to the enum, so it must match a defined WeightingCurveMode
                    // number.
                    var weightedPoints = await AcousticEngine.CalcTotMapRealSPL2020(clusterMapDTO.signalMap.ToArray(), lcList.ToArray(), options_weighting_spl_240, resolution, session.SpeakerPack.csysArrayPtrOnResolution[resolution], acousticSettings, filters, signalShape, (AcousticEngine.WeightingCurveMode)data.weightingMode, weightingData, (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode, data.inputLevel, (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode, clusterFilters.ToArray(), clusterElementFilters.ToArray());

                    // One row per point, filled from the seed pass and then extended for each
                    // later curve in the list.
                    var db = new List<MultiWeightedPoint3DdB>();

                    // The first iteration does not call the engine; it copies the seed pass, so
                    // that iteration labelled Linear actually holds the result for
                    // data.weightingMode. Seven or eight curves therefore cost six or seven extra
                    // engine calls.
                    foreach (var wMode_ in wMode)
                    {
                        // Only the first iteration sees an empty list; a seed pass that returns no
                        // points leaves db empty, and the next iteration would seed again.
                        if (db.Count == 0)
                        {
                            db.AddRange(weightedPoints.Select(
                                (point) =>
                                {

                                    return new MultiWeightedPoint3DdB
                                    {
                                        SPL = point.weightedSPL,
                                        idx = point.idx,
                                        x = point.x,
                                        y = point.y,
                                        z = point.z
                                    };

                                }
                            ));
                        }
                        else
                        {



                            // Each curve after the first is recalculated from the same signal map
                            // and filters, changing only the curve argument.
                            var modePoints = await AcousticEngine.CalcTotMapRealSPL2020(clusterMapDTO.signalMap.ToArray(), lcList.ToArray(), options_weighting_spl_240, resolution, session.SpeakerPack.csysArrayPtrOnResolution[resolution], acousticSettings, filters, signalShape, wMode_, weightingData, (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode, data.inputLevel, (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode, clusterFilters.ToArray(), clusterElementFilters.ToArray());
                            // The row's position in db is used as the index into modePoints,
                            // so both lists must keep the same order and length. IndexOf scans
                            // from the start for every row, so n points cost about n²/2
                            // comparisons per mode.
                            db = new List<MultiWeightedPoint3DdB>(db.Select((point) =>
                            {
                                int idx = db.IndexOf(point);
                                // The result is stored under the curve's enum name; the Linear key
                                // is never written, since Linear is the first curve and only seeds
                                // SPL.
                                point.weightedSPL[wMode_.ToString()] = modePoints[idx].weightedSPL;
                                return point;
                            }));
                        }
                    }
                    stopWatch.Stop();

                    // This duration covers the seed pass and every per-curve pass.
                    Log.Info("[PUT] Acousticmap 1.1 CalcTotMapRealSPL2020 DONE in {0} ms ", stopWatch.ElapsedMilliseconds);

                    // Serializes the rows with SPL and the per-curve dictionary.
                    return Utils.JsonToHttpResponseFormatter(db);
                }
                else
                    return Utils.JsonToHttpResponseFormatter("Selected Cluster does not exist", System.Net.HttpStatusCode.NotFound);
            }
            catch (UnauthorizedAccessException e)
            {
                // Access failures become a 401 with no body.
                Log.Error(e);
                return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                // Other failures are logged under a different label than the success lines, and a
                // bodiless 500 is returned.
                Log.Info("[PUT] GetAcousticMap ERROR {0}", e.ToString());
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError); ;
            }
        }
    }
}
