/*
 * Keeps an in-memory table of client sessions keyed by a random token. CreateSession reads the key
 * entry from the auth token's payload and checks it against the plugin's speaker packs. It then
 * records that key as the plugin's current client pack and stores a LatitudeSession under a new
 * Base64 GUID. The session holds the pack and the original auth token. GetSession rejects tokens
 * absent from the table. DeleteSession removes them. The remaining methods pass on-demand system
 * loading straight to the plugin without consulting any session.
 */
using MISADEX.CR;
using MISADEX.CR.CPL;
using MISADEX.SM.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace MISADEX.SM
{
    public class LatitudeSession
    {        
        public SpeakerPack SpeakerPack { get; private set; }


        public string Token { get; private set; }

        public AutosplayEnvironmentSettings AutosplaySettings { get; set; }

        public AcousticSettings AcousticSettings { get; set; }

        /// <summary>
        /// These three dictionaries start empty for every new session.
        /// </summary>
        public Dictionary<string, LatitudeCluster> clusters = new Dictionary<string, LatitudeCluster>();
        public Dictionary<string, LatitudeCluster> subWcluster = new Dictionary<string, LatitudeCluster>();
        public Dictionary<string, SmartClusterSettings> smartClustersSettings = new Dictionary<string, SmartClusterSettings>();


        /// <summary>
        /// The token parameter is the authentication token given to CreateSession, not the Base64
        /// key the session is stored under.
        /// </summary>
        public LatitudeSession(SpeakerPack pack, string token)
        {
            SpeakerPack = pack;
            Token = token;
            AutosplaySettings = new AutosplayEnvironmentSettings();
            AcousticSettings = new AcousticSettings();
        }
    }



    [Export(typeof(SessionProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SessionProvider
    {
        /// <summary>
        /// Keyed by the Base64 session token. A concurrent dictionary is used because one shared
        /// provider serves all requests.
        /// </summary>
        ConcurrentDictionary<string, LatitudeSession> sessions;
        LatitudeSystemManagerPlugin plugin;

        public SessionProvider()
        {
            sessions = new ConcurrentDictionary<string, LatitudeSession>();
            plugin = IoC.Get<LatitudeSystemManagerPlugin>();
        }
        public string CreateSession(string token)
        {
            // If the payload is not a Dictionary<string, object>, this cast throws
            // InvalidCastException. A missing key entry throws KeyNotFoundException on the next
            // line.
            var payload = (Dictionary<string, object>)TokenManager.GetPayload(token);


            var key = (string)payload["key"];
            
            if (!plugin.speakersPacks.ContainsKey(key))
            {
                throw new UnauthorizedAccessException("A valid speaker pack was not found for the provided token");
            }

            var pack = plugin.speakersPacks[key];

            // This is a single plugin-wide field, so the session created most recently decides the
            // current pack for every client.
            plugin.CurrentClientPackKey = key;

            var sessionGuid = Guid.NewGuid();

            // A GUID is 16 bytes, so the token is always 24 Base64 characters ending in two
            // padding characters.
            var base64SessionToken = Convert.ToBase64String(sessionGuid.ToByteArray());
            
            var added = sessions.TryAdd(base64SessionToken, new LatitudeSession(pack, token));

            // TryAdd returns false only when the same token is already in the table.
            if (!added)
            {
                throw new Exception("Error creating token");
            }

            return base64SessionToken;
        }



        public void DeleteSession(string sessionToken)
        {
            LatitudeSession session = null;
            // An absent token is ignored without error. The exception arises only if the token
            // vanishes between ContainsKey and TryRemove, for example through a concurrent delete.
            if (sessions.ContainsKey(sessionToken) && !sessions.TryRemove(sessionToken, out session))
            {
                throw new Exception("Error Deleting token");
            }
        }

       
        public LatitudeSession GetSession(string token)
        {
            // The controller maps UnauthorizedAccessException to 401.
            if(!sessions.ContainsKey(token))
            {
                throw new UnauthorizedAccessException("The provided token is not valid");
            }
            
            return sessions[token];
        }

        // On Demand methods
        public void LoadSystemOnDemand(string systemName, string systemKey)
        {
            plugin.LoadSystemOnDemand(systemName, systemKey);
        }

        public void LoadSystemOnDemandFromIndex(int elementIndex, string systemKey)
        {
            plugin.LoadSystemOnDemandFromIndex(elementIndex,systemKey);
        }

        public List<string> GetSystemsInMemory()
        {
            return plugin.GetSystemsInMemory();
        }
    }
}
