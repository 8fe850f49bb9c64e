/*
 * Loads a native library by file name, looks up its exported functions by name, and frees the
 * handle afterwards.
 */
namespace VLCLibrary
{
    using System;

    public interface IDynamicDll
    {
        IntPtr LoadLibrary(string fileName);
        void FreeLibrary(IntPtr handle);
        IntPtr GetProcAddress(IntPtr dllHandle, string name);
    }
}
