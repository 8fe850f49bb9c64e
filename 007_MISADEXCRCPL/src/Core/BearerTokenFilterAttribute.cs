/*
 * Returns 401 before a Web API action runs unless the Authorization header holds a session token
 * the session provider still knows; a missing header gives a null token and so a 401.
 * ControllerBase.Token reads the token through GetToken.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace MISADEX.CR.CPL
{
    /// <summary>
    /// Answers 401 before the action runs when the request's bearer token is not a live session.
    /// </summary>
    public class BearerTokenFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!TokenManager.IsSessionAlive(GetToken(actionContext.Request)))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            }
        }

        internal static string GetToken(HttpRequestMessage request)
        {
            var authorization = request?.Headers.Authorization;
            if (authorization == null)
                return null;
            // "Bearer abc" yields abc; a header of just "abc" parses as a scheme with no
            // parameter, so the scheme is returned.
            return authorization.Parameter ?? authorization.Scheme;
        }
    }
}
