/*
 * Implements the shell's wall members as direct VwLib calls, converting arguments into the
 * library's structs and units on the way in. Most public methods return VwLib statuses through
 * ToResult, while creators, transitions and the IP-source setters throw through
 * ThrowWhenNotSuccess instead. Layout coordinates get desktopOffSet added before reaching the
 * library, and alpha and volume are rescaled to 0.0–1.0. Two IDs are created lazily and then
 * reused: backgroundWindowID by GetBackgroundWindow, which RelocateWindowsInZOrder stacks every
 * window above, and defaultAudioLinkID by GetAudioLink for link 0. The two handlers at the end
 * turn library events into the shell's IP-connection events and its changed-stream list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.VideoWallLibraries;

namespace NorreTra.VideowallController.Libraries
{
    /// <summary>
    /// The members of VwVideoWallBase no other part of VwVideoWallWindows implements: window
    /// geometry, colours, blending and z-order, borders, the wall background, IP stream getters,
    /// audio links and desktop capture, each over the VwLib call that does it.
    /// </summary>
    public partial class VwVideoWallWindows
    {
        /// <summary>
        /// Window behind every layout window that carries the wall background colour and image.
        /// </summary>
        private uint backgroundWindowID = 0;

        /// <summary>
        /// Turns a failed VwLib status into an exception carrying the status name.
        /// </summary>
        private static void ThrowWhenNotSuccess(VwStatus status)
        {
            // Any status other than OK throws, so a caller using this helper stops at the first
            // failing library call instead of returning a result.
            if (status != VwStatus.VwStatus_OK)
            {
                throw new Exception(status.ToString());
            }
        }

        /// <summary>
        /// Every non-OK status collapses to Failed, so the specific status is lost here, unlike
        /// ThrowWhenNotSuccess which keeps its name in the message.
        /// </summary>
        private static VideoWallResult ToResult(VwStatus status)
        {
            return status == VwStatus.VwStatus_OK ? VideoWallResult.Success : VideoWallResult.Failed;
        }

        /// <summary>
        /// ARGB as the layouts store it (0xAARRGGBB) to the library's colour.
        /// </summary>
        private static VwColor32 ToVwColor(int argb)
        {
            VwColor32 color = new VwColor32();
            // Each byte is shifted down, then masked. For 0x80FF0000, which is negative as an int,
            // the arithmetic shift still gives 0x80 after the mask, so alpha is 128, uiYR is 255,
            // and uiCbG and uiCrB are 0.
            color.uiAlpha = (byte)((argb >> 24) & 0xFF);
            color.uiYR = (byte)((argb >> 16) & 0xFF);
            color.uiCbG = (byte)((argb >> 8) & 0xFF);
            color.uiCrB = (byte)(argb & 0xFF);
            return color;
        }

        /// <summary>
        /// Every name to the library's own blending; the lower-case names as the image overlays
        /// take them (VwVideoWallWindows.SourcesAndOverlays), alpha and none solid. The keys are set beside it.
        /// </summary>
        private static VwBlending ToVwBlending(BlendingType blendingType)
        {
            // Any name not listed in a case falls through to the default and makes the window
            // solid.
            switch (blendingType)
            {
                case BlendingType.Alpha:
                case BlendingType.blend:
                    return VwBlending.VwBlending_ALPHA_TRANS;
                // The plain key names, single or range alike, collapse to one library mode. Which
                // key or range applies comes from the VwColorKey values set separately through
                // SetWindowSrcColorKey.
                case BlendingType.colorkey:
                case BlendingType.colorkeyrange:
                case BlendingType.alphachannel:
                case BlendingType.colorkeyrangealphablending:
                case BlendingType.SourceColorKeyContrast:
                case BlendingType.ColorSingle:
                case BlendingType.ColorSingleOver:
                case BlendingType.ColorRange:
                case BlendingType.ColorRangeOver:
                case BlendingType.SourceColorKey:
                case BlendingType.SrcColorKey:
                case BlendingType.SrcColorKeyRange:
                case BlendingType.BLND_SRCCOLOR_CK:
                    return VwBlending.VwBlending_SRC_COLOR_KEY;
                case BlendingType.SourceColorKeyAlpha:
                case BlendingType.SrcColorKeyAlpha:
                case BlendingType.SrcColorKeyRangeAlpha:
                case BlendingType.colorkeyblend:
                case BlendingType.colorkeyrangeblend:
                case BlendingType.alphablending:
                case BlendingType.colorrangeblend:
                case BlendingType.SourceColorKeyContrastAlpha:
                case BlendingType.SrcColorKeyRangeBlend:
                case BlendingType.SrcColorKeyRangeBlendWithLightSaber:
                case BlendingType.SrcColorKeyRangeBlendLightSaber2Frames:
                case BlendingType.SrcColorKeyRangeBlendLightSaber2FramesGlobalSaberColor:
                case BlendingType.SrcColorKeyRangeBlendWithLightSaber2Frames:
                case BlendingType.SrcColorKeyRangeBlendWithLightSaber2FramesGlobalSaberColor:
                case BlendingType.GlobalSrcColorKeyRangeBlend:
                case BlendingType.GlobalSrcColorKeyRangeBlendWithLightSaber:
                case BlendingType.AdvancedFixedColorKeyAlphaBlend:
                case BlendingType.AdvancedFixedColorKeyAlphaBlendForStaticBG:
                case BlendingType.AdvancedRangeKeyAlphaBlendWithGlobalAlpha:
                case BlendingType.AdvancedRangeColorKeyAlphaBlendWithGlobalAlphaForStaticBG:
                case BlendingType.PerPixelColorKeyAndAlphaBlend:
                case BlendingType.PerPixelColorKeyAndAlphaBlendForStaticBG:
                case BlendingType.PerPixelColorKeyAlphaBlendWithGlobalAlpha:
                case BlendingType.PerPixelColorKeyAlphaBlendWithGlobalAlphaForStaticBG:
                    return VwBlending.VwBlending_SRC_COLOR_KEY_ALPHA_TRANS;
                // Reversed and Inverse names go to the inverse colour-key modes, and the next
                // group, whose names end in Alpha, adds alpha transparency to that mode.
                case BlendingType.ColorSingleReversed:
                case BlendingType.ColorSingleOverReversed:
                case BlendingType.ColorRangeReversed:
                case BlendingType.ColorRangeOverReversed:
                case BlendingType.InverseSrcColorKey:
                case BlendingType.InverseSrcColorKeyRange:
                    return VwBlending.VwBlending_INV_SRC_COLOR_KEY;
                case BlendingType.InverseSrcColorKeyAlpha:
                case BlendingType.InverseSrcColorKeyRangeAlpha:
                    return VwBlending.VwBlending_INV_SRC_COLOR_KEY_ALPHA_TRANS;
                default:
                    return VwBlending.VwBlending_SOLID;
            }
        }

        #region windows
        /// <summary>
        /// The new ID is written back into the WindowInfo as an int, so later calls that take the
        /// WindowInfo reach the same window. A failed create throws before anything is written,
        /// while a failed placement is ignored and the ID is still returned.
        /// </summary>
        public override uint CreateWindow(WindowInfo w)
        {
            uint windowID = 0;
            ThrowWhenNotSuccess(VwLib.VwWindow_Create(ref windowID));
            w.windowID = (int)windowID;
            SetWindowLocation(w);
            return windowID;
        }

        public override VideoWallResult SetWindowZIndex(uint windowID, int ZIndex)
        {
            // An unknown window ID fails without touching any ZIndex or the stacking.
            int index = GetWindowIndex(windowID);
            if (index == -1)
                return VideoWallResult.Failed;
            lock (windows)
            {
                // The write happens under the lock on windows, the same lock
                // RelocateWindowsInZOrder takes when it reads the list.
                windows[index].ZIndex = ZIndex;
            }
            RelocateWindowsInZOrder();
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Stacks the library windows as their shell windows' ZIndex orders them, lowest first, with
        /// the background window under all of them.
        /// </summary>
        public override void RelocateWindowsInZOrder()
        {
            List<IVideoShellWindow> ordered;
            lock (windows)
            {
                // The sorted copy is taken under the lock, so the library calls below run without
                // holding it. OrderBy is stable, so windows with equal ZIndex keep their list
                // order.
                ordered = windows.OrderBy(w => w.ZIndex).ToList();
            }
            // Each window is placed just above the one before it. For example, with background 5
            // and windows A (ZIndex 1) and B (ZIndex 2), A goes above 5 and then B goes above A.
            uint previousWindowID = backgroundWindowID;
            foreach (IVideoShellWindow window in ordered)
            {
                // Until the background window exists (ID 0), the lowest window is sent to the
                // bottom and the others chain above it.
                if (previousWindowID == 0)
                    VwLib.VwWindow_SetZOrder(window.WindowID, VwZOrderRelation.VwZOrderRelation_BOTTOM, 0);
                else
                    SetZOrderAfter(window.WindowID, previousWindowID);
                previousWindowID = window.WindowID;
            }
        }

        public override void SetZOrderAfter(uint windowID, uint previousWindowID)
        {
            VwStatus status = VwLib.VwWindow_SetZOrder(windowID, VwZOrderRelation.VwZOrderRelation_ABOVE, previousWindowID);
            // Failures are only logged, so one failing window does not stop the restacking of the
            // rest.
            if (status != VwStatus.VwStatus_OK)
                this.Log().Error(() => string.Format("{0} - window {1} above {2}: {3}", NorreTraUtils.GetCurrentMethodName(), windowID, previousWindowID, status));
        }

        public override VideoWallResult SetWindowProcAmps(uint windowID, ProcAmpInfo procAmps)
        {
            // A null set changes nothing and counts as success.
            if (procAmps == null)
                return VideoWallResult.Success;
            // Each setter runs only while every earlier one has succeeded, and only for values
            // that are both flagged and present. The first failing status is returned and the amps
            // after it are skipped.
            VwStatus status = VwStatus.VwStatus_OK;
            if (procAmps.HasBrightness && procAmps.Brightness.HasValue && status == VwStatus.VwStatus_OK)
                status = VwLib.VwWindow_SetBrightness(windowID, procAmps.Brightness.Value);
            if (procAmps.HasContrast && procAmps.Contrast.HasValue && status == VwStatus.VwStatus_OK)
                status = VwLib.VwWindow_SetContrast(windowID, procAmps.Contrast.Value);
            if (procAmps.HasHue && procAmps.Hue.HasValue && status == VwStatus.VwStatus_OK)
                status = VwLib.VwWindow_SetHue(windowID, procAmps.Hue.Value);
            if (procAmps.HasSaturation && procAmps.Saturation.HasValue && status == VwStatus.VwStatus_OK)
                status = VwLib.VwWindow_SetSaturation(windowID, procAmps.Saturation.Value);
            return ToResult(status);
        }

        public override VideoWallResult SetWindowFiltering(uint windowID, WindowFilteringType windowFiltering)
        {
            // Any filtering type other than Nearest falls back to bilinear.
            VwFiltering filtering = windowFiltering == WindowFilteringType.Nearest ? VwFiltering.VwFiltering_NEAREST : VwFiltering.VwFiltering_BILINEAR;
            return ToResult(VwLib.VwWindow_SetFiltering(windowID, filtering));
        }

        public override VideoWallResult SetWindowBackgroundColor(uint windowID, int backgroundColor)
        {
            return ToResult(VwLib.VwWindow_SetBkgColor(windowID, ToVwColor(backgroundColor)));
        }

        /// <summary>
        /// Shows the part of the source given by the window's region, cut further by the source's
        /// own cropping; the whole source when neither is set.
        /// </summary>
        public override VideoWallResult SetWindowSrcRegion(WindowInfo windowInfo)
        {
            // The window's own region takes precedence; the source's cropping is used only when
            // the window has none and the source is known and has current info.
            Rectangle region = windowInfo.HasRegion ? windowInfo.Region : null;
            if (!string.IsNullOrEmpty(windowInfo.Source))
            {
                SourceBase source = sourceManager.GetSource(windowInfo.Source);
                if (region == null && source != null && source.CurrentInfo != null)
                    region = source.CurrentInfo.Cropping;
            }

            VwRectF rect = new VwRectF();
            VwRegionMode mode = VwRegionMode.VwRegionMode_FULL;
            // With no region the FULL mode goes out with an untouched rect; otherwise the four
            // edges are copied as absolute crop coordinates.
            if (region != null)
            {
                mode = VwRegionMode.VwRegionMode_ABSOLUTE_CROP;
                rect.fLeft = region.Left;
                rect.fTop = region.Top;
                rect.fRight = region.Right;
                rect.fBottom = region.Bottom;
            }
            return ToResult(VwLib.VwWindow_SetSrcRegion((uint)windowInfo.windowID, mode, ref rect));
        }

        /// <summary>
        /// While the window's input has no signal the window shows its background colour.
        /// </summary>
        public override VideoWallResult SetWindowSrcInactiveAction(WindowInfo windowInfo)
        {
            uint sourceID = 0;
            // The source ID itself is not used further: this only checks that the query succeeds,
            // and a failure is returned before anything is changed.
            VwStatus status = VwLib.VwWindow_GetSource((uint)windowInfo.windowID, ref sourceID);
            if (status != VwStatus.VwStatus_OK)
                return ToResult(status);
            // Alternate source ID 0 is passed together with the window's BackColor, read as
            // 0xAARRGGBB.
            return ToResult(VwLib.VwWindow_SetAltSource((uint)windowInfo.windowID, 0, ToVwColor(windowInfo.BackColor)));
        }

        public override VideoWallResult SetWindowBlending(uint windowID, BlendingType blendingType)
        {
            return ToResult(VwLib.VwWindow_SetBlending(windowID, ToVwBlending(blendingType)));
        }

        /// <summary>
        /// Alpha is 0 to 255 in the layouts and 0.0 to 1.0 in the library.
        /// </summary>
        public override VideoWallResult SetWindowAlpha(uint windowID, int alpha)
        {
            // Examples: 255 gives 1.0 and 128 gives about 0.502. Values outside 0–255 are passed
            // on without clamping.
            return ToResult(VwLib.VwWindow_SetAlpha(windowID, alpha / 255.0f));
        }

        public override VideoWallResult SetWindowSrcColorKey(uint windowID, VwColorKey colorKeyType, int srcColorKey)
        {
            return ToResult(VwLib.VwWindow_SetColorKey(windowID, colorKeyType, ToVwColor(srcColorKey)));
        }

        /// <summary>
        /// Places and sizes the window at its layout location, in desktop coordinates.
        /// </summary>
        public override VideoWallResult SetWindowLocation(WindowInfo w)
        {
            // Position comes first; if it fails, the result is returned at once and the size is
            // never set.
            VideoWallResult result = SetWindowPosition((uint)w.windowID, w.Location);
            if (result != VideoWallResult.Success)
                return result;
            return SetWindowDimension((uint)w.windowID, w.Size);
        }

        /// <summary>
        /// Geometry options keep the source's aspect ratio inside the window; without them the
        /// source fills the window.
        /// </summary>
        public override VideoWallResult SetWindowGeometry(WindowInfo windowInfo)
        {
            // UseGeometryOptions alone decides; ResetWindowGeometry below always returns the
            // window to fit-to-window.
            VwScalingOpt scaling = windowInfo.UseGeometryOptions() ? VwScalingOpt.VwScalingOpt_KEEP_ASPECT_RATIO : VwScalingOpt.VwScalingOpt_FIT_TO_WINDOW;
            return ToResult(VwLib.VwWindow_SetScaling((uint)windowInfo.windowID, scaling));
        }

        public override VideoWallResult ResetWindowGeometry(WindowInfo windowInfo)
        {
            return ToResult(VwLib.VwWindow_SetScaling((uint)windowInfo.windowID, VwScalingOpt.VwScalingOpt_FIT_TO_WINDOW));
        }

        public override VideoWallResult SetWindowPosition(uint windowID, Point<int> position)
        {
            VwPointF point = new VwPointF();
            // Layout positions are shifted by desktopOffSet: an offset of (-1920, 0) with X = 100
            // sends X = -1820 to the library. Size is not shifted.
            point.fX = position.X + desktopOffSet.X;
            point.fY = position.Y + desktopOffSet.Y;
            return ToResult(VwLib.VwWindow_SetPosition(windowID, ref point));
        }

        public override VideoWallResult SetWindowDimension(uint windowID, Size size)
        {
            VwSizeF dimension = new VwSizeF();
            dimension.fWidth = (float)size.Width;
            dimension.fHeight = (float)size.Height;
            return ToResult(VwLib.VwWindow_SetDimension(windowID, ref dimension));
        }

        /// <summary>
        /// Draws the border as the window's border style, colour and thickness; BorderType None
        /// removes it.
        /// </summary>
        public override VideoWallResult SetWindowBorders(uint vwWindowID, BorderInfo borderInfo)
        {
            if (borderInfo == null)
                return VideoWallResult.Success;
            // Any border type other than None is drawn solid.
            VwBorderStyle style = borderInfo.borderType == BorderType.None ? VwBorderStyle.VwBorderStyle_NONE : VwBorderStyle.VwBorderStyle_SOLID;
            VwStatus status = VwLib.VwWindow_SetBorderStyle(vwWindowID, style);
            // For None, setting the style is the whole job. Colour and thickness are sent only for
            // a solid border, and any failure stops the sequence with that status.
            if (status != VwStatus.VwStatus_OK || style == VwBorderStyle.VwBorderStyle_NONE)
                return ToResult(status);
            // borderColor is cast to int and read in the same 0xAARRGGBB layout as the other
            // colours.
            status = VwLib.VwWindow_SetBorderColor(vwWindowID, ToVwColor((int)borderInfo.borderColor));
            if (status != VwStatus.VwStatus_OK)
                return ToResult(status);
            VwRectF size = new VwRectF();
            // The same thickness goes on all four edges: a thickness of 3 gives 3 on the left,
            // top, right and bottom.
            size.fLeft = size.fTop = size.fRight = size.fBottom = borderInfo.borderThickness;
            return ToResult(VwLib.VwWindow_SetBorderSize(vwWindowID, ref size));
        }

        /// <summary>
        /// Gives every window without its own border the layout border.
        /// </summary>
        public override VideoWallResult SetLayoutBorders(LayoutInfo layoutInfo)
        {
            // Without a layout or a layout border, nothing changes and the result is success.
            if (layoutInfo == null || layoutInfo.BorderInfo == null)
                return VideoWallResult.Success;
            foreach (WindowInfo window in layoutInfo.Windows)
            {
                // Windows with their own border keep it. The first window that fails stops the
                // loop and its result is returned, leaving later windows without the layout
                // border.
                if (window.HasBorder)
                    continue;
                VideoWallResult result = SetWindowBorders((uint)window.windowID, layoutInfo.BorderInfo);
                if (result != VideoWallResult.Success)
                    return result;
            }
            return VideoWallResult.Success;
        }
        #endregion

        #region wall background
        /// <summary>
        /// Creates the background window over the whole desktop, under every other window.
        /// </summary>
        private uint GetBackgroundWindow()
        {
            // The window is created only once. Later calls return the stored ID, so position, size
            // and bottom z-order are set only at creation, and a failed create throws.
            if (backgroundWindowID == 0)
            {
                ThrowWhenNotSuccess(VwLib.VwWindow_Create(ref backgroundWindowID));
                int right = 0, bottom = 0;
                DesktopInfo desktopInfo = GetDesktopInfo();
                if (desktopInfo != null && desktopInfo.Displays != null)
                {
                    foreach (var display in desktopInfo.Displays)
                    {
                        // The size is the largest right and bottom edge over all displays,
                        // measured from 0,0. Displays of 1920x1080 at 0,0 and at 1920,0 give
                        // 3840x1080; with no desktop info the size stays 0x0.
                        right = Math.Max(right, display.X + display.Width);
                        bottom = Math.Max(bottom, display.Y + display.Height);
                    }
                }
                VwPointF point = new VwPointF();
                VwSizeF size = new VwSizeF();
                size.fWidth = right;
                size.fHeight = bottom;
                // The point stays at 0,0, with no desktopOffSet added, unlike SetWindowPosition.
                // The statuses of these three calls are not checked.
                VwLib.VwWindow_SetPosition(backgroundWindowID, ref point);
                VwLib.VwWindow_SetDimension(backgroundWindowID, ref size);
                VwLib.VwWindow_SetZOrder(backgroundWindowID, VwZOrderRelation.VwZOrderRelation_BOTTOM, 0);
            }
            return backgroundWindowID;
        }

        public override VideoWallResult SetBackgroundColor(System.Drawing.Color backgroundColor)
        {
            // Color.ToArgb packs the colour in the same 0xAARRGGBB layout that ToVwColor unpacks.
            return ToResult(VwLib.VwWindow_SetBkgColor(GetBackgroundWindow(), ToVwColor(backgroundColor.ToArgb())));
        }

        public override VideoWallResult SetBackgroundImage(ImageOverlayInfo imageInfo, bool useSameImage = false)
        {
            // With no image or no image name there is nothing to show, and the result is success.
            if (imageInfo == null || string.IsNullOrEmpty(imageInfo.ImageName))
                return VideoWallResult.Success;
            imageInfo.isDisplayed = false;
            return ApplyWindowImageOverlay(GetBackgroundWindow(), imageInfo, useSameImage);
        }

        public override VideoWallResult RemoveBackgroundImage(ImageOverlayInfo imageInfo)
        {
            if (imageInfo == null)
                return VideoWallResult.Success;
            // The overlay's sub-window, if one was made, is removed and its ID cleared before the
            // overlay itself is released.
            if (imageInfo.subWindowID != 0)
            {
                RemoveWindow((uint)imageInfo.subWindowID);
                imageInfo.subWindowID = 0;
            }
            imageInfo.isDisplayed = false;
            return ReleaseImageOverlay(imageInfo);
        }
        #endregion

        #region IP sources
        public override void DestroyIPSource(uint resourceID)
        {
            // An IP source no window has shown has no stream yet (0): nothing to destroy.
            if (resourceID != 0)
                ThrowWhenNotSuccess(VwLib.VwIpStreamIn_Destroy(resourceID));
        }

        public override uint GetIPSourceVideoStreamID(uint resourceID)
        {
            uint videoStreamID = 0;
            // The status is not checked, so a failed lookup returns 0.
            VwLib.VwIpStreamIn_GetVideoStream(resourceID, ref videoStreamID);
            return videoStreamID;
        }

        /// <summary>
        /// URL of the IP stream that gives the video stream, or an empty string.
        /// </summary>
        public override string GetIPSourceURL(uint streamID)
        {
            // This is a linear search over every IP input: each input's video stream is compared
            // with streamID. The first match whose config can be read returns its URL, and a null
            // URL becomes empty.
            uint count = 0;
            VwLib.VwIpStreamIn_GetCount(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint ipStreamID = 0;
                // Inputs whose ID cannot be read are skipped instead of ending the search.
                if (VwLib.VwIpStreamIn_GetID(i, ref ipStreamID) != VwStatus.VwStatus_OK)
                    continue;
                if (GetIPSourceVideoStreamID(ipStreamID) != streamID)
                    continue;
                VwIpConnectionConfig config = new VwIpConnectionConfig();
                // If a matching input's config cannot be read, the search goes on to the next
                // input.
                if (VwLib.VwIpStreamIn_GetConnectionConfig(ipStreamID, ref config) == VwStatus.VwStatus_OK)
                    return config.szUrl ?? string.Empty;
            }
            return string.Empty;
        }

        public override uint GetIPSourceVideoWidth(uint streamID)
        {
            VwVideoMode mode = new VwVideoMode();
            // The status is not checked, so a failed read returns the width of the newly made,
            // unfilled mode. GetIPSourceVideoHeight below works the same way.
            VwLib.VwVideoStream_GetVideoMode(streamID, ref mode);
            return mode.uiWidth;
        }

        public override uint GetIPSourceVideoHeight(uint streamID)
        {
            VwVideoMode mode = new VwVideoMode();
            VwLib.VwVideoStream_GetVideoMode(streamID, ref mode);
            return mode.uiHeight;
        }

        public override VideoWallResult IPSourceIsConnected(uint ipStreamID, ref bool isConnected)
        {
            VwIpConnectionStatus status = VwIpConnectionStatus.VwIpConnectionStatus_UNDETERMINED;
            VwStatus result = VwLib.VwIpStreamIn_GetConnectionStatus(ipStreamID, ref status);
            // The result is connected only when the query succeeded and the status is CONNECTED.
            // On a failed query, isConnected is false and Failed is returned.
            isConnected = result == VwStatus.VwStatus_OK && status == VwIpConnectionStatus.VwIpConnectionStatus_CONNECTED;
            return ToResult(result);
        }

        public override void SetIPSourceRecovery(uint resourceID, bool autoRecover, uint recoveryAttemps = 0, uint recoveryDelay = 0, uint recoveryStartDelay = 0)
        {
            VwIpRecoveryConfig config = new VwIpRecoveryConfig();
            // Attempt count, delay between attempts and delay before the first attempt are passed
            // as given, and autoRecover becomes 1 or 0. A failure throws.
            config.uiAttemptCount = recoveryAttemps;
            config.uiAttemptDelay = recoveryDelay;
            config.uiStartDelay = recoveryStartDelay;
            ThrowWhenNotSuccess(VwLib.VwIpStreamIn_SetAutoRecoveryConfig(resourceID, autoRecover ? 1 : 0, ref config));
        }

        public override void SetIPSourceExtraLatency(uint resourceID, uint extraLatency = 0)
        {
            ThrowWhenNotSuccess(VwLib.VwIpStreamIn_SetExtraLatency(resourceID, extraLatency));
        }

        public override uint GetIPSourceExtraLatency(uint resourceID)
        {
            uint extraLatency = 0;
            // The status is not checked; a failed read returns 0, and
            // GetIPSourceMaxExtraLatencyValue does the same.
            VwLib.VwIpStreamIn_GetExtraLatency(resourceID, ref extraLatency);
            return extraLatency;
        }

        public override uint GetIPSourceMaxExtraLatencyValue()
        {
            uint maxExtraLatency = 0;
            VwLib.VwIpStreamIn_GetMaxExtraLatency(ref maxExtraLatency);
            return maxExtraLatency;
        }

        public override VideoWallResult IPSourceGetAudioStreamID(uint sourceID, ref uint audioStreamID)
        {
            return ToResult(VwLib.VwIpStreamIn_GetAudioStream(sourceID, ref audioStreamID));
        }
        #endregion

        #region audio
        public override VideoWallResult GetAudioStreamParentID(uint audioStreamID, ref uint parentID)
        {
            return ToResult(VwLib.VwAudioStream_GetParentDevice(audioStreamID, ref parentID));
        }

        public override VideoWallResult AvInGetAudioStreamID(uint index, ref uint audioStreamID)
        {
            uint avInID = 0;
            // The index is first resolved to the input's ID. A failed lookup returns before the
            // audio stream is asked for, leaving audioStreamID unchanged.
            VwStatus status = VwLib.VwAvIn_GetID(index, ref avInID);
            if (status != VwStatus.VwStatus_OK)
                return ToResult(status);
            return ToResult(VwLib.VwAvIn_GetAudioStream(avInID, ref audioStreamID));
        }

        public override VideoWallResult AvInGetSourceID(ref uint sourceID, uint index)
        {
            return ToResult(VwLib.VwAvIn_GetID(index, ref sourceID));
        }

        public override VideoWallResult IsAudioStreamAvailable(uint audioStreamID, ref bool isAvailable)
        {
            VwLib.VwAudioStreamStatus status = VwLib.VwAudioStreamStatus.VwAudioStreamStatus_INACTIVE;
            VwStatus result = VwLib.VwAudioStream_GetStatus(audioStreamID, ref status);
            // The stream counts as available only when the query succeeded and the stream is
            // ACTIVE.
            isAvailable = result == VwStatus.VwStatus_OK && status == VwLib.VwAudioStreamStatus.VwAudioStreamStatus_ACTIVE;
            return ToResult(result);
        }

        /// <summary>
        /// Plays the audio stream on the audio link; link 0 is the wall's default link, created
        /// on first use.
        /// </summary>
        public override VideoWallResult PlayAudioTrack(uint audioStreamID, uint audioLinkID)
        {
            uint linkID = GetAudioLink(audioLinkID);
            VwStatus status = VwLib.VwAudioLink_SetSource(linkID, audioStreamID);
            // currentAudioStreamID is one field for all links, so it holds the last stream started
            // on any link, and StopAudioTrack on any link clears it.
            if (status == VwStatus.VwStatus_OK)
                currentAudioStreamID = audioStreamID;
            return ToResult(status);
        }

        public override VideoWallResult StopAudioTrack(uint audioLinkID)
        {
            VwStatus status = VwLib.VwAudioLink_SetSource(GetAudioLink(audioLinkID), 0);
            if (status == VwStatus.VwStatus_OK)
                currentAudioStreamID = 0;
            return ToResult(status);
        }

        /// <summary>
        /// Volume is 0 to 100 for the callers and 0.0 to 1.0 in the library.
        /// </summary>
        public override VideoWallResult AudioTrackSetVolume(uint audioLinkID, uint volume)
        {
            // The volume is clamped to 100 first: 150 becomes 1.0 and 50 becomes 0.5.
            return ToResult(VwLib.VwAudioLink_SetVolume(GetAudioLink(audioLinkID), Math.Min(volume, 100) / 100.0f));
        }

        public override VideoWallResult AudioTrackGetVolume(uint audioLinkID, ref uint volume)
        {
            float value = 0;
            VwStatus status = VwLib.VwAudioLink_GetVolume(GetAudioLink(audioLinkID), ref value);
            // The value is rounded back: 0.504 gives 50. The conversion runs even when the read
            // failed, giving 0 from the initial value.
            volume = (uint)Math.Round(value * 100);
            return ToResult(status);
        }

        public override bool AudioTrackIsActive(uint audioStreamID)
        {
            // Stream 0 never counts as active, since StopAudioTrack sets the field to 0.
            return audioStreamID != 0 && audioStreamID == currentAudioStreamID;
        }

        public override VideoWallResult AudioLinkGetSourceID(uint audioLinkID, ref uint sourceID)
        {
            return ToResult(VwLib.VwAudioLink_GetSource(GetAudioLink(audioLinkID), ref sourceID));
        }

        private uint GetAudioLink(uint audioLinkID)
        {
            // A non-zero link ID is used as given, without checking that the link exists.
            if (audioLinkID != 0)
                return audioLinkID;
            // Link 0 creates one default link on first use and reuses it after that; a failed
            // create throws.
            if (defaultAudioLinkID == 0)
                ThrowWhenNotSuccess(VwLib.VwAudioLink_Create(ref defaultAudioLinkID));
            return defaultAudioLinkID;
        }
        #endregion

        #region desktop capture and encoder
        public override VideoWallResult CreateDeskCap(ref uint deskCapID)
        {
            return ToResult(VwLib.VwDeskCap_Create(ref deskCapID));
        }

        public override VideoWallResult SetDeskCapRegion(uint deskCapID, Rectangle region)
        {
            // These are integer edges, unlike the float rects used for windows, and the region is
            // not shifted by desktopOffSet.
            VwRect rect = new VwRect();
            rect.iLeft = region.Left;
            rect.iTop = region.Top;
            rect.iRight = region.Right;
            rect.iBottom = region.Bottom;
            return ToResult(VwLib.VwDeskCap_SetRect(deskCapID, ref rect));
        }

        public override VideoWallResult SetDeskCapCursorVisibility(uint deskCapID, bool showCursor)
        {
            // The flag is passed as 1 or 0.
            return ToResult(VwLib.VwDeskCap_SetCursorVisibility(deskCapID, showCursor ? 1u : 0u));
        }

        public override VideoWallResult DestroyDeskCap(uint deskCapID)
        {
            return ToResult(VwLib.VwDeskCap_Destroy(deskCapID));
        }

        public override VideoWallResult CreateEncoder(uint deviceID, ref uint encoderID)
        {
            return ToResult(VwLib.VwH264Enc_Create(ref encoderID, deviceID));
        }
        #endregion

        #region transitions
        /// <summary>
        /// Sets a transition on the window of the layout it names: its start (at once, or with or
        /// after the transition it names), its length, the window position, size and alpha it goes
        /// from and to, and the source it shows.
        /// </summary>
        public override VideoWallResult TransitionSetParameters(TransitionInfo info, List<TransitionInfo> transitionsInfoList)
        {
            // Missing info or a transition not yet created (ID 0) fails. Past this point, library
            // errors throw instead of returning Failed.
            if (info == null || info.TransitionID == 0)
                return VideoWallResult.Failed;
            uint transID = info.TransitionID;

            // WindowIndex indexes the shell's windows list; an index outside it leaves the
            // transition's window unset instead of failing.
            if (info.WindowIndex >= 0 && info.WindowIndex < windows.Count)
                ThrowWhenNotSuccess(VwLib.VwTrans_SetWindow(transID, windows[info.WindowIndex].WindowID));

            // Start and end use the same helper, and each looks up its own named transition in
            // transitionsInfoList.
            ThrowWhenNotSuccess(SetTransitionCondition(transID, true, info.StartTrigger, info.StartID, info.StartOffset, transitionsInfoList));
            ThrowWhenNotSuccess(SetTransitionCondition(transID, false, info.StopTrigger, info.StopID, info.StopOffset, transitionsInfoList));

            // Position and size animate only when both endpoints exist. X and Y get desktopOffSet
            // just as in SetWindowPosition; width and height do not.
            if (info.StartPosition != null && info.StopPosition != null)
            {
                SetTransitionEffect(transID, VwLib.VwTransEffect.VW_TRANS_EFFECT_X, info.StartPosition.Left + desktopOffSet.X, info.StopPosition.Left + desktopOffSet.X);
                SetTransitionEffect(transID, VwLib.VwTransEffect.VW_TRANS_EFFECT_Y, info.StartPosition.Top + desktopOffSet.Y, info.StopPosition.Top + desktopOffSet.Y);
                SetTransitionEffect(transID, VwLib.VwTransEffect.VW_TRANS_EFFECT_W, info.StartPosition.Width, info.StopPosition.Width);
                SetTransitionEffect(transID, VwLib.VwTransEffect.VW_TRANS_EFFECT_H, info.StartPosition.Height, info.StopPosition.Height);
            }
            // Each effect is switched on only when both its start and stop values are set. Alpha
            // uses the same 0–255 to 0.0–1.0 scale as SetWindowAlpha, so 0 to 255 fades from 0.0
            // to 1.0.
            if (info.StartAlpha.HasValue && info.StopAlpha.HasValue)
                SetTransitionEffect(transID, VwLib.VwTransEffect.VW_TRANS_EFFECT_OPACITY, info.StartAlpha.Value / 255.0f, info.StopAlpha.Value / 255.0f);
            if (info.StartBrightness.HasValue && info.StopBrightness.HasValue)
                SetTransitionEffect(transID, VwLib.VwTransEffect.VwTransEffect_WINDOW_BRIGHTNESS, info.StartBrightness.Value, info.StopBrightness.Value);
            if (info.StartContrast.HasValue && info.StopContrast.HasValue)
                SetTransitionEffect(transID, VwLib.VwTransEffect.VwTransEffect_WINDOW_CONTRAST, info.StartContrast.Value, info.StopContrast.Value);
            if (info.StartHue.HasValue && info.StopHue.HasValue)
                SetTransitionEffect(transID, VwLib.VwTransEffect.VwTransEffect_WINDOW_HUE, info.StartHue.Value, info.StopHue.Value);
            if (info.StartSaturation.HasValue && info.StopSaturation.HasValue)
                SetTransitionEffect(transID, VwLib.VwTransEffect.VwTransEffect_WINDOW_SATURATION, info.StartSaturation.Value, info.StopSaturation.Value);

            // A named source is attached to the transition and its StreamID set as the
            // source-section effect. An unknown source name is skipped without an error.
            if (!string.IsNullOrWhiteSpace(info.SourceName))
            {
                SourceBase source = sourceManager.GetSource(info.SourceName);
                if (source != null)
                {
                    source.AttachTransition(transID);
                    ThrowWhenNotSuccess(VwLib.VwTrans_SetEffectState(transID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCSECTION_ID, 1));
                    ThrowWhenNotSuccess(VwLib.VwTrans_SetEffectValueID(transID, VwLib.VwTransEffect.VW_TRANS_EFFECT_SRCSECTION_ID, source.StreamID));
                }
            }
            return VideoWallResult.Success;
        }

        private void SetTransitionEffect(uint transID, VwLib.VwTransEffect effect, float startValue, float endValue)
        {
            // The effect is switched on before its values are set, and a failure in either call
            // throws.
            ThrowWhenNotSuccess(VwLib.VwTrans_SetEffectState(transID, effect, 1));
            ThrowWhenNotSuccess(VwLib.VwTrans_SetEffectValueFloat(transID, effect, startValue, endValue));
        }

        /// <summary>
        /// Start or end of a transition: Immediate (and any trigger without another transition)
        /// stands alone, WhenStarting/WhenStopping follow the named transition's start or end
        /// after the offset in milliseconds.
        /// </summary>
        private VwStatus SetTransitionCondition(uint transID, bool start, TransitionTrigger trigger, string otherName, int? offset, List<TransitionInfo> transitionsInfoList)
        {
            // The condition stays independent with other ID 0 unless a created transition with
            // that name is found and the trigger is WhenStarting or WhenStopping.
            VwLib.VwTransCondition condition = VwLib.VwTransCondition.VwTransCondition_INDEPENDENT;
            uint otherID = 0;
            TransitionInfo other = null;
            if (!string.IsNullOrEmpty(otherName) && transitionsInfoList != null)
                other = transitionsInfoList.Find(t => string.Equals(t.TransitionName, otherName, StringComparison.InvariantCultureIgnoreCase));
            if (other != null && other.TransitionID != 0)
            {
                if (trigger == TransitionTrigger.WhenStarting)
                {
                    condition = VwLib.VwTransCondition.VwTransCondition_ON_OTHER_START;
                    otherID = other.TransitionID;
                }
                else if (trigger == TransitionTrigger.WhenStopping)
                {
                    condition = VwLib.VwTransCondition.VwTransCondition_ON_OTHER_END;
                    otherID = other.TransitionID;
                }
            }
            // The offset is converted from milliseconds to seconds, so 1500 gives 1.5 and null
            // gives 0. The offset is passed even for an independent condition.
            float seconds = (offset ?? 0) / 1000.0f;
            return start ? VwLib.VwTrans_SetStart(transID, condition, otherID, seconds)
                         : VwLib.VwTrans_SetEnd(transID, condition, otherID, seconds);
        }
        #endregion
        #region window helpers
        /// <summary>
        /// A new library window shows the stream at its layout location with its settings.
        /// </summary>
        private void ConfigureWindow(WindowInfo w, uint streamID)
        {
            uint windowID = (uint)w.windowID;
            // An application's native window shows the application: its stream ID (counted down
            // from uint.MaxValue by SourceApplication) is no library stream.
            if (!(sourceManager.GetSource(w.Source) is SourceApplication))
                ThrowWhenNotSuccess(VwLib.VwWindow_SetSource(windowID, streamID));
            // Source, then fill, then settings: a BackColor among the settings therefore replaces
            // the black fill.
            if (streamID == 0)
                SetWindowFill(windowID);
            SetWindowSettings(w);
            // Location is applied last and its result is not checked.
            SetWindowLocation(w);
            // The always-on-top attribute is set only when the start options ask for it.
            if (StartOptions != null && StartOptions.WindowsAlwaysOnTop)
                VwLib.VwWindow_SetZOrderAttribute(windowID, VwWindowZOrderAttribute.VwWindowZOrderAttribute_ALWAYS_ON_TOP);
        }

        /// <summary>
        /// A window without a stream is filled with its opaque black background.
        /// </summary>
        private void SetWindowFill(uint windowID)
        {
            // 0xFF000000 is alpha 255 with zero colour bytes; unchecked is needed because the
            // constant exceeds int.MaxValue.
            VwLib.VwWindow_SetBkgColor(windowID, ToVwColor(unchecked((int)0xFF000000)));
        }

        /// <summary>
        /// Applies the window's own settings that are set: background colour, filtering, proc
        /// amps, blending with its colour keys, and alpha.
        /// </summary>
        private void SetWindowSettings(WindowInfo w)
        {
            uint windowID = (uint)w.windowID;
            // Each setting is applied only when flagged, and the results are ignored, so one
            // failing setter does not stop the rest.
            if (w.HasBackColor)
                SetWindowBackgroundColor(windowID, w.BackColor);
            if (w.HasFiltering)
                SetWindowFiltering(windowID, w.WindowFiltering);
            if (w.ProcAmps != null)
                SetWindowProcAmps(windowID, w.ProcAmps);
            if (w.HasBlendingType)
            {
                SetWindowBlending(windowID, w.BlendingType);
                // Colour keys are set only together with a blending type: the single key first,
                // then the low and high ends of the range.
                if (w.HasSrcColorKey)
                    SetWindowSrcColorKey(windowID, VwColorKey.Single, w.SrcColorKey);
                if (w.HasSrcColorKeyRange)
                {
                    SetWindowSrcColorKey(windowID, VwColorKey.Low, w.SrcColorKeyLow);
                    SetWindowSrcColorKey(windowID, VwColorKey.High, w.SrcColorKeyHigh);
                }
            }
            if (w.HasAlpha)
                SetWindowAlpha(windowID, w.Alpha);
        }

        private VwSizeF GetWindowSize(uint windowID)
        {
            VwSizeF size = new VwSizeF();
            // The status is not checked; a failed read returns the size as newly made.
            VwLib.VwWindow_GetDimension(windowID, ref size);
            return size;
        }
        #endregion

        #region library events
        /// <summary>
        /// Result of an IP stream connection: connected, or timed out on a failure status.
        /// </summary>
        private int vwLibIPSourceConnected(IntPtr pvUserData, uint hIPStreamID, VwIpStreamInEvent eEvent, VwStatus eStatus)
        {
            // Only the CONNECTED event is handled. Its status chooses between the connected and
            // timed-out events, and the status name is kept in Response.
            if (eEvent == VwIpStreamInEvent.VW_IP_STREAM_IN_EVENT_CONNECTED)
            {
                IpConnectedEventArgs args = new IpConnectedEventArgs(hIPStreamID);
                args.Response = eStatus.ToString();
                if (eStatus == VwStatus.VwStatus_OK)
                    OnIPConnected(args);
                else
                    OnIPConnectedTimedOut(args);
            }
            // Returns 1 whatever the event.
            return 1;
        }

        /// <summary>
        /// Keeps the video streams whose mode changed, for the shell to tell its clients, and
        /// signals "sourceChanged" to them.
        /// </summary>
        private int vwLibSourceChanged(IntPtr pvUserData, uint hVideoStreamID, VwVideoStreamEvent eEvent, VwStatus eStatus)
        {
            // The check-then-add runs under lock(this), which keeps each ID at most once even if
            // callbacks overlap. The list is created on the first change.
            lock (this)
            {
                if (VideoStreamChangedIDList == null)
                    VideoStreamChangedIDList = new List<uint>();
                if (!VideoStreamChangedIDList.Contains(hVideoStreamID))
                    VideoStreamChangedIDList.Add(hVideoStreamID);
            }
            // The telnet daemon asks for the changed sources once the event reaches it.
            if (NorreTra.Common.Events.CrossProcessEventsManager.Instance.IsInit && NorreTra.Common.Events.CrossProcessEventsManager.Instance.EventExist("sourceChanged"))
                NorreTra.Common.Events.CrossProcessEventsManager.Instance.SignalEvent("sourceChanged");
            // Returns 1 whether or not the cross-process event was signalled.
            return 1;
        }
        #endregion
    }
}
