// Stands in for System.Web.Http.Owin (package Microsoft.AspNet.WebApi.Owin, not served): UseWebApi and the
// middleware that turns the OWIN request into an HttpRequestMessage, sends it through Web API's own HttpServer and
// writes the HttpResponseMessage back. A request that no route matches goes on to the next middleware.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;
using System.Web.Http.Owin;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter : OwinMiddleware
    {
        private readonly HttpMessageInvoker _invoker;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpServer server) : base(next)
        {
            _invoker = new HttpMessageInvoker(server, false);
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri);
            var content = new StreamContent(owinRequest.Body ?? System.IO.Stream.Null);
            foreach (var header in owinRequest.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            request.Content = content;
            object isLocal;
            request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() =>
                context.Environment.TryGetValue("server.IsLocal", out isLocal) && isLocal is bool && (bool)isLocal);
            request.Properties["MS_OwinContext"] = context;

            HttpResponseMessage response = null;
            try
            {
                // Always passes CancellationToken.None, so an aborted client call does not cancel
                // Web API's handling; the library's adapter passes the request's CallCancelled
                // token.
                response = await _invoker.SendAsync(request, CancellationToken.None);

                // Routing found nothing: the next middleware (e.g. the file server) gets the request.
                if (response.StatusCode == HttpStatusCode.NotFound && request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                {
                    await Next.Invoke(context);
                    return;
                }

                var owinResponse = context.Response;
                owinResponse.StatusCode = (int)response.StatusCode;
                owinResponse.ReasonPhrase = response.ReasonPhrase;
                foreach (var header in response.Headers)
                    owinResponse.Headers[header.Key] = new List<string>(header.Value).ToArray();
                if (response.Content != null)
                {
                    foreach (var header in response.Content.Headers)
                        owinResponse.Headers[header.Key] = new List<string>(header.Value).ToArray();
                    await response.Content.CopyToAsync(owinResponse.Body);
                }
            }
            finally
            {
                request.Dispose();
                if (response != null)
                    response.Dispose();
            }
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(typeof(HttpMessageHandlerAdapter), new HttpServer(configuration));
        }

        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpServer httpServer)
        {
            return builder.Use(typeof(HttpMessageHandlerAdapter), httpServer);
        }
    }
}
