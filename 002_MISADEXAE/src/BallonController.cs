/*
 * Exposes the preset set of one speaker element on a single "presets" route: GET reads it, POST
 * replaces it with the requested names, PUT merges the requested names into it and DELETE removes
 * them. Each call first asks the session provider to load the named element on demand, then takes
 * the speaker pack of the caller's session. The current set is rebuilt from the pack's stored
 * 1-based preset ids, mapped to names of the system with the same name. Every write passes the
 * final name list to LatitudeDataProvider.CsysResolutionHelper under the pack's lock and echoes
 * that list as JSON; failures are logged and answered with status 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using MISADEX.AE.Types.Requests;
using MISADEX.CR.CPL;
using MISADEX.SM;
using MISADEX.SM.Types;

namespace MISADEX.AE
{
    [RoutePrefix("api/v1.1/multi-ballon")]
    public class BallonController : ControllerBase
    {
        private readonly SessionProvider provider;

        #region Session properties

        /// <summary>
        /// Resolved on every access, so each read asks the provider again for the session of the
        /// current Token.
        /// </summary>
        private LatitudeSession Session => provider.GetSession(Token);

        #endregion

        public BallonController()
        {
            // The provider comes from the IoC container once per controller instance and is reused
            // by all four actions.
            provider = IoC.Get<SessionProvider>();
        }

        [Route("presets")]
        [ResponseType(typeof(List<string>))]
        [HttpPost]
        [BearerTokenFilter]
        public HttpResponseMessage ConvertMultiBallonWithNewPresets(ConvertMultiBallonRequestData requestData)
        {
            Log.Info("[POST] ConvertMultiBallon ");
            // Loading and the session lookup run before the try, so a failure here does not become
            // the 500 reply below.
            LoadSystemsOnDemandFromString(requestData.element);
            SpeakerPack speakerPack = Session.SpeakerPack;
            int resolution = requestData.resolution;
            string element = requestData.element;
            var generalPresets = requestData.generalPresets;
            try
            {
                // The lock serialises conversions on the same speaker pack; only the helper call
                // runs inside it.
                lock (speakerPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(element, generalPresets, speakerPack, resolution);
                }
                // The reply echoes the requested names as given, not a list read back from the
                // pack.
                return Utils.JsonToHttpResponseFormatter(generalPresets, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return Utils.JsonToHttpResponseFormatter(ex.Message, HttpStatusCode.InternalServerError);
            }
        }

        [Route("presets")]
        [ResponseType(typeof(List<string>))]
        [HttpPut]
        [BearerTokenFilter]
        public HttpResponseMessage ConvertMultiBallonAddingToExistingPresets(ConvertMultiBallonRequestData requestData)
        {
            Log.Info("[PUT] ConvertMultiBallon ");
            LoadSystemsOnDemandFromString(requestData.element);
            SpeakerPack speakerPack = Session.SpeakerPack;
            int resolution = requestData.resolution;
            string element = requestData.element;

            // Null entries in sys are skipped; if no system has this name, systemToConvert stays
            // null and fails only when the names are enumerated, which happens inside the try.
            var systemToConvert = speakerPack.sys.FirstOrDefault(x => x != null && x.name == element);
            // The indexer runs now, outside the try, while the rest is a deferred query. Stored
            // ids are made distinct in first-seen order and shifted down by one because they start
            // at 1, so ids [3, 1, 3] give Gpreset_name[2] then Gpreset_name[0].
            var currentGeneralPresets = speakerPack.gPresetForElement[element]
                .GroupBy(presetId => presetId)
                .Select(grp => grp.First())
                .Select(presetIdx => systemToConvert.Gpreset_name[presetIdx - 1]);
            // Union already drops repeats and keeps the existing names first, then the new ones;
            // current [A, B] with requested [B, C] gives [A, B, C].
            var presetsUnion = currentGeneralPresets
                .Union(requestData.generalPresets)
                .GroupBy(preset => preset)
                .Select(grp => grp.FirstOrDefault());
            try
            {
                lock (speakerPack.locker)
                {
                    // ToArray runs the deferred query here, inside the lock and before the helper
                    // changes the pack.
                    LatitudeDataProvider.CsysResolutionHelper(element, presetsUnion.ToArray(), speakerPack, resolution);
                }
                return Utils.JsonToHttpResponseFormatter(presetsUnion, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return Utils.JsonToHttpResponseFormatter(ex.Message, HttpStatusCode.InternalServerError);
            }
        }

        [Route("presets")]
        [ResponseType(typeof(List<string>))]
        [HttpDelete]
        [BearerTokenFilter]
        public HttpResponseMessage RemovePresetsForElement(ConvertMultiBallonRequestData requestData)
        {
            Log.Info("[DELETE] presets for {0} ", requestData.element);
            LoadSystemsOnDemandFromString(requestData.element);
            SpeakerPack speakerPack = Session.SpeakerPack;
            int resolution = requestData.resolution;
            string element = requestData.element;

            var systemToConvert = speakerPack.sys.FirstOrDefault(x => x != null && x.name == element);
            var currentGeneralPresets = speakerPack.gPresetForElement[element]
                .GroupBy(presetId => presetId)
                .Select(grp => grp.First())
                .Select(presetIdx => systemToConvert.Gpreset_name[presetIdx - 1]);
            // Keeps the current names that are absent from the request; current [A, B, C] with
            // requested [B] leaves [A, C], which the helper then applies as the whole new set.
            var profilesToKeep = currentGeneralPresets.Where(preset => !requestData.generalPresets.Contains(preset));
            try
            {
                lock (speakerPack.locker)
                {
                    LatitudeDataProvider.CsysResolutionHelper(element, profilesToKeep.ToArray(), speakerPack, resolution);
                }
                return Utils.JsonToHttpResponseFormatter(profilesToKeep, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return Utils.JsonToHttpResponseFormatter(ex.Message, HttpStatusCode.InternalServerError);
            }
        }

        [Route("presets")]
        [ResponseType(typeof(List<string>))]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage ReturnConvertMultiBallon(string element)
        {
            Log.Info("[POST] ConvertMultiBallon ");
            LoadSystemsOnDemandFromString(element);
            SpeakerPack speakerPack = Session.SpeakerPack;
            try
            {
                // Here the lookup and the query sit inside the try, so any failed lookup ends in
                // the fixed error text rather than the exception message.
                var systemToConvert = speakerPack.sys.FirstOrDefault(x => x != null && x.name == element);

                var currentGeneralPresets = speakerPack.gPresetForElement[element]
                    .GroupBy(presetId => presetId)
                    .Select(grp => grp.First())
                    .Select(presetIdx => systemToConvert.Gpreset_name[presetIdx - 1]);
                
                return Utils.JsonToHttpResponseFormatter(currentGeneralPresets, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return Utils.JsonToHttpResponseFormatter("error retriving preset for " + element, HttpStatusCode.InternalServerError);
            }
        }

        private void LoadSystemsOnDemandFromString(string model)
        {
            // Null or empty names skip loading, but the calling action still goes on to use the
            // session's pack.
            if (!string.IsNullOrEmpty(model))
            {
                provider.LoadSystemOnDemand(model, "speakers");
            }
        }
    }
}
