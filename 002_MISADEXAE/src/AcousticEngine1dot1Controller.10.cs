/*
 * Serves the version 1.1 acoustic-engine HTTP endpoints. Each handler combines the request body
 * with the session's speaker pack and current model to produce sound-pressure maps, frequency
 * responses or impulse responses. The two SPL handlers build a cluster map through a helper on
 * this controller and run the engine once per weighting curve as parallel tasks. They then merge
 * the per-curve levels into one record per point and cut the flat point list back into surfaces.
 * The frequency-response handlers prepare user EQ filters, call the engine's CalcFilter and
 * reshape each result into frequency-domain and time-domain point lists.
 * UpdateClusterElementFrameSettings edits speaker choices in the session model, computes responses
 * and then calls RestoreModifications on the excitation sources, with RestoreExcitationSources
 * doing the same after a failure.
 */
using System.Web.Http;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Types;
using MISADEX.AE.Types.Requests;
using MISADEX.AE.Types.Responses;
using SpeakerFrameSettings = MISADEX.SM.Types.SpeakerFrameSettings;
using WeightingCurveMode = MISADEX.SM.AcousticEngine.WeightingCurveMode;
using WeightingData = MISADEX.SM.AcousticEngine.WeightingData;
using SignalShape = MISADEX.SM.AcousticEngine.SignalShape;

