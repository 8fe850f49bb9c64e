/*
 * Builds small, self-contained fixture objects for the engine tests: flat complex grids, constant
 * curves, a box, a bar, mechanical and electronic array settings, a one-source system with one
 * balloon, clusters, venue segments, metric settings, subwoofer array settings and a pull-up
 * assembly. The builders are static and make new objects on each call, so a test can change what
 * it gets without touching another test's data. Several builders reuse one another: System calls
 * Lfr and Box, Venue calls Line, and SubMech and SubElec call SubStack and ElecSubStack for both
 * stack sides. Index fields are filled with 1 or counted from 1 (bar, box, splay, preset and
 * amplifier channel indices).
 */
using System.Collections.Generic;
using System.Linq;
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;

namespace MISADEX.Tests
{
    /// <summary>
    /// Small made-up loudspeaker systems, bars, boxes and settings for the engine tests.
    /// </summary>
    internal static class KernelKit
    {
        /// <summary>
        /// Returns a rows x cols grid of purely real values equal to gain, which defaults to 1; for
        /// example Flat(2, 3, 0.5) gives six entries of 0.5 + 0i.
        /// </summary>
        public static DoubleComplex[,] Flat(int rows, int cols, double gain = 1)
        {
            var fr = new DoubleComplex[rows, cols];
            // Rows outer and columns inner, so every cell is set; a zero count for either
            // dimension gives an empty grid.
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    fr[r, c] = new DoubleComplex { re = gain, im = 0 };
            return fr;
        }

        /// <summary>A rows x cols curve; value (re, im) of the element at column-major index i.</summary>
        public static LFR_32 Lfr(int rows, int cols, double re, double im = 0)
        {
            // One row per element, with the real part in column 0 and the imaginary part in column
            // 1, both narrowed to float. Every element gets the same value, so the column-major
            // order in the summary never changes the result.
            var data = new float[rows * cols, 2];
            for (int i = 0; i < rows * cols; i++)
            {
                data[i, 0] = (float)re;
                data[i, 1] = (float)im;
            }
            // isComplex is set to 1 even when im is 0. size keeps the logical shape while data
            // holds rows*cols flattened pairs, so Lfr(2, 480, x) yields 960 rows.
            return new LFR_32 { type = "single", size = new[] { rows, cols }, isComplex = 1, data = data };
        }

        /// <summary>
        /// A type-1 box with zeroed pivots, registration point and mass centre, unit width and
        /// empty compatibility and STL arrays, so only height, depth and weight vary between tests.
        /// </summary>
        public static Box Box(double height, double depth, double weight) => new Box
        {
            box_type = 1,
            pivot_sup = new double[2],
            pivot_inf = new double[2],
            reg_point = new double[2],
            mass_center_coord = new double[3],
            height = height,
            width = 1,
            depth = depth,
            weight = weight,
            compat_sys = new Compat[0],
            compat_bar = new Compat[0],
            STL = new Stl[0],
        };

        /// <summary>
        /// A bar with one hole per entry of holesY, named H0, H1 and so on, with every hole's Z
        /// coordinate at 0; for example holesY {0.1, 0.3} gives holes_N 2 and names H0, H1. The
        /// tips sit at 0.5 and -0.5, the ballast at -0.4 with a limit of 200, and there is a single
        /// payload case "max" of 2000.
        /// </summary>
        public static LatitudeBar Bar(double weight, double[] holesY) => new LatitudeBar
        {
            name = "bar",
            height = 0.1,
            weight = weight,
            mass_center_coord = new double[3],
            pivot_sup = new double[2],
            pivot_inf = new double[2],
            reg_point = new double[2],
            pullup_rig_coord = new double[2],
            holes_N = (ushort)holesY.Length,
            holes_name = holesY.Select((_, i) => "H" + i).ToArray(),
            rig_holes_Y = holesY,
            rig_holes_Z = new double[holesY.Length],
            compat_sys = new Compat[0],
            STL = new Stl[0],
            front_tip = new[] { 0.5, 0 },
            rear_tip = new[] { -0.5, 0 },
            ballast_pos = new[] { -0.4, 0 },
            ballast_max_weight = 200,
            ballast_YN = 1,
            payload_cases = new[] { "max" },
            payload_values = new[] { 2000.0 },
        };

