/*
 * Serves the v1.1 auto-shade and signal-scaling endpoints plus two listing endpoints, turning
 * request DTOs into engine inputs and engine results back into JSON responses. Each computing
 * endpoint first loads the speaker, subwoofer or point-source models named in its request through
 * the on-demand loaders. It then builds engine clusters from the shared session speaker pack and
 * its per-resolution coordinate-system table. Auto-shade writes computed per-element gains back
 * into the request's own cluster and returns that cluster. The scaling endpoints merge all cluster
 * kinds into one list, attach user EQ filters and a filter index to each cluster, and return
 * headroom data. Every endpoint maps UnauthorizedAccessException to 401 and any other exception to
 * 500 with an empty body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using MISADEX.AE.Types.Requests;
using MISADEX.AE.Types.Responses;
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Types;
using MISADEX.SM.Types.Dtos;
using NLog;

namespace MISADEX.AE
{
    /// <summary>
    /// Acoustic engine for v1.1.
    /// </summary>
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// Gets calculated Autoshade filters.
        /// </summary>
        /// <returns>Member object.</returns>
        [Route("auto-shade")]
        [ResponseType(typeof(AutoShadeResponseData))]
        [HttpPut]
        [BearerTokenFilter]
        public HttpResponseMessage Autoshade(AutoShadeRequestData parameters)
        {
            try
            {
                Log.Info("[PUT] Auto Shade 1.1");
                // Only the models in the request's single cluster are loaded, and this happens
                // before Session.SpeakerPack is read on the next line.
                LoadSystemsOnDemandFromRequest(parameters.cluster);
                var speakerPack = Session.SpeakerPack;
                var segm = new Segment[parameters.sections.Count()];
                var cluster = parameters.cluster;

                // Builds one Segment per section in request order; a section with no segments
                // aborts the whole request with 400 before any engine work starts.
                for (var i=0; i<parameters.sections.Count(); i++)
                {
                    var section = parameters.sections[i];
                    segm[i] = new Segment();
                    if (section.segments.Count > 0)
                    {
                        // The layout is [segment, axis, endpoint]: axis 0..2 is x, y, z and
                        // endpoint 0/1 is the segment's first or second point. For a segment from
                        // (1,2,3) to (4,5,6), segm[j,*,0] holds 1,2,3 and segm[j,*,1] holds 4,5,6.
                        // Only points[0] and points[1] are read, so each segment needs at least
                        // two points.
                        segm[i].segm = new double[section.segments.Count, 3, 2];
                        for (var j=0; j<section.segments.Count; j++)
                        {
                            segm[i].segm[j,0,0] = section.segments[j].points[0].x;
                            segm[i].segm[j,1,0] = section.segments[j].points[0].y;
                            segm[i].segm[j,2,0] = section.segments[j].points[0].z;
                            segm[i].segm[j,0,1] = section.segments[j].points[1].x;
                            segm[i].segm[j,1,1] = section.segments[j].points[1].y;
                            segm[i].segm[j,2,1] = section.segments[j].points[1].z;
                        }
                    }
                    else
                    {
                        return Utils.JsonToHttpResponseFormatter<string>("Section without segments", HttpStatusCode.BadRequest);
                    }
                }

                // This check comes before the next line reads resolution from these settings; a
                // missing block yields 400 instead of a null dereference.
                if (parameters.acousticSettings == null)
                {
                    return Utils.JsonToHttpResponseFormatter<string>("Missing acoustic settings", HttpStatusCode.BadRequest);
                }

                var resolution = parameters.acousticSettings.resolution;
                // Holds one audience mode per section, index-aligned with segm so the engine pairs
                // the two by position.
                var audModes = new short[parameters.sections.Count()];

                var counter = 0;
                foreach (var section in parameters.sections)
                {
                    audModes[counter] = (short)section.audienceMode;
                    counter++;
                }

                // Takes the channel indices of every line-array element except the first, in
                // element order.
                var plotChannels = cluster.lineArrayElements
                    .Skip(1)
                    .Select(x => x.channelInd)
                    .ToArray();

                // Converts the request cluster into the two values that CreateCluster takes as its
                // last two arguments.
                var settings = LatitudeDataProvider.SettingsConverter(
                    cluster,
                    Session.SpeakerPack.bars,
                    Session.SpeakerPack.mecSys);

                var lca = LineArrayEngine.CreateCluster(
                    "my-cluster",
                    Session.SpeakerPack.bars.ToArray(),
                    Session.SpeakerPack.boxes.ToArray(),
                    settings.Item1,
                    settings.Item2);

                // The resolution helper runs under the speaker pack's locker, so it is serialized
                // with any other code that locks the same object. The table entry at
                // csysArrayPtrOnResolution[(int)resolution] for that same resolution is then
                // passed to AutoShade.
                lock (speakerPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(cluster, null, speakerPack, resolution);
                }

                // This value cannot be null here, because a null settings block already returned
                // 400 above.
                var acousticSettings = AcousticSettingsConverter(parameters.acousticSettings);

                // Item1 of the result is returned as plot data, Item2 supplies one factor per
                // element that is converted to dB below, and Item3 becomes the response error
                // code. The mode value goes through ushort before the enum cast.
                var res = MultiChannelFilteringSectionEngine.AutoShade(
                    lca,
                    (byte)cluster.mode,
                    Session.SpeakerPack.csysArrayPtrOnResolution[(int)resolution],
                    plotChannels,
                    acousticSettings,
                    resolution,
                    segm,
                    parameters.pointResolution,
                    audModes,
                    parameters.metricSet,
                    parameters.separationDistance,
                    parameters.targetSplDelta,
                    parameters.firstDistance,
                    parameters.maxAttenuation,
                    parameters.maxAttenuationElementNum,
                    parameters.attenuationRange,
                    parameters.exponentStepNumber,
                    (MultiChannelFilteringSectionEngine.AutoShadeMode)(ushort)parameters.mode);

                // Only elements whose model matches a name in mecSys receive a gain, and they
                // consume Item2 in order; other elements keep their gain. Each factor f becomes
                // 20·log10(f) dB, so 0.5 gives about -6.02 dB and 1 gives 0 dB; a factor of 0
                // gives negative infinity.
                counter = 0;
                cluster.lineArrayElements
                    .Where(x => Session.SpeakerPack.mecSys.Exists(system => system.name == x.model))
                    .ToList()
                    .ForEach(element =>
                    {
                        element.gain = 20.0 * Math.Log10(res.Item2[counter++]);
                    });

                // Rebuilds mainBarCoordinate as six values: the first five are copied from the
                // current array and the sixth is forced to 0. The source array therefore needs at
                // least five entries.
                var coordArr = new double[6];
                for (var i = 0; i < 5; i++)
                {
                    coordArr[i] = cluster.mainBarCoordinate[i];
                }

                coordArr[5] = 0;
                cluster.mainBarCoordinate = coordArr;

                // The response carries the same cluster object that came in, now holding the new
                // gains and the rebuilt coordinate.
                return Utils.JsonToHttpResponseFormatter(new AutoShadeResponseData
                {
                    cluster = cluster,
                    plotData = res.Item1,
                    errorCode = res.Item3
                }, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                // Responds 401 with an empty body; the exception is only logged.
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[PUT] Auto Shade {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Calculates ScalingSignal.
        /// </summary>
        /// <returns>Response object</returns>
        [Route("scaling-signal")]
        [ResponseType(typeof(ScalingSignalResponseData))]
        [HttpPut]
        [BearerTokenFilter]
        public HttpResponseMessage ScalingSignal(ScalingSignalRequestData data)
        {
            try
            {
                Log.Info("[PUT] ScalingSignal 1.1");

                // Each collection is optional: a null one skips loading here and is replaced by an
                // empty array further down.
                if (data.clusters != null)
                {
                    foreach (var cluster in data.clusters)
                    {
                        LoadSystemsOnDemandFromRequest(cluster);
                    }
                }

                if (data.subs != null)
                {
                    foreach (var currentSub in data.subs)
                    {
                        LoadSubwooferOnDemandFromRequest(currentSub);
                    }
                }

                if (data.pointSources != null)
                {
                    foreach (var pointSource in data.pointSources)
                    {
                        // Point sources are loaded per element, not per point source.
                        foreach (var pointSourceElement in pointSource.pointSourceArrayElements)
                        {
                            LoadPointSourceOnDemandFromRequest(pointSourceElement);
                        }
                    }
                }

                var clusterFilters = new List<UserEqClusterFilter>();
                var clusterElementFilters = new List<UserEqElementFilter>();

                var session = Session;
                // Missing filters fall back to AcousticEngine.DummyFilterHelper. Missing acoustic
                // settings fall back to the session's settings, because AcousticSettingsConverter
                // returns null for null input.
                var filters = data.filters ?? AcousticEngine.DummyFilterHelper;
                var settings = AcousticSettingsConverter(data.acousticSettings) ?? session.AcousticSettings;

                // This one resolution drives cluster creation, filter preparation and the
                // coordinate-table lookup, so all three agree.
                var resolution = settings.Resolution;

                var pack = Session.SpeakerPack;

                // Timing is logged only on the successful path; the 406 and error exits skip the
                // debug log.
                var sw = Stopwatch.StartNew();

                // The null collections become empty arrays so that the Create calls and the ToList
                // calls below never receive null.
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
                // Create clusters
                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);
                var subWClusters = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);
                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

                // Each group contributes its dictionary's values, or nothing when empty. The
                // combined order is line arrays, then subwoofers, then point sources, and that
                // order is kept in the array passed to the engine.
                Dictionary<string, LatitudeCluster> result1;

                if (clusters.Any())
                {
                    result1 = clusters;
                }
                else
                {
                    result1 = new Dictionary<string, LatitudeCluster>();
                }
                Dictionary<string, LatitudeCluster> result2;

                if (subWClusters.Any())
                {
                    result2 = subWClusters;
                }
                else
                {
                    result2 = new Dictionary<string, LatitudeCluster>();
                }
                Dictionary<string, LatitudeCluster> result3;

                if (pointSources.Any())
                {
                    result3 = pointSources;
                }
                else
                {
                    result3 = new Dictionary<string, LatitudeCluster>();
                }
                var allClusterList = new List<LatitudeCluster>();
                allClusterList.AddRange(result1.Values);
                allClusterList.AddRange(result2.Values);
                allClusterList.AddRange(result3.Values);

                // Builds the cluster-level and element-level user EQ filter lists from the engine
                // clusters and from the request settings of all three kinds.
                var (item1, item2) = AcousticEngine.UserFilterPrepare(
                    allClusterList, data.clusters.ToList(),
                    data.subs.ToList(),
                    data.pointSources.ToList(),
                    pack, resolution);

                clusterFilters = item1;
                clusterElementFilters = item2;

                // When the combined list is empty, the method returns 406 with a message instead
                // of calling the engine.
                if (allClusterList.Any())
                {
                    // Copies the requested signal shape point by point into the engine type; a
                    // null signalShape makes Select throw, which ends in the 500 branch.
                    var signalShape = data.signalShape.Select(x => new AcousticEngine.SignalShape {
                        dB = x.dB,
                        Frequency = x.frequency
                    }).ToArray();

                    // Assign multi-filter indices
                    allClusterList.ForEach(x =>
                    {
                        // Looks up each cluster by name in clustersFiltersMapping and narrows the
                        // value to ushort, so the request has to map every created cluster name.
                        x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name];
                    });

                    // The input-level and visualization modes are cast directly from the request
                    // values to the engine enums.
                    var res = AcousticEngine.ScalingSignal(resolution, allClusterList.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                        settings, filters, signalShape, (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode, data.inputLevel,
                        (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode, clusterFilters.ToArray(), clusterElementFilters.ToArray());

                    // Copies the engine result field by field; nothing is recomputed here.
                    var response = new ScalingSignalResponseData
                    {
                        inputLevelDbu = res.inputLevelDbu,
                        headroomsDb = res.headroomsDb,
                        headroomsWhos = res.headroomsWhos,
                        sweepModeAddDb = res.sweepModeAddDb,
                        weightingSignalDb = res.weightingSignalDb,
                        errorCode = res.errorCode
                    };
                    sw.Stop();
                    Log.Debug("[PUT] ScalingSignal in {0} ms ", sw.ElapsedMilliseconds);

                    return Utils.JsonToHttpResponseFormatter(response, HttpStatusCode.OK);
                }
                return Utils.JsonToHttpResponseFormatter("clusters not found", HttpStatusCode.NotAcceptable);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception exception)
            {
                Log.Error("[PUT] ScalingSignal 1.1 ERROR {0} ", exception.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Calculates ScalingSignal.
        /// </summary>
        /// <returns>Response object</returns>
        [Route("scaling-signal-matrix")]
        [ResponseType(typeof(ScalingSignalResponseData))]
        [HttpPut]
        [BearerTokenFilter]
        public HttpResponseMessage ScalingSignalMatrix(ScalingSignalMatrixRequestData data)
        {
            try
            {
                Log.Info("[PUT] ScalingSignalMatrix 1.1");

                // Each matrix's elements are cluster settings and are loaded the same way as
                // ordinary clusters.
                if (data.matrixes != null)
                {
                    foreach (var matrix in data.matrixes)
                    {
                        foreach (var cluster in matrix.matrixElements)
                        {
                            LoadSystemsOnDemandFromRequest(cluster);
                        }
                    }
                }

                if (data.clusters != null)
                {
                    foreach (var cluster in data.clusters)
                    {
                        LoadSystemsOnDemandFromRequest(cluster);
                    }
                }

                if (data.subs != null)
                {
                    foreach (var cluster in data.subs)
                    {
                        LoadSubwooferOnDemandFromRequest(cluster);
                    }
                }

                if (data.pointSources != null)
                {
                    foreach (var pointSource in data.pointSources)
                    {
                        foreach (var pointSourceElement in pointSource.pointSourceArrayElements)
                        {
                            LoadPointSourceOnDemandFromRequest(pointSourceElement);
                        }
                    }
                }

                var clusterFilters = new List<UserEqClusterFilter>();
                var clusterElementFilters = new List<UserEqElementFilter>();

                var session = Session;
                var filters = data.filters ?? AcousticEngine.DummyFilterHelper;
                var settings = AcousticSettingsConverter(data.acousticSettings) ?? session.AcousticSettings;

                var resolution = settings.Resolution;

                var pack = Session.SpeakerPack;

                var sw = Stopwatch.StartNew();

                // Applies the same null-to-empty normalization as ScalingSignal, with matrixes
                // added.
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
                // Matrix clusters are created through their own engine call, separately from
                // ordinary clusters.
                var matrixClusters = LineArrayEngine.CreateClustersMatrix(data.matrixes, resolution, pack);
                var clusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);
                var subWClusters = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);
                var pointSources = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);

                Dictionary<string, LatitudeCluster> result1;

                if (matrixClusters.Any())
                {
                    result1 = matrixClusters;
                }
                else
                {
                    result1 = new Dictionary<string, LatitudeCluster>();
                }
                Dictionary<string, LatitudeCluster> result2;

                if (clusters.Any())
                {
                    result2 = clusters;
                }
                else
                {
                    result2 = new Dictionary<string, LatitudeCluster>();
                }
                Dictionary<string, LatitudeCluster> result3;

                if (subWClusters.Any())
                {
                    result3 = subWClusters;
                }
                else
                {
                    result3 = new Dictionary<string, LatitudeCluster>();
                }
                Dictionary<string, LatitudeCluster> result4;

                if (pointSources.Any())
                {
                    result4 = pointSources;
                }
                else
                {
                    result4 = new Dictionary<string, LatitudeCluster>();
                }
                // Matrix clusters are held back here, so the shared filter preparation below sees
                // only ordinary clusters, subwoofers and point sources.
                var allClusterList = new List<LatitudeCluster>();
                allClusterList.AddRange(result2.Values);
                allClusterList.AddRange(result3.Values);
                allClusterList.AddRange(result4.Values);

                var (item1, item2) = AcousticEngine.UserFilterPrepare(
                    allClusterList, data.clusters.ToList(),
                    data.subs.ToList(),
                    data.pointSources.ToList(),
                    pack, resolution);

                clusterFilters = item1;
                clusterElementFilters = item2;

                var matrixClustersList = new List<LatitudeCluster>();
                matrixClustersList.AddRange(matrixClusters.Values.ToList());
                var matrixIndex = 0;
                // Each matrix cluster gets its own filter preparation with the extra true flag.
                // The n-th matrix cluster is paired with the n-th request matrix through
                // matrixIndex, and its filters are appended to the shared lists.
                matrixClustersList.ForEach(
                    lcMatrix =>
                {
                    var filterPtrMapping = AcousticEngine.UserFilterPrepare(
                        new List<LatitudeCluster>{lcMatrix}, data.matrixes[matrixIndex].matrixElements.ToList(),
                        data.subs.ToList(),
                        data.pointSources.ToList(),
                        pack, resolution, true);

                    clusterFilters.AddRange(filterPtrMapping.Item1);
                    clusterElementFilters.AddRange(filterPtrMapping.Item2);
                    matrixIndex++;
                });
                // Matrix clusters join the list only now, after all filters are prepared, and they
                // go last. From here they take part in the name mapping and the engine call like
                // every other cluster.
                allClusterList.AddRange(result1.Values.ToList());

                // Returns 406 only when no cluster of any kind, matrix included, was created.
                if (allClusterList.Any())
                {
                    var signalShape = data.signalShape.Select(x => new AcousticEngine.SignalShape {
                        dB = x.dB,
                        Frequency = x.frequency
                    }).ToArray();

                    // Assign multi-filter indices
                    allClusterList.ForEach(x =>
                    {
                        x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name];
                    });

                    var res = AcousticEngine.ScalingSignal(resolution, allClusterList.ToArray(),
                        Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                        settings, filters, signalShape, (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode, data.inputLevel,
                        (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode, clusterFilters.ToArray(), clusterElementFilters.ToArray());

                    var response = new ScalingSignalResponseData
                    {
                        inputLevelDbu = res.inputLevelDbu,
                        headroomsDb = res.headroomsDb,
                        headroomsWhos = res.headroomsWhos,
                        sweepModeAddDb = res.sweepModeAddDb,
                        weightingSignalDb = res.weightingSignalDb,
                        errorCode = res.errorCode
                    };
                    sw.Stop();
                    Log.Debug("[PUT] ScalingSignalMatrix in {0} ms ", sw.ElapsedMilliseconds);

                    return Utils.JsonToHttpResponseFormatter(response, HttpStatusCode.OK);
                }
                return Utils.JsonToHttpResponseFormatter("clusters not found", HttpStatusCode.NotAcceptable);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception exception)
            {
                Log.Error("[PUT] ScalingSignalMatrix 1.1 ERROR {0} ", exception.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Converts AcousticSettings.
        /// </summary>
        /// <returns>Converts AcousticSettings</returns>
        private AcousticSettings AcousticSettingsConverter(NewAcousticSettings settings)
        {
            // Null in gives null out, which lets callers fall back with ??. When settings is not
            // null, ambientSettings must be set, because three fields are read from it.
            if (settings == null) return null;

            return new AcousticSettings
            {
                Temperature = settings.ambientSettings.temperature,
                FTrans = settings.transitionFrequency,
                AirAbsorption = settings.airAbsorption,
                Humidity = settings.ambientSettings.humidity,
                Pressure = settings.ambientSettings.pressure,
                Resolution = settings.resolution,
                TransWidth = settings.transitionWidth,
                Visband = settings.visualizationBand
            };
        }

        /// <summary>
        /// Converts AutosplayEnvironmentSettings.
        /// </summary>
        /// <returns>Converts AutosplayEnvironmentSettings</returns>
        private AutosplayEnvironmentSettings AutosplayEnvironmentSettingsConverter(NewAutosplayEnvironmentSettings settings)
        {
            if (settings == null) return null;

            // Copies the three thresholds one to one into the engine's field names.
            return new AutosplayEnvironmentSettings
            {
                distanceDiffirenceThreshold = settings.distanceDifferenceThreshold,
                heightDifferenceThreshold = settings.heightDifferenceThreshold,
                mainFrameStep = settings.mainFrameStep
            };
        }

        /// <summary>
        /// Returns the systems in memory.
        /// </summary>
        /// <returns>Json object.</returns>
        [Route("systems-in-memory")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        public HttpResponseMessage GetSystemsInMemory()
        {
            try
            {
                Log.Info("[GET] GetSystemsInMemory");
                // Serializes whatever GetListOfSystemsInMemory returns with status 200.
                return Utils.JsonToHttpResponseFormatter(GetListOfSystemsInMemory(), HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[GET] GetSystemsInMemory {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Returns the systems available in the database.
        /// </summary>
        /// <returns>Json object.</returns>
        [Route("systems-in-database")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        public HttpResponseMessage GetSystemsInDatabase()
        {
            try
            {
                Log.Info("[GET] GetSystemsInDatabase");
                // Serializes whatever GetListOfSystemsInDatabase returns with status 200.
                return Utils.JsonToHttpResponseFormatter(GetListOfSystemsInDatabase(), HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[GET] GetSystemsInDatabase {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Ensures required systems are loaded in memory via provider.LoadSystemOnDemand (for v1.1 request DTOs).
        /// </summary>
        /// <param name="cluster">The smart cluster settings from the request.</param>
        private void LoadSystemsOnDemandFromRequest(SmartClusterSettings cluster)
        {
            // Collects every element's model name; a null cluster, null element list or empty
            // element list leaves this empty and loads nothing.
            var modelsToLoad = new List<string>();
            if (cluster?.lineArrayElements != null && cluster.lineArrayElements.Count > 0)
            {
                foreach (var element in cluster.lineArrayElements)
                {
                    modelsToLoad.Add(element.model);
                }
            }
            if (modelsToLoad.Count > 0)
            {
                // Distinct loads a model that repeats across elements only once per call, always
                // under the "speakers" category; a later request calls the loader again.
                foreach (var modelName in modelsToLoad.Distinct())
                {
                    provider.LoadSystemOnDemand(modelName, "speakers");
                }
            }
        }
    }
}
