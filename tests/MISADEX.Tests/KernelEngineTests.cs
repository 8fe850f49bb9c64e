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
        private static readonly AcousticSettings Air = new AcousticSettings();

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
            CsysArray(2, out var c2);
            CsysArray(4, out var c4);
            var s2 = CsysMarshaller.Convert(c2);
            var s4 = CsysMarshaller.Convert(c4);

            // 480 bands at 1/48 octave become 240 at 1/24; band limits halve
            Assert.Equal(240, s2.source[0].FR_1V1m_bandlim.GetLength(1));
            Assert.Equal(new ushort[] { 2, 200 }, new[] { s2.sou_bandXX[0, 0], s2.sou_bandXX[0, 1] });
            Assert.Equal(0.2f, s2.source_positions[0, 1]);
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
            var cluster = KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 0);
            var points = new[] { new Point3D { x = 0, y = 10, z = 10 }, new Point3D { x = 0, y = 20, z = 10 } };
            var filters = AcousticEngine.GetDummyFilter(1, 1);
            var clusterEq = AcousticEngine.GetFlatClusterUserEqFilter(1, 24).ToArray();
            var elementEq = AcousticEngine.GetFlatElementUserEqFilter(KernelKit.List(cluster), null, 24).ToArray();
            var noShape = new AcousticEngine.SignalShape[0];

            var maps = await AcousticEngine.CalcClusterMap(points, 24, new[] { cluster }, csys, Air, filters, clusterEq, elementEq);
            Assert.Equal(240, maps[0].complex_values.GetLength(1));
            var spl = await AcousticEngine.CalcTotMapRealSPL2020(maps.ToArray(), new[] { cluster }, new[] { true }, 24, csys, Air, filters,
                noShape, AcousticEngine.WeightingCurveMode.AWeighting, new AcousticEngine.WeightingData[0],
                AcousticEngine.InputLevelMode.DbuUserInput, 2.214, AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            Assert.Equal(20 * Math.Log10(2), spl[0].SPL - spl[1].SPL, 1);
            Assert.Equal(80, spl[0].SPL, 0);
            Assert.NotEqual(spl[0].SPL, spl[0].weightedSPL);

            var louder = KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 6);
            var one = await AcousticEngine.CalcTotMapRealSPL2020(maps[0], new[] { louder }, new[] { true }, 24, csys, Air, filters, noShape,
                AcousticEngine.WeightingCurveMode.ZWeighting, new AcousticEngine.WeightingData[0], AcousticEngine.InputLevelMode.DbuUserInput, 12.214,
                AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            Assert.Equal(spl[0].SPL + 10, one[0].SPL, 1);

            var fr = AcousticEngine.FrequencyResponse2020(points, 24, new[] { cluster }, csys, Air, filters, noShape,
                AcousticEngine.WeightingCurveMode.ZWeighting, new AcousticEngine.WeightingData[0], AcousticEngine.InputLevelMode.DbuUserInput,
                2.214, AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            Assert.Equal(20 * Math.Log10(2), fr.Item1[0, 100] - fr.Item1[1, 100], 1);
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

            AcousticEngine.FrequencyResponseOutData Response(double y) => AcousticEngine.FrequencyResponseWithPhase(
                new Point3D { x = 0, y = y, z = 10 }, 24, cluster, csys, Air, filters, AcousticEngine.InputLevelMode.ClasterMax, 0, 256, 48000,
                AcousticEngine.DelayCompensationMode.UseJustDistance, 0, clusterEq, elementEq);
            var near = Response(10);
            var far = Response(20);
            Assert.Equal(10 / c * 1000, near.DistanceDelayMillisec, 3);
            Assert.Equal(20 / c * 1000, far.DistanceDelayMillisec, 3);
            Assert.Equal(far.DistanceDelayMillisec, far.DelayCompensationMillisec, 6);
            Assert.Equal(20 * Math.Log10(2), near.MagnitudeValues[50] - far.MagnitudeValues[50], 2);
            Assert.Equal(240, near.FrequencyAxis.Length);
            Assert.Equal(256, near.ImpulseResponse.Length);

            var shape = new[] { new AcousticEngine.SignalShape { Frequency = 100, dB = -6 }, new AcousticEngine.SignalShape { Frequency = 10000, dB = 0 } };
            var quiet = AcousticEngine.ScalingSignal(24, new[] { cluster }, csys, Air, filters, shape, AcousticEngine.InputLevelMode.ClasterMax, 0,
                AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            var hot = AcousticEngine.ScalingSignal(24, new[] { KernelKit.Cluster("main", new[] { new[] { 0.0, 0, 10 } }, 5) }, csys, Air, filters,
                shape, AcousticEngine.InputLevelMode.ClasterMax, 0, AcousticEngine.VisualizationLevelMode.Dependent, clusterEq, elementEq);
            Assert.Single(quiet.headroomsDb);
            Assert.Equal(quiet.headroomsDb[0] - 5, hot.headroomsDb[0], 6);
            Assert.Equal(hot.headroomsDb[0], hot.sweepModeAddDb, 6);
            Assert.Equal(-6, quiet.weightingSignalDb[0]);
            Assert.Equal(240, quiet.weightingSignalDb.Length);
        }
    }
}
