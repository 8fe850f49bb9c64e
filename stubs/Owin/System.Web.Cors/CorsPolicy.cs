// Stands in for System.Web.Cors (package Microsoft.AspNet.Cors, not served): CorsPolicy, CorsRequestContext,
// CorsResult and CorsEngine, the rules that decide the CORS answer (W3C CORS: origin, preflight method and headers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.Web.Cors
{
    public static class CorsConstants
    {
        public const string Origin = "Origin";
        public const string AnyOrigin = "*";
        public const string PreflightHttpMethod = "OPTIONS";
        public const string AccessControlRequestMethod = "Access-Control-Request-Method";
        public const string AccessControlRequestHeaders = "Access-Control-Request-Headers";
        public const string AccessControlAllowOrigin = "Access-Control-Allow-Origin";
        public const string AccessControlAllowHeaders = "Access-Control-Allow-Headers";
        public const string AccessControlAllowMethods = "Access-Control-Allow-Methods";
        public const string AccessControlAllowCredentials = "Access-Control-Allow-Credentials";
        public const string AccessControlExposeHeaders = "Access-Control-Expose-Headers";
        public const string AccessControlMaxAge = "Access-Control-Max-Age";

        internal static readonly string[] SimpleMethods = { "GET", "HEAD", "POST" };
        internal static readonly string[] SimpleRequestHeaders = { "Origin", "Accept", "Accept-Language", "Content-Language" };
        internal static readonly string[] SimpleResponseHeaders = { "Cache-Control", "Content-Language", "Content-Type", "Expires", "Last-Modified", "Pragma" };
    }

    public class CorsPolicy
    {
        private long? _preflightMaxAge;

        public CorsPolicy()
        {
            ExposedHeaders = new List<string>();
            Headers = new List<string>();
            Methods = new List<string>();
            Origins = new List<string>();
        }

        public bool AllowAnyHeader { get; set; }
        public bool AllowAnyMethod { get; set; }
        public bool AllowAnyOrigin { get; set; }
        public IList<string> ExposedHeaders { get; private set; }
        public IList<string> Headers { get; private set; }
        public IList<string> Methods { get; private set; }
        public IList<string> Origins { get; private set; }
        public bool SupportsCredentials { get; set; }

        public long? PreflightMaxAge
        {
            get { return _preflightMaxAge; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", value, "PreflightMaxAge must be greater than or equal to 0.");
                _preflightMaxAge = value;
            }
        }
    }

    public class CorsRequestContext
    {
        public CorsRequestContext()
        {
            AccessControlRequestHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public string Origin { get; set; }
        public string HttpMethod { get; set; }
        public string AccessControlRequestMethod { get; set; }
        public ISet<string> AccessControlRequestHeaders { get; private set; }

        public bool IsPreflight
        {
            get
            {
                return Origin != null && AccessControlRequestMethod != null &&
                       string.Equals(HttpMethod, CorsConstants.PreflightHttpMethod, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class CorsResult
    {
        public CorsResult()
        {
            AllowedMethods = new List<string>();
            AllowedHeaders = new List<string>();
            AllowedExposedHeaders = new List<string>();
            ErrorMessages = new List<string>();
        }

        public bool IsValid { get { return ErrorMessages.Count == 0; } }
        public string AllowedOrigin { get; set; }
        public bool SupportsCredentials { get; set; }
        public IList<string> AllowedMethods { get; private set; }
        public IList<string> AllowedHeaders { get; private set; }
        public IList<string> AllowedExposedHeaders { get; private set; }
        public long? PreflightMaxAge { get; set; }
        public IList<string> ErrorMessages { get; private set; }

        public IDictionary<string, string> ToResponseHeaders()
        {
            var headers = new Dictionary<string, string>();
            if (AllowedOrigin != null)
                headers[CorsConstants.AccessControlAllowOrigin] = AllowedOrigin;
            if (SupportsCredentials)
                headers[CorsConstants.AccessControlAllowCredentials] = "true";
            var methods = AllowedMethods.Where(m => !CorsConstants.SimpleMethods.Contains(m, StringComparer.OrdinalIgnoreCase)).ToList();
            if (methods.Count > 0)
                headers[CorsConstants.AccessControlAllowMethods] = string.Join(",", methods);
            var allowed = AllowedHeaders.Where(h => !CorsConstants.SimpleRequestHeaders.Contains(h, StringComparer.OrdinalIgnoreCase)).ToList();
            if (allowed.Count > 0)
                headers[CorsConstants.AccessControlAllowHeaders] = string.Join(",", allowed);
            var exposed = AllowedExposedHeaders.Where(h => !CorsConstants.SimpleResponseHeaders.Contains(h, StringComparer.OrdinalIgnoreCase)).ToList();
            if (exposed.Count > 0)
                headers[CorsConstants.AccessControlExposeHeaders] = string.Join(",", exposed);
            if (PreflightMaxAge.HasValue)
                headers[CorsConstants.AccessControlMaxAge] = PreflightMaxAge.Value.ToString(CultureInfo.InvariantCulture);
            return headers;
        }
    }

    public interface ICorsEngine
    {
        CorsResult EvaluatePolicy(CorsRequestContext requestContext, CorsPolicy policy);
    }

    public class CorsEngine : ICorsEngine
    {
        /// <summary>
        /// Neither argument is checked for null, so a null context or policy throws
        /// NullReferenceException here, where the library's CorsEngine throws
        /// ArgumentNullException.
        /// </summary>
        public CorsResult EvaluatePolicy(CorsRequestContext requestContext, CorsPolicy policy)
        {
            var result = new CorsResult();
            string origin = requestContext.Origin;
            if (policy.AllowAnyOrigin)
                result.AllowedOrigin = policy.SupportsCredentials ? origin : CorsConstants.AnyOrigin;
            else if (policy.Origins.Contains(origin))
                result.AllowedOrigin = origin;
            else
                result.ErrorMessages.Add(string.Format("The origin '{0}' is not allowed.", origin));
            result.SupportsCredentials = policy.SupportsCredentials;

            if (!requestContext.IsPreflight)
            {
                foreach (var header in policy.ExposedHeaders)
                    result.AllowedExposedHeaders.Add(header);
                return result;
            }

            string method = requestContext.AccessControlRequestMethod;
            if (policy.AllowAnyMethod || policy.Methods.Contains(method))
                result.AllowedMethods.Add(method);
            else
                result.ErrorMessages.Add(string.Format("The method '{0}' is not allowed.", method));

            var headers = requestContext.AccessControlRequestHeaders;
            if (policy.AllowAnyHeader || headers.All(h => policy.Headers.Contains(h, StringComparer.OrdinalIgnoreCase)))
            {
                foreach (var header in headers)
                    result.AllowedHeaders.Add(header);
            }
            else
            {
                result.ErrorMessages.Add(string.Format("The collection of headers '{0}' is not allowed.", string.Join(",", headers)));
            }

            result.PreflightMaxAge = policy.PreflightMaxAge;
            return result;
        }
    }
}
