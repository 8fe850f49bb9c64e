/*
 * Drives a running server over HTTP with JSON bodies, each built fresh from a few static clusters,
 * point sets and settings by small helper methods that return Newtonsoft objects. Every test first
 * opens a session with host.NewSession and passes its token to each call, so a route's stored
 * state (line arrays, subwoofer arrays, presets) lives within that one session.
 * TwoAnswersAndARefusal is the shared check: two different valid bodies must give two different
 * 200 answers, then a broken body must get a given status and, when asked, a given text. The
 * remaining asserts trace numbers through the answers: levels against distance and gain, bin
 * counts against resolution, angles against splays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MISADEX.Tests
{
    /// <summary>
    /// The acoustic-engine, line-array, subwoofer and multi-balloon routes of MISADEX.AE, called on
    /// the running MILARIA under a session on the shipped pack: two bodies give two answers, and a
    /// body the controller refuses gets its own error answer. It has its own MILARIA: these routes load systems
    /// and convert presets, which the shared one's tests count.
    /// </summary>
    public class AcousticEngineRoutesTests : IClassFixture<RunningMilaria>
    {
        /// <summary>
        /// Prefix of the acoustic-engine routes; some routes append "/t" or a query after the name,
        /// others use the name alone.
        /// </summary>
        private const string AE = "api/v1.1/acoustic-engines/";
        /// <summary>
        /// The server under test, taken from the class fixture, so every test in this class talks
        /// to the same process.
        /// </summary>
        private readonly MilariaHost host;

        public AcousticEngineRoutesTests(RunningMilaria milaria) => host = milaria.Host;

        /// <summary>
        /// Turns an anonymous object into a JObject so helper bodies can be edited key by key
        /// afterwards.
        /// </summary>
        private static JObject J(object o) => JObject.FromObject(o);

        /// <summary>
        /// The resolution passed here is what the quick maps answer in bins: at 24 a cluster gives
        /// 24 values per point, at 12 it gives 12.
        /// </summary>
        private static object Settings(int resolution) => new
        {
            ambientSettings = new { temperature = 20, humidity = 50, pressure = 101.325 },
            airAbsorption = false, transitionFrequency = 400, transitionWidth = 0.5, visualizationBand = new[] { 707, 1414 }, resolution
        };

        /// <summary>
        /// Builds a flown cluster: one "DA-BAR" bar first, then one "DA-12" element per splay
        /// given. Cluster("Main", 8, 0, 3, 5) thus has four elements, the bar plus three boxes, and
        /// its bar sits at height z = 8 in mainBarCoordinate[2].
        /// </summary>
        private static JObject Cluster(string id, double z, params double[] splays)
        {
            var elements = new List<object> { new { model = "DA-BAR", allowedSplay = new[] { 0.0 }, splayAngle = 0.0 } };
            elements.AddRange(splays.Select(s => (object)new
            {
                model = "DA-12", splayAngle = s, allowedSplay = new[] { 0.0, 1, 2, 3, 5, 7, 10 }, generalPreset = "Standard", inputPreset = "Flat",
                channelInd = 1, mcfSectionInd = 1, role = "VLASource"
            }));
            // mainBarCoordinate has six entries; the line-array test relies on [1] as Y, [2] as Z
            // and [4] as the tilt.
            return J(new { clusterId = id, mode = "Flown", mainBarCoordinate = new[] { 0, 0, z, 0, 0, 0 }, inputGain = 0, inputDelay = 0, lineArrayElements = elements });
        }

        /// <summary>
        /// Each point gets x, y, z and idx set to its position in the list, so the points of a set
        /// are numbered 0, 1, 2...
        /// </summary>
        private static JArray Points(params double[][] p) => JArray.FromObject(p.Select((q, i) => new { x = q[0], y = q[1], z = q[2], idx = i }));

        /// <summary>
        /// Both clusters share the id "Main" but differ in height and splays, which is what makes
        /// their two answers differ.
        /// </summary>
        private static readonly JObject C1 = Cluster("Main", 8, 0, 3, 5), C2 = Cluster("Main", 10, 0, 2, 7, 7);
        /// <summary>
        /// P1 lies ever further from the cluster (y = 5, 10, 20), which the falling-level assertion
        /// depends on; P2 is a second, different set.
        /// </summary>
        private static readonly JArray P1 = Points(new[] { 0.0, 5, 0 }, new[] { 2.0, 10, 0 }, new[] { -3.0, 20, 0 }), P2 = Points(new[] { 1.0, 8, 1 }, new[] { 0.0, 30, 0 });
        /// <summary>
        /// Five frequencies from 63 to 8000 Hz; those above 2000 (4000 and 8000) are at -3 dB, the
        /// rest at 0.
        /// </summary>
        private static readonly object Shape = new[] { 63, 250, 1000, 4000, 8000 }.Select(f => new { frequency = f, dB = f > 2000 ? -3 : 0 });
        private static readonly object Metrics = new { average_percentiles = true, perc_ref = 50, pondFR_YN = true, pondSPL_YN = true, SPL_calc_band = new[] { 125, 4000 }, FR_check_band = new[] { 125, 8000 }, env_width = 3 };

        /// <summary>A map or response request on one cluster; matrix = the cluster as the one element of matrix "M1".</summary>
        private static JObject Map(JObject cluster, JArray points, bool matrix = false, int resolution = 24)
        {
            // The one surface "floor" holds the same points as the top-level list, so the surface
            // answers can be compared point by point.
            var b = J(new
            {
                acousticSettings = Settings(resolution), subs = new object[0], pointSources = new object[0], signalShape = Shape, inputLevelMode = 0, inputLevel = 0,
                visualizationLevelMode = 0, weightingDatas = new object[0], excluded = new string[0], weightingCurveMode = 1, weightingMode = 1,
                compensationMode = 3, compensationDelay = 0, sampleRate = 48000, impulseSize = 256, points,
                surfaces = new[] { new { idx = "floor", points } }
            });
            if (matrix)
            {
                b["matrixes"] = JArray.FromObject(new[] { new { matrixId = "M1", matrixElements = new[] { cluster } } });
                b["clusters"] = new JArray();
            }
            else
                b["clusters"] = new JArray(cluster);
            // A route that finds no mapping for its cluster refuses the body; the quickmap-matrix
            // refusal below sends an empty mapping to get that error.
            b["clustersFiltersMapping"] = new JObject { [matrix ? "M1" : (string)cluster["clusterId"]] = 0 };
            return b;
        }

        /// <summary>
        /// A straight section from (0, y0, z) to (0, y1, z + rise); Segment(26, 40, 3, 3) thus
        /// rises from height 3 to 6 over 14 m of Y.
        /// </summary>
        private static JObject Segment(double y0, double y1, double z = 0, double rise = 0) => J(new { idx = "s", points = Points(new[] { 0, y0, z }, new[] { 0, y1, z + rise }) });

        /// <summary>
        /// A filtering body with one section per segment, named "a0", "a1" and so on, each with
        /// that segment as its only one; requestedMcfSections asks for section 1.
        /// </summary>
        private static JObject Mcf(JObject cluster, params JObject[] segments) => J(new
        {
            maxOptHighFrequency = 8000, maxOptHighFrequencyWidth = 1, intensity = 1, inputLevelMode = 0, inputLevel = 0, splTargetMode = 1,
            targetFunction = new[] { new { frequency = 100, dB = 0 }, new { frequency = 10000, dB = -3 } }, signalShape = Shape, weightingCurveMode = 0,
            filtersWeightingMode = 1, cluster, sections = segments.Select((s, i) => new { idx = "a" + i, segments = new[] { s }, audienceMode = 1 }),
            pointResolution = 1.0, ambientSettings = new { temperature = 20, humidity = 50, pressure = 101.325 }, resolution = 24, metricSet = Metrics,
            visualizationSmoothing = 3, decayLaw = 3, autodelayStepsNumber = 2, dumpingFrequencies = new[] { 100, 1000 }, dumpingValues = new[] { 0, 0 },
            dumpingMode = 1, gradientStepsNumber = 2, transitionFrequency = 400, transitionWidth = 0.5, firstDistance = 2, overshoot = 1,
            stretchFactorRange = new[] { 1, 1 }, splFrSlider = 0.5, distanceDifferenceThreshold = 3, heightDifferenceThreshold = 2, targetMode = 1,
            requestedMcfSections = new[] { 1 }, sampleRate = 48000, tapsNumber = 64, includeDelays = true, audienceWeight = 0.5
        });

        /// <summary>The 3-D and multi-section filtering requests: test-point areas instead of sections.</summary>
        private static JObject Mcf3D(JObject cluster, bool matrix, params JArray[] areas)
        {
            // Built with no segments, so "sections" is empty and the test points come only from
            // the areas added below.
            var b = Mcf(cluster);
            // Each area carries a previous level of 100 and a target of 97 per test point, so both
            // lists are as long as its point list.
            b["areas"] = JArray.FromObject(areas.Select((a, i) => new { idx = "ar" + i, testpoints = a, audienceMode = 1, isAudience = true,
                previousSPLs = a.Select(p => 100.0), targetSPLs = a.Select(p => 97.0) }));
            // The matrix form adds "matrix" with the cluster as its only element and keeps the
            // top-level "cluster" key as well.
            if (matrix)
                b["matrix"] = J(new { matrixId = "M1", matrixElements = new[] { cluster } });
            return b;
        }

        /// <summary>
        /// Each segment appears twice: as section "secN" and as area "areaN" holding one section
        /// named "sec" over the same segment.
        /// </summary>
        private static JObject Autosplay(JObject cluster, params JObject[] segments) => J(new
        {
            cluster, sections = segments.Select((s, i) => new { idx = "sec" + i, segments = new[] { s } }),
            areas = segments.Select((s, i) => new { idx = "area" + i, sections = new[] { new { idx = "sec", segments = new[] { s } } }, priority = 1, areas_target_SPL = 100 }),
            pointResolution = 1.0, metricSet = Metrics, stretchFactorRange = new[] { 1, 1.2 }, stretch_factor_steps_N = 2, SPL_FR_slider = 0.5, maxTopHeight = 20,
            minBottomHeight = 2, heightYN = false, box2venueAngThres = 5, optimizationStepNum = 2, targetSplDelta = 3, mode = 1,
            autosplaySettings = new { overshoot = 1, firstDistance = 2, sysTypesToSkip = 0, mainFrameMeth = false },
            acousticSettings = Settings(24), autosplayEnvironmentSettings = new { distanceDifferenceThreshold = 3, heightDifferenceThreshold = 2, mainFrameStep = 0.1 }
        });

        private static JObject Shade(JObject cluster, params JObject[] segments)
        {
            // Starts from the filtering body with the given segments and merges in the shading
            // keys, none of which that body already has.
            var b = Mcf(cluster, segments);
            b.Merge(J(new { acousticSettings = Settings(24), targetSplDelta = 3, separationDistance = 1, maxAttenuation = 6, maxAttenuationElementNum = 2,
                attenuationRange = new[] { 0, 6 }, exponentStepNumber = 3, mode = 1 }));
            return b;
        }

        /// <summary>
        /// Three points along Y at the near end, midway and the far end: near 5 and far 25 give y =
        /// 5, 15, 25; the decay goes from 0 dB at near to -3 dB at far.
        /// </summary>
        private static JObject Optimisation(JObject cluster, double near, double far) => J(new
        {
            points = new[] { near, (near + far) / 2, far }.Select(y => new { x = 0, y, z = 0, avoid = false }),
            decayData = new[] { new { decay = 0.0, distance = near }, new { decay = -3.0, distance = far } }, cluster, pointResolution = 1.0, metricSet = Metrics,
            autosplaySettings = new { overshoot = 1, firstDistance = 2, sysTypesToSkip = 0, mainFrameMeth = false }, stretchFactorRange = new[] { 1, 1.2 },
            optimizationSteps1 = 2, optimizationSteps2 = 2, optimizationSteps3 = 2, optimizeGain = false, angleOptimizationSteps = 2, acousticSettings = Settings(24),
            optimizationTargetMode = new[] { 1, 1, 0.5 }, keepTopAngle = false, displayFrequencyResponse = false, inputLevel = 0, inputLevelMode = 0, signalShape = Shape,
            startPointDZ = new { D = near, Z = 0 }, endPointDZ = new { D = far, Z = 0 }
        });

        private static JObject With(JObject body, string key, JToken value)
        {
            // Works on a deep copy because C1, C2 and the other bodies are static and shared by
            // every test; editing them in place would change later calls.
            var b = (JObject)body.DeepClone();
            b[key] = value;
            return b;
        }

        /// <summary>
        /// A null body sends no content; a null session is how the unauthorized check at the end of
        /// the first test is made.
        /// </summary>
        private async Task<(HttpStatusCode, string)> Call(string session, HttpMethod method, string path, JToken body = null)
        {
            // The answer's status and full text are returned together so callers can check either
            // or parse the text.
            var response = await host.Send(method, path, session, body?.ToString());
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>Two bodies answer 200 with two answers; the refused body gets the controller's status and answer.</summary>
        private async Task TwoAnswersAndARefusal(string session, HttpMethod method, string path, JToken first, JToken second, JToken refused, HttpStatusCode refusal, string refusalText = null)
        {
            var a = await Call(session, method, path, first);
            var b = await Call(session, method, path, second);
            // On failure the message carries up to the last 3000 characters of the host's output,
            // to show what the server logged.
            Assert.True(a.Item1 == HttpStatusCode.OK, path + " " + a.Item1 + "\n" + host.Output.Substring(Math.Max(0, host.Output.Length - 3000)));
            Assert.True(b.Item1 == HttpStatusCode.OK, path + " (second) " + b.Item1);
            // The two valid answers must differ as text, which shows the route reads its body.
            Assert.NotEqual(a.Item2, b.Item2);
            var r = await Call(session, method, path, refused);
            Assert.True(r.Item1 == refusal, path + " refused: " + r.Item1 + " " + r.Item2);
            // The text check is a substring test, so only part of the error message needs to be
            // given.
            if (refusalText != null)
                Assert.Contains(refusalText, r.Item2);
        }

        [Fact]
        public async Task AcousticEngineRoutesAnswerFromTheirBodies()
        {
            var s = await host.NewSession();
            var put = HttpMethod.Put;
            // A body with points and a signal shape but no clusters at all, used as the refusal
            // for several routes.
            var noClusters = J(new { points = P1, signalShape = Shape });
            // Each map route is checked in its plain form and its "-matrix" form, built by Map
            // with matrix set.
            foreach (var matrix in new[] { false, true })
            {
                var m = matrix ? "-matrix" : "";
                // An empty surface list gets 204 rather than an error.
                await TwoAnswersAndARefusal(s, put, AE + "calcclustermap" + m + "/t", Map(C1, P1, matrix), Map(C2, P2, matrix), J(new { surfaces = new object[0] }), HttpStatusCode.NoContent);
                // A null surface list fails with 500, unlike the empty list above.
                await TwoAnswersAndARefusal(s, put, AE + "spl" + m + "/t", Map(C1, P1, matrix), Map(C2, P2, matrix), J(new { surfaces = (object)null }), HttpStatusCode.InternalServerError);
                // the levels at the points fall with distance, follow the input level asked for and the weighting curve given
                var atInput = With(With(Map(C1, P1, matrix), "inputLevelMode", 1), "inputLevel", 6);
                atInput["weightingDatas"] = JArray.FromObject(new[] { new { frequency = 20, dB = -10 }, new { frequency = 20000, dB = -10 } });
                var full = JObject.Parse((await Call(s, put, AE + "spl" + m + "/t", Map(C1, P1, matrix))).Item2)["floor"];
                var given = JObject.Parse((await Call(s, put, AE + "spl" + m + "/t", atInput)).Item2)["floor"];
                // The levels fall from point 0 to 1 to 2, in the order of their distance from the
                // cluster.
                Assert.True((double)full[0]["SPL"] > (double)full[1]["SPL"] && (double)full[1]["SPL"] > (double)full[2]["SPL"], full.ToString());
                // The level asked for moves point 0 by more than 1 dB, downward here, compared
                // with the plain map.
                Assert.True((double)given[0]["SPL"] < (double)full[0]["SPL"] - 1, given.ToString());
                // The drop from point 0 to point 2 is the same to three decimals, so the input
                // level shifts every point by one amount.
                Assert.Equal((double)full[0]["SPL"] - (double)full[2]["SPL"], (double)given[0]["SPL"] - (double)given[2]["SPL"], 3);
                // With a flat -10 dB curve, the weighted level at point 1 is its level minus
                // exactly 10.
                Assert.Equal((double)given[1]["SPL"] - 10, (double)given[1]["weightedSPL"], 3);
                // two surfaces: each answers its own points, with the levels the one surface had there
                var twoSurfaces = Map(C1, P1, matrix);
                // The three points of P1 are split into "floor" (the first two) and "balcony" (the
                // last).
                twoSurfaces["surfaces"] = JArray.FromObject(new[] { new { idx = "floor", points = new JArray(P1[0], P1[1]) }, new { idx = "balcony", points = new JArray(P1[2]) } });
                var split = JObject.Parse((await Call(s, put, AE + "spl" + m + "/t", twoSurfaces)).Item2);
                // Each surface answers only its own points, and their levels equal the ones the
                // single-surface map gave at the same points.
                Assert.Equal(new[] { (double)full[0]["SPL"], (double)full[1]["SPL"] }, split["floor"].Select(p => (double)p["SPL"]));
                Assert.Equal(new[] { (double)full[2]["SPL"] }, split["balcony"].Select(p => (double)p["SPL"]));
                // These routes take no "/t" suffix and refuse a body without clusters with 406 and
                // the text "clusters not found".
                foreach (var route in new[] { "frequency-response", "mic-response", "scaling-signal" })
                    await TwoAnswersAndARefusal(s, put, AE + route + m, Map(C1, P1, matrix), Map(C2, P2, matrix), noClusters, HttpStatusCode.NotAcceptable, "clusters not found");
            }
            // A map at a resolution no cluster was built at before: the matrix map builds its clusters at it too.
            Assert.Equal(HttpStatusCode.OK, (await Call(s, put, AE + "calcclustermap-matrix/t", Map(C1, P1, true, 12))).Item1);

            // The second quick map has a subwoofer array beside the line array: two clusters in one map.
            var withSub = With(Map(C2, P2), "subs", new JArray(Subwoofers("SubA", 2, 1, 1.2)));
            // The subwoofer array needs its own filter mapping, here filter 0 like the line array.
            withSub["clustersFiltersMapping"]["SubA"] = 0;
            foreach (var route in new[] { "multi/quickmap", "acoustic-quickmap", "acoustic-map?refineTag=t" })
                await TwoAnswersAndARefusal(s, put, AE + route, Map(C1, P1, route == "acoustic-quickmap"), withSub, noClusters, HttpStatusCode.NotFound, "Selected Cluster does not exist");
            // The weighted levels are keyed by the curves' names; A-weighting changes the level (Z leaves it).
            var quick = JArray.Parse((await Call(s, put, AE + "acoustic-quickmap", Map(C1, P1))).Item2);
            // The assert rounds to two decimals, so A-weighting must move the level by a visible
            // amount from Z.
            Assert.NotEqual((double)quick[0]["weightedSPL"]["A"], (double)quick[0]["weightedSPL"]["Z"], 2);
            // Z-weighting leaves the level as it is, to six decimals.
            Assert.Equal((double)quick[0]["SPL"], (double)quick[0]["weightedSPL"]["Z"], 6);
            // quickmap(-matrix): a level and an A-weighted level per cluster and bin at each point; a cluster left out by name no longer adds its level.
            var twoClusters = With(Map(C2, P2), "clusters", new JArray(C2, Cluster("Side", 6, 0, 2)));
            twoClusters["clustersFiltersMapping"]["Side"] = 0;
            await TwoAnswersAndARefusal(s, put, AE + "quickmap", Map(C1, P1), twoClusters, noClusters, HttpStatusCode.InternalServerError);
            // The refusal sends a plain body with an empty filter mapping, which fails on cluster
            // "Main".
            await TwoAnswersAndARefusal(s, put, AE + "quickmap-matrix", Map(C1, P1, true), Map(C2, P2, true), With(Map(C1, P1), "clustersFiltersMapping", new JObject()),
                HttpStatusCode.InternalServerError, "No multichannel filter is mapped for cluster Main");
            var both = JArray.Parse((await Call(s, put, AE + "quickmap", twoClusters)).Item2);
            var withoutSide = JArray.Parse((await Call(s, put, AE + "quickmap", With(twoClusters, "excluded", new JArray("Side")))).Item2);
            // Two clusters at resolution 24 give 2 × 24 = 48 values at each point.
            Assert.Equal(2 * 24, both[0]["values"].Count());
            // Leaving "Side" out lowers the first value by 10·log10(2) ≈ 3.010 dB, the drop that
            // halving the summed power gives.
            Assert.Equal((double)both[0]["values"][0] - 10 * Math.Log10(2), (double)withoutSide[0]["values"][0], 3);
            // The A-weighted value at the first bin lies below the plain one there.
            Assert.True((double)both[0]["lweight"][0] < (double)both[0]["values"][0]);
            // a cluster's input gain raises its quick map by as much, as it raises its cluster map
            var plain = JArray.Parse((await Call(s, put, AE + "quickmap", Map(C1, P1))).Item2);
            // A deep copy of C1, so the shared cluster keeps its input gain of 0.
            var louder = (JObject)C1.DeepClone();
            louder["inputGain"] = 6;
            // An input gain of 6 raises the first quick-map value by 6 dB, to three decimals.
            Assert.Equal((double)plain[0]["values"][0] + 6, (double)JArray.Parse((await Call(s, put, AE + "quickmap", Map(louder, P1))).Item2)[0]["values"][0], 3);

            // A FIR request for the given channels: sys_type_inds run 1..channels, each channel
            // has 8 bins with real part gain plus the channel index and imaginary part 0.05 per
            // bin, and channel c is delayed by c ms.
            JObject Fir(int channels, double gain, double tukey) => J(new
            {
                sampleRate = 48000, tapsNumber = 32, includeDelay = true, tukeyWinRation = tukey, filter = new
                {
                    sys_type_inds = Enumerable.Range(1, channels),
                    FRs = Enumerable.Range(0, channels).Select(c => Enumerable.Range(0, 8).Select(k => new { re = gain + c, im = 0.05 * k })),
                    delays = Enumerable.Range(0, channels).Select(c => 0.001 * c)
                }
            });
            // The two valid bodies differ only in the Tukey window value (8 against 2); a body
            // with no filter fails with 500.
            await TwoAnswersAndARefusal(s, put, AE + "fir-generator", Fir(2, 1, 8), Fir(2, 1, 2), J(new { sampleRate = 48000, tapsNumber = 16 }), HttpStatusCode.InternalServerError);

            var side = Cluster("Side", 6, 0, 2);
            // The matrix form wraps the reference C1 in matrix "R" and the current cluster in
            // matrix "C"; the plain form passes both clusters directly.
            JObject Align(bool matrix, JObject current, params double[] point) => matrix
                ? J(new { pointXYZ = point, refMatrix = new { matrixId = "R", matrixElements = new[] { C1 } }, currMatrix = new { matrixId = "C", matrixElements = new[] { current } }, acousticSettings = Settings(24) })
                : J(new { pointXYZ = point, refCluster = C1, currCluster = current, acousticSettings = Settings(24) });
            foreach (var matrix in new[] { false, true })
            {
                // The refused body gives a point with two coordinates instead of three and gets
                // 406.
                await TwoAnswersAndARefusal(s, put, AE + (matrix ? "calc-align-delay-matrix" : "calc-align-delay"), Align(matrix, side, 0, 15, 1.2), Align(matrix, C2, 4, 25, 1.2),
                    Align(matrix, side, 0, 15), HttpStatusCode.NotAcceptable);
                // a delay cluster 15 m further along Y (mainBarCoordinate[1]) waits for the main one's sound
                var align = JObject.Parse((await Call(s, put, AE + (matrix ? "calc-align-delay-matrix" : "calc-align-delay"),
                    Align(matrix, With(side, "mainBarCoordinate", new JArray(0, 15, 6, 0, 0, 0)), 0, 30, 1.2))).Item2);
                // How much closer the point is to the current cluster than to the reference one,
                // in metres.
                double nearer = (double)align["pointToReferenceDist"] - (double)align["pointToCurrentDist"];
                Assert.True(nearer > 14, align.ToString());
                // The delay in ms must match that distance at a speed of sound between 341 and 345
                // m/s: for 15 m, between about 43.5 and 44.0 ms.
                Assert.InRange((double)align["currClusterDelay"], nearer / 345 * 1000, nearer / 341 * 1000);
            }

            // An overshoot of 11 is refused with 403 and "Overshoot out of range"; the helper
            // bodies use 1.
            await TwoAnswersAndARefusal(s, put, AE + "multichannel-filtering", Mcf(C1, Segment(5, 25)), Mcf(C2, Segment(3, 15), Segment(15, 40, 2)),
                With(Mcf(C1, Segment(5, 25)), "overshoot", 11), HttpStatusCode.Forbidden, "Overshoot out of range");
            // test points along each section (every metre, plus the overshoot point); the filter follows the venue
            var hall = JObject.Parse((await Call(s, put, AE + "multichannel-filtering", Mcf(C1, Segment(5, 25), Segment(26, 40, 3, 3)))).Item2)["plotData"];
            var close = JObject.Parse((await Call(s, put, AE + "multichannel-filtering", Mcf(C1, Segment(3, 12)))).Item2)["plotData"];
            // The first section runs Y 5 to 25: 21 points a metre apart plus the overshoot point
            // make 22; the rising one, about 14.3 m long, gives 15 plus 1 = 16.
            Assert.Equal(new[] { 22, 16 }, hall["Areas"].Select(a => a["testpoints_xyz"].Count()));
            // The second area's first test point is the start of its segment, (0, 26, 3).
            Assert.Equal(new[] { 0.0, 26, 3 }, hall["Areas"][1]["testpoints_xyz"][0].Select(v => (double)v));
            // The first filter value must differ, to three decimals, between the long two-section
            // venue and the short one.
            Assert.NotEqual((double)hall["FRs_filters_dB"][0][0], (double)close["FRs_filters_dB"][0][0], 3);
            // Two test-point areas: A1 with two points, A2 with three, one of them raised to
            // height 3.
            JArray A1 = Points(new[] { 0.0, 8, 0 }, new[] { 0.0, 14, 0 }), A2 = Points(new[] { 0.0, 5, 0 }, new[] { 1.0, 12, 0 }, new[] { 0.0, 30, 3 });
            // Asking for section 7 when there is one area is refused with 400 and "not coherent".
            await TwoAnswersAndARefusal(s, put, AE + "multichannel-filtering-3d-line-arrays", Mcf3D(C1, false, A1), Mcf3D(C2, false, A1, A2),
                With(Mcf3D(C1, false, A1), "requestedMcfSections", new JArray(7)), HttpStatusCode.BadRequest, "not coherent");
            // An area with no test points is refused with 400 and "requires test points", in
            // matrix and multi-section form alike.
            await TwoAnswersAndARefusal(s, put, AE + "multichannel-filtering-3d-matrix", Mcf3D(C1, true, A1), Mcf3D(C2, true, A1, A2),
                Mcf3D(C1, true, new JArray()), HttpStatusCode.BadRequest, "requires test points");
            await TwoAnswersAndARefusal(s, put, AE + "multichannel-filtering-multi-section", Mcf3D(C1, false, A1), Mcf3D(C2, false, A2),
                Mcf3D(C1, false, new JArray()), HttpStatusCode.BadRequest, "requires test points");

            // Removing acoustic settings is refused with 400 and "Missing acoustic settings".
            await TwoAnswersAndARefusal(s, put, AE + "acoustic-autosplay2020", Autosplay(C1, Segment(5, 25)), Autosplay(C2, Segment(3, 15), Segment(15, 40, 2)),
                With(Autosplay(C1, Segment(5, 25)), "acousticSettings", null), HttpStatusCode.BadRequest, "Missing acoustic settings");
            // non-zero splays that follow the venue: flat or rising
            async Task<double[]> Splays(JObject body) => JObject.Parse((await Call(s, put, AE + "acoustic-autosplay2020", body)).Item2)["cluster"]["lineArrayElements"]
                .Skip(1).Select(e => (double)e["splayAngle"]).ToArray();
            var flat = await Splays(Autosplay(C1, Segment(5, 30)));
            // A flat 25 m section makes the route choose at least one non-zero splay.
            Assert.Contains(flat, a => a != 0);
            // The same section rising by 10 m must lead to other splays than the flat one.
            Assert.NotEqual(flat, await Splays(Autosplay(C1, Segment(5, 30, 0, 10))));
            // Shading has the same refusal as autosplay when acoustic settings are missing.
            await TwoAnswersAndARefusal(s, put, AE + "auto-shade", Shade(C1, Segment(5, 25)), Shade(C2, Segment(3, 15), Segment(15, 40, 2)),
                With(Shade(C1, Segment(5, 25)), "acousticSettings", null), HttpStatusCode.BadRequest, "Missing acoustic settings");
            // the lowest elements turned down by finite gains (dB)
            var shaded = JObject.Parse((await Call(s, put, AE + "auto-shade", Shade(C2, Segment(5, 25)))).Item2);
            // An error code of 0 is what a shading run that succeeded answers.
            Assert.Equal(0, (int)shaded["errorCode"]);
            // Gains of the boxes only, skipping the bar.
            var gains = shaded["cluster"]["lineArrayElements"].Skip(1).Select(e => (double)e["gain"]).ToArray();
            // Every gain must be a finite number; the message lists them all when one is not.
            Assert.All(gains, g => Assert.False(double.IsNaN(g) || double.IsInfinity(g), string.Join(",", gains)));
            // The lowest element, last in the list, is turned down below 0 dB.
            Assert.True(gains.Last() < 0, string.Join(",", gains));
            // The 2025 optimisation refuses a body whose autosplay settings are null.
            await TwoAnswersAndARefusal(s, put, AE + "acoustic-autosplay2025", Optimisation(C1, 5, 25), Optimisation(C2, 10, 40),
                With(Optimisation(C1, 5, 25), "autosplaySettings", null), HttpStatusCode.BadRequest, "Missing autosplay settings");

            // Systems loaded by the calls above include "DA-12".
            Assert.Contains("DA-12", JArray.Parse((await Call(s, HttpMethod.Get, AE + "systems-in-memory")).Item2).Select(x => (string)x));
            // The database lists exactly these four models, in this order.
            Assert.Equal(new[] { "DA-12", "DA-12x2", "DA-8", "DA-BAR" }, JArray.Parse((await Call(s, HttpMethod.Get, AE + "systems-in-database")).Item2).Select(x => (string)x));
            // Without a session the route answers 401 even with a valid body.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Call(null, put, AE + "frequency-response", Map(C1, P1))).Item1);
        }

        /// <summary>
        /// A null requestedMcfSections must give the same answer as asking for section 1, for each
        /// of the four filtering routes.
        /// </summary>
        [Fact]
        public async Task FilteringWithoutRequestedSectionsComputesSectionOne()
        {
            var s = await host.NewSession();
            JArray A1 = Points(new[] { 0.0, 8, 0 }, new[] { 0.0, 14, 0 });
            var bodies = new Dictionary<string, JObject>
            {
                ["multichannel-filtering"] = Mcf(C1, Segment(5, 25)),
                ["multichannel-filtering-3d-line-arrays"] = Mcf3D(C1, false, A1),
                ["multichannel-filtering-multi-section"] = Mcf3D(C1, false, A1),
                ["multichannel-filtering-3d-matrix"] = Mcf3D(C1, true, A1)
            };
            foreach (var route in bodies.Keys)
            {
                var sectionOne = await Call(s, HttpMethod.Put, AE + route, bodies[route]);
                var none = await Call(s, HttpMethod.Put, AE + route, With(bodies[route], "requestedMcfSections", null));
                Assert.True(none.Item1 == HttpStatusCode.OK, route + " " + none.Item1 + " " + none.Item2);
                // Run times differ from call to call, so they are dropped before the two answers
                // are compared as text.
                Assert.Equal(WithoutTimes(sectionOne.Item2), WithoutTimes(none.Item2));
            }
        }

        /// <summary>The answer without its run times (time_...).</summary>
        private static string WithoutTimes(string json)
        {
            // Parsed as a container so its descendants can be walked, whether the answer is an
            // object or an array.
            var answer = (JContainer)JToken.Parse(json);
            // The matching properties are collected into a list first, so removing them does not
            // change the sequence being walked.
            foreach (var time in answer.Descendants().OfType<JProperty>().Where(p => p.Name.StartsWith("time_")).ToList())
                time.Remove();
            return answer.ToString();
        }

        [Fact]
        public async Task AutosplayTakesAreasOfDifferentSectionCounts()
        {
            var s = await host.NewSession();
            // Two segments, the second rising 2 m from Y 15 to 30.
            var body = Autosplay(C1, Segment(5, 15), Segment(15, 30, 0, 2));
            // The second area is given two sections, Y 15 to 22 flat and 22 to 30 rising, while
            // the first keeps one; the route must accept that mix.
            body["areas"][1]["sections"] = JArray.FromObject(new[] { new { idx = "sec", segments = new[] { Segment(15, 22) } }, new { idx = "sec2", segments = new[] { Segment(22, 30, 0, 2) } } });
            var r = await Call(s, HttpMethod.Put, AE + "acoustic-autosplay2020", body);
            Assert.True(r.Item1 == HttpStatusCode.OK, r.Item1 + " " + r.Item2);
        }

        [Fact]
        public async Task AcousticMapWeightsEachCurveOnItsOwn()
        {
            var s = await host.NewSession();
            // The full acoustic map must weight A and Z apart as the quick map does.
            var map = JArray.Parse((await Call(s, HttpMethod.Put, AE + "acoustic-map?refineTag=t", Map(C1, P1))).Item2);
            Assert.NotEqual((double)map[0]["weightedSPL"]["A"], (double)map[0]["weightedSPL"]["Z"], 2);
        }

        [Fact]
        public async Task QuickMapMatrixGivesOneValuePerBinOfItsResolution()
        {
            var s = await host.NewSession();
            var points = JArray.Parse((await Call(s, HttpMethod.Put, AE + "quickmap-matrix", Map(C1, P1, true, 12))).Item2);
            // At resolution 12 one cluster gives 12 values per point, against 24 at the default.
            Assert.Equal(12, points[0]["values"].Count());
        }

        [Fact]
        public async Task LineArrayRoutesKeepTheClustersTheyBuild()
        {
            var s = await host.NewSession();
            // Line-array routes live under another version prefix; stored arrays are kept per
            // session by name.
            const string LA = "api/v1/line-array/";
            // one row per element, the bar first, named from the pack's bars and systems
            await TwoAnswersAndARefusal(s, HttpMethod.Put, LA + "calcArrayGeometries", C1, C2, With(C1, "mainBarCoordinate", new JArray(0, 0, 8)), HttpStatusCode.InternalServerError);
            var rows = JArray.Parse((await Call(s, HttpMethod.Put, LA + "calcArrayGeometries", C2)).Item2);
            // C2 has four splays, so its rows are the bar and four boxes.
            Assert.Equal(new[] { "DA-BAR", "DA-12", "DA-12", "DA-12", "DA-12" }, rows.Select(r => (string)r["model"]));
            // the bar hangs from mainBarCoordinate[2] (Z) tilted by [4]; each splay adds to the tilt below it
            Assert.Equal(10, (double)rows[0]["pivotToNextZ"], 6);
            // C2's splays 0, 2, 7, 7 add up below the bar: 0, then 0, 0+2 = 2, 2+7 = 9, 9+7 = 16.
            Assert.Equal(new[] { 0.0, 0, 2, 9, 16 }, rows.Select(r => (double)r["verticalAngle"]));
            var tilted = JArray.Parse((await Call(s, HttpMethod.Put, LA + "calcArrayGeometries", With(C2, "mainBarCoordinate", new JArray(0, 0, 10, 0, -4, 0)))).Item2);
            // A tilt of -4 in mainBarCoordinate[4] shifts every angle by -4: 0, 0, 2, 9, 16 become
            // -4, -4, -2, 5, 12.
            Assert.Equal(new[] { -4.0, -4, -2, 5, 12 }, tilted.Select(r => (double)r["verticalAngle"]));
            var a = await Call(s, HttpMethod.Post, LA + "A", C1);
            var b = await Call(s, HttpMethod.Post, LA + "B", C2);
            Assert.Equal(HttpStatusCode.OK, a.Item1);
            Assert.Equal(HttpStatusCode.OK, b.Item1);
            // The posted arrays answer one position per box: three for C1, four for C2.
            Assert.Equal(3, JObject.Parse(a.Item2)["sys_pos"].Count());
            Assert.Equal(4, JObject.Parse(b.Item2)["sys_pos"].Count());
            // Posting a name already stored is refused with 403; putting to a name not stored is
            // refused with 406.
            Assert.Equal(HttpStatusCode.Forbidden, (await Call(s, HttpMethod.Post, LA + "A", C2)).Item1);
            Assert.Equal(HttpStatusCode.NotAcceptable, (await Call(s, HttpMethod.Put, LA + "Z", C2)).Item1);

            // A put replaces array A with C2, whose bar height 10 is then read back.
            Assert.Equal(HttpStatusCode.OK, (await Call(s, HttpMethod.Put, LA + "A", C2)).Item1);
            Assert.Equal(10, (double)JObject.Parse((await Call(s, HttpMethod.Get, LA + "A")).Item2)["mainBarCoordinate"][2]);
            // Listing the arrays answers an object keyed by their names.
            Assert.Equal(new[] { "A", "B" }, JObject.Parse((await Call(s, HttpMethod.Get, LA)).Item2).Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(HttpStatusCode.OK, (await Call(s, HttpMethod.Delete, LA + "B")).Item1);
            Assert.Equal(HttpStatusCode.NotFound, (await Call(s, HttpMethod.Get, LA + "B")).Item1);
            // Deleting the whole collection leaves an empty object.
            Assert.Equal(HttpStatusCode.OK, (await Call(s, HttpMethod.Delete, LA)).Item1);
            Assert.Equal("{}", (await Call(s, HttpMethod.Get, LA)).Item2);
        }

        /// <summary>
        /// A subwoofer body with the given stacks, units per stack and spacing; XYAng has one entry
        /// per unit, stacks × units, and gains, delays and flags are zero or false.
        /// </summary>
        private static JObject Subwoofers(string name, int stacks, int units, double spacing)
        {
            object Stack() => new { units_N = units, sub_ind = Enumerable.Repeat(2, units), horiz_pack = false, hor_spacing = 0.0, reversed = new bool[units], Gpreset_inds = Enumerable.Repeat(1, units), calc_G_D = 0 };
            object Elec() => new { Gpreset_inds = Enumerable.Repeat(1, units), Ipreset_inds = Enumerable.Repeat(1, units), units_gains_dB = new double[units], units_delays = new double[units], units_pol_inv = new bool[units] };
            return J(new
            {
                MechSet = new
                {
                    name, center_coord = new[] { 0, 2, 0, 0 }, symmetry = false, confs_N = 1, param_phys_arc = false, param_elec_arc = false, phys_arc_ang = 0, elec_arc_ang = 0,
                    elec_arc_mode = 0, basic_spacing = spacing, spacing_adjust = new double[stacks], orientation_mode = 0,
                    mech_subwconf_set = new[] { new { type = 1, stacks_N = stacks, dist1 = Enumerable.Repeat(spacing, stacks), dist2 = 0, ang1 = 0, ang2 = 0, reversed = new bool[stacks],
                        mech_subwstack_set1 = Stack(), mech_subwstack_set2 = Stack() } }
                },
                ElSet = new
                {
                    inp_gain_dB = 0, inp_delay = 0, inp_filter_ind = 0, confs_gains_dB = new[] { 0.0 }, confs_delays = new[] { 0.0 }, multi_filter_ind = 0,
                    elec_subwconf_set = new[] { new { stacks_gains_dB = new double[stacks], stacks_delays = new double[stacks], stacks_polinv = new bool[stacks], multi_filter_ind = 0,
                        elec_subwstack_set1 = Elec(), elec_subwstack_set2 = Elec(), ampli_channels = Enumerable.Repeat(1, stacks), ampli_gains_dB = new double[stacks] } }
                },
                XYAng = Enumerable.Repeat(new[] { 0, 0, 0 }, stacks * units)
            });
        }

        [Fact]
        public async Task SubwooferRoutesBuildTheArraysTheyAreGiven()
        {
            var s = await host.NewSession();
            const string SW = "api/v1/subw/";
            JObject w1 = Subwoofers("SubA", 2, 1, 1.2), w2 = Subwoofers("SubB", 4, 2, 0.8);
            // A null MechSet fails with 500.
            await TwoAnswersAndARefusal(s, HttpMethod.Put, SW + "calcGeometries", w1, w2, J(new { MechSet = (object)null }), HttpStatusCode.InternalServerError);

            var a = await Call(s, HttpMethod.Post, SW + "S1", w1);
            Assert.Equal(HttpStatusCode.OK, a.Item1);
            // Two stacks of one unit give two positions.
            Assert.Equal(2, JObject.Parse(a.Item2)["sys_pos"].Count());
            // The stored-array rules match the line-array routes: duplicate post 403, put to an
            // unknown name 406, put to a stored one 200.
            Assert.Equal(HttpStatusCode.Forbidden, (await Call(s, HttpMethod.Post, SW + "S1", w2)).Item1);
            Assert.Equal(HttpStatusCode.NotAcceptable, (await Call(s, HttpMethod.Put, SW + "Q", w2)).Item1);
            Assert.Equal(HttpStatusCode.OK, (await Call(s, HttpMethod.Put, SW + "S1", w2)).Item1);
            // After the put, S1 is the 4 × 2 array, so eight positions.
            Assert.Equal(8, JObject.Parse((await Call(s, HttpMethod.Get, SW + "S1")).Item2)["sys_pos"].Count());
            Assert.Equal(HttpStatusCode.OK, (await Call(s, HttpMethod.Delete, SW + "S1")).Item1);
            Assert.Equal(HttpStatusCode.NotFound, (await Call(s, HttpMethod.Get, SW + "S1")).Item1);
            Assert.Equal("{}", (await Call(s, HttpMethod.Get, SW)).Item2);
        }

        [Fact]
        public async Task MultiBalloonPresetsFollowTheConversions()
        {
            var s = await host.NewSession();
            const string BP = "api/v1.1/multi-ballon/presets";
            // A preset request for one element and its list of general presets; calling it with no
            // presets gives an empty list.
            JObject Presets(string element, params string[] presets) => J(new { element, generalPresets = presets, resolution = 24 });
            // A list holding a null preset fails with 500.
            await TwoAnswersAndARefusal(s, HttpMethod.Post, BP, Presets("DA-8", "Standard"), Presets("DA-8"), Presets("DA-12", null), HttpStatusCode.InternalServerError);
            // The two posts before did not store anything, so the element still has no presets.
            Assert.Equal("[]", (await Call(s, HttpMethod.Get, BP + "?element=DA-8")).Item2);
            // A put stores the list and answers it.
            Assert.Equal("[\"Standard\"]", (await Call(s, HttpMethod.Put, BP, Presets("DA-8", "Standard"))).Item2);
            Assert.Equal("[\"Standard\"]", (await Call(s, HttpMethod.Get, BP + "?element=DA-8")).Item2);
            // A delete with the same body removes the preset and answers the list that is left.
            Assert.Equal("[]", (await Call(s, HttpMethod.Delete, BP, Presets("DA-8", "Standard"))).Item2);
            Assert.Equal("[]", (await Call(s, HttpMethod.Get, BP + "?element=DA-8")).Item2);
            // An element that does not exist fails with 500 instead of answering an empty list.
            Assert.Equal(HttpStatusCode.InternalServerError, (await Call(s, HttpMethod.Get, BP + "?element=NOPE")).Item1);
        }
    }
}
