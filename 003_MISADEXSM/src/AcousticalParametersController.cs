/*
 * Serves read-only acoustical reference data over HTTP. Each GET endpoint under api/v1/ap passes
 * the bearer-token filter, asks the AcousticalParameterService singleton for a ready-made JSON
 * string and returns it as a 200 response. Failures are logged and mapped to bare status codes:
 * 401 for UnauthorizedAccessException and 500 for anything else, so no exception text reaches the
 * client.
 */
using System;
using System.Net;
using System.Web.Http;
using MISADEX.CR.CPL;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MISADEX.SM
{
    [RoutePrefix("api/v1/ap")]
    public class AcousticalParametersController : ControllerBase
    {
        #region Constructor

        public AcousticalParametersController()
        {
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Wraps an already serialized JSON string without parsing it. The content type is replaced
        /// because StringContent would otherwise label the body text/plain.
        /// </summary>
        private HttpResponseMessage ReturnOkResponse(string json)
        {
            HttpResponseMessage caller = new HttpResponseMessage(HttpStatusCode.OK);
            caller.Content = new StringContent(json);
            caller.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return caller;
        }

        #endregion Private Methods

        #region Main Methods

        [Route("GetAmbients")]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage GetAmbients()
        {
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                Log.Debug("[GET] Ambients");

                // The service returns the JSON text itself, and whatever it returns, including an
                // empty string, is sent unchanged.
                string result = AcousticalParameterService.Instance.GetAmbients();
                response = ReturnOkResponse(result);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);

                // The specific catch precedes the general one, so denied access yields 401 rather
                // than 500, with no response body.
                response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
            return response;
        }
        [Route("GetAbsorptionMaterials")]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage GetAbsorptionMaterials()
        {
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                Log.Debug("[GET] AbsorptionMaterials");

                // Same pattern as GetAmbients, differing only in the service call and the log
                // label.
                string result = AcousticalParameterService.Instance.GetAbsorptionMaterials();
                response = ReturnOkResponse(result);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);

                response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
            return response;
        }

        [Route("GetNoiseCriteria")]
        [HttpGet]
        [BearerTokenFilter]
        public HttpResponseMessage GetNoiseCriteria()
        {
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                Log.Debug("[GET] NoiseCriteria");

                // If the service returns null, StringContent throws ArgumentNullException, and the
                // general catch turns that into a 500.
                string result = AcousticalParameterService.Instance.GetNoiseCriteria();
                response = ReturnOkResponse(result);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);

                response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
            return response;
        }
        #endregion Main Methods
    }
}
