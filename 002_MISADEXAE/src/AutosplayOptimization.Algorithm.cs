/*
 * Optimizes the splay angles, and optionally the per-element gains, of one line-array cluster so
 * that its simulated level at the audience points follows a decay target curve with an even
 * frequency response. AcousticAutosplayOptimization stores the speaker pack, session provider and
 * plugin in static fields, and then OptimizeArray runs up to three stages. Step 1 searches the
 * stretch factors that space the aim points. Step 2 walks the allowed splay angles by discrete
 * gradient moves and then runs a pass that lowers the level at avoid points. Step 3 runs a damped
 * gradient descent on the gains. Every candidate is scored by CalculateObjectiveFunction, which
 * sends a one-cluster request through the acoustic engine. All state lives in static fields, so
 * concurrent runs would share counters, tracing and parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MISADEX.AE.Types.Requests;
using MISADEX.AE.Types.Responses;
using MISADEX.SM;
using MISADEX.SM.Types;
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;

namespace MISADEX.AE
{
    public static class AutosplayOptimization
    {
        //global variables 
        private static SpeakerPack pack;
        /// <summary>
        /// LoadSystemsOnDemandFromRequest loads models through plugin when it is non-null and
        /// through provider otherwise, so at least one of the two must be set before any engine
        /// call.
        /// </summary>
        private static SessionProvider provider;
        /// <summary>
        /// Set together with pack and provider at the start of AcousticAutosplayOptimization, and
        /// read during every frequency response evaluation of that run.
        /// </summary>
        private static LatitudeSystemManagerPlugin plugin;
        /// <summary>
        /// Created only when displayFrequencyResponse is set. CalculateObjectiveFunction appends
        /// one entry per evaluation under the same flag, so both checks must stay paired.
        /// </summary>
        private static List<AutosplayOptimizationObjectiveTracing> objectiveTracing;
        /// <summary>
        /// Incremented on every engine call in FrequencyResponseForOptimization. OptimizeArray
        /// copies it into the result after each stage and then sets it back to 0, so each NumCalls
        /// value covers a single stage.
        /// </summary>
        private static int numberOfFreqResponseCalls = 0;
        /// <summary>
        /// Copied into the result and reset alongside the call counter after each stage.
        /// </summary>
        private static long totalTimeSpentOnFreqResponseCalls = 0;
        /// <summary>
        /// Used by ExecuteFrequencyResponse when the request has no acoustic settings, and always
        /// used as the divisor in FrequencyResponseToSPLOverDistance, whatever resolution the
        /// request carries.
        /// </summary>
        private static int resolution = 24;

        /// <summary>
        /// Public entry point. It resets the counters, stores the three inputs for the engine
        /// calls, and runs OptimizeArray. When tracing is on, it writes every objective evaluation
        /// to a JSON file and copies the geometry of the most recent evaluation into the result.
        /// </summary>
        public static AutosplayOptimizationResult AcousticAutosplayOptimization(
            AcousticAutoSplayOptimizationRequestData request,
            SpeakerPack inputPack,
            SessionProvider inputProvider,
            LatitudeSystemManagerPlugin inputPlugin
        )
        {
            var sw = Stopwatch.StartNew();

            // initialize globals
            numberOfFreqResponseCalls = 0;
            // Both counters must start at 0 here, because the step 1 figures are read straight
            // from them without any earlier reset.
            totalTimeSpentOnFreqResponseCalls = 0;

            if (request.displayFrequencyResponse)
            {
                // A fresh list per traced run, so the JSON file only holds evaluations from this
                // call.
                objectiveTracing = new List<AutosplayOptimizationObjectiveTracing>();
            }

            // set globals
            pack = inputPack;
            provider = inputProvider;
            // These must be assigned before OptimizeArray, since every frequency response call
            // reads pack and loads models through provider or plugin.
            plugin = inputPlugin;

            AutosplayOptimizationResult result = OptimizeArray(request);

            sw.Stop();

            // output objective tracing
            if (request.displayFrequencyResponse)
            {
                // Null members are left out and reference loops are skipped, so trace entries that
                // share objects still serialise.
                string jsonTracing = JsonConvert.SerializeObject(objectiveTracing, Formatting.Indented, 
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    }
                );
                // A relative path, so the file lands in the process working directory and is
                // overwritten on each traced run.
                System.IO.File.WriteAllText("objectiveTracing.json", jsonTracing);

                // The last entry is simply the most recent objective evaluation. That can be a
                // candidate from the last stage that ran, so its geometry need not match the final
                // configuration in result.array.
                if (objectiveTracing.Count > 0)
                {
                    // copy geometry output
                    result.fieldPointsDZ = objectiveTracing.Last().fieldPointsDZ;
                    result.arrayOriginDZ = objectiveTracing.Last().arrayOriginDZ;
                    result.distanceToCluster = objectiveTracing.Last().distanceToCluster;

                    // copy fieldpoints
                    result.fieldPoints = objectiveTracing.Last().points;
                }
            }

            return result;
        }
        
        // main optimization method
        private static AutosplayOptimizationResult OptimizeArray(AcousticAutoSplayOptimizationRequestData request)
        {

            // initialize result
            AutosplayOptimizationResult result = new AutosplayOptimizationResult();

            // copy inputs
            SmartClusterSettings array = request.cluster;
            // A JSON round-trip copy of the request cluster. It is replaced by a new clone once
            // the initial angles have been written into the cluster.
            SmartClusterSettings arrayCopy = DeepCloneArray(array); 

            // VLA elements only
            List<SpeakerFrameSettings> speakerFrameSettingsVLA = array.lineArrayElements.Where(x => x.role == "VLASource").ToList();
            // mainBarCoordinate[0..2] gives the X, Y, Z origin of the cluster. Index 4 is read
            // elsewhere as the bar tilt.
            PointXYZ arrayOriginXYZ = new()
            {
                X = array.mainBarCoordinate[0],
                Y = array.mainBarCoordinate[1],
                Z = array.mainBarCoordinate[2]
            };

            // zero gains
            speakerFrameSettingsVLA.ForEach(s => s.gain = 0);

            // sort by distance from the array origin
            Point3DWithAvoid[] fieldPoints = request.points
                .OrderBy(p => PointXYZToPointDZ(arrayOriginXYZ, Point3DToPointXYZ(p)).D)
                .ToArray();
            
            // calculated sorted points in XYZ units for acoustic FR
            PointXYZ[] pointsXYZ = fieldPoints
                .Select(p => Point3DToPointXYZ(p))
                .ToArray();

            // preprocessing on end point for step 1
            if (request.startPointDZ == null || request.endPointDZ == null)
            {
                // A missing start or end is taken from request.points in their original order, not
                // the sorted order, seen from the array origin. A supplied point is kept.
                PointXYZ firstPoint = Point3DToPointXYZ(request.points[0]);
                // request.points must be non-empty, because indices 0 and Count-1 are read. Sorted
                // fieldPoints and pointsXYZ are used for evaluation, and pointsXYZ keeps avoid
                // points for the displayed responses.
                PointXYZ lastPoint = Point3DToPointXYZ(request.points[request.points.Count - 1]);
                // The ??= operators fill only the missing end, so a supplied start or end point is
                // never replaced.
                request.startPointDZ ??= PointXYZToPointDZ(arrayOriginXYZ, firstPoint);
                request.endPointDZ ??= PointXYZToPointDZ(arrayOriginXYZ, lastPoint);
            }

            // apply overshoot:
            PointDZ endPointPostProcessed = GetFiniteStep1EndPoint(
                request.endPointDZ,
                fieldPoints,
                arrayOriginXYZ);
            // GetFiniteStep1EndPoint always returns a new object, so the overshoot only raises
            // this copy. For example, an end Z of 1.2 with an overshoot of 0.5 aims the last
            // element at a height of 1.7, and request.endPointDZ keeps 1.2.
            endPointPostProcessed.Z += request.autosplaySettings.overshoot;

            // initialize optimization parameters
            AutosplayOptimizationParameters.StretchFactorOptimized = AutosplayOptimizationParameters.StretchFactorInitial;
            // The optimized parameters are static and outlive a run, so all stretch factors
            // restart from StretchFactorInitial. AlphaOptimized is reset too, because step 3
            // scales it on every accept or reject.
            AutosplayOptimizationParameters.StretchFactorZone1Optimized = AutosplayOptimizationParameters.StretchFactorInitial;
            AutosplayOptimizationParameters.StretchFactorZone2Optimized = AutosplayOptimizationParameters.StretchFactorInitial;
            AutosplayOptimizationParameters.AlphaOptimized = AutosplayOptimizationParameters.AlphaInitial;

            // calculate the initial solution
            int numberOfActiveSpeakers = speakerFrameSettingsVLA.Count;
            // These three outputs are only meaningful when TryGetTwoDecayZoneSplit returns true.
            // Otherwise they keep the defaults set here.
            PointDZ decayTransitionPointDZ = null;
            int decayZone1PointCount = 0;
            int decayTotalActivePointCount = 0;
            // Two zones need at least two VLA elements, exactly two decay entries, and active
            // points on both sides of the later breakpoint. The && short-circuits, so the split is
            // not even computed for a single element.
            bool hasTwoDecayZones = numberOfActiveSpeakers >= 2 &&
                TryGetTwoDecayZoneSplit(fieldPoints, arrayOriginXYZ, request.decayData,
                    out decayTransitionPointDZ, out decayZone1PointCount, out decayTotalActivePointCount);
            // With one zone every VLA element belongs to zone 1, and result.Zone2SpeakerCount
            // later reports 0.
            int zone1SpeakerCount = hasTwoDecayZones
                ? CalculateZone1SpeakerCount(numberOfActiveSpeakers, decayZone1PointCount, decayTotalActivePointCount)
                : numberOfActiveSpeakers;
            // Both angle builders snap to allowed splays and write them into array, which here is
            // still request.cluster. The returned vector holds cumulative absolute aim angles and
            // is cloned so later changes to it stay local.
            double[] angles = (double[])(hasTwoDecayZones
                ? CalculateDoubleSquareAngles(array, request.startPointDZ, decayTransitionPointDZ, endPointPostProcessed,
                    AutosplayOptimizationParameters.StretchFactorZone1Optimized, AutosplayOptimizationParameters.StretchFactorZone2Optimized,
                    zone1SpeakerCount, request.keepTopAngle)
                : CalculateSquareAngles(array, request.startPointDZ, endPointPostProcessed,
                    AutosplayOptimizationParameters.StretchFactorOptimized, request.keepTopAngle)).Clone();
            // Cloned after the initial angles were written, so arrayCopy starts as the snapped
            // initial solution. Pointing array at the clone stops later steps from mutating
            // request.cluster.
            arrayCopy = DeepCloneArray(array);
            array = arrayCopy;

            // calculate initial objective function value
            PointXYZ[] activePointsXYZ = fieldPoints
                .Where(p => !p.avoid)
                .Select(p => Point3DToPointXYZ(p))
                .ToArray();
            // The mean level over active points of the initial solution, filtered to
            // SPL_calc_band. It becomes the reference in the one-sided level loss, so candidates
            // quieter than the start are penalised.
            double searchSPL = CalculateSPLOverDistance(arrayCopy, request, activePointsXYZ).Average();
            // Step number 1 means the avoid penalty is never added here, since
            // CalculateObjectiveFunction only computes it for step 2.
            double currentObjective = CalculateObjectiveFunction(1, fieldPoints, arrayCopy, request, searchSPL);
            
            // main loop
            double currentStep = AutosplayOptimizationParameters.InitialStep;
            int iteration = 0;

            // Every stretch pair ever scored goes into this set, and the start pair is seeded. The
            // candidate filter uses HashSet.Add, so a pair revisited after moving back and forth
            // is skipped rather than re-evaluated. In single-zone mode only the first component
            // drives CalculateSquareAngles; the second just makes the tuple key.
            HashSet<(double zone1, double zone2)> alreadyEvaluatedCandidates = new()
            {
                (
                    AutosplayOptimizationParameters.StretchFactorZone1Optimized,
                    AutosplayOptimizationParameters.StretchFactorZone2Optimized
                )
            };

            // Two limits end the loop: the step reaching MinStep, or optimizationSteps1
            // iterations, and iterations that only halve the step count too.
            while (currentStep > AutosplayOptimizationParameters.MinStep && iteration < request.optimizationSteps1)
            {
                iteration++;

                // the goal is to find the best candidate to move in the upcoming iteration
                var stretchCandidates = hasTwoDecayZones
                    ? new (double zone1, double zone2)[]
                    {
                        (
                            AutosplayOptimizationParameters.StretchFactorZone1Optimized + currentStep,
                            AutosplayOptimizationParameters.StretchFactorZone2Optimized
                        ),
                        (
                            AutosplayOptimizationParameters.StretchFactorZone1Optimized - currentStep,
                            AutosplayOptimizationParameters.StretchFactorZone2Optimized
                        ),
                        (
                            AutosplayOptimizationParameters.StretchFactorZone1Optimized,
                            AutosplayOptimizationParameters.StretchFactorZone2Optimized + currentStep
                        ),
                        (
                            AutosplayOptimizationParameters.StretchFactorZone1Optimized,
                            AutosplayOptimizationParameters.StretchFactorZone2Optimized - currentStep
                        )
                    }
                    : new (double zone1, double zone2)[]
                    {
                        (
                            AutosplayOptimizationParameters.StretchFactorOptimized + currentStep,
                            AutosplayOptimizationParameters.StretchFactorOptimized
                        ),
                        (
                            AutosplayOptimizationParameters.StretchFactorOptimized - currentStep,
                            AutosplayOptimizationParameters.StretchFactorOptimized
                        )
                    };

                // only candidates that were not evaluated before
                var freshCandidates = stretchCandidates.Where(candidate => alreadyEvaluatedCandidates.Add(candidate)).ToArray();

                // evaluate objective function
                bool improvedThisIteration = false;
                // The best values start at the current solution, so nothing changes unless a
                // candidate is strictly better.
                double bestObjective = currentObjective;
                double[] bestAngles = angles;
                double bestStretchFactorZone1 = AutosplayOptimizationParameters.StretchFactorZone1Optimized;
                double bestStretchFactorZone2 = AutosplayOptimizationParameters.StretchFactorZone2Optimized;
                // When no candidate wins, bestArrayCopy keeps referring to the current array.
                SmartClusterSettings bestArrayCopy = arrayCopy;

                foreach (var candidate in freshCandidates)
                {
                    // Each candidate gets its own clone, because computing its angles writes
                    // snapped splays into the array passed in.
                    SmartClusterSettings candidateArray = DeepCloneArray(arrayCopy);
                    double[] candidateAngles = hasTwoDecayZones
                        ? CalculateDoubleSquareAngles(candidateArray, request.startPointDZ, decayTransitionPointDZ,
                            endPointPostProcessed, candidate.zone1, candidate.zone2, zone1SpeakerCount, request.keepTopAngle)
                        : CalculateSquareAngles(candidateArray, request.startPointDZ, endPointPostProcessed,
                            candidate.zone1, request.keepTopAngle);
                    // Each candidate is scored on its own cloned array, against the same step 1
                    // reference level.
                    double candidateObjective = CalculateObjectiveFunction(1, fieldPoints, candidateArray, request, searchSPL);

                    // Strict comparison, so on a tie the earlier candidate in the order zone1+,
                    // zone1-, zone2+, zone2- is kept.
                    if (candidateObjective < bestObjective)
                    {
                        bestObjective = candidateObjective;
                        bestAngles = candidateAngles;
                        bestArrayCopy = candidateArray;
                        bestStretchFactorZone1 = candidate.zone1;
                        bestStretchFactorZone2 = candidate.zone2;
                        improvedThisIteration = true;
                    }
                }

                // the step size is fixed for the next iteration
                if (improvedThisIteration)
                {
                    // On acceptance the winning clone becomes the current array and the stretch
                    // factors move there.
                    currentObjective = bestObjective;
                    angles = bestAngles;
                    arrayCopy = bestArrayCopy;
                    array = arrayCopy;
                    AutosplayOptimizationParameters.StretchFactorZone1Optimized = bestStretchFactorZone1;
                    AutosplayOptimizationParameters.StretchFactorZone2Optimized = bestStretchFactorZone2;
                    // StretchFactorOptimized mirrors zone 1, which in single-zone mode is the only
                    // factor in use.
                    AutosplayOptimizationParameters.StretchFactorOptimized = bestStretchFactorZone1;
                }
                else
                {
                    // No fresh neighbour improved, so the search tightens. For example, a step of
                    // 0.4 becomes 0.2, and the next iteration tries neighbours at that distance.
                    // Those are new pairs, so they pass the duplicate filter.
                    currentStep /= 2;
                }
            }

            // output from step 1
            result.SplayAnglesStep1 = arrayCopy.lineArrayElements.Select(x => x.splayAngle).ToArray();
            // The same object that step 2 and step 3 later modify in place, so result.array ends
            // with the final angles and gains.
            result.array = arrayCopy;
            result.Angles = angles;
            result.StretchFactor = AutosplayOptimizationParameters.StretchFactorOptimized;
            result.StretchFactorZone1 = AutosplayOptimizationParameters.StretchFactorZone1Optimized;
            result.StretchFactorZone2 = AutosplayOptimizationParameters.StretchFactorZone2Optimized;
            result.Zone1SpeakerCount = zone1SpeakerCount;
            // In two-zone mode the two counts add up to the number of VLA elements.
            result.Zone2SpeakerCount = hasTwoDecayZones ? numberOfActiveSpeakers - zone1SpeakerCount : 0;
            result.ObjectiveFunctionValueStep1 = currentObjective;
            result.IterationsStep1 = iteration;
            result.NumCallsStep1 = numberOfFreqResponseCalls;
            result.TimeCallsStep1 = totalTimeSpentOnFreqResponseCalls;
            result.AvgTimePerCall = totalTimeSpentOnFreqResponseCalls/numberOfFreqResponseCalls;
            // Computed at all sorted points, avoid points included, over the full spectrum. This
            // call is counted, but only after NumCallsStep1 was read.
            result.FrequencyResponseStep1 = request.displayFrequencyResponse ? FrequencyResponseForOptimization(arrayCopy, request, pointsXYZ, AutosplayOptimizationParameters.FixFreqRespOutliers, true) : null;

            // reset counters
            numberOfFreqResponseCalls = 0;
            // Reset so that the step 2 figures count only step 2 calls.
            totalTimeSpentOnFreqResponseCalls = 0;

            // STEP 2: fine tuning the angles
            if (request.angleOptimizationSteps == 2)
            {
                // Step 2 works directly on the step 1 result, so its angle changes are visible
                // through result.array.
                array = arrayCopy;

                PointXYZ[] step2ActivePointsXYZ = fieldPoints
                    .Where(p => !p.avoid)
                    .Select(p => Point3DToPointXYZ(p))
                    .ToArray();
                // The reference level is recomputed from the step 1 result, so step 2 penalises
                // only falling below the level that step 1 reached.
                double step2SearchSPL = CalculateSPLOverDistance(array, request, step2ActivePointsXYZ).Average();

                // OptimizeAnglesStep2 leaves array at its best recorded angles before returning.
                AutosplayOptimizationResultStep2 resultStep2 = OptimizeAnglesStep2(
                    fieldPoints,
                    array,
                    request,
                    step2SearchSPL
                );

                // Avoid levels are measured after step 2 and before the avoid pass, so the pass is
                // judged against the step 2 angles.
                double[] avoidBaselineBandSpl = CalculateAvoidBandSpl(array, request, fieldPoints);
                // The avoid pass changes array in place, so SplayAnglesStep2 includes its moves.
                OptimizeAvoidAngles(fieldPoints, array, request, step2SearchSPL, avoidBaselineBandSpl);

                result.SplayAnglesStep2 = array.lineArrayElements.Select(x => x.splayAngle).ToArray();
                // The lowest recorded step 2 objective. It is computed without the avoid penalty
                // and before the avoid pass.
                result.ObjectiveFunctionValueStep2 = resultStep2.ObjAngles.Min();
                result.IterationsStep2 = resultStep2.Iterations;
                result.NumCallsStep2 = numberOfFreqResponseCalls;
                result.TimeCallsStep2 = totalTimeSpentOnFreqResponseCalls;
                result.AvgTimePerCall = totalTimeSpentOnFreqResponseCalls/numberOfFreqResponseCalls;
                // Uses the same all-points full-spectrum call as the step 1 display.
                result.FrequencyResponseStep2 = request.displayFrequencyResponse ? FrequencyResponseForOptimization(array, request, pointsXYZ, AutosplayOptimizationParameters.FixFreqRespOutliers, true) : null;

                // reset counters
                numberOfFreqResponseCalls = 0;
                totalTimeSpentOnFreqResponseCalls = 0;
            }

            // STEP 3: tuning the gains
            if (request.optimizeGain)
            {
                (double[] OptGains, double[] NormGains, int iterations, double ObjVal) resultStep3 = OptimizeSpeakerGain(
                    speakerFrameSettingsVLA.Select(x => x.gain).ToArray(),
                    fieldPoints,
                    request,
                    array
                );

                // resultStep3 starts from the gains zeroed earlier, and OptimizeSpeakerGain
                // applies its best gains to array before returning.
                result.ObjectiveFunctionValueStep3 = resultStep3.ObjVal;
                result.IterationsStep3 = resultStep3.iterations;
                result.SpeakerGain = resultStep3.OptGains;
                result.NormalizedSpeakerGain = resultStep3.NormGains;
                result.NumCallsStep3 = numberOfFreqResponseCalls;
                result.TimeCallsStep3 = totalTimeSpentOnFreqResponseCalls;
                result.AvgTimePerCall = totalTimeSpentOnFreqResponseCalls/numberOfFreqResponseCalls;
                result.FrequencyResponseStep3 = request.displayFrequencyResponse ? FrequencyResponseForOptimization(array, request, pointsXYZ, AutosplayOptimizationParameters.FixFreqRespOutliers, true) : null;
            }

            return result;
        }

        /// <summary>
        /// Step 2 refines the splay angles over their discrete allowed values. Each round first
        /// tries moving every element one allowed step against its finite-difference gradient. If
        /// that fails, it tries local moves at the elements with the smallest and largest gradient,
        /// each alone or paired with an opposite move of a neighbour. A move is accepted only when
        /// it beats the last accepted objective by ImprovementThreshold.
        /// </summary>
        private static AutosplayOptimizationResultStep2 OptimizeAnglesStep2(
            Point3DWithAvoid[] fieldPoints,
            SmartClusterSettings array,
            AcousticAutoSplayOptimizationRequestData request,
            double referenceAverageSPL
        )
        {
            // initialize return object
            AutosplayOptimizationResultStep2 returnObj = new();

            // When set, element 0 never moves in any of the local moves below, and its gradient is
            // forced to 0.
            bool keepTopAngle = request.keepTopAngle;

            // initialize counters
            int numberOfElements = array.lineArrayElements.Count;
            int iteration = 0;

            // initialize storage
            double[,] angles = new double[request.optimizationSteps2+2, numberOfElements];
            // objectives[k] is the objective after k accepted moves, and angleErr[k] is the
            // largest angle change of that move.
            double[] objectives = new double[request.optimizationSteps2+2];
            double[] angleErr = new double[request.optimizationSteps2+2];

            // set initial values
            for (int i = 0; i < numberOfElements; i++)
            {
                // For a flown cluster, element 0's angle is the bar tilt stored with its sign
                // flipped. ApplyAnglesToArray flips it back into mainBarCoordinate[4].
                if (i == 0 && array.mode == ClusterMode.flown)
                {
                    angles[0, i] = -array.mainBarCoordinate[4];
                }
                else
                {
                    angles[0, i] = array.lineArrayElements[i].splayAngle;
                }                
            }

            // aliases
            var allPoints = fieldPoints;

            // calculate initial objective function
            double initialObjective = CalculateObjectiveFunction(2, allPoints, array, request, referenceAverageSPL, false); // no stretch factors in this step
            // Row 0 of the history. All later acceptances are measured against the most recent
            // accepted row.
            objectives[0] = initialObjective;

            // Ends when the cap is hit, the last move changed no angle by Step2Tolerance or more,
            // or no move improved enough.
            while (true)
            {
                // Pre-calculate initial gradients for candidate pre-selection
                double[] gradientGlobal = CalculateAngleGradient(array, allPoints, request, referenceAverageSPL, false);

                // Candidate solutions: passing all speaker indices to GetCandidateAngles
                int[] globalElementIndices = Enumerable.Range(0, numberOfElements).ToArray();
                // A full-vector proposal, in which every element moves one allowed step in the
                // direction that its gradient sign predicts will lower the objective.
                double[] proposalGlobal = GetCandidateAngles(gradientGlobal, angles, iteration, globalElementIndices, array);

                // Apply and evaluate global candidate
                ApplyAnglesToArray(proposalGlobal, array);
                double objGlobal = CalculateObjectiveFunction(2, allPoints, array, request, referenceAverageSPL, false);
                double objIter = objectives[iteration];

                // The threshold keeps tiny numerical gains from counting as progress.
                if (objGlobal < objIter - AutosplayOptimizationParameters.ImprovementThreshold)
                {
                    // Global step is accepted
                    SetRow(angles, iteration + 1, proposalGlobal);
                    objectives[iteration + 1] = objGlobal;
                    // The largest absolute change against the previous row. For example, rows {3,
                    // 5} then {3, 4} give 1.
                    angleErr[iteration + 1] = proposalGlobal.Zip(Enumerable.Range(0, numberOfElements),
                        (val, idx) => Math.Abs(val - angles[iteration, idx])).Max();

                    iteration++;
                    if (iteration >= request.optimizationSteps2) break;
                    // Stop once an accepted move changed no angle by Step2Tolerance or more.
                    if (angleErr[iteration] < AutosplayOptimizationParameters.Step2Tolerance) break;

                    continue;
                }

                // global step failed: try moves around the speakers with the smallest and largest gradient
                double bestMan = objIter;
                double[] bestNewAngles = null;

                double[] grad = gradientGlobal;
                // Array.IndexOf returns the first element with that value. With all gradients
                // equal, both indices are the same element.
                int iPosMin = Array.IndexOf(grad, grad.Min());
                int iPosMax = Array.IndexOf(grad, grad.Max());

                int[] checkIndices = { iPosMin, iPosMax };

                foreach (int speakerIndex in checkIndices)
                {
                    // A guard for indices out of range.
                    if (speakerIndex < 0 || speakerIndex >= numberOfElements) continue;
                    // A locked top element is skipped entirely, including both neighbour pair
                    // moves built around it.
                    if (speakerIndex == 0 && keepTopAngle) continue; // skip if locked

                    // single speaker candidate
                    int[] arrayIndices = { speakerIndex };
                    // Only this element moves. All the others keep their values from the current
                    // row.
                    double[] angleCand = GetCandidateAngles(grad, angles, iteration, arrayIndices, array);
                    if (angleCand != null)
                    {
                        ApplyAnglesToArray(angleCand, array);
                        double objCand = CalculateObjectiveFunction(2, allPoints, array, request, referenceAverageSPL, false);
                        if (objCand < bestMan)
                        {
                            bestMan = objCand;
                            bestNewAngles = (double[])angleCand.Clone();
                        }
                    }

                    // multi-speaker dual sweep moves
                    // speaker below
                    int secondIndex = speakerIndex + 1;
                    if (secondIndex < numberOfElements)
                    {
                        double[] gradManual = (double[])grad.Clone();
                        // Negating the neighbour's gradient makes GetCandidateAngles move that
                        // neighbour the other way from its own gradient, producing a paired move
                        // of the two elements.
                        gradManual[secondIndex] = -gradManual[secondIndex]; // reverse second gradient
                        int[] manualIndices = { speakerIndex, secondIndex };
                        double[] angleCandMan = GetCandidateAngles(gradManual, angles, iteration, manualIndices, array);
                        if (angleCandMan != null)
                        {
                            ApplyAnglesToArray(angleCandMan, array);
                            double objMan = CalculateObjectiveFunction(2, allPoints, array, request, referenceAverageSPL, false);
                            if (objMan < bestMan)
                            {
                                bestMan = objMan;
                                bestNewAngles = (double[])angleCandMan.Clone();
                            }
                        }
                    }

                    // speaker above
                    int firstIndex = speakerIndex - 1;
                    // Pairs with the element above are allowed unless that element is a locked
                    // element 0.
                    if (firstIndex >= 0 && !(keepTopAngle && firstIndex == 0))
                    {
                        double[] gradManual2 = (double[])grad.Clone();
                        gradManual2[firstIndex] = -gradManual2[firstIndex]; // reverse first gradient
                        int[] manualIndices2 = { speakerIndex, firstIndex };
                        double[] angleCandMan2 = GetCandidateAngles(gradManual2, angles, iteration, manualIndices2, array);
                        if (angleCandMan2 != null)
                        {
                            ApplyAnglesToArray(angleCandMan2, array);
                            double objMan2 = CalculateObjectiveFunction(2, allPoints, array, request, referenceAverageSPL, false);
                            if (objMan2 < bestMan)
                            {
                                bestMan = objMan2;
                                bestNewAngles = (double[])angleCandMan2.Clone();
                            }
                        }
                    }
                }

                // Apply best found successful move
                if (bestNewAngles != null && bestMan < objIter - AutosplayOptimizationParameters.ImprovementThreshold)
                {
                    // Reapplied, because array may still hold the last trial rather than the best
                    // one.
                    ApplyAnglesToArray(bestNewAngles, array);
                    SetRow(angles, iteration + 1, bestNewAngles);
                    objectives[iteration + 1] = bestMan;
                    angleErr[iteration + 1] = bestNewAngles.Zip(Enumerable.Range(0, numberOfElements),
                        (val, idx) => Math.Abs(val - angles[iteration, idx])).Max();

                    iteration++;
                    if (iteration >= request.optimizationSteps2) break;
                    if (angleErr[iteration] < AutosplayOptimizationParameters.Step2Tolerance) break;
                }
                else
                {
                    // This is the exit for when neither the global move nor any local move
                    // improved enough.
                    break;
                }
            }

            // find the best solution
            int pos = objectives.ToList().FindIndex(o => o == objectives.Where(p => p != 0).Min());

            // and apply best aangles to final array
            double[] bestAngleVector = angles.GetRow(pos).ToArray();
            // The array ends at the best recorded angles whichever way the loop exited.
            ApplyAnglesToArray(bestAngleVector, array);

            returnObj.ArrayAngles = angles;
            // Rows 0 through iteration are the ones that were actually filled.
            returnObj.ObjAngles = objectives.Take(iteration+1).ToArray();
            returnObj.AngleErr = angleErr.Take(iteration+1).ToArray();
            returnObj.Iterations = iteration;

            return returnObj;
        }

        /// <summary>
        /// Computes the level the array produces at each avoid point, evaluated over the avoid
        /// calculation band. Returns an empty array when there are no avoid points.
        /// </summary>
        private static double[] CalculateAvoidBandSpl(
            SmartClusterSettings array,
            AcousticAutoSplayOptimizationRequestData request,
            Point3DWithAvoid[] points
        )
        {
            // Avoid points keep their order from points. Since fieldPoints never changes order,
            // baseline and current levels line up point by point.
            PointXYZ[] avoidPointsXYZ = points
                .Where(point => point.avoid)
                .Select(Point3DToPointXYZ)
                .ToArray();
            if (avoidPointsXYZ.Length == 0)
            {
                return Array.Empty<double>();
            }

            // Evaluated over the full spectrum and then narrowed to AvoidSPLCalculationBand, not
            // to the request's SPL_calc_band.
            FrequencyResponseData response = FrequencyResponseForOptimization(
                array,
                request,
                avoidPointsXYZ,
                AutosplayOptimizationParameters.FixFreqRespOutliers,
                true
            );
            FrequencyResponseData avoidResponse = FilterFrequencyResponse(
                response,
                AutosplayOptimizationParameters.AvoidSPLCalculationBand
            );

            // Returns one band level per avoid point.
            return FrequencyResponseToSPLOverDistance(avoidResponse, avoidPointsXYZ);
        }

        /// <summary>
        /// Mean quadratic penalty of how far the level at each avoid point lies above its baseline
        /// level minus the target reduction.
        /// </summary>
        private static double CalculateAvoidPenaltyFromBaseline(
            SmartClusterSettings array,
            AcousticAutoSplayOptimizationRequestData request,
            Point3DWithAvoid[] points,
            double[] avoidBaselineBandSpl
        )
        {
            // No avoid points gives a zero penalty without an engine call.
            if (avoidBaselineBandSpl.Length == 0)
            {
                return 0;
            }

            double[] currentBandSpl = CalculateAvoidBandSpl(array, request, points);
            // The two arrays are zipped by position, so their lengths must match.
            if (currentBandSpl.Length != avoidBaselineBandSpl.Length)
            {
                throw new InvalidOperationException(
                    "Avoid point count changed during autosplay optimization."
                );
            }

            // If the reduction were 3 dB and a baseline were 90 dB, the target is 87. A current
            // level of 89 adds 4 and 86 adds 0. A point still at its baseline adds the square of
            // the reduction.
            return currentBandSpl
                .Zip(
                    avoidBaselineBandSpl,
                    (currentSpl, baselineSpl) => Math.Pow(
                        Math.Max(0,
                            currentSpl
                            - (baselineSpl - AutosplayOptimizationParameters.AvoidTargetReductiondB)),
                        2)
                )
                .Average();
        }

        /// <summary>
        /// Lowers the level at the avoid points by changing the splay of a relevant element together
        /// with a compensating change on the next VLA element. A candidate is only accepted while the
        /// main objective stays within an allowance above its value at the start of this phase, and
        /// each pass applies the pair that reduces the avoid penalty the most.
        /// </summary>
        private static void OptimizeAvoidAngles(
            Point3DWithAvoid[] fieldPoints,
            SmartClusterSettings array,
            AcousticAutoSplayOptimizationRequestData request,
            double referenceAverageSPL,
            double[] avoidBaselineBandSpl
        )
        {
            // Nothing to do without avoid points, and the baseline stays empty.
            if (avoidBaselineBandSpl.Length == 0)
            {
                return;
            }

            // The main objective at the start of the pass, without the avoid term. It is the
            // reference for the allowance.
            double incidentalObjective = CalculateObjectiveFunction(
                2,
                fieldPoints,
                array,
                request,
                referenceAverageSPL,
                false
            );
            // At least 1e-6 above the start value. For example, a start value of 2.0 with an
            // allowance factor of 0.05 would let candidates score up to 2.1.
            double optimizedObjective = incidentalObjective
                + Math.Max(1e-6,
                    Math.Abs(incidentalObjective) * AutosplayOptimizationParameters.AvoidNormalObjectiveAllowance);

            // Every point left at its baseline contributes the square of the reduction, so
            // starting here means a candidate must beat the unchanged angles.
            double currentPenalty = Math.Pow(
                AutosplayOptimizationParameters.AvoidTargetReductiondB,
                2
            );
            // Each pass applies at most one primary/compensating pair. The loop stops early when
            // no pair helps.
            for (int pass = 0; pass < AutosplayOptimizationParameters.AvoidOptimizationMaxPasses; pass++)
            {
                int bestPrimaryIndex = -1;
                int bestCompensatingIndex = -1;
                double bestPrimaryAngle = 0;
                double bestCompensatingAngle = 0;
                double bestPenalty = currentPenalty;

                // Recomputed every pass, because the applied splays change the element geometry
                // and so which elements face the avoid points.
                int[] relevantElementIndices = GetAvoidRelevantElementIndices(
                    array,
                    fieldPoints
                );

                foreach (int primaryIndex in relevantElementIndices)
                {
                    // The compensator is the next VLA element below. An element with none below it
                    // cannot be moved by this pass.
                    int compensatingIndex = GetNextVlaElementIndex(array, primaryIndex);
                    if (compensatingIndex < 0)
                    {
                        continue;
                    }

                    SpeakerFrameSettings primarySpeaker = array.lineArrayElements[primaryIndex];
                    if (primarySpeaker.allowedSplay == null || primarySpeaker.allowedSplay.Length == 0)
                    {
                        continue;
                    }

                    // Sorted distinct allowed values, so the nearest-choice searches below break
                    // ties toward the smaller angle.
                    double[] candidatePrimaryAngles = primarySpeaker.allowedSplay
                        .Distinct()
                        .OrderBy(splay => splay)
                        .ToArray();

                    double currentSplayAngle = primarySpeaker.splayAngle;
                    double targetStep = AutosplayOptimizationParameters.AvoidSplayTargetStepDegrees;

                    List<double> selectedCandidateAngles = new List<double>();

                    // Up/down close to the current angle
                    double[] lowerCandidateAngles = candidatePrimaryAngles
                        .Where(splay => splay < currentSplayAngle - AutosplayOptimizationParameters.ImprovementThreshold)
                        .ToArray();

                    // Only values that differ from the current splay by more than
                    // ImprovementThreshold count as a move.
                    double[] higherCandidateAngles = candidatePrimaryAngles
                        .Where(splay => splay > currentSplayAngle + AutosplayOptimizationParameters.ImprovementThreshold)
                        .ToArray();

                    // Picks the lower value closest to the current angle minus the target step.
                    // For example, with current 4, step 2 and allowed {0, 1, 3, 5}, both 1 and 3
                    // are 1 away from 2, and the stable OrderBy keeps 1.
                    if (lowerCandidateAngles.Length > 0)
                    {
                        selectedCandidateAngles.Add(
                            lowerCandidateAngles
                                .OrderBy(splay => Math.Abs(splay - (currentSplayAngle - targetStep)))
                                .First()
                        );
                    }

                    // Picks the higher value closest to the current angle plus the target step. In
                    // the same example, 5 is the only higher value.
                    if (higherCandidateAngles.Length > 0)
                    {
                        selectedCandidateAngles.Add(
                            higherCandidateAngles
                                .OrderBy(splay => Math.Abs(splay - (currentSplayAngle + targetStep)))
                                .First()
                        );
                    }

                    // At most one lower and one higher primary angle are tried per element.
                    foreach (double primaryAngle in selectedCandidateAngles.Distinct())
                    {
                        // Builds a cloned array with both changes. It fails when either change
                        // would round to nothing.
                        if (!TryCreateCompensatedSplayCandidate(
                                array,
                                primaryIndex,
                                compensatingIndex,
                                primaryAngle,
                                out SmartClusterSettings candidateArray,
                                out double compensatingAngle
                            ))
                        {
                            continue;
                        }

                        double candidateObjective = CalculateObjectiveFunction(
                            2,
                            fieldPoints,
                            candidateArray,
                            request,
                            referenceAverageSPL,
                            false
                        );
                        // Candidates that push the main objective past the allowance are dropped
                        // before the avoid penalty is computed.
                        if (candidateObjective > optimizedObjective)
                        {
                            continue;
                        }

                        double candidatePenalty = CalculateAvoidPenaltyFromBaseline(
                            candidateArray,
                            request,
                            fieldPoints,
                            avoidBaselineBandSpl
                        );
                        // Across all elements and angles in this pass, only the largest penalty
                        // drop wins.
                        if (candidatePenalty < bestPenalty - AutosplayOptimizationParameters.ImprovementThreshold)
                        {
                            bestPenalty = candidatePenalty;
                            bestPrimaryIndex = primaryIndex;
                            bestCompensatingIndex = compensatingIndex;
                            bestPrimaryAngle = primaryAngle;
                            bestCompensatingAngle = compensatingAngle;
                        }
                    }
                }

                // nothing, or only a change too small to count: stop, keep the previous angles
                if (bestPrimaryIndex < 0)
                {
                    break;
                }

                // The winning pair is written into the shared array in place. The candidate clones
                // are discarded.
                array.lineArrayElements[bestPrimaryIndex].splayAngle = bestPrimaryAngle;
                array.lineArrayElements[bestCompensatingIndex].splayAngle = bestCompensatingAngle;
                // The next pass must beat this penalty by the threshold.
                currentPenalty = bestPenalty;
            }
        }

        /// <summary>
        /// The VLA elements that matter for the avoid points: those whose vertical angle lies within
        /// the range of elevations from the element to the avoid points. When none qualifies, the
        /// element aimed closest to each avoid point is taken instead. The neighbouring VLA elements
        /// above and below each of these are included as well.
        /// </summary>
        private static int[] GetAvoidRelevantElementIndices(
            SmartClusterSettings array,
            Point3DWithAvoid[] fieldPoints
        )
        {
            // VLA elements only. In a flown cluster element 0 is excluded, because its angle comes
            // from the bar tilt.
            int[] vlaIndices = Enumerable.Range(0, array.lineArrayElements.Count)
                .Where(index => array.lineArrayElements[index].role == "VLASource"
                    && (array.mode != ClusterMode.flown || index != 0))
                .ToArray();
            if (vlaIndices.Length == 0)
            {
                return Array.Empty<int>();
            }

            // Geometry rows are matched to elements by index. The check below skips any element
            // without a row.
            List<ElementGeometry> elementGeometries = CalculateElementGeometries(array);
            PointXYZ arrayOrigin = new()
            {
                X = array.mainBarCoordinate[0],
                Y = array.mainBarCoordinate[1],
                Z = array.mainBarCoordinate[2]
            };
            // Avoid points as horizontal distance and height from the cluster origin. These are
            // compared below with each element's geometry y and z.
            PointDZ[] avoidPoints = fieldPoints
                .Where(point => point.avoid)
                .Select(point => PointXYZToPointDZ(arrayOrigin, Point3DToPointXYZ(point)))
                .ToArray();

            List<int> relevantElementIndices = new();

            foreach (int vlaIndex in vlaIndices)
            {
                if (vlaIndex >= elementGeometries.Count)
                {
                    continue;
                }

                ElementGeometry geometry = elementGeometries[vlaIndex];
                // Elevation in degrees from the element to each avoid point, atan2 of the height
                // difference over the horizontal difference.
                double[] elevationsToAvoidPoints = avoidPoints
                    .Select(avoidPoint => Math.Atan2(
                        avoidPoint.Z - geometry.z,
                        avoidPoint.D - geometry.y
                    ) * 180 / Math.PI)
                    .ToArray();
                if (elevationsToAvoidPoints.Length == 0)
                {
                    continue;
                }

                // The element counts when its vertical angle lies between the lowest and highest
                // elevation to the avoid points. With a single avoid point that range is one
                // value, so an exact match is needed.
                bool coversAvoidPoint = geometry.verticalAngle >= elevationsToAvoidPoints.Min()
                    && geometry.verticalAngle <= elevationsToAvoidPoints.Max();

                if (coversAvoidPoint)
                {
                    relevantElementIndices.Add(vlaIndex);
                }
            }

            // no element covers the avoid points: take the element aimed closest to each avoid point
            if (relevantElementIndices.Count == 0)
            {
                // Each avoid point contributes the element whose vertical angle is closest to its
                // elevation, using the wrapped difference. -1 comes back only if no element has
                // geometry.
                foreach (PointDZ avoidPoint in avoidPoints)
                {
                    int nearestElementIndex = vlaIndices
                        .Where(index => index < elementGeometries.Count)
                        .OrderBy(index => AbsoluteAngleDifference(
                            elementGeometries[index].verticalAngle,
                            Math.Atan2(
                                avoidPoint.Z - elementGeometries[index].z,
                                avoidPoint.D - elementGeometries[index].y
                            ) * 180 / Math.PI
                        ))
                        .DefaultIfEmpty(-1)
                        .First();
                    if (nearestElementIndex >= 0)
                    {
                        relevantElementIndices.Add(nearestElementIndex);
                    }
                }
            }

            // include up/down neighbours, each only once
            HashSet<int> includedElementIndices = new(relevantElementIndices);
            foreach (int elementIndex in relevantElementIndices.Distinct())
            {
                int upperNeighbourIndex = GetPreviousVlaElementIndex(array, elementIndex);
                int lowerNeighbourIndex = GetNextVlaElementIndex(array, elementIndex);
                if (upperNeighbourIndex >= 0)
                {
                    includedElementIndices.Add(upperNeighbourIndex);
                }
                if (lowerNeighbourIndex >= 0)
                {
                    includedElementIndices.Add(lowerNeighbourIndex);
                }
            }

            // Returned in ascending order, so passes visit elements from top to bottom.
            return includedElementIndices.OrderBy(index => index).ToArray();
        }

        /// <summary>
        /// Searches upward, skipping non-VLA elements. Returns -1 when there is no VLA element
        /// above.
        /// </summary>
        private static int GetPreviousVlaElementIndex(SmartClusterSettings array, int elementIndex)
        {
            for (int previousIndex = elementIndex - 1; previousIndex >= 0; previousIndex--)
            {
                if (array.lineArrayElements[previousIndex].role == "VLASource")
                {
                    return previousIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches downward, skipping non-VLA elements. Returns -1 when there is no VLA element
        /// below.
        /// </summary>
        private static int GetNextVlaElementIndex(SmartClusterSettings array, int elementIndex)
        {
            for (int nextIndex = elementIndex + 1; nextIndex < array.lineArrayElements.Count; nextIndex++)
            {
                if (array.lineArrayElements[nextIndex].role == "VLASource")
                {
                    return nextIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Applies a primary splay change together with a compensating change on the VLA element
        /// below it, choosing the compensating angle from that element's own allowedSplay list.
        /// Returns false when the primary change is too small or when the compensating element
        /// cannot move to a different allowed splay.
        /// </summary>
        private static bool TryCreateCompensatedSplayCandidate(
            SmartClusterSettings array,
            int primaryElementIndex,
            int compensatingElementIndex,
            double primarySplayAngle,
            out SmartClusterSettings candidateArray,
            out double compensatingSplayAngle
        )
        {
            candidateArray = null;
            compensatingSplayAngle = 0;

            // The primary change is measured against the current splay. Changes below
            // ImprovementThreshold are rejected.
            double primaryAngleChange = primarySplayAngle - array.lineArrayElements[primaryElementIndex].splayAngle;
            if (Math.Abs(primaryAngleChange) < AutosplayOptimizationParameters.ImprovementThreshold)
            {
                return false;
            }

            double[] compensatingAllowedSplays = array.lineArrayElements[compensatingElementIndex].allowedSplay;
            if (compensatingAllowedSplays == null || compensatingAllowedSplays.Length == 0)
            {
                return false;
            }

            // The compensator aims to undo the primary change. For example, a primary move from 4
            // to 2 is a change of -2, so a compensator at 3 prefers 5 and then snaps to its
            // nearest allowed splay.
            double preferredCompensatingAngle = array.lineArrayElements[compensatingElementIndex].splayAngle - primaryAngleChange;
            int compensatingAngleIndex = FindClosestIndex(compensatingAllowedSplays, preferredCompensatingAngle);
            compensatingSplayAngle = compensatingAllowedSplays[compensatingAngleIndex];

            // If snapping leaves the compensator where it is, the pair would not be compensated,
            // so it is rejected.
            if (Math.Abs(compensatingSplayAngle - array.lineArrayElements[compensatingElementIndex].splayAngle)
                < AutosplayOptimizationParameters.ImprovementThreshold)
            {
                return false;
            }

            // A clone is made before writing, so a rejected candidate never touches the shared
            // array.
            candidateArray = DeepCloneArray(array);
            candidateArray.lineArrayElements[primaryElementIndex].splayAngle = primarySplayAngle;
            candidateArray.lineArrayElements[compensatingElementIndex].splayAngle = compensatingSplayAngle;
            return true;
        }

        /// <summary>
        /// The absolute difference of two angles in degrees, wrapped into 0 to 180.
        /// </summary>
        private static double AbsoluteAngleDifference(double angleA, double angleB)
        {
            // C# % keeps the sign of the dividend, hence the correction below. For example, 170
            // and -170 give (340+180)%360 = 160, and |160-180| = 20.
            double difference = (angleA - angleB + 180) % 360;
            if (difference < 0)
            {
                difference += 360;
            }

            return Math.Abs(difference - 180);
        }
        
        // calculate gradient at current array coordinates
        private static double[] CalculateAngleGradient(
            SmartClusterSettings array, 
            Point3DWithAvoid[] fieldPoints, 
            AcousticAutoSplayOptimizationRequestData request, 
            double referenceAverageSPL, 
            bool includeAvoid
        )
        {
            // initialize return
            double[] returnArray = new double[array.lineArrayElements.Count];

            // basis objective for Jacobian serach
            double basisObjFcn = CalculateObjectiveFunction(2, fieldPoints, array, request, referenceAverageSPL, includeAvoid);

            // loop over elements
            for (int i = 0; i < array.lineArrayElements.Count; i++)
            {
                // clone array
                SmartClusterSettings array1 = DeepCloneArray(array);

                // see if this is a flown array and a topmost element
                bool isNotFlownNonTopmostElement = !(i == 0 && array.mode == ClusterMode.flown);

                // search upwards
                if (isNotFlownNonTopmostElement)
                {
                    // create a list of possible splay angles
                    double[] splayAngleOptions = array.lineArrayElements[i].allowedSplay.ToArray();
                    // The probe starts from the element's actual splay, which may not be exactly
                    // one of the allowed values.
                    double currentSplayAngle = array.lineArrayElements[i].splayAngle;

                    // find the closest
                    int iPos = FindClosestIndex(splayAngleOptions, currentSplayAngle);
                    // The probe neighbours follow allowedSplay's own list order. The next entry is
                    // preferred, and the previous one is used when the current entry is last.
                    int iPlus1 = Math.Min(splayAngleOptions.Length - 1, iPos + 1);
                    int iMinus1 = Math.Max(0, iPos - 1);

                    // check for no plusOnePos or minusOnePos or if (plusOnePos == minusOnePos)
                    if (iPlus1 == iPos && iMinus1 == iPos)
                    {
                        // A single allowed value cannot move, so its gradient is 0.
                        returnArray[i] = 0;
                        continue;
                    }

                    // still here? then continue
                    int newPos = iPlus1 != iPos ? iPlus1 : iMinus1;
                    // Only the clone is changed. The basis objective was computed on the untouched
                    // array.
                    array1.lineArrayElements[i].splayAngle = splayAngleOptions[newPos];
                }
                else
                {
                    // special case: top option not allowed
                    if(request.keepTopAngle)
                    {
                        // A locked flown top contributes no gradient, so GetCandidateAngles never
                        // moves it.
                        returnArray[i] = 0;
                        continue;
                    }

                    // still here? then update with tiny step in original coordinates
                    array1.mainBarCoordinate[4] += AutosplayOptimizationParameters.Step2H;
                }

                // calculate for the new element geometry
                double objNew = CalculateObjectiveFunction(2, fieldPoints, array1, request, referenceAverageSPL, includeAvoid);

                // calculate forward difference along point I
                if (isNotFlownNonTopmostElement)
                {
                    // The difference is signed. For example, with allowed {0, 1, 2} and current 2,
                    // the probe goes to 1, the difference is -1, and the slope still has the right
                    // sign.
                    double deltas = array1.lineArrayElements[i].splayAngle - array.lineArrayElements[i].splayAngle;
                    returnArray[i] = deltas == 0 ? 0 : (objNew - basisObjFcn) / deltas;
                }
                else
                {
                    // This slope is taken with respect to mainBarCoordinate[4]. The stored angle
                    // is its negation, which is why GetCandidateAngles adds AlphaTop for a
                    // positive gradient.
                    returnArray[i] = (objNew - basisObjFcn) / AutosplayOptimizationParameters.Step2H;
                }
            }

            // One slope per element in the order of lineArrayElements. Zeros mark elements that
            // cannot or should not move.
            return returnArray;
        }

        /// <summary>
        /// Starts from the stored row for the current iteration and changes only the listed
        /// indices. Every other element keeps its stored angle, so each candidate is a complete
        /// vector.
        /// </summary>
        private static double[] GetCandidateAngles(double[] angleGradient, double[,] angles, int iteration, int[] indices, SmartClusterSettings array)
        {
            double[] returnArray = angles.GetRow(iteration).ToArray();

            foreach (int i in indices)
            {
                // fcn for array, top option not allowed
                if (i == 0 && array.mode == ClusterMode.flown)
                {
                    // special top-angle distance-walking logic for flown clusters
                    if (angleGradient[i] > AutosplayOptimizationParameters.GradEps)
                    {
                        // Raising the stored angle lowers mainBarCoordinate[4] once applied, which
                        // is the direction expected to reduce the objective when the slope is
                        // positive.
                        returnArray[0] = angles[iteration, 0] + AutosplayOptimizationParameters.AlphaTop;
                    }
                    else if (angleGradient[i] < -AutosplayOptimizationParameters.GradEps)
                    {
                        returnArray[0] = angles[iteration, 0] - AutosplayOptimizationParameters.AlphaTop;
                    }
                    else
                    {
                        returnArray[0] = angles[iteration, 0];
                    }
                }
                else
                {
                    // find the closest discrete allowed splay index for THIS element
                    double[] splayAngleOptions = array.lineArrayElements[i].allowedSplay.ToArray();

                    // Pairs each allowed splay with its original index, so steps follow ascending
                    // angle whatever the list order.
                    var sorted = splayAngleOptions.Select((angle, index) => new { angle, index })
                                                  .OrderBy(x => x.angle)
                                                  .ToArray();

                    int closestSortedPos = FindClosestIndex(splayAngleOptions, angles[iteration, i]);
                    // The sorted position of the allowed value closest to the stored angle.
                    int sortedPos = Array.FindIndex(sorted, x => x.index == closestSortedPos);

                    int selectedIndex;
                    // For example, with allowed {2, 0, 1} and stored angle 1, the closest is
                    // original index 2 at sorted position 1. A positive gradient picks sorted[0],
                    // which is original index 1 with value 0.
                    if (angleGradient[i] > AutosplayOptimizationParameters.GradEps)
                    {
                        // move down to a lower splay angle
                        selectedIndex = sortedPos > 0 ? sorted[sortedPos - 1].index : 0;
                    }
                    else if (angleGradient[i] < -AutosplayOptimizationParameters.GradEps)
                    {
                        // move up to a higher splay angle
                        selectedIndex = sortedPos < splayAngleOptions.Length - 1 ? sorted[sortedPos + 1].index : splayAngleOptions.Length - 1;
                    }
                    else
                    {
                        // A gradient within GradEps leaves the element at its nearest allowed
                        // value.
                        selectedIndex = closestSortedPos;
                    }

                    // The result is always a member of allowedSplay.
                    returnArray[i] = splayAngleOptions[selectedIndex];
                }
            }

            return returnArray;
        }

        /// <summary>
        /// Writes a full angle vector by element index. For a flown cluster, element 0 is written
        /// to mainBarCoordinate[4] with its sign flipped, matching how step 2 stores it.
        /// </summary>
        private static void ApplyAnglesToArray(double[] proposal, SmartClusterSettings array)
        {
            for (int i = 0; i < proposal.Length; i++)
            {
                if (i == 0 && array.mode == ClusterMode.flown)
                {
                    array.mainBarCoordinate[4] = -proposal[i];
                }
                else
                {
                    array.lineArrayElements[i].splayAngle = proposal[i];
                }
            }
        }

        // mean over frequencies of the variance across points, after removing the level over distance
        private static double CalculateAverageFrequencyResponse(FrequencyResponseData freqResponse, double[] levelOverDistance, double averageLevelOverDistance)
        {
            // SPLMap rows are points and columns are frequency bins. Rows must line up with
            // levelOverDistance.
            int numElements = freqResponse.Frequencies.Length;
            double[,] deviations = new double[levelOverDistance.Length, numElements];

            // Compute deviations matrix
            for (int i = 0; i < levelOverDistance.Length; i++)
            {
                for (int j = 0; j < numElements; j++)
                {
                    // Removing each point's broadband offset from the mean leaves only spectral
                    // shape. For example, a point 3 dB above average has every bin lowered by 3.
                    double deviationFromAverageDistribution = levelOverDistance[i] - averageLevelOverDistance;
                    deviations[i, j] = freqResponse.SPLMap[i, j] - deviationFromAverageDistribution;
                }
            }

            // variance per frequency
            double[] variancePerElement = new double[numElements];
            for (int k = 0; k < numElements; k++)
            {
                double mean = 0;
                for (int i = 0; i < levelOverDistance.Length; i++)
                {
                    mean += deviations[i, k];
                }
                // This is the population variance, dividing by the number of points.
                mean /= levelOverDistance.Length;

                double variance = 0;
                for (int i = 0; i < levelOverDistance.Length; i++)
                {
                    double diff = deviations[i, k] - mean;
                    variance += diff * diff;
                }
                variance /= levelOverDistance.Length;

                variancePerElement[k] = variance;
            }

            // The mean of the per-bin variances is the spectral unevenness term of the objective.
            return variancePerElement.Average();
        }

        /// <summary>
        /// Shifts the decay shape so that its mean equals the measured mean level. For example, a
        /// shape mean of -4 with a level of 95 gives an offset of 99, so only the curve's shape is
        /// compared.
        /// </summary>
        private static double[] getDecayTargetCurve(
            PointDZ[] fieldPointsDZ, 
            PointDZ startPointDZ, 
            DecayData[] decays, 
            double averageSPLOverDistance, 
            ref double[] distanceToClusterForTracing
        )
        {
            double[] lodTarget = getDecayTargetShape(fieldPointsDZ, startPointDZ, decays, ref distanceToClusterForTracing);

            double offset = averageSPLOverDistance - lodTarget.Average();

            return lodTarget.Select(d => d + offset).ToArray();
        }

        /// <summary>
        /// Builds a piecewise log2 decay. Each decay entry gives a breakpoint distance and a drop
        /// per doubling of distance, and the segment at each distance is the last breakpoint that
        /// distance has reached.
        /// </summary>
        private static double[] getDecayTargetShape(
            PointDZ[] fieldPointsDZ, 
            PointDZ startPointDZ, 
            DecayData[] decays, 
            ref double[] distanceToClusterForTracing
        )
        {
            // first get the distances from startpoint to the points
            double MINIMUM_DISTANCE = Math.Max(decays[0].distance, 0.5);
            // Distances are clamped up to the first breakpoint, or 0.5 if that is larger, so every
            // point falls in some segment and the log never sees 0.
            double[] distanceToCluster = fieldPointsDZ.Select(p => Math.Max(DistanceDZ(p, startPointDZ), MINIMUM_DISTANCE)).ToArray();

            double[] lodTarget = distanceToCluster.Select(d =>
            {
                // For example, with {1 m, 3 dB} and {10 m, 6 dB}, a point at 4 m uses entry 0 and
                // gets -3·log2(4) = -6.
                int iDecay = decays.ToList().FindLastIndex(decay => d >= decay.distance);
                if (iDecay == 0)
                {
                    return (-decays[iDecay].decay * Math.Log(d / decays[iDecay].distance, 2));
                }
                // Beyond a later breakpoint, this segment's slope is added to the drops all
                // earlier segments built up between their own breakpoints.
                double priorDrop = 0;
                for (int k = 1; k <= iDecay; k++)
                {
                    priorDrop += decays[k - 1].decay * Math.Log(decays[k].distance / decays[k - 1].distance, 2);
                }
                // Continuing that example, a point at 20 m gets -6·log2(2) - 3·log2(10) ≈ -15.97.
                return (-decays[iDecay].decay * Math.Log(d / decays[iDecay].distance, 2) - priorDrop);
            }).ToArray();

            // Exposes the clamped distances for tracing.
            distanceToClusterForTracing = distanceToCluster;
            return lodTarget;
        }

        /// <summary>
        /// The root mean square gap between the measured levels and the fitted target. For example,
        /// gaps of 1 and -3 give sqrt((1+9)/2) ≈ 2.24.
        /// </summary>
        private static double CalculateDistanceFromTargetCurve(
            PointDZ[] fieldPointsDZ, 
            PointDZ arrayOriginDZ, 
            DecayData[] decayData, 
            double[] lod, 
            double avrlod, 
            ref double[] lodTarget, 
            ref double[] distanceToCluster
        )
        {
            // to target curve
            double[] lodt = getDecayTargetCurve(fieldPointsDZ, arrayOriginDZ, decayData, avrlod, ref distanceToCluster);
            lodTarget = lodt;

            // norm the matching error
            double sumSquares = 0;
            for (int i = 0; i < fieldPointsDZ.Length; i++)
            {
                double diff = lodt[i] - lod[i];
                sumSquares += diff * diff;
            }

            // fieldPointsDZ and lod must be the same length, because both are indexed by the same
            // i.
            return Math.Sqrt(sumSquares / fieldPointsDZ.Length);
        }

        /// <summary>
        /// Scores one configuration. It combines spectral variance divided by 3, the RMS distance
        /// to the decay target, and a one-sided level loss, weighted by
        /// optimizationTargetMode[0..2], plus a fixed weight of 0.30 on the avoid penalty. Lower is
        /// better.
        /// </summary>
        private static double CalculateObjectiveFunction(
            int stepNumber,
            Point3DWithAvoid[] points,
            SmartClusterSettings array,
            AcousticAutoSplayOptimizationRequestData request,
            double referenceAverageSPL,
            bool includeAvoid = true
        )
        {
            // calculate the frequency response
            PointXYZ[] pointsXYZ = points
                .Where(p => !p.avoid)
                .Select(p => Point3DToPointXYZ(p))
                .ToArray();
            // Only active points go to the engine here. Avoid points get their own call in the
            // avoid block.
            FrequencyResponseData freqResponse = FrequencyResponseForOptimization(array, request, pointsXYZ, AutosplayOptimizationParameters.FixFreqRespOutliers, true);
            // The full response is kept, because the avoid block needs a different band.
            FrequencyResponseData freqResponseForEval = FilterFrequencyResponse(freqResponse, request.metricSet.SPL_calc_band);

            // compute the level over distance based on the filtered response
            double[] levelOverDistance = FrequencyResponseToSPLOverDistance(freqResponseForEval, pointsXYZ);
            // This mean feeds both the variance normalisation and the target curve offset.
            double averageLevelOverDistance = levelOverDistance.Average();

            // get average frequency response
            double averageFrequencyResponse = CalculateAverageFrequencyResponse(freqResponseForEval, levelOverDistance, averageLevelOverDistance);

            // distance to target curve, given distribution of points
            PointXYZ arrayOriginXYZ = new PointXYZ()
            {
                X = array.mainBarCoordinate[0],
                Y = array.mainBarCoordinate[1],
                Z = array.mainBarCoordinate[2]
            };
            // The origin is placed at zero horizontal distance and bar height, so target distances
            // are measured from the cluster itself rather than from request.startPointDZ.
            PointDZ arrayOriginDZ = new()
            {
                D = 0,
                Z = arrayOriginXYZ.Z
            };
            PointDZ[] fieldPointsDZ = pointsXYZ
                .Select(p => PointXYZToPointDZ(arrayOriginXYZ, p))
                .ToArray();
            double[] lodTarget = new double[fieldPointsDZ.Length];
            double[] distanceToCluster = new double[fieldPointsDZ.Length];
            // Next, the level loss is one-sided. A reference of 95 with a mean of 93 costs 4,
            // while a mean of 97 costs 0.
            double distanceFromTargetCurve = CalculateDistanceFromTargetCurve(fieldPointsDZ, arrayOriginDZ, request.decayData, levelOverDistance, averageLevelOverDistance, ref lodTarget, ref distanceToCluster);

            // set-up loss 
            double lossFromNormalSetup = Math.Pow(Math.Max(0, referenceAverageSPL - averageLevelOverDistance), 2);

            // compare the avoid band level against the expected SPL minus 6 dB, where the expected SPL
            // follows the decay target curve fitted to the active points
            double avoidAreaPenaltyObjective = 0;

            // Avoid points are collected even when the penalty below is skipped.
            PointXYZ[] avoidPointsXYZ = points
                        .Where(p => p.avoid)
                        .Select(p => Point3DToPointXYZ(p))
                        .ToArray();
            // The penalty is computed only in step 2 with includeAvoid, and only when avoid points
            // exist. Otherwise it stays 0.
            if (includeAvoid && stepNumber == 2 && avoidPointsXYZ.Length != 0)
            {
                // The expected level is lowered by this fixed margin before any excess is
                // penalised.
                const double avoidSplMarginDb = 6.0;

                // reference level in the avoid band, taken over the active points
                double activePartialRoomSPL = FrequencyResponseToSPLOverDistance(
                    FilterFrequencyResponse(
                        freqResponse,
                        AutosplayOptimizationParameters.AvoidSPLCalculationBand
                    ),
                    pointsXYZ
                ).Average();

                // response at the avoid points over the avoid band
                FrequencyResponseData avoidBandResponse = FrequencyResponseForOptimization(
                    array,
                    request,
                    avoidPointsXYZ,
                    AutosplayOptimizationParameters.FixFreqRespOutliers,
                    true
                );
                // Avoid points need a second engine call, which also counts toward
                // numberOfFreqResponseCalls.
                double[] avoidSPL = FrequencyResponseToSPLOverDistance(
                    FilterFrequencyResponse(
                        avoidBandResponse,
                        AutosplayOptimizationParameters.AvoidSPLCalculationBand
                    ),
                    avoidPointsXYZ
                );

                double[] activeTargetDistanceToCluster = new double[fieldPointsDZ.Length];
                // The shape is computed at the active points only to get its mean, so the target
                // curve can be shifted to the active avoid-band level.
                double[] activeTargetShape = getDecayTargetShape(
                    fieldPointsDZ,
                    arrayOriginDZ,
                    request.decayData,
                    ref activeTargetDistanceToCluster
                );
                // The offset that makes the active shape's mean equal the active avoid-band mean.
                double targetCurveOffset = activePartialRoomSPL - activeTargetShape.Average();

                PointDZ[] avoidPointsDZ = avoidPointsXYZ
                    .Select(p => PointXYZToPointDZ(arrayOriginXYZ, p))
                    .ToArray();
                double[] avoidTargetDistanceToCluster = new double[avoidPointsDZ.Length];
                // The same shape and offset applied at the avoid points give the level each avoid
                // point would have on the curve.
                double[] avoidExpectedSPL = getDecayTargetShape(
                    avoidPointsDZ,
                    arrayOriginDZ,
                    request.decayData,
                    ref avoidTargetDistanceToCluster
                ).Select(expectedSPL => expectedSPL + targetCurveOffset).ToArray();

                // For example, an expected 90 dB lowered by 6 gives 84. A measured 86 adds 4 and
                // 83 adds 0.
                avoidAreaPenaltyObjective = avoidSPL
                    .Zip(avoidExpectedSPL, (measuredSPL, expectedSPL) =>
                        Math.Pow(Math.Max(0, measuredSPL - (expectedSPL - avoidSplMarginDb)), 2))
                    .Average();
            }

            // returning the solution
            double returnValue = request.optimizationTargetMode[0] * (averageFrequencyResponse / 3) +
                request.optimizationTargetMode[1] * distanceFromTargetCurve +
                request.optimizationTargetMode[2] * lossFromNormalSetup +
                0.30 * avoidAreaPenaltyObjective;

            // Each evaluation is traced with the call counter as it stands. The avoid penalty is
            // included in weightedObjective but has no field of its own.
            if (request.displayFrequencyResponse)
            {
                objectiveTracing.Add(new AutosplayOptimizationObjectiveTracing()
                {
                    stepNumber = stepNumber,
                    numberOfFreqResponseCalls = numberOfFreqResponseCalls,
                    points = pointsXYZ,
                    splOverDistance = levelOverDistance,
                    averageLevelOverDistance = averageLevelOverDistance,
                    averageFrequencyResponseVariance = averageFrequencyResponse,
                    lodSmd = distanceFromTargetCurve,
                    lodTarget = lodTarget,
                    dBLoss = lossFromNormalSetup,
                    weightedObjective = returnValue,
                    fieldPointsDZ = fieldPointsDZ,
                    arrayOriginDZ = arrayOriginDZ,
                    distanceToCluster = distanceToCluster
                });
            }

            // The weighted sum, avoid term included.
            return returnValue;
        }

        /// <summary>
        /// Wraps one engine call for one cluster. It counts the call, optionally overwrites two
        /// bins per point, and returns either the full spectrum or the part within SPL_calc_band.
        /// </summary>
        private static FrequencyResponseData FrequencyResponseForOptimization(
            SmartClusterSettings array,
            AcousticAutoSplayOptimizationRequestData request,
            PointXYZ[] fieldPoints,
            bool fixOutliers,
            bool fullSpectrum
        )
        {
            // Counted before the call, so calls whose results are discarded still count.
            numberOfFreqResponseCalls++;
            FrequencyResponseData response = ExecuteFrequencyResponse(CreateFrequencyResponseRequest(
                array,
                request,
                fieldPoints));

            // Copies bin 238 into 239 and bin 190 into 191 for every point, so each row must have
            // at least 240 bins.
            if(fixOutliers)
            {
                // replace the outlier bins with their lower neighbours
                for (int i = 0; i < fieldPoints.Length; i++)
                {                    
                    response.SPLMap[i, 239] = response.SPLMap[i, 238];
                    response.SPLMap[i, 191] = response.SPLMap[i, 190];
                }
            }

            // fullSpectrum false is used by CalculateSPLOverDistance, so its levels cover only
            // SPL_calc_band.
            return fullSpectrum ? response : FilterFrequencyResponse(
                response,
                request.metricSet.SPL_calc_band
            );
        }

        private static FrequencyResponseData FilterFrequencyResponse(
            FrequencyResponseData freqResponseResult,
            double[] splCalcBand
        )
        {
            // The target frequencies come from the parameter table, clipped to the nearest entries
            // at each band edge.
            double[] splCalcFrequencies = GetFrequencyRange(splCalcBand);

            FrequencyResponseData filteredResponse = new FrequencyResponseData();

            filteredResponse.Frequencies = new float[splCalcFrequencies.Length];
            // The output keeps every point row, but only as many columns as there are target
            // frequencies.
            filteredResponse.SPLMap = new float[freqResponseResult.SPLMap.GetLength(0), splCalcFrequencies.Length];

            // frequencies without a match leave their entries at 0
            int j = 0;
            for (int i = 0; i < splCalcFrequencies.Length; i++)
            {
                // ensure truncated check between frequencys
                for (int k = 0; k < freqResponseResult.Frequencies.Length; k++)
                {
                    // Dividing both sides by 100 does not change equality, so bins match when
                    // their whole-number parts agree. For example, 1000.0 matches 1000.7 but not
                    // 1001.
                    if (Math.Truncate(splCalcFrequencies[i]) / 100 == Math.Truncate((double)freqResponseResult.Frequencies[k]) / 100)
                    {
                        filteredResponse.Frequencies[j] = freqResponseResult.Frequencies[k];
                        for (int l = 0; l < freqResponseResult.SPLMap.GetLength(0); l++)
                        {
                            filteredResponse.SPLMap[l, j] = freqResponseResult.SPLMap[l, k];
                        }
                        // The output column advances only on a match, so matched bins are packed
                        // in target order.
                        j++;
                    }
                }
            }

            return filteredResponse;
        }

        private static FrequencyResponseData ExecuteFrequencyResponse(FrequencyResponseRequestData data)
        {
            // call the frequency response algorithm directly

            foreach (SmartClusterSettings cluster in data.clusters)
            {
                // The models must be loaded in the session before the engine creates clusters from
                // them.
                LoadSystemsOnDemandFromRequest(cluster);
            }

            List<UserEqClusterFilter> userEqClusterFilters = new List<UserEqClusterFilter>();
            List<UserEqElementFilter> userEqElementFilters = new List<UserEqElementFilter>();

            // Without filters in the request, the engine's dummy filter set is used.
            // CreateFrequencyResponseRequest never sets filters.
            MultiChannelFilter[] inputFilters = data.filters ?? AcousticEngine.DummyFilterHelper;
            // This local shadows the static field. It comes from the request's acoustic settings
            // when present and is used only within this call.
            int resolution = data.acousticSettings != null ? data.acousticSettings.resolution : AutosplayOptimization.resolution;

            if (data.clusters == null) { data.clusters = new SmartClusterSettings[0]; }
            if (data.subs == null) { data.subs = new SubWClusterSettings[0]; }
            if (data.pointSources == null) { data.pointSources = new PointSourcesSettings[0]; }

            // Each of these builds engine cluster objects keyed by name from one kind of source.
            // Here only the single line array is non-empty.
            Dictionary<string, LatitudeCluster> tknByClusters = LineArrayEngine.CreateClusters(data.clusters, resolution, pack);
            Dictionary<string, LatitudeCluster> tknBySubws = SubWooferEngine.CreateSubWArray(data.subs, resolution, pack);
            Dictionary<string, LatitudeCluster> tknByPointSrc = LineArrayEngine.CreatePointSources(data.pointSources, resolution, pack);
            Dictionary<string, LatitudeCluster> tknByClustersNonNull = tknByClusters.Any() ? tknByClusters : new Dictionary<string, LatitudeCluster>();
            Dictionary<string, LatitudeCluster> tknBySubwsNonNull = tknBySubws.Any() ? tknBySubws : new Dictionary<string, LatitudeCluster>();
            Dictionary<string, LatitudeCluster> tknByPointSrcNonNull = tknByPointSrc.Any() ? tknByPointSrc : new Dictionary<string, LatitudeCluster>();

            var allTokens = new List<LatitudeCluster>();
            allTokens.AddRange(tknByClustersNonNull.Values);
            allTokens.AddRange(tknBySubwsNonNull.Values);
            allTokens.AddRange(tknByPointSrcNonNull.Values);

            // User EQ filters are prepared per cluster and per element for the same tokens.
            var result = AcousticEngine.UserFilterPrepare(allTokens, data.clusters.ToList(), data.subs.ToList(), data.pointSources.ToList(), pack, resolution, false);
            userEqClusterFilters = result.Item1;
            userEqElementFilters = result.Item2;

            // Without any source there is nothing to simulate, and the method returns null.
            if (allTokens.Any())
            {
                // Weighting points are copied into the engine's own struct, or left empty when
                // absent.
                AcousticEngine.WeightingData[] weightingData = data.weightingDatas != null ?
                                                                    data.weightingDatas.Select(x => new AcousticEngine.WeightingData
                                                                    {
                                                                        dB = x.dB,
                                                                        Frequency = x.frequency
                                                                    }).ToArray() : new AcousticEngine.WeightingData[0];

                AcousticEngine.SignalShape[] signalShape = data.signalShape.Select(x => new AcousticEngine.SignalShape
                {
                    dB = x.dB,
                    Frequency = x.frequency
                }).ToArray();

                // Each token's filter slot is looked up by name. The dictionary throws
                // KeyNotFoundException for a name missing from clustersFiltersMapping, which holds
                // only array.clusterId.
                allTokens.ForEach(x => x.multi_filter_ind = (ushort)data.clustersFiltersMapping[x.name]);
                // The coordinate system pointer is chosen by resolution. Item1 becomes SPLMap,
                // indexed [point, bin] by every reader here, and Item2 the bin frequencies.
                var spl = AcousticEngine.FrequencyResponse2020(
                    data.points.ToArray(),
                    resolution,
                    allTokens.ToArray(),
                    pack.csysArrayPtrOnResolution[resolution],
                    AcousticSettingsConverter(data.acousticSettings),
                    inputFilters,
                    signalShape,
                    (MISADEX.SM.AcousticEngine.WeightingCurveMode)data.weightingCurveMode,
                    weightingData,
                    (MISADEX.SM.AcousticEngine.InputLevelMode)data.inputLevelMode,
                    data.inputLevel,
                    (MISADEX.SM.AcousticEngine.VisualizationLevelMode)data.visualizationLevelMode,
                    userEqClusterFilters.ToArray(),
                    userEqElementFilters.ToArray()
                );

                return new FrequencyResponseData()
                {
                    SPLMap = spl.Item1,
                    Frequencies = spl.Item2
                };
            }

            // Returned only when no clusters, subs or point sources produced a token.
            return null;
        }

        private static void LoadSystemsOnDemandFromRequest(SmartClusterSettings cluster)
        {
            List<string> modelNames = new List<string>();

            // Null or empty clusters simply load nothing.
            if (cluster != null && cluster.lineArrayElements != null && cluster.lineArrayElements.Count > 0)
            {
                foreach (var element in cluster.lineArrayElements)
                {
                    modelNames.Add(element.model);
                }
            }

            // load the models used by the request into the current session
            if (modelNames.Count > 0)
            {
                // Each model is loaded once per call, however many elements use it.
                foreach (string systemName in modelNames.Distinct())
                {
                    if (plugin == null)
                        provider.LoadSystemOnDemand(systemName, "speakers");
                    else
                        plugin.LoadSystemOnDemand(systemName, "speakers");

                }
            }
        }

        private static List<ElementGeometry> CalculateElementGeometries(SmartClusterSettings array)
        {   
            // Converts the cluster into mechanical settings using the pack's bars and mechanical
            // systems. Only Item1 is used for geometry.
            Tuple<MechanicalArraySettings, ElectronicalArraySettings> converted = LatitudeDataProvider.SettingsConverter(
                array, 
                pack.bars, 
                pack.mecSys
            );
            ArrayGeometry arrayGeo = LineArrayEngine.CalcArrayGeometries(
                pack.bars.ToArray(), 
                pack.boxes.ToArray(), 
                converted.Item1
            );

            List<ElementGeometry> elementGeometries = new();
            // One geometry row per entry of whos. The row index is used as the element index by
            // its callers.
            for (int i = 0; i < arrayGeo.whos.GetLength(0); i++)
            {
                string model = String.Empty;
                ElementGeometry geometry = new ElementGeometry();
                if (arrayGeo.whos[i, 0] == 0) // bar
                {
                    // whos[i, 1] is 1-based into the pack lists. Kinds other than 0 and 1 keep an
                    // empty model name.
                    model = pack.bars[arrayGeo.whos[i, 1] - 1].name;
                }
                else if (arrayGeo.whos[i, 0] == 1) // mec sys
                {
                    model = pack.mecSys[arrayGeo.whos[i, 1] - 1].name;
                }
                geometry.model = model;
                // Columns 0 to 2 give position and vertical angle. Columns 3 and 4 give the pivot
                // toward the next element, which GetSpeakerPivotPoints uses.
                geometry.y = arrayGeo.Y_Z_ang[i, 0];
                geometry.z = arrayGeo.Y_Z_ang[i, 1];
                geometry.verticalAngle = arrayGeo.Y_Z_ang[i, 2];
                geometry.pivotToNextY = arrayGeo.Y_Z_ang[i, 3];
                geometry.pivotToNextZ = arrayGeo.Y_Z_ang[i, 4];

                elementGeometries.Add(geometry);
            }

            return elementGeometries;
        }

        /// <summary>
        /// Returns the contiguous run of table frequencies between the entries nearest the band
        /// start and the band end. For example, a table of 100, 125, 160, 200 with band [130, 190]
        /// gives 125, 160, 200.
        /// </summary>
        private static double[] GetFrequencyRange(double[] splCalcBand)
        {
            double[] allFrequencies = AutosplayOptimizationParameters.Frequencies;
            double[] diffStart = new double[allFrequencies.Length];
            double[] diffEnd = new double[allFrequencies.Length];

            for (int i = 0; i < allFrequencies.Length; i++)
            {
                diffStart[i] = Math.Abs(allFrequencies[i] - splCalcBand[0]);
                diffEnd[i] = Math.Abs(allFrequencies[i] - splCalcBand[1]);
            }

            double minDiffStart = diffStart.Min();
            double minDiffEnd = diffEnd.Min();
            int startIdx = 0;
            int endIdx = 0;

            for (int i = 0; i < allFrequencies.Length; i++)
            {
                // The loop keeps overwriting, so a tie between two nearest entries picks the later
                // one.
                if (diffStart[i] == minDiffStart)
                    startIdx = i;
                if (diffEnd[i] == minDiffEnd)
                    endIdx = i;
            }

            // If the end index falls before the start, Take gets a negative count and returns an
            // empty sequence.
            return allFrequencies.Skip(startIdx).Take(endIdx - startIdx + 1).ToArray();
        }

        private static FrequencyResponseRequestData CreateFrequencyResponseRequest(
            SmartClusterSettings array, 
            AcousticAutoSplayOptimizationRequestData request,
            PointXYZ[] fieldPoints)
        {
            var data = new FrequencyResponseRequestData();
            // The cluster object itself is placed in the request, not a copy, so the engine sees
            // the current angles and gains.
            data.clusters = new SmartClusterSettings[1] { array };
            data.points = new List<Point3D>();
            for (int i = 0; i < fieldPoints.Length; i++)
            {
                Point3D p3d = new Point3D()
                {
                    x = fieldPoints[i].X,
                    y = fieldPoints[i].Y,
                    z = fieldPoints[i].Z
                };
                data.points.Add(p3d);
            }

            // Only the line array is simulated. Subs and point sources are empty so the token
            // builders return nothing for them.
            data.subs = new SubWClusterSettings[0] { };
            data.pointSources = new PointSourcesSettings[0] { };

            // The cluster's id maps to filter slot 0, which ExecuteFrequencyResponse reads for
            // each token.
            data.clustersFiltersMapping = new Dictionary<string, int>() { { array.clusterId, 0 } };

            // Acoustic settings, input level and signal shape come from the request. Weighting
            // data and filters stay unset, so ExecuteFrequencyResponse uses its defaults.
            data.acousticSettings = request.acousticSettings;
            data.inputLevelMode = request.inputLevelMode;
            data.inputLevel = request.inputLevel;
            data.signalShape = request.signalShape;

            return data;
        }

        private static AcousticSettings AcousticSettingsConverter(NewAcousticSettings settings)
        {
            // Null settings pass through as null to the engine.
            if (settings == null)
            {
                return null;
            }

            // Each engine field is copied from the matching ambient or top-level setting.
            return new AcousticSettings
            {
                Temperature = settings.ambientSettings.temperature,
                FTrans = settings.transitionFrequency,
                AirAbsorption = settings.airAbsorption,
                Humidity = settings.ambientSettings.humidity,
                Pressure = settings.ambientSettings.pressure,
                Resolution = settings.resolution,
                TransWidth = settings.transitionWidth,
                Visband = settings.visualizationBand,
            };
        }

        // new step 3:
        private static (double[], double[], int, double) OptimizeSpeakerGain(
            double[] speakerGains, 
            Point3DWithAvoid[] fieldPoints, 
            AcousticAutoSplayOptimizationRequestData request, 
            SmartClusterSettings array
        )
        {
            // The count comes from the starting gain vector, which has one entry per VLA element.
            int numberOfElements = speakerGains.Length;
            // iterations counts accepted steps plus one. Row iterations of gaini always holds the
            // current gains.
            int iterations = 1;
            double ObjValb = 0;
            // Rows 0 and 1 both start as the initial gains. Accepted steps fill rows 2 onward.
            double[,] gaini = new double[request.optimizationSteps3+1, numberOfElements];
            double[] objv = new double[request.optimizationSteps3];
            double[] objvErr = new double[request.optimizationSteps3+1];

            // Set initial gains 
            SetRow(gaini, 0, speakerGains);
            // Row 1 is the first current point, because the loop reads row iterations.
            SetRow(gaini, 1, speakerGains);

            // aliases
            Point3DWithAvoid[] allPoints = fieldPoints;
            PointXYZ[] pointsXYZ = fieldPoints
                .Where(p => !p.avoid)
                .Select(p => Point3DToPointXYZ(p))
                .ToArray();

            // calculate SPL over distance
            double referenceAverageSPL = CalculateSPLOverDistance(array, request, pointsXYZ).Average();

            // Initial objective function
            double ObjFuncV = CalculateObjectiveFunction(3, allPoints, array, request, referenceAverageSPL);
            // The slot is overwritten by the first loop pass, which evaluates the same gains.
            objv[0] = ObjFuncV;

            // Main loop for Gradient Descent
            do
            {
                // The gains at the start of this pass, which are the last accepted ones.
                double[] currentGains = gaini.GetRow(iterations);
                SetArrayGain(currentGains, ref array); // apply gains to array

                // The basis for the forward differences below.
                double basisObjFcn = CalculateObjectiveFunction(3, allPoints, array, request, referenceAverageSPL);
                objv[iterations - 1] = basisObjFcn;

                // Compute the Jacobian
                double[,] gainsj = new double[numberOfElements, numberOfElements];
                // Row j equals the current gains with Step3H added to element j only.
                for (int j = 0; j < numberOfElements; j++)
                {
                    for (int l = 0; l < numberOfElements; l++)
                    {
                        gainsj[j, l] = currentGains[l];
                        if (j == l)
                        {
                            gainsj[j, l] += AutosplayOptimizationParameters.Step3H;
                        }
                    }
                }

                double[] bcnv = new double[numberOfElements];
                for (int j = 0; j < numberOfElements; j++)
                {
                    // Each perturbed gain vector is applied and scored in turn, leaving the array
                    // at the last perturbation.
                    SetArrayGain(gainsj.GetRow(j), ref array);
                    double ObjFuncVnew = CalculateObjectiveFunction(3, allPoints, array, request, referenceAverageSPL);
                    bcnv[j] = ObjFuncVnew;
                }

                double[] bcn = new double[numberOfElements];
                for (int j = 0; j < numberOfElements; j++)
                {
                    // A forward difference. For example, a basis of 2.0, a perturbed value of 2.1
                    // and Step3H of 0.5 give a slope of 0.2.
                    bcn[j] = (bcnv[j] - objv[iterations - 1]) / AutosplayOptimizationParameters.Step3H;
                }

                Vector<double> Jaco = Vector<double>.Build.DenseOfArray(bcn);
                // Restores the current gains before the update is computed.
                SetArrayGain(currentGains, ref array);
                double ObjFuncV4 = CalculateObjectiveFunction(3, allPoints, array, request, referenceAverageSPL);

                // The step is (J·Jᵀ + αI)⁻¹·J·f, where f is the objective. J·Jᵀ has rank one, so α
                // must be nonzero for the inverse to exist.
                Vector<double> inputsMatrix = (Jaco.OuterProduct(Jaco) + AutosplayOptimizationParameters.AlphaOptimized * Matrix<double>.Build.DenseIdentity(numberOfElements))
                    .Inverse()
                    .Multiply(Jaco * ObjFuncV4);

                double[] nx = new double[numberOfElements];
                for (int j = 0; j < numberOfElements; j++)
                {
                    // The proposed gains are the current gains minus the step.
                    nx[j] = currentGains[j] - inputsMatrix[j];
                }

                // line search
                SetArrayGain(nx, ref array);
                // The trial is scored with the proposed gains applied.
                double ObjFuncVnew2 = CalculateObjectiveFunction(3, allPoints, array, request, referenceAverageSPL);

                SetArrayGain(currentGains, ref array);
                // The current gains are reapplied and rescored, so the array is back at the
                // current point before the decision.
                double ObjFuncVcurr = CalculateObjectiveFunction(3, allPoints, array, request, referenceAverageSPL);

                // accept or reject
                if (ObjFuncVnew2 <= ObjFuncVcurr)
                {
                    ObjValb = ObjFuncVnew2;
                    SetRow(gaini, iterations + 1, nx);
                    // Success divides the damping by lrMulti and failure multiplies it. With
                    // lrMulti above 1, steps lengthen after success and shorten after failure.
                    // AlphaOptimized is static, so this carries across passes.
                    AutosplayOptimizationParameters.AlphaOptimized /= AutosplayOptimizationParameters.lrMulti;

                    // The largest gain change of the accepted step, used by the tolerance check
                    // below.
                    double currentMaxErr = nx.Zip(currentGains, (a, b) => Math.Abs(b - a)).Max();
                    objvErr[iterations] = currentMaxErr;
                    iterations++;
                }
                else
                {
                    AutosplayOptimizationParameters.AlphaOptimized = AutosplayOptimizationParameters.lrMulti * AutosplayOptimizationParameters.AlphaOptimized;
                }

                // Rejected passes do not advance iterations, so the loop retries from the same
                // gains with stronger damping. It exits only through these two checks.
                if (iterations >= request.optimizationSteps3) break;
                if (iterations > 1 && objvErr[iterations - 1] < AutosplayOptimizationParameters.Step3Tolerance) break;

            } while (true);

            // find best gains found
            double [] bestGains = gaini.GetRow(Math.Min(iterations, request.optimizationSteps3));
            // The chosen row is applied, so the array leaves this method with those gains.
            SetArrayGain(bestGains, ref array);

            double maxDb = bestGains.Max();
            // Shifted so the loudest element reads 0 dB and rounded to two decimals. For example,
            // {-1.234, 0.5} becomes {-1.73, 0}.
            double[] normalizedGains = bestGains
                .Select(db => Math.Round(db - maxDb, 2))
                .ToArray();

            // ObjValb is the score of the last accepted trial, or 0 when none was accepted.
            return (bestGains, normalizedGains, iterations, ObjValb);
        }

        // helper- and other function:
        private static double PressureToDecibel(double pressure)
        {
            // Sound pressure level in dB relative to 20 µPa.
            return 20 * Math.Log10(pressure / 2e-5);
        }

        private static double DecibelToPressure(double decibel)
        {
            // The inverse of PressureToDecibel, giving pressure in pascals.
            return 20e-6 * Math.Pow(10, decibel / 20);
        }

        private static PointDZ[] CalculateAcousticCenter(PointDZ[] speakerPivotPoints, double[] compoundAngles)
        {
            // The output length follows compoundAngles, so speakerPivotPoints needs at least that
            // many entries.
            int numElements = compoundAngles.Length;
            PointDZ[] points = new PointDZ[numElements];
            for (int i = 0; i < numElements; i++)
            {
                points[i].D = speakerPivotPoints[i].D;
                points[i].Z = speakerPivotPoints[i].Z;
            }
            return points;
        }        

        /// <summary>
        /// Copies values into one row. If values is shorter than the row, the remaining columns
        /// keep their old contents.
        /// </summary>
        private static void SetRow(double[,] array, int row, double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                array[row, i] = values[i];
            }
        }

        /// <summary>
        /// Linear scan of a non-empty array. On a tie the first index wins, so {1, 3} with value 2
        /// returns 0.
        /// </summary>
        private static int FindClosestIndex(double[] array, double value)
        {
            int closestIndex = 0;
            double minDiff = Math.Abs(array[0] - value);
            for (int i = 1; i < array.Length; i++)
            {
                double diff = Math.Abs(array[i] - value);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    closestIndex = i;
                }
            }
            return closestIndex;
        }

        /// <summary>
        /// Snaps aim angles to allowed splays, writes them into the cluster, and rewrites angles as
        /// the resulting cumulative absolute angles. Stacked and flown clusters use opposite
        /// element orders.
        /// </summary>
        private static void AdjustToAllowedAngles(ref double[] angles, ref SmartClusterSettings array, bool keepTopAngle)
        {
            // top element is not allowed to be updated
            if (array.mode == ClusterMode.flown)
            {
                // For a flown cluster, the tilt goes into mainBarCoordinate[4] as well.
                AdjustToFlownArrayAngles(ref angles, ref array, keepTopAngle); 
            }
            else
            {
                // Stacked clusters are flipped and negated so they can use the same top-down
                // solver.
                AdjustToStackArrayAngles(ref angles, ref array, keepTopAngle);
            }
        }

        private static void AdjustToStackArrayAngles(ref double[] angles, ref SmartClusterSettings array, bool keepTopAngle)
        {
            // invert for stack
            double[] anglesInvert = angles.Reverse().Select(x => -x).ToArray();
            // A stacked cluster has no tilt, so TiltAngle is 0 and the walk starts at 0.
            ArraySolution solution = GetSimpleSolution(anglesInvert, array, keepTopAngle);

            // set to output (NOTE: inverting angles back, and excluding first element as there is no splay angle for first element)
            for (int i = 1; i < array.lineArrayElements.Count; i++)
            {                
                // Element 0 has no splay of its own. Element i takes solution entry i-1.
                array.lineArrayElements[i].splayAngle = solution.SplayAngles[i - 1];
            }
            int count = 0;

            // update given angles (NOTE: forcing tilt angle to be tilt angle, despite the fact that optimizaiton over time loses this concept)
            angles[0] = solution.TiltAngle;
            for (int i = 1; i < array.lineArrayElements.Count; i++)
            {
                if (array.lineArrayElements[i].role == "VLASource")
                {                    
                    // The first VLA splay lands in angles[0] and is then replaced by the tilt
                    // below, so the entries after it hold the following splays.
                    angles[count] = solution.SplayAngles[i - 1];
                    count++;
                }
            }
            angles[0] = solution.TiltAngle;

            // clean up
            for (int i = 1; i < angles.Length; i++)
            {
                // A running sum turns the splays into cumulative angles. For example, tilt 0 and
                // splays 2 and 3 give 0, 2, 5.
                angles[i] += angles[i - 1];
            }

            // The vector is turned back into the caller's order and sign.
            angles = angles.Reverse().Select(x => -x).ToArray();
        }

        private static void AdjustToFlownArrayAngles(ref double[] angles, ref SmartClusterSettings array, bool keepTopAngle)
        {
            // get new coordinates
            ArraySolution solution = GetSimpleSolution(angles, array, keepTopAngle);
            
            // update angles (converting back to DZ for optimization)
            for (int i = 1; i < array.lineArrayElements.Count; i++)
            {
                // Written on every pass, always to the same value.
                array.mainBarCoordinate[4] = -solution.TiltAngle;
                array.lineArrayElements[i].splayAngle = solution.SplayAngles[i - 1];
            }
            int count = 0;

            // update given angles (NOTE: forcing tilt angle to be tilt angle, despite the fact that optimizaiton over time loses this concept)
            angles[0] = solution.TiltAngle;
            for (int i = 1; i < array.lineArrayElements.Count; i++)
            {
                if (array.lineArrayElements[i].role == "VLASource")
                {
                    angles[count] = solution.SplayAngles[i - 1];
                    count++;
                }
            }
            angles[0] = solution.TiltAngle;

            // clean up
            for (int i = 1; i < angles.Length; i++)
            {
                // Same cumulative conversion as for stacked clusters, with no reversal, so index 0
                // stays at the top.
                angles[i] += angles[i - 1];
            }
        }

        private static void SetArrayGain(double[] gains, ref SmartClusterSettings array)
        {
            // gains is indexed in VLA order and must have at least one entry per VLA element.
            // Non-VLA elements are left alone.
            int count = 0;
            for (int i = 0; i < array.lineArrayElements.Count; i++)
            {
                if (array.lineArrayElements[i].role == "VLASource")
                {
                    array.lineArrayElements[i].gain = gains[count];
                    count++;
                }
            }
        }

        private static bool TryGetTwoDecayZoneSplit(
            Point3DWithAvoid[] fieldPoints,
            PointXYZ arrayOriginXYZ,
            DecayData[] decayData,
            out PointDZ transitionPointDZ,
            out int zone1PointCount,
            out int totalActivePointCount
        )
        {
            transitionPointDZ = null;
            zone1PointCount = 0;
            totalActivePointCount = 0;

            // Two zones require exactly two decay entries.
            if (decayData == null || decayData.Length != 2)
            {
                return false;
            }

            // The larger breakpoint distance is taken as the transition, whatever the entry order.
            double transitionDistance = decayData
                .OrderBy(decay => decay.distance)
                .ElementAt(1)
                .distance;

            PointDZ arrayOriginDZ = new()
            {
                D = 0,
                Z = arrayOriginXYZ.Z
            };

            // Active points only, sorted by straight-line distance in the D-Z plane from the
            // cluster origin.
            var orderedPoints = fieldPoints
                .Where(point => !point.avoid)
                .Select(point => PointXYZToPointDZ(arrayOriginXYZ, Point3DToPointXYZ(point)))
                .Select(point => new { point, distance = DistanceDZ(point, arrayOriginDZ) })
                .OrderBy(item => item.distance)
                .ToArray();

            totalActivePointCount = orderedPoints.Length;
            // For example, distances 5, 8, 12 and 20 with a breakpoint at 10 put two points in
            // zone 1.
            zone1PointCount = orderedPoints.Count(item => item.distance < transitionDistance);

            // Both zones must contain points, or the split is abandoned.
            if (zone1PointCount == 0 || zone1PointCount == totalActivePointCount)
            {
                return false;
            }

            // The transition is the first point at or beyond the breakpoint. In the example, that
            // is the 12 m point.
            transitionPointDZ = orderedPoints[zone1PointCount].point;
            return true;
        }

        private static int CalculateZone1SpeakerCount(int totalSpeakers, int zone1PointCount, int totalPointCount)
        {
            // Fewer than two speakers, or no points, leave all speakers in zone 1.
            if (totalSpeakers < 2 || totalPointCount == 0)
            {
                return totalSpeakers;
            }

            // Speakers are shared out in proportion to the points and clamped so each zone keeps
            // at least one. Math.Round rounds halves to even, so 5 speakers with 1 of 2 points
            // gives 2.5, which becomes 2.
            return Math.Min(Math.Max((int)Math.Round((double)totalSpeakers * zone1PointCount / totalPointCount), 1), totalSpeakers - 1);
        }

        /// <summary>
        /// Spaces pointCount aim points from start to end by phase raised to factor. A factor above
        /// 1 bunches points toward the start.
        /// </summary>
        private static PointDZ[] GenerateSquareTargetPoints(
            PointDZ startPointDZ,
            PointDZ endPointDZ,
            int pointCount,
            double factor,
            bool includeEndPoint
        )
        {
            PointDZ[] points = new PointDZ[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                double phase;
                if (pointCount == 1)
                {
                    phase = includeEndPoint ? 1.0 : 0.0;
                }
                else
                {
                    // Without the end point, phases stop short of 1, so zone 1 does not repeat the
                    // transition point that zone 2 starts from. For example, 4 points give 0, .25,
                    // .5, .75, which with factor 2 become 0, .0625, .25, .5625.
                    phase = includeEndPoint
                        ? (double)i / (pointCount - 1)
                        : (double)i / pointCount;
                }

                points[i] = new PointDZ()
                {
                    D = startPointDZ.D + (endPointDZ.D - startPointDZ.D) * Math.Pow(phase, factor),
                    Z = startPointDZ.Z + (endPointDZ.Z - startPointDZ.Z) * Math.Pow(phase, factor)
                };
            }

            return points;
        }

        private static bool IsFinitePoint(PointDZ point)
        {
            // Null, NaN or infinite coordinates fail.
            return point != null &&
                   !double.IsNaN(point.D) &&
                   !double.IsInfinity(point.D) &&
                   !double.IsNaN(point.Z) &&
                   !double.IsInfinity(point.Z);
        }

        private static PointDZ GetFiniteStep1EndPoint(
            PointDZ requestedEndPointDZ,
            Point3DWithAvoid[] fieldPoints,
            PointXYZ arrayOriginXYZ
        )
        {
            // A copy is returned, so later changes do not reach the request.
            if (IsFinitePoint(requestedEndPointDZ))
            {
                return new PointDZ
                {
                    D = requestedEndPointDZ.D,
                    Z = requestedEndPointDZ.Z
                };
            }

            // The fallback end is the active point with the largest horizontal distance from the
            // origin. LastOrDefault gives null when there are none.
            PointDZ fallbackEndPoint = fieldPoints
                .Where(point => !point.avoid)
                .Select(point => PointXYZToPointDZ(arrayOriginXYZ, Point3DToPointXYZ(point)))
                .OrderBy(point => point.D)
                .LastOrDefault();

            if (!IsFinitePoint(fallbackEndPoint))
            {
                // Thrown when neither the request nor the active points give a usable end.
                throw new ArgumentException("Step 1 requires a finite end point or at least one active audience point.");
            }

            return fallbackEndPoint;
        }

        /// <summary>
        /// With the top locked, the coverage end is moved to where the line through the cluster
        /// origin at the angle in mainBarCoordinate[4] crosses the start-to-end segment. If they do
        /// not cross within the segment, it is placed on that line at the end's horizontal
        /// distance.
        /// </summary>
        private static PointDZ GetLockedTopCoverageEndPoint(
            SmartClusterSettings array,
            PointDZ startPointDZ,
            PointDZ endPointDZ
        )
        {
            PointDZ lockedArrayOriginDZ = new()
            {
                D = 0,
                Z = array.mainBarCoordinate[2]
            };
            // Degrees to radians. The tangent gives the height change per unit of horizontal
            // distance.
            double lockedSourceAngleRad = array.mainBarCoordinate[4] * Math.PI / 180.0;
            double lockedSourceSlope = Math.Tan(lockedSourceAngleRad);

            double dDeltaRequest = startPointDZ.D - endPointDZ.D;
            // A vertical segment gives a NaN slope. The intersection then becomes NaN and the
            // fallback below is used.
            double segmentSlope = dDeltaRequest == 0
                ? double.NaN
                : (startPointDZ.Z - endPointDZ.Z) / dDeltaRequest;
            double segmentIntercept = endPointDZ.Z - endPointDZ.D * segmentSlope;
            // For example, an origin height of 10 with slope -0.5 meets a segment from (5, 2) to
            // (25, 0) at D = 18.75, Z = 0.625.
            double dIntersection = (lockedArrayOriginDZ.Z - lockedArrayOriginDZ.D * lockedSourceSlope - segmentIntercept)
                / (segmentSlope - lockedSourceSlope);

            double minD = Math.Min(startPointDZ.D, endPointDZ.D);
            double maxD = Math.Max(startPointDZ.D, endPointDZ.D);

            // Only a finite crossing within the segment's horizontal span is accepted.
            if (!double.IsNaN(dIntersection) &&
                !double.IsInfinity(dIntersection) &&
                dIntersection >= minD &&
                dIntersection <= maxD)
            {
                return new PointDZ
                {
                    D = dIntersection,
                    Z = segmentSlope * dIntersection + segmentIntercept
                };
            }

            return new PointDZ
            {
                D = endPointDZ.D,
                Z = lockedArrayOriginDZ.Z + lockedSourceSlope * (endPointDZ.D - lockedArrayOriginDZ.D)
            };
        }

        private static double[] CalculateDoubleSquareAngles(
            SmartClusterSettings array,
            PointDZ startPointDZ,
            PointDZ transitionPointDZ,
            PointDZ endPointDZ,
            double factorZone1,
            double factorZone2,
            int zone1SpeakerCount,
            bool keepTopFixed
        )
        {
            // A copy, so the locked-top adjustment does not change the caller's end point.
            PointDZ zoneEndPointDZ = new()
            {
                D = endPointDZ.D,
                Z = endPointDZ.Z
            };

            if (keepTopFixed)
            {
                zoneEndPointDZ = GetLockedTopCoverageEndPoint(array, startPointDZ, zoneEndPointDZ);
            }

            int numberOfElements = array.lineArrayElements.Count(x => x.role == "VLASource");
            // Clamped so that neither zone is empty.
            zone1SpeakerCount = Math.Min(Math.Max(zone1SpeakerCount, 1), numberOfElements - 1);
            int zone2SpeakerCount = numberOfElements - zone1SpeakerCount;

            // Zone 1 runs from start toward the transition without including it, and zone 2 runs
            // from the transition to the end inclusive, giving one target per VLA element.
            PointDZ[] zone1Points = GenerateSquareTargetPoints(
                startPointDZ,
                transitionPointDZ,
                zone1SpeakerCount,
                factorZone1,
                false
            );
            PointDZ[] zone2Points = GenerateSquareTargetPoints(
                transitionPointDZ,
                zoneEndPointDZ,
                zone2SpeakerCount,
                factorZone2,
                true
            );

            PointDZ[] newPoints = zone1Points.Concat(zone2Points).ToArray();
            // Reversed so the first target is the far end. It pairs with the first pivot point,
            // which is the top element for a flown cluster.
            Array.Reverse(newPoints);

            double[] consumer = new double[numberOfElements];
            // The pivots depend on the splays that the previous pass wrote, so each pass re-aims
            // from the updated geometry.
            for (int i = 0; i < AutosplayOptimizationParameters.NumLoopsForPivotPoints; i++)
            {
                PointDZ[] pivotPoints = GetSpeakerPivotPoints(array);

                for (int j = 0; j < numberOfElements; j++)
                {
                    double y = newPoints[j].D - pivotPoints[j].D;
                    double z = pivotPoints[j].Z - newPoints[j].Z;
                    // The angle is positive when the target lies below the pivot. For example, a
                    // pivot at (0, 8) aiming at (20, 0) gives atan2(8, 20) ≈ 21.8°.
                    consumer[j] = Math.Atan2(z, y) * 180 / Math.PI;
                }

                // The cluster's splays are snapped and written, and consumer becomes the
                // cumulative angles, which is what gets returned.
                AdjustToAllowedAngles(ref consumer, ref array, keepTopFixed);
            }

            return consumer;
        }        

        /// <summary>
        /// Single-zone version: targets follow the same power-law spacing from start to end, one
        /// per VLA element, then go through the same re-aim and snap passes as
        /// CalculateDoubleSquareAngles.
        /// </summary>
        private static double[] CalculateSquareAngles(SmartClusterSettings array, PointDZ startPointDZ, PointDZ endPointDZ, double factor, bool keepTopFixed)
        {
            if (keepTopFixed)
            {
                endPointDZ = GetLockedTopCoverageEndPoint(array, startPointDZ, endPointDZ);
            }

            int numberOfElements = array.lineArrayElements.Count(x => x.role == "VLASource");
            PointDZ[] optimizationPoints = new PointDZ[numberOfElements];
            // For example, 5 elements with factor 2 put targets at fractions 0, .0625, .25, .5625
            // and 1 of the way.
            for (int i = 0; i < numberOfElements; i++)
            {
                optimizationPoints[i] = new PointDZ()
                {
                    D = startPointDZ.D + (endPointDZ.D - startPointDZ.D) * Math.Pow((double)i / (numberOfElements-1), factor),
                    Z = startPointDZ.Z + (endPointDZ.Z - startPointDZ.Z) * Math.Pow((double)i / (numberOfElements-1), factor)
                };
            }
            // The far end comes first, matching the pivot order.
            Array.Reverse(optimizationPoints);
            double[] consumer = new double[numberOfElements];
            for (int i = 0; i < AutosplayOptimizationParameters.NumLoopsForPivotPoints; i++)
            {
                PointDZ[] pivotPoints = GetSpeakerPivotPoints(array);
                for (int j = 0; j < numberOfElements; j++)
                {
                    double y = optimizationPoints[j].D - pivotPoints[j].D;
                    double z = pivotPoints[j].Z - optimizationPoints[j].Z;
                    consumer[j] = Math.Atan2(z, y) * 180 / Math.PI;
                }
                // Snapping writes splays into array, so the next pass reads updated pivots.
                AdjustToAllowedAngles(ref consumer, ref array, keepTopFixed);
            }

            return consumer;
        }

        /// <summary>
        /// Turns absolute aim angles into per-element splays. It walks down the elements, snaps
        /// each needed relative angle to that element's allowedSplay, and adds up the snapped
        /// values so rounding errors do not pile up.
        /// </summary>
        private static ArraySolution GetSimpleSolution(double[] startingAngles, SmartClusterSettings array, bool keepTopAngle)
        {
            List<SpeakerFrameSettings> lineArrayElements = array.lineArrayElements;
            // A flown tilt is the locked bar angle or the first requested angle. A stacked cluster
            // has tilt 0.
            ArraySolution solution = new ArraySolution
            {
                TiltAngle = array.mode == ClusterMode.flown ? keepTopAngle ? -array.mainBarCoordinate[4] : startingAngles[0] : 0,
                SplayAngles = new double[lineArrayElements.Count - 1]
            };
            int i = 0;
            double prevAngle = array.mode == ClusterMode.flown ? solution.TiltAngle : 0;
            for (int j = 1; j < lineArrayElements.Count; j++)
            {
                if (lineArrayElements[j].role == "VLASource")
                {
                    // set top element to zero of possibble
                    if (i == 0 && array.mode == ClusterMode.flown && !keepTopAngle)
                    {
                        // For an unlocked flown top, the first VLA splay takes the allowed value
                        // closest to 0, and the tilt absorbs it. For example, a target of 10 with
                        // nearest 0.5 gives tilt 9.5, and the walk continues from 10.
                        double before = lineArrayElements[j].allowedSplay[FindClosestIndex(lineArrayElements[j].allowedSplay, 0)];
                        solution.SplayAngles[j - 1] = before;
                        solution.TiltAngle -= before;
                        prevAngle = solution.TiltAngle + before;
                        i++; // ensure this runs only once, regaardless of loop
                        continue;
                    }
                    // The needed relative angle is the target minus the running total.
                    double diff = startingAngles[i] - prevAngle;
                    // For example, a running total of 10, a target of 13.2 and allowed {2, 3, 4}
                    // give a difference of 3.2, which snaps to 3, and the total becomes 13.
                    double result = lineArrayElements[j].allowedSplay[FindClosestIndex(lineArrayElements[j].allowedSplay, diff)];
                    solution.SplayAngles[j - 1] = result;
                    prevAngle += result;
                    i++;
                }
                else
                {
                    // Non-VLA elements take the first entry of their allowed list.
                    solution.SplayAngles[j - 1] = lineArrayElements[j].allowedSplay[0];
                }
            }
            return solution;
        }

        private static PointDZ[] GetSpeakerPivotPoints(SmartClusterSettings array)
        {
            // Geometry rows are matched to elements by index.
            List<ElementGeometry> elementGeometries = CalculateElementGeometries(array);

            // get rear pivot points for vla sources
            PointDZ[] points = new PointDZ[array.lineArrayElements.Count(s => s.role == "VLASource")];
            int count = 0;
            for (int i = 0; i < elementGeometries.Count; i++)
            {                
                // Each VLA element's pivot is read from the geometry row before it, so a VLA
                // element needs a predecessor row.
                if (array.lineArrayElements[i].role == "VLASource")
                {
                    // pivot of the preceding element towards the next one
                    points[count] = new PointDZ()
                    {
                        D = elementGeometries[i - 1].pivotToNextY,
                        Z = elementGeometries[i - 1].pivotToNextZ
                    };
                    count++;
                }                
            }

            // Flown clusters keep top-to-bottom order. Stacked clusters are reversed to match
            // their reversed aim-point order.
            return array.mode == ClusterMode.flown ? points : points.Reverse().ToArray();
        }

        private static SmartClusterSettings DeepCloneArray(SmartClusterSettings original)
        {
            // A JSON round-trip, so the copy carries only members that Newtonsoft serialises and
            // shares no references with the original.
            return JsonConvert.DeserializeObject<SmartClusterSettings>(JsonConvert.SerializeObject(original));
        }

        public static PointDZ PointXYZToPointDZ(PointXYZ origin, PointXYZ point)
        {
            // D is the horizontal distance in the X-Y plane, and Z stays absolute rather than
            // relative to the origin. For example, an origin at (0, 0, 10) and a point at (3, 4,
            // 2) give D 5 and Z 2.
            return new PointDZ()
            {
                D = Math.Sqrt(Math.Pow(origin.X - point.X, 2) + Math.Pow(origin.Y - point.Y, 2)),
                Z = point.Z
            };
        }

        public static PointXYZ Point3DToPointXYZ(Point3DWithAvoid point)
        {
            // The avoid flag is dropped.
            return new PointXYZ()
            {
                X = point.x,
                Y = point.y,
                Z = point.z
            };
        }

        private static Point3DWithAvoid PointXYZToPoint3DWithAvoid(PointXYZ point)
        {
            // The reverse conversion always marks the point as active.
            return new Point3DWithAvoid()
            {
                x = point.X,
                y = point.Y,
                z = point.Z,
                avoid = false
            };
        }

        private static double[] CalculateSPLOverDistance(
            SmartClusterSettings array, 
            AcousticAutoSplayOptimizationRequestData request,
            PointXYZ[] points)
        {
            // Passing false narrows the response to SPL_calc_band. Every call counts toward the
            // engine call counter.
            return FrequencyResponseToSPLOverDistance(FrequencyResponseForOptimization(array, request, points, AutosplayOptimizationParameters.FixFreqRespOutliers, false), points);
        }

        private static double[] FrequencyResponseToSPLOverDistance(
            FrequencyResponseData freqResponse, 
            PointXYZ[] points)
        {
            double[] splOverDistance = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                // calc spl in Pa
                double pressure = 0;
                for (int j = 0; j < freqResponse.Frequencies.Length; j++)
                {
                    float splPowerRatio = freqResponse.SPLMap[i, j];
                    // Each bin's level is turned into a power ratio and summed. For example, two
                    // bins at 90 dB give 2·10^9.
                    pressure += Math.Pow(10, splPowerRatio / 10.0);
                }

                // Divided by the static resolution times 10, whatever bins were summed. Continuing
                // the example, with resolution 24 this gives 10·log10(2·10^9/240) ≈ 69.2 dB.
                var meanPower = pressure / (resolution*10);

                // convert to db
                double meanDb = 10 * Math.Log10(meanPower);

                // submit
                splOverDistance[i] = meanDb;
            }

            return splOverDistance;
        }
        /// <summary>
        /// Straight-line distance in the D-Z plane.
        /// </summary>
        private static double DistanceDZ(PointDZ d1, PointDZ d2)
        {
            return Math.Sqrt(Math.Pow(d1.D - d2.D, 2) + Math.Pow(d1.Z - d2.Z, 2));
        }
    }
}
