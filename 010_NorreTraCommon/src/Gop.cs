using System;

namespace NorreTra.Common
{
    [Serializable]
    public class Gop
    {
        public Gop()
        {
            // do nothing
        }

        public Gop(uint iPeriod, uint pPeriod)
        {
            IPeriod = iPeriod;
            PPeriod = pPeriod;
        }

        /// <summary>
        /// Copies both periods, including nulls. A null g throws.
        /// </summary>
        public Gop(Gop g)
        {
            IPeriod = g.IPeriod;
            PPeriod = g.PPeriod;
        }

        public uint? IPeriod { get; set; }

        public uint? PPeriod { get; set; }
    }
}