namespace MISADEX.AE
{
    /// <summary>
    /// Every route sits under api/v1.1/acoustic-engines. Handlers read this.Session for the speaker
    /// pack and the current model, so their results depend on what the session already holds.
    /// refineTag is written to the log, and in the SPL handlers it is also passed to the
    /// cluster-map step.
    /// </summary>
    [RoutePrefix("api/v1.1/acoustic-engines")]
    public class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// Builds a level map for every point of the request's surfaces, once per weighting curve.
        /// It answers 204 when there are no surfaces and JSON keyed by surface idx on success. An
        /// UnauthorizedAccessException gives 401 and any other exception gives 403.
        /// </summary>
        [HttpPut]
        [Route("spl")]
        public async Task<HttpResponseMessage> SPL([SwaggerStringParameter("API request tag")]string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")]AcousticMapRequestData data)
        {
            try
            {
                // Logged at Info level so that each request can be matched by its tag to the
                // completion or error line further down.
                Log.Info("[PUT] SPL 1.1 refineTag {0}", refineTag);

                // With no surfaces, 204 is returned before any engine work. A null surfaces list
                // throws here instead and ends in the 403 branch.
                if (data.surfaces.Count <= 0)
                    return new HttpResponseMessage(HttpStatusCode.NoContent);

                // engine1sw is started only after the cluster map exists, so it times the
                // weighting stage alone. swF times the whole request from here on.
                Stopwatch engine1sw = new Stopwatch();
                Stopwatch swF = Stopwatch.StartNew();

            
                // The cluster map supplies the arguments that every engine call below reuses:
                // surfacesClusterMap, clustersToCalculate, enables, resolution, settings, filters
                // and the cluster and element filter lists. It also carries surfaceOutpoint, which
                // becomes the response body.
                CalcClusterMapDto outPutBeforeT = await CalcClusterMapInternal(data, refineTag);

                Log.Debug("Start Engine2");
                engine1sw.Start();

                // When weightingDatas is missing it becomes an empty array, so the engine still
                // receives an array, and further down the Gated mode is left out.
                WeightingData[] weightingData = (data.weightingDatas != null) ? data.weightingDatas.Select(x => new WeightingData() { dB = x.dB, Frequency = x.frequency }).ToArray() : new WeightingData[0];

                // signalShape is converted without a null check, so a body without it throws here
                // and the request gets 403.
                SignalShape[] signalShape = data.signalShape.Select(x => new SignalShape() { dB = x.dB, Frequency = x.frequency }).ToArray() ;

                
                Stopwatch swInner1 = Stopwatch.StartNew();

                // WeightingCurveMode loop
                var WeightingCurveModeList = new List<WeightingCurveMode>() {
                    WeightingCurveMode.SPL,
                    WeightingCurveMode.A,
                    WeightingCurveMode.B,
                    WeightingCurveMode.C,
                    WeightingCurveMode.D,
                    WeightingCurveMode.ITUR468,
                    WeightingCurveMode.C_Weighted_Peak
                };

                // Gated is appended last, which gives 8 modes with weighting data and 7 without. A
                // mode's position in this list is what later ties a task output to the mode's
                // name.
                if (weightingData.Count() != 0) WeightingCurveModeList.Add(WeightingCurveMode.Gated);

                // There is one task slot per mode, and i fills slot k with the call for
                // WeightingCurveModeList[k].
                Task<WeightedPoint3DdB[]>[] calcInnerTasks = new Task<WeightedPoint3DdB[]>[WeightingCurveModeList.Count()];
                List<MultiWeightedPoint3DdB> engine2Outpoint = new List<MultiWeightedPoint3DdB>();
                int i = 0;

                foreach(WeightingCurveMode weightingCurveMode in WeightingCurveModeList)
                {
                    // Every engine call is issued inside this loop and awaited only afterwards,
                    // all together. The calls share one cluster map and differ only in the
                    // weighting mode. The coordinate-system pointer is looked up by the map's
                    // resolution, so the speaker pack needs an entry for that resolution.
                    var calcInnerTask = AcousticEngine.CalcTotMapRealSPL2020(outPutBeforeT.surfacesClusterMap, outPutBeforeT.clustersToCalculate.ToArray(), outPutBeforeT.enables, outPutBeforeT.resolution, this.Session.SpeakerPack.csysArrayPtrOnResolution[outPutBeforeT.resolution],
                                    outPutBeforeT.settings, outPutBeforeT.filters, signalShape, weightingCurveMode, weightingData, data.inputLevelMode, data.inputLevel, data.visualizationLevelMode, outPutBeforeT.clusterFilters.ToArray(), outPutBeforeT.clusterElementFilters.ToArray());
                    calcInnerTasks[i] = calcInnerTask;
                    i++;
                }

                Log.Debug("Start resolving all CalcTotMapRealSPL2020 ...");
                // Task.WhenAll returns results in input order, not in completion order, so
                // engine2CalcTaskOutputs[k] belongs to WeightingCurveModeList[k]. If any task
                // faults, the await rethrows and the request ends in a catch branch.
                WeightedPoint3DdB[][] engine2CalcTaskOutputs = await Task.WhenAll(calcInnerTasks);
                Log.Debug("End resolving all CalcTotMapRealSPL2020");

                // WeightingCurveMode loop
                i = 0;
                // The first output, from the SPL mode, creates the point records. Each later
                // output is written into those records by position. Every engine output therefore
                // needs the same point order and at least as many points as the first.
                foreach (WeightedPoint3DdB[] engine2CalcTaskOutput in engine2CalcTaskOutputs)
                {
                    Log.Debug("Start loop engine2CalcTaskOutput k={k}", i);

                    if (engine2Outpoint.Count == 0)
                    {
                        // The level from the first pass goes into the SPL field. idx and the x, y,
                        // z coordinates are taken from this pass only.
                        engine2Outpoint.AddRange(engine2CalcTaskOutput.Select<WeightedPoint3DdB, MultiWeightedPoint3DdB>(point =>
                        {
                            return new MultiWeightedPoint3DdB()
                            {
                                SPL = point.weightedSPL,
                                idx = point.idx,
                                x = point.x,
                                y = point.y,
                                z = point.z
                            };
                        }));
                    }
                    else
                    {
                        // Later outputs write only their weighted level into records that already
                        // exist, one point at a time, by index.
                        for (int elementI = 0; elementI < engine2Outpoint.Count; elementI++)
                        {
                            // The enum name of the mode is the key. For example, output 1 is
                            // stored under "A" and, with weighting data, output 7 under "Gated".
                            // SPL never gets a key because its values went into the SPL field.
                            engine2Outpoint[elementI].weightedSPL[WeightingCurveModeList[i].ToString()] = engine2CalcTaskOutput[elementI].weightedSPL;
                        }
                    }

                    Log.Debug("End loop engine2CalcTaskOutput k={k}", i);
                    i++;
                }

                // counterIndex is the start, in the flat point list, of the surface being sliced.
                int counterIndex = 0;
                
                // The engine returns one flat point list for all surfaces, and this loop cuts it
                // back into surfaces in request order. Example: surfaces with 3 and 5 points take
                // ranges 0–2 and 3–7, and counterIndex ends at 8.
                foreach (Geometry geo in data.surfaces)
                {
                    // GetRange throws ArgumentException when a surface asks for more points than
                    // remain, which ends in the 403 branch. Wrapping the range in a new List gives
                    // each surface its own list.
                    outPutBeforeT.surfaceOutpoint.Add(geo.idx, new List<MultiWeightedPoint3DdB>(engine2Outpoint.GetRange(counterIndex, geo.points.Count())));
                    counterIndex += geo.points.Count();
                }

                swInner1.Stop();
                swF.Stop();
                engine1sw.Stop();

                Log.Debug($"Engine2 Finished in {engine1sw.ElapsedMilliseconds}");

                Log.Info("[PUT] Calc SPL 1.1 DONE for tag {0} in {1} ms ", refineTag, swF.ElapsedMilliseconds);

                // The body is the surfaceOutpoint collection filled above, keyed by surface idx.
                return Utils.JsonToHttpResponseFormatter(outPutBeforeT.surfaceOutpoint);
            }
            catch (UnauthorizedAccessException u)
            {
                // UnauthorizedAccessException is answered with 401. This clause has to stay above
                // the general catch, as C# requires for a more specific exception type.
                Log.Error(u);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                // Any other failure, including an engine error rethrown by Task.WhenAll, is logged
                // at Info level and answered with 403.
                Log.Info("[PUT] Calc SPL 1.1 ERROR {0}", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Runs the same pipeline as SPL on an AcousticMapMatrixRequestData body. The only
        /// difference is that the cluster map comes from CalcClusterMapMatrixInternal. The
        /// weighting merge, the surface slicing and the status codes are the same, but the two
        /// handlers share no code, so a change in one does not reach the other.
        /// </summary>
        [HttpPut]
        [Route("spl-matrix")]
        public async Task<HttpResponseMessage> SPLMatrix([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] AcousticMapMatrixRequestData data)
        {
            try
            {
                Log.Info("[PUT] SPLMatrix 1.1 refineTag {0}", refineTag);
                // An empty surfaces list returns 204 before the matrix cluster map is built. A
                // null list throws and gives 403.
                if (data.surfaces.Count <= 0)
                    return new HttpResponseMessage(HttpStatusCode.NoContent);

                Stopwatch engine1sw = new Stopwatch();
                Stopwatch swF = Stopwatch.StartNew();


                // The matrix cluster map supplies the same fields as in SPL, including the
                // surfaceOutpoint collection that this handler fills and returns.
                CalcClusterMapDto outPutBeforeT = await CalcClusterMapMatrixInternal(data, refineTag);

                Log.Debug("Start Engine2");
                engine1sw.Start();

                // Null weighting data becomes an empty array, which also keeps Gated out of the
                // mode list below.
                WeightingData[] weightingData = (data.weightingDatas != null) ? data.weightingDatas.Select(x => new WeightingData() { dB = x.dB, Frequency = x.frequency }).ToArray() : new WeightingData[0];

                // signalShape is required; a null value throws here and ends in the 403 branch.
                SignalShape[] signalShape = data.signalShape.Select(x => new SignalShape() { dB = x.dB, Frequency = x.frequency }).ToArray();


                Stopwatch swInner1 = Stopwatch.StartNew();

                // WeightingCurveMode loop
                var WeightingCurveModeList = new List<WeightingCurveMode>() {
                    WeightingCurveMode.SPL,
                    WeightingCurveMode.A,
                    WeightingCurveMode.B,
                    WeightingCurveMode.C,
                    WeightingCurveMode.D,
                    WeightingCurveMode.ITUR468,
                    WeightingCurveMode.C_Weighted_Peak
                };

                // With weighting data, Gated is the eighth and last mode; without it there are
                // seven.
                if (weightingData.Count() != 0) WeightingCurveModeList.Add(WeightingCurveMode.Gated);

                Task<WeightedPoint3DdB[]>[] calcInnerTasks = new Task<WeightedPoint3DdB[]>[WeightingCurveModeList.Count()];
                List<MultiWeightedPoint3DdB> engine2Outpoint = new List<MultiWeightedPoint3DdB>();
                int i = 0;

                foreach (WeightingCurveMode weightingCurveMode in WeightingCurveModeList)
                {
                    // One engine call per mode, with identical inputs apart from the weighting
                    // mode. The speaker pack's coordinate-system entry is selected by the map's
                    // resolution.
                    var calcInnerTask = AcousticEngine.CalcTotMapRealSPL2020(outPutBeforeT.surfacesClusterMap, outPutBeforeT.clustersToCalculate.ToArray(), outPutBeforeT.enables, outPutBeforeT.resolution, this.Session.SpeakerPack.csysArrayPtrOnResolution[outPutBeforeT.resolution],
                                    outPutBeforeT.settings, outPutBeforeT.filters, signalShape, weightingCurveMode, weightingData, data.inputLevelMode, data.inputLevel, data.visualizationLevelMode, outPutBeforeT.clusterFilters.ToArray(), outPutBeforeT.clusterElementFilters.ToArray());
                    calcInnerTasks[i] = calcInnerTask;
                    i++;
                }

                Log.Debug("Start resolving all CalcTotMapRealSPL2020 ...");
                // Results come back in the order of calcInnerTasks, so index k still matches
                // WeightingCurveModeList[k].
                WeightedPoint3DdB[][] engine2CalcTaskOutputs = await Task.WhenAll(calcInnerTasks);
                Log.Debug("End resolving all CalcTotMapRealSPL2020");

                // WeightingCurveMode loop
                i = 0;
                // The first output seeds one record per point. Each later one is merged into those
                // records by position, so every output must keep the same point order.
                foreach (WeightedPoint3DdB[] engine2CalcTaskOutput in engine2CalcTaskOutputs)
                {
                    Log.Debug("Start loop engine2CalcTaskOutput k={k}", i);

                    if (engine2Outpoint.Count == 0)
                    {
                        // The SPL field, idx and coordinates come from the first, SPL-mode output.
                        engine2Outpoint.AddRange(engine2CalcTaskOutput.Select<WeightedPoint3DdB, MultiWeightedPoint3DdB>(point =>
                        {
                            return new MultiWeightedPoint3DdB()
                            {
                                SPL = point.weightedSPL,
                                idx = point.idx,
                                x = point.x,
                                y = point.y,
                                z = point.z
                            };
                        }));
                    }
                    else
                    {
                        // Each record receives the current mode's level under that mode's enum
                        // name, for example "C" for output 3.
                        for (int elementI = 0; elementI < engine2Outpoint.Count; elementI++)
                        {
                            engine2Outpoint[elementI].weightedSPL[WeightingCurveModeList[i].ToString()] = engine2CalcTaskOutput[elementI].weightedSPL;
                        }
                    }

                    Log.Debug("End loop engine2CalcTaskOutput k={k}", i);
                    i++;
                }

                int counterIndex = 0;

                // Splits the flat list into consecutive runs of geo.points.Count() points, in the
                // order the surfaces arrived. For example, 4 and 2 points take ranges 0–3 and 4–5.
                foreach (Geometry geo in data.surfaces)
                {
                    // A surface that runs past the end of the list makes GetRange throw, which
                    // gives 403.
                    outPutBeforeT.surfaceOutpoint.Add(geo.idx, new List<MultiWeightedPoint3DdB>(engine2Outpoint.GetRange(counterIndex, geo.points.Count())));
                    counterIndex += geo.points.Count();
                }

                swInner1.Stop();
                swF.Stop();
                engine1sw.Stop();

                Log.Debug($"Engine2 Finished in {engine1sw.ElapsedMilliseconds}");

                Log.Info("[PUT] Calc SPLMatrix 1.1 DONE for tag {0} in {1} ms ", refineTag, swF.ElapsedMilliseconds);

                // The response holds only surfaceOutpoint, keyed by surface idx.
                return Utils.JsonToHttpResponseFormatter(outPutBeforeT.surfaceOutpoint);
            }
            catch (UnauthorizedAccessException u)
            {
                // Access errors give 401 and are logged at Error level, unlike the general branch
                // below.
                Log.Error(u);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                // Every other exception is logged at Info level and answered with 403.
                Log.Info("[PUT] Calc SPLMatrix 1.1 ERROR {0}", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Computes a frequency and impulse response for each request cluster. Filter indexes come
        /// from clustersFiltersMapping, user EQ filters come from UserFilterPrepare, and the output
        /// of CalcFilter is reshaped into named FilterResultResponse entries. It returns 500 when
        /// the session lacks a speaker pack or a model, and 400 on any exception.
        /// </summary>
        [HttpPatch]
        [Route("frequency-response")]
        public async Task<HttpResponseMessage> FrequencyResponse([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] FrequencyResponseRequestData data)
        {
            // calculate FrequencyResponse

            this.Log.Info($"[PATCH] FrequencyResponse SPL {refineTag}");

            Stopwatch headerSw = Stopwatch.StartNew();
            headerSw.Stop();
            Log.Debug($"Checking Header Kind Result = {headerSw.ElapsedMilliseconds}");

            try
            {
                // Both session objects are required. Without them no engine call is made and 500
                // is returned.
                if (this.Session.SpeakerPack != null && this.Session.CurrentModel != null)
                {


                    // Each cluster's multi_filter_ind is set from the mapping by cluster name
                    // before filters are prepared, so the mapping is read once per cluster name.
                    // The value is cast to ushort.
                    data.clusters.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                    var clusters = data.clusters;

                    // FRsw starts before filter preparation, so the logged time covers
                    // preparation, CalcFilter and the reshaping loop.
                    Stopwatch FRsw = Stopwatch.StartNew();
                    // UserFilterPrepare returns a pair: Item1 holds cluster-level filters and
                    // Item2 element-level filters.
                    var frTask = AcousticEngine.UserFilterPrepare(clusters, data.SmartClusters, data.subs, data.pointSources, this.Session.SpeakerPack, data.frequencyInterval);
                    // A null pair passes null for both filter lists into CalcFilter.
                    List<UserEqClusterFilter> clusterFilters = (frTask != null) ? frTask.Item1 : null;
                    List<UserEqElementFilter> clusterElementFilters = (frTask != null) ? frTask.Item2 : null;


                    // CalcFilter receives the whole cluster array together with the sampling rates
                    // and the impulse window length. Its results are read by position further
                    // down.
                    var results = AcousticEngine.CalcFilter(clusters.ToArray(), SamplingFrequencies: data.samplingRates.ToArray(), WindowLenghtForTimeAxis: data.impulseWindowLength,
                          clusterFilters: clusterFilters, clusterElementFilters: clusterElementFilters);

                    
                    // The results are copied into a List so that they can be indexed by cluster
                    // position.
                    List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData> calcFilterResults = new List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData>(results);
                    

                    List<FilterResultResponse> list = new List<FilterResultResponse>();

                    // Result i is paired with data.clusters[i]. If CalcFilter yields fewer results
                    // than there are clusters, the indexer throws and the request gets 400.
                    for (int i = 0; i < data.clusters.Count(); i++)
                    {
                        var res = calcFilterResults[i];
                        var clusterDesc = data.clusters[i].name;

                        list.Add(
                            new FilterResultResponse()
                            {
                                name = clusterDesc,
                                data = res.FrequencyAxis.Select(x =>
                                {
                                    FrequencyDomain frequencyResponsePoint = new FrequencyDomain();
                                    // IndexOf returns the first position holding x. With distinct
                                    // frequencies that is x's own position, which selects the
                                    // magnitude and unwrapped phase stored at the same index. The
                                    // list is rebuilt for every point, so the cost grows with the
                                    // square of the axis length.
                                    int Index = res.FrequencyAxis.ToList().IndexOf(x);

                                    frequencyResponsePoint.frequency = x;
                                    frequencyResponsePoint.magnitudedB = res.MagnitudeValues[Index];
                                    frequencyResponsePoint.phaseUnwrappedRad = res.PhaseUnwrappedRad[Index];

                                    return frequencyResponsePoint;
                                }).ToList(),
                                impulseReponse = res.TimeAxis.Select(x =>
                                {
                                    TimeDomain timeResponsePoint = new TimeDomain();
                                    // The same first-match lookup is applied to the time axis to
                                    // fetch the impulse value at the matching index.
                                    int Index = res.TimeAxis.ToList().IndexOf(x);

                                    timeResponsePoint.time = x;
                                    timeResponsePoint.impulse = res.ImpulseResponse[Index];

                                    return timeResponsePoint;
                                }).ToList()
                            }
                            );
                    }


                    FRsw.Stop();
                    Log.Debug($"Start CalcFilter for {data.clusters.Count()} Cluster, Result = {FRsw.ElapsedMilliseconds} ms");

                    this.Log.Info($"[PUT] Calc FrequencyResponse DONE for tag {refineTag}");


                    // The list is wrapped in an anonymous object, so the JSON body has a single
                    // results array.
                    return Utils.JsonToHttpResponseFormatter(new { results = list });
                }
                else
                {
                    // A missing speaker pack or model is logged and answered with 500 rather than
                    // 400.
                    this.Log.Error("[PUT] Session.CurrentModel == null || Session.SpeakerPack == null");
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                }

            }
            catch (Exception ex)
            {
                // Any exception from the mapping lookup, filter preparation, CalcFilter or the
                // reshaping is logged and answered with 400.
                this.Log.Error("[PATCH] FrequencyResponse Exception: {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

        }

        /// <summary>
        /// Works like FrequencyResponse, except that filters are prepared one cluster at a time.
        /// Each cluster is paired with the matrix elements at the same position in data.matrixes
        /// and with the body's resolution. The per-cluster filter lists are concatenated before one
        /// CalcFilter call over all the clusters.
        /// </summary>
        [HttpPatch]
        [Route("frequency-response-matrix")]
        public async Task<HttpResponseMessage> FrequencyResponseMatrix([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] FrequencyResponseMatrixRequestData data)
        {
            // calculate FrequencyResponse

            this.Log.Info($"[PATCH] FrequencyResponse SPL {refineTag}");

            Stopwatch headerSw = Stopwatch.StartNew();
            headerSw.Stop();
            Log.Debug($"Checking Header Kind Result = {headerSw.ElapsedMilliseconds}");

            try
            {
                if (this.Session.SpeakerPack != null && this.Session.CurrentModel != null)
                {

                    // Filter indexes are assigned by name first, so each cluster carries its index
                    // into filter preparation.
                    data.clusters.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                    var clusters = data.clusters;


                    // Filters from every cluster collect here in cluster order, and CalcFilter
                    // consumes them as one combined set.
                    var clusterFilters = new List<UserEqClusterFilter>();
                    var clusterElementFilters = new List<UserEqElementFilter>();
                    var matrixIndex = 0;
                    var pack = this.Session.SpeakerPack;
                    var resolution = data.resolution;
                    // List.ForEach runs in order, so matrixIndex counts the clusters.
                    // data.matrixes therefore needs at least as many entries as data.clusters.
                    data.clusters.ForEach(lcMatrix =>
                    {
                        // Each call sees a single-cluster list, the matching matrix elements, all
                        // subs and point sources, and true as the last argument. Its pair is used
                        // without a null check, so a null result throws and gives 400.
                        var calcFilters = AcousticEngine.UserFilterPrepare(new List<LatitudeCluster>() { lcMatrix }, data.matrixes[matrixIndex].matrixElements.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, true);
                        clusterFilters.AddRange(calcFilters.Item1);
                        clusterElementFilters.AddRange(calcFilters.Item2);
                        matrixIndex++;
                    });

                    // Unlike the non-matrix handler, FRsw starts after filter preparation, so the
                    // logged time covers only CalcFilter and the reshaping.
                    Stopwatch FRsw = Stopwatch.StartNew();
                    var results = AcousticEngine.CalcFilter(clusters.ToArray(), SamplingFrequencies: data.samplingRates.ToArray(), WindowLenghtForTimeAxis: data.impulseWindowLength,
                          clusterFilters: clusterFilters, clusterElementFilters: clusterElementFilters);
                    
                    List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData> calcFilterResults = new List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData>(results);

                    List<FilterResultResponse> list = new List<FilterResultResponse>();

                    // Each result is read at the index of its request cluster and named after that
                    // cluster.
                    for (int i = 0; i < data.clusters.Count(); i++)
                    {
                        var res = calcFilterResults[i];
                        var clusterDesc = data.clusters[i].name;

                        list.Add(
                            new FilterResultResponse()
                            {
                                name = clusterDesc,
                                data = res.FrequencyAxis.Select(x =>
                                {
                                    FrequencyDomain frequencyResponsePoint = new FrequencyDomain();
                                    // First-match lookup on the frequency axis: with distinct
                                    // frequencies it picks the magnitude and phase at x's own
                                    // position.
                                    int Index = res.FrequencyAxis.ToList().IndexOf(x);

                                    frequencyResponsePoint.frequency = x;
                                    frequencyResponsePoint.magnitudedB = res.MagnitudeValues[Index];
                                    frequencyResponsePoint.phaseUnwrappedRad = res.PhaseUnwrappedRad[Index];

                                    return frequencyResponsePoint;
                                }).ToList(),
                                impulseReponse = res.TimeAxis.Select(x =>
                                {
                                    TimeDomain timeResponsePoint = new TimeDomain();
                                    // Same lookup on the time axis to fetch the impulse value.
                                    int Index = res.TimeAxis.ToList().IndexOf(x);

                                    timeResponsePoint.time = x;
                                    timeResponsePoint.impulse = res.ImpulseResponse[Index];

                                    return timeResponsePoint;
                                }).ToList()
                            }
                            );
                    }

                    FRsw.Stop();
                    Log.Debug($"Start CalcFilter for {data.clusters.Count()} Cluster, Result = {FRsw.ElapsedMilliseconds} ms");

                    this.Log.Info($"[PUT] Calc FrequencyResponseMatrix DONE for tag {refineTag}");


                    // The body has the same shape as FrequencyResponse: an object holding a
                    // results array.
                    return Utils.JsonToHttpResponseFormatter(new { results = list });
                }
                else
                {
                    // Without both a speaker pack and a model, 500 is returned and no filters are
                    // prepared.
                    this.Log.Error("[PUT] Session.CurrentModel == null || Session.SpeakerPack == null");
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                }

            }
            catch (Exception ex)
            {
                // Failures in the per-cluster preparation or in CalcFilter end here with 400.
                this.Log.Error("[PATCH] FrequencyResponseMatrix Exception: {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

        }

        /// <summary>
        /// Runs the same steps as FrequencyResponse on a FrequencyResponseWithPhaseRequestData
        /// body. Filters are prepared once for all clusters, and each named entry carries
        /// magnitude, unwrapped phase and impulse points.
        /// </summary>
        [HttpPatch]
        [Route("frequency-response-with-phase")]
        public async Task<HttpResponseMessage> FrequencyResponseWithPhase([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] FrequencyResponseWithPhaseRequestData data)
        {
            // calculate FrequencyResponse

            this.Log.Info($"[PATCH] FrequencyResponse SPL {refineTag}");

            Stopwatch headerSw = Stopwatch.StartNew();
            headerSw.Stop();
            Log.Debug($"Checking Header Kind Result = {headerSw.ElapsedMilliseconds}");

            try
            {
                if (this.Session.SpeakerPack != null && this.Session.CurrentModel != null)
                {

                    // Filter indexes are taken from the mapping by cluster name before
                    // preparation.
                    data.clusters.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                    var clusters = data.clusters;

                    
                    Stopwatch FRsw = Stopwatch.StartNew();
                    // The filter pair is computed from smart clusters, subs, point sources, the
                    // speaker pack and the frequency interval. A null pair leads to null filter
                    // lists.
                    var frTask = AcousticEngine.UserFilterPrepare(clusters, data.SmartClusters, data.subs, data.pointSources, this.Session.SpeakerPack, data.frequencyInterval);
                    List<UserEqClusterFilter> clusterFilters = (frTask != null) ? frTask.Item1 : null;
                    List<UserEqElementFilter> clusterElementFilters = (frTask != null) ? frTask.Item2 : null;

                    // One CalcFilter call covers every request cluster, and its results are read
                    // back by index.
                    var results = AcousticEngine.CalcFilter(clusters.ToArray(), SamplingFrequencies: data.samplingRates.ToArray(), WindowLenghtForTimeAxis: data.impulseWindowLength,
                          clusterFilters: clusterFilters, clusterElementFilters: clusterElementFilters);
                    
                    List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData> calcFilterResults = new List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData>(results);


                    List<FilterResultResponse> list = new List<FilterResultResponse>();

                    // The results must be at least as many as the clusters, or the indexer throws
                    // and the request gets 400.
                    for (int i = 0; i < data.clusters.Count(); i++)
                    {
                        var res = calcFilterResults[i];
                        var clusterDesc = data.clusters[i].name;

                        list.Add(
                            new FilterResultResponse()
                            {
                                name = clusterDesc,
                                data = res.FrequencyAxis.Select(x =>
                                {
                                    FrequencyDomain frequencyResponsePoint = new FrequencyDomain();
                                    // IndexOf takes the first position equal to x, which matches
                                    // x's own position when the frequencies are distinct.
                                    int Index = res.FrequencyAxis.ToList().IndexOf(x);

                                    frequencyResponsePoint.frequency = x;
                                    frequencyResponsePoint.magnitudedB = res.MagnitudeValues[Index];
                                    frequencyResponsePoint.phaseUnwrappedRad = res.PhaseUnwrappedRad[Index];

                                    return frequencyResponsePoint;
                                }).ToList(),
                                impulseReponse = res.TimeAxis.Select(x =>
                                {
                                    TimeDomain timeResponsePoint = new TimeDomain();
                                    // The time-axis values are looked up the same way to select
                                    // impulse samples.
                                    int Index = res.TimeAxis.ToList().IndexOf(x);

                                    timeResponsePoint.time = x;
                                    timeResponsePoint.impulse = res.ImpulseResponse[Index];

                                    return timeResponsePoint;
                                }).ToList()
                            }
                            );
                    }


                    FRsw.Stop();
                    Log.Debug($"Start CalcFilter for {data.clusters.Count()} Cluster, Result = {FRsw.ElapsedMilliseconds} ms");

                    this.Log.Info($"[PUT] Calc FrequencyResponse DONE for tag {refineTag}");


                    // Returns the named results in cluster order.
                    return Utils.JsonToHttpResponseFormatter(new { results = list });
                }
                else
                {
                    // A session without both a speaker pack and a model gives 500.
                    this.Log.Error("[PUT] Session.CurrentModel == null || Session.SpeakerPack == null");
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with full detail and answered with 400.
                this.Log.Error("[PATCH] FrequencyResponse Exception: {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

        }

        /// <summary>
        /// Matrix counterpart of FrequencyResponseWithPhase. Filters are built per cluster from
        /// data.matrixes at the same position and then concatenated for a single CalcFilter call.
        /// </summary>
        [HttpPatch]
        [Route("frequency-response-with-phase-matrix")]
        public async Task<HttpResponseMessage> FrequencyResponseWithPhasesMatrix([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] FrequencyResponseWithPhaseMatrixRequestData data)
        {
            // calculate FrequencyResponse

            this.Log.Info($"[PATCH] FrequencyResponse SPL {refineTag}");

            Stopwatch headerSw = Stopwatch.StartNew();
            headerSw.Stop();
            Log.Debug($"Checking Header Kind Result = {headerSw.ElapsedMilliseconds}");

            try
            {
                if (this.Session.SpeakerPack != null && this.Session.CurrentModel != null)
                {

                    // Sets each cluster's filter index from the mapping before the per-cluster
                    // filter preparation.
                    data.clusters.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                    var clusters = data.clusters;

                    var clusterFilters = new List<UserEqClusterFilter>();
                    var clusterElementFilters = new List<UserEqElementFilter>();
                    var matrixIndex = 0;
                    var pack = this.Session.SpeakerPack;
                    var resolution = data.resolution;
                    // Matrix entries are consumed in cluster order through matrixIndex, so
                    // data.matrixes must line up with data.clusters.
                    data.clusters.ForEach(lcMatrix =>
                    {
                        // The prepared pair is used directly; a null pair or a missing matrix
                        // entry throws and ends in the 400 branch.
                        var calcFilters = AcousticEngine.UserFilterPrepare(new List<LatitudeCluster>() { lcMatrix }, data.matrixes[matrixIndex].matrixElements.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, true);
                        clusterFilters.AddRange(calcFilters.Item1);
                        clusterElementFilters.AddRange(calcFilters.Item2);
                        matrixIndex++;
                    });

                    // The timer covers CalcFilter and the reshaping, but not the filter
                    // preparation above.
                    Stopwatch FRsw = Stopwatch.StartNew();
                    var results = AcousticEngine.CalcFilter(clusters.ToArray(), SamplingFrequencies: data.samplingRates.ToArray(), WindowLenghtForTimeAxis: data.impulseWindowLength,
                          clusterFilters: clusterFilters, clusterElementFilters: clusterElementFilters);

                    List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData> calcFilterResults = new List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData>(results);

                    List<FilterResultResponse> list = new List<FilterResultResponse>();

                    // Pairs result i with data.clusters[i] to name it.
                    for (int i = 0; i < data.clusters.Count(); i++)
                    {
                        var res = calcFilterResults[i];
                        var clusterDesc = data.clusters[i].name;

                        list.Add(
                            new FilterResultResponse()
                            {
                                name = clusterDesc,
                                data = res.FrequencyAxis.Select(x =>
                                {
                                    FrequencyDomain frequencyResponsePoint = new FrequencyDomain();
                                    // First-match index on the frequency axis selects the
                                    // magnitude and phase values.
                                    int Index = res.FrequencyAxis.ToList().IndexOf(x);

                                    frequencyResponsePoint.frequency = x;
                                    frequencyResponsePoint.magnitudedB = res.MagnitudeValues[Index];
                                    frequencyResponsePoint.phaseUnwrappedRad = res.PhaseUnwrappedRad[Index];

                                    return frequencyResponsePoint;
                                }).ToList(),
                                impulseReponse = res.TimeAxis.Select(x =>
                                {
                                    TimeDomain timeResponsePoint = new TimeDomain();
                                    // First-match index on the time axis selects the impulse
                                    // value.
                                    int Index = res.TimeAxis.ToList().IndexOf(x);

                                    timeResponsePoint.time = x;
                                    timeResponsePoint.impulse = res.ImpulseResponse[Index];

                                    return timeResponsePoint;
                                }).ToList()
                            }
                            );
                    }
                   
                    FRsw.Stop();
                    Log.Debug($"Start CalcFilter for {data.clusters.Count()} Cluster, Result = {FRsw.ElapsedMilliseconds} ms");

                    this.Log.Info($"[PUT] Calc FrequencyResponseWithPhasesMatrix DONE for tag {refineTag}");


                    return Utils.JsonToHttpResponseFormatter(new { results = list });
                }
                else
                {
                    this.Log.Error("[PUT] Session.CurrentModel == null || Session.SpeakerPack == null");
                    // Missing session data gives 500.
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                }

            }
            catch (Exception ex)
            {
                this.Log.Error("[PATCH] FrequencyResponseWithPhasesMatrix Exception: {0}", ex.ToString());
                // Any failure gives 400 after logging.
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

        }

        [HttpPatch]
        [Route("cluster-phase-diagram")]
        public async Task<HttpResponseMessage> ClusterPhaseDiagram([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] ClusterPhaseDiagramRequestData data)
        {
            return new HttpResponseMessage(HttpStatusCode.BadRequest);

        }

        /// <summary>
        /// For each entry in clusterElementFrameSettings, edits the session model's speaker
        /// assignment and smart settings element by element. It then builds a mapping for the
        /// clusters that entry lists and computes a filter response for it. The response list is
        /// built from results after all entries. Afterwards RestoreModifications is called on the
        /// excitation sources, on success and, through the catch, after a failure.
        /// </summary>
        [HttpPatch]
        [Route("update-cluster-element-frame-settings")]
        public async Task<HttpResponseMessage> UpdateClusterElementFrameSettings([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] ClusterElementFrameSettingRequestData data)
        {
            this.Log.Info($"[PATCH] UpdateClusterElementFrameSettings SPL {refineTag}");

            Stopwatch headerSw = Stopwatch.StartNew();
            headerSw.Stop();
            Log.Debug($"Checking Header Kind Result = {headerSw.ElapsedMilliseconds}");

            try
            {
                if (this.Session.SpeakerPack != null && this.Session.CurrentModel != null)
                {

                     Vector2D[] positionOffsetTwo = null;
                     Vector2D[] angularOffsetTwo = null;
                     LocalCoordinateSystem[] systemOffsetTwo = null;

                        Phasor[][] phasorsValue = null;

                    // Reassigned by each CalcFilter call inside the loop and read afterwards to
                    // build the response. It stays null when clusterElementFrameSettings is empty.
                    MISADEX.SM.AcousticEngine.FrequencyResponseOutData[] results = null;

                    data.clusterElementFrameSettings.ToList().ForEach(x => {
                        // The request cluster with the same name supplies the type that selects
                        // the branch below. First throws when no request cluster has that name,
                        // which ends in the catch with its restore step.
                        var clusterInTM5 = data.clusters.First(y => y.name == x.name);
                        x.frameSettings.ToList().ForEach(elem =>
                        {
                            // Element ids arrive as strings. Int32.Parse throws FormatException on
                            // text that is not a number, which again ends in the catch.
                            int elementIndex = Int32.Parse(elem.element);
                            switch (clusterInTM5.type)
                            {
                                case TM5ClusterType.location:
                                    // The excitation location in the session model with the
                                    // request cluster's name is edited.
                                    var location = this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => x is LatitudeLocation && (x as LatitudeLocation).properties.type == LocationType.excitation && x.name == clusterInTM5.name);
                                    // The location's model is either a bar or a system; whichever
                                    // cast fails stays null. When no location matched, both stay
                                    // null and nothing is edited.
                                    var bar = (location is LatitudeLocation) ? ((location as LatitudeLocation).model as LatitudeBar) : null;
                                        var system = (location is LatitudeLocation) ? ((location as LatitudeLocation).model as LatitudeSystem) : null;
                                        var elementId = elementIndex;

                                        if (bar != null)
                                        {
                                            // Only speaker types that the bar offers from the
                                            // session's speaker pack are accepted, matched by
                                            // name. An unknown model name leaves the bar
                                            // unchanged.
                                            var model = bar.GetSpeakerTypes(this.Session.SpeakerPack).Where(x => x.name == elem.model).FirstOrDefault();
                                            if (model != null)
                                            {
                                                if (!bar.speakers.ContainsKey(model))
                                                {
                                                    // A newly chosen type gets one slot per box cell, so
                                                    // elementId has to be below boxCellPosition.Length.
                                                    bar.speakers.Add(model, new int[bar.boxCellPosition.Length]);
                                                }

                                                // Marks the element for exactly one type: the chosen
                                                // type gets 1 at elementId and every other type gets
                                                // 0. Example: with types T1 and T2 and T2 chosen for
                                                // element 3, T1[3]=0 and T2[3]=1.
                                                foreach (var el in bar.speakers)
                                                    el.Value[elementId] = (byte)(el.Key == model ? 1 : 0);

                                                // The element's smart settings are replaced
                                                // wholesale with the four request values, not
                                                // merged.
                                                bar.smartSettings[elementId] = new SmartCluster()
                                                {
                                                    required_gain = elem.required_gain,
                                                    balloons = elem.balloons,
                                                    system = elem.system,
                                                    airAbsorbers = elem.airAbsorbers
                                                };

                                                // Clearing cachedCalcFilters after the edit keeps
                                                // stored filter results from predating the new
                                                // assignment.
                                                bar.cachedCalcFilters.Clear();
                                            }
                                        }
                                        else if(system != null)
                                        {
                                            // For a system, the type is the one already unique at
                                            // this position, and a null type skips the edit.
                                            var type = system.GetUniqueSpeakerType(this.Session.SpeakerPack, elementId);
                                            if (type != null)
                                            {
                                                var model = system.GetSpeakerTypes(this.Session.SpeakerPack).Where(x => x == type);
                                                if (model != null)
                                                {
                                                    // Writes that type back at elementId before the
                                                    // smart settings are replaced.
                                                    system.SetSpeakerTypeInPosition(type, elementId);

                                                    system.smartSettings[elementId] = new SmartCluster()
                                                    {
                                                        required_gain = elem.required_gain,
                                                        balloons = elem.balloons,
                                                        system = elem.system,
                                                        airAbsorbers = elem.airAbsorbers
                                                    };

                                                    system.cachedCalcFilters.Clear();
                                                }
                                            }
                                        }
                                    break;
                                case TM5ClusterType.multi:
                                    // Takes the first multi-array loudspeaker among the connected
                                    // clusters, without matching it to the request cluster's name.
                                    MultiArrayLoudspeaker multi = this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => x as MultiArrayLoudspeaker != null) as MultiArrayLoudspeaker;

                                        if (multi != null)
                                        {
                                            // getSpeakerTypes is indexed directly, so an element
                                            // index outside its range throws and ends in the
                                            // catch. A null entry at that position skips the edit.
                                            var type = multi.getSpeakerTypes()[elementIndex];

                                            
                                            if (type != null)
                                            {
                                                // The replacement type is looked up by name among
                                                // availableSpeakerTypes.
                                                var model = multi.availableSpeakerTypes.Where(x => x.name == elem.model).FirstOrDefault();
                                                if (model != null)
                                                {
                                                    multi.SetSpeakerTypeInPosition(model, elementIndex);
                                                    // Once a type is set, clusterType is switched to
                                                    // custom.
                                                    multi.clusterType = MultiArrayClusterType.custom;

                                                    multi.smartSettings[elementIndex] = new SmartCluster()
                                                    {
                                                        required_gain = elem.required_gain,
                                                        balloons = elem.balloons,
                                                        system = elem.system,
                                                        airAbsorbers = elem.airAbsorbers
                                                    };

                                                    // The cached filters of the multi-array are cleared
                                                    // after the change, as in the bar and system
                                                    // branches.
                                                    multi.cachedCalcFilters.Clear();
                                                }
                                            }
                                        }
                                    
                                    break;
                                // Line clusters receive no element edits.
                                case TM5ClusterType.line:
                                        break;

                            }
                        });

                            // FRsw times the mapping and CalcFilter for this frame-settings entry.
                            Stopwatch FRsw = Stopwatch.StartNew();

                            ClusterModel cluster = null;
                            // Each listed sub-cluster replaces cluster, so the mapping built for
                            // the last element of x.cluster.clusters is the one passed to
                            // CalcFilter.
                            foreach(var elem in x.cluster.clusters)
                            {
                                switch (elem.type)
                                {
                                    case LatitudeClusterType.location:

                                        // Location handling runs once per location-type request
                                        // cluster. Each pass rebuilds the offset and phasor arrays
                                        // from all excitation sources.
                                        var LocationsFModified = data.clusters.Where(y => y.type == TM5ClusterType.location);
                                        if (LocationsFModified != null && LocationsFModified.Count() > 0)
                                            LocationsFModified.ToList().ForEach((lc) =>
                                            {
                                                List<BaseSourceModel> bases = new List<BaseSourceModel>();
                                                // The predicate always returns false, so
                                                // FirstOrDefault walks every excitation location and
                                                // returns null. It is used only to collect each
                                                // location's bar or system source model into bases,
                                                // matched by unique_id.
                                                this.Session.CurrentModel.clusters.ConnectedClusters.Where(x => x is LatitudeLocation && (x as LatitudeLocation).properties.type == LocationType.excitation).FirstOrDefault((cl) =>
                                                {
                                                    LatitudeBar barFound = ((cl as LatitudeLocation).model as LatitudeBar);
                                                    if (barFound != null)
                                                    {
                                                        var superFound = this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => barFound.unique_id == x.unique_id);
                                                        bases.Add(superFound);
                                                    }


                                                    LatitudeSystem systemFound = ((cl as LatitudeLocation).model as LatitudeSystem);
                                                    if (systemFound != null)
                                                    {
                                                        var superFound = this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => systemFound.unique_id == x.unique_id);
                                                        bases.Add(superFound);
                                                    }

                                                    return false;
                                                });

                                                // Pop is called once per source. Bar sources come
                                                // first and system sources follow, while
                                                // systemOffsetTwo follows the order of bases.
                                                positionOffsetTwo = bases.OfType<BarSourceModel>().Select((x) => x.PositionOffsetTwo.Pop()).Concat(bases.OfType<SystemSourceModel>().Select((x) => x.PositionOffsetTwo.Pop())).ToArray();
                                                angularOffsetTwo = bases.OfType<BarSourceModel>().Select((x) => x.AngularOffsetTwo.Pop()).Concat(bases.OfType<SystemSourceModel>().Select((x) => x.AngularOffsetTwo.Pop())).ToArray();
                                                systemOffsetTwo = bases.Select((x) => x.SystemOffsetTwo.Pop()).ToArray();

                                                // One empty phasor list is made per collected
                                                // source, in bases order, and then turned into
                                                // arrays.
                                                List<Phasor>[] tamp = new List<Phasor>[bases.Count];
                                                int value = 0;

                                                bases.ForEach((elem) => tamp[value++] = new List<Phasor>());

                                                phasorsValue = tamp.Select((lista) => lista.ToArray()).ToArray();
                                            });

                                        // The mapping wraps the sub-cluster at elem.index in the
                                        // request's list, not elem itself.
                                        cluster = new LocationMapping(x.cluster.clusters[(int)elem.index]);

                                        break;
                                    case LatitudeClusterType.multi:

                                        // Multi and line mappings also receive the session model
                                        // along with the indexed sub-cluster.
                                        cluster = new MultiMapping(x.cluster.clusters[(int)elem.index], this.Session.CurrentModel);

                                        break;
                                    case LatitudeClusterType.line:

                                        cluster = new LineMapping(x.cluster.clusters[(int)elem.index], this.Session.CurrentModel);


                                        break;
                                }
                            }


                            // FR
                            results = AcousticEngine.CalcFilter(cluster, SamplingFrequencies: data.samplingRates.ToArray(), WindowLenghtForTimeAxis: data.impulseWindowLength).ToArray();

                            FRsw.Stop();
                            // The log line reads cluster.name, so the mapping chosen in the loop
                            // above is expected to be set by this point.
                            Log.Debug($"Cluster {cluster.name}: Start CalcFilter for {data.clusters.Count()} Cluster, Result = {FRsw.ElapsedMilliseconds} ms");

                        });



                    

                    
                    // Unlike the other frequency-response handlers, these entries carry no cluster
                    // name.
                    List<FilterResultResponse> list = new List<FilterResultResponse>();

                    // With no frame-settings entries, results is null and Count throws
                    // ArgumentNullException, which sends the request to the catch.
                    for (int i = 0; i < results.Count(); i++)
                    {
                        var res = results[i];

                        list.Add(
                            new FilterResultResponse()
                            {
                                
                                data = res.FrequencyAxis.Select(x =>
                                {
                                    FrequencyDomain frequencyResponsePoint = new FrequencyDomain();
                                    // First-match lookup on the frequency axis picks the magnitude
                                    // and unwrapped phase at the same position.
                                    int Index = res.FrequencyAxis.ToList().IndexOf(x);

                                    frequencyResponsePoint.frequency = x;
                                    frequencyResponsePoint.magnitudedB = res.MagnitudeValues[Index];
                                    frequencyResponsePoint.phaseUnwrappedRad = res.PhaseUnwrappedRad[Index];

                                    return frequencyResponsePoint;
                                }).ToList(),
                                impulseReponse = res.TimeAxis.Select(x =>
                                {
                                    TimeDomain timeResponsePoint = new TimeDomain();
                                    // The same lookup on the time axis selects the impulse
                                    // samples.
                                    int Index = res.TimeAxis.ToList().IndexOf(x);

                                    timeResponsePoint.time = x;
                                    timeResponsePoint.impulse = res.ImpulseResponse[Index];

                                    return timeResponsePoint;
                                }).ToList()
                            }
                            );
                    }

                    this.Log.Info($"[PUT] Calc ClusterFrequencyResponsePlustClusterPhaseResponse DONE for tag {refineTag}");

                    // Restores the modifications on every excitation bar or system source, again
                    // by using a predicate that always returns false. This runs on success.
                    // After an exception the catch restores them as well.
                    this.Session.CurrentModel.clusters.ConnectedClusters.Where(x => x is LatitudeLocation && (x as LatitudeLocation).properties.type == LocationType.excitation).FirstOrDefault((cl) =>
                    {
                        // The source model is found by the bar's unique_id and cast with as before
                        // RestoreModifications is called.
                        LatitudeBar barFound = ((cl as LatitudeLocation).model as LatitudeBar);
                        if (barFound != null)
                        {
                            var superFound = this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => barFound.unique_id == x.unique_id);
                            (superFound as BarSourceModel).RestoreModifications();
                        }


                        // A system-backed location is handled the same way through
                        // SystemSourceModel.
                        LatitudeSystem systemFound = ((cl as LatitudeLocation).model as LatitudeSystem);
                        if (systemFound != null)
                        {
                            var superFound = this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => systemFound.unique_id == x.unique_id);
                            (superFound as SystemSourceModel).RestoreModifications();
                        }

                        return false;
                    });

                    // The response is sent only after the restore walk above has run.
                    return Utils.JsonToHttpResponseFormatter(new { results = list });
                }
                else
                {
                    // Without a speaker pack and a model, no edits are made and 500 is returned.
                    this.Log.Error("[PUT] Session.CurrentModel == null || Session.SpeakerPack == null");
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                }

            }
            catch (Exception ex)
            {
                this.Log.Error("[PATCH] FrequencyResponse Exception: {0}", ex.ToString());
                // The restore runs only when the session and its model exist, since
                // RestoreExcitationSources reads both.
                if (this.Session != null && this.Session.CurrentModel != null)
                    RestoreExcitationSources();
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

        }

        /// <summary>
        /// Calls RestoreModifications on the bar or system source model behind every excitation
        /// location. The locations are copied to a list first and sources are matched by unique_id.
        /// The null-conditional call skips any lookup that finds nothing or finds a model of
        /// another type.
        /// </summary>
        private void RestoreExcitationSources()
        {
            foreach (var cl in this.Session.CurrentModel.clusters.ConnectedClusters.Where(x => x is LatitudeLocation && (x as LatitudeLocation).properties.type == LocationType.excitation).ToList())
            {
                LatitudeBar barFound = ((cl as LatitudeLocation).model as LatitudeBar);
                if (barFound != null)
                    (this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => barFound.unique_id == x.unique_id) as BarSourceModel)?.RestoreModifications();

                LatitudeSystem systemFound = ((cl as LatitudeLocation).model as LatitudeSystem);
                if (systemFound != null)
                    (this.Session.CurrentModel.clusters.ConnectedClusters.FirstOrDefault(x => systemFound.unique_id == x.unique_id) as SystemSourceModel)?.RestoreModifications();
            }
        }

        /// <summary>
        /// Computes responses for every connected cluster in the session model instead of the
        /// request's clusters. Filter indexes are written onto the model's clusters, filters are
        /// prepared in one call over all of them, and each result is named after the model cluster
        /// at the same position.
        /// </summary>
        [HttpPatch]
        [Route("cluster-frequency-response-with-phase")]
        public async Task<HttpResponseMessage> ClusterFrequencyResponseWithPhase([SwaggerStringParameter("API request tag")] string refineTag, [SwaggerBodyParameter("Request Body", "application/vnd.alvolin.v1.1+json")] ClusterFrequencyResponseWithPhaseRequestData data)
        {
            // calculate FrequencyResponse

            this.Log.Info($"[PATCH] FrequencyResponse SPL {refineTag}");

            Stopwatch headerSw = Stopwatch.StartNew();
            headerSw.Stop();
            Log.Debug($"Checking Header Kind Result = {headerSw.ElapsedMilliseconds}");

            try
            {
                if (this.Session.SpeakerPack != null && this.Session.CurrentModel != null)
                {

                    // These writes go to the session model's clusters and remain after the
                    // request. First throws when a mapped name is not a connected cluster, which
                    // gives 400.
                    data.clustersFiltersMapping.ToList().ForEach(x => this.Session.CurrentModel.clusters.ConnectedClusters.First(y => y.name == x.Key).multi_filter_ind = (ushort)x.Value);
                    var clusters = this.Session.CurrentModel.clusters.ConnectedClusters;


                    var clusterFilters = new List<UserEqClusterFilter>();
                    var clusterElementFilters = new List<UserEqElementFilter>();
                    
                    var pack = this.Session.SpeakerPack;
                    var resolution = data.resolution;

                        // One UserFilterPrepare call covers all connected clusters, with getresult
                        // set to true. Its pair is added to the lists without a null check.
                        var calcFilters = AcousticEngine.UserFilterPrepare(clusters, data.SmartClusters, data.subs, data.pointSources, pack, resolution, getresult: true);
                        clusterFilters.AddRange(calcFilters.Item1);
                        clusterElementFilters.AddRange(calcFilters.Item2);


                    Stopwatch FRsw = Stopwatch.StartNew();
                    // CalcFilter runs over the connected clusters as an array, in the same order
                    // that ElementAt reads them back below.
                    var results = AcousticEngine.CalcFilter(clusters.ToArray(), SamplingFrequencies: data.samplingRates.ToArray(), WindowLenghtForTimeAxis: data.impulseWindowLength,
                          clusterFilters: clusterFilters, clusterElementFilters: clusterElementFilters);
                    
                    List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData> calcFilterResults = new List<MISADEX.SM.AcousticEngine.FrequencyResponseOutData>(results);

                    List<FilterResultResponse> list = new List<FilterResultResponse>();

                    // The loop runs over the engine results, one per connected cluster, and each
                    // takes the name of the cluster it was computed for.
                    for (int i = 0; i < calcFilterResults.Count(); i++)
                    {
                        var res = calcFilterResults[i];

                        var clusterDesc = clusters.ElementAt(i).name;



                        list.Add(
                            new FilterResultResponse()
                            {
                                name = clusterDesc,
                                data = res.FrequencyAxis.Select(x =>
                                {
                                    FrequencyDomain frequencyResponsePoint = new FrequencyDomain();
                                    // IndexOf selects the first position equal to x, which matches
                                    // x's own position when the frequencies are distinct.
                                    int Index = res.FrequencyAxis.ToList().IndexOf(x);

                                    frequencyResponsePoint.frequency = x;
                                    frequencyResponsePoint.magnitudedB = res.MagnitudeValues[Index];
                                    frequencyResponsePoint.phaseUnwrappedRad = res.PhaseUnwrappedRad[Index];

                                    return frequencyResponsePoint;
                                }).ToList(),
                                impulseReponse = res.TimeAxis.Select(x =>
                                {
                                    TimeDomain timeResponsePoint = new TimeDomain();
                                    // The time-axis lookup works the same way to fetch the impulse
                                    // values.
                                    int Index = res.TimeAxis.ToList().IndexOf(x);

                                    timeResponsePoint.time = x;
                                    timeResponsePoint.impulse = res.ImpulseResponse[Index];

                                    return timeResponsePoint;
                                }).ToList()
                            }
                            );
                    }


                    FRsw.Stop();
                    Log.Debug($"Start CalcFilter for {data.clusters.Count()} Cluster, Result = {FRsw.ElapsedMilliseconds} ms");

                    this.Log.Info($"[PUT] Calc FrequencyResponseWithPhasesMatrix DONE for tag {refineTag}");


                    // Returns one named entry per engine result.
                    return Utils.JsonToHttpResponseFormatter(new { results = list });
                }
                else
                {
                    this.Log.Error("[PUT] Session.CurrentModel == null || Session.SpeakerPack == null");
                    // A session missing its speaker pack or model gives 500.
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError);
                }

            }
            catch (Exception ex)
            {
                this.Log.Error("[PATCH] FrequencyResponseWithPhasesMatrix Exception: {0}", ex.ToString());
                // A missing cluster name, a filter-preparation failure or an engine failure ends
                // here with 400.
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }
    }
}
