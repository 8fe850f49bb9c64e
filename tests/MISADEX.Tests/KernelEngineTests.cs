/*
 * Tests the acoustic, line-array, subwoofer, mechanical and multichannel-filtering engines on
 * small systems, clusters and venues built through KernelKit. Each test calls an engine method and
 * checks its output in one of two ways: against a figure worked out in the test, or against a
 * second call with one input changed (distance, gain, splay, decay law, target or attenuation).
 * Most acoustic tests first call CsysArray to get the native pointer that the engines take as
 * csys. The filtering tests share the four-element Column, its Channels map, TwoChannelSystem and
 * FromTop. All shared fixtures are static readonly and are only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MISADEX.SM;
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using Xunit;

namespace MISADEX.Tests
{
    /// <summary>
    /// The engines of MISADEX.SM through the native acoustic kernels they call (the stand-ins in
    /// stubs/MisadexKernels): each engine method with inputs made here, and its outputs read back
    /// and compared between two inputs.
    /// </summary>
    public class KernelEngineTests
    {
        /// <summary>
        /// Air settings for the acoustic calls. The delay tests expect its speed of sound to match
        /// c = 331.3·√(293.15/273.15) ≈ 343.2 m/s, the standard formula at 20 °C.
        /// </summary>
        private static readonly AcousticSettings Air = new AcousticSettings();

        /// <summary>
        /// Runs the two-stage balloon conversion at 24 bands per octave and packs the one converted
        /// system into the native array. The preliminary result must be computed first because the
        /// final conversion takes it as input. The out value lets a test read the managed C_SYS,
        /// and the returned pointer is what the engines take.
        /// </summary>
        private static IntPtr CsysArray(double onAxis, out C_SYS converted)
        {
            var system = KernelKit.System(onAxis, 600);
            var preliminary = AcousticEngine.ConvertMultiBallonPreliminary(system, 24, new ushort[] { 1 });
            converted = AcousticEngine.ConvertMultiBallon(system, preliminary, 24, new ushort[] { 1 });
            return LatitudeDataProvider.InitCsysArray(new[] { converted });
        }

        [Fact]
        public void SpeakerConversionDecimatesTheSystemCurvesAndAppliesTheDirectivity()
        {
            // On-axis levels of 2 and 4 show that the level passes linearly into both the
            // band-limited response and the balloon.
            CsysArray(2, out var c2);
            CsysArray(4, out var c4);
            var s2 = CsysMarshaller.Convert(c2);
            var s4 = CsysMarshaller.Convert(c4);

            // 480 bands at 1/48 octave become 240 at 1/24; band limits halve
            Assert.Equal(240, s2.source[0].FR_1V1m_bandlim.GetLength(1));
            Assert.Equal(new ushort[] { 2, 200 }, new[] { s2.sou_bandXX[0, 0], s2.sou_bandXX[0, 1] });
            Assert.Equal(0.2f, s2.source_positions[0, 1]);
            // At band 10 the real part equals the on-axis level, so the decimation keeps the
            // magnitude unscaled.
            Assert.Equal(2f, s2.source[0].FR_1V1m_bandlim[0, 10].re);
            Assert.Equal(4f, s4.source[0].FR_1V1m_bandlim[0, 10].re);
            // balloon: on-axis times 10^(600 / 2000)
            Assert.Equal(2 * Math.Pow(10, 0.3), s2.source[0].ball[0].LFRs[1, 5].re, 3);
            Assert.Equal(4 * Math.Pow(10, 0.3), s4.source[0].ball[0].LFRs[1, 5].re, 3);
        }

        [Fact]
        public async Task MapsFallSixDecibelsPerDoublingOfDistanceAndFollowTheElements()
        {
            IntPtr csys = CsysArray(1, out _);
            // One element at height 10 with 0 dB gain. The two points at the same height are 10 m
            // and 20 m away, so each doubling of distance should cost 20·log10(2) ≈ 6.02 dB.
            var cluster = KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 0);
            var points = new[] { new Point3D { x = 0, y = 10, z = 10 }, new Point3D { x = 0, y = 20, z = 10 } };
            // The dummy filter, flat cluster and element EQs, and an empty signal shape leave only
            // geometry and level to shape the result.
            var filters = AcousticEngine.GetDummyFilter(1, 1);
            var clusterEq = AcousticEngine.GetFlatClusterUserEqFilter(1, 24).ToArray();
            var elementEq = AcousticEngine.GetFlatElementUserEqFilter(KernelKit.List(cluster), null, 24).ToArray();
            var noShape = new AcousticEngine.SignalShape[0];

            var maps = await AcousticEngine.CalcClusterMap(points, 24, new[] { cluster }, csys, Air, filters, clusterEq, elementEq);
            // There is one map per cluster, with 240 bins at 1/24 octave.
            Assert.Equal(240, maps[0].complex_values.GetLength(1));
            var spl = await AcousticEngine.CalcTotMapRealSPL2020(maps.ToArray(), new[] { cluster }, new[] { true }, 24, csys, Air, filters,
                noShape, AcousticEngine.WeightingCurveMode.AWeighting, new AcousticEngine.WeightingData[0],
                AcousticEngine.InputLevelMode.DbuUserInput, 2.214, AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            Assert.Equal(20 * Math.Log10(2), spl[0].SPL - spl[1].SPL, 1);
            // Precision 0 compares after rounding, so the level at 10 m with a 2.214 dBu input
            // must round to 80 dB.
            Assert.Equal(80, spl[0].SPL, 0);
            // A-weighting must move the weighted level away from the unweighted one.
            Assert.NotEqual(spl[0].SPL, spl[0].weightedSPL);

            var louder = KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 6);
            var one = await AcousticEngine.CalcTotMapRealSPL2020(maps[0], new[] { louder }, new[] { true }, 24, csys, Air, filters, noShape,
                AcousticEngine.WeightingCurveMode.ZWeighting, new AcousticEngine.WeightingData[0], AcousticEngine.InputLevelMode.DbuUserInput, 12.214,
                AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            // This overload takes the single map. The test expects the 10 dB higher input (12.214
            // vs 2.214) to raise SPL by exactly 10 dB, although this cluster also carries a 6 dB
            // gain.
            Assert.Equal(spl[0].SPL + 10, one[0].SPL, 1);

            var fr = AcousticEngine.FrequencyResponse2020(points, 24, new[] { cluster }, csys, Air, filters, noShape,
                AcousticEngine.WeightingCurveMode.ZWeighting, new AcousticEngine.WeightingData[0], AcousticEngine.InputLevelMode.DbuUserInput,
                2.214, AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            // Item1 is indexed [point, band]. At band 100 the 10 m point is 6.02 dB above the 20 m
            // point.
            Assert.Equal(20 * Math.Log10(2), fr.Item1[0, 100] - fr.Item1[1, 100], 1);
            // Item2 is the frequency axis. It starts at 19.9725 Hz and steps by 2^(1/24), so
            // Item2[1] ≈ 20.557 Hz.
            Assert.Equal(19.9725f * (float)Math.Pow(2, 1 / 24.0), fr.Item2[1], 3);
        }

        [Fact]
        public void FrequencyResponseDelaysAndScalingFollowDistanceAndGain()
        {
            IntPtr csys = CsysArray(1, out _);
            var cluster = KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 0);
            var filters = AcousticEngine.GetDummyFilter(1, 1);
            var clusterEq = AcousticEngine.GetFlatClusterUserEqFilter(1, 24).ToArray();
            var elementEq = AcousticEngine.GetFlatElementUserEqFilter(KernelKit.List(cluster), null, 24).ToArray();
            double c = 331.3 * Math.Sqrt(293.15 / 273.15);

            // Only the listener's y changes. ClasterMax input mode, 256 impulse-response samples
            // at 48 kHz, and delay compensation by distance alone.
            AcousticEngine.FrequencyResponseOutData Response(double y) => AcousticEngine.FrequencyResponseWithPhase(
                new Point3D { x = 0, y = y, z = 10 }, 24, cluster, csys, Air, filters, AcousticEngine.InputLevelMode.ClasterMax, 0, 256, 48000,
                AcousticEngine.DelayCompensationMode.UseJustDistance, 0, clusterEq, elementEq);
            var near = Response(10);
            var far = Response(20);
            // 10 m / 343.2 m/s ≈ 29.14 ms; the 20 m point doubles that to ≈ 58.28 ms.
            Assert.Equal(10 / c * 1000, near.DistanceDelayMillisec, 3);
            Assert.Equal(20 / c * 1000, far.DistanceDelayMillisec, 3);
            // With UseJustDistance the compensation equals the pure distance delay.
            Assert.Equal(far.DistanceDelayMillisec, far.DelayCompensationMillisec, 6);
            Assert.Equal(20 * Math.Log10(2), near.MagnitudeValues[50] - far.MagnitudeValues[50], 2);
            Assert.Equal(240, near.FrequencyAxis.Length);
            Assert.Equal(256, near.ImpulseResponse.Length);

            // The shape runs from −6 dB at 100 Hz to 0 dB at 10 kHz. The first band (≈20 Hz) lies
            // below 100 Hz, and the test expects −6 dB there.
            var shape = new[] { new AcousticEngine.SignalShape { Frequency = 100, dB = -6 }, new AcousticEngine.SignalShape { Frequency = 10000, dB = 0 } };
            var quiet = AcousticEngine.ScalingSignal(24, new[] { cluster }, csys, Air, filters, shape, AcousticEngine.InputLevelMode.ClasterMax, 0,
                AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            var hot = AcousticEngine.ScalingSignal(24, new[] { KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 5) }, csys, Air, filters,
                shape, AcousticEngine.InputLevelMode.ClasterMax, 0, AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            Assert.Single(quiet.headroomsDb);
            // Adding 5 dB of cluster gain costs exactly 5 dB of headroom. The sweep-mode addition
            // equals the headroom.
            Assert.Equal(quiet.headroomsDb[0] - 5, hot.headroomsDb[0], 6);
            Assert.Equal(hot.headroomsDb[0], hot.sweepModeAddDb, 6);
            Assert.Equal(-6, quiet.weightingSignalDb[0]);
            Assert.Equal(240, quiet.weightingSignalDb.Length);
        }

        /// <summary>
        /// Shared bar and box. The rigging tests show the bar weighs 50 and the box 40: for example
        /// 50 + 6·40 = 290.
        /// </summary>
        private static readonly LatitudeBar[] Bars = { KernelKit.Bar(50, new[] { -0.2, 0.0, 0.2, 0.4 }) };
        private static readonly Box[] Boxes = { KernelKit.Box(0.4, 0.5, 40) };

        [Fact]
        public void ArrayGeometryAndClustersFollowSplaysBoxesAndSettings()
        {
            var geo2 = LineArrayEngine.CalcArrayGeometries(Bars, Boxes, KernelKit.Mech(4, 2));
            var geo3 = LineArrayEngine.CalcArrayGeometries(Bars, Boxes, KernelKit.Mech(4, 3));
            // one row per element, the bar first: [0 bar / 1 system, its 1-based index]
            Assert.Equal(5, geo2.whos.GetLength(0));
            Assert.Equal(new ushort[] { 0, 1 }, new[] { geo2.whos[0, 0], geo2.whos[0, 1] });
            Assert.Equal(new ushort[] { 1, 1 }, new[] { geo2.whos[4, 0], geo2.whos[4, 1] });
            Assert.Equal(10, geo2.Y_Z_ang[0, 4], 6);
            Assert.Equal(10 - 0.1, geo2.Y_Z_ang[1, 4], 6);
            // The last element's angle accumulates the splay: 4·2 = 8, 4·3 = 12. Mech's third
            // argument (5) adds a start angle, giving 13.
            Assert.Equal(8, geo2.Y_Z_ang[4, 2], 6);
            Assert.Equal(12, geo3.Y_Z_ang[4, 2], 6);
            Assert.Equal(5 + 8, LineArrayEngine.CalcArrayGeometries(Bars, Boxes, KernelKit.Mech(4, 2, 5)).Y_Z_ang[4, 2], 6);
            // Spacing between elements 1 and 2 is half of the 0.4 passed to Box per element,
            // projected by the cosines of their 2° and 4° angles.
            Assert.Equal(0.2 * (Math.Cos(2 * Math.PI / 180) + Math.Cos(4 * Math.PI / 180)), geo2.Y_Z_ang[1, 1] - geo2.Y_Z_ang[2, 1], 6);

            var cluster = LineArrayEngine.CreateCluster("L", Bars, Boxes, KernelKit.Mech(4, 2), KernelKit.Elec(4, 3));
            Assert.Equal(4, cluster.sys_pos.GetLength(0));
            // The cluster drops the bar row, so cluster row 2 is geometry row 3. The geometry's
            // columns 0 and 1 reappear in columns 1 and 2.
            Assert.Equal(geo2.Y_Z_ang[3, 1], cluster.sys_pos[2, 2], 6);
            Assert.Equal(geo2.Y_Z_ang[3, 0], cluster.sys_pos[2, 1], 6);
            // The electronic gain given to Elec is copied to every system, including negative
            // values such as −1.5.
            Assert.All(cluster.sys_gains, g => Assert.Equal(3, g));
            Assert.Equal(-1.5, LineArrayEngine.CreateCluster("L", Bars, Boxes, KernelKit.Mech(4, 2), KernelKit.Elec(4, -1.5)).sys_gains[0]);

            var left = KernelKit.Mech(4, 2);
            var right = KernelKit.Mech(3, 2);
            // The second array's bar sits 6 m along x.
            right.main_bar_coord = new double[] { 6, 0, 10, 0, 0, 0 };
            var matrix = LineArrayEngine.CreateClusterMatrix("M", new SmartClusterSettings[2], Bars, Boxes,
                new Dictionary<string, MechanicalArraySettings> { ["a"] = left, ["b"] = right },
                new Dictionary<string, ElectronicalArraySettings> { ["a"] = KernelKit.Elec(4, 0), ["b"] = KernelKit.Elec(3, 2) });
            // The matrix concatenates the arrays into one cluster of 4 + 3 = 7 systems. Rows 0–3
            // keep x = 0, rows 4–6 take x = 6, and the last row carries array b's 2 dB gain.
            Assert.Equal(new ushort[] { 7 }, matrix.sys_N);
            Assert.Equal(0, matrix.sys_pos[3, 0]);
            Assert.Equal(6, matrix.sys_pos[4, 0]);
            Assert.Equal(2, matrix.sys_gains[6]);

            var ps = LineArrayEngine.CreatePointSource("P", Bars, Boxes,
                new MechanicalPointSourceSettings { box_inds = new ushort[] { 1 }, box_N = new ushort[] { 2 }, main_ref_coord = new double[] { 1, 2, 3, 0, 0, 0 },
                    sys_pos = new double[,] { { 0, 0, 0, 0, 0, 0 }, { 0, 0, -1, 0, 5, 0 } } },
                new ElectronicalPointSourceSettings { inp_gain_dB = 4, invert_polarity_YN = true, Gpreset_inds = new ushort[] { 1, 1 }, Ipreset_inds = new ushort[] { 1, 1 },
                    ampli_chann_inds = new ushort[] { 1, 2 }, ampli_gains_dB = new double[2], sys_gains_dB = new double[] { 0, -2 }, sys_delays = new double[] { 0, 1 } });
            // The reference coordinate (1, 2, 3) is added to the element's position (0, 0, −1),
            // giving (1, 2, 2). The angle 5 is kept.
            Assert.Equal(new[] { 1.0, 2, 2, 0, 5 }, Enumerable.Range(0, 5).Select(k => ps.sys_pos[1, k]));
            // The input gain of 4 dB is added to each system gain: 4 + 0 and 4 − 2.
            Assert.Equal(new[] { 4.0, 2 }, ps.sys_gains);
            // The test expects each system delay raised by 0.5, from {0, 1} to {0.5, 1.5}.
            Assert.Equal(new[] { 0.5, 1.5 }, ps.sys_delays);
        }

        /// <summary>
        /// Converter lookup tables. Model "bar" resolves to the bar, "A" to a box with presets G
        /// and I.
        /// </summary>
        private static readonly List<LatitudeBar> ConverterBars = new List<LatitudeBar> { new LatitudeBar { name = "bar" } };
        private static readonly List<LatitudeSysMechanicalInfo> ConverterBoxes = new List<LatitudeSysMechanicalInfo>
        {
            new LatitudeSysMechanicalInfo { name = "A", globalPresets = new[] { "G" }, inputPresets = new[] { "I" } },
        };

        [Fact]
        public void LineArraySettingsGiveABarBetweenBoxesOfOneModelItsOwnSlot()
        {
            var settings = new SmartClusterSettings
            {
                mainBarCoordinate = new double[6],
                lineArrayElements = new[] { "A", "A", "bar", "A", "A" }.Select(m => new SpeakerFrameSettings
                    { model = m, generalPreset = "G", inputPreset = "I", allowedSplay = new[] { 0.0 } }).ToList(),
            };
            var mech = LatitudeDataProvider.SettingsConverter(settings, ConverterBars, ConverterBoxes).Item1;
            // The middle "bar" entry splits A, A, bar, A, A into two groups of two boxes, and each
            // group is paired with a bar index.
            Assert.Equal(new ushort[] { 0, 1 }, mech.bar_inds);
            Assert.Equal(new ushort[] { 2, 2 }, mech.box_N);
        }

        [Fact]
        public void PointSourcePositionsAreTakenFromTheBoxesOnly()
        {
            PointSourceSettings Element(string model, double y) => new PointSourceSettings
                { model = model, generalPreset = "G", inputPreset = "I", sysPos = new[] { 0, y, 0, 0, 0, 0 } };
            var settings = new PointSourcesSettings
            {
                mainRefCoordinate = new double[6],
                pointSourceArrayElements = new List<PointSourceSettings> { Element("bar", 9), Element("A", 1), Element("A", 2) },
            };
            var mech = LatitudeDataProvider.PointSourceSettingsConverter(settings, ConverterBars, ConverterBoxes).Item1;
            // The "bar" element at y = 9 is dropped, so the two positions come from the A elements
            // only.
            Assert.Equal(new[] { 1.0, 2 }, new[] { mech.sys_pos[0, 1], mech.sys_pos[1, 1] });
        }

        [Fact]
        public void SubwooferElementFiltersPassUnfilteredElementsThrough()
        {
            ElecSubWConfSet Conf(List<DoubleComplex[]> filters) => new ElecSubWConfSet { elec_subwstack_set1 = new ElecSubStackSet { UserFilters = filters } };
            var half = Enumerable.Range(0, 10).Select(_ => new DoubleComplex { re = 0.5 }).ToArray();
            // The first element has a 0.5 filter on ten bins; the second has null filters.
            var sub = new SubWClusterSettings { ElSet = new ElecSubWArraySet { elec_subwconf_set = new[] { Conf(new List<DoubleComplex[]> { half }), Conf(null) } } };
            var filter = AcousticEngine.GetSubwElementUserEqFilter(new LatitudeCluster { sys_N = new ushort[] { 2 } }, sub, null, 1);
            Assert.Equal(0.5, filter.FrequencyResponse[0, 3].re);
            // An element without user filters gets a unit response of 1 + 0i.
            Assert.Equal(1, filter.FrequencyResponse[1, 3].re);
            Assert.Equal(0, filter.FrequencyResponse[1, 3].im);
        }

        [Fact]
        public void AutoSplayAimsTheArrayAtTheVenue()
        {
            // Total tilt is the bar angle (coordinate 4) plus each element's chosen splay.
            // splay_inds is 1-based, hence the −1.
            double TotalTilt(MechanicalArraySettings m) => m.main_bar_coord[4]
                + Enumerable.Range(0, m.Gel_N).Sum(e => m.allowed_splay[e].values[m.splay_inds[e] - 1]);
            var env = new AutosplayEnvironmentSettings();
            var near = LineArrayEngine.AutoSplay(KernelKit.Mech(8, 2), Bars, Boxes, KernelKit.Venue(5, 20), 1, true, 0, 2, 1, env);
            var far = LineArrayEngine.AutoSplay(KernelKit.Mech(8, 2), Bars, Boxes, KernelKit.Venue(30, 60), 1, true, 0, 2, 1, env);
            // A venue 5–20 m away needs more than 5° more total tilt than one at 30–60 m, and a
            // different set of splays.
            Assert.True(TotalTilt(near) > TotalTilt(far) + 5, $"near {TotalTilt(near)} far {TotalTilt(far)}");
            Assert.NotEqual(near.splay_inds, far.splay_inds);

            var sections = LineArrayEngine.SectionBuilder(KernelKit.Venue(5, 20), new double[] { 0, 0, 0 }, env);
            // Two sections with group indices 1 and 2. The second point of the first section lies
            // at the venue's 20 m end.
            Assert.Equal(new ushort[] { 1, 2 }, sections.Select(s => s.group_inds));
            Assert.Equal(20, sections[0].points[1, 1]);
        }

        [Fact]
        public void AcousticAutosplayMaxFrequencyAndAlignmentFollowTheVenueAndClusters()
        {
            IntPtr csys = CsysArray(1, out _);
            var areas = new AreaSegm[,] { { new AreaSegm { segm = KernelKit.Line(new double[] { 0, 5, 0 }, new double[] { 0, 25, 0 }) } } };
            var result = LineArrayEngine.AcousticAutosplay(KernelKit.Mech(6, 2), KernelKit.Elec(6, 0), Bars, Boxes, KernelKit.Venue(5, 25), areas, 2,
                KernelKit.Metrics(), new[] { 1.0, 2.0 }, 3, 0.5, new[] { 0.0 }, new[] { 0.0 }, 20, 0, false, 5, 2, 1, 0, true, 3, csys, Air,
                new AutosplayEnvironmentSettings(), 3, 3, LineArrayEngine.AcousticAutosplayMode.OptimizeSpl);
            // every 2 m from 5 to 25 m, all more than 2 m from the reference (main bar X, Y)
            int n = result.Spls.Length;
            // (25 − 5) / 2 + 1 = 11 test points.
            Assert.Equal(11, n);
            Assert.Equal(25, result.testpoints[n - 1, 1], 6);
            // SPL falls by more than 6 dB from 5 m to 25 m, and finalSplDelta is exactly that
            // spread.
            Assert.True(result.Spls[0] > result.Spls[n - 1] + 6);
            Assert.Equal(result.Spls.Max() - result.Spls.Min(), result.finalSplDelta, 6);
            Assert.Equal(1.5, result.stretchFact);
            // Three bands per octave give 30 columns. The 1 kHz band index is
            // round(3·log2(1000/19.9725)) = round(16.94) = 17, where row 0 is normalised to 0 dB.
            Assert.Equal(30, result.normFrs.GetLength(1));
            Assert.Equal(0, result.normFrs[0, 30 * 0 + (int)Math.Round(3 * Math.Log(1000 / 19.9725, 2))], 6);

            var humid = new AcousticSettings { Humidity = 20 };
            double nearMax = LineArrayEngine.CalcMaxFreq(KernelKit.Venue(5, 20), new double[] { 0, 0, 10 }, 1, -6, humid);
            double farMax = LineArrayEngine.CalcMaxFreq(KernelKit.Venue(40, 120), new double[] { 0, 0, 10 }, 1, -6, humid);
            // At 20 % humidity, a venue 40–120 m away must give a maximum frequency more than 1.5
            // times lower than one at 5–20 m.
            Assert.True(nearMax > farMax * 1.5, $"near {nearMax} far {farMax}");

            double c = 331.3 * Math.Sqrt(293.15 / 273.15);
            var main = KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 0);
            var delay = KernelKit.Cluster("delay", new[] { new[] { 0.0, 20, 8 } }, 0);
            var align = LineArrayEngine.CalcAlignDelay(main, delay, new double[] { 0, 30, 1.5 }, Air);
            // From the main cluster at (0, 0, 10) to (0, 30, 1.5): √(900 + 72.25) ≈ 31.18 m.
            Assert.Equal(Math.Sqrt(900 + 8.5 * 8.5), align.pointToReferenceDist, 6);
            // From the delay cluster at (0, 20, 8): √(100 + 42.25) ≈ 11.93 m.
            Assert.Equal(Math.Sqrt(100 + 6.5 * 6.5), align.pointToCurrentDist, 6);
            // (31.18 − 11.93) / 343.2 ≈ 56.1 ms of delay aligns the delay cluster with the main
            // one.
            Assert.Equal((align.pointToReferenceDist - align.pointToCurrentDist) / c * 1000, align.currClusterDelay, 3);
        }

        [Fact]
        public void SubwooferArraysAreLaidOutSpacedAndDelayedAlongTheirArc()
        {
            var straight = SubWooferEngine.CalcSubWGeometry(KernelKit.SubMech(3, 2, 1.5, 0), KernelKit.SubElec(3, 2, 2), Boxes, new double[0, 3]);
            var arced = SubWooferEngine.CalcSubWGeometry(KernelKit.SubMech(3, 2, 1.5, 60), KernelKit.SubElec(3, 2, 2), Boxes, new double[0, 3]);
            Assert.Equal(6, straight.XYZ_ang.GetLength(0));
            // Three positions 1.5 apart centred on x = 0, each holding two units.
            Assert.Equal(new[] { -1.5, -1.5, 0, 0, 1.5, 1.5 }, Enumerable.Range(0, 6).Select(u => straight.XYZ_ang[u, 0]));
            // The two units in a position are 0.4 apart in z, and the test expects 180 in column 3
            // of unit 1.
            Assert.Equal(0.4, straight.XYZ_ang[1, 2] - straight.XYZ_ang[0, 2], 6);
            Assert.Equal(180, straight.XYZ_ang[1, 3]);
            Assert.All(Enumerable.Range(0, 6), u => Assert.Equal(2, straight.elec_G_D[u, 0]));
            Assert.All(Enumerable.Range(0, 6), u => Assert.Equal(0, straight.elec_G_D[u, 1]));
            double c = 343, r = 1.5 / Math.Sin(Math.PI / 6);
            // With a 60° arc, r = 1.5 / sin 30° = 3. The outer unit is delayed by 1.5² / (2·3) =
            // 0.375 m at 343 m/s ≈ 1.093 ms, and the centre unit by 0.
            Assert.Equal(1.5 * 1.5 / (2 * r) / c * 1000, arced.elec_G_D[0, 1], 6);
            Assert.Equal(0, arced.elec_G_D[2, 1], 6);
            Assert.Equal(new ushort[] { 1, 3, 2, 1, 1 }, Enumerable.Range(0, 5).Select(j => straight.whos[5, j]));

            var cluster = SubWooferEngine.CreateSubWArray(KernelKit.SubMech(3, 2, 1.5, 60), KernelKit.SubElec(3, 2, 2), Boxes, new double[0, 3]);
            // The array becomes one cluster of six systems. Its delays are the geometry's delays
            // unchanged.
            Assert.Equal(new ushort[] { 6 }, cluster.sys_N);
            Assert.Equal(1.5, cluster.sys_pos[5, 0], 6);
            Assert.Equal(2, cluster.pos[1]);
            Assert.Equal(0, cluster.sys_pos[0, 1], 6);
            Assert.Equal(arced.elec_G_D[0, 1], cluster.sys_delays[0], 6);
            Assert.Equal(2, cluster.Gpreset_inds[0]);
        }

        [Fact]
        public void RiggingBallastAndStabilityFollowTheWeightsAndTheCentreOfGravity()
        {
            var bar = new[] { KernelKit.Bar(50, new[] { -0.3, -0.1, 0.1, 0.3 }) };
            var mech = KernelKit.Mech(6, 2, 5);
            var auto = MechanicalEngine.MechanicalAutoRig(KernelKit.Frames(6), mech, Boxes, bar, MechanicalEngine.RigMode.OneRigPoint, 0,
                new double[] { 0, 20 }, KernelKit.Ptg(30), MechanicalEngine.PullUpToGridMode.NoPullUpToGrid, MechanicalEngine.PinModeLoad.Pivot);
            // The results come back as a dictionary of boxed values keyed by name.
            var cog = (double[])auto["centerOfGravityYZ"];
            var holes = (double[,])auto["holesYz"];
            int front = (int)auto["frontHoleId"];
            Assert.Equal(4, holes.GetLength(0));
            // The front hole is the one closest to the centre of gravity along the bar.
            Assert.True(Enumerable.Range(0, 4).All(h => Math.Abs(holes[h, 0] - cog[0]) >= Math.Abs(holes[front, 0] - cog[0])));
            // One rig point carries everything: 50 + 6·40 = 290.
            Assert.Equal(290.0, (double)auto["frontWeight"], 6);
            var borne = (double[])auto["borne_weights"];
            // The load at each level is whatever hangs below it: 290 at the bar, then 6·40 = 240,
            // down to 40 under the last box.
            Assert.Equal(new[] { 290.0, 240, 200, 160, 120, 80, 40 }, borne);
            // Seven elements: the bar and six boxes.
            Assert.Equal(7, ((List<object>)auto["elements"]).Count);

            var manual = MechanicalEngine.MechanicalManualRig(KernelKit.Frames(6), mech, Boxes, bar, MechanicalEngine.RigMode.TwoRigPointOnBar,
                new double[] { 0, 20 }, 1, 4, KernelKit.Ptg(30), MechanicalEngine.PullUpToGridMode.PullUpToGridWithTension, MechanicalEngine.PinModeLoad.Pivot, 1);
            double fw = (double)manual["frontWeight"], rw = (double)manual["rearWeight"];
            Assert.Equal(290.0, fw + rw, 6);
            // Holes 1 and 4 sit at −0.3 and 0.3, 0.6 apart. By the lever rule the hole at −0.3
            // takes (0.3 − cog)/0.6 of the 290; a centre of gravity at 0 would give 145 each.
            Assert.Equal((0.3 - cog[0]) / 0.6 * 290, fw, 6);
            Assert.Equal(0.6, (double)manual["rigPointsDist"], 6);

            // a ground stack of 8, upright or leaning 15 degrees forward, against a 20 degree limit
            var upright = KernelKit.Mech(8, 0, 0, 1);
            upright.main_bar_coord = new double[] { 0, 0, 0, 0, 0, 0 };
            var lean = KernelKit.Mech(8, 0, -15, 1);
            lean.main_bar_coord = new double[] { 0, 0, 0, 0, -15, 0 };
            var none = MechanicalEngine.CalcBallastWeight(upright, 20, bar, Boxes);
            var some = MechanicalEngine.CalcBallastWeight(lean, 20, bar, Boxes);
            // The upright stack needs no ballast. The leaning stack needs between 1 and 200, the
            // stated maximum.
            Assert.Equal(0, none.minBallastWeight);
            Assert.InRange(some.minBallastWeight, 1, 200);
            Assert.Equal(200, some.maxBallastWeight);
            Assert.True(some.ballastOk);

            var bare = MechanicalEngine.CalcStabilityAngles(lean, 20, 0, bar, Boxes);
            var ballasted = MechanicalEngine.CalcStabilityAngles(lean, 20, some.minBallastWeight + 1, bar, Boxes);
            // Bare weight is 50 + 8·40 = 370. Adding min + 1 of ballast gives 371 + min, and only
            // then does the front angle pass.
            Assert.Equal(370, bare.totWeight, 6);
            Assert.Equal(371 + some.minBallastWeight, ballasted.totWeight, 6);
            Assert.False(bare.frontAngleOk);
            Assert.True(ballasted.frontAngleOk);
            Assert.True(ballasted.weightOK);
        }

        // Multichannel filtering: a column of 4 elements on two amplifier channels (top two, bottom two).
        private static readonly LatitudeCluster Column = KernelKit.Cluster("col",
            new[] { new[] { 0.0, 0, 10 }, new[] { 0.0, 0, 9.6 }, new[] { 0.0, 0, 9.2 }, new[] { 0.0, 0, 8.8 } }, 0);
        private static readonly ushort[] Channels = { 1, 1, 2, 2 };

        /// <summary>Distance of test point i from the column's top element.</summary>
        private static double FromTop(double[,] p, int i) => Math.Sqrt(p[i, 0] * p[i, 0] + p[i, 1] * p[i, 1] + (p[i, 2] - 10) * (p[i, 2] - 10));

        /// <summary>
        /// Builds a fresh system each call and sets its filter-group count to 2, as many as the
        /// distinct channels in Channels.
        /// </summary>
        private static List<LatitudeSystem> TwoChannelSystem()
        {
            var system = KernelKit.System(1, 0);
            system.Iext_set[0].filt_groups_N = 2;
            return new List<LatitudeSystem> { system };
        }

        /// <summary>
        /// Only the damping intensity and the decay law vary between calls. Three bands per octave,
        /// 64-tap FIRs at 48 kHz.
        /// </summary>
        private static Tuple<MultiChannelFilterReal, PlotData> Sections(IntPtr csys, double intensity, double decayLaw) =>
            MultiChannelFilteringSectionEngine.MultiChannelFiltering(TwoChannelSystem(), 1, 3, 20, 60, 101.325, Column, KernelKit.Mech(4, 2), csys,
                true, 1, KernelKit.Venue(5, 25), 2, decayLaw, new short[] { 1, 1 }, 2, 1, KernelKit.Metrics(), new[] { 1.0, 2.0 }, 0.5, 3,
                new double[0], new double[0], 3, 400, 0.5, 3, 2, FRTargetMode.AverageResponse, false, InputLevelMode.ClusterMax, 0,
                WeightingCurveMode.ZWeighting, FiltersWeightingMode.KeepAsIs, SplTargetMode.DecayLaw, new MultiChannelTarget[0], new SignalShape[0],
                Channels, DumpingMode.IntensityValue, intensity, 0, 0, 0, 0, 0, new ushort[] { 1 }, 48000, 64, 1, "test");

        [Fact]
        public void SectionFiltersFollowTheDecayLawAndTheGivenTargets()
        {
            IntPtr csys = CsysArray(1, out _);
            var flat = Sections(csys, 0, 3);
            var steep = Sections(csys, 1, 6);
            var gentle = Sections(csys, 1, 3);

            // floor 5..25 m every 2 m (none within 2 m of the main bar's X, Y), plus the overshoot point; balcony 6 + 1
            var plot = gentle.Item2;
            Assert.Equal(new[] { 12, 7 }, plot.Areas.Select(a => a.testpoints_xyz.GetLength(0)));
            // The frequency axis steps by 2^(1/3) from 19.9725 Hz, so freqs[1] ≈ 25.16 Hz.
            Assert.Equal(19.9725 * Math.Pow(2, 1 / 3.0), plot.freqs[1], 6);
            var floor = plot.Areas[0];
            Assert.True(floor.SPL_neut[0] > floor.SPL_neut[8] + 6);
            // The decay-law target falls 3 dB per doubling of distance from the top element,
            // measured between points 0 and 8.
            Assert.Equal(floor.SPL_targ_nom[0] - 3 * Math.Log(FromTop(floor.testpoints_xyz, 8) / FromTop(floor.testpoints_xyz, 0), 2), floor.SPL_targ_nom[8], 6);
            // Zero intensity leaves every filter at 0 dB, while intensity 1 gives non-zero filters
            // that differ between decay laws of 3 and 6.
            Assert.All(flat.Item2.FRs_filters_dB.Cast<double>(), g => Assert.Equal(0, g, 9));
            Assert.NotEqual(0, gentle.Item2.FRs_filters_dB[0, 0], 3);
            Assert.NotEqual(gentle.Item2.FRs_filters_dB[1, 0], steep.Item2.FRs_filters_dB[1, 0], 3);
            // There is one row per channel: 30 bands in the FRs and 64 taps in the FIRs.
            Assert.Equal(new[] { 2, 30 }, new[] { gentle.Item1.FRs.GetLength(0), gentle.Item1.FRs.GetLength(1) });
            Assert.Equal(new[] { 2, 64 }, new[] { gentle.Item1.FIRs.GetLength(0), gentle.Item1.FIRs.GetLength(1) });
            Assert.Equal(48000, gentle.Item1.sample_rate);
            // The smallest channel delay must be 0.
            Assert.Equal(0, gentle.Item2.delays.Min(), 9);

            Tuple<MultiChannelFilterReal, PlotData> Targets(double target) => MultiChannelFilteringSectionEngine.MultiChannelFilteringMultiSection(
                TwoChannelSystem(), 1, 3, 20, 60, 101.325, Column, KernelKit.Mech(4, 2), csys, true, 1,
                new[] { new AreaTestPointsSPL { points = new double[,] { { 0, 10, 0 }, { 0, 20, 0 }, { 0, 30, 0 } }, previousSPLs = new double[3],
                    targetSPLs = new[] { target, target - 2, target - 4 }, isAudience = true } },
                KernelKit.Metrics(), new double[0], new double[0], 3, 400, 0.5, FRTargetMode.AverageResponse, false, InputLevelMode.ClusterMax, 0,
                WeightingCurveMode.ZWeighting, FiltersWeightingMode.KeepAsIs, new MultiChannelTarget[0], new SignalShape[0], Channels,
                DumpingMode.IntensityValue, 1, 0, 0, new ushort[] { 1 }, 48000, 64, 1, 1, -20, 0, "test");
            var loud = Targets(90);
            var soft = Targets(80);
            // Given targets are copied to the plot as they are.
            Assert.Equal(new[] { 90.0, 88, 86 }, loud.Item2.Areas[0].SPL_targ_nom);
            Assert.Equal(20, loud.Item2.Areas[0].testpoints_xyz[1, 1]);
            // Lowering every target by 10 dB lowers the first filter value by exactly 10 dB.
            Assert.Equal(loud.Item2.FRs_filters_dB[0, 0] - 10, soft.Item2.FRs_filters_dB[0, 0], 6);
        }

        [Fact]
        public void AutoShadeTurnsDownTheLowestElementsAndFirsScaleWithTheFilters()
        {
            IntPtr csys = CsysArray(1, out _);
            // Only the maximum attenuation varies, in SPLDeltaMatch mode.
            Tuple<PlotDataAutoShadeV1, double[], int> Shade(double maxAtt) => MultiChannelFilteringSectionEngine.AutoShade(Column, 1, csys, Channels,
                Air, 3, KernelKit.Venue(5, 25), 2, new short[] { 1, -1 }, KernelKit.Metrics(), 1, 6, 2, maxAtt, 2, new[] { 1.0, 1.0 }, 3,
                MultiChannelFilteringSectionEngine.AutoShadeMode.SPLDeltaMatch);
            var six = Shade(6);
            var twelve = Shade(12);
            // linear factors, as the auto-shade route reads them
            Assert.Equal(new[] { 0.0, 0, -3, -6 }, six.Item2.Select(g => Math.Round(20 * Math.Log10(g), 9)));
            Assert.Equal(new[] { 0.0, 0, -6, -12 }, twelve.Item2.Select(g => Math.Round(20 * Math.Log10(g), 9)));
            // The top two elements are untouched; the third gets half the maximum and the bottom
            // one the full maximum.
            Assert.Equal(0, six.Item3);
            var plot = six.Item1;
            Assert.Equal(11, plot.distances.Length);
            Assert.Equal(5, plot.distances[0], 6);
            // There are 11 distances from 5 m. The target falls 6 dB from the first to the last.
            Assert.Equal(plot.targ_SPLs[0] - 6, plot.targ_SPLs[10], 6);
            Assert.True(twelve.Item1.SPLs_gains[0] < six.Item1.SPLs_gains[0]);
            // More attenuation lowers the gained SPL at the nearest point, and a maximum of 0
            // leaves it at the neutral SPL.
            Assert.Equal(plot.neut_SPLs[0], Shade(0).Item1.SPLs_gains[0], 6);

            var unit = new MultiChannelFilterReal { sys_type_inds = new ushort[] { 1 }, FRs = KernelKit.Flat(1, 30), delays = new double[] { 0 }, FIRs = new double[1, 32] };
            var twice = new MultiChannelFilterReal { sys_type_inds = new ushort[] { 1 }, FRs = KernelKit.Flat(1, 30, 2), delays = new double[] { 0 }, FIRs = new double[1, 32] };
            var fir1 = MultiChannelFilteringSectionEngine.FirGenerator(unit, 48000, 32, false);
            var fir2 = MultiChannelFilteringSectionEngine.FirGenerator(twice, 48000, 32, false);
            // Tap 16 of 32 scales linearly with the flat response: a response of 2 doubles it.
            Assert.Equal(2 * fir1[0, 16], fir2[0, 16], 9);
            Assert.NotEqual(0, fir1[0, 16]);
            var plain = MultiChannelFilteringEngine.FirGenerator(new MultiChannelFilter { sys_type_inds = new ushort[] { 1 }, FRs = KernelKit.Flat(1, 30, 2),
                delays = new double[] { 0.5 } }, 48000, 32, true);
            var plainNoDelay = MultiChannelFilteringEngine.FirGenerator(new MultiChannelFilter { sys_type_inds = new ushort[] { 1 }, FRs = KernelKit.Flat(1, 30, 2),
                delays = new double[] { 0.5 } }, 48000, 32, false);
            // With the last argument false, the plain engine's taps match the section engine's
            // despite the 0.5 delay. With true, that delay changes tap 16.
            Assert.Equal(fir2[0, 16], plainNoDelay[0, 16], 9);
            Assert.NotEqual(plainNoDelay[0, 16], plain[0, 16], 6);
        }

        [Fact]
        public void ThreeDimensionalFiltersAreDesignedOnTheGivenPoints()
        {
            IntPtr csys = CsysArray(1, out _);
            var areas = new[]
            {
                new AreaTestPoints { points = new double[,] { { 0, 8, 0 }, { 0, 16, 0 }, { 0, 24, 0 }, { 0, 32, 0 } } },
                new AreaTestPoints { points = new double[,] { { 0, 3, 0 }, { 0, 4, 0 } } },
            };
            // Only one area is described here, with index "a1" and in audience mode.
            var latitudeAreas = new List<LatitudeAudienceArea> { new LatitudeAudienceArea { idx = "a1", audienceMode = AudienceMode.Audience } };
            var metrics = KernelKit.Metrics();
            var avoid = new short[] { 1, -1 };
            var lineArrays = MultiChannelFiltering3DEngine.MultiChannelFiltering3DLineArrays(TwoChannelSystem(), 1, 3, 20, 60, 101.325, Column,
                KernelKit.Mech(4, 2), csys, true, 1, areas, 3, avoid, metrics, new double[0], new double[0], 3, 3, 2, FRTargetMode.AverageResponse,
                false, InputLevelMode.ClusterMax, 0, WeightingCurveMode.ZWeighting, FiltersWeightingMode.KeepAsIs, SplTargetMode.DecayLaw,
                new MultiChannelTarget[0], new SignalShape[0], DumpingMode.IntensityValue, 1, 0, 0, 0, 0, 0, new ushort[] { 1 }, 48000, 64, 0, false,
                "test", latitudeAreas);
            var matrix = MultiChannelFiltering3DEngine.MultiChannelFiltering3DMatrix(TwoChannelSystem(), 1, 3, 20, 60, 101.325, Column,
                KernelKit.Mech(4, 2), csys, true, 1, areas, 3, avoid, metrics, new double[0], new double[0], 3, 3, 2, FRTargetMode.AverageResponse,
                false, InputLevelMode.ClusterMax, 0, WeightingCurveMode.ZWeighting, FiltersWeightingMode.KeepAsIs, SplTargetMode.DecayLaw,
                new MultiChannelTarget[0], new SignalShape[0], DumpingMode.IntensityValue, 1, 0, 0, 0, 0, 0, new ushort[] { 1 }, 48000, 64, 0, false,
                "test", latitudeAreas);
            var plot = matrix.Item2;
            // The plot keeps just that one area, with the four points from 8 m to 32 m of the
            // first point set.
            Assert.Single(plot.Areas);
            Assert.Equal("a1", plot.Areas[0].idx);
            Assert.Equal(new[] { 8.0, 16, 24, 32 }, Enumerable.Range(0, 4).Select(i => plot.Areas[0].testpoints_xyz[i, 1]));
            // Here the target at point 2 is measured from the neutral SPL at point 0, falling 3 dB
            // per doubling of distance from the top element.
            Assert.Equal(plot.Areas[0].SPL_neut[0] - 3 * Math.Log(FromTop(plot.Areas[0].testpoints_xyz, 2) / FromTop(plot.Areas[0].testpoints_xyz, 0), 2),
                plot.Areas[0].SPL_targ_nom[2], 6);
            // The test expects the matrix design's first filter value in dB to be exactly twice
            // the line-array design's.
            Assert.Equal(matrix.Item2.FRs_filters_dB[0, 0], 2 * lineArrays.Item2.FRs_filters_dB[0, 0], 6);
            Assert.NotEqual(0, matrix.Item2.FRs_filters_dB[0, 0], 3);
            Assert.True(plot.time_direct_problem >= 0 && plot.time_inverse_problem >= 0);
            Assert.Equal(new[] { 2, 64 }, new[] { matrix.Item1.FIRs.GetLength(0), matrix.Item1.FIRs.GetLength(1) });
        }
    }
}
