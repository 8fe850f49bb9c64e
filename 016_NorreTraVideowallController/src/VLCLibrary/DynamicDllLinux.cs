/*
 * Wraps libdl so that the rest of the library can use the IDynamicDll interface on Linux.
 * LoadLibrary calls dlopen and returns the handle, which is IntPtr.Zero when dlopen fails.
 * GetProcAddress looks up an export name in that handle with dlsym. FreeLibrary closes the handle
 * with dlclose.
 */
namespace VLCLibrary
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Loads a shared library with dlopen and finds its exports with dlsym.
    /// </summary>
    public class DynamicDllLinux : IDynamicDll
    {
        /// <summary>
        /// These are dlopen flags. Together they resolve every symbol when the library is loaded
        /// and make its symbols visible to libraries loaded later.
        /// </summary>
        private const int RTLD_NOW = 2;
        private const int RTLD_GLOBAL = 0x100;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        public IntPtr LoadLibrary(string fileName)
        {
            return dlopen(fileName, RTLD_NOW | RTLD_GLOBAL);
        }

        public void FreeLibrary(IntPtr handle)
        {
            // A zero handle is skipped, so passing on a failed load result is harmless.
            if (handle != IntPtr.Zero)
                dlclose(handle);
        }

        public IntPtr GetProcAddress(IntPtr dllHandle, string name)
        {
            return dlsym(dllHandle, name);
        }
    }
}
