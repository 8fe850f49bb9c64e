/*
 * Settings for one smart cluster, and a named matrix of such clusters. SmartClusterSettings
 * derives from NamedSensitivities and overrides Name to return clusterId. The override is marked
 * [JsonIgnore], so only clusterId is written. mode is written as its enum name through
 * StringEnumConverter, and UserFilter uses the JSON key userFilter.
 */
using MISADEX.SM.Marshallers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using static MISADEX.SM.SystemManagerController;

namespace MISADEX.SM.Types
{
    public class SmartClusterSettings : NamedSensitivities
    {
        [JsonIgnore] public override string Name => clusterId;
        public double[] mainBarCoordinate { get; set; }
        public double inputGain { get; set; }
        public double inputDelay { get; set; }
        public List<SpeakerFrameSettings> lineArrayElements { get; set; }
        [JsonProperty("userFilter")] public DoubleComplex[] UserFilter { get; set; }
        public string clusterId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ClusterMode mode;
    }

    public class SmartClusterMatrix
    {
        public string matrixId { get; set; }
        public List<SmartClusterSettings> matrixElements { get; set; }
    }
}
