using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    /// <summary>
    /// A source of a quick map under the name its excluded list gives (AcousticEngine.Calc3DdB).
    /// </summary>
    public abstract class NamedSensitivities
    {
        [JsonIgnore] public abstract string Name { get; }
    }
}
