/*
 * Settings for point-source array elements. Each element carries its model, presets, gains, delay,
 * polarity, channel, position and an optional complex user filter. The group adds a reference
 * coordinate, an id and its own user filter, which serializes under the key userFilter.
 */
using MISADEX.SM.Marshallers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    public class PointSourceSettings : NamedSensitivities, IElementSettings
    {
        /// <summary>
        /// Name is excluded from JSON and always returns model.
        /// </summary>
        [JsonIgnore] public override string Name => model;
        public string model { get; set; }
        public string generalPreset { get; set; }
        public string inputPreset { get; set; }
        public double ampliGain { get; set; }
        public double gain { get; set; }
        public double systemDelay { get; set; }
        public bool invertPolarity { get; set; }
        public ushort channelInd { get; set; }
        public double[] sysPos { get; set; }

        [JsonProperty(PropertyName = "userFilter")]
        public DoubleComplex[] UserFilter { get; set; }
    }

    public class PointSourcesSettings
    {
        public double[] mainRefCoordinate { get; set; }
        public List<PointSourceSettings> pointSourceArrayElements { get; set; }
        public string arrayId { get; set; }

        [JsonProperty(PropertyName = "userFilter")]
        public DoubleComplex[] UserFilter { get; set; }
    }
}
