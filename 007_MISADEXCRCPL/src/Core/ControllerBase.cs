using NLog;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace MISADEX.CR.CPL
{
    /// <summary>
    /// Base of the plug-in controllers: a logger named after the controller and the bearer token
    /// of the request (the session token given by session/session-token).
    /// </summary>
    public abstract class ControllerBase : ApiController
    {
        protected Logger Log { get; private set; }

        protected ControllerBase()
        {
            Log = LogManager.GetLogger(GetType().FullName);
        }

        /// <summary>
        /// The token of the Authorization header, "Bearer TOKEN" or the bare token; null when the
        /// header is missing.
        /// </summary>
        protected string Token => BearerTokenFilterAttribute.GetToken(Request);

        /// <summary>
        /// Sessions are kept until they are deleted, so there is no expiry to extend.
        /// </summary>
        protected Task RefreshToken(int seconds)
        {
            return Task.FromResult(seconds);
        }

        /// <summary>
        /// The "key" of the auth token the request's session was opened with: the speaker pack the
        /// session may use.
        /// </summary>
        protected string GetProductKey()
        {
            var payload = (Dictionary<string, object>)TokenManager.GetPayload(TokenManager.GetSessionAuthToken(Token));
            return (string)payload["key"];
        }
    }
}
