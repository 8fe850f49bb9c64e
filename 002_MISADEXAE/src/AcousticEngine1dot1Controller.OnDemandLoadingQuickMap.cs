/*
 * Handles a PUT request that computes sound levels at a list of points for the requested speaker
 * clusters, subwoofers and point sources. It first asks the provider to load each referenced
 * system, then builds cluster objects at one resolution from the session speaker pack and merges
 * them into a single list. After preparing user filters and EQs, it computes a cluster map once
 * and runs the total-map calculation once per weighting mode. Each mode's result is folded into
 * one list of points, one entry per point. Authorization failures become 401 and other exceptions
 * become 500.
 */
using MISADEX.AE.Types;
using MISADEX.AE.Types.Requests;
using MISADEX.SM;
using MISADEX.CR.CPL.SqLite;
using MISADEX.SM.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Web.Http;
using MISADEX.CR.CPL;
using Newtonsoft.Json.Linq;
using static MISADEX.CR.CPL.Utils;
using static MISADEX.SM.AcousticEngine;
using static MISADEX.SM.LineArrayEngine;
using static MISADEX.SM.SubWooferEngine;

using WeightingCurveMode = MISADEX.SM.AcousticEngine.WeightingCurveMode;

namespace MISADEX.AE
{
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// Does nothing when the settings or MechSet are null; otherwise, for each subwoofer
        /// configuration, loads only the systems listed in the first stack set
        /// (mech_subwstack_set1).
        /// </summary>
        private void LoadSubwooferOnDemandFromRequest(SubWClusterSettings subWClusterSettings)
        {
            if (subWClusterSettings?.MechSet != null)
            {
                foreach (var mechSet in subWClusterSettings.MechSet.mech_subwconf_set)
                {
                    // Load systems on-demand based on the indices in sub_ind
                    foreach (var index in mechSet.mech_subwstack_set1.sub_ind)
                    {
                        // sub_ind entries are one-based, so an index of 3 is passed to the
                        // provider as position 2.
                        var zeroBasedIndex = index - 1;
                        provider.LoadSystemOnDemandFromIndex(zeroBasedIndex, "speakers");
                    }
                }
            }
        }

        /// <summary>
        /// Each call covers one point source, so at most one model is loaded and the Distinct only
        /// removes repeats within this local list; a model shared by several point sources is
        /// requested once per source.
        /// </summary>
        private void LoadPointSourceOnDemandFromRequest(PointSourceSettings pointSource)
        {
            var systemsToLoad = new List<string>();

            // If pointSourceArray has settings, check if model is defined...
            if (pointSource != null)
            {
                if (!string.IsNullOrEmpty(pointSource.model))
                {
                    systemsToLoad.Add(pointSource.model);
                }
            }

            // Load systems on demand...
            if (systemsToLoad.Count > 0)
            {
                foreach (var system in systemsToLoad.Distinct())
                {
                    provider.LoadSystemOnDemand(system, "speakers");
                }
            }
        }

        private List<string> GetListOfSystemsInMemory()
        {
            return provider.GetSystemsInMemory();
        }

        /// <summary>
        /// Concatenates the model names from every "dal" resource group's database, so a name found
        /// in two groups appears twice; with no groups the result is an empty list.
        /// </summary>
        private List<string> GetListOfSystemsInDatabase()
        {
            var rGroups = DAL.GetResourceGroups("dal");
            var databaseSystems = new List<string>();
            foreach (var rGroup in rGroups)
            {
                var found = SqLiteManager.ReadAllModelNamesWithConn(rGroup.DbResourcePath);
                databaseSystems.AddRange(found);
            }

            return databaseSystems;
        }

        /// <summary>
        /// Matches when a loaded mecSys system's name equals the frame's model by exact,
        /// case-sensitive string comparison.
        /// </summary>
        private bool SystemExists(SpeakerFrameSettings x)
        {
            return Session.SpeakerPack.mecSys.Exists(system => system.name == x.model);
        }

