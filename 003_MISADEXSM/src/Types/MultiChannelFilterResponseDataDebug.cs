/*
 * Pairs plot data with a multichannel filter result, serialized to JSON under the keys plotData
 * and filter.
 */
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    public class MultiChannelFilterResponseDataDebug
    {
        [JsonProperty("plotData")]
        public PlotData plotData;

        [JsonProperty("filter")]
        public MultiChannelFilterReal filter;
    }
}
