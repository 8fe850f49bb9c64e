// Stands in for Microsoft.Owin.StaticFiles' middlewares and UseFileServer (the package is not served): default
// files (index.html for a folder), directory browsing (an HTML listing) and static files, for GET and HEAD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.StaticFiles
{
    internal static class Helpers
    {
        internal static bool IsGetOrHeadMethod(string method)
        {
            return string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(method, "HEAD", StringComparison.OrdinalIgnoreCase);
        }

        internal static bool TryMatchPath(IOwinContext context, string requestPath, out string subpath)
        {
            string path = context.Request.Path ?? "/";
            requestPath = (requestPath ?? "").TrimEnd('/');
            if (requestPath.Length == 0)
            {
                subpath = path;
                return true;
            }
            if (path.Equals(requestPath, StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(requestPath + "/", StringComparison.OrdinalIgnoreCase))
            {
                subpath = path.Substring(requestPath.Length);
                return true;
            }
            subpath = null;
            return false;
        }

        // A folder asked for without its trailing slash is sent to the same path with one.
        internal static bool RedirectToFolder(IOwinContext context)
        {
            string path = context.Request.Path ?? "/";
            if (path.EndsWith("/", StringComparison.Ordinal))
                return false;
            string query = string.IsNullOrEmpty(context.Request.QueryString) ? "" : "?" + context.Request.QueryString;
            context.Response.StatusCode = 301;
            context.Response.Headers.Set("Location", context.Request.PathBase + path + "/" + query);
            return true;
        }
    }

    public class DefaultFilesMiddleware : OwinMiddleware
    {
        private readonly DefaultFilesOptions _options;

        public DefaultFilesMiddleware(OwinMiddleware next, DefaultFilesOptions options) : base(next)
        {
            _options = options;
        }

        public override Task Invoke(IOwinContext context)
        {
            IEnumerable<IFileInfo> contents;
            string subpath;
            if (Helpers.IsGetOrHeadMethod(context.Request.Method) &&
                Helpers.TryMatchPath(context, _options.RequestPath, out subpath) &&
                _options.FileSystem.TryGetDirectoryContents(subpath, out contents))
            {
                foreach (string name in _options.DefaultFileNames)
                {
                    IFileInfo file;
                    if (_options.FileSystem.TryGetFileInfo(subpath.TrimEnd('/') + "/" + name, out file))
                    {
                        if (Helpers.RedirectToFolder(context))
                            return Task.FromResult(0);
                        context.Request.Path = context.Request.Path + name;
                        break;
                    }
                }
            }
            return Next.Invoke(context);
        }
    }

    public class DirectoryBrowserMiddleware : OwinMiddleware
    {
        private readonly DirectoryBrowserOptions _options;

        public DirectoryBrowserMiddleware(OwinMiddleware next, DirectoryBrowserOptions options) : base(next)
        {
            _options = options;
        }

        public override async Task Invoke(IOwinContext context)
        {
            IEnumerable<IFileInfo> contents;
            string subpath;
            if (!Helpers.IsGetOrHeadMethod(context.Request.Method) ||
                !Helpers.TryMatchPath(context, _options.RequestPath, out subpath) ||
                !_options.FileSystem.TryGetDirectoryContents(subpath, out contents))
            {
                await Next.Invoke(context);
                return;
            }
            if (Helpers.RedirectToFolder(context))
                return;

            string requestPath = context.Request.PathBase + context.Request.Path;
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\" /><title>Index of ")
                .Append(WebUtility.HtmlEncode(requestPath)).Append("</title></head><body>\n<h1>Index of ")
                .Append(WebUtility.HtmlEncode(requestPath)).Append("</h1>\n<table>\n");
            foreach (var entry in contents.OrderBy(e => !e.IsDirectory).ThenBy(e => e.Name, StringComparer.OrdinalIgnoreCase))
            {
                string name = entry.IsDirectory ? entry.Name + "/" : entry.Name;
                html.Append("<tr><td><a href=\"./").Append(WebUtility.HtmlEncode(Uri.EscapeDataString(entry.Name)))
                    .Append(entry.IsDirectory ? "/" : "").Append("\">").Append(WebUtility.HtmlEncode(name)).Append("</a></td><td>")
                    .Append(entry.IsDirectory ? "" : entry.Length.ToString(CultureInfo.InvariantCulture)).Append("</td><td>")
                    .Append(entry.LastModified.ToString("u", CultureInfo.InvariantCulture)).Append("</td></tr>\n");
            }
            html.Append("</table>\n</body></html>\n");

            byte[] bytes = Encoding.UTF8.GetBytes(html.ToString());
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength = bytes.Length;
            if (!string.Equals(context.Request.Method, "HEAD", StringComparison.OrdinalIgnoreCase))
                await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }
    }

    public class StaticFileMiddleware : OwinMiddleware
    {
        private readonly StaticFileOptions _options;

        public StaticFileMiddleware(OwinMiddleware next, StaticFileOptions options) : base(next)
        {
            _options = options;
        }

        public override async Task Invoke(IOwinContext context)
        {
            IFileInfo file;
            string subpath, contentType;
            if (!Helpers.IsGetOrHeadMethod(context.Request.Method) ||
                !Helpers.TryMatchPath(context, _options.RequestPath, out subpath) ||
                !_options.FileSystem.TryGetFileInfo(subpath, out file))
            {
                await Next.Invoke(context);
                return;
            }
            if (!_options.ContentTypeProvider.TryGetContentType(subpath, out contentType))
            {
                if (!_options.ServeUnknownFileTypes)
                {
                    await Next.Invoke(context);
                    return;
                }
                contentType = _options.DefaultContentType ?? "application/octet-stream";
            }

            // Every matched file is sent whole with status 200 and only a Last-Modified header.
            // Katana's static file middleware also sends an ETag, answers conditional requests
            // with 304 and serves Range requests with 206.
            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            context.Response.ContentLength = file.Length;
            context.Response.Headers.Set("Last-Modified", file.LastModified.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture));
            if (string.Equals(context.Request.Method, "HEAD", StringComparison.OrdinalIgnoreCase))
                return;
            using (var stream = file.CreateReadStream())
                await stream.CopyToAsync(context.Response.Body);
        }
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            if (options.EnableDefaultFiles)
                app.Use(typeof(DefaultFilesMiddleware), options.DefaultFilesOptions);
            if (options.EnableDirectoryBrowsing)
                app.Use(typeof(DirectoryBrowserMiddleware), options.DirectoryBrowserOptions);
            return app.Use(typeof(StaticFileMiddleware), options.StaticFileOptions);
        }

        public static IAppBuilder UseStaticFiles(this IAppBuilder app, StaticFileOptions options)
        {
            return app.Use(typeof(StaticFileMiddleware), options);
        }
    }
}
