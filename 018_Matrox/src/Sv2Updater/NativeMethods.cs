/*
 * Declares the updater's native entry points: cdecl imports from the UpdateClient library, and
 * public window wrappers that forward to private user32/uxtheme imports. The board imports take a
 * board or device index and report their result as an avslErr or UpdateStatus return code, apart
 * from GetDeviceCount, which returns a plain count. Text and data come back through
 * caller-allocated byte arrays and out parameters. The window wrappers check the platform first,
 * and off Windows they return false, IntPtr.Zero or 0 without loading any system library. The
 * static avslDeviceList has no initializer, so it stays null until some caller assigns it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Sv2Updater
{
    /// <summary>
    /// Native calls of the updater: the boards' PCI update-client library (board list, command
    /// channel, file copy, reboot, disconnect) and the Win32 window calls of the UI. The window
    /// calls reach user32/uxtheme only on Windows; elsewhere they do nothing, so Mono runs on.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Given without extension, so the runtime's library probing adds the platform's file name
        /// form, such as UpdateClient.dll on Windows or libUpdateClient.so under Mono on Linux.
        /// </summary>
        private const string UpdateClientLibrary = "UpdateClient";

        /// <summary>
        /// A native value outside these three still arrives, cast to the enum as a bare number, so
        /// test against AVSLERR_SUCCESS rather than relying on a switch over the named values.
        /// </summary>
        public enum avslErr
        {
            AVSLERR_SUCCESS = 0,
            AVSLERR_ERROR = 1,
            AVSLERR_INVALID_BOARD = 2
        }

        /// <summary>
        /// Same caveat as avslErr: an undeclared native value stays representable, so success
        /// checks should compare against Status_OK.
        /// </summary>
        public enum UpdateStatus
        {
            Status_OK = 0,
            Status_Error = 1,
            Status_NotConnected = 2
        }

        /// <summary>
        /// Event callback of the update client.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UpdateStatus UpdateClient_Callback(uint uiDeviceIndex, uint uiEvent, uint uiData, IntPtr pvContext);

        /// <summary>
        /// Boards found by the detection worker, as "pcbuid:index".
        /// </summary>
        public static List<string> avslDeviceList { get; set; }

        #region Board update client
        /// <summary>
        /// The count comes back through the out parameter, and the return value only reports
        /// whether the query worked.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern avslErr avslGetBoardCount(out uint boardCount);

        /// <summary>
        /// The byte arrays are passed as pointers to their first element and no sizes go with them,
        /// so each buffer must already be as large as anything the library writes into it. The
        /// arrays are blittable, so the library's writes land directly in the managed arrays.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern avslErr avslGetBoardInfo(uint boardIndex, byte[] boardName, byte[] pcbuid, byte[] busLocation, byte[] busType, byte[] driverName, out uint pid, out uint boardState);

        /// <summary>
        /// Unlike the avsl calls, this returns the count itself and has no error code to check.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDeviceCount();

        /// <summary>
        /// The index passed here is the same deviceIndex that the later RunCommands, CopyFile,
        /// Reboot and Disconnect calls take.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UpdateStatus UpdateClient_Connect(uint deviceIndex);

        /// <summary>
        /// Runs newline-separated shell commands on the board; its standard output comes back in response.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UpdateStatus UpdateClient_RunCommands(uint deviceIndex, [MarshalAs(UnmanagedType.LPStr)] string commands, byte[] response, uint responseSize, out uint responseLength);

        /// <summary>
        /// LPStr marshals both paths as one byte per character, in the ANSI code page on Windows
        /// and in UTF-8 under Mono on other systems.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UpdateStatus UpdateClient_CopyFile(uint deviceIndex, [MarshalAs(UnmanagedType.LPStr)] string localFile, [MarshalAs(UnmanagedType.LPStr)] string deviceFile);

        /// <summary>
        /// rebootMode is passed through unchanged; its values are defined only by the library.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UpdateStatus UpdateClient_Reboot(uint deviceIndex, uint rebootMode);

        /// <summary>
        /// The library exports this entry point under the plain name Disconnect, without the
        /// UpdateClient_ prefix.
        /// </summary>
        [DllImport(UpdateClientLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UpdateStatus Disconnect(uint deviceIndex);
        #endregion

        #region Window calls
        /// <summary>
        /// Matches the Win32 RECT layout of four 32-bit ints in this order. Right and Bottom are
        /// exclusive edges, so width is Right - Left: Left 100 and Right 900 give 800 pixels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Passed as hWndInsertAfter to SetWindowPos, the handle value -1 places the window above
        /// all windows that are not topmost.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        /// <summary>
        /// OR-ed together (0x0001 | 0x0002 = 3), these flags make SetWindowPos ignore x, y, cx and
        /// cy and change only the z-order.
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;

        /// <summary>
        /// Every NT-based Windows reports Win32NT, while Mono on Linux or macOS reports another
        /// PlatformID, so the wrappers below take their do-nothing branch there.
        /// </summary>
        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so off Windows the user32 import is never called and
        /// never resolved. P/Invoke binds on first call, which keeps Mono from failing to load
        /// user32.dll. rect is then left as passed, and false comes back.
        /// </summary>
        public static bool GetWindowRect(IntPtr hWnd, ref RECT rect)
        {
            return IsWindows && Win32.GetWindowRect(hWnd, ref rect);
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return IsWindows && Win32.SetForegroundWindow(hWnd);
        }

        public static bool BringWindowToTop(IntPtr hWnd)
        {
            return IsWindows && Win32.BringWindowToTop(hWnd);
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags)
        {
            return IsWindows && Win32.SetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, flags);
        }

        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // Off Windows the caller gets IntPtr.Zero, indistinguishable from a message whose
            // result is 0.
            return IsWindows ? Win32.SendMessage(hWnd, msg, wParam, lParam) : IntPtr.Zero;
        }

        public static int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList)
        {
            // Off Windows this returns 0, which equals S_OK, so callers see success here. The bool
            // wrappers instead report false off Windows.
            return IsWindows ? Win32.SetWindowTheme(hWnd, subAppName, subIdList) : 0;
        }

        /// <summary>
        /// Private, so the imports are reachable only through the platform-guarded wrappers above.
        /// </summary>
        private static class Win32
        {
            /// <summary>
            /// Win32 BOOL is a 4-byte int, and the Bool marshalling turns any nonzero value into
            /// true.
            /// </summary>
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool BringWindowToTop(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// Unicode because SetWindowTheme takes wide-character strings.
            /// </summary>
            [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
            public static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);
        }
        #endregion
    }
}
