// Stands in for Microsoft.Owin.FileSystems (the package is not served): IFileSystem, IFileInfo and
// PhysicalFileSystem, a read-only view of one folder that refuses paths leading out of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileInfo
    {
        long Length { get; }
        string PhysicalPath { get; }
        string Name { get; }
        DateTime LastModified { get; }
        bool IsDirectory { get; }
        Stream CreateReadStream();
    }

    public interface IFileSystem
    {
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);
        bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents);
    }

    public class PhysicalFileSystem : IFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            // A relative root is resolved against the current directory in this stub, while the
            // real PhysicalFileSystem resolves it against the application base directory.
            Root = Path.GetFullPath(root);
            if (!Root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                Root += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Root))
                throw new DirectoryNotFoundException(Root);
        }

        public string Root { get; private set; }

        private string GetFullPath(string subpath)
        {
            try
            {
                string relative = (subpath ?? "").TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
                string fullPath = Path.GetFullPath(Path.Combine(Root, relative));
                if (fullPath.StartsWith(Root, StringComparison.Ordinal) || fullPath + Path.DirectorySeparatorChar == Root)
                    return fullPath;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            string fullPath = GetFullPath(subpath);
            if (fullPath != null && File.Exists(fullPath))
            {
                fileInfo = new PhysicalFileInfo(new FileInfo(fullPath));
                return true;
            }
            fileInfo = null;
            return false;
        }

        public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
        {
            string fullPath = GetFullPath(subpath);
            if (fullPath != null && Directory.Exists(fullPath))
            {
                var directory = new DirectoryInfo(fullPath);
                contents = directory.GetDirectories().Select(d => (IFileInfo)new PhysicalDirectoryInfo(d))
                    .Concat(directory.GetFiles().Select(f => (IFileInfo)new PhysicalFileInfo(f)))
                    .ToList();
                return true;
            }
            contents = null;
            return false;
        }

        private class PhysicalFileInfo : IFileInfo
        {
            private readonly FileInfo _info;

            public PhysicalFileInfo(FileInfo info) { _info = info; }

            public long Length { get { return _info.Length; } }
            public string PhysicalPath { get { return _info.FullName; } }
            public string Name { get { return _info.Name; } }
            public DateTime LastModified { get { return _info.LastWriteTime; } }
            public bool IsDirectory { get { return false; } }

            public Stream CreateReadStream()
            {
                return new FileStream(PhysicalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 64 * 1024, true);
            }
        }

        private class PhysicalDirectoryInfo : IFileInfo
        {
            private readonly DirectoryInfo _info;

            public PhysicalDirectoryInfo(DirectoryInfo info) { _info = info; }

            public long Length { get { return -1; } }
            public string PhysicalPath { get { return _info.FullName; } }
            public string Name { get { return _info.Name; } }
            public DateTime LastModified { get { return _info.LastWriteTime; } }
            public bool IsDirectory { get { return true; } }

            public Stream CreateReadStream() { return null; }
        }
    }
}
