/*
 * Describes a loudspeaker system in JSON-mapped classes: the system record, its mechanical box
 * with 2D outlines and pinholes, external filter-group sets, compatibility lists, sources with
 * balloon data, and preset filters. LFR_16 and LFR_32 map the JSON keys _ArrayType_, _ArraySize_,
 * _ArrayIsComplex_ and _ArrayData_ onto an array's type, size, complex flag and data. The
 * multichannel filtering methods read box, source_N and the first Iext_set entry's filt_groups_N
 * from each system.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    public class LatitudeSystem
    {
        public string name; // might not be the same as key in database
        public Box box;
        public double[] nom_disp_ang;
        /// <summary>
        /// The filtering methods sum every element of this array into the source count that sizes
        /// the plot buffer, so it must be non-null for any system passed to them.
        /// </summary>
        public ushort[] source_N;
        public string[] source_names;
        public float[,] source_positions;
        public Source[] source;
        public ushort[,] sou_band48;
        public bool[,] source_flip;
        public Int16[] source_rot;
        public int Gpreset_N;
        public string[] Gpreset_name;
        public GSouFil[,] Gsou_fil;
        public UInt16[,] Gdir_preset;
        public InpFil[] Ginp_fil;
        public UInt16[] Ipreset_N;
        public string[] Ipreset_name;
        public InpFil[] Iinp_fil;
        /// <summary>
        /// Only the first entry's filt_groups_N is added to the filter count; a null or empty array
        /// contributes no filters.
        /// </summary>
        public SysExternalSet[] Iext_set;
        public string key;  //Database name
        public Dictionary<ClusterMode, Boolean> canBeFirst;
        public Dictionary<ClusterMode, Boolean> canBeLatest;

        /// <summary>
        /// Starts with an empty Box, so box is non-null on a new instance unless it is later set
        /// otherwise.
        /// </summary>
        public LatitudeSystem()
        {
            box = new Box();
        }
    }

    public class Box
    {
        public UInt16 box_type;
        public double[] pivot_sup;
        public double[] pivot_inf;
        public double height;
        public double width;
        public double depth;
        public double vert_shrink;
        public double hor_shrink;
        public double weight;
        public bool rot_junct;
        public double rot_junct_length;
        public double[] mass_center_coord;
        public double[] reg_point;
        public double pivot_width;
        public double reg_width;
        public double payload;
        public Compat[] compat_sys;
        public Compat[] compat_bar;
        public Compat[] compat_config;
        public Stl[] STL;
        public AdditionalMechInfo additionalMechInfo { get; set; }
    }

    public class AdditionalMechInfo
    {
        public Outline2D outline2D { get; set; }
    }

    public partial class Outline2D
    {
        public Outline2DPoint[] leftSideView { get; set; }
        public Outline2DPoint[] topView { get; set; }

        /// <summary>
        /// When pinholes is null it is left out of serialized JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public PinHole2DPoint[] pinholes { get; set; }
    }

    public partial class PinHole2DPoint
    {
        public int id { get; set; }
        public HoleCenter holeCenter { get; set; }
    }

    public partial class HoleCenter
    {
        public double x { get; set; }
        public double y { get; set; }
        public double radius { get; set; }
    }

    public class Outline2DPoint
    {
        public Point2D start { get; set; }
        public Point2D end { get; set; }
    }

    public class Point2D
    {
        public Point2D(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// With a public parameterless constructor present, Newtonsoft.Json uses it and then sets x
        /// and y through their setters.
        /// </summary>
        public Point2D() { }
        public double x { get; set; }
        public double y { get; set; }
    }

    public class SysExternalSet
    {
        /// <summary>
        /// This is the value summed across systems to size the native multichannel filter and plot
        /// buffers.
        /// </summary>
        public UInt16 filt_groups_N;
        public UInt16[] filt_groups;
        public double[,] filt_groups_pos;
        public string[] filt_groups_names;
        public UInt16 groups_families_N;
        public UInt16[] groups_families;
        public string[] groups_families_names;
    }

    public class Compat
    {
        public string name;
        public double[] splay_sta;
        public double[] splay_flo;
        public String[] splay_flo_name;
        public String[] splay_sta_name;
        public bool flo_YN;
        public bool sta_YN;
    };

    public class Source
    {
        public string name;
        public Int32 nom_imp;
        public UInt16[] input_steps;
        public LFR_32 sensLFR_bandlim;
        public float[] MIV_curve;
        public Marshallers.FloatComplex[] impedance_curve;
        public Ballon[] ball;

        /// <summary>
        /// Starts sensLFR_bandlim as an empty LFR_32 so it is non-null on a new instance.
        /// </summary>
        public Source()
        {
            sensLFR_bandlim = new LFR_32();
        }
    }

    /// <summary>
    /// Same JSON mapping as LFR_32, but with Int16 data instead of float.
    /// </summary>
    public class LFR_16
    {
        [JsonProperty("_ArrayType_")]
        public string type;
        [JsonProperty("_ArraySize_")]
        public int[] size;
        [JsonProperty("_ArrayIsComplex_")]
        public int isComplex;

        [JsonProperty("_ArrayData_")]
        public Int16[,] data;
    }

    public class LFR_32
    {
        [JsonProperty("_ArrayType_")]
        public string type;
        [JsonProperty("_ArraySize_")]
        public int[] size;
        [JsonProperty("_ArrayIsComplex_")]
        public int isComplex;

        [JsonProperty("_ArrayData_")]
        public float[,] data;
    }

    public class Ballon
    {
        public string name;
        public ushort symm;
        public double[,] ang;
        public LFR_32 on_axis_LFR;
        public LFR_32 DLFRs;
    }

    public class GSouFil
    {
        public string name;
        public LFR_32 band_lim_LFR;

        /// <summary>
        /// Starts band_lim_LFR as an empty LFR_32 so it is non-null on a new instance.
        /// </summary>
        public GSouFil()
        {
            band_lim_LFR = new LFR_32();
        }
    }

    public class InpFil
    {
        public string name;
        public double[,] LIR;
        public LFR_32 LFR;
        public ushort[] band48;
    }

    public class Stl
    {
        public string filename;
        public string blob;
    }
}
