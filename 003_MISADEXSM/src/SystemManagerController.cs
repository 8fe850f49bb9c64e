/*
 * Web API controller that answers questions about the speaker pack of the caller's bearer-token
 * session. It lists the pack's systems, bars and configurations, streams STL files decoded from
 * base64, and returns mechanical info keyed by element name. It also works out which cluster
 * layouts fit between two given neighbouring sections. Each action reads Session.SpeakerPack
 * through the session provider, answers UnauthorizedAccessException with 401 and every other
 * exception with 403. Compatibles parses the array mode, then runs fillCompatibility once over
 * systems and once over configurations, each against the bars. fillCompatibility tests each
 * adjacency with IsCompatibile, which reads the next-element angle tables and the first/last
 * flags, and throws when the plugin has no pack for the product key.
 */
using MISADEX.CR.CPL;
using MISADEX.SM.Types;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;

namespace MISADEX.SM
{
    /// <summary>
    /// Controller that exposes the systems, bars, configurations and mechanical information of the session's speaker pack.
    /// </summary>
    [RoutePrefix("api/v1/sm")]
    public class SystemManagerController : ControllerBase
    {
        /// <summary>
        /// Plugin resolved in the constructor; only its speakersPacks map is read, by
        /// IsCompatibile, to check that a pack exists for the product key.
        /// </summary>
        private LatitudeSystemManagerPlugin systemManager;
        /// <summary>
        /// Resolves sessions; the Session property calls GetSession with the request's Token on
        /// every access, so an action that reads Session several times fetches it each time.
        /// </summary>
        private SessionProvider provider;

        /// <summary>
        /// Session in use.
        /// </summary>
        /// <value>API session instance.</value>
        private LatitudeSession Session => provider.GetSession(Token);

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemManagerController"/> class.
        /// </summary>
        public SystemManagerController()
        {
            // Both dependencies come from the container when the controller is constructed and are
            // then shared by all of its actions.
            systemManager = IoC.Get<LatitudeSystemManagerPlugin>();
            provider = IoC.Get<SessionProvider>();
        }

