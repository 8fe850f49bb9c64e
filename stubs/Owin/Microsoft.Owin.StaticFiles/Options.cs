// Stands in for Microsoft.Owin.StaticFiles' options (the package is not served): FileServerOptions and the
// options of its three parts (static files, default files, directory browsing).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions
    {
        public StaticFileOptions()
        {
            RequestPath = "";
            ContentTypeProvider = new FileExtensionContentTypeProvider();
        }

        public IFileSystem FileSystem { get; set; }
        public string RequestPath { get; set; }
        public IContentTypeProvider ContentTypeProvider { get; set; }
        public string DefaultContentType { get; set; }
        public bool ServeUnknownFileTypes { get; set; }
    }

    public class DefaultFilesOptions
    {
        public DefaultFilesOptions()
        {
            RequestPath = "";
            DefaultFileNames = new List<string> { "default.htm", "default.html", "index.htm", "index.html" };
        }

        public IFileSystem FileSystem { get; set; }
        public string RequestPath { get; set; }
        public IList<string> DefaultFileNames { get; set; }
    }

    public class DirectoryBrowserOptions
    {
        public DirectoryBrowserOptions()
        {
            RequestPath = "";
        }

        public IFileSystem FileSystem { get; set; }
        public string RequestPath { get; set; }
    }

    public class FileServerOptions
    {
        private IFileSystem _fileSystem;
        private string _requestPath = "";

        public FileServerOptions()
        {
            StaticFileOptions = new StaticFileOptions();
            DefaultFilesOptions = new DefaultFilesOptions();
            DirectoryBrowserOptions = new DirectoryBrowserOptions();
            EnableDefaultFiles = true;
        }

        public StaticFileOptions StaticFileOptions { get; private set; }
        public DefaultFilesOptions DefaultFilesOptions { get; private set; }
        public DirectoryBrowserOptions DirectoryBrowserOptions { get; private set; }
        public bool EnableDefaultFiles { get; set; }
        public bool EnableDirectoryBrowsing { get; set; }

        // Setting the file system or request path sets it on all three parts.
        public IFileSystem FileSystem
        {
            get { return _fileSystem; }
            set
            {
                _fileSystem = value;
                StaticFileOptions.FileSystem = value;
                DefaultFilesOptions.FileSystem = value;
                DirectoryBrowserOptions.FileSystem = value;
            }
        }

        public string RequestPath
        {
            get { return _requestPath; }
            set
            {
                _requestPath = value;
                StaticFileOptions.RequestPath = value;
                DefaultFilesOptions.RequestPath = value;
                DirectoryBrowserOptions.RequestPath = value;
            }
        }
    }
}

namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public interface IContentTypeProvider
    {
        bool TryGetContentType(string subpath, out string contentType);
    }

    public class FileExtensionContentTypeProvider : IContentTypeProvider
    {
        public FileExtensionContentTypeProvider()
        {
            // Maps only this short list of extensions, while the library's provider knows several
            // hundred, so in this stub many common files (for example .mp4 or .webp) get false
            // here and are served only if ServeUnknownFileTypes and DefaultContentType allow it.
            Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".htm", "text/html" }, { ".html", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
                { ".json", "application/json" }, { ".txt", "text/plain" }, { ".xml", "text/xml" }, { ".csv", "text/csv" },
                { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
                { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" }, { ".bmp", "image/bmp" }, { ".pdf", "application/pdf" },
                { ".zip", "application/zip" }, { ".woff", "application/font-woff" }, { ".woff2", "font/woff2" },
                { ".ttf", "application/x-font-ttf" }, { ".map", "text/plain" }, { ".wasm", "application/wasm" }
            };
        }

        public IDictionary<string, string> Mappings { get; private set; }

        public bool TryGetContentType(string subpath, out string contentType)
        {
            string extension = Path.GetExtension(subpath ?? "");
            if (!string.IsNullOrEmpty(extension) && Mappings.TryGetValue(extension, out contentType))
                return true;
            contentType = null;
            return false;
        }
    }
}
