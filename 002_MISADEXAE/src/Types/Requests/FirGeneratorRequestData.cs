/*
 * Carries one filter with a sample rate, a tap count, a delay flag and a Tukey window setting, all
 * plain fields that are zero or null when unset.
 */
using MISADEX.SM;
using MISADEX.SM.Types;
using Newtonsoft.Json;

namespace MISADEX.AE.Types.Requests
{
    public class FirGeneratorRequestData
    {
        public int sampleRate;

        public MultiChannelFilter filter;

        public int tapsNumber;
        
        public bool includeDelay;
        
        public double tukeyWinRation;
    }
}
