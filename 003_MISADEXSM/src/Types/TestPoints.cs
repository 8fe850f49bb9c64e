/*
 * Test point containers. AreaTestPoints holds a points matrix. AreaTestPointsSPL adds previous and
 * target SPL arrays and an audience flag. AreaSegm wraps a three-dimensional segm array.
 */
using System;

namespace MISADEX.SM.Types
{
    public class AreaTestPoints
    {
        public Double[,] points { get; set; }
    }

    public class AreaTestPointsSPL
    {
        public Double[,] points { get; set; }
        /// <summary>
        /// Nothing here ties these array lengths to the rows of points.
        /// </summary>
        public Double[] previousSPLs { get; set; }
        public Double[] targetSPLs { get; set; }
        public Boolean isAudience { get; set; }
    }

    public class AreaSegm
    {
        public Double[,,] segm { get; set; }
    }
}
