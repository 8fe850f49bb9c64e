// Stands in for Microsoft.Owin.Cors (the package is not served): CorsOptions, CorsPolicyProvider, the CORS
// middleware and UseCors. A preflight is answered here (200 with the allowed headers, or 400); an actual
// cross-origin request gets its Access-Control-* headers and goes on down the pipeline.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Cors;
using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public interface ICorsPolicyProvider
    {
        Task<CorsPolicy> GetCorsPolicyAsync(IOwinRequest request);
    }

    public class CorsPolicyProvider : ICorsPolicyProvider
    {
        public CorsPolicyProvider()
        {
            PolicyResolver = request => Task.FromResult<CorsPolicy>(null);
        }

        public Func<IOwinRequest, Task<CorsPolicy>> PolicyResolver { get; set; }

        public virtual Task<CorsPolicy> GetCorsPolicyAsync(IOwinRequest request)
        {
            return PolicyResolver(request);
        }
    }

    public class CorsOptions
    {
        public ICorsPolicyProvider PolicyProvider { get; set; }
        public ICorsEngine CorsEngine { get; set; }

        public static CorsOptions AllowAll
        {
            get
            {
                var policy = new CorsPolicy { AllowAnyHeader = true, AllowAnyMethod = true, AllowAnyOrigin = true, SupportsCredentials = true };
                return new CorsOptions { PolicyProvider = new CorsPolicyProvider { PolicyResolver = r => Task.FromResult(policy) } };
            }
        }
    }

    public class CorsMiddleware : OwinMiddleware
    {
        private readonly ICorsPolicyProvider _corsPolicyProvider;
        private readonly ICorsEngine _corsEngine;

        public CorsMiddleware(OwinMiddleware next, CorsOptions options) : base(next)
        {
            if (options == null)
                throw new ArgumentNullException("options");
            _corsPolicyProvider = options.PolicyProvider ?? new CorsPolicyProvider();
            _corsEngine = options.CorsEngine ?? new CorsEngine();
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            string origin = request.Headers.Get(CorsConstants.Origin);
            if (origin == null)
            {
                await Next.Invoke(context);
                return;
            }

            var corsContext = new CorsRequestContext
            {
                Origin = origin,
                HttpMethod = request.Method,
                AccessControlRequestMethod = request.Headers.Get(CorsConstants.AccessControlRequestMethod)
            };
            string requestHeaders = request.Headers.Get(CorsConstants.AccessControlRequestHeaders);
            if (requestHeaders != null)
            {
                foreach (var header in requestHeaders.Split(',').Select(h => h.Trim()).Where(h => h.Length > 0))
                    corsContext.AccessControlRequestHeaders.Add(header);
            }

            CorsPolicy policy = await _corsPolicyProvider.GetCorsPolicyAsync(request);
            if (policy == null)
            {
                await Next.Invoke(context);
                return;
            }

            CorsResult result = _corsEngine.EvaluatePolicy(corsContext, policy);
            if (corsContext.IsPreflight)
            {
                if (result.IsValid)
                {
                    context.Response.StatusCode = 200;
                    WriteHeaders(context, result);
                }
                else
                {
                    context.Response.StatusCode = 400;
                    context.Response.ReasonPhrase = string.Join(" | ", result.ErrorMessages);
                }
                return;
            }

            if (result.IsValid)
                WriteHeaders(context, result);
            await Next.Invoke(context);
        }

        private static void WriteHeaders(IOwinContext context, CorsResult result)
        {
            foreach (var header in result.ToResponseHeaders())
                context.Response.Headers.Set(header.Key, header.Value);
        }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(typeof(CorsMiddleware), options);
        }
    }
}
