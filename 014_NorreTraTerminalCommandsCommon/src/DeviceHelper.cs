using System;
using System.IO;
using NorreTra.Common;
using Mono.Unix.Native;

namespace NorreTra.TerminalCommands.Common
{
    /// <summary>
    /// Device facts the commands need.
    /// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// Free bytes on the file system that holds the NorreTra data folder, or -1 when they
        /// cannot be read.
        /// </summary>
        public static long GetAvailableStorage()
        {
            try
            {
                string path = NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform);
                while (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    path = Path.GetDirectoryName(path);
                }

                if (string.IsNullOrEmpty(path))
                {
                    return -1;
                }

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    return new DriveInfo(Path.GetPathRoot(path)).AvailableFreeSpace;
                }

                Statvfs stat;
                if (Syscall.statvfs(path, out stat) != 0)
                {
                    return -1;
                }

                return (long)(stat.f_bavail * stat.f_frsize);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
