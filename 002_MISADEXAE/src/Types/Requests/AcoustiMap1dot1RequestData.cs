/*
 * Carries a list of surfaces and a list of excluded names, with no logic; an unset list stays
 * null.
 */
namespace MISADEX.AE.Types.Requests
{
    using System.Collections.Generic;
    using MISADEX.SM.Types;
    using Newtonsoft.Json;

    public class AcoustiMap1dot1RequestData
    {
        public List<Geometry> surfaces { get; set; }
        
        public List<string> excluded { get; set; }    }
}
