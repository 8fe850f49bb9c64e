using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// The byte and UInt16 flags are packed without gaps, so the doubles after them are unaligned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MECH_SUBWARRAY_SET
    {
        public System.IntPtr name;           //!<String containing subarray's custom name.
        /// <summary>
        /// The marshaller copies exactly 4 doubles inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public double[] center_coord;        //!<Location of nominal center of subarray
        public byte symmetry;                //!<Whether both sides of the array are equal (1) or mirrored (2)
        /// <summary>
        /// This count gives the length of the vector behind mech_subwconf_set and the rows of
        /// spacing_adjust.
        /// </summary>
        public UInt16 confs_N;                //!<Number of configurations in this array (equal to either 1 or 2, for full and partial arrays)
        public byte param_phys_arc;          //!<Parametrize using physical arcs or not (1/0)
        public byte param_elec_arc;          //!<Parametrize using electrical arcs or not (1/0)
        public double phys_arc_ang;          //!<Physical arc 
        public double elec_arc_ang;          //!<_only applies when ampli_chann are individual per subwoofer
        public UInt16 elec_arc_mode;          //!<	If electrical arcs present, mode = 1 for same level or mode = 2 for 1/n distribution.
        public double basic_spacing;         //!<Spacing between reference points in each of each subwoofercabinets. If subwoofers are vertically packed (meaning the reference point must be moved up) it is moved a proportional amount depending on it's individual height.
        /// <summary>
        /// For example, 2 configurations of 4 cabinets give 8 values.
        /// </summary>
        public System.IntPtr spacing_adjust; //!<[num_confs X num_subw array] matrix containing the adjustment to apply to the basic spacing for every cabinet of each configuration (leftest one has value 1)
        public UInt16 orientation_mode;       //!<  orientation_mode = 1 (mic-oriented) or 2 (stack-oriented).
        public System.IntPtr mech_subwconf_set; //!<Vector of num_confs entries containing the info for each configuration's mechanical system
    }
}
