/*
 * Geometry containers. Segment wraps a three-dimensional segm array, and the Latitude classes
 * build areas from sections and sections from segments holding Point3D lists, each item tagged by
 * a string idx. Audience variants add an AudienceMode, and LatitudeAreaWithSPL pairs test points
 * with previous and target SPL lists and an isAudience flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    public class Segment
    {
        public Double[,,] segm { get; set; }
    }

    public class LatitudeSegment
    {
        public string idx { get; set ;}
        public List<Point3D> points { get; set; }
    }

    public class LatitudeSection
    {
        public string idx { get; set; }
        /// <summary>
        /// segments is a field, unlike idx, and is null until set.
        /// </summary>
        public List<LatitudeSegment> segments;
    }

    public class LatitudeAudienceSection
    {
        public string idx { get; set; }
        public List<LatitudeSegment> segments;
        public AudienceMode audienceMode;
    }

    public class LatitudeArea
    {
        public string idx { get; set; }
        public List<LatitudeSection> sections { get; set; }
        public double priority { get; set; }
        public double areas_target_SPL { get; set; }
    }

    public class LatitudeAudienceArea
    {
        public string idx { get; set; }
        public List<Point3D> testpoints;
        public AudienceMode audienceMode;
    }

    public class LatitudeAreaWithSPL
    {
        public string idx { get; set; }
        public List<Point3D> testpoints;
        /// <summary>
        /// Nothing here ties the lengths of testpoints, previousSPLs and targetSPLs together.
        /// </summary>
        public List<double> previousSPLs;
        public List<double> targetSPLs;
        public bool isAudience;
    }
}
