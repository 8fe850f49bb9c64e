/*
 * Two carriers keyed by an element name: one adds general presets and a resolution, and the other
 * holds the name alone.
 */
using System.Security.Policy;
using Newtonsoft.Json;

namespace MISADEX.AE.Types.Requests
{
    public class ConvertMultiBallonRequestData
    {
        public string element;
        public string[] generalPresets;
        public int resolution;
    }

    
    public class ConvertMultiBallonGetRequestData
    {
        public string element;
    }
}
