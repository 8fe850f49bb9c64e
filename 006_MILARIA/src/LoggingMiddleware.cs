/*
 * Logs request and response bodies at trace level while still passing both on through the OWIN
 * pipeline. With tracing on, the request body is copied into a memory stream, logged, rewound and
 * put back in place of the original, so later components can read it from the start. The response
 * body is captured in a second memory stream while the next component runs, then logged and copied
 * to the real stream. With tracing off, the request goes straight to the next component and
 * nothing is buffered.
 */
using Microsoft.Owin;
using NLog;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace MILARIA
{
    public class LoggingMiddleware : OwinMiddleware
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public LoggingMiddleware(OwinMiddleware next) : base(next) { }

        public override async Task Invoke(IOwinContext context)
        {
            if (Logger.IsTraceEnabled)
            {
                // Request
                var request = context.Request;

                var requestContent = "";
                if (request.Body != null)
                {
                    var requestStream = new MemoryStream();

                    await request.Body.CopyToAsync(requestStream);
                    requestStream.Seek(0, SeekOrigin.Begin);

                    // The final true leaves the memory stream open when the reader is disposed, so
                    // it can still be rewound and handed on as the request body.
                    using (var reader = new StreamReader(requestStream, Encoding.UTF8, true, 1024, true))
                    {
                        requestContent = await reader.ReadToEndAsync();
                    }

                    requestStream.Seek(0, SeekOrigin.Begin);
                    context.Request.Body = requestStream;
                }

                Logger.Trace("Request Body: " + requestContent);

                // Response
                var originalBodyStream = context.Response.Body;

                using (var responseBodyMemoryStream = new MemoryStream())
                {
                    context.Response.Body = responseBodyMemoryStream;
                    try
                    {
                        await Next.Invoke(context);
                        responseBodyMemoryStream.Seek(0, SeekOrigin.Begin);
                        var responseBody = new StreamReader(responseBodyMemoryStream).ReadToEnd();
                        responseBodyMemoryStream.Seek(0, SeekOrigin.Begin);
                        Logger.Trace($"Response StatusCode {context.Response.StatusCode} Body: {responseBody}");
                        await responseBodyMemoryStream.CopyToAsync(originalBodyStream);
                    }
                    finally
                    {
                        // Restoring the original stream in finally keeps the context from pointing
                        // at the buffer after the using block disposes it, even when a later
                        // component throws.
                        context.Response.Body = originalBodyStream;
                    }
                }
            }
            else
            {
                await Next.Invoke(context);
            }
        }
    }
}
