/*
 * Wraps the native cluster_mech_engine library for mechanical calculations on a flown array:
 * automatic and fixed rig solving, ballast weight limits and stability angles. Each public method
 * turns the managed settings, bars and boxes into unmanaged structures through the marshaller
 * classes, allocates small unmanaged buffers for scalar outputs, calls one native function, copies
 * the outputs into managed values and then frees the buffers it allocated. The static constructor
 * runs the native initialization once, before any of these calls. The two rig methods build the
 * same kind of string-keyed dictionary: hole coordinates, weights, pull-up-to-grid data, and
 * per-element loads and corners. Some keys are left out when the native value falls outside the
 * range the code accepts.
 */
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MISADEX.SM
{
    /// <summary>
    /// Provides methods to interact with the mechanical model.
    /// </summary>
    public static class MechanicalEngine
    {
        /// <summary>
        /// Mechanical configuration of the rig: 1 rig point, 2 rig points, pull back configuration.
        /// </summary>
        public enum RigMode : ushort
        {
            /// <summary>
            /// The numeric values, not the names, reach the native code as rig_type. PullBack also
            /// adds one row to the hole-coordinate output in both rig methods.
            /// </summary>
            OneRigPoint = 1, TwoRigPointOnBar = 2, PullBack = 3
        }

        /// <summary>
        /// Tension to parse when engaging Pull-Up-To-Grid calculation.
        /// </summary>
        public enum PullUpToGridMode : short
        {
            /// <summary>
            /// The signed underlying type allows the -1 member. The value is passed to the native
            /// code unchanged as PTG_YN, including HardPinnedBoxes (2).
            /// </summary>
            NoPullUpToGrid = 0, PullUpToGridWithTension = 1, PullUpToGridNoTension = -1, HardPinnedBoxes = 2
        }

        /// <summary>
        /// Control the load mode of the routing pin.
        /// </summary>
        public enum PinModeLoad : ushort
        {
            /// <summary>
            /// The values are not consecutive (2, 1 and 9) and go to the native code unchanged as
            /// pin_load_mode, so the numbers matter, not the declaration order.
            /// </summary>
            Pivot = 2, Regulation = 1, Hybrid = 9
        }

        /// <summary>
        /// Reasons of failure of mechanical engine's calculations.
        /// </summary>
        public enum MechanicalFixedRigStatus
        {
            /// <summary>
            /// The members have the implicit values 0 to 4. Both rig methods map native codes 1 to
            /// 4 onto them with explicit checks rather than a cast, and report the member name as
            /// pullUpToGrid.status.
            /// </summary>
            ok, addBottomFrame, wrongBottomFrame, arrayTooShort, arrayTooLong 
        }

        /// <summary>
        /// From the mechanical model, code that expresses the need to pull forward or backward.
        /// </summary>
        public enum DesiredAngle
        {
            /// <summary>
            /// Matches the signed pull-direction code read back from the PB_OK_PF buffer. Both rig
            /// methods store the member name under desiredAngle and skip the code -10.
            /// </summary>
            NeedPullBack = -1, Possible = 0, NeedPullForward = 1
        }

        /* Imported functions from mechanical model */
        [DllImport("cluster_mech_engine")]
        static extern void mech_wrap_auto_initialize();
        /// <summary>
        /// Arguments bind by position, so every managed call must keep this exact order. IntPtr
        /// arguments point to unmanaged buffers that the calling method allocates and frees, while
        /// double[] arguments are managed arrays passed directly.
        /// </summary>
        [DllImport("cluster_mech_engine")]
        static extern void mech_wrap_auto(IntPtr b_MECH_ARRAY_SET, IntPtr PB_OK_PF,
    IntPtr front_hole_ind, IntPtr rear_hole_ind, IntPtr rig_points_dist,
    IntPtr tilt_delta, IntPtr PTG_F_mag, IntPtr PTG_F_ang, IntPtr PTG_N,
    double[] PB_top_YZ, double[] PB_bot_YZ,
    IntPtr front_weight, IntPtr rear_weight, double[] CoG_YZ, IntPtr holes_YZ,
    IntPtr pins_load1, IntPtr pins_load2, IntPtr borne_weights, IntPtr error_code,
    short PTG_YN, IntPtr b_PTG_assembly, ushort rig_type, double[] rig_point_coord,
    double motor_width, ushort pin_load_mode, IntPtr box, IntPtr bar);

        /// <summary>
        /// Fixed-rig solver. It differs from mech_wrap_auto by having KO_front and KO_rear flag
        /// outputs, taking the hole indices as ushort values near the end instead of as pointers,
        /// and having no tilt output or motor width.
        /// </summary>
        [DllImport("cluster_mech_engine")]
        static extern double mech_wrap_fixed(IntPtr b_MECH_ARRAY_SET, IntPtr PB_OK_PF, IntPtr KO_front, IntPtr KO_rear,
    IntPtr rig_points_dist, IntPtr PTG_F_mag, IntPtr PTG_F_ang, IntPtr PTG_N,
    double[] PB_top_YZ, double[] PB_bot_YZ,
    IntPtr front_weight, IntPtr rear_weight, double[] CoG_YZ, IntPtr holes_YZ,
    IntPtr pins_load1, IntPtr pins_load2, IntPtr borne_weights, IntPtr error_code,
    short PTG_YN, IntPtr b_PTG_assembly, ushort rig_type, double[] rig_point_coord,
    ushort front_hole_ind, ushort rear_hole_ind, ushort pin_load_mode,IntPtr box, IntPtr bar);

        /// <summary>
        /// The CLR runs a static constructor once, before the first member of the class is used, so
        /// the native initialization always precedes any calculation made through this class.
        /// </summary>
        static MechanicalEngine()
        {
            // Run the initialization function once
            mech_wrap_auto_initialize();
        }


        /// <summary>
        /// Based on flylist data, calculate automatically rig points, force vector, tilt angle.
        /// </summary>
        /// <param name="cluster">Flylist data.</param>
        /// <param name="settings">Settings to send to mechanical engine.</param>
        /// <param name="boxes">Flylist's boxes.</param>
        /// <param name="bars">FLylist's bars.</param>
        /// <param name="mode">Mechanical configuration of rig points. From 0 to 3 rig points.</param>
        /// <param name="motorWidth">Motor width for displacement.</param>
        /// <param name="rigPointCoord">[Yz] main rig point position for displacement.</param>
        /// <param name="assembly">For engaing Pull-up-to-grid calculation, selected hardware components.</param>
        /// <param name="pullUpToGridMode">Tension to pass to mech engine.</param>
        /// <param name="pinLoadMode"> Pivot or Regulation</param>
        /// <returns>Dictionary containing results of the automatic rig.</returns>
        public static Dictionary<string, object> MechanicalAutoRig(SmartClusterSettings cluster, MechanicalArraySettings settings,
            Box[] boxes, LatitudeBar[] bars, RigMode mode, double motorWidth, double[] rigPointCoord,
            PullupToGridAssembly assembly, PullUpToGridMode pullUpToGridMode, PinModeLoad pinLoadMode
            )
        {
            // Result map returned to the caller. Each value is added only after being copied out
            // of the unmanaged buffers, which are all released before returning.
            Dictionary<string, object> obj = new Dictionary<string, object>();
            int length;

            // The row count for the hole-coordinate output comes from the first bar listed in
            // settings.bar_inds, which is a 1-based index into bars, hence the - 1. Pull-back mode
            // asks for one more row than the bar has holes: a bar with holes_N = 5 gives 5 rows,
            // or 6 in PullBack.
            if (mode == RigMode.PullBack)
            {
                length = bars[settings.bar_inds[0] - 1].holes_N + 1;
            }
            else
            {
                length = bars[settings.bar_inds[0] - 1].holes_N;
            }


            // The three marshalled inputs are released at the end by their matching release
            // functions, not by FreeHGlobal. The settings struct is also read back after the call,
            // so its release must come after that read.
            IntPtr intptr_b_MECH_ARRAY_SET = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(settings);
            IntPtr intptr_bar = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);
            IntPtr intptr_box = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            // Scalar in/out slots. Each is an unmanaged buffer sized to its native type: 2 bytes
            // for 16-bit codes and hole indices, 4 for the float tilt, 8 for doubles. Each is
            // zeroed first, so a slot the native side leaves untouched reads back as 0.
            IntPtr intptr_PB_OK_PF = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            System.Runtime.InteropServices.Marshal.WriteInt16(intptr_PB_OK_PF, 0);
            IntPtr front_hole_ind = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            System.Runtime.InteropServices.Marshal.WriteInt16(front_hole_ind, 0);
            IntPtr rear_hole_ind = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            System.Runtime.InteropServices.Marshal.WriteInt16(rear_hole_ind, 0);
            IntPtr rig_points_dist = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr tilt_delta = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
            IntPtr PTG_F_mag = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr PTG_F_ang = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr PTG_N = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr front_weight = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr rear_weight = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);


            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, rig_points_dist, 1);
            System.Runtime.InteropServices.Marshal.Copy(new float[1], 0, tilt_delta, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, PTG_F_mag, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, PTG_F_ang, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, PTG_N, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, front_weight, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, rear_weight, 1);
            // Two-element Y/Z arrays are plain managed double[] passed straight to the native
            // function. Because blittable arrays are pinned for the call, the values the native
            // code writes land in these arrays, and the arrays themselves go into the result.
            double[] PB_top_YZ = new double[2];
            double[] PB_bot_YZ = new double[2];

            double[] CoG_YZ = new double[2];
            ushort rig_type = (ushort)mode;
            // This is the caller's own array, not a copy.
            double[] rig_point_coord = rigPointCoord;    

            // Each emxArray output is pre-sized from a zero-filled managed array. Here that is
            // length rows of two coordinates each.
            IntPtr holes_YZ = Common.Alloc_emxArray_real_T(new double[length, 2]);
            // PTG_number is passed in the native error_code position, so the value read back from
            // it is the status code mapped below, not a pull-up-to-grid count.
            IntPtr PTG_number = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            System.Runtime.InteropServices.Marshal.WriteInt16(PTG_number, 0);
            // Whichever PullUpToGridMode member is given, its short value goes through unchanged.
            short PTG_YesNo = (short)pullUpToGridMode; // -1 : no tension, 0: no PTG, 1 : tension
            ushort pin_load_mode = (ushort)pinLoadMode;

            // The assembly is marshalled into one unmanaged block, which is freed at the end with
            // FreeHGlobal.
            IntPtr b_PTG_assembly = PtgAssemblyMarshaller.Alloc_PTGAssembly(assembly);

            // Per-element outputs have settings.Gel_N rows: 10 load values per element, 8 corner
            // points of two coordinates per element, and one borne weight per element.
            IntPtr PTG_loads = Common.Alloc_emxArray_real_T(new double[settings.Gel_N, 10]);
            IntPtr boxes_FGT_poly = Common.Alloc_emxArray_real_T(new double[settings.Gel_N, 8, 2]);
            IntPtr borne_weights = Common.Alloc_emxArray_real_T(new double[settings.Gel_N]);

            // Call mechanicla engine
            mech_wrap_auto(intptr_b_MECH_ARRAY_SET, intptr_PB_OK_PF,
                front_hole_ind, rear_hole_ind,
                rig_points_dist, tilt_delta,
                PTG_F_mag, PTG_F_ang, PTG_N,
                PB_top_YZ, PB_bot_YZ,
                front_weight, rear_weight,
                CoG_YZ, holes_YZ,
                PTG_loads, boxes_FGT_poly, borne_weights, PTG_number,
                PTG_YesNo, b_PTG_assembly,
                rig_type, rig_point_coord, motorWidth, pin_load_mode, intptr_box, intptr_bar
                );

            // Process results
            // RECUPERER les loads dans l'array[,]
            double[,] loads_list = Common.emxArray_real_T_toDoubleMatrix(PTG_loads);

            // Every array output is converted to a managed array right after the call and before
            // any buffer is freed.
            double[,] holesyz_array = Common.emxArray_real_T_toDoubleMatrix(holes_YZ);
            // The code is read as a signed 16-bit value and reinterpreted as ushort. A negative
            // code therefore becomes a large number and, like 0, falls through to ok below.
            ushort sol = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(PTG_number);
            ushort frontHoleInd = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(front_hole_ind);
            ushort rearHoleInd = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(rear_hole_ind);
            double[,,] array3d = Common.emxArray_real_T_toDouble3DMatrix(boxes_FGT_poly);
            double[] borne_weights_array = Common.emxArray_real_T_toDoubleArray(borne_weights);

            // Codes 1 to 4 map in order to addBottomFrame, wrongBottomFrame, arrayTooShort and
            // arrayTooLong. Any other value keeps ok. For example, code 3 yields the status string
            // "arrayTooShort".
            MechanicalFixedRigStatus status = MechanicalFixedRigStatus.ok;
            if (sol == 1)
            {
                status = MechanicalFixedRigStatus.addBottomFrame;
            }
            else if (sol == 2)
            {
                status = MechanicalFixedRigStatus.wrongBottomFrame;
            }
            else if (sol == 3)
            {
                status = MechanicalFixedRigStatus.arrayTooShort;
            }
            else if (sol == 4)
            {
                status = MechanicalFixedRigStatus.arrayTooLong;
            }

            obj.Add("holesYz", holesyz_array);

            // Hole indices come back 1-based, and 0 is treated as no hole. Only non-zero indices
            // are added, shifted to 0-based: a native 3 becomes frontHoleId 2. The ushort
            // subtraction promotes to int, so the stored value is an int.
            if (frontHoleInd > 0)
                obj.Add("frontHoleId", frontHoleInd - 1);
            if (rearHoleInd > 0)
                obj.Add("rearHoleId", rearHoleInd - 1);

            // rigPointsDist also serves as the scratch buffer for every later double read (front
            // and rear weight, pull-up-to-grid magnitude and angle). Each Copy overwrites it
            // before its check. Negative distances and weights are left out of the result.
            double[] rigPointsDist = new double[1];
            float[] tiltDelta = new float[1];
            Marshal.Copy(rig_points_dist, rigPointsDist, 0, 1);
            if (rigPointsDist[0] >= 0) obj.Add("rigPointsDist", rigPointsDist[0]);
            Marshal.Copy(tilt_delta, tiltDelta, 0, 1);
            // tiltDelta is always added, as the float read from its 4-byte slot.
            obj.Add("tiltDelta", tiltDelta[0]);
            Marshal.Copy(front_weight, rigPointsDist, 0, 1);
            if (rigPointsDist[0] >= 0) obj.Add("frontWeight", rigPointsDist[0]);
            Marshal.Copy(rear_weight, rigPointsDist, 0, 1);
            if (rigPointsDist[0] >= 0) obj.Add("rearWeight", rigPointsDist[0]);
            obj.Add("centerOfGravityYZ", CoG_YZ);
            // PB_OK_PF carries the pull-direction code. The value -10 is treated as no answer and
            // omitted. Other values are cast to DesiredAngle and stored as names, so -1 becomes
            // "NeedPullBack". A value outside -1 to 1 would be stored as digits, because
            // Enum.ToString falls back to the number.
            short desiredAngle = Marshal.ReadInt16(intptr_PB_OK_PF);
            if (desiredAngle != -10) obj.Add("desiredAngle", ((DesiredAngle)desiredAngle).ToString());


            // The settings struct is converted back from unmanaged memory after the call.
            // mainBarCoordinate therefore reflects the struct as it stands after the native call,
            // not the settings argument.
            MechanicalArraySettings mechSet = MechanicalSettingsMarshallers.MECH_ARRAY_SETtoMechanicalArraySettings(intptr_b_MECH_ARRAY_SET);
            obj.Add("mainBarCoordinate", mechSet.main_bar_coord);

            // Pull-up-to-grid data is gathered in an ExpandoObject so that members can be omitted.
            // magnitude is set only when not negative, and angle only when within -180 to 180
            // inclusive. number and status are always set.
            dynamic debug = new System.Dynamic.ExpandoObject();
            debug.tensionOnBottomFrame = new System.Dynamic.ExpandoObject();
            Marshal.Copy(PTG_F_mag, rigPointsDist, 0, 1);
            if (rigPointsDist[0] >= 0)
            {
                debug.tensionOnBottomFrame.magnitude = rigPointsDist[0];
            }
            Marshal.Copy(PTG_F_ang, rigPointsDist, 0, 1);
            if (rigPointsDist[0] >= -180 && rigPointsDist[0] <= 180)
            {
                debug.tensionOnBottomFrame.angle = rigPointsDist[0];
            }

            short PTG_Number = Marshal.ReadInt16(PTG_N);
            debug.tensionOnBottomFrame.number = PTG_Number;
            debug.tensionOnBottomFrame.status = status.ToString();
            obj.Add("pullUpToGrid", debug);

            // Add rigPoints
            obj.Add("pullBackRigTopYZ", PB_top_YZ);
            obj.Add("pullBackRigBottomYz", PB_bot_YZ);
            // One borne weight per element, taken from the array converted above.
            obj.Add("borne_weights", borne_weights_array);



            // Add boxes YZ positions
            List<object> elements = new List<object>();
            // lineIndex walks the output rows in step with cluster.lineArrayElements, so element i
            // gets row i of the loads and the corners. The element count must not exceed the rows
            // the native call returned, or the indexing throws IndexOutOfRangeException.
            int lineIndex = 0;
            foreach (SpeakerFrameSettings speakerFrameSettings in cluster.lineArrayElements)
            {
                // Each element copies all 10 load columns of its row and its 8 corner points. In
                // the last dimension, index 0 is z and index 1 is y: a point holding [2.5, -0.3]
                // yields y = -0.3, z = 2.5. The points run 0 to 7 from left top to right top, down
                // the right side, across the bottom, then up the left side.
                var box = new
                {
                    model = speakerFrameSettings.model,
                    loads = new double[] { loads_list[lineIndex, 0], loads_list[lineIndex, 1], loads_list[lineIndex, 2], loads_list[lineIndex, 3], loads_list[lineIndex, 4], loads_list[lineIndex, 5], loads_list[lineIndex, 6], loads_list[lineIndex, 7], loads_list[lineIndex, 8], loads_list[lineIndex, 9] },
                    corners = new
                    {
                        leftTop = new { y = array3d[lineIndex, 0, 1], z = array3d[lineIndex, 0, 0] },
                        rightTop = new { y = array3d[lineIndex, 1, 1], z = array3d[lineIndex, 1, 0] },
                        rightMidTop = new { y = array3d[lineIndex, 2, 1], z = array3d[lineIndex, 2, 0] },
                        rightMidBot = new { y = array3d[lineIndex, 3, 1], z = array3d[lineIndex, 3, 0] },
                        rightBot = new { y = array3d[lineIndex, 4, 1], z = array3d[lineIndex, 4, 0] },
                        leftBot = new { y = array3d[lineIndex, 5, 1], z = array3d[lineIndex, 5, 0] },
                        leftMidBot = new { y = array3d[lineIndex, 6, 1], z = array3d[lineIndex, 6, 0] },
                        leftMidTop = new { y = array3d[lineIndex, 7, 1], z = array3d[lineIndex, 7, 0] },
                    }
                };
                elements.Add(box);
                ++lineIndex;
            }
            obj.Add("elements", elements);



            // Free all things
            System.Runtime.InteropServices.Marshal.FreeHGlobal(intptr_PB_OK_PF);
            // The releases run only after every output has been copied into managed values. Moving
            // any of them above the reads would make those reads touch freed memory.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(front_hole_ind);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(rear_hole_ind);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(rig_points_dist);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(tilt_delta);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(front_weight);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(rear_weight);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(PTG_F_mag);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(PTG_F_ang);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(PTG_N);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(b_PTG_assembly);
            MISADEX.SM.Marshallers.Common.Release_emxArray(PTG_loads);
            MISADEX.SM.Marshallers.Common.Release_emxArray(boxes_FGT_poly);
            MISADEX.SM.Marshallers.Common.Release_emxArray(holes_YZ);
            MISADEX.SM.Marshallers.Common.Release_emxArray(borne_weights);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(PTG_number);

            // The marshalled inputs are released by their own release functions. The settings
            // struct is released last, after it was read back for mainBarCoordinate.
            BarMarshallers.emxArray_SYS_BAR_release(intptr_bar);
            SystemMarshaller.emxArray_SYS_BOX_release(intptr_box);
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(intptr_b_MECH_ARRAY_SET);
            return obj;
        }



        /// <summary>
        /// Calculate mechanical information based on pulling back rig position.
        /// </summary>
        /// <param name="cluster">Flylist data.</param>
        /// <param name="settings">Settings to send to mechanical engine.</param>
        /// <param name="boxes">Flylist's boxes.</param>
        /// <param name="bars">FLylist's bars.</param>
        /// <param name="mode">Mechanical configuration of rig points. From 0 to 3 rig points.</param>
        /// <param name="rigPointCoord">[Yz] main rig point position for displacement.</param>
        /// <returns>Dictionary containing results of the automatic rig.</returns>
        public static Dictionary<string, object> MechanicalManualRig(SmartClusterSettings cluster, MechanicalArraySettings settings, Box[] boxes, LatitudeBar[] bars, RigMode mode, double[] rigPointCoord, ushort frontHoleInd, ushort rearHoleInd, PullupToGridAssembly assembly, PullUpToGridMode pullUpToGridMode, PinModeLoad pinLoadMode, short PTGNumber)
        {
            // Fixed-rig counterpart of MechanicalAutoRig. The caller supplies the hole indices and
            // the starting PTG_N value, and the native call fills the koFront and koRear flags.
            // The dictionary uses the same keys plus rigPointCoord, koFront and koRear, without
            // tiltDelta or the hole ids.
            Dictionary<string, object> obj = new Dictionary<string, object>();

            IntPtr intptr_b_MECH_ARRAY_SET = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(settings);
            IntPtr intptr_bar = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);
            IntPtr intptr_box = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);
            // Scalar output slots are zeroed as in MechanicalAutoRig. The difference is that
            // PTG_number starts with the caller's PTGNumber and is passed in the PTG_N position,
            // so the number reported later is read from that same buffer.
            IntPtr intptr_PB_OK_PF = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            System.Runtime.InteropServices.Marshal.WriteInt16(intptr_PB_OK_PF, 0);
            IntPtr intptr_rig_points_dist = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr intptr_front_weight = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr intptr_rear_weight = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr intptr_PTG_F_mag = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr intptr_PTG_F_ang = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr PTG_number = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            System.Runtime.InteropServices.Marshal.WriteInt16(PTG_number, PTGNumber);
            double[] PB_top_YZ = new double[2];
            double[] PB_bot_YZ = new double[2];
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, intptr_rig_points_dist, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, intptr_front_weight, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, intptr_rear_weight, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, intptr_PTG_F_mag, 1);
            System.Runtime.InteropServices.Marshal.Copy(new double[1], 0, intptr_PTG_F_ang, 1);

            double[] CoG_YZ = new double[2];
            ushort rig_type = (ushort)mode;
            double[] rig_point_coord = rigPointCoord;
            // koFront and koRear are one-byte flags, zeroed first. They are read back as true only
            // when the byte is exactly 1.
            IntPtr koFront = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
            IntPtr koRear = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
            System.Runtime.InteropServices.Marshal.WriteByte(koFront, 0);
            System.Runtime.InteropServices.Marshal.WriteByte(koRear, 0);
            // The caller's hole indices are passed by value, so the native side receives them as
            // inputs only and they are not returned in the result.
            ushort front_hole_ind = frontHoleInd;
            ushort rear_hole_ind = rearHoleInd;

            // calc ariry pins grid len
            int LoadsArrayLen = 0;

            // Same row rule as MechanicalAutoRig: the holes_N of the first listed bar, plus one in
            // PullBack.
            if (mode == RigMode.PullBack)
            {
                LoadsArrayLen = bars[settings.bar_inds[0] - 1].holes_N + 1;

            }
            else
            {
                LoadsArrayLen = bars[settings.bar_inds[0] - 1].holes_N;
            }

            
            IntPtr holesPtr = Common.Alloc_emxArray_real_T(new double[LoadsArrayLen, 2]);
            // This buffer takes the native error_code output and is mapped below exactly as in
            // MechanicalAutoRig.
            IntPtr status = System.Runtime.InteropServices.Marshal.AllocHGlobal(2);
            ushort pin_load_mode = (ushort)pinLoadMode;

            IntPtr b_PTG_assembly = PtgAssemblyMarshaller.Alloc_PTGAssembly(assembly);
     
            IntPtr PTG_loads = Common.Alloc_emxArray_real_T(new double[settings.Gel_N, 10]);
            IntPtr boxes_FGT_poly = Common.Alloc_emxArray_real_T(new double[settings.Gel_N, 8, 2]);
            IntPtr borne_weights = Common.Alloc_emxArray_real_T(new double[settings.Gel_N]);

            short PTG_YesNo = (short)pullUpToGridMode; // -1 : no tension, 0: no PTG, 1 : tension  , 2 : Hard pinned boxes

            // Unlike mech_wrap_auto, this call takes no motor width and has no tilt output, and
            // the hole indices go in as plain values near the end.
            mech_wrap_fixed(intptr_b_MECH_ARRAY_SET, intptr_PB_OK_PF, 
                koFront, koRear,
                intptr_rig_points_dist, 
                intptr_PTG_F_mag, intptr_PTG_F_ang, PTG_number, 
                PB_top_YZ, PB_bot_YZ, intptr_front_weight, intptr_rear_weight, CoG_YZ, holesPtr,
                /* out */ PTG_loads, boxes_FGT_poly, borne_weights, status, PTG_YesNo,
                /* out */ b_PTG_assembly, 
                rig_type, rig_point_coord, front_hole_ind, rear_hole_ind, pin_load_mode , intptr_box,intptr_bar);

            // Process results
            double[,] holesyz_array = Common.emxArray_real_T_toDoubleMatrix(holesPtr);
            ushort sol = (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(status);
            double[,] loads_list = Common.emxArray_real_T_toDoubleMatrix(PTG_loads);
            double[,,] array3d = Common.emxArray_real_T_toDouble3DMatrix(boxes_FGT_poly);
            double[] borne_weights_array = Common.emxArray_real_T_toDoubleArray(borne_weights);

            MechanicalFixedRigStatus status1 = MechanicalFixedRigStatus.ok;
            if (sol == 1)
            {
                status1 = MechanicalFixedRigStatus.addBottomFrame;
            }
            else if (sol == 2)
            {
                status1 = MechanicalFixedRigStatus.wrongBottomFrame;
            }
            else if (sol == 3)
            {
                status1 = MechanicalFixedRigStatus.arrayTooShort;
            }
            else if (sol == 4)
            {
                status1 = MechanicalFixedRigStatus.arrayTooLong;
            }

            {
                // The braces only scope the locals. The keys match MechanicalAutoRig, except that
                // frontWeight and rearWeight need a strictly positive value here, so 0 is omitted,
                // while rigPointsDist still accepts 0.
                obj.Add("holesYz", holesyz_array);

                obj.Add("borne_weights", borne_weights_array);
                double[] rigPointsDist = new double[1];
                Marshal.Copy(intptr_rig_points_dist, rigPointsDist, 0, 1);
                if (rigPointsDist[0] >= 0) obj.Add("rigPointsDist", rigPointsDist[0]);
                Marshal.Copy(intptr_front_weight, rigPointsDist, 0, 1);
                if (rigPointsDist[0] > 0) obj.Add("frontWeight", rigPointsDist[0]);
                Marshal.Copy(intptr_rear_weight, rigPointsDist, 0, 1);
                if (rigPointsDist[0] > 0) obj.Add("rearWeight", rigPointsDist[0]);
                obj.Add("centerOfGravityYZ", CoG_YZ);
                // This is the caller's own array, passed to the native call and stored as the same
                // reference.
                obj.Add("rigPointCoord", rig_point_coord);
                short desiredAngle = Marshal.ReadInt16(intptr_PB_OK_PF);
                if (desiredAngle != -10) obj.Add("desiredAngle", ((DesiredAngle)desiredAngle).ToString());
                // koFront is reported only when the pull-direction code is 0 (Possible). koRear
                // additionally requires TwoRigPointOnBar mode. When the code is -10, -1 or 1,
                // neither flag is added.
                bool koFrontResult = Marshal.ReadByte(koFront) == 1;
                if (desiredAngle == 0) obj.Add("koFront", koFrontResult);
                bool koRearResult = Marshal.ReadByte(koRear) == 1;
                if (desiredAngle == 0 && mode == MechanicalEngine.RigMode.TwoRigPointOnBar) obj.Add("koRear", koRearResult);

                // Read back after the call, as in MechanicalAutoRig, and before
                // MECH_ARRAY_SET_release at the end.
                MechanicalArraySettings mechSet = MechanicalSettingsMarshallers.MECH_ARRAY_SETtoMechanicalArraySettings(intptr_b_MECH_ARRAY_SET);
                obj.Add("mainBarCoordinate", mechSet.main_bar_coord);
                dynamic debug = new System.Dynamic.ExpandoObject();
                debug.tensionOnBottomFrame = new System.Dynamic.ExpandoObject();
                Marshal.Copy(intptr_PTG_F_mag, rigPointsDist, 0, 1);
                if (rigPointsDist[0] >= 0)
                {
                    debug.tensionOnBottomFrame.magnitude = rigPointsDist[0];
                }
                // The angle is kept only within -180 to 180 inclusive. The magnitude above is kept
                // only when not negative.
                Marshal.Copy(intptr_PTG_F_ang, rigPointsDist, 0, 1);
                if (rigPointsDist[0] >= -180 && rigPointsDist[0] <= 180)
                {
                    debug.tensionOnBottomFrame.angle = rigPointsDist[0];
                }

                short PTG_Number = Marshal.ReadInt16(PTG_number);
                debug.tensionOnBottomFrame.number = PTG_Number;
                debug.tensionOnBottomFrame.status = status1.ToString();

                obj.Add("pullUpToGrid", debug);

                obj.Add("pullBackRigTopYZ", PB_top_YZ);
                obj.Add("pullBackRigBottomYz", PB_bot_YZ);
            }

            // Same element loop as MechanicalAutoRig: row i of the loads and corners belongs to
            // lineArrayElements item i, with corner index 0 as z and 1 as y.
            List<object> elements = new List<object>();
            int lineIndex = 0;
            foreach (SpeakerFrameSettings speakerFrameSettings in cluster.lineArrayElements)
            {
                var box = new
                {
                    model = speakerFrameSettings.model,
                    loads = new double[] { loads_list[lineIndex, 0], loads_list[lineIndex, 1], loads_list[lineIndex, 2], loads_list[lineIndex, 3], loads_list[lineIndex, 4], loads_list[lineIndex, 5], loads_list[lineIndex, 6], loads_list[lineIndex, 7], loads_list[lineIndex, 8], loads_list[lineIndex, 9] },
                    corners = new
                    {
                        leftTop = new { y = array3d[lineIndex, 0, 1], z = array3d[lineIndex, 0, 0] },
                        rightTop = new { y = array3d[lineIndex, 1, 1], z = array3d[lineIndex, 1, 0] },
                        rightMidTop = new { y = array3d[lineIndex, 2, 1], z = array3d[lineIndex, 2, 0] },
                        rightMidBot = new { y = array3d[lineIndex, 3, 1], z = array3d[lineIndex, 3, 0] },
                        rightBot = new { y = array3d[lineIndex, 4, 1], z = array3d[lineIndex, 4, 0] },
                        leftBot = new { y = array3d[lineIndex, 5, 1], z = array3d[lineIndex, 5, 0] },
                        leftMidBot = new { y = array3d[lineIndex, 6, 1], z = array3d[lineIndex, 6, 0] },
                        leftMidTop = new { y = array3d[lineIndex, 7, 1], z = array3d[lineIndex, 7, 0] },
                    }
                };
                elements.Add(box);
                ++lineIndex;
            }
            obj.Add("elements", elements);



            // Free things

            System.Runtime.InteropServices.Marshal.FreeHGlobal(intptr_PB_OK_PF);
            // Every output was copied above, so all unmanaged buffers can now be released.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(intptr_rig_points_dist);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(intptr_front_weight);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(intptr_rear_weight);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(intptr_PTG_F_mag);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(intptr_PTG_F_ang);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(PTG_number);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(status);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(koFront);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(koRear);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(b_PTG_assembly);
            MISADEX.SM.Marshallers.Common.Release_emxArray(PTG_loads);
            MISADEX.SM.Marshallers.Common.Release_emxArray(boxes_FGT_poly);
            MISADEX.SM.Marshallers.Common.Release_emxArray(holesPtr);
            MISADEX.SM.Marshallers.Common.Release_emxArray(borne_weights);

            // The settings struct is released last, after its read-back.
            BarMarshallers.emxArray_SYS_BAR_release(intptr_bar);
            SystemMarshaller.emxArray_SYS_BOX_release(intptr_box);
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(intptr_b_MECH_ARRAY_SET);
            return obj;
        }



        /// <summary>
        /// Native ballast calculation. It writes through three pointers (two doubles and a one-byte
        /// flag), takes the marshalled settings, boxes and bars as pointers, and takes the angle
        /// limit by value.
        /// </summary>
        [DllImport("cluster_mech_engine")]
        static extern void calc_ballast_weight(IntPtr min_ballast_weight, IntPtr max_ballast_weight,
           IntPtr ballast_OK, IntPtr b_MECH_ARRAY_SET, double stability_angle_limit, IntPtr box, IntPtr bar);

        /// <summary>
        /// Calculate the minimum and maximum ballast weights that can be used to support the load.
        /// </summary>
        /// <param name="mechSet"> the only parameter to mechanical engine : Duct degree center and other </param>
        /// <param name="stability_angle_limit"> weight limit to express the ability to put a ballast </param>
        /// <returns> min and max ballast weights + ok booleen  </returns>
        public class BallastWeightResult
        {
            /// <summary>
            /// Lower ballast weight, copied from the 8-byte minBallast output.
            /// </summary>
            public double minBallastWeight;
            /// <summary>
            /// Upper ballast weight, copied from the 8-byte maxBallast output.
            /// </summary>
            public double maxBallastWeight;
            /// <summary>
            /// True when the native flag byte is non-zero.
            /// </summary>
            public bool ballastOk;
        }

        /// <summary>
        /// Marshals the three inputs and runs calc_ballast_weight once. It then copies both doubles
        /// through a one-element scratch array and reads the flag byte, freeing every buffer before
        /// building the result. Boxes are passed before bars to match the native parameter order.
        /// </summary>
        public static BallastWeightResult CalcBallastWeight(MechanicalArraySettings mechSet, double stability_angle_limit, LatitudeBar[] bars, Box[] boxes)
        {
            IntPtr minBallast = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr maxBallast = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr ballastOk = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
            IntPtr mechanical_array_set = MISADEX.SM.Marshallers.MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(mechSet);
            IntPtr bars_array = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);
            IntPtr boxes_array = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);


            calc_ballast_weight(minBallast, maxBallast, ballastOk, mechanical_array_set, stability_angle_limit, boxes_array, bars_array);
            // The scratch array is reused for the maximum after the minimum has been taken out of
            // it.
            double[] minBallast2 = new double[1];
            double ballastMin = 0.0;
            Marshal.Copy(minBallast, minBallast2, 0, 1);
            ballastMin = minBallast2[0];
            double ballastMax = 0.0;
            Marshal.Copy(maxBallast, minBallast2, 0, 1);
            ballastMax = minBallast2[0];
            byte ballastOK = Marshal.ReadByte(ballastOk);

            // The release order does not matter here, because all values were already copied into
            // locals.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(minBallast);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(maxBallast);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ballastOk);
            MISADEX.SM.Marshallers.MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(mechanical_array_set);
            BarMarshallers.emxArray_SYS_BAR_release(bars_array);
            SystemMarshaller.emxArray_SYS_BOX_release(boxes_array);

            // Any non-zero byte counts as true, so both 1 and 255 give ballastOk = true.
            return new BallastWeightResult {minBallastWeight= ballastMin, maxBallastWeight = ballastMax, ballastOk = ballastOK == 0 ? false : true };

        }

        /// <summary>
        /// Native stability check. It fills three one-byte flags and one double total weight
        /// through pointers, and takes the ballast weight and the angle limit by value.
        /// </summary>
        [DllImport("cluster_mech_engine")]
        static extern void calc_stability_angles(IntPtr front_angle_OK, IntPtr rear_angle_OK, IntPtr tot_weight, IntPtr weight_OK,
           IntPtr b_MECH_ARRAY_SET, double ballast_weight, double stability_angle_limit, IntPtr box, IntPtr bar);

        /// <summary>
        /// Calculate the various stability angles for the specific ballast weight.
        /// </summary>
        /// <param name="mechSet"> the only parameter to mechanical engine : Duct degree center and other </param>
        /// <param name="stabilityAngleLimit"> weight limit to express the ability to put a ballast </param>
        /// <param name="ballastWeight"> mass of the ballast </param>
        /// <returns> All stability angle functions results </returns>

        public struct StabilityAngleResult{  public bool frontAngleOk ; public bool rearAngleOk  ; public double totWeight ; public bool weightOK ; }

        /// <summary>
        /// Follows the same pattern as CalcBallastWeight. This method takes stabilityAngleLimit
        /// before ballastWeight, but the native function expects ballast_weight first, so the call
        /// passes them in swapped order. Keep that mapping if either signature changes.
        /// </summary>
        public static StabilityAngleResult CalcStabilityAngles(MechanicalArraySettings mechSet, double stabilityAngleLimit, double ballastWeight, LatitudeBar[] bars, Box[] boxes)
        {
            IntPtr front_angle_OK = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
            IntPtr rear_angle_OK = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
            IntPtr tot_weight = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            IntPtr weight_OK = System.Runtime.InteropServices.Marshal.AllocHGlobal(1);
            IntPtr mechanical_array_set = MechanicalSettingsMarshallers.Alloc_MECH_ARRAY_SET(mechSet);
            IntPtr bars_array = BarMarshallers.Alloc_emxArray_SYS_BAR(bars);
            IntPtr boxes_array = SystemMarshaller.Alloc_emxArray_SYS_BOX(boxes);

            calc_stability_angles(front_angle_OK, rear_angle_OK, tot_weight, weight_OK,
           mechanical_array_set, ballastWeight, stabilityAngleLimit, boxes_array, bars_array);
            // The total weight is copied through a one-element array, because Marshal.Copy works
            // on arrays. The flags are single bytes, so ReadByte is enough.
            double[] tempDouble = new double[1];
            double tot_weight_v = 0.0;
            Marshal.Copy(tot_weight, tempDouble, 0, 1);
            tot_weight_v = tempDouble[0];
            byte front_angle_OK_v = Marshal.ReadByte(front_angle_OK);
            byte rear_angle_OK_v = Marshal.ReadByte(rear_angle_OK);
            byte weight_OK_v = Marshal.ReadByte(weight_OK);

            // All results are already in locals, so every unmanaged buffer is released before the
            // struct is built.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(front_angle_OK);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(rear_angle_OK);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(tot_weight);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(weight_OK);
            MechanicalSettingsMarshallers.MECH_ARRAY_SET_release(mechanical_array_set);
            BarMarshallers.emxArray_SYS_BAR_release(bars_array);
            SystemMarshaller.emxArray_SYS_BOX_release(boxes_array);

            // Each flag becomes true for any non-zero byte. totWeight is passed through unchanged.
            return new StabilityAngleResult() { frontAngleOk = front_angle_OK_v == 0 ? false : true,
                rearAngleOk = rear_angle_OK_v == 0 ? false : true, totWeight = tot_weight_v, weightOK = weight_OK_v == 0 ? false : true };
        }
    }
}
