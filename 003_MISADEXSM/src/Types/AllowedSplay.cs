/*
 * Wraps one values array, so an array of AllowedSplay can give each entry a list of its own
 * length.
 */
using System;

namespace MISADEX.SM.Types
{
    public class AllowedSplay
    {
        public Double[] values;
    }
}
