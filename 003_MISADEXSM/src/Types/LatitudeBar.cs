/*
 * Bar description as public fields: dimensions, weights, pivot and rigging coordinates, hole data,
 * compatibility lists, STL parts, tips, ballast and payload values. Payload data comes as the
 * parallel arrays payload_cases and payload_values, while PayloadCase holds a single name and
 * value pair.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    public class LatitudeBar
    {
        public string name;
        public double width;
        public double depth;
        public double height;
        public double front_overhang;
        public double weight;
        public double rig_added_weight;
        public double[] mass_center_coord;
        public double[] pivot_sup;
        public double[] pivot_inf;
        public double[] reg_point;
        public double pivot_width;
        public double reg_width;
        public double[] pullup_rig_coord;
        /// <summary>
        /// pullup_YN and ballast_YN are bytes but inhibit_PTV is a bool, so JSON writes the first
        /// two as numbers and the last as true or false.
        /// </summary>
        public byte pullup_YN;
        public bool inhibit_PTV;
        /// <summary>
        /// holes_N is stored apart from holes_name, rig_holes_Y and rig_holes_Z, and nothing here
        /// keeps it equal to their lengths.
        /// </summary>
        public ushort holes_N;
        public string[] holes_name;
        public double[] rig_holes_Y;
        public double[] rig_holes_Z;
        public Compat[] compat_sys;
        public Compat[] compat_config;
        public Stl[] STL;
        public double[] front_tip;
        public double[] rear_tip;
        public double[] ballast_pos;
        public double ballast_max_weight;
        public byte ballast_YN;
        public string[] payload_cases;
        public double[] payload_values;
        public AdditionalMechInfo additionalMechInfo { get; set; }
        /// <summary>
        /// These maps are null until assigned. Unlike the mechanical info classes, this class fills
        /// no Flown or Stack entries.
        /// </summary>
        public Dictionary<ClusterMode, bool> canBeFirst;
        public Dictionary<ClusterMode, bool> canBeLatest;
    }

    public class PayloadCase
    {
        public string name { get; set; }
        public double value { get; set; }
    }
}