        /// <summary>
        /// Returns the pack's systems collection serialized as stored, while the bar and
        /// configuration lists below are reduced to names.
        /// </summary>
        [Route("availableSystems")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage AvailableSystems()
        {
            // Every action here follows this pattern: UnauthorizedAccessException becomes 401, and
            // any other failure becomes 403 with no body, for example a null session or pack or a
            // missing key. Both cases are logged first.
            try
            {
                Log.Debug("[GET] Available Systems ");
                return Utils.JsonToHttpResponseFormatter(Session.SpeakerPack.systems, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Each bar is reduced to its name, so the response is a list of strings in the pack's
        /// order.
        /// </summary>
        [Route("availableBars")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage AvailableBars()
        {
            try
            {
                Log.Debug("[GET] Available Bars ");
                return Utils.JsonToHttpResponseFormatter(Session.SpeakerPack.bars.Select(p => p.name), HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Configuration names come from mecConfig, the same list Compatibles uses for its
        /// configurations pass.
        /// </summary>
        [Route("availableConfigurations")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage AvailableConfigurations()
        {
            try
            {
                Log.Debug("[GET] Available Configurations");
                return Utils.JsonToHttpResponseFormatter(Session.SpeakerPack.mecConfig.Select(p => p.name), HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// system is used directly as a key into the stls map; an unknown key throws
        /// KeyNotFoundException, which is answered with 403.
        /// </summary>
        [Route("availableStls/{system}")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage AvailableStls(string system)
        {
            try
            {
                Log.Debug("[GET] Available STLS system/bar {0} ", system);
                return Utils.JsonToHttpResponseFormatter(Session.SpeakerPack.stls[system], HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Looks the file name up across every STL group and returns the decoded blob as
        /// application/octet-stream instead of JSON.
        /// </summary>
        [Route("stl/{stlname}")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage GetStl(string stlname)
        {
            try
            {
                Log.Debug("[GET] Available STLS stlname {0} ", stlname);
                var key = string.Empty;
                // The loop leaves key on the first group that holds stlname. Example: group A
                // holds x.stl and group B holds y.stl, and y.stl is requested: key becomes A with
                // no match, then B with a match, and the loop breaks. If no group matches, key
                // ends on the last group visited, the lookup below yields null and reading blob
                // throws, giving 403. With no groups at all, the indexer below throws instead.
                foreach (KeyValuePair<string, Stl[]> item in Session.SpeakerPack.stls)
                {
                    key = item.Key;
                    if (item.Value.FirstOrDefault(x => x.filename == stlname) is Stl)
                    {
                        break;
                    }
                }
                // The chosen group is searched a second time to get the entry; a blob that is not
                // valid base64 makes Convert.FromBase64String throw FormatException, also answered
                // with 403.
                var streamStl = new MemoryStream(Convert.FromBase64String(Session.SpeakerPack.stls[key].FirstOrDefault(x => x.filename == stlname).blob));
                var resultSTL = new HttpResponseMessage(HttpStatusCode.OK);
                // StreamContent takes the memory stream and disposes it together with the response
                // content.
                resultSTL.Content = new StreamContent(streamStl);
                resultSTL.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                return resultSTL;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        [Route("mechanical-info/bars")]
        [ResponseType(typeof(Dictionary<string, LatitudeBarMechanicalInfo>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage MechanicalInfoBar()
        {
            try
            {
                // Keyed by bar name; Dictionary.Add throws on a repeated name, so a pack with two
                // bars of the same name makes this action answer 403.
                var retMeInfo = new Dictionary<string, LatitudeBarMechanicalInfo>();
                foreach (var item in Session.SpeakerPack.mecBars)
                {
                    retMeInfo.Add(item.name, item);
                }
                return Utils.JsonToHttpResponseFormatter(retMeInfo, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        [Route("mechanical-info/systems")]
        [ResponseType(typeof(Dictionary<string, LatitudeSysMechanicalInfo>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage MechanicalInfoSys()
        {
            try
            {
                // Same name-keyed map for system mechanical info; two systems sharing a name fail
                // the same way.
                var retMeInfo = new Dictionary<string, LatitudeSysMechanicalInfo>();
                foreach (var item in Session.SpeakerPack.mecSys)
                {
                    retMeInfo.Add(item.name, item);
                }
                return Utils.JsonToHttpResponseFormatter(retMeInfo, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        [Route("mechanical-info/configurations")]
        [ResponseType(typeof(Dictionary<string, LatitudeSysMechanicalInfo>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage MechanicalInfoConfigurations()
        {
            try
            {
                // Keyed by configuration name from mecConfig, with the same failure on duplicate
                // names.
                var retMeInfo = new Dictionary<string, LatitudeConfigurationInfo>();
                foreach (var item in Session.SpeakerPack.mecConfig)
                {
                    retMeInfo.Add(item.name, item);
                }
                return Utils.JsonToHttpResponseFormatter(retMeInfo, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// The sections and mode arrive in the request body; the reply maps "systems" and
        /// "configurations" to the layouts found for each.
        /// </summary>
        [Route("compatibles")]
        [ResponseType(typeof(Dictionary<string, List<ClusterConfiguration>>))]
        [HttpPut]
        [BearerTokenFilter]
        public HttpResponseMessage Compatibles(SectionsConfiguration configuration)
        {
            try
            {
                Log.Info("[GET] Compatibles");
                var ret = new Dictionary<string, List<ClusterConfiguration>>();
                // Enum.Parse ignores case, so "float" and "FLOAT" both give Float; an unknown or
                // null arrayMode, or a missing body, throws and ends in 403.
                ClusterMode mode = (ClusterMode)Enum.Parse(typeof(ClusterMode), configuration.arrayMode, true);
                // The three typed collections are copied into lists of the shared interface so
                // fillCompatibility and IsCompatibile can treat systems, configurations and bars
                // alike.
                var systems = new List<ILatitudeMechanicalInfo>();
                systems.AddRange(Session.SpeakerPack.mecSys);
                var configs = new List<ILatitudeMechanicalInfo>();
                configs.AddRange(Session.SpeakerPack.mecConfig);
                var bars = new List<ILatitudeMechanicalInfo>();
                bars.AddRange(Session.SpeakerPack.mecBars);

                // Configurations go through the same search as systems, each pass against the same
                // bars. IsCompatibile throws UnauthorizedAccessException when the pack is missing,
                // which returns 401. When systems, configurations and bars are all empty, it is
                // never called and both lists come back empty.
                var systemList = fillCompatibility(configuration, systems, bars, mode);
                var configList = fillCompatibility(configuration, configs, bars, mode);
                ret.Add("systems", systemList);
                ret.Add("configurations", configList);
                return Utils.JsonToHttpResponseFormatter(ret, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error("[GET] Compatibles ERROR {0}", ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Builds every layout that fits between prevSection and nextSection from four shapes,
        /// appended in this order: a lone system; a system then a pullback bar; a flying bar then a
        /// system; and a flying bar, system and pullback bar. Each adjacent pair is tested with
        /// IsCompatibile, and angle lists are copied from the next tables for the mode; nothing is
        /// deduplicated.
        /// </summary>
        private List<ClusterConfiguration> fillCompatibility(SectionsConfiguration configuration, List<ILatitudeMechanicalInfo> systems, List<ILatitudeMechanicalInfo> bars, ClusterMode mode)
        {
            var retConfig = new List<ClusterConfiguration>();

            // Names are resolved in total with bars first, so a neighbour can be either kind, and
            // a bar sharing a system's name is the element found. A non-null prevSection missing
            // from total never matches, so no layout is returned for it.
            var total = new List<ILatitudeMechanicalInfo>();
            total.AddRange(bars);
            total.AddRange(systems);

            foreach (var sys in systems)
            {
                // A null prevSection means the system opens the cluster and its canBeFirst flag
                // for the mode decides; otherwise prevSection's next table must hold a non-empty
                // angle list for the system.
                if (IsCompatibile(configuration.prevSection, sys.name, total, mode))
                {
                    // Likewise, a null nextSection means the system closes the cluster, decided by
                    // its canBeLatest flag.
                    if (IsCompatibile(sys.name, configuration.nextSection, total, mode))
                    {
                        var subSys = new ClusterSection() { Name = sys.name, Type = "system" };
                        var nextAngles = sys.next;
                        // The lone system is offered only when its next table lists the system
                        // itself. Its self angles fill both lists: for example, self names "a" and
                        // "b" with Float values 2 and 4 give splayAngles and nextSplayAngles each
                        // holding a=2 and b=4.
                        if (nextAngles.ContainsKey(sys.name))
                        {
                            if (mode == ClusterMode.Float)
                            {
                                // The loop is bounded by the name array, so the value array must
                                // be at least as long or indexing throws and the request gets 403.
                                for (int i = 0; i < nextAngles[sys.name].splay_flo_name.Length; i++)
                                {
                                    subSys.splayAngles.Add(new SplayAngle()
                                    { Name = nextAngles[sys.name].splay_flo_name[i] , Value = nextAngles[sys.name].splay_flo[i] });
                                    subSys.nextSplayAngles.Add(new SplayAngle()
                                    { Name = nextAngles[sys.name].splay_flo_name[i] , Value = nextAngles[sys.name].splay_flo[i] });
                                }
                            }
                            else if (mode == ClusterMode.Stack)
                            {
                                for (int i = 0; i < nextAngles[sys.name].splay_sta_name.Length; i++)
                                {
                                    subSys.splayAngles.Add(new SplayAngle()
                                    { Name = nextAngles[sys.name].splay_sta_name[i], Value = nextAngles[sys.name].splay_sta[i] });
                                    subSys.nextSplayAngles.Add(new SplayAngle()
                                    { Name = nextAngles[sys.name].splay_sta_name[i], Value = nextAngles[sys.name].splay_sta[i] });
                                }
                            }
                            // Added once both checks pass and the self entry exists; if the mode
                            // is neither Float nor Stack, both angle lists stay empty.
                            retConfig.Add(new ClusterConfiguration() { System = subSys });
                        }
                    }
                    // This runs for every system accepted after prevSection, whether or not the
                    // lone-system test above passed. The bar is checked as the element after
                    // the system and before nextSection.
                    foreach (var bar in bars)
                    {
                        // Requires system-to-bar, bar-to-nextSection and the system's self entry.
                        // The first test checks the system's next table for the bar, which is why
                        // the bar angles below can be read from sys.next[bar.name].
                        if (IsCompatibile(sys.name, bar.name, total, mode) && IsCompatibile(bar.name, configuration.nextSection, total, mode) && sys.next.ContainsKey(sys.name))
                        {
                            var subSys = new ClusterSection() { Name = sys.name, Type = "system" };
                            if (mode == ClusterMode.Float)
                            {
                                // Only the first self angle is offered as the entry angle when a
                                // pullback bar follows. The full self list still goes to
                                // nextSplayAngles. This indexing throws if the self entry has an
                                // empty array for the mode.
                                subSys.splayAngles.Add(new SplayAngle()
                                { Name = sys.next[sys.name].splay_flo_name[0], Value = sys.next[sys.name].splay_flo[0] });
                                for (int i = 0; i < sys.next[sys.name].splay_flo_name.Length; i++)
                                {
                                    subSys.nextSplayAngles.Add(new SplayAngle()
                                    { Name = sys.next[sys.name].splay_flo_name[i], Value = sys.next[sys.name].splay_flo[i] });
                                }
                            }
                            else if (mode == ClusterMode.Stack)
                            {
                                subSys.splayAngles.Add(new SplayAngle()
                                { Name = sys.next[sys.name].splay_sta_name[0], Value = sys.next[sys.name].splay_sta[0] });
                                for (int i = 0; i < sys.next[sys.name].splay_sta_name.Length; i++)
                                {
                                    subSys.nextSplayAngles.Add(new SplayAngle()
                                    { Name = sys.next[sys.name].splay_sta_name[i], Value = sys.next[sys.name].splay_sta[i] });
                                }
                            }
                            // The pullback bar's angles come from the system's next entry for that
                            // bar, not from the bar's own table, and its nextSplayAngles stay
                            // empty.
                            var subBar = new ClusterSection() { Name = bar.name, Type = "pullback-bar" };
                            if (mode == ClusterMode.Float)
                            {
                                for (int i = 0; i < sys.next[bar.name].splay_flo_name.Length; i++)
                                {
                                    subBar.splayAngles.Add(new SplayAngle()
                                    { Name = sys.next[bar.name].splay_flo_name[i], Value = sys.next[bar.name].splay_flo[i] });
                                }
                            }
                            else if (mode == ClusterMode.Stack)
                            {
                                for (int i = 0; i < sys.next[bar.name].splay_sta_name.Length; i++)
                                {
                                    subBar.splayAngles.Add(new SplayAngle()
                                    { Name = sys.next[bar.name].splay_sta_name[i], Value = sys.next[bar.name].splay_sta[i] });
                                }
                            }


                            retConfig.Add(new ClusterConfiguration() { System = subSys, NextBar = subBar });
                        }
                    }
                }
            }

            // Flying-bar shapes: prevSection must accept the bar, the bar's next table must list
            // the system, and the system must list itself.
            foreach (var bar in bars)
            {
                if (IsCompatibile(configuration.prevSection, bar.name, total, mode))
                {
                    foreach (var sys in systems)
                    {
                        if (IsCompatibile(bar.name, sys.name, total, mode) && sys.next.ContainsKey(sys.name))
                        {
                            if (IsCompatibile(sys.name, configuration.nextSection, total, mode))
                            {
                                // The flying bar always gets one fixed 0° angle rather than angles
                                // read from a table.
                                var prevBar = new ClusterSection() { Name = bar.name, Type = "flying-bar" };
                                prevBar.splayAngles.Add(new SplayAngle() { Name = "0°", Value = 0 });
                                var subSys = new ClusterSection() { Name = sys.name, Type = "system" };
                                if (mode == ClusterMode.Float)
                                {
                                    // Entry angles into the system come from the bar's next entry
                                    // for it, present because IsCompatibile(bar, sys) passed. This
                                    // loop is bounded by the value array, so the name array must
                                    // be at least as long.
                                    for (int i = 0; i < bar.next[sys.name].splay_flo.Length; i++)
                                    {
                                        subSys.splayAngles.Add(new SplayAngle()
                                        { Name = bar.next[sys.name].splay_flo_name[i], Value = bar.next[sys.name].splay_flo[i] });
                                    }
                                    // The self angles come from sys.next[sys.name], whose
                                    // presence was checked together with bar-to-system
                                    // compatibility above.
                                    for (int i = 0; i < sys.next[sys.name].splay_flo.Length; i++)
                                    {
                                        subSys.nextSplayAngles.Add(new SplayAngle()
                                        { Name = sys.next[sys.name].splay_flo_name[i], Value = sys.next[sys.name].splay_flo[i] });
                                    }
                                }
                                else if (mode == ClusterMode.Stack)
                                {
                                    for (int i = 0; i < bar.next[sys.name].splay_sta.Length; i++)
                                    {
                                        subSys.splayAngles.Add(new SplayAngle()
                                        { Name = bar.next[sys.name].splay_sta_name[i], Value = bar.next[sys.name].splay_sta[i] });
                                    }
                                    for (int i = 0; i < sys.next[sys.name].splay_sta.Length; i++)
                                    {
                                        subSys.nextSplayAngles.Add(new SplayAngle()
                                        { Name = sys.next[sys.name].splay_sta_name[i], Value = sys.next[sys.name].splay_sta[i] });
                                    }
                                }
                                // Flying bar and system only; NextBar stays null.
                                retConfig.Add(new ClusterConfiguration() { PrevBar = prevBar, System = subSys });
                            }
                            // Runs whether or not the system may close the cluster, and tries
                            // every bar as the pullback bar, including the flying bar itself.
                            foreach (var nBar in bars)
                            {
                                if (IsCompatibile(sys.name, nBar.name, total, mode) && IsCompatibile(nBar.name, configuration.nextSection, total, mode))
                                {
                                    // The flying-bar and system sections are rebuilt for each
                                    // pullback bar, so each configuration holds its own objects.
                                    var prevBar = new ClusterSection() { Name = bar.name, Type = "flying-bar" };
                                    prevBar.splayAngles.Add(new SplayAngle() { Name = "0°", Value = 0 });
                                    var subSys = new ClusterSection() { Name = sys.name, Type = "system" };
                                    if (mode == ClusterMode.Float)
                                    {
                                        for (int i = 0; i < bar.next[sys.name].splay_flo.Length; i++)
                                        {
                                            subSys.splayAngles.Add(new SplayAngle()
                                            { Name = bar.next[sys.name].splay_flo_name[i], Value = bar.next[sys.name].splay_flo[i] });
                                        }
                                        for (int i = 0; i < sys.next[sys.name].splay_flo.Length; i++)
                                        {
                                            subSys.nextSplayAngles.Add(new SplayAngle()
                                            { Name = sys.next[sys.name].splay_flo_name[i], Value = sys.next[sys.name].splay_flo[i] });
                                        }
                                    }
                                    else if (mode == ClusterMode.Stack)
                                    {
                                        for (int i = 0; i < bar.next[sys.name].splay_sta.Length; i++)
                                        {
                                            subSys.splayAngles.Add(new SplayAngle()
                                            { Name = bar.next[sys.name].splay_sta_name[i], Value = bar.next[sys.name].splay_sta[i] });
                                        }
                                        for (int i = 0; i < sys.next[sys.name].splay_sta.Length; i++)
                                        {
                                            subSys.nextSplayAngles.Add(new SplayAngle()
                                            { Name = sys.next[sys.name].splay_sta_name[i], Value = sys.next[sys.name].splay_sta[i] });
                                        }
                                    }
                                    var nextBar = new ClusterSection() { Name = nBar.name, Type = "pullback-bar" };
                                    if (mode == ClusterMode.Float)
                                    {
                                        // As in the system-then-bar shape, pullback angles are
                                        // read from the system's next entry for that bar.
                                        for (int i = 0; i < sys.next[nBar.name].splay_flo_name.Length; i++)
                                        {
                                            nextBar.splayAngles.Add(new SplayAngle()
                                            { Name = sys.next[nBar.name].splay_flo_name[i], Value = sys.next[nBar.name].splay_flo[i] });
                                        }
                                    }
                                    else if (mode == ClusterMode.Stack)
                                    {
                                        for (int i = 0; i < sys.next[nBar.name].splay_sta_name.Length; i++)
                                        {
                                            nextBar.splayAngles.Add(new SplayAngle()
                                            { Name = sys.next[nBar.name].splay_sta_name[i], Value = sys.next[nBar.name].splay_sta[i] });
                                        }
                                    }
                                    // Full three-part layout: flying bar, system, pullback bar.
                                    retConfig.Add(new ClusterConfiguration() { PrevBar = prevBar, System = subSys, NextBar = nextBar });
                                }
                            }
                        }
                    }
                }
            }


            return retConfig;
        }

        /// <summary>
        /// Tells whether curr may directly follow prev in the given mode. A null prev asks whether
        /// curr may open the cluster, and a null curr whether prev may close it. Otherwise prev,
        /// found by name in elements, must have a next entry for curr with a non-empty angle array
        /// for the mode.
        /// </summary>
        private bool IsCompatibile(string prev, string curr, List<ILatitudeMechanicalInfo> elements, ClusterMode mode)
        {
            // The pack check runs on every call; with no pack for the product key it throws
            // UnauthorizedAccessException, which Compatibles answers with 401.
            var productKey = GetProductKey();
            if (systemManager.speakersPacks.ContainsKey(productKey))
            {
                if (prev is null)
                {
                    // If curr is not found, control falls through to the checks below rather than
                    // returning here.
                    var elem = elements.FirstOrDefault(x => x.name == curr);
                    if (elem is ILatitudeMechanicalInfo)
                    {
                        return elem.canBeFirst[mode];
                    }
                }
                if (curr is null)
                {
                    var elem = elements.FirstOrDefault(x => x.name == prev);
                    if (elem is ILatitudeMechanicalInfo)
                    {
                        return elem.canBeLatest[mode];
                    }
                }
                if (elements.FirstOrDefault(x => x.name == prev) is ILatitudeMechanicalInfo prevMec)
                {
                    // Any mode other than Float is tested against the stack arrays. Example: if
                    // prev's entry for curr has an empty float array and one stack angle, the pair
                    // passes in Stack and fails in Float.
                    if (mode == ClusterMode.Float)
                    {
                        return prevMec.next.ContainsKey(curr) && prevMec.next[curr].splay_flo.Length != 0;
                    }
                    else
                    {
                        return prevMec.next.ContainsKey(curr) && prevMec.next[curr].splay_sta.Length != 0;
                    }
                }
                // Reached when prev is not among elements.
                return false;
            }
            else
            {
                throw new UnauthorizedAccessException("no speacker pack exist");
            }
        }

        #region Models
        /// <summary>
        /// Sections that surround the cluster whose compatible configurations are requested.
        /// </summary>
        public class SectionsConfiguration
        {
            /// <summary>
            /// Gets or sets the array mode.
            /// </summary>
            /// <value>The array mode.</value>
            public string arrayMode { get; set; }

            /// <summary>
            /// Gets or sets the previous section.
            /// </summary>
            /// <value>The previous section.</value>
            public string prevSection { get; set; }

            /// <summary>
            /// Gets or sets the next section.
            /// </summary>
            /// <value>The next section.</value>
            public string nextSection { get; set; }
        }

        /// <summary>
        /// One candidate layout. System is set in every layout that fillCompatibility builds, while
        /// PrevBar and NextBar stay null when the layout has no flying or pullback bar.
        /// </summary>
        public class ClusterConfiguration
        {
            /// <summary>
            /// Gets or sets the previous bar.
            /// </summary>
            /// <value>The previous bar.</value>
            [Newtonsoft.Json.JsonProperty("prevBar")]
            public ClusterSection PrevBar { get; set; }

            /// <summary>
            /// Gets or sets the selected system.
            /// </summary>
            /// <value>The selected system.</value>
            [Newtonsoft.Json.JsonProperty("system")]
            public ClusterSection System { get; set; }

            /// <summary>
            /// Gets or sets the next bar.
            /// </summary>
            /// <value>The next bar.</value>
            [Newtonsoft.Json.JsonProperty("nextBar")]
            public ClusterSection NextBar { get; set; }
        }

        /// <summary>
        /// One element of a layout. Type is "system", "flying-bar" or "pullback-bar" as set in
        /// fillCompatibility, and nextSplayAngles, sent as selfSplayAngles, is filled only for
        /// systems.
        /// </summary>
        public class ClusterSection
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>The name.</value>
            [Newtonsoft.Json.JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>The type.</value>
            [Newtonsoft.Json.JsonProperty("type")]
            public string Type { get; set; }

            /// <summary>
            /// Gets or sets the splay angles.
            /// </summary>
            /// <value>The splay angles.</value>
            [Newtonsoft.Json.JsonProperty("splayAngles")]
            public List<SplayAngle> splayAngles { get; set; }

            /// <summary>
            /// Gets or sets the splay angles towards the same element.
            /// </summary>
            /// <value>The splay angles towards the same element.</value>
            [Newtonsoft.Json.JsonProperty("selfSplayAngles")]
            public List<SplayAngle> nextSplayAngles { get; set; }

            /// <summary>
            /// Both lists start empty, so fillCompatibility can add to them directly and a section
            /// without angles holds an empty list rather than null.
            /// </summary>
            public ClusterSection()
            {
                splayAngles = new List<SplayAngle>();
                nextSplayAngles = new List<SplayAngle>();
            }
        }

        /// <summary>
        /// One named angle; fillCompatibility pairs the name and value found at the same index of
        /// the name and value arrays, apart from the fixed 0° entry of a flying bar.
        /// </summary>
        public class SplayAngle
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>The name.</value>
            [Newtonsoft.Json.JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            [Newtonsoft.Json.JsonProperty("value")]
            public double Value { get; set; }
        }

        #endregion

    }
}
