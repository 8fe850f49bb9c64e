/*
 * Serves two PUT endpoints that compute, for each requested microphone point and each loudspeaker
 * cluster, a frequency response (magnitude and unwrapped phase) and an impulse response. Each
 * handler first loads the speaker systems named in the request. It then takes filters, acoustic
 * settings and resolution from the request or the session, and builds clusters with
 * LineArrayEngine and SubWooferEngine into one list. AcousticEngine.UserFilterPrepare returns user
 * EQ filter lists in the same order as that cluster list, so the filter at index k belongs to
 * cluster k. The matrix handler appends matrix clusters and their filters at the end in step, and
 * results are keyed by cluster name.
 */
using MISADEX.AE.Types.Requests;
using MISADEX.AE.Types.Responses;
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Types;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;


namespace MISADEX.AE
{
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// Returns a JSON dictionary from cluster name to one MicrophoneResponseData per entry of
        /// data.points, in point order. If no cluster of any kind is built, it returns 406 with a
        /// text message instead.
        /// </summary>
        [Route("mic-response")]
        [HttpPut, BearerTokenFilter]
        [ResponseType(typeof(Dictionary<string,List<MicrophoneResponseData>>))]
        public HttpResponseMessage FrequencyResponseWithPhase(FrequencyResponseWithPhaseRequestData data)
        {
            // Any exception below lands in the catch blocks, including a missing mapping key, a
            // null points array or a duplicate cluster name. UnauthorizedAccessException gives
            // 401; everything else gives 500, with the exception text logged.
            try
            {
                Log.Info("[PUT] FrequencyResponseWithPhase 1.1");

                // Creating filters req
                System.Collections.Generic.List<MISADEX.SM.Types.UserEqClusterFilter> clusterFilters = new System.Collections.Generic.List<MISADEX.SM.Types.UserEqClusterFilter>();
                System.Collections.Generic.List<MISADEX.SM.Types.UserEqElementFilter> clusterElementFilters = new System.Collections.Generic.List<MISADEX.SM.Types.UserEqElementFilter>();
                // end filters req

                if (data.clusters != null)
                {
                    // Systems are loaded before any cluster is built, so these loops come first
                    // and still see request arrays that may be null.
                    foreach (SmartClusterSettings item in data.clusters)
                    {
                        LoadSystemsOnDemandFromRequest(item);
                    }
                }

                if (data.subs != null)
                {
                    foreach (SubWClusterSettings item in data.subs)
                    {
                        LoadSubwooferOnDemandFromRequest(item);
                    }
                }

                if(data.pointSources != null)
                {
                    foreach (PointSourcesSettings ps in data.pointSources)
                    {
                        // Each point-source group is expanded to its elements; a null
                        // pointSourceArrayElements inside a group would throw here.
                        foreach (PointSourceSettings item in ps.pointSourceArrayElements)
                        {
                            LoadPointSourceOnDemandFromRequest(item);
                        }
                    }
                }

                LatitudeSession session = Session;
                // Without request filters the engine receives AcousticEngine.DummyFilterHelper in
                // their place.
                MultiChannelFilter[] filters = data.filters ?? AcousticEngine.DummyFilterHelper;
                AcousticSettings settings = AcousticSettingsConverter(data.acousticSettings) ?? session.AcousticSettings;
                // Resolution comes from the same source as settings. When the converter returns
                // null for the request settings, both come from the session; otherwise both come
                // from the converted request settings.
                int resolution = AcousticSettingsConverter(data.acousticSettings) != null ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;
                SpeakerPack pack = Session.SpeakerPack;

                // Timing covers cluster building, filter preparation and every point evaluation,
                // and is logged only on the 200 path.
                var watch = Stopwatch.StartNew();

                // Null arrays become empty here because the ToList calls passed to
                // UserFilterPrepare below would throw on null.
                if (data.clusters == null) data.clusters = new SmartClusterSettings[0];
                if (data.subs == null) data.subs = new SubWClusterSettings[0];
                if (data.pointSources == null) data.pointSources = new PointSourcesSettings[0];

                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);
                var subw = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);
                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);
                // DA columns, SubWs and PointSources

                var safeClustersDict = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();
                // An empty engine result is swapped for a new empty dictionary; either way it adds
                // no clusters to the list.
                var safeSubWsDict = subw.Any() ? subw : new Dictionary<string, LatitudeCluster>();
                var safePointSourcesDict = pointSources.Any() ? pointSources : new Dictionary<string, LatitudeCluster>();

                // Order matters: clusters, then subwoofers, then point sources. UserFilterPrepare
                // receives this list, and the loop below reads its filter lists by the same
                // position.
                List<LatitudeCluster> latCluster = new List<LatitudeCluster>();
                latCluster.AddRange(safeClustersDict.Values);
                latCluster.AddRange(safeSubWsDict.Values);
                latCluster.AddRange(safePointSourcesDict.Values);

                // Item1 holds the cluster-level and Item2 the element-level user EQ filters. The
                // loop needs at least as many entries in each as latCluster has clusters.
                var prep_filters = AcousticEngine.UserFilterPrepare(latCluster, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution);
                // Filters Prepare
                clusterFilters = prep_filters.Item1;
                clusterElementFilters = prep_filters.Item2;

                Dictionary<string, List<MicrophoneResponseData>> out_response = new Dictionary<string, List<MicrophoneResponseData>>();

                // With no clusters, subs or point sources, no evaluation runs and the request gets
                // 406.
                if (latCluster.Any())
                {

                    {  // set the clusterControllableFilterId 
                        // Each cluster's name must be a key of clustersFiltersMapping; a missing
                        // name throws KeyNotFoundException and the request returns 500. The mapped
                        // value is narrowed to ushort before it is stored in multi_filter_ind.
                        latCluster.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                    }

                    // GetRange(k, 1) takes the single filter at position k as a one-element list,
                    // and throws ArgumentException if fewer than k + 1 entries exist. Example:
                    // with two clusters and one sub, k = 2 selects the third filter, which belongs
                    // to the sub.
                    for (var k = 0; k < latCluster.Count; k++)
                    {
                        MISADEX.SM.Types.LatitudeCluster cluster = latCluster[k];
                        //  User filters assign : cluster
                        List<MISADEX.SM.Types.UserEqClusterFilter> clusterFilterPerCluster = clusterFilters.GetRange(k, 1);
                        MISADEX.SM.Types.UserEqClusterFilter[] input_cluster_filter = clusterFilterPerCluster.ToArray();

                        // User filters assign : element
                        List<MISADEX.SM.Types.UserEqElementFilter> clusterElementFilterPerCluster = clusterElementFilters.GetRange(k, 1);
                        MISADEX.SM.Types.UserEqElementFilter[] input_element_filter = clusterElementFilterPerCluster.ToArray();

                        List<MicrophoneResponseData> responsePerCluster = new List<MicrophoneResponseData>();
                        // data.points is not null-checked, so a request without points fails with
                        // 500.
                        foreach (MISADEX.SM.Point3D point in data.points)
                        {

                            // The coordinate-system table is read at the chosen resolution. The
                            // casts pass the request's mode values straight to the engine's
                            // InputLevelMode and DelayCompensationMode enums.
                            MISADEX.SM.AcousticEngine.FrequencyResponseOutData res =
                                AcousticEngine.FrequencyResponseWithPhase(point, resolution, cluster, Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                                settings, filters, (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode, data.inputLevel, data.impulseSize, data.sampleRate,
                                (MISADEX.SM.AcousticEngine.DelayCompensationMode)data.compensationMode, data.compensationDelay, input_cluster_filter, input_element_filter);

                            // converting res to the return class
                            MicrophoneResponseData microphoneResponse = new MicrophoneResponseData();
                            // Point coordinates and idx are copied so the caller can match each
                            // result to the point it sent.
                            microphoneResponse.x = point.x;
                            microphoneResponse.y = point.y;
                            microphoneResponse.z = point.z;
                            microphoneResponse.idx = point.idx;
                            // Select is lazy, so this lambda runs only when the List constructor
                            // below enumerates it. Magnitude and phase are looked up by each
                            // frequency's position, so MagnitudeValues and PhaseUnwrappedRad need
                            // at least as many entries as FrequencyAxis.
                            IEnumerable<FrequencyDomain> frequencyDomain = res.FrequencyAxis.Select(x =>
                            {
                                FrequencyDomain frequencyDomain1 = new FrequencyDomain();

                                // The index is that of the first equal value on the axis. If two
                                // frequencies are equal, both entries take the magnitude and phase
                                // stored at the first one.
                                int index = res.FrequencyAxis.ToList().IndexOf(x);

                                frequencyDomain1.frequency = x;
                                frequencyDomain1.magnitudedB = res.MagnitudeValues[index];
                                frequencyDomain1.phaseUnwrappedRad = res.PhaseUnwrappedRad[index];

                                return frequencyDomain1;

                            });

                            // Impulse samples are paired with the time axis the same way, by the
                            // first matching time value, and ImpulseResponse needs at least as
                            // many entries as TimeAxis.
                            IEnumerable<TimeDomain> timeDomain = res.TimeAxis.Select(x =>
                           {
                               TimeDomain timeDomain1 = new TimeDomain();

                               int index = res.TimeAxis.ToList().IndexOf(x);

                               timeDomain1.time = x;
                               timeDomain1.impulse = res.ImpulseResponse[index];

                               return timeDomain1;
                           });

                            // Building the lists runs both projections, so any index error from
                            // shorter value arrays is thrown here.
                            microphoneResponse.frequencyResponse = new List<FrequencyDomain>(frequencyDomain);
                            microphoneResponse.impulseResponse = new List<TimeDomain>(timeDomain);

                            // Both delays are copied in milliseconds from the engine result
                            // without change.
                            microphoneResponse.delayCompensationMillisec = res.DelayCompensationMillisec;
                            microphoneResponse.distanceDelayMillisec = res.DistanceDelayMillisec;

                            responsePerCluster.Add(microphoneResponse);
                        }

                        // Add throws on a repeated name. Names across clusters, subs and point
                        // sources must therefore be unique, or the whole request returns 500.
                        out_response.Add(cluster.name, responsePerCluster);
                    }


                    watch.Stop();

                    Log.Debug("[PUT] FrequencyResponseWithPhase in {0} ms ", watch.ElapsedMilliseconds);
                    return Utils.JsonToHttpResponseFormatter(out_response, HttpStatusCode.OK);
                }
                // Reached only when latCluster is empty.
                return Utils.JsonToHttpResponseFormatter("clusters not found", HttpStatusCode.NotAcceptable);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                Log.Error("[PUT] FrequencyResponseWithPhase ERROR {0} ", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Same flow as mic-response, but it also accepts data.matrixes. Matrix clusters are
        /// evaluated after the ordinary ones and reported under their own names in the same
        /// dictionary.
        /// </summary>
        [Route("mic-response-matrix")]  // matrix endpoint
        [HttpPut, BearerTokenFilter]
        [ResponseType(typeof(Dictionary<string, List<MicrophoneResponseData>>))]
        public HttpResponseMessage FrequencyResponseWithPhaseMatrix(FrequencyResponseWithPhaseMatrixRequestData data)
        {
            try
            {
                Log.Info("[PUT] FrequencyResponseWithPhaseMatrix 1.1");

                // Creating filters req
                System.Collections.Generic.List<MISADEX.SM.Types.UserEqClusterFilter> clusterFilters = new System.Collections.Generic.List<MISADEX.SM.Types.UserEqClusterFilter>();
                System.Collections.Generic.List<MISADEX.SM.Types.UserEqElementFilter> clusterElementFilters = new System.Collections.Generic.List<MISADEX.SM.Types.UserEqElementFilter>();
                // end filters req

                #region Deserialize request, load systems on demand and set up paramteres  

                if (data.matrixes != null)
                {
                    // Every element of every matrix is loaded like an ordinary cluster before any
                    // matrix cluster is built.
                    foreach (SmartClusterMatrix clusterMatrix in data.matrixes)
                    {
                        foreach (SmartClusterSettings item in clusterMatrix.matrixElements)
                        {
                            LoadSystemsOnDemandFromRequest(item);
                        }
                    }
                }

                if (data.clusters != null)
                {
                    foreach (SmartClusterSettings item in data.clusters)
                    {
                        LoadSystemsOnDemandFromRequest(item);
                    }
                }

                if (data.subs != null)
                {
                    foreach (SubWClusterSettings item in data.subs)
                    {
                        LoadSubwooferOnDemandFromRequest(item);
                    }
                }

                if (data.pointSources != null)
                {
                    foreach (PointSourcesSettings ps in data.pointSources)
                    {
                        foreach (PointSourceSettings item in ps.pointSourceArrayElements)
                        {
                            LoadPointSourceOnDemandFromRequest(item);
                        }
                    }
                }

                LatitudeSession session = Session;
                MultiChannelFilter[] filters = data.filters ?? AcousticEngine.DummyFilterHelper;
                AcousticSettings settings = AcousticSettingsConverter(data.acousticSettings) ?? session.AcousticSettings;
                int resolution = AcousticSettingsConverter(data.acousticSettings) != null ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;
                SpeakerPack pack = Session.SpeakerPack;

                var watch = Stopwatch.StartNew();

                // matrixes joins the null-to-empty replacement because the matrix loop below
                // indexes data.matrixes by position.
                if (data.matrixes == null) data.matrixes = new SmartClusterMatrix[0];
                if (data.clusters == null) data.clusters = new SmartClusterSettings[0];
                if (data.subs == null) data.subs = new SubWClusterSettings[0];
                if (data.pointSources == null) data.pointSources = new PointSourcesSettings[0];

                // Matrix clusters are built separately and kept out of latCluster until their
                // filters are prepared. As a result, the first UserFilterPrepare call sees only
                // ordinary clusters, subs and point sources.
                var clustersMatrix = LineArrayEngine.CreateClustersMatrix(data.matrixes, resolution, pack);
                // DA Columns, SubWs, PointSources

                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);
                var subw = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);
                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);
                // End DA Columns, SubWs, PointSources

                var safeClustersMatrix = clustersMatrix.Any() ? clustersMatrix : new Dictionary<string, LatitudeCluster>();
                var safeClusters = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();
                var safeSubW = subw.Any() ? subw : new Dictionary<string, LatitudeCluster>();
                var safePointSources = pointSources.Any() ? pointSources : new Dictionary<string, LatitudeCluster>();

                // Creating LCs
                List<LatitudeCluster> latCluster = new List<LatitudeCluster>();
                latCluster.AddRange(safeClusters.Values);
                latCluster.AddRange(safeSubW.Values);
                latCluster.AddRange(safePointSources.Values);

                // These filters fill indices 0 to n-1, where n is the count of ordinary clusters,
                // subs and point sources in latCluster at this point.
                var prep_filters = AcousticEngine.UserFilterPrepare(latCluster, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution);
                clusterFilters = prep_filters.Item1;
                clusterElementFilters = prep_filters.Item2;

                #endregion



                //Creating LC Matrix
                List<LatitudeCluster> latClusterMatrix = new List<LatitudeCluster>();
                latClusterMatrix.AddRange(safeClustersMatrix.Values.ToList());

                // matrixIndex pairs each matrix cluster, by its position in the dictionary's
                // values, with the matrix request at the same position, whose elements feed its
                // filter preparation. The trailing true argument is passed only in this call.
                int matrixIndex = 0;
                latClusterMatrix.ForEach(lcMatrix =>
                {
                    var matrixFilters = AcousticEngine.UserFilterPrepare(new List<LatitudeCluster>() { lcMatrix }, data.matrixes[matrixIndex].matrixElements.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, true);
                    // Appending keeps the index alignment. With 2 clusters, 1 sub and 1 matrix,
                    // the matrix filter lands at index 3, where the matrix cluster is appended to
                    // latCluster below.
                    clusterFilters.AddRange(matrixFilters.Item1);
                    clusterElementFilters.AddRange(matrixFilters.Item2);
                    matrixIndex++;
                });

                // This must stay after the filter loop and use the same order as
                // safeClustersMatrix.Values; otherwise GetRange(k, 1) would give a matrix cluster
                // another cluster's filters.
                latCluster.AddRange(safeClustersMatrix.Values.ToList());

                Dictionary<string, List<MicrophoneResponseData>> out_response = new Dictionary<string, List<MicrophoneResponseData>>();

                if (latCluster.Any())
                {

                    // As in the single endpoint, every name, matrix names included, must be a key
                    // of clustersFiltersMapping, or the request returns 500.
                    latCluster.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);

                    for (var k = 0; k < latCluster.Count; k++)
                    {
                        // k runs over ordinary clusters, subs and point sources first and matrix
                        // clusters last, matching the order in which clusterFilters and
                        // clusterElementFilters were filled.
                        MISADEX.SM.Types.LatitudeCluster cluster = latCluster[k];
                        //  User filters assign : cluster
                        List<MISADEX.SM.Types.UserEqClusterFilter> clusterFilterPerCluster = clusterFilters.GetRange(k, 1);
                        MISADEX.SM.Types.UserEqClusterFilter[] input_cluster_filter = clusterFilterPerCluster.ToArray();

                        // User filters assign : element
                        List<MISADEX.SM.Types.UserEqElementFilter> clusterElementFilterPerCluster = clusterElementFilters.GetRange(k, 1);
                        MISADEX.SM.Types.UserEqElementFilter[] input_element_filter = clusterElementFilterPerCluster.ToArray();

                        List<MicrophoneResponseData> responsePerCluster = new List<MicrophoneResponseData>();
                        foreach (MISADEX.SM.Point3D point in data.points)
                        {

                            // Each point is evaluated as in FrequencyResponseWithPhase, with the
                            // shared settings, filters and resolution and this cluster's own user
                            // filters.
                            MISADEX.SM.AcousticEngine.FrequencyResponseOutData res =
                                AcousticEngine.FrequencyResponseWithPhase(point, resolution, cluster, Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                                settings, filters, (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode, data.inputLevel, data.impulseSize, data.sampleRate,
                                (MISADEX.SM.AcousticEngine.DelayCompensationMode)data.compensationMode, data.compensationDelay, input_cluster_filter, input_element_filter);

                            // converting res to the return class
                            MicrophoneResponseData microphoneResponse = new MicrophoneResponseData();
                            microphoneResponse.x = point.x;
                            microphoneResponse.y = point.y;
                            microphoneResponse.z = point.z;
                            microphoneResponse.idx = point.idx;
                            IEnumerable<FrequencyDomain> frequencyDomain = res.FrequencyAxis.Select(x =>
                            {
                                FrequencyDomain frequencyDomain1 = new FrequencyDomain();

                                // First-match lookup: duplicate frequency values reuse the data
                                // stored at the first position.
                                int index = res.FrequencyAxis.ToList().IndexOf(x);

                                frequencyDomain1.frequency = x;
                                frequencyDomain1.magnitudedB = res.MagnitudeValues[index];
                                frequencyDomain1.phaseUnwrappedRad = res.PhaseUnwrappedRad[index];

                                return frequencyDomain1;

                            });

                            IEnumerable<TimeDomain> timeDomain = res.TimeAxis.Select(x =>
                            {
                                TimeDomain timeDomain1 = new TimeDomain();

                                int index = res.TimeAxis.ToList().IndexOf(x);

                                timeDomain1.time = x;
                                timeDomain1.impulse = res.ImpulseResponse[index];

                                return timeDomain1;
                            });

                            microphoneResponse.frequencyResponse = new List<FrequencyDomain>(frequencyDomain);
                            microphoneResponse.impulseResponse = new List<TimeDomain>(timeDomain);

                            microphoneResponse.delayCompensationMillisec = res.DelayCompensationMillisec;
                            microphoneResponse.distanceDelayMillisec = res.DistanceDelayMillisec;

                            responsePerCluster.Add(microphoneResponse);
                        }

                        // A duplicate name, including a matrix named like an ordinary cluster,
                        // throws here and returns 500.
                        out_response.Add(cluster.name, responsePerCluster);
                    }


                    watch.Stop();

                    Log.Debug("[PUT] FrequencyResponseWithPhaseMatrix in {0} ms ", watch.ElapsedMilliseconds);
                    return Utils.JsonToHttpResponseFormatter(out_response, HttpStatusCode.OK);
                }
                // Returns 406 only when no ordinary, subwoofer, point-source or matrix cluster was
                // built.
                return Utils.JsonToHttpResponseFormatter("clusters not found", HttpStatusCode.NotAcceptable);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                Log.Error("[PUT] FrequencyResponseWithPhaseMatrix ERROR {0} ", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

        }
    }


}