        [Route("multi/quickmap")]
        [HttpPut]
        public async Task<HttpResponseMessage> PutMultiQuickmap(QuickMapRequestData data)
        {
            try
            {
                // A null points list throws here and is reported as a 500 by the general catch
                // below.
                Log.Info("[PUT] QuickMap 1.1 Points {0}", data.points.Count);

                // Loading runs before the clusters are built further down from the session speaker
                // pack; null collections are skipped here and replaced with empty arrays later.
                foreach (var smartCluster in data.clusters ?? Array.Empty<SmartClusterSettings>())
                {
                    LoadSystemsOnDemandFromRequest(smartCluster);
                }

                foreach (var subWSetting in data.subs ?? Array.Empty<SubWClusterSettings>())
                {
                    LoadSubwooferOnDemandFromRequest(subWSetting);
                }

                if (data.pointSources != null)
                {
                    foreach (PointSourcesSettings pointSourceSetting in data.pointSources)
                    {
                        foreach (var pointSource in pointSourceSetting.pointSourceArrayElements)
                        {
                            LoadPointSourceOnDemandFromRequest(pointSource);
                        }
                    }
                }

                // First calculate the ClusterMap
                var session = Session;

                var speakerPack = Session.SpeakerPack;
                // The request's acoustic settings decide the resolution; the session value is used
                // when the converter returns null.
                int resolution = AcousticSettingsConverter(data.acousticSettings)?.Resolution ?? Session.AcousticSettings.Resolution;

                var multiFilters = new List<UserEqClusterFilter>();
                var multiEQs = new List<UserEqElementFilter>();

                // Null collections become empty arrays so the Create calls and the ToList calls
                // passed to UserFilterPrepare get a collection rather than null.
                if (data.clusters == null)
                {
                    data.clusters = Array.Empty<SmartClusterSettings>();
                }

                if (data.subs == null)
                {
                    data.subs = Array.Empty<SubWClusterSettings>();
                }

                if (data.pointSources == null)
                {
                    data.pointSources = Array.Empty<PointSourcesSettings>();
                }

                var clusters = CreateClusters(data.clusters, resolution, speakerPack);
                var subWs = CreateSubWArray(data.subs, resolution, speakerPack);
                var pointSources = CreatePointSources(data.pointSources, resolution, speakerPack);

                // Cluster
                var safeClusters = clusters.Any() ? clusters : new Dictionary<string, LatitudeCluster>();

                // SubWoofer
                var safeSubWs = subWs.Any() ? subWs : new Dictionary<string, LatitudeCluster>();

                // PointSources
                var safePointSources = pointSources.Any() ? pointSources : new Dictionary<string, LatitudeCluster>();

                // Merge all Clusters into 1 list of Cluster(s)
                var latitudeClusters = new List<LatitudeCluster>();

                // Clusters are merged in a fixed order: line-array clusters, then subwoofers, then
                // point sources; the dictionary keys are dropped.
                latitudeClusters.AddRange(safeClusters.Values);
                latitudeClusters.AddRange(safeSubWs.Values);
                latitudeClusters.AddRange(safePointSources.Values);


                // The returned tuple carries the cluster filters in Item1 and the element EQs in
                // Item2, both passed on to the map calculations.
                var userFilterPrep = AcousticEngine.UserFilterPrepare(
                    latitudeClusters,
                    data.clusters.ToList(),
                    data.subs.ToList(),
                    data.pointSources.ToList(),
                    speakerPack,
                    resolution,
                    false
                );

                multiFilters = userFilterPrep.Item1;
                multiEQs = userFilterPrep.Item2;

                // This check runs after UserFilterPrepare, so filters are prepared even when
                // nothing was built; a request with no usable clusters then gets 404.
                if (!latitudeClusters.Any())
                {
                    return JsonToHttpResponseFormatter("Selected Cluster does not exist", HttpStatusCode.NotFound);
                }

                List<MultiWeightedPoint3DdB> db = new List<MultiWeightedPoint3DdB>();

                latitudeClusters.ForEach(x =>
                {
                    // Every cluster name must be a key in clustersFiltersMapping; a missing name
                    // throws and ends as a 500 response.
                    x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name];
                });

                var dummyFilter = data.filters ?? AcousticEngine.DummyFilterHelper;
                var acousticSettings = AcousticSettingsConverter(data.acousticSettings) ?? session.AcousticSettings;
                // The watch is stopped right after the cluster map, and the later Stop leaves an
                // already stopped watch unchanged, so the logged duration covers only
                // CalcClusterMap.
                var sw = Stopwatch.StartNew();

                var clusterMap2 = await AcousticEngine.CalcClusterMap(
                    data.points.ToArray(),
                    resolution,
                    latitudeClusters.ToArray(),
                    Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                    acousticSettings,
                    dummyFilter,
                    multiFilters.ToArray(),
                    multiEQs.ToArray()
                );

                sw.Stop();

                // Generate a new total map for each weighting curve
                var clusterVisibility = new bool[1] { true };

                // Get Weighting Settings
                var weightingData = data.weightingDatas == null ? Array.Empty<AcousticEngine.WeightingData>() : data.weightingDatas.Select(x => new AcousticEngine.WeightingData
                {
                    dB = x.dB,
                    Frequency = x.frequency
                }).ToArray();

                // Unlike weightingDatas, signalShape is not null-checked; a missing signal shape
                // throws and returns 500.
                var signalShapeData = data.signalShape.Select(x => new AcousticEngine.SignalShape
                {
                    dB = x.dB,
                    Frequency = x.frequency
                }).ToArray();

                // Seven built-in modes always run; Custom is added only when custom weighting
                // points were sent, giving eight calculations.
                var weightValues = new List<WeightingCurveMode>() {
                    WeightingCurveMode.SPL,
                    WeightingCurveMode.DirectSound,
                    WeightingCurveMode.A,
                    WeightingCurveMode.B,
                    WeightingCurveMode.C,
                    WeightingCurveMode.D,
                    WeightingCurveMode.M
                };

                if (weightingData.Count() != 0) weightValues.Add(WeightingCurveMode.Custom);

                db = new List<MultiWeightedPoint3DdB>();
                foreach (var wMode in weightValues)
                {
                    var weightedPoints = await AcousticEngine.CalcTotMapRealSPL2020(
                        clusterMap2.ToArray(),
                        latitudeClusters.ToArray(),
                        clusterVisibility,
                        resolution,
                        Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                        acousticSettings,
                        dummyFilter,
                        signalShapeData,
                        wMode,
                        weightingData,
                        (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode,
                        data.inputLevel,
                        (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode,
                        multiFilters.ToArray(),
                        multiEQs.ToArray()
                    );

                    // The first mode, SPL, seeds the list and puts its values in the SPL field.
                    // Each later mode stores its values in that point's weightedSPL dictionary
                    // under the mode's name, for example "DirectSound". Points are matched by
                    // position, so each run must return the same number of points in the same
                    // order.
                    if (db.Count == 0)
                        db.AddRange(weightedPoints.Select(point =>
                            new MultiWeightedPoint3DdB
                            {
                                SPL = point.weightedSPL,
                                idx = point.idx,
                                x = point.x,
                                y = point.y,
                                z = point.z
                            }));
                    else
                        db = new List<MultiWeightedPoint3DdB>(db.Select(point =>
                        {
                            // IndexOf scans the list for every point, so merging one mode costs
                            // time quadratic in the point count.
                            var index = db.IndexOf(point);
                            point.weightedSPL[wMode.ToString()] = weightedPoints[index].weightedSPL;
                            return point;
                        }));
                }

                sw.Stop();
                // The response body holds one merged entry per point, with every weighting mode
                // attached.
                this.Log.Info("[PUT] QuickMap 1.1 DONE in {0} ms ", sw.ElapsedMilliseconds);
                return JsonToHttpResponseFormatter(db, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error(e);
                // Authorization failures return 401 with an empty body.
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                // Other exceptions are logged at Info level and answered with a bare 500, with no
                // detail sent to the caller.
                this.Log.Info("[PUT] QuickMap ERROR {0}", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
    }
}
