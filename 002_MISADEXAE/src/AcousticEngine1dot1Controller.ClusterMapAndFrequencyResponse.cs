/*
 * Serves four authenticated PUT endpoints of the 1.1 acoustic engine controller: two compute
 * per-surface cluster maps and two compute frequency responses at listening points, each pair
 * having a plain and a matrix variant. The cluster map handlers copy the incoming request into an
 * internal request object and delegate to CalcClusterMapInternal or CalcClusterMapMatrixInternal.
 * The frequency response handlers replace null arrays with empty ones and load speaker data on
 * demand. They then build LatitudeCluster objects at one resolution from the session's speaker
 * pack, prepare user EQ filters and call AcousticEngine.FrequencyResponse2020. In every handler an
 * UnauthorizedAccessException becomes 401 and any other exception becomes 500.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using MISADEX.AE.Types.Requests;
using MISADEX.AE.Types.Responses;
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Types;


namespace MISADEX.AE
{
    #region Controller

    public partial class AcousticEngine1dot1Controller : ControllerBase
    {

        #region Service Action Handlers

        /// <summary>
        /// Computes a cluster map for the given surfaces; refineTag comes from the route and is
        /// only logged here before being handed to CalcClusterMapInternal.
        /// </summary>
        [HttpPut]
        [Route("calcclustermap/{refineTag}")]
        [ResponseType(typeof(ClusterMap))]
        [BearerTokenFilter]
        public async Task<HttpResponseMessage> CalcClusterMap(CalcClusterMapRequestData data, string refineTag)
        {
            try
            {
                Log.Info("[PUT] CalcClusterMap 1.1 refineTag {0}", refineTag);

                // An empty surface list answers 204 with no body; a null list throws here and the
                // general catch turns it into 500.
                if (data.surfaces.Count <= 0)
                    return new HttpResponseMessage(HttpStatusCode.NoContent);

                // Field-by-field copy into the internal request type; excluded is always a new
                // empty list because this request type carries none.
                var request = new AcousticMapRequestData
                {
                    acousticSettings = data.acousticSettings,
                    clusters = data.clusters,
                    clustersFiltersMapping = data.clustersFiltersMapping,
                    filters = data.filters,
                    pointSources = data.pointSources,
                    subs = data.subs,
                    surfaces = data.surfaces,
                    excluded = new List<string>()
                };

                // The internal call returns a larger result, of which only surfacesClusterMap is
                // serialised into the response.
                var result = await CalcClusterMapInternal(request, refineTag);
                var response = Utils.JsonToHttpResponseFormatter(result.surfacesClusterMap);

                return response;
            }
            catch (UnauthorizedAccessException ex)
            {
                // Authorisation failures raised anywhere in the handler, including inside the
                // internal calculation, end here as 401 with no body.
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[PUT] CalcClusterMap ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Matrix variant of CalcClusterMap: same flow, but the request also carries matrixes and
        /// is delegated to CalcClusterMapMatrixInternal.
        /// </summary>
        [HttpPut]
        [Route("calcclustermap-matrix/{refineTag}")]
        [ResponseType(typeof(ClusterMap))]
        [BearerTokenFilter]
        public async Task<HttpResponseMessage> CalcClusterMapMatrix(CalcClusterMapMatrixRequestData data, string refineTag)
        {
            try
            {
                Log.Info("[PUT] CalcClusterMapMatrix 1.1 refineTag {0}", refineTag);

                // Same empty-surface rule as CalcClusterMap: zero surfaces gives 204, a null list
                // gives 500.
                if (data.surfaces.Count <= 0)
                    return new HttpResponseMessage(HttpStatusCode.NoContent);

                // Differs from the plain cluster map request only by the matrixes field; excluded
                // again starts empty.
                var request = new AcousticMapMatrixRequestData
                {
                    acousticSettings = data.acousticSettings,
                    matrixes = data.matrixes,
                    clusters = data.clusters,
                    pointSources = data.pointSources,
                    subs = data.subs,
                    clustersFiltersMapping = data.clustersFiltersMapping,
                    filters = data.filters,
                    surfaces = data.surfaces,
                    excluded = new List<string>()
                };

                var result = await CalcClusterMapMatrixInternal(request, refineTag);
                var response = Utils.JsonToHttpResponseFormatter(result.surfacesClusterMap);

                return response;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[PUT] CalcClusterMapMatrix ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Synchronous handler that returns SPL values per listening point and frequency for every
        /// cluster, subwoofer and point source in the request.
        /// </summary>
        [HttpPut]
        [Route("frequency-response")]
        [ResponseType(typeof(FrequencyResponseData))]
        [BearerTokenFilter]
        public HttpResponseMessage FrequencyResponse(FrequencyResponseRequestData data)
        {
            try
            {
                Log.Info("[PUT] FrequencyResponse 1.1");

                // Null arrays become empty so the loading loops and the ToList calls passed to
                // UserFilterPrepare do not throw.
                if (data.clusters == null)
                    data.clusters = new SmartClusterSettings[] { };
                if (data.subs == null)
                    data.subs = new SubWClusterSettings[] { };
                if (data.pointSources == null)
                    data.pointSources = new PointSourcesSettings[] { };

                // Each system is loaded on demand before CreateClusters below builds engine
                // objects from the same settings.
                foreach (SmartClusterSettings cl in data.clusters)
                {
                    LoadSystemsOnDemandFromRequest(cl);
                }
                foreach (SubWClusterSettings cl in data.subs)
                {
                    LoadSubwooferOnDemandFromRequest(cl);
                }
                if (data.pointSources != null)
                {
                    foreach (PointSourcesSettings ps in data.pointSources)
                    {
                        // Every point source group must have a non-null pointSourceArrayElements,
                        // otherwise the loop throws and the request ends as 500.
                        foreach (PointSourceSettings cl in ps.pointSourceArrayElements)
                        {
                            LoadPointSourceOnDemandFromRequest(cl);
                        }
                    }
                }

                // These empty lists are overwritten by the tuple returned from UserFilterPrepare.
                List<UserEqClusterFilter> clusterFilters = new List<UserEqClusterFilter>();
                List<UserEqElementFilter> clusterElementFilters = new List<UserEqElementFilter>();
                var session = Session;
                // Without request filters the engine's DummyFilterHelper is used.
                var filters = data.filters ?? AcousticEngine.DummyFilterHelper;
                // Settings and resolution come from the same source: if the converted request
                // settings are non-null both are taken from them, otherwise both come from the
                // session, so the resolution always matches acSettings.
                var acSettings = AcousticSettingsConverter(data.acousticSettings) ?? session.AcousticSettings;
                var resolution = AcousticSettingsConverter(data.acousticSettings) != null ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;
                // The session speaker pack is used both to build the clusters and, indexed by
                // resolution, to supply the coordinate-system array to the engine.
                var pack = Session.SpeakerPack;
                // Elapsed time covers cluster building, filter preparation and the engine call,
                // and is logged only on the success path.
                var watch = Stopwatch.StartNew();

                // Each builder returns a dictionary keyed by name; only the values are used from
                // here on.
                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);
                var subs = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);
                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

                var safeClusters = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();
                var safeSubs = subs.Any() ? subs : new Dictionary<string, LatitudeCluster>();
                var safepointSources = pointSources.Any() ? pointSources : new Dictionary<string, LatitudeCluster>();

                // The combined list keeps the order clusters, then subwoofers, then point sources,
                // and is the one list handed to both filter preparation and the engine.
                var lcArr = new List<LatitudeCluster>();
                lcArr.AddRange(safeClusters.Values);
                lcArr.AddRange(safeSubs.Values);
                lcArr.AddRange(safepointSources.Values);

                (clusterFilters, clusterElementFilters) = AcousticEngine.UserFilterPrepare(lcArr, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, false);
                
                // With no cluster, subwoofer or point source built, the handler answers 406 with a
                // text message instead of calling the engine.
                if (lcArr.Any())
                {
                    // Weighting data is optional and falls back to an empty array, while
                    // signalShape is used without a null check, so a missing signal shape leads to
                    // 500.
                    var WeightingAndShape = data.weightingDatas != null ? data.weightingDatas.Select(x => new AcousticEngine.WeightingData { dB = x.dB, Frequency = x.frequency }).ToArray() : new AcousticEngine.WeightingData[] { };
                    var signalShape = data.signalShape.Select(x => new AcousticEngine.SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();

                    // Each cluster's filter index is looked up by its name; a name absent from
                    // clustersFiltersMapping throws and the request ends as 500, and the int value
                    // is narrowed to ushort.
                    lcArr.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);

                    // The enum casts reinterpret the request's numeric mode values as engine
                    // enums; the engine returns a tuple whose first item is the SPL map and second
                    // the frequency list.
                    var response_data = AcousticEngine.FrequencyResponse2020(
                        data.points.ToArray(),
                        resolution,
                        lcArr.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                        acSettings,
                        filters,
                        signalShape,
                        (MISADEX.SM.AcousticEngine.WeightingCurveMode)data.weightingCurveMode,
                        WeightingAndShape,
                        (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode,
                        data.inputLevel,
                        (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode,
                        clusterFilters.ToArray(),
                        clusterElementFilters.ToArray());

                    // The tuple is unpacked into the response type: Item1 to SPLMap, Item2 to
                    // Frequencies.
                    var response = new FrequencyResponseData();
                    response.SPLMap = response_data.Item1;
                    response.Frequencies = response_data.Item2;

                    watch.Stop();
                    Log.Debug("[PUT] FrequencyResponse 1.1 in {0} ms ", watch.ElapsedMilliseconds);

                    return Utils.JsonToHttpResponseFormatter(response);
                }
                else
                {
                    // Reached only when the combined cluster list is empty.
                    return Utils.JsonToHttpResponseFormatter("clusters not found", HttpStatusCode.NotAcceptable);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                // Any other failure, including missing mapping keys or a resolution absent from
                // csysArrayPtrOnResolution, is logged with its full text and answered with 500.
                Log.Error("[PUT] FrequencyResponse 1.1 ERROR {0} ", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Matrix variant of FrequencyResponse: matrix clusters are built and filtered separately,
        /// then joined to the other sources before the single engine call.
        /// </summary>
        [HttpPut]
        [Route("frequency-response-matrix")]
        [ResponseType(typeof(FrequencyResponseData))]
        [BearerTokenFilter]
        public HttpResponseMessage FrequencyResponseMatrix(FrequencyResponseMatrixRequestData data)
        {
            try
            {
                Log.Info("[PUT] FrequencyResponseMatrix 1.1");

                // matrixes is normalised too, since both the loading loop and CreateClustersMatrix
                // iterate it.
                if (data.matrixes == null)
                    data.matrixes = new SmartClusterMatrix[] { };
                if (data.clusters == null)
                    data.clusters = new SmartClusterSettings[] { };
                if (data.subs == null)
                    data.subs = new SubWClusterSettings[] { };
                if (data.pointSources == null)
                    data.pointSources = new PointSourcesSettings[] { };

                // Every element of every matrix is loaded on demand with the same loader as
                // ordinary clusters.
                foreach (SmartClusterMatrix matrix in data.matrixes)
                {
                    foreach (var cl_matrix in matrix.matrixElements)
                    {
                        LoadSystemsOnDemandFromRequest(cl_matrix);
                    }
                }
                foreach (SmartClusterSettings cl in data.clusters)
                {
                    LoadSystemsOnDemandFromRequest(cl);
                }
                foreach (SubWClusterSettings s in data.subs)
                {
                    LoadSubwooferOnDemandFromRequest(s);
                }
                if (data.pointSources != null)
                {
                    foreach (PointSourcesSettings ps in data.pointSources)
                    {
                        foreach (PointSourceSettings cl in ps.pointSourceArrayElements)
                        {
                            LoadPointSourceOnDemandFromRequest(cl);
                        }
                    }
                }

                List<UserEqClusterFilter> clusterFilters = new List<UserEqClusterFilter>();
                List<UserEqElementFilter> clusterElementFilters = new List<UserEqElementFilter>();
                var session = Session;
                var filters = data.filters ?? AcousticEngine.DummyFilterHelper;
                var acSettings = AcousticSettingsConverter(data.acousticSettings) ?? session.AcousticSettings;
                var resolution = AcousticSettingsConverter(data.acousticSettings) != null ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;
                var pack = Session.SpeakerPack;
                var watch = Stopwatch.StartNew();

                // Matrix clusters are built from data.matrixes at the same resolution and pack as
                // the other sources.
                var clustersMatrix = LineArrayEngine.CreateClustersMatrix(data.matrixes, resolution, pack);
                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);
                var subs = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);
                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

                var safeClustersMatrix = clustersMatrix.Any() ? clustersMatrix : new Dictionary<string, LatitudeCluster>();
                var safeClusters = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();
                var safeSubs = subs.Any() ? subs : new Dictionary<string, LatitudeCluster>();
                var safepointSources = pointSources.Any() ? pointSources : new Dictionary<string, LatitudeCluster>();

                // Matrix clusters are left out of lcArr at first so that the first
                // UserFilterPrepare call sees only ordinary clusters, subwoofers and point sources
                // with the non-matrix flag.
                var lcArr = new List<LatitudeCluster>();
                lcArr.AddRange(safeClusters.Values);
                lcArr.AddRange(safeSubs.Values);
                lcArr.AddRange(safepointSources.Values);

                (clusterFilters, clusterElementFilters) = AcousticEngine.UserFilterPrepare(lcArr, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, false);

                // The matrix cluster list is enumerated in dictionary value order to pair each
                // entry with data.matrixes by position.
                var lcMatrixList = new List<LatitudeCluster>();
                lcMatrixList.AddRange(safeClustersMatrix.Values.ToList<LatitudeCluster>());

                var matrixIndex = 0;
                // Each matrix cluster gets its own UserFilterPrepare call with the matrix flag set
                // and its own matrixElements; the i-th value is paired with data.matrixes[i], so
                // the pairing holds only if the dictionary enumerates in the same order as
                // data.matrixes.
                lcMatrixList.ForEach(lcMatrix =>
                {
                    (var cF, var cEF) = AcousticEngine.UserFilterPrepare(new List<LatitudeCluster>() { lcMatrix }, data.matrixes[matrixIndex].matrixElements.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, true);
                    // Matrix filters are appended after the non-matrix filters, so both arrays
                    // passed to the engine contain the ordinary entries first.
                    clusterFilters.AddRange(cF);
                    clusterElementFilters.AddRange(cEF);
                    matrixIndex++;
                });
                // Matrix clusters join lcArr last, after filter preparation, so they also receive
                // a filter index below and are part of the engine call.
                lcArr.AddRange(safeClustersMatrix.Values.ToList<LatitudeCluster>());



                // A request containing only matrices still passes this check, because the matrix
                // clusters were added just above.
                if (lcArr.Any())
                {
                    var WeightingAndShape = data.weightingDatas != null ? data.weightingDatas.Select(x => new AcousticEngine.WeightingData { dB = x.dB, Frequency = x.frequency }).ToArray() : new AcousticEngine.WeightingData[] { };
                    var signalShape = data.signalShape.Select(x => new AcousticEngine.SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();

                    // Names of matrix clusters must also be present in clustersFiltersMapping,
                    // otherwise the lookup throws and the request ends as 500.
                    lcArr.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);

                    // Same engine call as in FrequencyResponse; the only difference is that lcArr
                    // and the filter arrays now include the matrix clusters.
                    var response_data = AcousticEngine.FrequencyResponse2020(
                        data.points.ToArray(),
                        resolution,
                        lcArr.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                        acSettings,
                        filters,
                        signalShape,
                        (MISADEX.SM.AcousticEngine.WeightingCurveMode)data.weightingCurveMode,
                        WeightingAndShape,
                        (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode,
                        data.inputLevel,
                        (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode,
                        clusterFilters.ToArray(),
                        clusterElementFilters.ToArray());

                    var response = new FrequencyResponseData();
                    response.SPLMap = response_data.Item1;
                    response.Frequencies = response_data.Item2;

                    watch.Stop();
                    Log.Debug("[PUT] FrequencyResponseMatrix 1.1 in {0} ms ", watch.ElapsedMilliseconds);

                    return Utils.JsonToHttpResponseFormatter(response);
                }
                else
                {
                    // Reached only when no cluster, subwoofer, point source or matrix cluster was
                    // built.
                    return Utils.JsonToHttpResponseFormatter("clusters not found", HttpStatusCode.NotAcceptable);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[PUT] FrequencyResponseMatrix 1.1 ERROR {0} ", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        #endregion
    }

    #endregion
}
