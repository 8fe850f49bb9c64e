/*
 * Serves an HTTP API for subwoofer clusters kept in the session's subWcluster dictionary. Each
 * action resolves the session from the request token. Geometry, create and update first load the
 * subwoofer boxes named by one-based indices in the mechanical settings. They then call
 * SubWooferEngine with the mechanical set, electrical set, the SpeakerPack boxes and XYAng. Create
 * and update adjust csys resolution under the SpeakerPack lock, deletes also remove per-cluster
 * folders under the temp 'latitude' folder when IsInsideFolder accepts the path, and
 * UnauthorizedAccessException maps to 401 and any other exception to 500.
 */
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;


namespace MISADEX.AE
{

    /// <summary>
    /// Manages particulary the subwoofer simulation and operations
    /// </summary>
    [RoutePrefix("api/v1/subw")]
    public class SubWController : ControllerBase
    {

        /// <summary>
        /// Fetched from the IoC container once per controller instance; it resolves sessions and
        /// loads systems by index.
        /// </summary>
        private SessionProvider provider;

        LatitudeSession Session
        {
            get
            {
                // Re-resolved on each access, which is why actions that need the session several
                // times copy it into the local stmProject.
                return provider.GetSession(Token);
            }
        }



        public SubWController()
        {
            provider = IoC.Get<SessionProvider>(null);
        }


        #region mechanical,electrical and geometrical context






