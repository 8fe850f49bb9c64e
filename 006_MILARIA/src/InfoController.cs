/*
 * Serves two GET endpoints under the info prefix: one returns a hard-coded HTML release history
 * and the other a JSON status report. Both read the file version of the running assembly the same
 * way, so the page header and the status payload show the same version string. The status endpoint
 * also reports the elapsed time of the static Bootstrapper.watch, the OS platform and the name of
 * each plugin IoC.GetAll returns. It turns any exception into a bodiless status response instead
 * of letting it leave the action.
 */
using MISADEX.CR.CPL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;

namespace MILARIA
{
    /// <summary>
    /// Attribute routing joins this prefix with each action's Route value, so the two actions
    /// answer GET requests at info/changelog and info/alive-check.
    /// </summary>
    [RoutePrefix("info")]
    public class InfoController : ControllerBase
    {
        // Show a list of every single physic version ever made of soft
        [Route("changelog"), HttpGet]
        public HttpResponseMessage Changelog()
        {
            // Reads the file version resource of the executing assembly, not the version in its
            // assembly name; if the file carries no such resource, FileVersion is null and the
            // header below prints just "v", because interpolation turns null into an empty string.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            // A new HttpResponseMessage starts with status 200 OK, and no path in this action
            // changes it, so every page is served as a success.
            var response = new HttpResponseMessage();
            // The whole page is rebuilt by appending to this string on every request; nothing is
            // cached between calls, so the header always reflects the version read just above.
            var cLog = string.Empty;

            cLog += $"<h1>Latitude Backend Changelog - Current version v{version}</h1>";

            // Each release block follows one pattern: an h2 holding the version label, then a ul
            // with one li per change, closed before the next block starts, so a new release is
            // added by copying a whole block.
            cLog += "<h2>v2.5.4.2</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed error when validating MCF multisection request";
            cLog += "</li>";
            cLog += "</ul>";

            // Blocks appear on the page in exactly the order they are appended here; nothing sorts
            // them by version or merges blocks that share a heading.
            cLog += "<h2>v2.5.4.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Update AutosplayOptimizer functionalities";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.5.4.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Recompiled MCF 3D library for changes and bug fixes.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Recompiled Cluster Geometric Engine library for bug fixes.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Recompiled Mechanical Engine library for bug fixes.";
            cLog += "</li>";
            cLog += "<li>";
            // Library versions inside an entry are literal text only; this code does not compare
            // them with the native libraries actually loaded.
            cLog += "Native libraries updates: multi_channel_filtering_3d (v1.2.0.4), calc_array_geom (2.4.8.0), mech_wrap_auto (2.1.1.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.5.3.1</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Support avoid and double zone for new Autosplay.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.5.3.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Recompiled MCF 2D library for changes and bug fixes.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: multichannel_filtering_section (v2.8.5.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.5.2.1</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Recompiled Cluster Geometric Engine native library for fixes to auto-placement.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Recompiled MCF 2D library for changes and bug fixes.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: multichannel_filtering_section (v2.8.4.5), calc_array_geom (v2.4.7.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.5.1.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added support for mixed scenarios with VLA matrixes and VLAs.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.5.0.6</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added support for VLA matrixes and horizontal array of point sources.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: calc_array_geom (v2.3.0.0), multi_channel_filtering_3d (v1.1.0.2), venue_geom_engine (v1.0.0.1).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.4.9.9</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added a new endpoint for an improved acoustic autosplay calculation.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.3.1.3</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added new multichannel-filtering-multi-section endpoint for MCF filtering with external SPL targets.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: multichannel_filtering_section (v2.8.1.4).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.3.4</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed on demand loading of subs with multiple DAL folders.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.3.3</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed small memory leaks in several endpoints.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.3.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed mic-response with multiple filters.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.2.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Native libraries updates: calc_array_geom (v2.2.1.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.1.5</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Renamed MCF3D endpoint.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.3.0.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added new endpoint for the MCF multi section.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: multichannel_filtering_section (v2.8.0.1).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.1.4</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added audience area details to MCF3D response.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.1.3</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added new endpoint for the 3D MCF calculation for line arrays.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: added new native library multi_channel_filtering_3d (v1.0.0.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.1.2</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Specific request data for calculation of cluster map.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.1.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "New endpoint for calculation of cluster map.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "New controller for acoustical parameters.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.2.0.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Upgraded .NET framework version to v4.8.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Upgraded vulnerable nuget packages.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.1.5.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added support for polarity to electrical settings of point sources.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: calc_array_geom (v2.2.0.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.1.4.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed a balloon conversion caching issue affecting general presets with different resolution values.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.1.3.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed MCF edge case issues for mixed arrays containing transition bars.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.1.2.1</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed issues in frequency-response and mic-response endpoints with multi-section MCF filters and mixed arrays.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: calc_omni (v2.3.0.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.1.1.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed MCF issues with mixed arrays containing transition and end bars.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.1.0.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Improved management of database cache for mechanical data.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.13.1</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed MCF issue with sections in ignore mode (CNT-182).";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Added check to prevent MCF calculation if there is only one channel (CNT-191).";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Fixed MCF issue with sections in avoid mode (CNT-185).";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: multichannel_filtering_section (v2.7.3.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.10.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed data type of sample rate for mic-response and multichannel-filtering endpoints.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Native libraries updates: calc_array_geom (v2.1.0.0), calc_omni (v2.2.0.0), multichannel_filtering_section (v2.5.0.0).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.9.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Improved acoustic autosplay results.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Added acoustic export information to acoustic autosplay response payload.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.8.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed MCF multi section bug for mixed arrays.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.7.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed MCF multi section bug for arrays containing transition bars.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.6.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Recompiled MCF native library to solve a delay issue.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.5.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed a bug in the MCF wrapper to solve an issue related to sources with multiple channels.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Recompiled MCF native library to solve a marshalling issue related to the BOXES data structure.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.4.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Recompiled MCF native library to solve issues related to complex sources.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.3.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed the autoshade call after applying acoustic autosplay with sixth degree of freedom.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.2.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Exposed new composite presets from DAL files in configuration endpoints.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.1.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Exposed backend startup state via Websocket.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Fixed calc-max-frequency endpoint to be completely stateless.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v2.0.0.0</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed multisection MCF when mixing speakers and subs in arrays.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Fixed on demand loading of systems by index (subwoofers) when there are multiple dal folders.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Fixed calc-align-delay endpoint to be completely stateless.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Added support for sixth degree of freedom.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Added new database cache for mechanical data.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Added new startup scripts for Windows and MacOs to support the new database cache.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.188</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Pinhole property is not serialized if not present.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Exposed missing pinholes and outline2d properties for frames.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.187</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed flip pivot upper/lower.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.186</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed bug in the on demand loading process for subwoofers.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.185</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added new endpoint scaling-signal.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.184</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Fixed type of request parameter for mic-response endpoint.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.183</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Reactivated number of loudspeakers vs number of sections check on autosplay.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.182</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Improved the performance of the SPL endpoint.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.181</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "New multi-section MCF.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Fixed -infinity issue on autoshade endpoint.";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.180</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Added on demand loading logic for speakers and subwoofers.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Updated wrapper for new version of acoustic autosplay (2023).";
            cLog += "</li>";
            cLog += "</ul>";

            cLog += "<h2>v1.9.2.179</h2>";
            cLog += "<ul>";
            cLog += "<li>";
            cLog += "Exposed new mechanical properties from DAL files to frames.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Exposed new Outline2D section for frames and systems.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "Porting of autoshade endpoint from backend V1 to V2.";
            cLog += "</li>";
            cLog += "<li>";
            cLog += "New acoustic autosplay endpoint.";
            cLog += "</li>";
            cLog += "</ul>";

            // Entry text goes into the page raw, with no HTML encoding, so a character such as <
            // or & inside an entry is read by the browser as markup.
            response.Content = new StringContent(cLog);
            // StringContent starts out as text/plain with a UTF-8 charset; replacing the header
            // with a bare text/html value makes browsers render the markup, and it also drops that
            // charset parameter, while the body bytes stay UTF-8.
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html");

            return response;
        }

        [Route("alive-check"), HttpGet]
        public HttpResponseMessage AliveCheck()
        {
            // Every step that builds the payload sits inside the try, so a failure in any of them
            // ends in a bodiless status response rather than an exception leaving the action.
            try
            {
                // The call is logged before any work is done, so a request still leaves a log
                // entry when building the payload fails.
                Log.Debug("[GET] alive-check");

                // ExpandoObject gains members by plain assignment, so the names assigned below
                // (version, up_time, platform, plugins) are the only members the object carries
                // when it is handed on.
                dynamic json = new System.Dynamic.ExpandoObject();

                // This is the same lookup Changelog uses, so the two endpoints report an identical
                // version string.
                var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                json.version = version;
                // Whatever Elapsed returns from the static Bootstrapper.watch is read at the
                // moment of the request, so two calls report growing values only while that watch
                // keeps running.
                json.up_time = Bootstrapper.watch.Elapsed;
                // Platform is a PlatformID enum value, so ToString yields its member name, for
                // example Win32NT on Windows.
                json.platform = Environment.OSVersion.Platform.ToString();

                // The list starts out empty and only Add fills it, so if IoC.GetAll yields no
                // plugins the payload still carries an empty list, not null.
                var plugins = IoC.GetAll<ILatitudePlugin>();
                var pluginNames = new List<string>();

                foreach (var p in plugins)
                {
                    // Only each plugin's Name is kept, in enumeration order, and duplicates are
                    // not removed, so two plugins sharing a Name appear twice.
                    pluginNames.Add(p.Name);
                }

                json.plugins = pluginNames;

                return Utils.JsonToHttpResponseFormatter(json);
            }
            catch (UnauthorizedAccessException uae)
            {
                // Unauthorized access is logged and mapped to 401 with no body; this clause must
                // stay above the general Exception clause, because C# rejects a catch that follows
                // one for its base type.
                Log.Error(uae);
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception e)
            {
                // Every other exception is logged and answered with 403 Forbidden and no body, so
                // a caller sees the same status whatever the underlying error was.
                Log.Error(e);
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }
    }
}