        /// <summary>
        /// Bar 1 then n elements of box 1, as the settings converter makes them: the bar is element 0
        /// (splay 0), each box has splay index 1 of the given splay (deg); mode 0 flown, 1 stacked (ClusterMode);
        /// main_bar_coord is the request's mainBarCoordinate (X, Y, Z = 10 m, -, site angle, -).
        /// </summary>
        public static MechanicalArraySettings Mech(int n, double splay, double siteAngle = 0, byte mode = 0) => new MechanicalArraySettings
        {
            bar_inds = new ushort[] { 1 },
            box_inds = new ushort[] { 1 },
            box_N = new[] { (ushort)n },
            Gel_N = (ushort)(n + 1),
            flown_stack = mode,
            main_bar_coord = new[] { 0, 0, 10, 0, siteAngle, 0 },
            allowed_splay = new[] { new AllowedSplay { values = new[] { 0.0 } } }
                .Concat(Enumerable.Range(0, n).Select(_ => new AllowedSplay { values = new[] { splay, 2 * splay, 0 } })).ToArray(),
            splay_inds = Enumerable.Repeat((ushort)1, n + 1).ToArray(),
            Gpreset_inds = Enumerable.Repeat((ushort)1, n).ToArray(),
        };

        /// <summary>
        /// Electronic settings for n boxes: input filter 1, presets 1 for every box and amplifier
        /// channels 1 to n in order, with zero per-element gains and delays; n = 3 gives
        /// ampli_chann_inds {1, 2, 3}. Only the input gain varies between calls.
        /// </summary>
        public static ElectronicalArraySettings Elec(int n, double gain) => new ElectronicalArraySettings
        {
            inp_gain_dB = gain,
            inp_filter_ind = 1,
            elements_filter_YN = false,
            Gpreset_inds = Enumerable.Repeat((ushort)1, n).ToArray(),
            Ipreset_inds = Enumerable.Repeat((ushort)1, n).ToArray(),
            ampli_chann_inds = Enumerable.Range(1, n).Select(i => (ushort)i).ToArray(),
            ampli_gains_dB = new double[n],
            sys_gains_dB = new double[n],
            sys_delays = new double[n],
        };

        /// <summary>A cluster of elements at the given (x, y, z) positions, all with the given gain.</summary>
        public static LatitudeCluster Cluster(string name, double[][] positions, double gain)
        {
            int n = positions.Length;
            // Each row has six columns, but only the first three (x, y, z) are filled and the rest
            // stay 0, so every position must hold at least three values.
            var pos = new double[n, 6];
            for (int i = 0; i < n; i++)
                for (int k = 0; k < 3; k++)
                    pos[i, k] = positions[i][k];
            // All n elements form one group of system index 1 with presets 1 and the same gain;
            // the cluster's own position is all zeros.
            return new LatitudeCluster
            {
                name = name,
                pos = new double[6],
                sys_N = new[] { (ushort)n },
                sys_ind = new ushort[] { 1 },
                sys_pos = pos,
                Gpreset_inds = Enumerable.Repeat((ushort)1, n).ToArray(),
                Ipreset_inds = Enumerable.Repeat((ushort)1, n).ToArray(),
                sys_gains = Enumerable.Repeat(gain, n).ToArray(),
                sys_delays = new double[n],
            };
        }

