/*
 * Wraps the kernel32 loader calls so that the rest of the library can use the IDynamicDll
 * interface on Windows. LoadLibrary returns a module handle, which is zero on failure.
 * GetProcAddress finds an export in that module, and FreeLibrary releases it. Callers pass the
 * handle that LoadLibrary returned to the other two calls.
 */
namespace VLCLibrary
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Loads a DLL with LoadLibrary and finds its exports with GetProcAddress.
    /// </summary>
    public class DynamicDllWindows : IDynamicDll
    {
        /// <summary>
        /// CharSet.Unicode binds the wide LoadLibraryW, so paths with non-ASCII characters reach
        /// the loader unchanged. SetLastError keeps the Win32 error code available to
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeLoadLibrary(string fileName);

        [DllImport("kernel32", EntryPoint = "FreeLibrary", SetLastError = true)]
        private static extern bool NativeFreeLibrary(IntPtr handle);

        /// <summary>
        /// GetProcAddress exists only in an ANSI form, so the export name is marshalled as ANSI.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr NativeGetProcAddress(IntPtr handle, string name);

        public IntPtr LoadLibrary(string fileName)
        {
            return NativeLoadLibrary(fileName);
        }

        public void FreeLibrary(IntPtr handle)
        {
            // A zero handle is skipped, just as a failed LoadLibrary returns it.
            if (handle != IntPtr.Zero)
                NativeFreeLibrary(handle);
        }

        public IntPtr GetProcAddress(IntPtr dllHandle, string name)
        {
            return NativeGetProcAddress(dllHandle, name);
        }
    }
}
