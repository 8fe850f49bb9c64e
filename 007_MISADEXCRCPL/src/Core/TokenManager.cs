using System;
using System.IdentityModel.Tokens.Jwt;

namespace MISADEX.CR.CPL
{
    /// <summary>
    /// Reads the auth tokens the sign-in service issues (JWTs) and looks up the sessions the
    /// MISADEX.SM session provider (MEF contract below) keeps.
    /// </summary>
    public static class TokenManager
    {
        public const string SessionProviderContract = "MISADEX.SM.SessionProvider";

        /// <summary>
        /// The claims of the JWT payload, as a Dictionary&lt;string, object&gt;. The signature is the
        /// sign-in service's and is not checked here; a token that is no JWT throws.
        /// </summary>
        public static object GetPayload(string token)
        {
            return new JwtSecurityTokenHandler().ReadJwtToken(token).Payload;
        }

        /// <summary>
        /// True when the session provider knows the session token.
        /// </summary>
        public static bool IsSessionAlive(string sessionToken)
        {
            try
            {
                return sessionToken != null && GetSession(sessionToken) != null;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The auth token the session was opened with.
        /// </summary>
        public static string GetSessionAuthToken(string sessionToken)
        {
            return GetSession(sessionToken).Token;
        }

        private static dynamic GetSession(string sessionToken)
        {
            dynamic provider = IoC.Get<object>(SessionProviderContract);
            return provider.GetSession(sessionToken);
        }
    }
}
