// Stands in for Microsoft.Owin.Host.HttpListener (the package is not served): an HttpListener server that turns
// each request into an OWIN environment, runs the pipeline on it and writes the (buffered) response back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.Owin.Host.HttpListener
{
    public sealed class OwinHttpListener : IDisposable
    {
        private readonly Func<IDictionary<string, object>, Task> _app;
        private readonly System.Net.HttpListener _listener = new System.Net.HttpListener();

        public OwinHttpListener(Func<IDictionary<string, object>, Task> app)
        {
            _app = app;
        }

        public void Start(IEnumerable<string> urls)
        {
            foreach (var url in urls)
                _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (!_listener.IsListening)
                        return;
                    continue;
                }
                var ignored = Task.Run(() => ProcessRequest(context));
            }
        }

        private async Task ProcessRequest(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var env = new Dictionary<string, object>(StringComparer.Ordinal);
                var requestHeaders = new HeaderDictionary();
                foreach (string name in request.Headers.AllKeys)
                    requestHeaders[name] = request.Headers.GetValues(name);

                string rawUrl = request.RawUrl ?? "/";
                int q = rawUrl.IndexOf('?');
                string rawPath = q >= 0 ? rawUrl.Substring(0, q) : rawUrl;
                if (rawPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    rawPath = request.Url.AbsolutePath;
                // The whole response body is buffered in memory and sent only after the pipeline
                // finishes, with Content-Length taken from its size. The Katana HttpListener host
                // writes the body straight to the response output stream instead.
                var responseBody = new MemoryStream();

                // No owin.CallCancelled token is put in the environment. The OWIN specification
                // requires one, and the Katana host supplies it.
                env["owin.Version"] = "1.0";
                env["owin.RequestMethod"] = request.HttpMethod;
                env["owin.RequestScheme"] = request.Url.Scheme;
                env["owin.RequestPathBase"] = "";
                env["owin.RequestPath"] = Uri.UnescapeDataString(rawPath);
                env["owin.RequestQueryString"] = q >= 0 ? rawUrl.Substring(q + 1) : "";
                env["owin.RequestProtocol"] = "HTTP/" + request.ProtocolVersion;
                env["owin.RequestHeaders"] = requestHeaders;
                env["owin.RequestBody"] = request.HasEntityBody ? request.InputStream : Stream.Null;
                env["owin.ResponseHeaders"] = new HeaderDictionary();
                env["owin.ResponseBody"] = responseBody;
                env["owin.ResponseStatusCode"] = 200;
                env["server.RemoteIpAddress"] = request.RemoteEndPoint.Address.ToString();
                env["server.RemotePort"] = request.RemoteEndPoint.Port.ToString();
                env["server.LocalIpAddress"] = request.LocalEndPoint.Address.ToString();
                env["server.LocalPort"] = request.LocalEndPoint.Port.ToString();
                env["server.IsLocal"] = request.IsLocal;

                await _app(env).ConfigureAwait(false);

                response.StatusCode = (int)env["owin.ResponseStatusCode"];
                object reason;
                if (env.TryGetValue("owin.ResponseReasonPhrase", out reason) && reason != null)
                    response.StatusDescription = (string)reason;
                foreach (var header in (IDictionary<string, string[]>)env["owin.ResponseHeaders"])
                {
                    switch (header.Key.ToLowerInvariant())
                    {
                        case "content-length":
                        case "transfer-encoding":
                        case "connection":
                        case "keep-alive":
                            break;
                        case "content-type":
                            response.ContentType = string.Join(",", header.Value);
                            break;
                        default:
                            foreach (var value in header.Value)
                                response.AppendHeader(header.Key, value);
                            break;
                    }
                }
                if (request.HttpMethod != "HEAD")
                {
                    response.ContentLength64 = responseBody.Length;
                    responseBody.Position = 0;
                    await responseBody.CopyToAsync(response.OutputStream).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    Console.Error.WriteLine("Request {0} {1} failed: {2}", request.HttpMethod, request.RawUrl, ex);
                    response.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }
    }
}
