/*
 * Exposes HTTP endpoints at session/session-token that create or delete a session by handing the
 * request's token string to a SessionProvider resolved once in the constructor. POST returns the
 * new session token through Utils.JsonToHttpResponseFormatter with 200. DELETE returns a bare 200.
 * In both actions an UnauthorizedAccessException from the provider becomes 401, and any other
 * exception is logged and becomes 403.
 */
using MISADEX.CR;
using MISADEX.CR.CPL;
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Web.Http;
namespace MISADEX.SM
{
    [RoutePrefix("session")]
    public class SessionController : ControllerBase
    {
        SessionProvider provider;

        public SessionController() : base()
        {
            // SessionProvider is exported with a shared creation policy, so sessions created
            // through one controller instance can be found by later requests served by other
            // instances.
            provider = IoC.Get<SessionProvider>();
        }


        [Route("session-token")]
        [HttpPost]
        /// <summary>
        /// Creates a session token.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        public HttpResponseMessage CreateSessionToken(string authToken)
        {
            try
            {
                Log.Debug("[POST] Session");
                string base64SessionToken = provider.CreateSession(authToken);

                return Utils.JsonToHttpResponseFormatter(base64SessionToken, HttpStatusCode.OK);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex);
                // CreateSession throws this when the key in the auth token's payload matches no
                // speaker pack.
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Other failures also end here and return 403, not 500. These include a payload
                // that is not a string-keyed dictionary, a payload with no key entry, or a failed
                // insert.
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }

        [Route("session-token")]
        [HttpDelete]
        /// <summary>
        /// Deletes a session token.
        /// </summary>
        /// <param name="sessionToken">The session token.</param>
        public HttpResponseMessage DeleteSessionToken(string sessionToken)
        {
            try
            {
                Log.Debug("[POST] Session");
                // An unknown session token does not throw in the provider, so deleting it still
                // returns 200.
                provider.DeleteSession(sessionToken);

                return new HttpResponseMessage(HttpStatusCode.OK);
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
    }
}
