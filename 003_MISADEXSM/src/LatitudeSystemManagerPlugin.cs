/*
 * Plugin holding a string-keyed map of speaker packs, which the controller checks for the
 * session's product key; Initialize does nothing and returns true.
 */
using MISADEX.CR.CPL;
using MISADEX.SM.Types;
using NLog;
using NLog.Targets;
using System.Collections.Generic;

namespace MISADEX.SM
{
    public class LatitudeSystemManagerPlugin : PluginBase
    {
        private object locker = new object();
        public Dictionary<string, SpeakerPacks> speakersPacks = new Dictionary<string, SpeakerPacks>();

        public override bool Initialize()
        {
            return true;
        }
    }
}
