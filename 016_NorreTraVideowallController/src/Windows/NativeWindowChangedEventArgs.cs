/*
 * Carries a changed window's new location and size in wall coordinates, plus a number identifying
 * the window.
 */
using System;
using NorreTra.Common;

namespace NorreTra.VideowallController.Windows
{
    public class NativeWindowChangedEventArgs : EventArgs
    {
        public NativeWindowChangedEventArgs(WindowInfo info, int windowID)
        {
            Window = info;
            WindowID = windowID;
        }

        public WindowInfo Window { get; private set; }

        public int WindowID { get; private set; }
    }
}
