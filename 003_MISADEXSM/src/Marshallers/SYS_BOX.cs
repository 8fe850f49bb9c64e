using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
    /// <summary>
    /// Pack = 1 leaves no gap after the UInt16 or the byte, so width starts at offset 2 and
    /// rot_junct_length starts at offset 2+5*8+8+1 = 51.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SYS_BOX
    {
        //========================================================================================
        // Basic Geometry
        //========================================================================================
        public UInt16 box_type;	          //<! box type ID (pointsource,ib array, ob array, ground subw,air subw, custom)
        public double width;              //<! box width (X), [m] 
        public double depth;              //<! box depth (Y), [m]
        public double height;             //<! box height (Z), [m]
        public double vert_shrink;        //<! vertical shrink (upwards) coefficient, [m/m]
        public double hor_shrink;         //<! horizontal shrink coefficient, [m/m]
        //========================================================================================
        // Rigging Geometry
        //========================================================================================
        public double weight;             //!< Weight of one box in [kg]
        public byte rot_junct;            //!< Defines if there's a rotation junction on the rear or front box face 
        public double rot_junct_length;
        /// <summary>
        /// The marshaller copies exactly 3 doubles inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] mass_center_coord;//!< Mass center coordinates in system reference of the box, Center = [0 0 0]
        /// <summary>
        /// The marshaller copies exactly 2 doubles inline, in the order x, z.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] pivot_sup;        //!< Tilt pivot on the upper face of the system (x, +z)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] pivot_inf;        //!< Tilt pivot on the lower face of the system (x, -z)
        /// <summary>
        /// The marshaller copies exactly 2 doubles inline. For a height h, (0, h/2) selects the
        /// upper point.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public double[] reg_point;        //!< Add splay registration points (x, z). (0, h/2) Upper, (0,-h/2) Lower
        public double pivot_width;        //!< Horizontal position of the pivot on the upper or lower side
        public double reg_width;          //!< Horizontal position of the registration holes on the upper or lower side (p0= x,z = half back width, p1= x,z = half front width)
        //========================================================================================
        // Configuration
        //========================================================================================
        public double payload;            //!< Payload (newtons) mostly used to compute breaking strength and design angles 
        public System.IntPtr compat_sys;          //!< Compatible systems for flown or stacked mode.
        public System.IntPtr compat_bar;          //!< Compatible systems for flown or stacked mode.

        /// <summary>
        /// This may be zero when no STL data is attached.
        /// </summary>
        public System.IntPtr STL;         //<! NULL or STL struct

    }
}
