/*
 * Nullable integer bounds, where null means unset. No check keeps Minimum at or below Maximum.
 */
using System;

namespace NorreTra.Common
{
    [Serializable]
    public class MinMax
    {
        public MinMax()
        {
            // do nothing
        }

        public MinMax(int min, int max)
        {
            Minimum = min;
            Maximum = max;
        }

        /// <summary>
        /// Copies both bounds, nulls included. A null argument throws.
        /// </summary>
        public MinMax(MinMax minmax)
        {
            Minimum = minmax.Minimum;
            Maximum = minmax.Maximum;
        }

        public int? Minimum { get; set; }

        public int? Maximum { get; set; }
    }
}
