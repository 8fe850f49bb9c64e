using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    /// <summary>
    /// A source of a quick map under the name its excluded list gives, with its sensitivity: the
    /// input gain in dB it adds to the map's level (AcousticEngine.Calc3DdB).
    /// </summary>
    public abstract class NamedSensitivities
    {
        [JsonIgnore] public abstract string Name { get; }
        [JsonIgnore] public abstract double Sensitivity { get; }
    }
}
