/*
 * Reports one microphone point: its index and position, its frequency and impulse responses as
 * lists, and two delay values; Json.NET writes the fields and properties alike.
 */
using System.Collections.Generic;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Responses
{
    public class MicrophoneResponseData
    {
        public List<FrequencyDomain> frequencyResponse;
        public List<TimeDomain> impulseResponse;
        public int idx { get; set; }
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public double delayCompensationMillisec;
        public double distanceDelayMillisec;
    }
}
