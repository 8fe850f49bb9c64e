/*
 * Two request shapes for a cluster map: surfaces built from Geometry point lists, filters,
 * acoustic settings and the sources grouped as clusters, SubW clusters and point sources.
 */
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class CalcClusterMapRequestData
    {
        public List<Geometry> surfaces;
        public MultiChannelFilter[] filters;
        public NewAcousticSettings acousticSettings;

        public SmartClusterSettings[] clusters;
        public SubWClusterSettings[] subs;
        public PointSourcesSettings[] pointSources;

        /// <summary>
        /// Arrives as a JSON object whose keys are strings and whose values must be integers.
        /// </summary>
        public Dictionary<string, int> clustersFiltersMapping;
    }

    /// <summary>
    /// Same members as CalcClusterMapRequestData plus matrixes, exposed as properties instead of
    /// fields; Json.NET binds both forms the same way.
    /// </summary>
    public class CalcClusterMapMatrixRequestData
    {
        public List<Geometry> surfaces { get; set; }
        public MultiChannelFilter[] filters { get; set; }
        public NewAcousticSettings acousticSettings { get; set; }
        public SmartClusterMatrix[] matrixes { get; set; }

        public SmartClusterSettings[] clusters { get; set; }
        public SubWClusterSettings[] subs { get; set; }
        public PointSourcesSettings[] pointSources { get; set; }

        public Dictionary<string, int> clustersFiltersMapping { get; set; }
    }
}
