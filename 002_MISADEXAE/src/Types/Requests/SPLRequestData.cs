/*
 * Holds a reply with one integer maximum frequency, a surface list with excluded ids, and
 * Geometry, which is a string idx with a list of points.
 */
using System.Collections.Generic;
using MISADEX.SM;

namespace MISADEX.AE.Types.Requests
{
    public class CalcMaxFrequencyResponseData
    {
        public int maxFrequency { get; set; }
    }

    public class SPLRequestData
    {
        public List<Geometry> surfaces { get; set; }
        public List<string> excluded { get; set; }
    }

    public class Geometry
    {
        public string idx { get; set; }
        public List<Point3D> points { get; set; }
    }
}
