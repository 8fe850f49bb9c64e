/*
 * Serves an HTTP API for line-array clusters kept in the caller's session. Each action resolves
 * the session through the SessionProvider using the request token. Create and update first load
 * the speaker models named in the settings and convert the settings against the session's
 * SpeakerPack. They then run LineArrayEngine and store the result, keeping smartClustersSettings
 * and clusters keyed by the same name. The csys-resolution adjustment runs under the SpeakerPack's
 * lock. Deletes also remove per-cluster folders under the temp 'latitude' folder when
 * IsInsideFolder accepts the path, and every action maps UnauthorizedAccessException to 401 and
 * any other exception to 500.
 */
using MISADEX.CR.CPL;
using MISADEX.SM;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE
{
    /// <summary>
    /// LineArray cluster api
    /// </summary>
    [RoutePrefix("api/v1/line-array")]
    public class LineArrayController : ControllerBase
    {

        /// <summary>
        /// Fetched from the IoC container once per controller instance; it both resolves sessions
        /// and loads speaker systems on demand.
        /// </summary>
        private SessionProvider provider;

        LatitudeSession Session
        {
            get
            {
                // Resolved anew on every access, so each use of Session in an action calls
                // GetSession again with the token from the base class; an
                // UnauthorizedAccessException thrown here reaches the action's catch and becomes
                // 401.
                return provider.GetSession(Token);
            }
        }

        public LineArrayController() : base()
        {
            provider = IoC.Get<SessionProvider>(null);
        }

        #region Smart Method

        /// <summary>
        /// Create and insert new smart cluster into actual context.
        /// </summary>
        /// <param name="settings"></param>
        /// cluster name ignored and user as resource name.
        [Route("{clusterName}"), ResponseType(typeof(SmartClusterSettings))]
        [HttpPost, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage CreateLineArray(SmartClusterSettings settings, string clusterName)
        {
            // The engine builds the cluster before the name is checked, so a name already present
            // still costs an engine run before the 403 reply. The name must be absent from both
            // clusters and smartClustersSettings, which keeps the two dictionaries keyed alike.
            try
            {
                Log.Info("[POST] CreateCluster Smart {0} ", clusterName);

                // load systems if not loaded already.
                this.LoadSystemsOnDemandFromRequest(settings);


                // use resolution to adjust latitude csys
                int resolution = Session.AcousticSettings.Resolution;
                // Kept in a local so the lock and the csys helper below use one pack instance even
                // though Session is re-resolved on each access.
                SpeakerPack speakerPack = Session.SpeakerPack;

                // convert smart cluster settings into mech electr settings to pass to engine
                var convertedObj = LatitudeDataProvider.SettingsConverter(settings, Session.SpeakerPack.bars, Session.SpeakerPack.mecSys);

                // run engine creating cluster.
                LatitudeCluster newCluster = LineArrayEngine.CreateCluster(clusterName, Session.SpeakerPack.bars.ToArray(), Session.SpeakerPack.boxes.ToArray(), convertedObj.Item1, convertedObj.Item2);

                // add to context
                if (!Session.clusters.ContainsKey(clusterName) && !Session.smartClustersSettings.ContainsKey(clusterName))
                {
                    // The lock serializes the csys resolution adjustment against other requests
                    // using the same SpeakerPack; line-array settings go in the first argument
                    // slot and the subwoofer slot is null.
                    lock (speakerPack.locker)
                        LatitudeDataProvider.CsysResolutionHelper(settings, null, speakerPack, resolution);

                    // add it to context
                    Session.smartClustersSettings.Add(clusterName, settings);
                    Session.clusters.Add(clusterName, newCluster);
                    // Newly stored clusters start in state NEW, the same state UpdateLineArray
                    // gives a replacement.
                    Session.clusters[clusterName].state = ClusterState.NEW;
                }
                else
                {
                    // Reached when the name exists in either dictionary; nothing in the session
                    // has been changed at this point.
                    return Utils.JsonToHttpResponseFormatter(string.Format("Cluster {0} already exist. Use PUT instead or retray with another cluesterName", clusterName), HttpStatusCode.Forbidden);
                }

                return Utils.JsonToHttpResponseFormatter(newCluster, HttpStatusCode.OK);
            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                // Catches UnauthorizedAccessException from any step, including the session lookup,
                // and answers with an empty 401.
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[POST] CreateCluster {0} ERROR {1}", clusterName, ex.ToString());
                // Any other failure, for example in conversion or in the engine, is logged with
                // its stack trace and answered with an empty 500.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // createSmartArray


        /// <summary>
        /// Calculates summary and a 3d representation of LineArray
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [Route("calcArrayGeometries"),
        ResponseType(typeof(List<ElementGeometry>)),
        HttpPut, BearerTokenFilter]
        public HttpResponseMessage CalcLineArrayGeometries(SmartClusterSettings settings)
        {
            // Computes geometry without reading or writing the session's cluster dictionaries;
            // only the SpeakerPack catalogues are used, so stored clusters are unaffected.
            try
            {
                Log.Info("[PUT] CalcArrayGeometriesSmart ");

                // load systems if not loaded already.
                this.LoadSystemsOnDemandFromRequest(settings);

                #region Timer
                System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
                #endregion


                // convert smart cluster settings into mech electr settings to pass to engine
                var convertedObj = LatitudeDataProvider.SettingsConverter(settings, Session.SpeakerPack.bars, Session.SpeakerPack.mecSys);


                // Only Item1 of the converted pair is passed to the geometry calculation; Item2 is
                // not used here.
                ArrayGeometry arrayGeometry = LineArrayEngine.CalcArrayGeometries(Session.SpeakerPack.bars.ToArray(), Session.SpeakerPack.boxes.ToArray(), convertedObj.Item1);

                List<ElementGeometry> elementGeometries = new List<ElementGeometry>();

                // One ElementGeometry is emitted per row of whos, and the same row index i is used
                // to read its coordinates from Y_Z_ang.
                for (int i = 0; i < arrayGeometry.whos.GetLength(0); i++)
                {

                    string name = string.Empty;
                    var row = new ElementGeometry();

                    // Column 0 selects the catalogue (0 for bars, 1 for mecSys) and column 1 is a
                    // one-based index into it, so a row {1, 3} names mecSys[2]; any other column-0
                    // value leaves the model name empty.
                    if (arrayGeometry.whos[i, 0] == 0)
                    {
                        name = Session.SpeakerPack.bars[arrayGeometry.whos[i, 1] - 1].name;
                    }
                    else if (arrayGeometry.whos[i, 0] == 1)
                    {
                        name = Session.SpeakerPack.mecSys[arrayGeometry.whos[i, 1] - 1].name;
                    }

                    row.model = name;
                    // Columns 0 to 4 of Y_Z_ang map in order to y, z, vertical angle, and the
                    // pivot offsets to the next element in Y and Z.
                    row.y = arrayGeometry.Y_Z_ang[i, 0];
                    row.z = arrayGeometry.Y_Z_ang[i, 1];
                    row.verticalAngle = arrayGeometry.Y_Z_ang[i, 2];
                    row.pivotToNextY = arrayGeometry.Y_Z_ang[i, 3];
                    row.pivotToNextZ = arrayGeometry.Y_Z_ang[i, 4];

                    elementGeometries.Add(row);
                }

                stopwatch.Stop();
                // The elapsed time covers conversion, the engine call and row mapping, but not the
                // on-demand system loading done before the stopwatch started.
                Log.Debug("[PUT] CalcArrayGeometriesSmart in {0} ms", stopwatch.ElapsedMilliseconds);

                // array and other control outputs
                return Utils.JsonToHttpResponseFormatter(elementGeometries, HttpStatusCode.OK);

            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[PUT] CalcArrayGeometriesSmart ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }



        } //calculateGeometries


        /// <summary>
        /// Update smart settings 
        /// </summary>
        /// <param name="settings"></param>
        /// cluster name ignored and user as resource name.
        [Route("{clusterName}"), ResponseType(typeof(LatitudeCluster))]
        [HttpPut, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage UpdateLineArray(SmartClusterSettings settings, string clusterName)
        {
            // Mirrors CreateLineArray but requires the name to be present in both dictionaries;
            // the engine again runs before that check, and a missing name returns 406 with the
            // session unchanged.
            try
            {
                Log.Info("[PUT] UpdateCluster Smart {0} ", clusterName);

                // load systems if not loaded already.
                this.LoadSystemsOnDemandFromRequest(settings);

                SpeakerPack speakerPack = Session.SpeakerPack;
                // use resolution to adjust latitude csys
                int resolution = Session.AcousticSettings.Resolution;

                // convert smart cluster settings into mech electr settings to pass to engine
                var convertedObj = LatitudeDataProvider.SettingsConverter(settings, Session.SpeakerPack.bars, Session.SpeakerPack.mecSys);

                // run engine creating cluster.
                LatitudeCluster newCluster = LineArrayEngine.CreateCluster(clusterName, Session.SpeakerPack.bars.ToArray(), Session.SpeakerPack.boxes.ToArray(), convertedObj.Item1, convertedObj.Item2);


                // add to context
                if (Session.clusters.ContainsKey(clusterName) && Session.smartClustersSettings.ContainsKey(clusterName))
                {
                    lock (speakerPack.locker)
                        LatitudeDataProvider.CsysResolutionHelper(settings, null, speakerPack, resolution);

                    // add it to context
                    Session.smartClustersSettings[clusterName] = settings;
                    Session.clusters[clusterName] = newCluster;
                    Session.clusters[clusterName].state = ClusterState.NEW;


                    return Utils.JsonToHttpResponseFormatter(newCluster, HttpStatusCode.OK);
                }

                else
                {
                    return Utils.JsonToHttpResponseFormatter(string.Format("Cluster {0} doesn't exist. Use POST instead or retray with existing cluesterName", clusterName), HttpStatusCode.NotAcceptable);
                }


            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[PUT] UpdateCluster Smart {0} ERROR {1}", clusterName, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // updateSmart


        /// <summary>
        /// Return smart cluster by name
        /// </summary>
        /// <param name="clusterName"></param>
        /// <returns></returns>
        [Route("{clusterName}"), ResponseType(typeof(SmartClusterSettings))]
        [HttpGet, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage GetLineArrayByName(string clusterName)
        {
            try
            {
                Log.Info("[GET] GetClustreByName {0} ", clusterName);

                // Presence is tested in clusters, while the reply carries the stored settings from
                // smartClustersSettings rather than the computed cluster, relying on create and
                // update having filled both under the same name.
                if (Session.clusters.ContainsKey(clusterName))
                {
                    return Utils.JsonToHttpResponseFormatter(Session.smartClustersSettings[clusterName], HttpStatusCode.OK);
                }
                else
                {
                    return Utils.JsonToHttpResponseFormatter("Requested cluster is not available", HttpStatusCode.NotFound);
                }
            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[GET] GetClustreByName {0} ERROR {1} ", clusterName, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // GetSmart


        /// <summary>
        /// Returns smart clusters in context
        /// </summary>
        /// <returns></returns>
        [Route(""), ResponseType(typeof(Dictionary<string, SmartClusterSettings>))]
        [HttpGet, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage GetLineArray()
        {
            try
            {
                Log.Info("[GET] GetClusters");

                // Returns the settings dictionary keyed by cluster name, not the computed
                // clusters.
                return Utils.JsonToHttpResponseFormatter(Session.smartClustersSettings, HttpStatusCode.OK);
            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[GET] GetClusters ERROR : {0} ", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // GetSmart


        /// <summary>
        /// Deletes LineArray context settings
        /// </summary>
        /// <returns></returns>
        [Route(""), ResponseType(typeof(Dictionary<string, SmartClusterSettings>))]
        [HttpDelete]
        [Obsolete]
        public HttpResponseMessage DeleteLineArray()
        {
            // The settings are copied into a new dictionary before both dictionaries are cleared,
            // so the response can still carry what was removed.
            try
            {
                Log.Info("[DELETE] Delete LineArray ");

                Dictionary<string, SmartClusterSettings> deleted = new Dictionary<string, SmartClusterSettings>();

                foreach (var item in Session.smartClustersSettings)
                {
                    deleted.Add(item.Key, item.Value);
                }


                // Per-cluster folders live under <temp>/latitude/<cluster name>; in this loop the
                // folder name comes from each cluster's name field, not from its dictionary key.
                string latitudeFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "latitude");

                foreach (var item in Session.clusters)
                {
                    string clusterFolder = System.IO.Path.Combine(latitudeFolder, item.Value.name);
                    // folder exist? delete all
                    if (IsInsideFolder(latitudeFolder, clusterFolder) && System.IO.Directory.Exists(clusterFolder))
                    {
                        // The recursive delete removes the folder with all its contents. An
                        // access-denied error from it is an UnauthorizedAccessException and so
                        // returns 401. Because clearing comes after this loop, the dictionaries
                        // then keep their entries.
                        System.IO.Directory.Delete(clusterFolder, true);
                    }

                }


                // Both dictionaries are cleared only after every cluster folder has been handled.
                Session.smartClustersSettings.Clear();
                Session.clusters.Clear();

                return Utils.JsonToHttpResponseFormatter(deleted, HttpStatusCode.OK);
            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[DELETE] Delete LineArray Error {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // deleteSmart


        /// <summary>
        /// Deletes smart
        /// </summary>
        /// <param name="clusterName"></param>
        /// <returns></returns>
        [Route("{clusterName}"), ResponseType(typeof(SmartClusterSettings))]
        [HttpDelete, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage DeleteLineArrayByName(string clusterName)
        {
            try
            {
                Log.Info("[DELETE] Delete LineArray {0} ", clusterName);

                // Looked up by the clusters key; the settings entry is read before removal so it
                // can be returned.
                if (Session.clusters.ContainsKey(clusterName))
                {
                    SmartClusterSettings deleted = Session.smartClustersSettings[clusterName];

                    // Entries are removed before the folder is deleted, so if Directory.Delete
                    // throws, the cluster is already gone from the session while the reply is an
                    // error code.
                    Session.clusters.Remove(clusterName);
                    Session.smartClustersSettings.Remove(clusterName);

                    var tempDir = System.IO.Path.GetTempPath();
                    string latitudeFolder = System.IO.Path.Combine(tempDir, "latitude");
                    // Here the folder name is the route value itself; a name such as '..' resolves
                    // outside the latitude folder, IsInsideFolder rejects it, nothing is deleted
                    // and the reply is still 200.
                    string clusterFolder = System.IO.Path.Combine(latitudeFolder, clusterName);

                    if (IsInsideFolder(latitudeFolder, clusterFolder) && System.IO.Directory.Exists(clusterFolder))
                    {
                        System.IO.Directory.Delete(clusterFolder, true);
                    }

                    return Utils.JsonToHttpResponseFormatter(deleted, HttpStatusCode.OK);
                }
                else
                {
                    return Utils.JsonToHttpResponseFormatter("Requested LineArray is not available", HttpStatusCode.NotFound);
                }


            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[DELETE] Delete LineArray {0} ERROR {1}", clusterName, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // deleteArray

        #endregion Smart Method


        /// <summary>
        /// Checks that a path resolves to a location below the given base folder.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Trailing separators are trimmed and exactly one is appended, so a separator must
            // follow the base. With base /tmp/latitude, the path /tmp/latitude/a passes, while
            // /tmp/latitude2 and /tmp/latitude itself fail.
            string fullBase = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath resolves '..' segments before comparing, so /tmp/latitude/../x becomes
            // /tmp/x and fails the test.
            string fullPath = System.IO.Path.GetFullPath(path);
            // The prefix comparison is ordinal and ignores case.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Loads speaker definition based on array elements specified.
        /// </summary>
        /// <param name="cluster"></param>
        /// <returns></returns>
        private void LoadSystemsOnDemandFromRequest(SmartClusterSettings cluster)
        {
            // Collects the model of every line-array element; a null settings object, a null
            // element list or an empty list loads nothing.
            List<string> systemsTobeLoaded = new List<string>();

            if (cluster != null && cluster.lineArrayElements != null && cluster.lineArrayElements.Count > 0)
            {
                foreach (SpeakerFrameSettings item in cluster.lineArrayElements)
                {
                    systemsTobeLoaded.Add(item.model);
                }
            }



            // if there is any systems missing load them.
            if (systemsTobeLoaded.Count > 0)
            {
                // Distinct drops repeated model names so each is requested once per call, always
                // from the 'speakers' category.
                foreach (string item in systemsTobeLoaded.Distinct())
                {
                    this.provider.LoadSystemOnDemand(item, "speakers");
                }
            }

        }

    } // LineArray Controller
} // Ns