        /// <summary>
        /// A one-source system with one balloon, on the 1/48-octave grid (480 bands): on-axis
        /// response onAxis, directivity rows of DLFR real part dlfr (hundredths of dB).
        /// </summary>
        public static LatitudeSystem System(double onAxis, double dlfr)
        {
            // The 1/48-octave grid width; every curve below is built with this many bands so their
            // lengths agree.
            const int bands = 480;
            // Two angles, 0 and 90, each with one DLFR row filled with dlfr; the on-axis curve is
            // filled with onAxis.
            var ball = new Ballon
            {
                name = "b",
                symm = 1,
                ang = new double[,] { { 0 }, { 90 } },
                on_axis_LFR = Lfr(1, bands, onAxis),
                DLFRs = Lfr(2, bands, dlfr),
            };
            // One source with nominal impedance 8 and a flat impedance curve of 8 + 0i over all
            // 480 bands; its band-limited sensitivity uses the same onAxis value as the balloon.
            var source = new Source
            {
                name = "s",
                nom_imp = 8,
                input_steps = new ushort[] { 1, 2 },
                sensLFR_bandlim = Lfr(1, bands, onAxis),
                MIV_curve = new float[] { 1, 2, 3 },
                impedance_curve = Enumerable.Range(0, bands).Select(_ => new FloatComplex { re = 8, im = 0 }).ToArray(),
                ball = new[] { ball },
            };
            // One filter object is used as both the general and the individual input filter: a
            // single-value LIR of 1, a flat LFR of 1 and bands 4 to 400, the same range as the
            // source.
            var filter = new InpFil { name = "f", LIR = new double[,] { { 1 } }, LFR = Lfr(1, bands, 1), band48 = new ushort[] { 4, 400 } };
            // The source sits at (0.1, 0.2, 0.3) in a 0.4 x 0.5 box weighing 40, with its second
            // flip flag set. One general and one individual preset, each at index 1, point at the
            // filters above.
            return new LatitudeSystem
            {
                name = "sys",
                box = Box(0.4, 0.5, 40),
                nom_disp_ang = new double[] { 90, 10 },
                source_N = new ushort[] { 1 },
                source_names = new[] { "s" },
                source_positions = new float[,] { { 0.1f, 0.2f, 0.3f } },
                sou_band48 = new ushort[,] { { 4, 400 } },
                source_flip = new bool[,] { { false, true } },
                source_rot = new short[] { 0 },
                source = new[] { source },
                Gpreset_N = 1,
                Gpreset_name = new[] { "g" },
                Gsou_fil = new GSouFil[,] { { new GSouFil { name = "g", band_lim_LFR = Lfr(1, bands, 1) } } },
                Gdir_preset = new ushort[,] { { 1 } },
                Ginp_fil = new[] { filter },
                Ipreset_N = new ushort[] { 1, 1 },
                Ipreset_name = new[] { "i" },
                Iinp_fil = new[] { filter },
                Iext_set = new[]
                {
                    new SysExternalSet
                    {
                        // A single filter group at the origin in a single family, each referenced
                        // by index 1.
                        filt_groups_N = 1, filt_groups = new ushort[] { 1 }, filt_groups_pos = new double[,] { { 0, 0, 0 } },
                        filt_groups_names = new[] { "grp" }, groups_families_N = 1, groups_families = new ushort[] { 1 },
                        groups_families_names = new[] { "fam" },
                    },
                },
            };
        }

        /// <summary>A straight venue segment from a to b, as the controllers build a section's segm: [segment, x/y/z, begin/end].</summary>
        public static double[,,] Line(double[] a, double[] b)
        {
            // Shape [1, 3, 2] is one segment, three coordinates, then begin and end; Line({0, 2,
            // 0}, {0, 8, 0}) stores s[0, 1, 0] = 2 and s[0, 1, 1] = 8. Both a and b need at least
            // three values.
            var s = new double[1, 3, 2];
            for (int k = 0; k < 3; k++)
            {
                s[0, k, 0] = a[k];
                s[0, k, 1] = b[k];
            }
            return s;
        }

        /// <summary>
        /// Two segments: a flat one along y from start to end at z 0, then a second one from end +
        /// 5 to end + 15 rising in z from 5 to 7. For example Venue(5, 20) gives y 5 to 20 at z 0,
        /// then y 25 to 35 with z 5 to 7.
        /// </summary>
        public static Segment[] Venue(double start, double end) => new[]
        {
            new Segment { segm = Line(new[] { 0, start, 0 }, new[] { 0, end, 0 }) },
            new Segment { segm = Line(new[] { 0, end + 5, 5 }, new[] { 0, end + 15, 7 }) },
        };

        /// <summary>
        /// Fixed metric settings: perc_ref 50, SPL computed over 500 to 4000, frequency response
        /// checked over 100 to 10000, and envelope width 3.
        /// </summary>
        public static AcousticMetricsSet Metrics() => new AcousticMetricsSet
        {
            perc_ref = 50,
            SPL_calc_band = new double[] { 500, 4000 },
            FR_check_band = new double[] { 100, 10000 },
            env_width = 3,
        };

