using NorreTra.VideoWall.Native.DWCLib.Types;
using System;
using System.Runtime.InteropServices;

namespace NorreTra.VideoWall.Native.DWCLib
{
    /// <summary>
    /// Raw entry points into mtxvwd.dll, all using the cdecl convention. Every call returns a
    /// UInt32 status that the caller has to check, because nothing here throws when a call fails.
    /// </summary>
    public static class Native
    {
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 QueryStreamsCount();

        /// <summary>
        /// The array is marshalled both in and out, so the caller has to size it before the call.
        /// QueryStreamsCount gives that size, and the native side fills the elements in place.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 QueryStreams([In, Out] VIDEOWALL_STREAM_CONFIG[] pStreams);

        /// <summary>
        /// On return the ref argument holds the new window ID. That same ID is what
        /// vwReleaseAdvWindow takes later.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwCreateAdvWindow(ref UInt32 pdwAdvWindowID);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwReleaseAdvWindow(UInt32 dwAdvWindowID);

        /// <summary>
        /// The new sub-window is created under the window whose ID is passed as the second
        /// argument.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwCreateAdvSubWindow(ref UInt32 pdwAdvSubWindowID, UInt32 dwAdvWindowID);

        /// <summary>
        /// dwSourceType takes a SourceType value, and what dwSourceParam means depends on that
        /// type.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowSource(UInt32 dwAdvWindowID, UInt32 dwSourceType, UInt32 dwSourceParam);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowSource(UInt32 dwAdvWindowID, ref UInt32 pdwSourceType, ref UInt32 pdwSourceParam);

        //nint = IntPtr
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowRect(UInt32 dwAdvWindowID, nint prSourceRect, ref RECT prDestRect);

        /// <summary>
        /// Edges are given here as floats, unlike the integer RECT that vwSetAdvWindowRect takes.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowSourceRect(UInt32 dwAdvWindowID, float fLeft, float fTop, float fRight, float fBottom);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowRect(UInt32 dwAdvWindowID, ref RECT prSourceRect, ref RECT prDestRect);

        /// <summary>
        /// Position, size, rotation angle and rotation pivot are all set together in this one call.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowGeometry(UInt32 dwAdvWindowID, float fPosX, float fPosY, float fWidth,
                    float fHeight, float fRotAngle, float fRotPosX, float fRotPosY);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowGeometry(UInt32 dwAdvWindowID, ref float pfPosX, ref float pfPosY, ref float pfWidth,
                    ref float pfHeight, ref float pfRotAngle, ref float pfRotPosX, ref float pfRotPosY);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowBlending(UInt32 dwAdvWindowID, UInt32 dwBlendingType, UInt32 dwBlendingParam);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowBlending(UInt32 dwAdvWindowID, ref UInt32 pdwBlendingType, ref UInt32 pdwBlendingParam);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowColorKey(UInt32 dwAdvWindowID, UInt32 dwColorKeyAttribute, UInt32 dwColorKey);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowColorKey(UInt32 dwAdvWindowID, UInt32 dwColorKeyAttribute, ref UInt32 pdwColorKey);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowFiltering(UInt32 dwAdvWindowID, UInt32 dwFiltering);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowFiltering(UInt32 dwAdvWindowID, ref UInt32 pdwFiltering);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowZOrder(UInt32 dwAdvWindowID, UInt32 dwOtherAdvWindowID, UInt32 dwZOrderRelation);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowList(ref UInt32 pdwAdvWindowCount, ref UInt32 pdwAdvWindowIDList);

        /// <summary>
        /// Gives the number of windows on its own, separately from vwGetAdvWindowList.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowListCount();

        /// <summary>
        /// Brightness, contrast, hue and saturation are all passed as unsigned 32-bit values.
        /// </summary>
        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwSetAdvWindowProcAmp(UInt32 dwAdvWindowID, UInt32 dwBrightness,
                    UInt32 dwContrast, UInt32 lHue, UInt32 dwSaturation);

        [DllImport("mtxvwd.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 vwGetAdvWindowProcAmp(UInt32 dwAdvWindowID, ref UInt32 pdwBrightness, ref UInt32 pdwContrast,
                    ref UInt32 plHue, ref UInt32 pdwSaturation);
    }
}
