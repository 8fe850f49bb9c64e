/*
 * Computes acoustic maps over client-supplied surface points for the session that the request's
 * bearer token names, and exposes them as HTTP PUT routes. Each route loads the requested systems
 * on demand and builds line array, subwoofer, point source and (in the matrix routes) matrix
 * clusters. It then prepares their filters, splits the flattened vertex list into at most one
 * chunk per processor, and runs AcousticEngine.CalcClusterMap on the chunks concurrently. The
 * chunk maps are stitched into one point by time-slot by cluster array of complex samples. The spl
 * routes turn that array into SPL and weighted SPL per point, grouped by surface. The quickmap
 * routes convert each sample to dB and pass it through Calc3DdB and Calc3DdBSub, and each route
 * awaits RefreshToken(-1) before returning its OK response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using MISADEX.AE.Types.Requests;
using MISADEX.AE.Types.Responses;
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using Newtonsoft.Json;
using NLog;

namespace MISADEX.AE
{
    [RoutePrefix("api/v1.1/acoustic-engines")]
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// SessionProvider resolved from the IoC container at construction; every session lookup in
        /// this class goes through it.
        /// </summary>
        private readonly SessionProvider provider;
        /// <summary>
        /// Each read calls provider.GetSession with the request's Token, so the session is looked
        /// up again on every access. Methods below keep one lookup in a local session but also read
        /// this property directly, for instance for csysArrayPtrOnResolution.
        /// </summary>
        private LatitudeSession Session => provider.GetSession(Token);
        /// <summary>
        /// Each method here declares its own local resolution, which hides this field inside it.
        /// </summary>
        private int resolution = 24;

        /// <summary>
        /// The provider comes from the IoC container rather than from a constructor argument.
        /// </summary>
        public AcousticEngine1dot1Controller() => provider = IoC.Get<SessionProvider>();

        /// <summary>
        /// Computes the cluster map through CalcClusterMapInternal and returns one
        /// MultiWeightedPoint3DdB for every map point. Each entry's values and lweight lists hold
        /// one item per (cluster, time step) pair, with clusters in the outer loop and time steps 0
        /// to resolution-1 inside. With 3 clusters and a resolution of 24, each point carries 72
        /// values and 72 weights. Returns null, not an error response, when the internal result is
        /// null.
        /// </summary>
        [Route("quickmap")]
        [ResponseType(typeof(List<MultiWeightedPoint3DdB>))]
        [HttpPut]
        [BearerTokenFilter]
        public async Task<HttpResponseMessage> QuickMap(QuickMapRequestData data)
        {
            // Logs the whole request as JSON at trace level before any field is changed.
            Log.Trace($"Initial data is {JsonConvert.SerializeObject(data)}");
            var session = Session;

            // data.resolution only reaches CalcClusterMapInternal as its refineTag string, which
            // that method writes to the log. The resolution used for the computation comes from
            // the acoustic settings or the session.
            var resolution = data.resolution;

            // Overwrites whatever source the client sent, so every quickmap request runs with
            // FilterMode.All.
            data.source = FilterMode.All;

            var pack = session.SpeakerPack;

            var slist = new List<Point3D>()
            {
            };

            var result = await CalcClusterMapInternal(data, resolution.ToString());
            // A null result ends the request with a null response and without calling
            // RefreshToken.
            if (result == null)
            {
                Log.Trace("Final result is null: (RESP)");

                return null;
            }

            var strResult = string.Empty;

            Log.Trace($"Final result is {JsonConvert.SerializeObject(result.surfacesClusterMap)}:(RESP)");

            var strResults = new List<MultiWeightedPoint3DdB>();
            // One output entry per row of the stitched lpoints array, which holds every vertex of
            // every surface in request order.
            for (int j = 0; j < result.surfacesClusterMap.lpoints.GetLength(0); j++)
            {
                var strResultsPerlpoint = new MultiWeightedPoint3DdB();
                strResultsPerlpoint.values = new List<double>();
                strResultsPerlpoint.lweight = new List<double>();
                // Keeps the smart clusters whose Name is absent from data.excluded;
                // result.settings.SmartClusterSettings is the request's cluster list stored by
                // CalcClusterMapInternal. These lists depend only on the settings and
                // data.excluded, so every point gets the same three lists.
                var ls_sensitivities_cl = new List<SmartClusterSettings>();

                for (int i = 0; i < result.settings.SmartClusterSettings.Count; i++)
                {
                    if (!data.excluded.Contains(result.settings.SmartClusterSettings[i].Name))
                    {
                        ls_sensitivities_cl.Add(result.settings.SmartClusterSettings[i]);
                    }
                }

                // Same name filter, applied to the subwoofer arrays.
                var ls_sensitivities_sub = new List<SubWClusterSettings>();
                for (int i = 0; i < result.settings.SubWClusterSettings.Count; i++)
                {
                    if (!data.excluded.Contains(result.settings.SubWClusterSettings[i].Name))
                    {
                        ls_sensitivities_sub.Add(result.settings.SubWClusterSettings[i]);
                    }
                }

                // Point sources are filtered per array element: elements are flattened across all
                // PointSourcesSettings, and each is kept or dropped by its own Name.
                var ls_sensitivities_elements = new List<NamedSensitivities>();
                for (int i = 0; i < result.settings.PointSourcesSettings.Count; i++)
                {
                    foreach (var sp in result.settings.PointSourcesSettings[i].pointSourceArrayElements)
                    {
                        if (!data.excluded.Contains(sp.Name))
                        {
                            ls_sensitivities_elements.Add(sp);
                        }
                    }
                }

                // k walks the cluster dimension of complex_values in clustersToCalculate order:
                // line arrays, then subwoofers, then point sources. t walks only the first
                // result.resolution of the resolution*10 time slots allocated per point, so with a
                // resolution of 24, slots 0 to 23 of 240 are read.
                for (int k = 0; k < result.surfacesClusterMap.complex_values.GetLength(2); k++)
                {
                    for (int t = 0; t < result.resolution; t++)
                    {
                        var thisMap = new ClusterMap();
                        // A fresh single-point ClusterMap is built for each (point, cluster, time
                        // step) sample.
                        thisMap.Map = new float[9, 10];
                        // lpoints here holds the point index j three times, not coordinates. The
                        // coordinates go to the output's point3d, which is set to the same values
                        // on every inner pass.
                        thisMap.lpoints = new float[,] { { j, j, j } };
                        strResultsPerlpoint.point3d = new[] { (double)result.surfacesClusterMap.lpoints[j, 0], (double)result.surfacesClusterMap.lpoints[j, 1], (double)result.surfacesClusterMap.lpoints[j, 2] };

                        // strTime is built from t, so the first slot gives 0.0T and t = 23 gives
                        // 0.23T.
                        thisMap.strTime = $"0.{t}T";
                        // Copies the ear angle, diffraction and temperature settings onto the map,
                        // because the dB calls below receive only the map array, the resolution
                        // and a sensitivities list.
                        thisMap.AdditionalEarAngles = result.settings.AdditionalEarAngles;
                        thisMap.DiffractionMetersPerRadian = result.settings.DiffractionMetersPerRadian;
                        thisMap.DiffractionMode = result.settings.DiffractionMode;
                        thisMap.TemperatureInFahrenheit = result.settings.TemperatureInFahrenheit;
                        for (int l = 0; l < 9; l++)
                        {
                            for (int o = 0; o < 10; o++)
                            {
                                // Every cell of the 9 by 10 Map gets the same value: the sample's
                                // level in dB, 20·log10|c|. A magnitude of 0.5 gives about -6.02
                                // and 1 gives 0. A magnitude of 0 gives negative infinity.
                                thisMap.Map[l, o] = 20 * (float)Math.Log10((result.surfacesClusterMap.complex_values[j, t, k]).Magnitude);
                            }
                        }

                        // The engine calls take an array of maps, so the single map is wrapped.
                        // All three calls act on the same cMap[0] in this order: smart clusters,
                        // subwoofers, then point source elements. dBValue and AWeight are read
                        // only after the last call.
                        var cMap = new ClusterMap[1];
                        cMap[0] = thisMap;
                        AcousticEngine.Calc3DdB(cMap, result.resolution, list: ls_sensitivities_cl.ToArray());
                        AcousticEngine.Calc3DdBSub(cMap, result.resolution, list: ls_sensitivities_sub.ToArray());
                        AcousticEngine.Calc3DdBSub(cMap, result.resolution, list: ls_sensitivities_elements.ToArray());
                        strResultsPerlpoint.values.Add(cMap[0].dBValue);
                        // AWeight passes through float before widening back to double in lweight,
                        // so it keeps only float precision.
                        strResultsPerlpoint.lweight.Add((float)cMap[0].AWeight);
                    }
                }

                strResults.Add(strResultsPerlpoint);
            }

            Log.Trace($"Final result (RESP2) is {strResult}");
            // The OK response is built first; the token refresh is then awaited before the
            // response is returned.
            var response = this.Request.CreateResponse(HttpStatusCode.OK, strResults);
            await RefreshToken(-1);
            return response;
        }

        /// <summary>
        /// Matrix variant of QuickMap. It sets up multiple filters from the request, computes
        /// through CalcClusterMapMatrixInternal, and produces the same per-point lists of dB values
        /// and weights. Unlike QuickMap, it answers 500 with a fixed text body when the result is
        /// null or no cluster was computed.
        /// </summary>
        [Route("quickmap-matrix")]
        [ResponseType(typeof(List<MultiWeightedPoint3DdB>))]
        [HttpPut]
        [BearerTokenFilter]
        public async Task<HttpResponseMessage> QuickMapMatrix(QuickMapMatrixRequestData data)
        {
            // This local resolution of 24 only becomes the refineTag string for logging.
            // CalcClusterMapMatrixInternal takes its resolution from the acoustic settings or the
            // session.
            var resolution = 24;

            data.source = FilterMode.All;
            Log.Trace($"Initial data is {JsonConvert.SerializeObject(data)}");
            // SetupMultipleFilters runs before the computation. It receives the request's
            // clusters, its cluster-to-filter mapping, data.resolution and the session's speaker
            // pack, with true as the last argument.
            AcousticEngine.SetupMultipleFilters(data.clusters, data.clustersFiltersMapping, data.resolution, Session.SpeakerPack, true);

            var result = await CalcClusterMapMatrixInternal(data, resolution.ToString());
            // An empty clustersToCalculate also counts as failure here, so a request whose arrays
            // all come out empty gets the error response.
            if (result == null || result.clustersToCalculate.Count == 0)
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, "llala");

            var strResult = string.Empty;
            Log.Trace($"Final result is {JsonConvert.SerializeObject(result.surfacesClusterMap)}:(RESP)");

            var strResults = new List<MultiWeightedPoint3DdB>();
            for (int j = 0; j < result.surfacesClusterMap.lpoints.GetLength(0); j++)
            {
                var strResultsPerlpoint = new MultiWeightedPoint3DdB();
                strResultsPerlpoint.values = new List<double>();
                strResultsPerlpoint.lweight = new List<double>();
                var ls_sensitivities_cl = new List<SmartClusterSettings>();

                // Exclusion filters as in QuickMap. Here SmartClusterSettings also holds every
                // matrix element, added by CalcClusterMapMatrixInternal, so excluded matrix
                // element names are dropped too.
                for (int i = 0; i < result.settings.SmartClusterSettings.Count; i++)
                {
                    if (!data.excluded.Contains(result.settings.SmartClusterSettings[i].Name))
                    {
                        ls_sensitivities_cl.Add(result.settings.SmartClusterSettings[i]);
                    }
                }

                var ls_sensitivities_sub = new List<SubWClusterSettings>();
                for (int i = 0; i < result.settings.SubWClusterSettings.Count; i++)
                {
                    if (!data.excluded.Contains(result.settings.SubWClusterSettings[i].Name))
                    {
                        ls_sensitivities_sub.Add(result.settings.SubWClusterSettings[i]);
                    }
                }

                var ls_sensitivities_elements = new List<NamedSensitivities>();
                for (int i = 0; i < result.settings.PointSourcesSettings.Count; i++)
                {
                    foreach (var sp in result.settings.PointSourcesSettings[i].pointSourceArrayElements)
                    {
                        if (!data.excluded.Contains(sp.Name))
                        {
                            ls_sensitivities_elements.Add(sp);
                        }
                    }
                }

                // Same sampling as QuickMap: clusters outer, time steps 0 to result.resolution-1
                // inner, one value and one weight per pair.
                for (int k = 0; k < result.surfacesClusterMap.complex_values.GetLength(2); k++)
                {
                    for (int t = 0; t < result.resolution; t++)
                    {
                        var thisMap = new ClusterMap();
                        thisMap.Map = new float[9, 10];
                        thisMap.lpoints = new float[,] { { j, j, j } };
                        strResultsPerlpoint.point3d = new[] { (double)result.surfacesClusterMap.lpoints[j, 0], (double)result.surfacesClusterMap.lpoints[j, 1], (double)result.surfacesClusterMap.lpoints[j, 2] };
                        thisMap.strTime = $"0.{t}T";
                        thisMap.AdditionalEarAngles = result.settings.AdditionalEarAngles;
                        thisMap.DiffractionMetersPerRadian = result.settings.DiffractionMetersPerRadian;
                        thisMap.DiffractionMode = result.settings.DiffractionMode;
                        thisMap.TemperatureInFahrenheit = result.settings.TemperatureInFahrenheit;
                        for (int l = 0; l < 9; l++)
                        {
                            for (int o = 0; o < 10; o++)
                            {
                                thisMap.Map[l, o] = 20 * (float)Math.Log10((result.surfacesClusterMap.complex_values[j, t, k]).Magnitude);
                            }
                        }

                        var cMap = new ClusterMap[1];
                        cMap[0] = thisMap;
                        // Same call order as QuickMap, on one wrapped map per sample.
                        AcousticEngine.Calc3DdB(cMap, result.resolution, list: ls_sensitivities_cl.ToArray());
                        AcousticEngine.Calc3DdBSub(cMap, result.resolution, list: ls_sensitivities_sub.ToArray());
                        AcousticEngine.Calc3DdBSub(cMap, result.resolution, list: ls_sensitivities_elements.ToArray());
                        strResultsPerlpoint.values.Add(cMap[0].dBValue);
                        strResultsPerlpoint.lweight.Add((float)cMap[0].AWeight);
                    }
                }

                strResults.Add(strResultsPerlpoint);
            }

            Log.Trace($"Final result (RESP2) is {strResult}");
            var response = this.Request.CreateResponse(HttpStatusCode.OK, strResults);
            await RefreshToken(-1);
            return response;
        }
        /// <summary>
        /// Computes the sound pressure level on client surfaces and answers with a dictionary from
        /// surface idx to that surface's points, each with SPL and weightedSPL. It loads the
        /// requested systems, builds line array, subwoofer and point source clusters, runs the
        /// chunked cluster-map engine, then calls SplLevels. refineTag only appears in the log.
        /// </summary>
        [Route("spl/{refineTag}")]
        [ResponseType(typeof(Dictionary<string, List<WeightedPoint3DdB>>))]
        [HttpPut]
        [BearerTokenFilter]
        public async Task<HttpResponseMessage> Spl(AcousticMapRequestData data, string refineTag)
        {
            CalcClusterMapDto result = new CalcClusterMapDto();

            // On-demand loading runs for each line array, subwoofer array and point source element
            // before any arrays are built below. Null lists are skipped here and replaced by empty
            // arrays further down.
            if (data.clusters != null)
            {
                foreach (var sc in data.clusters)
                {
                    LoadSystemsOnDemandFromRequest(sc);
                }
            }

            if (data.subs != null)
            {
                foreach (var ssc in data.subs)
                {
                    LoadSubwooferOnDemandFromRequest(ssc);
                }
            }

            if (data.pointSources != null)
            {
                foreach (var spss in data.pointSources)
                {
                    foreach (var sp in spss.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(sp);
                    }
                }
            }

            var slist = new List<Point3D>();
            var session = Session;

            // Takes the resolution from the converted request settings when the request carries
            // any, otherwise from the session; result.settings is chosen the same way below.
            var resolution = (data.acousticSettings != null) ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;

            var pack = session.SpeakerPack;

            var surface = string.Empty;

            // With no filters in the request, AcousticEngine.DummyFilterHelper is used.
            result.filters = data.filters ?? AcousticEngine.DummyFilterHelper;

            // A null from the converter falls back to the session's AcousticSettings.
            result.settings = AcousticSettingsConverter(data.acousticSettings) ?? Session.AcousticSettings;

            // Builds a log summary of the surfaces: two surfaces with idx a and b and 120 and 40
            // points give "[ idx : a Points :120]-[ idx : b Points :40]-". surfaces is enumerated
            // without a null check, here and below, so requests must carry it.
            foreach (var srf in data.surfaces)
            {
                surface +=
                    $"[ idx : {srf.idx} Points :{srf.points.Count()}]-";
            }

            Log.Info("[PUT] Calc SPL tag {0} geoms {1}", refineTag, surface);

            // Makes sure a latitude folder exists under the system temp path, then lists its
            // subfolders.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "latitude");
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            var storeDir = Directory.GetDirectories(tempPath);

            // Null lists become empty arrays, so the builders and the ToList calls below always
            // get an array.
            if (data.clusters == null)
            {
                data.clusters = new SmartClusterSettings[0];
            }

            if (data.subs == null)
            {
                data.subs = new SubWClusterSettings[0];
            }

            if (data.pointSources == null)
            {
                data.pointSources = new PointSourcesSettings[0];
            }

            // Each builder returns clusters keyed by name, built for this resolution from the
            // session's speaker pack.
            var clusters =
                 LineArrayEngine.CreateClusters(data.clusters, resolution, pack);

            var subClusters =
                SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);

            var elems =
                LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

            Dictionary<string, LatitudeCluster> clState = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> subClState = subClusters.Any() ? subClusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> elemclState = elems.Any() ? elems : new Dictionary<string, LatitudeCluster>();

            // The order in which clusters join clustersToCalculate fixes the cluster index k used
            // in complex_values, in enables and in the arrays passed to the engine. That order is
            // line arrays first, then subwoofers, then point sources.
            result.clustersToCalculate.AddRange(clState.Values.ToList());

            result.clustersToCalculate.AddRange(subClState.Values.ToList());

            result.clustersToCalculate.AddRange(elemclState.Values);

            var processors = Environment.ProcessorCount;

            // UserFilterPrepare returns a pair. Item1 becomes clusterFilters and Item2 becomes
            // clusterElementFilters, and both are passed as arrays to every CalcClusterMap call
            // and to SplLevels.
            var filtersPrepare = AcousticEngine.UserFilterPrepare(result.clustersToCalculate, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution);

            result.clusterFilters = filtersPrepare.Item1;
            result.clusterElementFilters = filtersPrepare.Item2;

            Log.Debug("Start Engine1");

            var engineWatch = Stopwatch.StartNew();
            // With no clusters, the engine is skipped, surfacesClusterMap keeps whatever
            // CalcClusterMapDto gave it, and SplLevels returns an empty array.
            if (result.clustersToCalculate.Any())
            {
                // Each cluster takes its multi filter index from data.clustersFiltersMapping under
                // its own name, cast to ushort.
                result.clustersToCalculate.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                // All surface points are flattened in request order. The response loop below
                // relies on this order when it hands each surface its run of rows.
                var vertices = data.surfaces.SelectMany(srf => srf.points).ToList();

                var tasks = new List<List<Point3D>>();
                // Splits the vertices into step chunks: at most one per processor, and never more
                // than there are vertices. With 8 processors and 100 vertices, step is 8; the
                // first seven chunks take 100/8 = 12 points each and the last takes 100 - 84 = 16.
                // With no vertices, step is 0, no task starts and Task.WhenAll completes at once.
                int step = Math.Min(processors, vertices.Count());
                var lppTasks = new Task<List<ClusterMap>>[step];
                var clusterMapWatch = Stopwatch.StartNew();
                var outsMaps = new List<ClusterMap>();

                // The combined map holds one x, y, z row per vertex and resolution*10 complex
                // samples per vertex and cluster. For example, 100 vertices, a resolution of 24
                // and 5 clusters make a 100 by 240 by 5 array.
                result.surfacesClusterMap.lpoints = new float[vertices.Count(), 3];
                result.surfacesClusterMap.complex_values = new FloatComplex[vertices.Count(), (resolution * 10), result.clustersToCalculate.Count];
                int j = 0;
                for (int i = 0; i < step; i++)
                {
                    int chunkSize = 0;
                    int constChunkSize = vertices.Count() / step;
                    if (i == step - 1)
                    {
                        // The last chunk takes the remainder, so the chunk sizes always add up to
                        // the vertex count.
                        chunkSize = vertices.Count() - (constChunkSize * i);
                    }
                    else
                    {
                        chunkSize = constChunkSize;
                    }
                    tasks.Add(vertices.GetRange(j, chunkSize));

                    // Each chunk starts its own CalcClusterMap with the full cluster array, the
                    // coordinate table for this resolution and both filter lists. The tasks run
                    // side by side and are only awaited together below.
                    lppTasks[i] = AcousticEngine.CalcClusterMap(
                        tasks[i].ToArray(),
                        resolution,
                        result.clustersToCalculate.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                        result.settings,
                        result.filters,
                        result.clusterFilters.ToArray(),
                        result.clusterElementFilters.ToArray()
                    );

                    j += chunkSize;
                }

                // Task.WhenAll returns results in the order of lppTasks, so chunk results come
                // back in vertex order whatever order the tasks finish in.
                var resultstasks = await Task.WhenAll(lppTasks);

                for (int i = 0; i < resultstasks.Count(); i++)
                {
                    var currentresults = resultstasks[i];
                    // Only the first ClusterMap in each chunk's list is used.
                    outsMaps.Add(currentresults[0]);
                }

                // count runs across all chunks, so rows land in the combined map in the same order
                // as the flattened vertices. Each chunk map is expected to carry one lpoints row
                // per vertex it was given.
                int count = 0;
                foreach (var m in outsMaps)
                {
                    for (int jj = 0; jj < m.lpoints.GetLength(0); jj++)
                    {
                        result.surfacesClusterMap.lpoints[count, 0] = m.lpoints[jj, 0];
                        result.surfacesClusterMap.lpoints[count, 1] = m.lpoints[jj, 1];
                        result.surfacesClusterMap.lpoints[count, 2] = m.lpoints[jj, 2];
                        for (int t = 0; t < m.complex_values.GetLength(1); t++)
                        {
                            for (int k = 0; k < m.complex_values.GetLength(2); k++)
                            {
                                result.surfacesClusterMap.complex_values[count, t, k] = m.complex_values[jj, t, k];
                            }
                        }
                        count++;
                    }
                }

                clusterMapWatch.Stop();
            }

            // Every computed cluster is marked Persisted once the map is filled.
            foreach (var lc in result.clustersToCalculate)
            {
                lc.state = ClusterState.Persisted;
            }

            engineWatch.Stop();
            Log.Debug($"Engine1 Finished in {engineWatch.ElapsedMilliseconds}");

            // enables runs parallel to clustersToCalculate and is true unless the cluster's name
            // is in data.excluded; for clusters A, B, C with B excluded, it is true, false, true.
            // data.excluded is read without a null check, so it must be present.
            result.enables = new bool[result.clustersToCalculate.Count()];

            for (int enableResult = 0; enableResult < result.enables.Count(); enableResult++)
            {
                var cName = result.clustersToCalculate.ToArray()[enableResult].name;
                if (data.excluded.Contains(cName))
                {
                    result.enables[enableResult] = false;
                }
                else
                {
                    result.enables[enableResult] = true;
                }
            }

            // Levels come from the stitched map and enables; levels[i] matches row i of
            // surfacesClusterMap.
            var levels = await SplLevels(result, resolution, data.signalShape, data.weightingDatas, data.inputLevelMode, data.inputLevel, data.visualizationLevelMode);

            // Drops from clustersToCalculate each cluster whose name contains Sub and that has any
            // speaker with neither filter nor delay. This runs after SplLevels, so the levels
            // already computed include those clusters.
            if (result.clustersToCalculate.Where(e => e.spkrs.Any(b => b.filter == null && b.delay == null) && e.name.Contains("Sub")).Any())
            {
                result.clustersToCalculate = result.clustersToCalculate.Where(e => !(e.spkrs.Any(b => b.filter == null && b.delay == null) && e.name.Contains("Sub"))).ToList();
            }

            HttpResponseMessage response = null;
            var pointsBySurface = new Dictionary<string, List<WeightedPoint3DdB>>();
            {
                // surfaceStart is the first row of the current surface in the flattened map. With
                // surfaces of 3 and 5 points, the first takes rows 0 to 2 and the second rows 3 to
                // 7.
                int surfaceStart = 0;
                foreach (var v in data.surfaces)
                {
                    var surfacePoints = new List<WeightedPoint3DdB>();
                    // The map holds the points of all surfaces in turn; each surface takes its own.
                    for (int i = surfaceStart; i < surfaceStart + v.points.Count(); i++)
                    {
                        // Coordinates come from the stitched lpoints, widened to double, and the
                        // levels come from the same row of levels.
                        surfacePoints.Add(new WeightedPoint3DdB() { point3d = new[] { (double)result.surfacesClusterMap.lpoints[i, 0], result.surfacesClusterMap.lpoints[i, 1], result.surfacesClusterMap.lpoints[i, 2] }, SPL = levels[i].SPL, weightedSPL = levels[i].weightedSPL });
                    }
                    surfaceStart += v.points.Count();
                    // Keyed by surface idx. A repeated idx makes the later surface replace the
                    // earlier one in the response, though surfaceStart still moves past both.
                    pointsBySurface[v.idx] = surfacePoints;
                }
                response = this.Request.CreateResponse(HttpStatusCode.OK, pointsBySurface);
            }

            // The token refresh is awaited after the response is built and before it is returned.
            await RefreshToken(-1);
            return response;
        }

        /// <summary>
        /// Spl with matrix clusters added. The elements of each matrix are loaded on demand, the
        /// matrixes become clusters through CreateClustersMatrix, and their filters are prepared
        /// one matrix at a time. The rest of the computation and the response shape are as in Spl.
        /// </summary>
        [Route("spl-matrix/{refineTag}")]
        [ResponseType(typeof(Dictionary<string, List<WeightedPoint3DdB>>))]
        [HttpPut]
        [BearerTokenFilter]
        public async Task<HttpResponseMessage> SplMatrix(AcousticMapMatrixRequestData data, string refineTag)
        {
            CalcClusterMapDto result = new CalcClusterMapDto();

            // Matrix elements are loaded like ordinary line arrays; a matrix whose matrixElements
            // is null is skipped.
            if (data.matrixes != null)
            {
                foreach (var m in data.matrixes)
                {
                    if (m.matrixElements != null)
                    {
                        foreach (var sc in m.matrixElements)
                        {
                            LoadSystemsOnDemandFromRequest(sc);
                        }
                    }
                }
            }

            if (data.clusters != null)
            {
                foreach (var sc in data.clusters)
                {
                    LoadSystemsOnDemandFromRequest(sc);
                }
            }

            if (data.subs != null)
            {
                foreach (var ssc in data.subs)
                {
                    LoadSubwooferOnDemandFromRequest(ssc);
                }
            }

            if (data.pointSources != null)
            {
                foreach (var spss in data.pointSources)
                {
                    foreach (var sp in spss.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(sp);
                    }
                }
            }

            var slist = new List<Point3D>();
            var session = Session;

            var resolution = (data.acousticSettings != null) ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;

            var pack = session.SpeakerPack;

            var surface = string.Empty;

            result.filters = data.filters ?? AcousticEngine.DummyFilterHelper;

            result.settings = AcousticSettingsConverter(data.acousticSettings) ?? Session.AcousticSettings;

            foreach (var srf in data.surfaces)
            {
                surface +=
                    $"[ idx : {srf.idx} Points :{srf.points.Count()}]-";
            }

            Log.Info("[PUT] Calc SPL tag {0} geoms {1}", refineTag, surface);

            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "latitude");
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            var storeDir = Directory.GetDirectories(tempPath);

            // A null matrixes also becomes an empty array, so CreateClustersMatrix and the
            // per-matrix filter step below always get an array.
            if (data.matrixes == null)
            {
                data.matrixes = new SmartClusterMatrix[0];
            }

            if (data.clusters == null)
            {
                data.clusters = new SmartClusterSettings[0];
            }

            if (data.subs == null)
            {
                data.subs = new SubWClusterSettings[0];
            }

            if (data.pointSources == null)
            {
                data.pointSources = new PointSourcesSettings[0];
            }

            var matrixClusters =
                LineArrayEngine.CreateClustersMatrix(data.matrixes, resolution, pack);

            var clusters =
                 LineArrayEngine.CreateClusters(data.clusters, resolution, pack);

            var subClusters =
                SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);

            var elems =
                LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

            Dictionary<string, LatitudeCluster> matrixesClState = matrixClusters.Any() ? matrixClusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> clState = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> subClState = subClusters.Any() ? subClusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> elemclState = elems.Any() ? elems : new Dictionary<string, LatitudeCluster>();

            result.clustersToCalculate.AddRange(clState.Values.ToList());

            result.clustersToCalculate.AddRange(subClState.Values.ToList());

            result.clustersToCalculate.AddRange(elemclState.Values);

            var processors = Environment.ProcessorCount;

            // Filters for the ordinary arrays are prepared before the matrix clusters join
            // clustersToCalculate, so only line arrays, subwoofers and point sources go into this
            // call.
            var filtersPrepare = AcousticEngine.UserFilterPrepare(result.clustersToCalculate, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution);

            result.clusterFilters = filtersPrepare.Item1;
            result.clusterElementFilters = filtersPrepare.Item2;

            var matrixesList = new List<LatitudeCluster>();
            matrixesList.AddRange(matrixesClState.Values.ToList());

            // Prepares filters for each matrix from its own elements, with true as the last
            // argument, and appends them after the ordinary filters. matrixIndex pairs the i-th
            // cluster in matrixesClState.Values with data.matrixes[i], so both must be in the same
            // order.
            int matrixIndex = 0;
            matrixesList.ForEach(lcMatrix =>
            {
                var filtersPrepareMatrix = AcousticEngine.UserFilterPrepare(new List<LatitudeCluster>() { lcMatrix }, data.matrixes[matrixIndex].matrixElements.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, true);

                result.clusterFilters.AddRange(filtersPrepareMatrix.Item1);
                result.clusterElementFilters.AddRange(filtersPrepareMatrix.Item2);

                matrixIndex++;
            });

            // Matrix clusters join last, so they take the highest cluster indices k in the map and
            // in enables, after line arrays, subwoofers and point sources.
            result.clustersToCalculate.AddRange(matrixesClState.Values.ToList());

            Log.Debug("Start Engine1");

            var engineWatch = Stopwatch.StartNew();
            if (result.clustersToCalculate.Any())
            {
                // From here on, the computation, stitching, enables, levels and per-surface
                // grouping follow Spl. The third dimension of complex_values now counts the matrix
                // clusters too.
                result.clustersToCalculate.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                var vertices = data.surfaces.SelectMany(srf => srf.points).ToList();

                var tasks = new List<List<Point3D>>();
                int step = Math.Min(processors, vertices.Count());
                var lppTasks = new Task<List<ClusterMap>>[step];
                var clusterMapWatch = Stopwatch.StartNew();
                var outsMaps = new List<ClusterMap>();

                result.surfacesClusterMap.lpoints = new float[vertices.Count(), 3];
                result.surfacesClusterMap.complex_values = new FloatComplex[vertices.Count(), (resolution * 10), result.clustersToCalculate.Count];
                int j = 0;
                for (int i = 0; i < step; i++)
                {
                    int chunkSize = 0;
                    int constChunkSize = vertices.Count() / step;
                    if (i == step - 1)
                    {
                        chunkSize = vertices.Count() - (constChunkSize * i);
                    }
                    else
                    {
                        chunkSize = constChunkSize;
                    }
                    tasks.Add(vertices.GetRange(j, chunkSize));

                    lppTasks[i] = AcousticEngine.CalcClusterMap(
                        tasks[i].ToArray(),
                        resolution,
                        result.clustersToCalculate.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                        result.settings,
                        result.filters,
                        result.clusterFilters.ToArray(),
                        result.clusterElementFilters.ToArray()
                    );

                    j += chunkSize;
                }

                var resultstasks = await Task.WhenAll(lppTasks);

                for (int i = 0; i < resultstasks.Count(); i++)
                {
                    var currentresults = resultstasks[i];
                    outsMaps.Add(currentresults[0]);
                }

                int count = 0;
                foreach (var m in outsMaps)
                {
                    for (int jj = 0; jj < m.lpoints.GetLength(0); jj++)
                    {
                        result.surfacesClusterMap.lpoints[count, 0] = m.lpoints[jj, 0];
                        result.surfacesClusterMap.lpoints[count, 1] = m.lpoints[jj, 1];
                        result.surfacesClusterMap.lpoints[count, 2] = m.lpoints[jj, 2];
                        for (int t = 0; t < m.complex_values.GetLength(1); t++)
                        {
                            for (int k = 0; k < m.complex_values.GetLength(2); k++)
                            {
                                result.surfacesClusterMap.complex_values[count, t, k] = m.complex_values[jj, t, k];
                            }
                        }
                        count++;
                    }
                }

                clusterMapWatch.Stop();
            }

            foreach (var lc in result.clustersToCalculate)
            {
                lc.state = ClusterState.Persisted;
            }

            engineWatch.Stop();
            Log.Debug($"Engine1 Finished in {engineWatch.ElapsedMilliseconds}");

            result.enables = new bool[result.clustersToCalculate.Count()];

            for (int enableResult = 0; enableResult < result.enables.Count(); enableResult++)
            {
                var cName = result.clustersToCalculate.ToArray()[enableResult].name;
                if (data.excluded.Contains(cName))
                {
                    result.enables[enableResult] = false;
                }
                else
                {
                    result.enables[enableResult] = true;
                }
            }

            var levels = await SplLevels(result, resolution, data.signalShape, data.weightingDatas, data.inputLevelMode, data.inputLevel, data.visualizationLevelMode);

            // Same Sub pruning as in Spl, again after the levels are computed.
            if (result.clustersToCalculate.Where(e => e.spkrs.Any(b => b.filter == null && b.delay == null) && e.name.Contains("Sub")).Any())
            {
                result.clustersToCalculate = result.clustersToCalculate.Where(e => !(e.spkrs.Any(b => b.filter == null && b.delay == null) && e.name.Contains("Sub"))).ToList();
            }

            HttpResponseMessage response = null;
            var pointsBySurface = new Dictionary<string, List<WeightedPoint3DdB>>();
            {
                int surfaceStart = 0;
                foreach (var v in data.surfaces)
                {
                    var surfacePoints = new List<WeightedPoint3DdB>();
                    // The map holds the points of all surfaces in turn; each surface takes its own.
                    for (int i = surfaceStart; i < surfaceStart + v.points.Count(); i++)
                    {
                        surfacePoints.Add(new WeightedPoint3DdB() { point3d = new[] { (double)result.surfacesClusterMap.lpoints[i, 0], result.surfacesClusterMap.lpoints[i, 1], result.surfacesClusterMap.lpoints[i, 2] }, SPL = levels[i].SPL, weightedSPL = levels[i].weightedSPL });
                    }
                    surfaceStart += v.points.Count();
                    pointsBySurface[v.idx] = surfacePoints;
                }
                response = this.Request.CreateResponse(HttpStatusCode.OK, pointsBySurface);
            }

            await RefreshToken(-1);
            return response;
        }

        /// <summary>
        /// The level at each point of the map the spl routes computed: SPL, and weightedSPL by the
        /// request's weighting curve (weightingDatas), with its signal shape and input level.
        /// </summary>
        private async Task<WeightedPoint3DdB[]> SplLevels(CalcClusterMapDto result, int resolution, Types.Requests.SignalShape[] signalShape, WeightingData[] weightingDatas,
            Types.Requests.InputLevelMode inputLevelMode, double inputLevel, VisualizationLevelMode visualizationLevelMode)
        {
            // With no clusters, the engine is not called and an empty array is returned.
            if (!result.clustersToCalculate.Any())
                return new WeightedPoint3DdB[0];
            // A null signalShape or weightingDatas becomes an empty array, and each entry is
            // copied into the engine's type field by field, frequency into Frequency. The
            // weighting mode is always UserWeightingCurve. The request's input level and
            // visualization level modes are cast to the engine's enums, which matches them by
            // underlying value.
            return await AcousticEngine.CalcTotMapRealSPL2020(result.surfacesClusterMap, result.clustersToCalculate.ToArray(), result.enables, resolution,
                Session.SpeakerPack.csysArrayPtrOnResolution[resolution], result.settings, result.filters,
                (signalShape ?? new Types.Requests.SignalShape[0]).Select(x => new AcousticEngine.SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray(),
                AcousticEngine.WeightingCurveMode.UserWeightingCurve,
                (weightingDatas ?? new WeightingData[0]).Select(x => new AcousticEngine.WeightingData { dB = x.dB, Frequency = x.frequency }).ToArray(),
                (AcousticEngine.InputLevelMode)inputLevelMode, inputLevel, (AcousticEngine.VisualizationLevelMode)visualizationLevelMode,
                result.clusterFilters.ToArray(), result.clusterElementFilters.ToArray());
        }

        /// <summary>
        /// Runs the cluster map computation for QuickMap and returns the filled DTO without
        /// computing levels. The DTO carries resolution, settings with the request's arrays,
        /// filters, computed clusters, the stitched surfacesClusterMap and enables. Its steps
        /// follow Spl up to the enables array, with the resolution kept in result.resolution.
        /// </summary>
        private async Task<CalcClusterMapDto> CalcClusterMapInternal(AcousticMapRequestData data, string refineTag)
        {
            CalcClusterMapDto result = new CalcClusterMapDto();

            // Null lists are treated as empty while loading; point sources use an explicit null
            // check.
            foreach (var system in data.clusters ?? new SmartClusterSettings[0])
            {
                LoadSystemsOnDemandFromRequest(system);
            }

            foreach (var sub in data.subs ?? new SubWClusterSettings[0])
            {
                LoadSubwooferOnDemandFromRequest(sub);
            }

            if (data.pointSources != null)
            {
                foreach (var pointSource in data.pointSources)
                {
                    foreach (var pspa in pointSource.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(pspa);
                    }
                }
            }

            var slist = new List<Point3D>();
            var session = Session;

            // The converter's result decides: a non-null result gives its Resolution, and null
            // gives the session's.
            result.resolution = (AcousticSettingsConverter(data.acousticSettings) != null) ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;

            var pack = session.SpeakerPack;

            var surface = string.Empty;

            result.filters = data.filters ?? AcousticEngine.DummyFilterHelper;

            result.settings = AcousticSettingsConverter(data.acousticSettings) ?? Session.AcousticSettings;


            foreach (var srf in data.surfaces)
            {
                surface +=
                    $"[ idx : {srf.idx} Points :{srf.points.Count()}]-";
            }

            Log.Info("[PUT] Calc SPL tag {0} geoms {1}", refineTag, surface);

            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "latitude");
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            var storeDir = Directory.GetDirectories(tempPath);

            if (data.clusters == null)
            {
                data.clusters = new SmartClusterSettings[0];
            }

            if (data.subs == null)
            {
                data.subs = new SubWClusterSettings[0];
            }

            if (data.pointSources == null)
            {
                data.pointSources = new PointSourcesSettings[0];
            }

            // The request's arrays are stored on result.settings; QuickMap reads these lists back
            // to build its exclusion-filtered sensitivities.
            result.settings.SmartClusterSettings = data.clusters.ToList();
            result.settings.SubWClusterSettings = data.subs.ToList();
            result.settings.PointSourcesSettings = data.pointSources.ToList();

            var clusters =
                 LineArrayEngine.CreateClusters(data.clusters, result.resolution, pack);

            var subClusters =
                SubWooferEngine.CreateSubWArray(data.subs, result.resolution, pack);

            var elems =
                LineArrayEngine.CreatePointSources(data.pointSources, result.resolution, pack);

            Dictionary<string, LatitudeCluster> clState = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> subClState = subClusters.Any() ? subClusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> elemclState = elems.Any() ? elems : new Dictionary<string, LatitudeCluster>();

            result.clustersToCalculate.AddRange(clState.Values.ToList());

            result.clustersToCalculate.AddRange(subClState.Values.ToList());

            result.clustersToCalculate.AddRange(elemclState.Values);

            var processors = Environment.ProcessorCount;

            // Same filter preparation as Spl, with the last argument given explicitly as false.
            var filtersPrepare = AcousticEngine.UserFilterPrepare(result.clustersToCalculate, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, result.resolution, false);

            result.clusterFilters = filtersPrepare.Item1;
            result.clusterElementFilters = filtersPrepare.Item2;

            Log.Debug("Start Engine1");

            var engineWatch = Stopwatch.StartNew();
            if (result.clustersToCalculate.Any())
            {
                result.clustersToCalculate.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                var vertices = data.surfaces.SelectMany(srf => srf.points).ToList();

                var tasks = new List<List<Point3D>>();
                int step = Math.Min(processors, vertices.Count());
                var lppTasks = new Task<List<ClusterMap>>[step];
                var clusterMapWatch = Stopwatch.StartNew();
                var outsMaps = new List<ClusterMap>();

                result.surfacesClusterMap.lpoints = new float[vertices.Count(), 3];
                // Sized with result.resolution, so QuickMap's t loop up to result.resolution stays
                // inside the resolution*10 slots.
                result.surfacesClusterMap.complex_values = new FloatComplex[vertices.Count(), (result.resolution * 10), result.clustersToCalculate.Count];
                int j = 0;
                for (int i = 0; i < step; i++)
                {
                    int chunkSize = 0;
                    int constChunkSize = vertices.Count() / step;
                    if (i == step - 1)
                    {
                        chunkSize = vertices.Count() - (constChunkSize * i);
                    }
                    else
                    {
                        chunkSize = constChunkSize;
                    }
                    tasks.Add(vertices.GetRange(j, chunkSize));

                    lppTasks[i] = AcousticEngine.CalcClusterMap(
                        tasks[i].ToArray(),
                        result.resolution,
                        result.clustersToCalculate.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[result.resolution],
                        result.settings,
                        result.filters,
                        result.clusterFilters.ToArray(),
                        result.clusterElementFilters.ToArray()
                    );

                    j += chunkSize;
                }

                var resultstasks = await Task.WhenAll(lppTasks);

                for (int i = 0; i < resultstasks.Count(); i++)
                {
                    var currentresults = resultstasks[i];
                    outsMaps.Add(currentresults[0]);
                }

                int count = 0;
                foreach (var m in outsMaps)
                {
                    for (int jj = 0; jj < m.lpoints.GetLength(0); jj++)
                    {
                        result.surfacesClusterMap.lpoints[count, 0] = m.lpoints[jj, 0];
                        result.surfacesClusterMap.lpoints[count, 1] = m.lpoints[jj, 1];
                        result.surfacesClusterMap.lpoints[count, 2] = m.lpoints[jj, 2];
                        for (int t = 0; t < m.complex_values.GetLength(1); t++)
                        {
                            for (int k = 0; k < m.complex_values.GetLength(2); k++)
                            {
                                result.surfacesClusterMap.complex_values[count, t, k] = m.complex_values[jj, t, k];
                            }
                        }
                        count++;
                    }
                }

                clusterMapWatch.Stop();
            }

            foreach (var lc in result.clustersToCalculate)
            {
                lc.state = ClusterState.Persisted;
            }

            engineWatch.Stop();
            Log.Debug($"Engine1 Finished in {engineWatch.ElapsedMilliseconds}");

            result.enables = new bool[result.clustersToCalculate.Count()];

            for (int enableResult = 0; enableResult < result.enables.Count(); enableResult++)
            {
                var cName = result.clustersToCalculate.ToArray()[enableResult].name;
                if (data.excluded.Contains(cName))
                {
                    result.enables[enableResult] = false;
                }
                else
                {
                    result.enables[enableResult] = true;
                }
            }

            // Levels are not computed here; the callers convert complex_values themselves.
            return result;
        }

        /// <summary>
        /// Matrix counterpart of CalcClusterMapInternal, used by QuickMapMatrix. It loads and
        /// builds matrixes, ordinary arrays, subwoofers and point sources, then prepares filters
        /// with each matrix's filters appended. It runs the chunked computation and returns the DTO
        /// with enables set.
        /// </summary>
        private async Task<CalcClusterMapDto> CalcClusterMapMatrixInternal(AcousticMapMatrixRequestData data, string refineTag)
        {
            CalcClusterMapDto result = new CalcClusterMapDto();

            // Each matrix here must carry a non-null matrixElements, which is enumerated directly.
            foreach (var matrix in data.matrixes ?? new SmartClusterMatrix[0])
            {
                foreach (var system in matrix.matrixElements)
                {
                    LoadSystemsOnDemandFromRequest(system);
                }
            }

            foreach (var system in data.clusters ?? new SmartClusterSettings[0])
            {
                LoadSystemsOnDemandFromRequest(system);
            }

            foreach (var sub in data.subs ?? new SubWClusterSettings[0])
            {
                LoadSubwooferOnDemandFromRequest(sub);
            }

            if (data.pointSources != null)
            {
                foreach (var pointSource in data.pointSources)
                {
                    foreach (var pspa in pointSource.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(pspa);
                    }
                }
            }

            var slist = new List<Point3D>();
            var session = Session;

            result.resolution = (AcousticSettingsConverter(data.acousticSettings) != null) ? AcousticSettingsConverter(data.acousticSettings).Resolution : Session.AcousticSettings.Resolution;
            // Local copy of result.resolution, used by the builders and by filter preparation.
            var resolution = result.resolution;

            var pack = session.SpeakerPack;

            var surface = string.Empty;

            result.filters = data.filters ?? AcousticEngine.DummyFilterHelper;

            result.settings = AcousticSettingsConverter(data.acousticSettings) ?? Session.AcousticSettings;

            foreach (var srf in data.surfaces)
            {
                surface +=
                    $"[ idx : {srf.idx} Points :{srf.points.Count()}]-";
            }

            Log.Info("[PUT] Calc SPL tag {0} geoms {1}", refineTag, surface);

            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "latitude");
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            var storeDir = Directory.GetDirectories(tempPath);

            if (data.matrixes == null)
            {
                data.matrixes = new SmartClusterMatrix[0];
            }

            if (data.clusters == null)
            {
                data.clusters = new SmartClusterSettings[0];
            }

            if (data.subs == null)
            {
                data.subs = new SubWClusterSettings[0];
            }

            if (data.pointSources == null)
            {
                data.pointSources = new PointSourcesSettings[0];
            }

            // SmartClusterSettings holds the ordinary clusters followed by every element of every
            // matrix, so QuickMapMatrix applies its exclusion list to matrix elements as well.
            result.settings.SmartClusterSettings = data.clusters.Concat(data.matrixes.SelectMany(matrix => matrix.matrixElements)).ToList();
            result.settings.SubWClusterSettings = data.subs.ToList();
            result.settings.PointSourcesSettings = data.pointSources.ToList();

            var matrixClusters =
                LineArrayEngine.CreateClustersMatrix(data.matrixes, resolution, pack);

            var clusters =
                LineArrayEngine.CreateClusters(data.clusters, resolution, pack);

            var subClusters =
                SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);

            var elems =
                LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

            Dictionary<string, LatitudeCluster> matrixesClState = matrixClusters.Any() ? matrixClusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> clState = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> subClState = subClusters.Any() ? subClusters : new Dictionary<string, LatitudeCluster>();

            Dictionary<string, LatitudeCluster> elemclState = elems.Any() ? elems : new Dictionary<string, LatitudeCluster>();

            result.clustersToCalculate.AddRange(clState.Values.ToList());
            result.clustersToCalculate.AddRange(subClState.Values.ToList());
            result.clustersToCalculate.AddRange(elemclState.Values);

            var processors = Environment.ProcessorCount;

            var filtersPrepare = AcousticEngine.UserFilterPrepare(result.clustersToCalculate, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, false);

            result.clusterFilters = filtersPrepare.Item1;
            result.clusterElementFilters = filtersPrepare.Item2;

            var matrixesList = new List<LatitudeCluster>();
            matrixesList.AddRange(matrixesClState.Values.ToList());

            int matrixIndex = 0;
            // Same positional pairing of matrix clusters with data.matrixes as in SplMatrix.
            matrixesList.ForEach(lcMatrix =>
            {
                var filtersPrepareMatrix = AcousticEngine.UserFilterPrepare(new List<LatitudeCluster>() { lcMatrix }, data.matrixes[matrixIndex].matrixElements.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, true);

                result.clusterFilters.AddRange(filtersPrepareMatrix.Item1);
                result.clusterElementFilters.AddRange(filtersPrepareMatrix.Item2);

                matrixIndex++;
            });

            // Matrix clusters are appended after the ordinary filter preparation and take the last
            // cluster indices.
            result.clustersToCalculate.AddRange(matrixesClState.Values.ToList());

            Log.Debug("Start Engine1");

            var engineWatch = Stopwatch.StartNew();
            if (result.clustersToCalculate.Any())
            {
                result.clustersToCalculate.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                var vertices = data.surfaces.SelectMany(srf => srf.points).ToList();

                var tasks = new List<List<Point3D>>();
                int step = Math.Min(processors, vertices.Count());
                var lppTasks = new Task<List<ClusterMap>>[step];
                var clusterMapWatch = Stopwatch.StartNew();
                var outsMaps = new List<ClusterMap>();

                result.surfacesClusterMap.lpoints = new float[vertices.Count(), 3];
                // The third dimension counts the matrix clusters as well.
                result.surfacesClusterMap.complex_values = new FloatComplex[vertices.Count(), (result.resolution * 10), result.clustersToCalculate.Count];
                int j = 0;
                for (int i = 0; i < step; i++)
                {
                    int chunkSize = 0;
                    int constChunkSize = vertices.Count() / step;
                    if (i == step - 1)
                    {
                        chunkSize = vertices.Count() - (constChunkSize * i);
                    }
                    else
                    {
                        chunkSize = constChunkSize;
                    }
                    tasks.Add(vertices.GetRange(j, chunkSize));

                    lppTasks[i] = AcousticEngine.CalcClusterMap(
                        tasks[i].ToArray(),
                        result.resolution,
                        result.clustersToCalculate.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[result.resolution],
                        result.settings,
                        result.filters,
                        result.clusterFilters.ToArray(),
                        result.clusterElementFilters.ToArray()
                    );

                    j += chunkSize;
                }

                var resultstasks = await Task.WhenAll(lppTasks);

                for (int i = 0; i < resultstasks.Count(); i++)
                {
                    var currentresults = resultstasks[i];
                    outsMaps.Add(currentresults[0]);
                }

                int count = 0;
                foreach (var m in outsMaps)
                {
                    for (int jj = 0; jj < m.lpoints.GetLength(0); jj++)
                    {
                        result.surfacesClusterMap.lpoints[count, 0] = m.lpoints[jj, 0];
                        result.surfacesClusterMap.lpoints[count, 1] = m.lpoints[jj, 1];
                        result.surfacesClusterMap.lpoints[count, 2] = m.lpoints[jj, 2];
                        for (int t = 0; t < m.complex_values.GetLength(1); t++)
                        {
                            for (int k = 0; k < m.complex_values.GetLength(2); k++)
                            {
                                result.surfacesClusterMap.complex_values[count, t, k] = m.complex_values[jj, t, k];
                            }
                        }
                        count++;
                    }
                }

                clusterMapWatch.Stop();
            }

            foreach (var lc in result.clustersToCalculate)
            {
                lc.state = ClusterState.Persisted;
            }

            engineWatch.Stop();
            Log.Debug($"Engine1 Finished in {engineWatch.ElapsedMilliseconds}");

            result.enables = new bool[result.clustersToCalculate.Count()];

            for (int enableResult = 0; enableResult < result.enables.Count(); enableResult++)
            {
                var cName = result.clustersToCalculate.ToArray()[enableResult].name;
                if (data.excluded.Contains(cName))
                {
                    result.enables[enableResult] = false;
                }
                else
                {
                    result.enables[enableResult] = true;
                }
            }

            // The DTO goes back with enables set; QuickMapMatrix treats an empty
            // clustersToCalculate as failure.
            return result;
        }
    }
}
