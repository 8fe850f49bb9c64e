using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// SYS_BOX is embedded by value, so its whole size sits between name and nom_disp_ang. Any
    /// change to SYS_BOX moves every later field here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SYS
    {
        //========================================================================================
        // Description
        //========================================================================================
        public System.IntPtr name;		                    //<! String with array name to show in GUI 
        //========================================================================================
        // Box
        //========================================================================================
        public SYS_BOX box;								    //box shape and dimensions 
        /// <summary>
        /// The marshaller copies exactly 2 doubles inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] nom_disp_ang;          //This member determines relative sub-system position with respect to cluster center. The System does'nt move, only the cluster position changes.

        //========================================================================================
        // General Sources Definition
        //========================================================================================
        public System.IntPtr source_N;		              //<! Number of drivers or speakers that the full System contains
        public System.IntPtr source_names;                //<! List of all drivers (in all configurations)
        /// <summary>
        /// Each row holds 6 values, in the order x y z ang1 ang2 ang3.
        /// </summary>
        public System.IntPtr source_positions;            //<! Position of the sources depending on the configurations [x y z ang1 ang2 ang3]
        /// <summary>
        /// The native side expects 48 entries.
        /// </summary>
        public System.IntPtr sou_band48;                  //<! [1x48] vector containing filter input frequencies for the complete set of sources.
        public System.IntPtr source_flip;                 //<! Whether a given source is flipped, with respect to the nominal orientation (1 or 0)
        public System.IntPtr source_rot;                  //<! Defines a rotation parameter with respect to the main box, only used by configurable array designer and geometric module (not ballon yet).
        public System.IntPtr source;
        //========================================================================================
        // Gain, delay and FIR presets
        //========================================================================================
        public UInt16 Gpreset_N;			                //<! [INT] Number of presets :: sys_compat.bar0
        public System.IntPtr Gpreset_name;             //<! [STRING] Names of Gain Presets
        public System.IntPtr Gsou_fil;                 //<! [1x`sou_fil_N`] Input filter indices for each preset
        public System.IntPtr Gdir_preset;              //<! [1x`sou_N`] For each source gives the lowest preset number in which the source can be included. Boolean.
        public System.IntPtr Ginp_fil;	               //<! [INT] Filter applied to a preset of sources.
        /// <summary>
        /// The marshaller copies exactly 2 UInt16 values inline. The order is subwoofer count
        /// first, then mid-high count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public UInt16[] Ipreset_N;		               //<! [1x2] Number of presets :: {n subwoofer, n mid-high}
        public System.IntPtr Ipreset_name;             //<! [STRING] Preset names
        public System.IntPtr Iinp_fil;	               //<! [1x`sou_N`]  Input filter indexes
        //========================================================================================
        // External device dependent options
        //========================================================================================
        public System.IntPtr Iext_set;				//<! [1 x 1] Structure containing indices for input channels and frequency ranges.
    };
}