        /// <summary>
        /// Calculate the array
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [Route("calcGeometries"), ResponseType(typeof(SubWarrayDataList)), HttpPut, BearerTokenFilter]
        public HttpResponseMessage CalcSubwGeometries(SubWClusterSettings settings)
        {
            // Computes subwoofer geometry without storing anything in the session; the on-demand
            // load runs first, before the engine reads the boxes array.
            try
            {
                Log.Info("[PUT] CalcSubwGeometries ");

                // load systems if not loaded already.
                this.LoadSubwooferOnDemand(settings);

                LatitudeSession stmProject = Session;

                // stopwatch and settings return array settings calculated
                #region Timer
                System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
                #endregion

                // call simulator
                SubWarrayDataList subWarrayData = SubWooferEngine.CalcSubWGeometry(settings.MechSet, settings.ElSet, stmProject.SpeakerPack.boxes.ToArray(), settings.XYAng);

                #region Timer
                // The logged time excludes the on-demand loading done before the stopwatch
                // started.
                stopwatch.Stop();
                Log.Debug("[PUT] CalcSubwGeometriesin {0} ms", stopwatch.ElapsedMilliseconds);
                #endregion

                return Utils.JsonToHttpResponseFormatter(subWarrayData, HttpStatusCode.OK);

            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[PUT] FiveDegreesOfFreedom ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        }



        /// <summary>
        /// Creates a cluster based on mechanical and electrical parameters
        /// </summary>
        /// <param name="settings"></param>
        /// cluster name ignored and user as resource name.
        [Route("{clusterName}"), ResponseType(typeof(LatitudeCluster))]
        [HttpPost, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage CreateSubwArray(SubWClusterSettings settings, string clusterName)
        {
            // Rejects a name already used by a line-array cluster in clusters, then builds the
            // subwoofer cluster, then rejects a name already in subWcluster. Both rejections
            // return 403 and leave the session unchanged, so at creation a subwoofer name must not
            // collide with either kind of cluster.
            try
            {
                Log.Info("[POST] Create SubW Cluster {0} ", clusterName);

                // load systems if not loaded already.
                this.LoadSubwooferOnDemand(settings);

                // use resolution to adjust latitude csys
                ushort resolution = Session.AcousticSettings.Resolution;
                // Kept in a local so the lock and the csys helper below use the same pack
                // instance.
                SpeakerPack speakerPack = Session.SpeakerPack;

                LatitudeSession stmProject = Session;

                if (stmProject.clusters.ContainsKey(clusterName))
                {
                    return Utils.JsonToHttpResponseFormatter(string.Format("Cluster {0} already exist. Use PUT instead or retray with another cluesterName", clusterName), HttpStatusCode.Forbidden);
                }


                // run  engine simulator
                LatitudeCluster newCluster = SubWooferEngine.CreateSubWArray(settings.MechSet, settings.ElSet, stmProject.SpeakerPack.boxes.ToArray(), settings.XYAng);

                // add to context
                if (!stmProject.subWcluster.ContainsKey(clusterName))
                {
                    // Subwoofer settings go in the second argument slot with the line-array slot
                    // null; the lock serializes the adjustment against other requests using the
                    // same pack.
                    lock (speakerPack.locker)
                        LatitudeDataProvider.CsysResolutionHelper(null, settings, speakerPack, resolution);

                    stmProject.subWcluster.Add(clusterName, newCluster);
                    // Newly stored subwoofer clusters start in state NEW.
                    stmProject.subWcluster[clusterName].state = ClusterState.NEW;
                }
                else
                {
                    return Utils.JsonToHttpResponseFormatter(string.Format("Cluster {0} already exist. Use PUT instead or retray with another cluesterName", clusterName), HttpStatusCode.Forbidden);
                }


                // json response
                return Utils.JsonToHttpResponseFormatter(newCluster, HttpStatusCode.OK);
            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[POST] CreateCluster {0} ERROR {1}", clusterName, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // createCluster




        /// <summary>
        /// Updates a cluster based on mechanical and electrical parameters
        /// </summary>
        /// <param name="settings"></param>
        /// cluster name ignored and user as resource name.
        [Route("{clusterName}"), ResponseType(typeof(LatitudeCluster))]
        [HttpPut, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage UpdateSubw(SubWClusterSettings settings, string clusterName)
        {
            // Builds the replacement before checking the name; only subWcluster is consulted, not
            // clusters, and a missing name yields 406 with the session unchanged.
            try
            {
                Log.Info("[PUT] Update Subw Cluster {0} ", clusterName);


                // load systems if not loaded already.
                this.LoadSubwooferOnDemand(settings);

                LatitudeSession stmProject = Session;
                SpeakerPack speakerPack = Session.SpeakerPack;
                // use resolution to adjust latitude csys
                int resolution = Session.AcousticSettings.Resolution;

                // run  engine simulator
                LatitudeCluster newCluster = SubWooferEngine.CreateSubWArray(settings.MechSet, settings.ElSet, stmProject.SpeakerPack.boxes.ToArray(), settings.XYAng);


                // add to context
                if (stmProject.subWcluster.ContainsKey(clusterName))
                {
                    lock (speakerPack.locker)
                        LatitudeDataProvider.CsysResolutionHelper(null, settings, speakerPack, resolution);

                    // Replaces the stored cluster with the one the reply returns and marks it NEW
                    // again.
                    stmProject.subWcluster[clusterName] = newCluster;
                    stmProject.subWcluster[clusterName].state = ClusterState.NEW;

                    // json response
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
                Log.Info("[PUT] Update Subw Cluster {0} ERROR {1}", clusterName, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // updateCluster



        /// <summary>
        /// Gets a cluster in context by name
        /// </summary>
        /// <returns></returns>
        [Route("{clusterName}"), ResponseType(typeof(LatitudeCluster))]
        [HttpGet, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage GetSubWByName(string clusterName)
        {
            try
            {
                Log.Info("[GET] GetSubWByName {0} ", clusterName);

                LatitudeSession stmProject = Session;

                // Returns the stored LatitudeCluster itself, whereas the line-array lookup returns
                // the stored settings.
                if (stmProject.subWcluster.ContainsKey(clusterName))
                {
                    return Utils.JsonToHttpResponseFormatter(stmProject.subWcluster[clusterName], HttpStatusCode.OK);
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
                Log.Info("[GET] GetSubWByName {0} ERROR {1} ", clusterName, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // getCluster





        /// <summary>
        /// Gets the list of actual clusters in context
        /// </summary>
        /// <returns></returns>
        [Route(""), ResponseType(typeof(Dictionary<string, LatitudeCluster>))]
        [HttpGet, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage GetSubW()
        {
            try
            {
                Log.Info("[GET] SubW");

                // Returns the whole subwoofer dictionary keyed by cluster name.
                return Utils.JsonToHttpResponseFormatter(Session.subWcluster, HttpStatusCode.OK);
            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[GET] SubW ERROR : {0} ", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // GetSubWs


        /// <summary>
        /// Deletes all clusters
        /// </summary>
        /// <returns></returns>
        [Route(""), ResponseType(typeof(Dictionary<string, LatitudeCluster>))]
        [HttpDelete]
        [Obsolete]
        public HttpResponseMessage DeleteSubW()
        {
            try
            {
                Log.Info("[DELETE] Delete SubW ");

                // Entries are copied before Clear so the reply still holds what was removed.
                Dictionary<string, LatitudeCluster> deleted = new Dictionary<string, LatitudeCluster>();

                foreach (var item in Session.subWcluster)
                {
                    deleted.Add(item.Key, item.Value);
                }

                var tempDir = System.IO.Path.GetTempPath();
                string latitudeFolder = System.IO.Path.Combine(tempDir, "latitude");

                foreach (var item in Session.subWcluster)
                {
                    // The folder name comes from the cluster's name field, not from its dictionary
                    // key.
                    string clusterFolder = System.IO.Path.Combine(latitudeFolder, item.Value.name);
                    // folder exist? delete all
                    if (IsInsideFolder(latitudeFolder, clusterFolder) && System.IO.Directory.Exists(clusterFolder))
                    {
                        // The recursive delete removes all contents. An access-denied failure
                        // arrives as UnauthorizedAccessException and gives 401 before Clear runs,
                        // so the dictionary keeps its entries.
                        System.IO.Directory.Delete(clusterFolder, true);
                    }
                }

                // Cleared only after every cluster folder has been handled.
                Session.subWcluster.Clear();

                return Utils.JsonToHttpResponseFormatter(deleted, HttpStatusCode.OK);
            }

            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Info("[DELETE] Delete SubW Error {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // deleteClusters


        /// <summary>
        /// Deletes cluster by name
        /// </summary>
        /// <param name="clusterName"></param>
        /// <returns></returns>
        [Route("{clusterName}"), ResponseType(typeof(LatitudeCluster))]
        [HttpDelete, BearerTokenFilter]
        [Obsolete]
        public HttpResponseMessage DeleteSubWByName(string clusterName)
        {
            try
            {
                Log.Info("[DELETE] Delete SubW {0} ", clusterName);

                if (Session.subWcluster.ContainsKey(clusterName))
                {
                    // Captured before removal for the reply; removal happens before the folder
                    // delete, so a failed delete still leaves the cluster out of the session.
                    LatitudeCluster deleted = Session.subWcluster[clusterName];

                    Session.subWcluster.Remove(clusterName);

                    var tempDir = System.IO.Path.GetTempPath();
                    string latitudeFolder = System.IO.Path.Combine(tempDir, "latitude");
                    string clusterFolder = System.IO.Path.Combine(latitudeFolder, clusterName);

                    // A route name that resolves outside the latitude folder, such as '..', skips
                    // deletion but the reply is still 200.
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
                Log.Error("[DELETE] Delete SubW {0} ERROR {1}", clusterName, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);

            }
        } // deleteCluster


        #endregion


        /// <summary>
        /// Checks that a path resolves to a location below the given base folder.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // One trailing separator is enforced on the base, so base /tmp/latitude accepts
            // /tmp/latitude/a but rejects /tmp/latitude itself and /tmp/latitude2.
            string fullBase = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath resolves '..' segments, so /tmp/latitude/../x becomes /tmp/x before the
            // test.
            string fullPath = System.IO.Path.GetFullPath(path);
            // The prefix comparison is ordinal and ignores case.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Loads subwoofer systems on demand
        /// </summary>
        /// <param name="subWClusterSettings"></param>
        private void LoadSubwooferOnDemand(SubWClusterSettings subWClusterSettings)
        {
            // Walks every configuration set and every stacked index in it; a null MechSet or a
            // null list throws, which each calling action reports as 500.
            foreach (MechSubWConfSet item1 in subWClusterSettings.MechSet.mech_subwconf_set)
            {
                foreach (ushort item in item1.mech_subwstack_set1.sub_ind)
                {
                    // sub_ind holds one-based indices, so entry 3 loads index 2 and an entry of 0
                    // becomes -1; there is no Distinct, so a repeated index triggers a repeated
                    // load call.
                    int index = item - 1;
                    provider.LoadSystemOnDemandFromIndex(index, "speakers");
                }
            }
        }

    } // Subw Controller
} // Ns
