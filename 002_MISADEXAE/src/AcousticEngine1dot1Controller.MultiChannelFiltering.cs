/*
 * Serves two PUT endpoints that compute multi-channel FIR filters and per-section response plots
 * for a line-array cluster. Each handler calls LoadSystemsOnDemandFromRequest, reads
 * Session.SpeakerPack and converts the request geometry into engine arrays. It then picks the
 * systems whose elements belong to the requested sections, validates them, renumbers every
 * element's section index, and shifts and checks the requested section indexes. Finally it calls a
 * filtering engine and wraps the engine's two-part result as JSON. The first handler works on 2D
 * segment sections and the second on 3D test-point areas; they differ mainly in how section
 * numbers are handed out. Both rewrite the request's cluster elements and requested-section array
 * before passing them on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using MISADEX.AE.Types.Responses;
using MISADEX.AE.Types.Requests;
using MISADEX.CR.CPL;
using MISADEX.SM;
using System.Web.Http;
using System.Web.Http.Description;
using MISADEX.SM.Types;
using SignalShape = MISADEX.SM.SignalShape;
using MultiChannelTarget = MISADEX.SM.MultiChannelTarget;

namespace MISADEX.AE
{
    public partial class AcousticEngine1dot1Controller : ControllerBase
    {
        #region Enhanced Multi Channel Filtering 
        /// <summary>
        /// With no sections requested, section 1 is computed: the model of the cluster's first
        /// element that is not a bar.
        /// </summary>
        private static string DefaultSectionModel(SmartClusterSettings cluster, SpeakerPack pack)
        {
            // Returns the model of the first element for which no non-null bar in the pack has the
            // same name, or null when the element list is empty or every element is a bar. Callers
            // use it only when requestedMcfSections is null, so that requestedSystems then gets
            // every non-bar element whose model equals this one.
            return cluster.lineArrayElements.FirstOrDefault(e => pack.bars.FirstOrDefault(x => x != null && x.name == e.model) == null)?.model;
        }


        /// <summary>
        /// This endpoint is dedicated for FilterTunings and Magnitudes calculation, 
        /// taking into consideration SPLTargetMode, FilterType, InputLevelWeightingMode, 
        /// FilterWeightingMode and DumpingMode. This function calculates filter tunings 
        /// and magnitudes for each input channel as separate units and for each target sections
        /// also as a separate entity.
        /// </summary>
        /// <param name="parameters"> Input Parameters </param>
        /// <returns> FIR filter for each channel and response per audience sections in (X,Y) pairs with additional
        /// parameters indicating target functions plot </returns>
        /// <response code="200">Operation Succeeded </response>
        /// <response code="400">Bad Input Parameters</response>
        /// <response code="403">Overshoot or first distance out of range</response>
        /// <response code="500">Internal Server Error</response>
        [Route("multichannel-filtering")]
        [ResponseType(typeof(MultiChannelFilterResponseData))]
        [HttpPut]
        [BearerTokenFilter]
        public HttpResponseMessage MultiChannelFiltering(MultiChannelFilteringRequestData parameters)
        {
            // Failure paths below return a response rather than throwing. Validation failures
            // return 403 or 400 with a message, an UnauthorizedAccessException becomes an empty
            // 401, and any other exception becomes an empty 500.
            try
            {
                Log.Info("[PUT] Multi channel filtering 1.1");
                // Called before Session.SpeakerPack is read, since the bar, system and box lists
                // looked up by model name below come from that pack.
                LoadSystemsOnDemandFromRequest(parameters.cluster);
                var spPack = Session.SpeakerPack;

                // Overshoot above 10 is refused with 403 (Forbidden), matching the documented
                // response code; only the upper bound is tested here.
                if (parameters.overshoot > 10)
                {
                    Log.Error("Overshoot is out of range [0-10], received {0}", parameters.overshoot);
                    return Utils.JsonToHttpResponseFormatter("Overshoot out of range. Must be <=10", HttpStatusCode.Forbidden);
                }
                // A negative first distance is likewise refused with 403; zero is accepted.
                if (parameters.firstDistance < 0)
                {
                    Log.Error("First distance is out of range [>=0], received {0}", parameters.firstDistance);
                    return Utils.JsonToHttpResponseFormatter("firstDistance out of range. Must be >=0", HttpStatusCode.Forbidden);
                }

                // One Segment per requested section, kept in request order. A section with no
                // segments keeps its segm unset and is still passed to the engine in its position.
                var sections = new Segment[parameters.sections.Count()];
                var decayLawType = parameters.decayLaw;

                for (var i = 0; i < parameters.sections.Count(); i++)
                {
                    var section = parameters.sections[i];
                    sections[i] = new Segment();
                    if (section.segments.Count > 0)
                    {
                        // segm is indexed [segment, coordinate, endpoint], where coordinate 0, 1,
                        // 2 is x, y, z and endpoint 0 or 1 is the segment's first or second point.
                        // A segment from (0,0,1) to (4,0,1) therefore stores segm[j,0,1] = 4. Only
                        // points[0] and points[1] of each segment are read.
                        sections[i].segm = new double[section.segments.Count, 3, 2];
                        for (var j = 0; j < section.segments.Count; j++)
                        {
                            sections[i].segm[j, 0, 0] = section.segments[j].points[0].x;
                            sections[i].segm[j, 1, 0] = section.segments[j].points[0].y;
                            sections[i].segm[j, 2, 0] = section.segments[j].points[0].z;
                            sections[i].segm[j, 0, 1] = section.segments[j].points[1].x;
                            sections[i].segm[j, 1, 1] = section.segments[j].points[1].y;
                            sections[i].segm[j, 2, 1] = section.segments[j].points[1].z;
                        }
                    }
                }

                // audienceModes runs parallel to sections: entry n is the audience mode of section
                // n, narrowed to short for the engine.
                var audienceModes = new short[parameters.sections.Count()];
                
                var sectionIndex = 0;
                foreach (var section in parameters.sections)
                {
                    audienceModes[sectionIndex] = (short)section.audienceMode;
                    sectionIndex++;
                }
                
                // Channel indexes of every cluster element after the first; elements on channels
                // 1, 2, 3 yield {2, 3}.
                var areaIndexes = parameters.cluster.lineArrayElements.Skip(1).Select(x => x.channelInd).ToArray();
                // settings is a pair: Item1 feeds both CreateCluster and the engine call, while
                // Item2 feeds only CreateCluster.
                var settings = LatitudeDataProvider.SettingsConverter(parameters.cluster, spPack.bars, spPack.mecSys);
                // The helper works on the pack for the requested resolution, and holding the
                // pack's locker keeps it from running alongside other code that takes the same
                // lock. The engine call later reads spPack.csysArrayPtrOnResolution at that same
                // resolution index.
                lock (spPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(parameters.cluster,
                        null, spPack, (int)parameters.resolution);
                }

                // requestedSystems gets the pack system of each non-bar element chosen for
                // filtering, and isArrayItem marks per element position whether the element is a
                // bar. duplicateSystems holds one key per distinct non-bar model plus one key per
                // bar element, valued true for bars.
                var requestedSystems = new List<LatitudeSystem>();
                var isArrayItem = new Dictionary<int, bool>();
                var duplicateSystems = new Dictionary<string, bool>();
                var hasAnyArrayAndLineArrayItems = false;
                var defaultSectionModel = DefaultSectionModel(parameters.cluster, spPack);
                int elementIndex = 0;
                int barNumber = 1;

                // This pass compares each element's incoming mcfSectionInd with the incoming
                // requestedMcfSections, before both are rewritten further down.
                foreach (var elem in parameters.cluster.lineArrayElements)
                {
                    var isBar = false;
                    isArrayItem.Add(elementIndex, false);
                    // An element whose model names a bar counts as a bar; otherwise its model is
                    // looked up among the pack's systems.
                    if (spPack.bars.FirstOrDefault(x => x != null && x.name == elem.model) != null)
                    {
                        isArrayItem[elementIndex] = true;
                        isBar = true;
                        hasAnyArrayAndLineArrayItems = true;
                    }
                    else
                    {
                        var lsys = spPack.sys.FirstOrDefault(x => x != null && x.name == elem.model);
                        // When requestedMcfSections is given, the element is chosen if its section
                        // index is in that array, so an empty array chooses none. When it is null,
                        // the element is chosen if its model equals the default section model.
                        // Elements whose model matches no system are skipped here but still get a
                        // duplicateSystems key.
                        if (lsys != null && (parameters.requestedMcfSections?.Contains(elem.mcfSectionInd) ?? elem.model == defaultSectionModel))
                        {
                            requestedSystems.Add(lsys);
                            isArrayItem[elementIndex] = false;
                        }
                    }
                    elementIndex++;

                    // A non-bar model is keyed once however many elements share it, so two
                    // elements of model M give the single key M.
                    if (!duplicateSystems.ContainsKey(elem.model) && !isBar)
                    {
                        duplicateSystems.Add(elem.model, isBar);
                    }
                    else if (!duplicateSystems.ContainsKey(elem.model) & isBar)
                    {
                        var modelName = elem.model + "_" + barNumber;
                        duplicateSystems.Add(modelName, isBar);
                        barNumber++;
                    }
                }
                
                // Every chosen system must carry External Set data; the first one without it ends
                // the request with 400.
                foreach (var system in requestedSystems)
                {
                    if (system.Iext_set == null || system.Iext_set.Count() == 0)
                    {
                        return Utils.JsonToHttpResponseFormatter(
                            "MCF requires External Set data", HttpStatusCode.BadRequest);
                    }
                }

                // For a cluster of at most two elements, with exactly one chosen system and at
                // least one bar, an External Set entry with a single filter group means only one
                // input channel, which is refused with 400.
                if (parameters.cluster.lineArrayElements.Count <= 2 && requestedSystems.Count == 1 &&
                    hasAnyArrayAndLineArrayItems)
                {
                    foreach (var lsys in requestedSystems)
                    {
                        foreach (var filshdata in lsys.Iext_set)
                        {
                            if (filshdata.filt_groups_N == 1)
                            {
                                return Utils.JsonToHttpResponseFormatter("MCF calculation with only one input channel is not allowed", HttpStatusCode.BadRequest);
                            }
                        }
                    }

                }
                
                // Hands out a section number per duplicateSystems key, walking the keys in the
                // dictionary's enumeration order. Bars take the current number, the first non-bar
                // key takes it too, and each later non-bar key takes the next one. Example: keys
                // B_1, M1, M2, C_2 get 1, 1, 2, 2.
                var numbering = new Dictionary<string, ushort>();
                ushort increment = 1;
                bool arrayHasSection = false, lineHasSection = false;
                foreach (var key in duplicateSystems.Keys)
                {
                    if (!numbering.ContainsKey(key))
                    {
                        if (duplicateSystems[key])
                        {
                            // arrayHasSection is set by a bar seen before any non-bar key and
                            // cleared by any bar after that. Both non-bar branches that follow
                            // give the first non-bar key the current number and set
                            // lineHasSection.
                            if (!arrayHasSection && !lineHasSection)
                            {
                                arrayHasSection = true;
                            }
                            else
                            {
                                arrayHasSection = false;
                            }
                            numbering.Add(key, increment);
                        }
                        else
                        {
                            if (arrayHasSection && !lineHasSection)
                            {
                                numbering.Add(key, increment);
                                lineHasSection = true;
                            }
                            else if (!arrayHasSection && !lineHasSection)
                            {
                                numbering.Add(key, increment);
                                lineHasSection = true;
                            }
                            else
                            {
                                // Pre-increment stores the raised value, so numbers handed out
                                // only grow and every later bar shares the latest one.
                                numbering.Add(key, increment += 1);
                            }
                        }
                    }
                }
                // reqIndexes collects the shifted requested sections. numberofArrayMcfSections
                // counts distinct non-bar models that arrived with section index 0.
                List<ushort> reqIndexes = new List<ushort>();
                ushort numberofArrayMcfSections = 0;
                barNumber = 1;
                Dictionary<string, bool> countedLineArrayModels = new Dictionary<string, bool>();
                for (int i = 0; i < parameters.cluster.lineArrayElements.Count; i++)
                {
                    // The zero test reads mcfSectionInd before this same iteration overwrites it,
                    // so it sees the value the client sent. Models M1 and M2 both arriving with
                    // index 0 give a count of 2, even if M1 sits on several elements.
                    if (parameters.cluster.lineArrayElements[i].mcfSectionInd == 0 && !isArrayItem[i] && !countedLineArrayModels.ContainsKey(parameters.cluster.lineArrayElements[i].model))
                    {
                        numberofArrayMcfSections++;
                        countedLineArrayModels.Add(parameters.cluster.lineArrayElements[i].model, true);
                    }
                    // Bar keys are rebuilt as model_N with N counting bar elements from 1,
                    // matching the first pass, so each bar element takes its own number from
                    // numbering.
                    if (isArrayItem[i])
                    {
                        string modelName = parameters.cluster.lineArrayElements[i].model + "_" + barNumber;
                        parameters.cluster.lineArrayElements[i].mcfSectionInd = numbering[modelName];
                        barNumber++;
                    }
                    else
                    {
                        // Non-bar elements take the number of their model, so all elements of one
                        // model land in the same section.
                        parameters.cluster.lineArrayElements[i].mcfSectionInd = numbering[parameters.cluster.lineArrayElements[i].model];
                    }
                }
                // Client section indexes are shifted by the count of zero-indexed non-bar models,
                // so a request of {1} with a count of 2 becomes {3}. A null or empty array is left
                // for the default below.
                if (parameters.requestedMcfSections != null && parameters.requestedMcfSections.Count() > 0)
                {
                    for (int k = 0; k < parameters.requestedMcfSections.Count(); k++)
                    {
                        reqIndexes.Add((ushort)(parameters.requestedMcfSections[k] + numberofArrayMcfSections));
                    }
                    parameters.requestedMcfSections = reqIndexes.ToArray();
                }
                #region SET REQUESTED MCF SECTIONS IF NOT SET
                // With nothing requested, section 1 is used, which is the number the renumbering
                // gives the first key.
                if (parameters.requestedMcfSections == null || parameters.requestedMcfSections.Count() == 0)
                {
                    parameters.requestedMcfSections = new ushort[1];
                    parameters.requestedMcfSections[0] = 1;
                }
                #endregion
                // Each requested section, after shifting, must be one of the section numbers now
                // on the elements; otherwise the request ends with 400.
                var listSections = parameters.cluster.lineArrayElements.Select(x => x.mcfSectionInd).Distinct().ToList();
                foreach (var item in parameters.requestedMcfSections)
                {
                    if (!listSections.Contains(item))
                    {
                        return Utils.JsonToHttpResponseFormatter("MCF required section is not coherent with line array MCF section index", HttpStatusCode.BadRequest);
                    }
                }
                // The number of requested sections, passed to the engine as
                // requestedSectionsCount.
                int iterator = parameters.requestedMcfSections.Count();
                // Builds the engine cluster from all bars and boxes in the pack plus the converted
                // settings, regardless of which systems were chosen.
                var ncluster = LineArrayEngine.CreateCluster("my-cluster", spPack.bars.ToArray(),
                    spPack.boxes.ToArray(), settings.Item1, settings.Item2);

                // True only when the cluster mode is Curved; any other mode is treated as
                // Straight.
                var nmode = (parameters.cluster.mode == ClusterMode.Curved ? ClusterMode.Curved : ClusterMode.Straight) == ClusterMode.Curved;

                // Copies the target function point by point into the engine's frequency/dB type,
                // keeping the order.
                var frequenciesArray = parameters.targetFunction.
                    Select(x => new MultiChannelTarget { dB = x.dB, Frequency = x.frequency }).ToArray();

                // Without a signal shape the magnitude target is flat: 0 dB at 20 Hz and at 20000
                // Hz.
                SignalShape[] magnitudeTargetArray;
                if (parameters.signalShape != null)
                {
                    magnitudeTargetArray = parameters.signalShape
                        .Select(x => new SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();
                }
                else
                {
                    magnitudeTargetArray = new SignalShape[2];
                    magnitudeTargetArray[0].dB = 0.0;
                    magnitudeTargetArray[0].Frequency = 20;
                    magnitudeTargetArray[1].dB = 0.0;
                    magnitudeTargetArray[1].Frequency = 20000;
                }

                var dumpingFr = parameters.dumpingFrequencies;
                var dumpingVl = parameters.dumpingValues;
                var requestedSectionsCount = (ushort)iterator;
                // A sample rate of zero or less falls back to 48000 and a tap count of zero or
                // less to 384; both defaults are written back into the request.
                if (parameters.sampleRate <= 0)
                {
                    parameters.sampleRate = 48000;
                }
                if (parameters.tapsNumber <= 0)
                {
                    parameters.tapsNumber = 384;
                }
                // The engine takes the delay flag as a byte: 1 when delays are included, 0
                // otherwise.
                byte includeDelays = (byte)(parameters.includeDelays ? 1 : 0);
                // Arguments are positional and must match the engine signature. requestedSystems,
                // sections, audienceModes and areaIndexes are the arrays built above, and
                // requestedMcfSections is the shifted, defaulted set. The result is a pair whose
                // Item1 holds the filters and Item2 the plot data.
                var res = MultiChannelFilteringSectionEngine.MultiChannelFiltering(requestedSystems,
                                                                        parameters.visualizationSmoothing,
                                                                        parameters.resolution,
                                                                        parameters.ambientSettings.temperature,
                                                                        parameters.ambientSettings.humidity,
                                                                        parameters.ambientSettings.pressure,
                                                                        ncluster,
                                                                        settings.Item1,
                                                                        spPack.csysArrayPtrOnResolution[(int)parameters.resolution],
                                                                        nmode,
                                                                        requestedSectionsCount,
                                                                        sections,
                                                                        parameters.pointResolution,
                                                                        decayLawType,
                                                                        audienceModes,
                                                                        parameters.firstDistance,
                                                                        parameters.overshoot,
                                                                        parameters.metricSet,
                                                                        parameters.stretchFactorRange,
                                                                        parameters.splFrSlider,
                                                                        parameters.autodelayStepsNumber,
                                                                        dumpingFr,
                                                                        dumpingVl,
                                                                        parameters.gradientStepsNumber,
                                                                        parameters.transitionFrequency,
                                                                        parameters.transitionWidth,
                                                                        parameters.distanceDifferenceThreshold,
                                                                        parameters.heightDifferenceThreshold,
                                                                        parameters.targetMode,
                                                                        parameters.airAbsorptionEnabled,
                                                                        (MISADEX.SM.InputLevelMode)parameters.inputLevelMode,
                                                                        parameters.inputLevel,
                                                                        (MISADEX.SM.WeightingCurveMode)parameters.weightingCurveMode,
                                                                        (MISADEX.SM.FiltersWeightingMode)parameters.filtersWeightingMode,
                                                                        (MISADEX.SM.SplTargetMode)parameters.splTargetMode,
                                                                        frequenciesArray,
                                                                        magnitudeTargetArray,
                                                                        areaIndexes,
                                                                        (MISADEX.SM.DumpingMode)parameters.dumpingMode,
                                                                        parameters.intensity,
                                                                        (double) parameters.maxOptHighFrequency,
                                                                        parameters.maxOptHighFrequencyWidth,
                                                                        parameters.reductionOfDeltaSPL,
                                                                        parameters.decayLawThreshold,
                                                                        parameters.targetSPLDelta,
                                                                        parameters.requestedMcfSections, 
                                                                        parameters.sampleRate,
                                                                        parameters.tapsNumber,
                                                                        includeDelays,
                                                                        "postman"
                                                                        );
                // Item1 goes to filter and Item2 to plotData in the JSON body returned with 200.
                MultiChannelFilterResponseData mcfRes = 
                    new MultiChannelFilterResponseData { 
                    plotData = res.Item2,
                    filter = res.Item1
                };

                return Utils.JsonToHttpResponseFormatter(mcfRes, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Authorization failures are logged and answered with an empty 401 body.
                Log.Error(ex);
                return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized);
            }
            catch (System.Exception ex)
            {
                // Any other exception is logged in full and answered with an empty 500, so clients
                // get no message text.
                Log.Error("[PUT] Multi channel filtering ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
        #endregion

        /// <summary>
        /// Runs the same pipeline as MultiChannelFiltering, but for 3D areas given as test points.
        /// It has no overshoot or first-distance checks, no channel index list and no delay flag.
        /// It passes audience weight, gradient-only magnitude and the raw areas to the engine, and
        /// numbers sections differently.
        /// </summary>
        [Route("multichannel-filtering-3d-line-arrays")]
        [ResponseType(typeof(MultiChannelFilter3DResponseData))]
        [HttpPut]
        [BearerTokenFilter]
        public HttpResponseMessage MultiChannelFiltering3DLineArrays(MultiChannelFiltering3DRequestData parameters)
        {
            // Responses follow the 2D endpoint: 400 with a message on bad input, an empty 401 on
            // UnauthorizedAccessException, and an empty 500 on anything else.
            try
            {
                Log.Info("[PUT] Multi channel filtering 3D line arrays 1.1");
                LoadSystemsOnDemandFromRequest(parameters.cluster);
                var spPack = Session.SpeakerPack;

                // One AreaTestPoints per area, kept in request order. points is indexed [point,
                // coordinate], with coordinate 0, 1, 2 as x, y, z. An area with no test points
                // keeps points unset.
                var testPointsArray = new AreaTestPoints[parameters.areas.Count()];
                var decayLawType = parameters.decayLaw;
                var cluster = parameters.cluster;

                for (var i = 0; i < parameters.areas.Count(); i++)
                {
                    var area = parameters.areas[i];
                    testPointsArray[i] = new AreaTestPoints();

                    if (area.testpoints.Count > 0)
                    {
                        testPointsArray[i].points = new double[area.testpoints.Count, 3];
                        for (int j = 0; j < area.testpoints.Count; j++)
                        {
                            testPointsArray[i].points[j, 0] = area.testpoints[j].x;
                            testPointsArray[i].points[j, 1] = area.testpoints[j].y;
                            testPointsArray[i].points[j, 2] = area.testpoints[j].z;
                        }
                    }
                }

                // audienceModes entry n is the audience mode of area n, narrowed to short.
                var audienceModes = new short[parameters.areas.Count()];

                var sectionIndex = 0;
                foreach (var section in parameters.areas)
                {
                    audienceModes[sectionIndex] = (short)section.audienceMode;
                    sectionIndex++;
                }


                // settings Item1 goes to both CreateCluster and the engine, Item2 only to
                // CreateCluster.
                var settings = LatitudeDataProvider.SettingsConverter(cluster, spPack.bars, spPack.mecSys);
                // Same locked resolution step as the 2D endpoint; its result is read later through
                // spPack.csysArrayPtrOnResolution at the same index.
                lock (spPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(cluster,
                        null, spPack, (int)parameters.resolution);
                }

                // Same first pass as the 2D endpoint. It chooses systems by incoming section
                // indexes, flags bars per position, and keys each distinct non-bar model once and
                // each bar element as model_N.
                var requestedSystems = new List<LatitudeSystem>();
                var isArrayItem = new Dictionary<int, bool>();
                var duplicateSystems = new Dictionary<string, bool>();
                var hasAnyArrayAndLineArrayItems = false;
                var defaultSectionModel = DefaultSectionModel(parameters.cluster, spPack);
                int elementIndex = 0;
                int barNumber = 1;

                foreach (var elem in parameters.cluster.lineArrayElements)
                {
                    var isBar = false;
                    isArrayItem.Add(elementIndex, false);
                    if (spPack.bars.FirstOrDefault(x => x != null && x.name == elem.model) != null)
                    {
                        isArrayItem[elementIndex] = true;
                        isBar = true;
                        hasAnyArrayAndLineArrayItems = true;
                    }
                    else
                    {
                        var lsys = spPack.sys.FirstOrDefault(x => x != null && x.name == elem.model);
                        if (lsys != null && (parameters.requestedMcfSections?.Contains(elem.mcfSectionInd) ?? elem.model == defaultSectionModel))
                        {
                            requestedSystems.Add(lsys);
                            isArrayItem[elementIndex] = false;
                        }
                    }
                    elementIndex++;

                    if (!duplicateSystems.ContainsKey(elem.model) && !isBar)
                    {
                        duplicateSystems.Add(elem.model, isBar);
                    }
                    else if (!duplicateSystems.ContainsKey(elem.model) & isBar)
                    {
                        var modelName = elem.model + "_" + barNumber;
                        duplicateSystems.Add(modelName, isBar);
                        barNumber++;
                    }
                }

                // Same External Set and single-input-channel checks as the 2D endpoint, both
                // ending with 400.
                foreach (var system in requestedSystems)
                {
                    if (system.Iext_set == null || system.Iext_set.Count() == 0)
                    {
                        return Utils.JsonToHttpResponseFormatter(
                            "MCF requires External Set data", HttpStatusCode.BadRequest);
                    }
                }

                if (parameters.cluster.lineArrayElements.Count <= 2 && requestedSystems.Count == 1 &&
                    hasAnyArrayAndLineArrayItems)
                {
                    foreach (var lsys in requestedSystems)
                    {
                        foreach (var filshdata in lsys.Iext_set)
                        {
                            if (filshdata.filt_groups_N == 1)
                            {
                                return Utils.JsonToHttpResponseFormatter("MCF calculation with only one input channel is not allowed", HttpStatusCode.BadRequest);
                            }
                        }
                    }

                }
                // Assign indexes per model name;

                var mappingNames = new Dictionary<string, ushort>();
                // Numbering here differs from the 2D endpoint: the first bar key and every non-bar
                // key take the current number, and each bar key after the first takes the next
                // one. Keys M1, B_1, M2, C_2 get 1, 1, 1, 2, and with no bars all models share
                // section 1.
                ushort mapIndex = 1;
                bool foundArray = false;
                foreach (var key in duplicateSystems.Keys)
                {
                    if (duplicateSystems[key] && !foundArray)
                    {
                        mappingNames.Add(key, mapIndex);
                        foundArray = true;
                    }
                    else if (duplicateSystems[key] && foundArray)
                    {
                        // Pre-increment stores the raised number, and later non-bar keys then
                        // share it.
                        mappingNames.Add(key, mapIndex += 1);
                    }
                    else if (!duplicateSystems[key])
                    {
                        mappingNames.Add(key, mapIndex);
                    }
                }

                var reqIndexes = new List<ushort>();
                ushort numberofArrayMcfSections = 0;
                barNumber = 1;
                var countedLineArrayModels = new Dictionary<string, bool>();
                // As in the 2D endpoint, the count of zero-indexed models reads the client value
                // before it is overwritten. Bar keys are rebuilt as model_N in the same order as
                // the first pass.
                for (int i = 0; i < parameters.cluster.lineArrayElements.Count; i++)
                {
                    if (parameters.cluster.lineArrayElements[i].mcfSectionInd == 0 &&
                        !isArrayItem[i] && !countedLineArrayModels.ContainsKey(parameters.cluster.lineArrayElements[i].model))
                    {
                        numberofArrayMcfSections++;
                        countedLineArrayModels.Add(parameters.cluster.lineArrayElements[i].model, true);
                    }
                        
                    if (isArrayItem[i])
                    {
                        var modelName = parameters.cluster.lineArrayElements[i].model + "_" + barNumber;
                        parameters.cluster.lineArrayElements[i].mcfSectionInd = mappingNames[modelName];
                        barNumber++;
                    }
                    else
                    {
                        parameters.cluster.lineArrayElements[i].mcfSectionInd = mappingNames[parameters.cluster.lineArrayElements[i].model];
                    }
                }
                // Shifting, the default of section 1 and the membership check work as in the 2D
                // endpoint, but against this endpoint's numbering. Models M1 and M2 with no bars
                // and a request of {2} pass there (sections 1 and 2) but fail here (section 1
                // only).
                if (parameters.requestedMcfSections != null && parameters.requestedMcfSections.Count() > 0)
                {
                    for (int k = 0; k < parameters.requestedMcfSections.Count(); k++)
                    {
                        reqIndexes.Add((ushort)(parameters.requestedMcfSections[k] + numberofArrayMcfSections));
                    }
                    parameters.requestedMcfSections = reqIndexes.ToArray();
                }
                #region SET REQUESTED MCF SECTIONS IF NOT SET
                if (parameters.requestedMcfSections == null || parameters.requestedMcfSections.Count() == 0)
                {
                    parameters.requestedMcfSections = new ushort[1];
                    parameters.requestedMcfSections[0] = 1;
                }
                #endregion

                var listSections = parameters.cluster.lineArrayElements.Select(x => x.mcfSectionInd).Distinct().ToList();
                foreach (var item in parameters.requestedMcfSections)
                {
                    if (!listSections.Contains(item))
                    {
                        return Utils.JsonToHttpResponseFormatter("MCF required section is not coherent with line array MCF section index", HttpStatusCode.BadRequest);
                    }
                }
                // The number of requested sections, passed on as requestedSectionsCount.
                int iterator = parameters.requestedMcfSections.Count();


                // Built from all bars and boxes in the pack plus the converted settings,
                // independently of the chosen systems.
                var ncluster = LineArrayEngine.CreateCluster("my-cluster", spPack.bars.ToArray(),
                    spPack.boxes.ToArray(), settings.Item1, settings.Item2);

                // True only when the cluster mode is Curved; any other mode counts as Straight.
                var nmode = (cluster.mode == ClusterMode.Curved ? ClusterMode.Curved : ClusterMode.Straight) == ClusterMode.Curved;

                var frequenciesArray = parameters.targetFunction.
                    Select(x => new MultiChannelTarget { dB = x.dB, Frequency = x.frequency }).ToArray();

                // Without a signal shape the magnitude target is flat at 0 dB from 20 Hz to 20000
                // Hz.
                SignalShape[] magnitudeTargetArray;
                if (parameters.signalShape != null)
                {
                    magnitudeTargetArray = parameters.signalShape
                        .Select(x => new SignalShape { dB = x.dB, Frequency = x.frequency }).ToArray();
                }
                else
                {
                    magnitudeTargetArray = new SignalShape[2];
                    magnitudeTargetArray[0].dB = 0.0;
                    magnitudeTargetArray[0].Frequency = 20;
                    magnitudeTargetArray[1].dB = 0.0;
                    magnitudeTargetArray[1].Frequency = 20000;
                }

                var dumpingFr = parameters.dumpingFrequencies;
                var dumpingVl = parameters.dumpingValues;
                var requestedSectionsCount = (ushort)iterator;
                // Sample rate and tap count fall back to 48000 and 384 when zero or less, written
                // back into the request.
                if (parameters.sampleRate <= 0)
                {
                    parameters.sampleRate = 48000;
                }
                if (parameters.tapsNumber <= 0)
                {
                    parameters.tapsNumber = 384;
                }
                // Positional arguments must follow the 3D engine's signature. The result's Item1
                // holds the filters and Item2 the plot data.
                var res = MultiChannelFiltering3DEngine.MultiChannelFiltering3DLineArrays 
                    (requestedSystems,
                    parameters.visualizationSmoothing,
                    parameters.resolution,
                    parameters.ambientSettings.temperature,
                    parameters.ambientSettings.humidity,
                    parameters.ambientSettings.pressure,
                    ncluster,
                    settings.Item1,
                    spPack.csysArrayPtrOnResolution[(int)parameters.resolution],
                    nmode,
                    requestedSectionsCount,
                    testPointsArray,
                    decayLawType,
                    audienceModes,
                    parameters.metricSet,
                    dumpingFr,
                    dumpingVl,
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
                    frequenciesArray,
                    magnitudeTargetArray,
                    (MISADEX.SM.DumpingMode)parameters.dumpingMode,
                    parameters.intensity, 
                    (double)parameters.maxOptHighFrequency,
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
                    parameters.areas
                    );

                // Item1 becomes filter and Item2 plotData in the JSON body returned with 200.
                MultiChannelFilter3DResponseData mcfRes = new MultiChannelFilter3DResponseData
                {
                    plotData = res.Item2,
                    filter = res.Item1
                };

                return Utils.JsonToHttpResponseFormatter(mcfRes, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Authorization failures are logged and answered with an empty 401 body.
                Log.Error(ex);
                return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized);
            }
            catch (System.Exception ex)
            {
                // Any other exception is logged in full and answered with an empty 500.
                Log.Error("[PUT] Multi channel filtering 3D ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
    }
}