        /// <summary>
        /// Every unit uses sub index 1 and preset 1. reversed alternates starting from false, so
        /// units = 3 gives {false, true, false}.
        /// </summary>
        public static MechSubStackSet SubStack(int units) => new MechSubStackSet
        {
            units_N = (ushort)units,
            sub_ind = Enumerable.Repeat((ushort)1, units).ToArray(),
            reversed = Enumerable.Range(0, units).Select(u => u % 2 == 1).ToArray(),
            Gpreset_inds = Enumerable.Repeat((ushort)1, units).ToArray(),
        };

        /// <summary>
        /// Uses general preset 2, while the mechanical SubStack uses 1; each unit has zero gain and
        /// delay and no polarity inversion.
        /// </summary>
        public static ElecSubStackSet ElecSubStack(int units) => new ElecSubStackSet
        {
            Gpreset_inds = Enumerable.Repeat((ushort)2, units).ToArray(),
            Ipreset_inds = Enumerable.Repeat((ushort)1, units).ToArray(),
            units_gains_dB = new double[units],
            units_delays = new double[units],
            units_pol_inv = new bool[units],
        };

        /// <summary>stacks stacks of units subwoofers (box 1), basic_spacing apart, electronic arc elecArc degrees.</summary>
        public static MechSubWArraySet SubMech(int stacks, int units, double spacing, double elecArc) => new MechSubWArraySet
        {
            name = "subs",
            center_coord = new double[] { 0, 2, 0, 0 },
            confs_N = 1,
            param_elec_arc = elecArc > 0,
            elec_arc_ang = elecArc,
            basic_spacing = spacing,
            spacing_adjust = new double[stacks],
            mech_subwconf_set = new[]
            {
                new MechSubWConfSet { type = 1, stacks_N = (ushort)stacks, dist1 = new double[] { 0 }, reversed = new bool[stacks],
                    mech_subwstack_set1 = SubStack(units), mech_subwstack_set2 = SubStack(units) },
            },
        };

        /// <summary>
        /// One configuration with zero gain and delay, and per-stack arrays of zeros sized by
        /// stacks. Both stack sides are built by ElecSubStack(units), with a single amplifier
        /// channel 1 at 0 dB.
        /// </summary>
        public static ElecSubWArraySet SubElec(int stacks, int units, double gain) => new ElecSubWArraySet
        {
            inp_gain_dB = gain,
            confs_gains_dB = new double[] { 0 },
            confs_delays = new double[] { 0 },
            elec_subwconf_set = new[]
            {
                new ElecSubWConfSet { stacks_gains_dB = new double[stacks], stacks_delays = new double[stacks], stacks_polinv = new bool[stacks],
                    elec_subwstack_set1 = ElecSubStack(units), elec_subwstack_set2 = ElecSubStack(units),
                    ampli_channels = new ushort[] { 1 }, ampli_gains_dB = new double[] { 0 } },
            },
        };

        /// <summary>The cluster's elements as the settings converter takes them: the bar, then n boxes.</summary>
        public static SmartClusterSettings Frames(int n) => new SmartClusterSettings
        {
            clusterId = "L",
            lineArrayElements = Enumerable.Range(0, n + 1).Select(i => new SpeakerFrameSettings { model = i == 0 ? "bar" : "box" + i }).ToList(),
        };

        /// <summary>
        /// Only the grid weight varies; chain weight 5, tension buffer 100 and chain length limits
        /// of 1 to 30 are fixed.
        /// </summary>
        public static PullupToGridAssembly Ptg(double gridWeight) => new PullupToGridAssembly
        {
            Bot_Grid_Assy_Weight = gridWeight,
            Total_Chain_Weight = 5,
            Tension_Buffer = 100,
            Minimum_Chain_Length = 1,
            Maximum_Chain_Length = 30,
        };

        /// <summary>
        /// Collects the given clusters into a new list; the cluster objects themselves are shared,
        /// not copied.
        /// </summary>
        public static List<LatitudeCluster> List(params LatitudeCluster[] c) => c.ToList();
    }
}
