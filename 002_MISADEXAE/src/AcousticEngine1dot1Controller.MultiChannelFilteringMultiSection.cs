/*
 * Two authenticated PUT handlers turn a loudspeaker cluster description and a set of listening
 * areas into multichannel filter computations, and return the filter with its plot data as JSON.
 * Each handler loads the systems named in the request into the session speaker pack and copies the
 * area test points into engine arrays. It then picks the loudspeaker systems that take part,
 * renumbers each line-array element's MCF section index from the order of bar and system models,
 * and shifts and checks the requested sections against that numbering before calling its engine.
 * The first handler works on one cluster and the second on a matrix of clusters, and the two
 * number sections by different rules. Both rewrite the request objects in place, so later steps
 * read the rewritten indexes.
 */
using System;
using System.Collections.Generic;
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
using LatitudeBar = MISADEX.SM.Types.LatitudeBar;
using LatitudeCluster = MISADEX.SM.Types.LatitudeCluster;
using LatitudeDataProvider = MISADEX.SM.LatitudeDataProvider;
using LatitudeAudienceArea = MISADEX.SM.Types.LatitudeAudienceArea;
using MultiChannelTarget = MISADEX.SM.MultiChannelTarget;
using SignalShape = MISADEX.SM.SignalShape;
using LatitudeSession = MISADEX.SM.LatitudeSession;
using LatitudeSystem = MISADEX.SM.Types.LatitudeSystem;
using SmartClusterSettings = MISADEX.SM.Types.SmartClusterSettings;
using SmartClusterMatrix = MISADEX.SM.Types.SmartClusterMatrix;
using SpeakerFrameSettings = MISADEX.SM.Types.SpeakerFrameSettings;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace MISADEX.AE
{
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        /// <summary>
        /// Single-cluster handler. It builds areas that carry SPL values and selects systems. It
        /// assigns sections so that each system model after the first starts a new section and a
        /// bar joins the section of the system model before it. It then runs the multi-section
        /// filtering engine. Validation failures return 400 with a JSON message string.
        /// </summary>
        [Route("multichannel-filtering-multi-section")]
        [HttpPut][BearerTokenFilter]
        [ResponseType(typeof(MultiChannelFilterResponseData))]

        public HttpResponseMessage MultiChannelFilteringMultiSection(Types.Requests.MultiChannelFilteringMultiSectionRequestData parameters)
        {
            try
            {
                Log.Info("[PUT] Multi channel filtering multi section");
                LoadSystemsOnDemandFromRequest(parameters.cluster);
                SpeakerPack speakerPack = Session.SpeakerPack;
                // One engine area per request area. The identity Select only feeds Count, so the
                // array size is the number of request areas.
                MISADEX.SM.Types.AreaTestPointsSPL[] areas = new MISADEX.SM.Types.AreaTestPointsSPL[parameters.areas.Select(x => { return x; }).Count()];
                SmartClusterSettings scs = parameters.cluster;

                for (int i = 0; i < parameters.areas.Select(x => { return x; }).Count(); i++)
                {
                    LatitudeAreaWithSPL la = parameters.areas[i];
                    areas[i] = new MISADEX.SM.Types.AreaTestPointsSPL();
                    // An area with no test points ends the request with 400 before the engine
                    // runs, even when earlier areas were valid.
                    if (la.testpoints.Count > 0)
                    {
                        // Points form an N×3 array holding x, y and z for each test point, in the
                        // request's test point order.
                        areas[i].points = new double[la.testpoints.Count, 3];
                        for (int j = 0; j < la.testpoints.Count; j++)
                        {
                            areas[i].points[j, 0] = la.testpoints[j].x;
                            areas[i].points[j, 1] = la.testpoints[j].y;
                            areas[i].points[j, 2] = la.testpoints[j].z;
                        }
                        // previousSPLs and targetSPLs are read at the same indexes as the test
                        // points, so each list needs at least as many entries as there are points.
                        // A shorter list throws, and the outer catch answers 500.
                        areas[i].previousSPLs = new double[la.testpoints.Count];
                        for (int j = 0; j < la.testpoints.Count; j++)
                        {
                            areas[i].previousSPLs[j] = la.previousSPLs[j];
                        }
                        areas[i].targetSPLs = new double[la.testpoints.Count];
                        for (int j = 0; j < la.testpoints.Count; j++)
                        {
                            areas[i].targetSPLs[j] = la.targetSPLs[j];
                        }
                        areas[i].isAudience = la.isAudience;
                    }
                    else
                    {
                        return Utils.JsonToHttpResponseFormatter<string>("MCF requires test points for every area", HttpStatusCode.BadRequest);
                    }
                }

                // Channel indexes of every element except the first. The renumbering below changes
                // mcfSectionInd and not channelInd, so these stay the request's own values.
                ushort[] mcfSectionIndexes = parameters.cluster.lineArrayElements.Skip(1).Select(x => x.channelInd).ToArray();

                // Item1 (mechanical settings) goes to CreateCluster and to the engine. Item2
                // (electronical settings) goes only to CreateCluster.
                Tuple<MechanicalArraySettings, ElectronicalArraySettings> settings = LatitudeDataProvider.
                SettingsConverter(scs, speakerPack.bars, speakerPack.mecSys);

                // The speaker pack comes from the session, so this per-resolution
                // coordinate-system work runs under its locker. The engine call later reads
                // csysArrayPtrOnResolution at the same resolution index.
                lock (speakerPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(scs, null, speakerPack, (int)parameters.resolution);
                }

                List<LatitudeSystem> systems = new List<LatitudeSystem>();

                // Keyed by element position. The value is true when the element's model names a
                // bar, and false otherwise, including models found in neither list.
                Dictionary<int, bool> clusterIndsLASubSystem = new Dictionary<int, bool>();
                // Ordered set of section keys. Each non-bar model appears once under its plain
                // name. Each bar element appears under its model plus a running suffix, so two
                // elements of bar X become X_1 and X_2 and never merge.
                Dictionary<string, bool> clusterIndsLASubSystem1 = new Dictionary<string, bool>();

                bool flaggedBar = false;
                int clustersIndex = 0;

                int sub1Ind = 1;
                string defaultSectionModel = DefaultSectionModel(parameters.cluster, speakerPack);

                foreach (SpeakerFrameSettings elem in parameters.cluster.lineArrayElements)
                {
                    bool hybridSys = false;
                    clusterIndsLASubSystem.Add(clustersIndex, false);
                    // Bars are checked first, so a model name found among the bars is never
                    // treated as a system.
                    if (speakerPack.bars.FirstOrDefault(x => x != null && x.name == elem.model) != null)
                    {
                        clusterIndsLASubSystem[clustersIndex] = true;
                        hybridSys = true;
                        flaggedBar = true;
                    }
                    else
                    {
                        LatitudeSystem system = speakerPack.sys.FirstOrDefault(x => x != null && x.name == elem.model);

                        // When requestedMcfSections is present, a system joins if the element's
                        // incoming mcfSectionInd is in that list, before the list is shifted
                        // below. Only a null list falls back to the default model; an empty list
                        // matches no element. A system is added once per qualifying element, so a
                        // repeated model adds it repeatedly.
                        if (system != null && (parameters.requestedMcfSections?.Contains(elem.mcfSectionInd) ?? elem.model == defaultSectionModel))
                        {
                            systems.Add(system);
                            clusterIndsLASubSystem[clustersIndex] = false;
                        }
                    }
                    clustersIndex++;

                    // The ContainsKey test on the plain model name admits each system model once.
                    // Bar elements always reach the second branch because their plain name is
                    // never stored.
                    if (!clusterIndsLASubSystem1.ContainsKey(elem.model) && !hybridSys)
                    {
                        clusterIndsLASubSystem1.Add(elem.model, hybridSys);
                    }
                    else if (!clusterIndsLASubSystem1.ContainsKey(elem.model) && hybridSys)
                    {
                        // sub1Ind counts bar elements across the whole cluster, not per model.
                        // Bars A, B, A therefore give the keys A_1, B_2 and A_3.
                        string keyModel = elem.model + "_" + sub1Ind.ToString();

                        clusterIndsLASubSystem1.Add(keyModel, hybridSys);
                        sub1Ind++;
                    }
                }

                // Every selected system must carry external set data, and this is checked before
                // any numbering work.
                foreach (LatitudeSystem system in systems)
                {
                    if (system.Iext_set == null || system.Iext_set.Count() == 0)
                    {
                        return Utils.JsonToHttpResponseFormatter<string>("MCF requires External Set data", HttpStatusCode.BadRequest);
                    }
                }

                // A cluster of at most two elements, with one selected system entry and a bar, is
                // refused if any external set of that system has a single filter group.
                if (parameters.cluster.lineArrayElements.Count <= 2 && systems.Count == 1 &&
                flaggedBar)
                {
                    foreach (LatitudeSystem system in systems)
                    {
                        foreach (SysExternalSet es in system.Iext_set)
                        {
                            if (es.filt_groups_N == 1)
                            {
                                return Utils.JsonToHttpResponseFormatter<string>("MCF calculation with only one input channel is not allowed", HttpStatusCode.BadRequest);
                            }
                        }
                    }
                }

                // Maps each section key to a 1-based section number. The first system key takes 1
                // and each later system key takes the next number. A bar key takes the current
                // number without advancing it, so it shares the section of the system key before
                // it. Keys A, X_1, B, X_2, C give 1, 1, 2, 2, 3; keys X_1, A, B give 1, 1, 2.
                Dictionary <string, ushort> clusterIndsLASubSystem2 = new Dictionary<string, ushort>();
                ushort clusterIndex = 1;

                bool flagBar = false;
                bool flagSystem = false;
                foreach (string elem in clusterIndsLASubSystem1.Keys)
                {
                    if (!clusterIndsLASubSystem2.ContainsKey(elem))
                    {
                        if (clusterIndsLASubSystem1[elem])
                        {
                            // flagBar only toggles, while flagSystem stays set once set. From then
                            // on only system keys advance the number.
                            if (flagBar == false && flagSystem == false)
                            {
                                flagBar = true;
                            }
                            else
                            {
                                flagBar = false;
                            }

                            clusterIndsLASubSystem2.Add(elem, clusterIndex);
                        }
                        else
                        {
                            if (flagBar && flagSystem == false)
                            {
                                clusterIndsLASubSystem2.Add(elem, clusterIndex);
                                flagSystem = true;
                            }
                            else if (flagBar == false && flagSystem == false)
                            {
                                clusterIndsLASubSystem2.Add(elem, clusterIndex);
                                flagSystem = true;
                            }
                            else
                            {
                                // clusterIndex += 1 yields the incremented value, so this key gets
                                // the next number and the counter keeps it.
                                clusterIndsLASubSystem2.Add(elem, clusterIndex += 1);
                            }
                        }
                    }
                }

                // minInd counts the distinct non-bar models whose element arrived with section
                // index 0. The test reads element i before that element is overwritten in the same
                // pass.
                ushort minInd = 0;
                // The suffix counter restarts at 1, so this second walk over the elements rebuilds
                // the same X_1, X_2 keys in the same order as the first walk.
                sub1Ind = 1;
                Dictionary<string, bool> modelVerifier = new Dictionary<string, bool>();

                for (int i = 0; i < parameters.cluster.lineArrayElements.Count; i++)
                {
                    if (parameters.cluster.lineArrayElements[i].mcfSectionInd == 0 &&
                        clusterIndsLASubSystem[i] == false &&
                        !modelVerifier.ContainsKey(parameters.cluster.lineArrayElements[i].model))
                    {
                        minInd += 1;
                        modelVerifier.Add(parameters.cluster.lineArrayElements[i].model, true);
                    }
                    if (clusterIndsLASubSystem[i])
                    {
                        string model = parameters.cluster.lineArrayElements[i].model + "_" + sub1Ind.ToString();
                        // Section indexes are overwritten in the request itself, so every later
                        // step reads the derived numbering rather than the caller's.
                        parameters.cluster.lineArrayElements[i].mcfSectionInd = clusterIndsLASubSystem2[model];
                        sub1Ind++;
                    }
                    else
                    {
                        parameters.cluster.lineArrayElements[i].mcfSectionInd = clusterIndsLASubSystem2[parameters.cluster.lineArrayElements[i].model];
                    }
                }


                // Requested sections are shifted by minInd. For example, a request of [1] with two
                // distinct system models sent at section 0 gives minInd 2, and the request becomes
                // [3]. The sum is cast back to ushort.
                if (parameters.requestedMcfSections != null && parameters.requestedMcfSections.Count() > 0)
                {
                    List<ushort> mcfSecs = new List<ushort>();
                    for (int i = 0; i < parameters.requestedMcfSections.Count(); i++)
                    {
                        mcfSecs.Add((ushort)(parameters.requestedMcfSections[i] + minInd));
                    }

                    parameters.requestedMcfSections = mcfSecs.ToArray();
                }

                // A null or empty request list means section 1 only.
                if (parameters.requestedMcfSections == null || parameters.requestedMcfSections.Count() == 0)
                {
                    parameters.requestedMcfSections = new ushort[1];
                    parameters.requestedMcfSections[0] = 1;
                }

                // Each requested section must equal at least one element's rewritten
                // mcfSectionInd; otherwise the request is refused with 400.
                foreach (ushort el in parameters.requestedMcfSections)
                {
                    if (!parameters.cluster.lineArrayElements.Select(x => x.mcfSectionInd).Distinct().ToList().Contains(el))
                    {
                        return Utils.JsonToHttpResponseFormatter<string>("MCF required section is not coherent with line array MFC section index", HttpStatusCode.BadRequest);
                    }
                }

                int numberMcfSections = parameters.requestedMcfSections.Count();

                // The cluster is built from every bar and box in the pack, not only those this
                // request uses, together with the converted settings.
                LatitudeCluster cluster = LineArrayEngine.CreateCluster(
                    "my-cluster",
                    speakerPack.bars.ToArray(),
                    speakerPack.boxes.ToArray(),
                    settings.Item1,
                    settings.Item2);

                // LINE mode gives coherent = false, and every other mode gives true.
                bool coherent = (parameters.cluster.mode == ClusterMode.LINE) ? false : true;

                // Target points are copied one for one, keeping the request order.
                MISADEX.SM.MultiChannelTarget[] targetFunction = parameters.targetFunction.Select(x => new MISADEX.SM.MultiChannelTarget { dB = x.dB, Frequency = x.frequency }).ToArray();
                SignalShape[] signalShape;
                // Without a signal shape, a flat 0 dB line from 20 Hz to 20000 Hz is used.
                if (parameters.signalShape != null)
                {
                    signalShape = parameters.signalShape.Select(x => new MISADEX.SM.SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();
                }
                else
                {
                    signalShape = new SignalShape[] 
                    {
                        new SignalShape { dB = 0, Frequency = 20},
                        new SignalShape { dB = 0, Frequency = 20000}
                    };
                }

                double[] dumpingFrequencies = parameters.dumpingFrequencies;
                double[] dumpingValues = parameters.dumpingValues;
                ushort numberOfSections = (ushort)numberMcfSections;
                if (parameters.sampleRate <= 0)
                {
                    // Accept the 48kHz by default.
                    parameters.sampleRate = 48000;
                }

                if (parameters.tapsNumber <= 0)
                {
                    // Accept the 384 taps default.
                    parameters.tapsNumber = 384;
                }

                // includeDelays == true maps null to 0. The engine takes these flags as bytes.
                byte convertedIncludeDelays = (parameters.includeDelays == true) ? (byte)1 : (byte)0;

                // Nullable tuning values fall back to 0.5 for the relaxation coefficient, 5 for
                // the low-pass threshold in dB, and 0 for the high-frequency avoidance flag.
                double convertedAirAbsRelaxCoeff = (parameters.airAbsRelaxCoeff != null) ? (double)parameters.airAbsRelaxCoeff : 0.5;
                double convertedLpThreshDb = (parameters.lpThreshDb != null) ? (double)parameters.lpThreshDb : 5;
                byte convertedAvoidAlsoHf = (parameters.avoidanceAlsoHf ?? false) ? (byte)1 : (byte)0;

                // The engine returns the real filter as Item1 and the plot data as Item2. The
                // section count equals the number of requested sections after defaulting, and the
                // sections passed are the shifted list.
                Tuple<MultiChannelFilterReal, PlotData> multiChannelFilter =
                    MultiChannelFilteringSectionEngine.MultiChannelFilteringMultiSection(
                        systems,
                        parameters.visualizationSmoothing,
                        parameters.resolution,
                        parameters.ambientSettings.temperature,
                        parameters.ambientSettings.humidity,
                        parameters.ambientSettings.pressure,
                        cluster,
                        settings.Item1,
                        speakerPack.csysArrayPtrOnResolution[(int)parameters.resolution],
                        coherent,
                        numberOfSections,
                        areas,
                        parameters.metricSet,
                        dumpingFrequencies,
                        dumpingValues,
                        parameters.gradientStepsNumber,
                        parameters.transitionFrequency,
                        parameters.transitionWidth,
                        parameters.targetMode,
                        parameters.airAbsorptionEnabled,
                        (MISADEX.SM.InputLevelMode)parameters.inputLevelMode,
                        parameters.inputLevel,
                        (MISADEX.SM.WeightingCurveMode)parameters.weightingCurveMode,
                        (MISADEX.SM.FiltersWeightingMode)parameters.filtersWeightingMode,
                        targetFunction,
                        signalShape,
                        mcfSectionIndexes,
                        (MISADEX.SM.DumpingMode)parameters.dumpingMode,
                        parameters.intensity,
                        parameters.maxOptHighFrequency,
                        parameters.maxOptHighFrequencyWidth,
                        parameters.requestedMcfSections,
                        parameters.sampleRate,
                        parameters.tapsNumber,
                        convertedIncludeDelays,
                        convertedAirAbsRelaxCoeff,
                        convertedLpThreshDb,
                        convertedAvoidAlsoHf,
                        "endpoint");

                MultiChannelFilterResponseData multiChannelFilterResponseData = new MultiChannelFilterResponseData
                {
                    plotData = multiChannelFilter.Item2,
                    filter = multiChannelFilter.Item1
                };

                return Utils.JsonToHttpResponseFormatter<MultiChannelFilterResponseData>(multiChannelFilterResponseData, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException uae)
            {
                // Access failures give 401 with an empty body.
                Log.Error(uae);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its full text and gives 500 with an empty
                // body.
                Log.Error("[PUT] Multi channel multi section filtering ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Matrix handler. It repeats the single-cluster handler's area, selection and renumbering
        /// steps for each cluster of the matrix, then builds a clusters matrix and runs the 3D
        /// engine. Areas carry only points, and each area's audience mode becomes its metric. Its
        /// section rule differs: system keys never advance the number, while the second and later
        /// bar keys do.
        /// </summary>
        [Route("multichannel-filtering-3d-matrix")]
        [HttpPut][BearerTokenFilter]
        [ResponseType(typeof(MultiChannelFilter3DResponseData))]
        public HttpResponseMessage MultiChannelFiltering3DMatrix(Types.Requests.MultiChannelFiltering3DMatrixRequestData parameters)
        {
            try
            {
                Log.Info("[PUT] MultiChannelFiltering3DMatrix 1.1");
                // Systems for all clusters are loaded before the speaker pack is read.
                foreach (SmartClusterSettings scs in parameters.matrix.matrixElements)
                {
                    LoadSystemsOnDemandFromRequest(scs);
                }

                SpeakerPack speakerPack = Session.SpeakerPack;

                AreaTestPoints[] areas = new AreaTestPoints[parameters.areas.Count()];
                for (int i = 0; i < parameters.areas.Count(); i++)
                {
                    LatitudeAudienceArea la = parameters.areas[i];
                    areas[i] = new AreaTestPoints();
                    if (la.testpoints.Count > 0)
                    {
                        areas[i].points = new double[la.testpoints.Count, 3];
                        for (int j = 0; j < la.testpoints.Count; j++)
                        {
                            areas[i].points[j, 0] = la.testpoints[j].x;
                            areas[i].points[j, 1] = la.testpoints[j].y;
                            areas[i].points[j, 2] = la.testpoints[j].z;
                        }
                    }
                    else
                    {
                        // One area without test points refuses the whole matrix request with 400.
                        return Utils.JsonToHttpResponseFormatter<string>("MCF matrix requires test points for every area", HttpStatusCode.BadRequest);
                    }
                }

                // One metric per area, in area order, taken from audienceMode cast to short.
                short[] metrics = new short[parameters.areas.Count()];
                int ind = 0;
                foreach (LatitudeAudienceArea el in parameters.areas)
                {
                    metrics[ind] = (short)el.audienceMode;
                    ind++;
                }

                // Each cluster overwrites coherent at the end of the loop, so the last cluster's
                // mode decides it.
                bool coherent = true;

                // Each cluster overwrites this value, so the engine receives only the last
                // cluster's mechanical settings.
                MechanicalArraySettings mechanicalArraySettings = null;

                // One list serves all clusters. Selections accumulate, so the external set check
                // and the one-system count below also see systems from earlier clusters.
                List<LatitudeSystem> systems = new List<LatitudeSystem>();

                foreach (SmartClusterSettings scs in parameters.matrix.matrixElements)
                {
                    mechanicalArraySettings = LatitudeDataProvider.SettingsConverter(
                    scs, speakerPack.bars, speakerPack.mecSys).Item1;

                    lock (speakerPack.locker)
                    {
                        LatitudeDataProvider.CsysResolutionHelper(scs, null, speakerPack, (int)parameters.resolution);
                    }
                }

                // The maps and counters below restart for each cluster, but systems and
                // parameters.requestedMcfSections carry over between clusters.
                foreach (SmartClusterSettings scs in parameters.matrix.matrixElements)
                {
                    Dictionary<int, bool> clusterIndsLASubSystem = new Dictionary<int, bool>();
                    Dictionary<string, bool> clusterIndsLASubSystem1 = new Dictionary<string, bool>();

                    bool flaggedBar = false;
                    int clustersIndex = 0;

                    int sub1Ind = 1;
                    // With no sections requested, section 1 is computed: the models named before the second bar.
                    List<string> defaultSectionModels = scs.lineArrayElements.TakeWhile((e, i) => scs.lineArrayElements.Take(i + 1).Count(b => speakerPack.bars.Any(x => x != null && x.name == b.model)) < 2).Select(e => e.model).ToList();

                    // Default models example: elements X, A, B, Y, C with bars X and Y give X, A,
                    // B, so A and B qualify and C does not. This fallback applies only while
                    // requestedMcfSections is null. The steps below always leave that list
                    // non-null, so at most the first cluster uses it.
                    foreach (SpeakerFrameSettings elem in scs.lineArrayElements)
                    {
                        bool hybridSys = false;
                        clusterIndsLASubSystem.Add(clustersIndex, false);
                        if (speakerPack.bars.FirstOrDefault(x => x != null && x.name == elem.model) != null)
                        {
                            clusterIndsLASubSystem[clustersIndex] = true;
                            hybridSys = true;
                            flaggedBar = true;
                        }
                        else
                        {
                            LatitudeSystem system = speakerPack.sys.FirstOrDefault(x => x != null && x.name == elem.model);

                            if (system != null && (parameters.requestedMcfSections?.Contains(elem.mcfSectionInd) ?? defaultSectionModels.Contains(elem.model)))
                            {
                                systems.Add(system);
                                clusterIndsLASubSystem[clustersIndex] = false;
                            }
                        }
                        clustersIndex++;

                        if (!clusterIndsLASubSystem1.ContainsKey(elem.model) && !hybridSys)
                        {
                            clusterIndsLASubSystem1.Add(elem.model, hybridSys);
                        }
                        else if (!clusterIndsLASubSystem1.ContainsKey(elem.model) && hybridSys)
                        {
                            string keyModel = elem.model + "_" + sub1Ind.ToString();

                            clusterIndsLASubSystem1.Add(keyModel, hybridSys);
                            sub1Ind++;
                        }
                    }

                    foreach (LatitudeSystem system in systems)
                    {
                        if (system.Iext_set == null || system.Iext_set.Count() == 0)
                        {
                            return Utils.JsonToHttpResponseFormatter<string>("MCF matrix requires External Set data", HttpStatusCode.BadRequest);
                        }
                    }

                    if (scs.lineArrayElements.Count <= 2 && systems.Count == 1 &&
                    flaggedBar)
                    {
                        foreach (LatitudeSystem system in systems)
                        {
                            foreach (SysExternalSet es in system.Iext_set)
                            {
                                if (es.filt_groups_N == 1)
                                {
                                    return Utils.JsonToHttpResponseFormatter<string>("MCF matrix calculation with only one input channel is not allowed", HttpStatusCode.BadRequest);
                                }
                            }
                        }
                    }

                    // The first bar key takes the current number, each later bar key takes the
                    // next number, and system keys take the current number. Keys A, X_1, B, X_2, C
                    // give 1, 1, 1, 2, 2, so a system joins the section of the bar before it.
                    Dictionary<string, ushort> clusterIndsLASubSystem2 = new Dictionary<string, ushort>();
                    ushort clusterIndex = 1;
                    bool clusterIndexTrigger = false;

                    foreach (string elem in clusterIndsLASubSystem1.Keys)
                    {
                        if (clusterIndsLASubSystem1[elem] && clusterIndexTrigger == false)
                        {
                            clusterIndsLASubSystem2.Add(elem, clusterIndex);
                            clusterIndexTrigger = true;
                        }
                        else if (clusterIndsLASubSystem1[elem] && clusterIndexTrigger == true)
                        {
                            // The prefix-style += returns the advanced number, so a second bar
                            // opens a new section.
                            clusterIndsLASubSystem2.Add(elem, clusterIndex += 1);
                        }
                        else if (!clusterIndsLASubSystem1[elem])
                        {
                            clusterIndsLASubSystem2.Add(elem, clusterIndex);
                        }
                    }

                    // Same minInd and rewrite pass as the single-cluster handler, applied to this
                    // cluster's elements.
                    ushort minInd = 0;
                    sub1Ind = 1;
                    Dictionary<string, bool> outputSysWithMultipleInput = new Dictionary<string, bool>();

                    for (int i = 0; i < scs.lineArrayElements.Count; i++)
                    {
                        if (scs.lineArrayElements[i].mcfSectionInd == 0 &&
                        clusterIndsLASubSystem[i] == false &&
                        !outputSysWithMultipleInput.ContainsKey(scs.lineArrayElements[i].model))
                        {
                            minInd += 1;
                            outputSysWithMultipleInput.Add(scs.lineArrayElements[i].model, true);
                        }
                        if (clusterIndsLASubSystem[i])
                        {
                            string model = scs.lineArrayElements[i].model + "_" + sub1Ind.ToString();
                            // These writes land in parameters.matrix, which CreateClustersMatrix
                            // reads after the loop.
                            scs.lineArrayElements[i].mcfSectionInd = clusterIndsLASubSystem2[model];
                            sub1Ind++;
                        }
                        else
                        {
                            scs.lineArrayElements[i].mcfSectionInd = clusterIndsLASubSystem2[scs.lineArrayElements[i].model];
                        }
                    }

                    // The shift writes back to parameters. With several clusters, each cluster
                    // adds its own minInd to values already shifted by earlier clusters, and later
                    // clusters select and check against those shifted numbers.
                    if (parameters.requestedMcfSections != null && parameters.requestedMcfSections.Count() > 0)
                    {
                        List<ushort> mcfSecs = new List<ushort>();
                        for (int i = 0; i < parameters.requestedMcfSections.Count(); i++)
                        {
                            mcfSecs.Add((ushort)(parameters.requestedMcfSections[i] + minInd));
                        }

                        parameters.requestedMcfSections = mcfSecs.ToArray();
                    }

                    if (parameters.requestedMcfSections == null || parameters.requestedMcfSections.Count() == 0)
                    {
                        parameters.requestedMcfSections = new ushort[1];
                        parameters.requestedMcfSections[0] = 1;
                    }

                    // The check uses only this cluster's elements and runs once per cluster, so a
                    // requested section must exist in every cluster.
                    foreach (ushort el in parameters.requestedMcfSections)
                    {
                        if (!scs.lineArrayElements.Select(x => x.mcfSectionInd).Distinct().ToList().Contains(el))
                        {
                            return Utils.JsonToHttpResponseFormatter<string>("MCF matrix required section is not coherent with line array MCF section index", HttpStatusCode.BadRequest);
                        }
                    }

                    coherent = (scs.mode == ClusterMode.LINE) ? false : true;
                }

                LatitudeCluster cluster = null;
                // The matrix is built from the request with its rewritten section indexes. The
                // cluster used is the one under the first key of the result, and indexing an empty
                // result throws.
                if (parameters.matrix.matrixElements != null)
                {
                    var solutionsMatrix = LineArrayEngine.CreateClustersMatrix(
                        new SmartClusterMatrix[] { parameters.matrix },
                        (int)parameters.resolution,
                        speakerPack);

                    cluster = solutionsMatrix[solutionsMatrix.Keys.ToArray()[0]];
                }


                // The section count comes from the list left after the last cluster's shift and
                // defaulting.
                int numberMcfSections = parameters.requestedMcfSections.Count();

                // Target points are copied one for one, keeping the request order.
                MISADEX.SM.MultiChannelTarget[] target = parameters.targetFunction.Select(x => new MISADEX.SM.MultiChannelTarget { dB = x.dB, Frequency = x.frequency }).ToArray();
                SignalShape[] signalShape;
                if (parameters.signalShape != null)
                {
                    signalShape = parameters.signalShape.Select(x => new SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();
                }
                else
                {
                    // Same flat 0 dB default from 20 Hz to 20000 Hz as the single-cluster handler.
                    signalShape = new SignalShape[]
                    {
                        new SignalShape { dB = 0, Frequency = 20},
                        new SignalShape { dB = 0, Frequency = 20000}
                    };
                }

                double[] dumpingFrequencies = parameters.dumpingFrequencies;
                double[] dumpingValues = parameters.dumpingValues;
                ushort numberOfSections = (ushort)numberMcfSections;
                if (parameters.sampleRate <= 0)
                {
                    // Accept the 48kHz by default.
                    parameters.sampleRate = 48000;
                }

                if (parameters.tapsNumber <= 0)
                {
                    // Accept the 384 taps default.
                    parameters.tapsNumber = 384;
                }

                // The engine returns the filter as Item1 and the 3D plot data as Item2. Besides
                // the converted areas, it also receives the request areas themselves and a fixed
                // caller tag string.
                Tuple<MultiChannelFilterReal, PlotData3D> multiChannelFilter =
                    MultiChannelFiltering3DEngine.MultiChannelFiltering3DMatrix(
                        systems,
                        parameters.visualizationSmoothing,
                        parameters.resolution,
                        parameters.ambientSettings.temperature,
                        parameters.ambientSettings.humidity,
                        parameters.ambientSettings.pressure,
                        cluster,
                        mechanicalArraySettings,
                        speakerPack.csysArrayPtrOnResolution[(int)parameters.resolution],
                        coherent,
                        numberOfSections,
                        areas,
                        parameters.decayLaw,
                        metrics,
                        parameters.metricSet,
                        dumpingFrequencies,
                        dumpingValues,
                        parameters.gradientStepsNumber,
                        parameters.distanceDifferenceThreshold,
                        parameters.heightDifferenceThreshold,
                        parameters.targetMode,
                        parameters.airAbsorptionEnabled,
                        (MISADEX.SM.InputLevelMode)parameters.inputLevelMode,
                        parameters.inputLevel,
                        (MISADEX.SM.WeightingCurveMode)parameters.weightingCurveMode,
                        (MISADEX.SM.FiltersWeightingMode)parameters.filtersWeightingMode,
                        (MISADEX.SM.SplTargetMode)parameters.splTargetMode,
                        target,
                        signalShape,
                        (MISADEX.SM.DumpingMode)parameters.dumpingMode,
                        parameters.intensity,
                        parameters.maxOptHighFrequency,
                        parameters.maxOptHighFrequencyWidth,
                        parameters.reductionOfDeltaSPL,
                        parameters.decayLawThreshold,
                        parameters.targetSPLDelta,
                        parameters.requestedMcfSections,
                        parameters.sampleRate,
                        parameters.tapsNumber,
                        parameters.audienceWeight,
                        parameters.gradientOnlyMagnitude,
                        "postman",
                        parameters.areas);

                MultiChannelFilter3DResponseData multiChannelFilter3DResponseData = new MultiChannelFilter3DResponseData
                {
                    plotData = multiChannelFilter.Item2,
                    filter = multiChannelFilter.Item1
                };

                return Utils.JsonToHttpResponseFormatter<MultiChannelFilter3DResponseData>(multiChannelFilter3DResponseData, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException uae)
            {
                // Access failures give 401 with an empty body.
                Log.Error(uae);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its full text and gives 500 with an empty
                // body.
                Log.Error("[PUT] MultiChannelFiltering3DMatrix ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
    }
}
