/*
 * Serves five authenticated PUT endpoints of the acoustic engine that turn request data into FIR
 * filter sets, alignment delays between two loudspeaker arrays, and automatic splay angles for a
 * line array cluster. Each handler except the FIR one first asks the Load*OnDemandFromRequest
 * helpers to bring the models named in the request into the session. It then reads
 * Session.SpeakerPack and converts the request settings into engine inputs before calling
 * LineArrayEngine, MultiChannelFilteringEngine, SubWooferEngine or AutosplayOptimization. Results
 * go back through Utils.JsonToHttpResponseFormatter. Every handler maps
 * UnauthorizedAccessException to 401 and any other exception to 500, and the two autosplay
 * handlers also map NotSupportedException to 400.
 */
using MathNet.Numerics;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Web.Http;
using System.Web.Http.Description;
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.AE.Types.Requests;
using MISADEX.AE.Types.Responses;
using MISADEX.SM.Types;
using Newtonsoft.Json;
using static MISADEX.SM.LatitudeDataProvider;
using static MISADEX.SM.LineArrayEngine;

namespace MISADEX.AE
{
    /// <summary>
    /// Web API controller
    /// entity set: acoustic-engines
    /// </summary>
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// Builds one FIR filter per row of the matrix returned by
        /// MultiChannelFilteringEngine.FirGenerator. Rows are channels and columns are taps, so a 2
        /// by 512 result becomes two FirFilter entries of 512 taps each. The request's sampleRate
        /// and tapsNumber are cast to uint for the engine and echoed unchanged into every returned
        /// filter.
        /// </summary>
        [Route("fir-generator")]
        [ResponseType(typeof(FirGeneratorResponseData))]
        [HttpPut, BearerTokenFilter]
        public HttpResponseMessage FirGenerator(FirGeneratorRequestData data)
        {
            try
            {
                Log.Info("[PUT] Fir Generator 1.1");
                // Reads the Session property only for its side effects and discards the value; an
                // UnauthorizedAccessException raised from it is answered with 401 by the first
                // catch.
                _ = Session;
                double[,] res = MultiChannelFilteringEngine.FirGenerator(data.filter, (uint)data.sampleRate,
                    (uint)data.tapsNumber, data.includeDelay, data.tukeyWinRation);
                var response = new FirGeneratorResponseData();
                response.firs = new FirFilter[res.GetLength(0)];
                for (int i = 0; i < res.GetLength(0); i++)
                {
                    response.firs[i] = new FirFilter();
                    // ToArray copies row i at once, while i still holds the current row. For i = 1
                    // and 4 columns it yields res[1,0], res[1,1], res[1,2], res[1,3].
                    response.firs[i].taps = Enumerable.Range(0, res.GetLength(1)).Select(x => res[i, x]).ToArray();
                    response.firs[i].tapsNumber = data.tapsNumber;
                    response.firs[i].sampleRate = data.sampleRate;
                    // Channels are named by their row index only, so the first filter is named "0"
                    // and the second "1".
                    response.firs[i].channelName = $"{i}";
                }
                
                return Utils.JsonToHttpResponseFormatter(response, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error(e);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                // Any other failure is logged with the full exception text and answered with 500
                // and no body.
                Log.Error("[PUT] Fir Generator ERROR {0} ", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Computes the alignment delay between a reference and a current array at a single
        /// listening point. Each side may be given as a line array cluster, a subwoofer array or a
        /// point source. The request models are loaded first so the speaker pack holds them before
        /// any conversion runs.
        /// </summary>
        [Route("calc-align-delay")]
        [ResponseType(typeof(LineArrayEngine.CalcAlignDelayResult))]
        [HttpPut, BearerTokenFilter]
        public HttpResponseMessage CalcAlignDelay(CalcAlignDelay1dot1Parameters data)
        {
            try
            {
                Log.Info("[PUT] Calc Align Delay 1.1");
                LoadSystemsOnDemandFromRequest(data.currCluster);
                LoadSystemsOnDemandFromRequest(data.refCluster);
                LoadSubwooferOnDemandFromRequest(data.currSubw);
                LoadSubwooferOnDemandFromRequest(data.refSubw);
                // A null point source is skipped, but a non-null one is walked element by element,
                // so its pointSourceArrayElements list must be present.
                if (data.currPointSource != null)
                    foreach (var pointSourceSettings in data.currPointSource.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(pointSourceSettings);
                    }

                if (data.refPointSource != null)
                    foreach (var pointSourceSettings in data.refPointSource.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(pointSourceSettings);
                    }
                

                // Both arrays start null; the blocks below fill them in a fixed order, and a later
                // block overwrites an earlier one. If a request carries both currCluster and
                // currSubw, currArray ends up as the subwoofer array, and a point source overrides
                // both.
                LatitudeCluster refArray = null, currArray = null;


                var speakerPack = Session.SpeakerPack;
                if (data.currCluster != null)
                {
                    var set = LatitudeDataProvider.SettingsConverter(data.currCluster, speakerPack.bars, speakerPack.mecSys);
                    currArray = CreateCluster("currCluster", Session.SpeakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                if (data.refCluster != null)
                {
                    var set = LatitudeDataProvider.SettingsConverter(data.refCluster, speakerPack.bars, speakerPack.mecSys);
                    refArray = CreateCluster("refCluster", Session.SpeakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                if (data.currSubw != null)
                {
                    currArray = SubWooferEngine.CreateSubWArray(data.currSubw.MechSet, data.currSubw.ElSet,
                        speakerPack.boxes.ToArray(), data.currSubw.XYAng); 
                }

                if (data.refSubw != null)
                {
                    refArray = SubWooferEngine.CreateSubWArray(data.refSubw.MechSet, data.refSubw.ElSet,
                       speakerPack.boxes.ToArray(), data.refSubw.XYAng);
                }

                if (data.currPointSource != null)
                {
                    var set = LatitudeDataProvider.PointSourceSettingsConverter(data.currPointSource,
                        speakerPack.bars, speakerPack.mecSys);
                    // Point source arrays reuse the cluster names currCluster and refCluster.
                    currArray = CreatePointSource("currCluster", speakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                if (data.refPointSource != null)
                {
                    var set = LatitudeDataProvider.PointSourceSettingsConverter(data.refPointSource, speakerPack.bars,
                        speakerPack.mecSys);
                    refArray = CreatePointSource("refCluster", speakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                // Runs the engine only when both sides were built and the point has exactly three
                // coordinates. A two-element point, or a request with no reference array, gets 406
                // Not Acceptable. A null pointXYZ throws instead and ends as 500.
                if (refArray != null && currArray != null && data.pointXYZ.Length == 3)
                {
                    // Acoustic settings are converted only on this path, after both arrays exist.
                    var acousticSettings = AcousticSettingsConverter(data.acousticSettings);
                    return Utils.JsonToHttpResponseFormatter(LineArrayEngine.CalcAlignDelay(refArray, currArray, data.pointXYZ, acousticSettings),
                        HttpStatusCode.OK);
                }

                return new HttpResponseMessage(HttpStatusCode.NotAcceptable);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error(e);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                Log.Error("[PUT] Calc Align Delay ERROR {0}", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Works like CalcAlignDelay, with one more way to give each side: a matrix of cabinets
        /// built through CreateClustersMatrix. The override order becomes matrix, then cluster,
        /// then subwoofer, then point source, so a matrix is used only when none of the other three
        /// is set for that side.
        /// </summary>
        [Route("calc-align-delay-matrix")]
        [ResponseType(typeof(LineArrayEngine.CalcAlignDelayResult))]
        [HttpPut, BearerTokenFilter]
        public HttpResponseMessage CalcAlignDelayMatrix(CalcAlignDelayMatrixRequestData data)
        {
            try
            {
                Log.Info("[PUT] CalcAlignDelayMatrix 1.1");

                // LOAD CABINETS
                if (data.currMatrix != null)
                    foreach (var model in data.currMatrix.matrixElements)
                        LoadSystemsOnDemandFromRequest(model);
                // Every element of each matrix is loaded like a standalone cluster before the
                // matrices are built below.
                if (data.refMatrix != null)
                    foreach (var model in data.refMatrix.matrixElements)
                        LoadSystemsOnDemandFromRequest(model);

                // LOAD SPEAKERS
                LoadSystemsOnDemandFromRequest(data.currCluster);
                LoadSystemsOnDemandFromRequest(data.refCluster);
                LoadSubwooferOnDemandFromRequest(data.currSubw);
                LoadSubwooferOnDemandFromRequest(data.refSubw);
                if (data.currPointSource != null)
                    foreach (var pointSourceSettings in data.currPointSource.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(pointSourceSettings);
                    }

                if (data.refPointSource != null)
                    foreach (var pointSourceSettings in data.refPointSource.pointSourceArrayElements)
                    {
                        LoadPointSourceOnDemandFromRequest(pointSourceSettings);
                    }
                

                LatitudeCluster refArray = null, currArray = null;


                var speakerPack = Session.SpeakerPack;
                // Settings are converted before any array is built here, because the matrix
                // builder needs their Resolution cast to int.
                var acousticSettings = AcousticSettingsConverter(data.acousticSettings);
                if (data.currMatrix != null)
                {
                    var clustersDict = CreateClustersMatrix(new[] { data.currMatrix },
                        (int)acousticSettings.Resolution, speakerPack);
                    // Only the value under the first key of the returned dictionary is kept; any
                    // other entries are dropped.
                    currArray = clustersDict[clustersDict.Keys.ToArray()[0]];
                }

                if (data.refMatrix != null)
                {
                    var clustersDict = CreateClustersMatrix(new[] { data.refMatrix },
                        (int)acousticSettings.Resolution, speakerPack);
                    refArray = clustersDict[clustersDict.Keys.ToArray()[0]];
                }

                if (data.currCluster != null)
                {
                    var set = LatitudeDataProvider.SettingsConverter(data.currCluster, speakerPack.bars, speakerPack.mecSys);
                    currArray = CreateCluster("currCluster", speakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                if (data.refCluster != null)
                {
                    var set = LatitudeDataProvider.SettingsConverter(data.refCluster, speakerPack.bars, speakerPack.mecSys);
                    refArray = CreateCluster("refCluster", speakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                if (data.currSubw != null)
                {
                    currArray = SubWooferEngine.CreateSubWArray(data.currSubw.MechSet, data.currSubw.ElSet,
                        speakerPack.boxes.ToArray(), data.currSubw.XYAng);
                }

                if (data.refSubw != null)
                {
                    refArray = SubWooferEngine.CreateSubWArray(data.refSubw.MechSet, data.refSubw.ElSet,
                        speakerPack.boxes.ToArray(), data.refSubw.XYAng);
                }

                if (data.currPointSource != null)
                {
                    var set = LatitudeDataProvider.PointSourceSettingsConverter(data.currPointSource,
                        speakerPack.bars, speakerPack.mecSys);
                    currArray = CreatePointSource("currCluster", speakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                if (data.refPointSource != null)
                {
                    var set = LatitudeDataProvider.PointSourceSettingsConverter(data.refPointSource, speakerPack.bars,
                        speakerPack.mecSys);
                    refArray = CreatePointSource("refCluster", speakerPack.bars.ToArray(),
                        speakerPack.boxes.ToArray(), set.Item1, set.Item2);
                }

                // Uses the same gate as CalcAlignDelay: both arrays must exist and the point must
                // have three coordinates, otherwise the answer is 406.
                if (refArray != null && currArray != null && data.pointXYZ.Length == 3)
                {
                    return Utils.JsonToHttpResponseFormatter(LineArrayEngine.CalcAlignDelay(refArray, currArray, data.pointXYZ, acousticSettings),
                        HttpStatusCode.OK);
                }

                return new HttpResponseMessage(HttpStatusCode.NotAcceptable);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error(e);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                Log.Error("[PUT] CalcAlignDelayMatrix ERROR {0}", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        ///<summary>
        ///Get the specific selection of cabinets and apply autosplay
        ///</summary>
        [Route("acoustic-autosplay2020")]
        [ResponseType(typeof(AcousticAutosplayResponseData))]
        [HttpPut, BearerTokenFilter]
        public HttpResponseMessage AcousticAutosplay(AcousticAutoSplayRequestData parameters)
        {
            // Validation runs after the cluster's models are loaded. Missing acoustic, autosplay
            // or environment settings give 400 with a message, and an overshoot above 10 or a
            // negative firstDistance gives 403. A section or area section without segments also
            // stops the call with 400 before the engine runs.
            try
            {
                Log.Info("[PUT] Acoustic Autosplay 2020 1.1");

                // LOAD SPEAKERS FROM REQUEST
                LoadSystemsOnDemandFromRequest(parameters.cluster);

                // CHECKS AND ASSERTIONS
                if (parameters.acousticSettings is null)
                {
                    return Utils.JsonToHttpResponseFormatter("Missing acoustic settings", HttpStatusCode.BadRequest);
                }
                if (parameters.autosplaySettings is null)
                {
                    return Utils.JsonToHttpResponseFormatter("Missing autosplay settings", HttpStatusCode.BadRequest);
                }
                if (parameters.autosplayEnvironmentSettings is null)
                {
                    return Utils.JsonToHttpResponseFormatter("Missing autosplay environment settings", HttpStatusCode.BadRequest);
                }

                // ASSERT RESOLUTION
                var resolution = parameters.acousticSettings.resolution;

                // The bounds are inclusive: overshoot 10 and firstDistance 0 both pass.
                if (parameters.autosplaySettings.overshoot > 10)
                {
                    return Utils.JsonToHttpResponseFormatter("Overshoot out of range. Must be <=10", HttpStatusCode.Forbidden);
                }
                if (parameters.autosplaySettings.firstDistance < 0)
                {
                    return Utils.JsonToHttpResponseFormatter("firstDistance out of range. Must be >=0", HttpStatusCode.Forbidden);
                }


                // SEGMENTS
                var segm = new Segment[parameters.sections.Count()];
                // The area grid is sized by the largest section count among the areas.
                // An empty areas list throws here and the call ends as 500.
                var areas = new AreaSegm[parameters.areas.Count(), parameters.areas.Max(x => x.sections.Count())];
                // A cell past an area's own sections holds a section without segments.
                for (int j = 0; j < areas.GetLength(0); j++)
                    for (int jj = 0; jj < areas.GetLength(1); jj++)
                        areas[j, jj] = new AreaSegm { segm = new double[0, 3, 2] };

                var cluster = parameters.cluster;

                for (int j = 0; j < parameters.sections.Count(); j++)
                {
                    var item = parameters.sections[j];

                    // Each request section becomes one Segment whose segm array holds every
                    // segment as two 3D points.
                    segm[j] = new Segment();

                    if (item.segments.Count > 0)
                    {
                        segm[j].segm = new double[item.segments.Count, 3, 2]; // segment, dim, (begin, end)
                        for (int k = 0; k < item.segments.Count; k++)
                        {
                            // points[0] is stored as the begin column and points[1] as the end
                            // column, with one row per axis. A segment from (0,1,2) to (3,4,5)
                            // gives segm[k,0,*] = (0,3), segm[k,1,*] = (1,4) and segm[k,2,*] =
                            // (2,5). Points beyond the first two are not read.
                            segm[j].segm[k, 0, 0] = item.segments[k].points[0].x;
                            segm[j].segm[k, 1, 0] = item.segments[k].points[0].y;
                            segm[j].segm[k, 2, 0] = item.segments[k].points[0].z;
                            segm[j].segm[k, 0, 1] = item.segments[k].points[1].x;
                            segm[j].segm[k, 1, 1] = item.segments[k].points[1].y;
                            segm[j].segm[k, 2, 1] = item.segments[k].points[1].z;
                        }
                    }
                    else
                    {
                        // One empty section rejects the whole request with 400, even if earlier
                        // sections were already converted.
                        return Utils.JsonToHttpResponseFormatter("Section without segments", HttpStatusCode.BadRequest);
                    }
                }

                for (int j = 0; j < parameters.areas.Count(); j++) // AREAS
                {

                    // Only the cells up to this area's own section count are overwritten. With
                    // areas of 3 and 1 sections, row 1 keeps its placeholders in columns 1 and 2.
                    for (int jj = 0; jj < parameters.areas[j].sections.Count(); jj++) // SECTIONS
                    {

                        var item = parameters.areas[j].sections[jj];

                        // The placeholder in this cell is replaced by a fresh AreaSegm whose segm
                        // is set just below.
                        areas[j, jj] = new AreaSegm();


                        if (item.segments.Count > 0)
                        {
                            areas[j, jj].segm = new double[item.segments.Count, 3, 2]; // segment, dim, (begin, end)

                            for (int k = 0; k < item.segments.Count; k++)
                            {
                                areas[j, jj].segm[k, 0, 0] = item.segments[k].points[0].x;
                                areas[j, jj].segm[k, 1, 0] = item.segments[k].points[0].y;
                                areas[j, jj].segm[k, 2, 0] = item.segments[k].points[0].z;
                                areas[j, jj].segm[k, 0, 1] = item.segments[k].points[1].x;
                                areas[j, jj].segm[k, 1, 1] = item.segments[k].points[1].y;
                                areas[j, jj].segm[k, 2, 1] = item.segments[k].points[1].z;
                            }
                        }
                        else
                        {
                            return Utils.JsonToHttpResponseFormatter("Area section without segments", HttpStatusCode.BadRequest);
                        }
                    }
                }

                // Both arrays follow the order of parameters.areas, which matches the first index
                // of the areas grid, so priority j and target SPL j belong to area row j.
                var priorities = parameters.areas.Select(x => x.priority).ToArray();
                var targ_spls = parameters.areas.Select(x => x.areas_target_SPL).ToArray();

                // The two parts of the returned tuple become the engine's first two arguments
                // below; the speaker pack is read again from the session for the bars and boxes.
                var res = LatitudeDataProvider.SettingsConverter(cluster, Session.SpeakerPack.bars, Session.SpeakerPack.mecSys);
                var numBoxes = res.Item1.box_inds.Count();

                var speakerPack = Session.SpeakerPack;
                // CsysResolutionHelper receives the shared speaker pack and runs under its locker,
                // so requests using the same lock object do not run it at the same time. The array
                // read later from csysArrayPtrOnResolution is looked up with this same resolution.
                lock (speakerPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(cluster, null, speakerPack, resolution);
                }

                // ALGORITHM
                var acousticSettings = AcousticSettingsConverter(parameters.acousticSettings);
                var autosplayEnvSet = AutosplayEnvironmentSettingsConverter(parameters.autosplayEnvironmentSettings);
                // Of the engine result, only main_bar_coord, splay_inds and the five export fields
                // are read below.
                var settings = LineArrayEngine.AcousticAutosplay(res.Item1, res.Item2, Session.SpeakerPack.bars.
                    ToArray(), Session.SpeakerPack.boxes.ToArray(),
                    segm, areas, parameters.pointResolution, parameters.metricSet, parameters.stretchFactorRange, parameters.stretch_factor_steps_N,
                    parameters.SPL_FR_slider, priorities, targ_spls, parameters.maxTopHeight, parameters.minBottomHeight, parameters.heightYN, parameters.box2venueAngThres,
                    parameters.autosplaySettings.firstDistance, parameters.autosplaySettings.overshoot, (int)parameters.autosplaySettings.sysTypesToSkip, parameters.autosplaySettings.mainFrameMeth,
                    resolution, Session.SpeakerPack.csysArrayPtrOnResolution[resolution],
                    acousticSettings, autosplayEnvSet, parameters.optimizationStepNum,
                    parameters.targetSplDelta, parameters.mode);


                // The main bar coordinate from the engine is copied into a new six-element array
                // whose sixth value is forced to 0, so [x, y, z, a, b, c] becomes [x, y, z, a, b,
                // 0]. A result with fewer than five values throws and the call ends as 500.
                cluster.mainBarCoordinate = settings.mechanicalArraySettings.main_bar_coord;
                var mainbarCoord = new double[6];
                for (int i = 0; i < 5; i++) mainbarCoord[i] = cluster.mainBarCoordinate[i];
                mainbarCoord[5] = 0;
                cluster.mainBarCoordinate = mainbarCoord;

                // indSplay follows the position of each box in lineArrayElements, so the n-th box
                // takes the n-th splay index.
                var indSplay = 0;
                foreach (var box in cluster.lineArrayElements)
                {
                    // splay_inds are one-based: a value of 3 picks allowedSplay[2] for that box,
                    // while a value of 0 throws and ends the call as 500.
                    box.splayAngle = box.allowedSplay[settings.mechanicalArraySettings.splay_inds[indSplay] - 1]; // indx1 =[1,N]
                    indSplay++;
                }

                // EXPORT ADDITIONAL INFORMATION
                var export = new AcousticAutosplayExport();
                export.testpoints = settings.testpoints;
                export.normFrs = settings.normFrs;
                export.stretchFact = settings.stretchFact;
                export.finalSplDelta = settings.finalSplDelta;
                export.Spls = settings.Spls;

                // RESPONSE
                var response = new AcousticAutosplayResponseData();
                // The response returns the request's own cluster object, which now carries the new
                // main bar coordinate and splay angles.
                response.cluster = cluster;
                response.export = export;
                return Utils.JsonToHttpResponseFormatter(response, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException exception)
            {
                Log.Error(exception);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (NotSupportedException exception)
            {
                // NotSupportedException is logged as a warning and answered with 400 without a
                // body.
                Log.Warn("[PUT] AcousticAutosplay 2020 {0}", exception.ToString());
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
            catch (Exception e)
            {
                Log.Error("[PUT] AcousticAutosplay 2020 ERROR {0}", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        ///<summary>
        ///Get the specific selection of cabinets and apply autosplay
        ///</summary>
        [Route("acoustic-autosplay2025")]
        [ResponseType(typeof(LineArrayEngine.AcousticAutosplayOptimizationResult))]
        [HttpPut, BearerTokenFilter]
        public HttpResponseMessage AcousticAutosplayOptimization(AcousticAutoSplayOptimizationRequestData request)
        {
            // Runs the 2025 optimizer with the same settings checks as the 2020 handler, except
            // that environment settings are not required. No sections or areas are parsed here.
            // The whole request goes to AutosplayOptimization together with the speaker pack,
            // provider and a LatitudeSystemManagerPlugin resolved through IoC.
            try
            {
                Log.Info("[PUT] Acoustic Autosplay Optimization 2025 1.1");

                // LOAD SPEAKERS FROM REQUEST
                LoadSystemsOnDemandFromRequest(request.cluster);

                // CHECKS AND ASSERTIONS
                if (request.acousticSettings is null)
                {
                    return Utils.JsonToHttpResponseFormatter("Missing acoustic settings", HttpStatusCode.BadRequest);
                }
                if (request.autosplaySettings is null)
                {
                    return Utils.JsonToHttpResponseFormatter("Missing autosplay settings", HttpStatusCode.BadRequest);
                }

                // ASSERT RESOLUTION
                var resolution = request.acousticSettings.resolution;

                // The bounds are the same inclusive ones as in the 2020 handler: overshoot up to
                // 10 and firstDistance from 0.
                if (request.autosplaySettings.overshoot > 10)
                {
                    return Utils.JsonToHttpResponseFormatter("Overshoot out of range. Must be <=10", HttpStatusCode.Forbidden);
                }
                if (request.autosplaySettings.firstDistance < 0)
                {
                    return Utils.JsonToHttpResponseFormatter("firstDistance out of range. Must be >=0", HttpStatusCode.Forbidden);
                }

                var cluster = request.cluster;

                var dummyMech = LatitudeDataProvider.SettingsConverter(request.cluster, Session.SpeakerPack.bars,
                        Session.SpeakerPack.mecSys);
                var numBoxes = dummyMech.Item1.box_inds.Count();

                var speakerPack = Session.SpeakerPack;
                // Prepares the coordinate systems for the requested resolution under the speaker
                // pack lock, before the optimizer runs on that same speaker pack.
                lock (speakerPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(cluster, null, speakerPack, resolution);
                }

                // ALGORITHM
                var acousticSettings = AcousticSettingsConverter(request.acousticSettings);

                var result = AutosplayOptimization.AcousticAutosplayOptimization(
                    request, speakerPack, provider, IoC.Get<LatitudeSystemManagerPlugin>());

                string resultString = Newtonsoft.Json.JsonConvert.SerializeObject(result);

                // The result object itself is handed to the formatter and returned with 200.
                return Utils.JsonToHttpResponseFormatter(result, HttpStatusCode.OK);                
            }
            catch (UnauthorizedAccessException exception)
            {
                Log.Error(exception);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (NotSupportedException exception)
            {
                Log.Warn("[PUT] AcousticAutosplay 2025 {0}", exception.ToString());
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
            catch (Exception e)
            {
                Log.Error("[PUT] AcousticAutosplay 2025 ERROR {0}", e.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
    }
}
