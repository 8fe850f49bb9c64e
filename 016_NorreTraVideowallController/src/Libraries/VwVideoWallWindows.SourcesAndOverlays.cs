/*
 * Connects the application's source, window and overlay model to the native video wall library.
 * GetSourceInfo and UpdateVideoStreamInfo read an input's stream state, video mode, connector and
 * rotation, and SetSource pushes colour, prescaling, deinterlacing and rotation settings to a
 * stream. SetWindow applies a WindowInfo in a fixed order: it first swaps the window object if
 * needed, then sets the stream, borders, fill, z-order, settings, location, source region and
 * inactive action, and finally the image and text overlays. Overlays are native sub-windows under
 * the window, and their IDs are saved back into the overlay info objects so later calls reuse or
 * destroy them. Images reach the library as locked 32bpp ARGB bitmaps. Image overlays count
 * references to a shared image ID, while a text overlay's image is destroyed when it is replaced
 * or cleared.
 */
using NorreTra.Common;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.Common.Utilities;
using NorreTra.VideowallController.VideoWallLibraries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Rectangle = System.Drawing.Rectangle;
using System.Linq;
using System.Media;
using System.Windows.Forms;

namespace NorreTra.VideowallController.Libraries
{
    public partial class VwVideoWallWindows : VideoWallLibraries.VwVideoWallBase
    {
        /// <summary>
        /// Builds a SourceInputInfo for one physical input, resolving index to AV input to video
        /// stream. Most native getters here have their status ignored, so on failure a field keeps
        /// its default: zero mode, undefined connector, no rotation. The parent device and
        /// connector index lookups throw through ThrowWhenNotSuccess instead.
        /// </summary>
        public override SourceInfo GetSourceInfo(uint sourceIndex)
        {
            VwStatus status;
            //get StreamID------------------------------------------
            SourceInputInfo sourceinfo = new SourceInputInfo("Input " + (sourceIndex + 1));
            uint uiAvInID = 0;
            VwStatus idStatus = VwLib.VwAvIn_GetID(sourceIndex, ref uiAvInID);
            // An index with no AV input returns at once, marked inactive, with only the name
            // filled in.
            if (idStatus != VwStatus.Success)
            {
                sourceinfo.Active = false;
                return sourceinfo;
            }
            uint uiVideoStreamID = 0;
            // The status is ignored; if the lookup fails, stream ID 0 is used for every stream
            // query below.
            VwLib.VwAvIn_GetVideoStream(uiAvInID, ref uiVideoStreamID);

            //Active
            VwVideoStreamStatus enState = new VwVideoStreamStatus();
            VwLib.VwVideoStream_GetStatus(uiVideoStreamID, ref enState);
            // Only the exact Active state counts; every other stream status reports the input as
            // inactive.
            bool active = (enState == VwVideoStreamStatus.Active);
            sourceinfo.Active = active;

            //VideoMode-----------------------------------------------
            VwVideoMode tVideoMode = new VwVideoMode();
            VwLib.VwVideoStream_GetVideoMode(uiVideoStreamID, ref tVideoMode);
            sourceinfo.Index = sourceIndex;
            sourceinfo.Width = tVideoMode.uiWidth;
            sourceinfo.Height = tVideoMode.uiHeight;
            sourceinfo.RefreshRate = tVideoMode.uiRefresh;

            //ConnectorType-----------------------------------------------------
            VwLib.VwAvConnectorType type = VwLib.VwAvConnectorType.AvConnectorTypeUndefined;
            VwLib.VwAvIn_GetConnectorType(uiAvInID, ref type);
            // HDMI, CVBS and undefined connectors leave Connection as it was when SourceInputInfo
            // was constructed.
            switch (type)
            {
                case VwLib.VwAvConnectorType.AvConnectorTypeDisplayPort:
                    sourceinfo.Connection = SourceInputInfo.ConnectionType.displayport;
                    break;
                case VwLib.VwAvConnectorType.AvConnectorTypeDviI:
                    sourceinfo.Connection = SourceInputInfo.ConnectionType.DVI;
                    break;
                case VwLib.VwAvConnectorType.AvConnectorTypeSdi:
                    sourceinfo.Connection = SourceInputInfo.ConnectionType.SDI;
                    break;
                case VwLib.VwAvConnectorType.AvConnectorTypeUndefined:
                case VwLib.VwAvConnectorType.AvConnectorTypeHdmi:
                case VwLib.VwAvConnectorType.AvConnectorTypeCvbs:
                default:
                    //do nothing
                    break;
            }

            //Rotation--------------------------------------------------------
            VwRotation rotation = VwRotation.NONE;
            VwLib.VwVideoStream_GetRotation(uiVideoStreamID, ref rotation);
            // A 270 degree clockwise rotation is the same as 90 degrees counterclockwise, hence
            // CW270 maps to rotate90CCW.
            switch (rotation)
            {
                case VwRotation.NONE:
                    sourceinfo.Rotation = SourceInfo.SourceRotation.none;
                    break;
                case VwRotation.CW:
                    sourceinfo.Rotation = SourceInfo.SourceRotation.rotate90CW;
                    break;
                case VwRotation.CW180:
                    sourceinfo.Rotation = SourceInfo.SourceRotation.rotate180;
                    break;
                case VwRotation.CW270:
                    sourceinfo.Rotation = SourceInfo.SourceRotation.rotate90CCW;
                    break;
                default:
                    break;
            }

            uint parentboardID = 0;
            // Unlike the reads above, a failure here throws, so the caller gets no partially
            // filled result.
            status = VwLib.VwAvIn_GetParentDevice(uiAvInID, ref parentboardID);
            ThrowWhenNotSuccess(status);
            sourceinfo.BoardID = parentboardID;
            uint avconnectorindex = 0;
            status = VwLib.VwAvIn_GetConnectorIndex(uiAvInID, ref avconnectorindex);
            ThrowWhenNotSuccess(status);
            sourceinfo.InputID = avconnectorindex;
            sourceinfo.AudioTrackExists = false;
            return sourceinfo;
        }

        /// <summary>
        /// Refreshes width, height, refresh rate and active state for every managed source whose
        /// StreamID equals videoStreamID. Only the first AvInCount positions of the source list are
        /// checked, and a source that matches is updated in place through CurrentInfo.
        /// </summary>
        public void UpdateVideoStreamInfo(uint videoStreamID)
        {
            for (int i = 0; i < AvInCount; i++)
            {
                SourceBase sinfo = null;
                try
                {
                    // The list can be shorter than AvInCount; an indexing exception is swallowed,
                    // so that position is simply skipped.
                    sinfo = sourceManager.GetSources()[i];
                }
                catch
                {
                    //do nothing
                }
                if (sinfo != null && sinfo.StreamID == videoStreamID)
                {
                    VwVideoMode nativevideomode = new VwVideoMode();
                    // The status is ignored, so a failed read writes the zeroed mode into the
                    // source.
                    VwLib.VwVideoStream_GetVideoMode(videoStreamID, ref nativevideomode);
                    sourceManager.GetSources()[i].CurrentInfo.Width = nativevideomode.uiWidth;

                    sourceManager.GetSources()[i].CurrentInfo.Height = nativevideomode.uiHeight;
                    sourceManager.GetSources()[i].CurrentInfo.RefreshRate = nativevideomode.uiRefresh;

                    VwVideoStreamStatus streamstatus = new VwVideoStreamStatus();
                    VwLib.VwVideoStream_GetStatus(videoStreamID, ref streamstatus);
                    // As in GetSourceInfo, any status other than Active marks the source inactive.
                    if (streamstatus == VwVideoStreamStatus.Active)
                    {
                        sourceManager.GetSources()[i].CurrentInfo.Active = true;
                    }
                    else
                    {
                        sourceManager.GetSources()[i].CurrentInfo.Active = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reports availability only from whether the index resolves to an AV input ID, not from
        /// whether a signal is present.
        /// </summary>
        public override bool IsInputSourceAvailable(uint inputSourceIndex)
        {
            bool isAvailable = false;
            VwStatus status;
            uint uiAvInID = 0;
            status = VwLib.VwAvIn_GetID(inputSourceIndex, ref uiAvInID);
            if (status == VwStatus.Success)
            {
                isAvailable = true;
            }
            return isAvailable;
        }

        /// <summary>
        /// Pushes a source's processing settings to a native video stream. Stream ID 0 means there
        /// is no stream, so nothing is done. Only SourceVideoStreamInfo objects are handled.
        /// </summary>
        public override void SetSource(uint streamID, SourceInfo info)
        {
            if (streamID == 0)
            {
                return;
            }
            if (info is SourceVideoStreamInfo)
            {
                var videoStreamInfo = info as SourceVideoStreamInfo;

                // The contrast, brightness, hue and saturation setters have their status ignored;
                // the later settings throw on failure.
                VwLib.VwVideoStream_SetContrast(streamID, (float)NorreTraConverter.ToVwContrast(videoStreamInfo.ProcAmps.Contrast.Value));
                VwLib.VwVideoStream_SetBrightness(streamID, (float)NorreTraConverter.ToVwBrightness(videoStreamInfo.ProcAmps.Brightness.Value));
                VwLib.VwVideoStream_SetHue(streamID, (float)NorreTraConverter.ToVwHue(videoStreamInfo.ProcAmps.Hue.Value));
                VwLib.VwVideoStream_SetSaturation(streamID, (float)NorreTraConverter.ToVwSaturation(videoStreamInfo.ProcAmps.Saturation.Value));

                bool colorDecimationEnabled = videoStreamInfo.ColorDecimation == State.Enabled;
                VwStatus status = VwLib.VwVideoStream_SetColorDecimation(streamID, colorDecimationEnabled);
                ThrowWhenNotSuccess(status);
                if (videoStreamInfo.PrescaleSize != null)
                {
                    // Prescaling counts as enabled when either dimension is nonzero. It is sent
                    // only when both are zero (disable) or both are nonzero (enable). For example,
                    // 0x0 disables it, 1280x720 enables it, and 1280x0 sends nothing.
                    bool isPrescalingEnabled = videoStreamInfo.PrescaleSize.Width != 0 || videoStreamInfo.PrescaleSize.Height != 0;
                    if (isPrescalingEnabled == false || (videoStreamInfo.PrescaleSize.Width != 0 && videoStreamInfo.PrescaleSize.Height != 0))
                    {
                        status = VwLib.VwVideoStream_SetPrescaling(streamID, isPrescalingEnabled, (uint)videoStreamInfo.PrescaleSize.Width, (uint)videoStreamInfo.PrescaleSize.Height);
                        ThrowWhenNotSuccess(status);
                    }
                }
                // Deinterlacing is applied only to physical inputs.
                if (info is SourceInputInfo)
                {
                    VwDeinterlacing intmode = VwDeinterlacing.VwDeinterlacing_Off;
                    // Every branch assigns a mode, so Off is never sent. Unlisted filters get the
                    // same mode as vmotion16.
                    switch (videoStreamInfo.Filter)
                    {
                        case SourceFiltering.boost:
                            intmode = VwDeinterlacing.VwDeinterlacing_Weave;
                            break;
                        case SourceFiltering.spatialouter:
                            intmode = VwDeinterlacing.VwDeinterlacing_AdaptiveFieldAdaptive;
                            break;
                        case SourceFiltering.vmotion8:
                            intmode = VwDeinterlacing.VwDeinterlacing_AdaptiveFrameAdaptive;
                            break;
                        case SourceFiltering.vmotion12:
                            intmode = VwDeinterlacing.VwDeinterlacing_AdaptiveFrameField;
                            break;
                        case SourceFiltering.vmotion16:
                            intmode = VwDeinterlacing.VwDeinterlacing_AdaptiveFieldField;
                            break;
                        default:
                            intmode = VwDeinterlacing.VwDeinterlacing_AdaptiveFieldField;
                            break;
                    }
                    status = VwLib.VwVideoStream_SetDeinterlacing(streamID, intmode);
                    ThrowWhenNotSuccess(status);
                }
                // Rotation is applied to physical and IP inputs but not to other video stream
                // kinds.
                if (info is SourceInputInfo || info is SourceIPInfo)
                {
                    VwRotation rotation = VwRotation.NONE;
                    // A null rotation is passed on as 0. Any value other than the three listed
                    // rotations gives NONE.
                    switch (info.Rotation ?? 0)
                    {
                        case SourceInfo.SourceRotation.rotate90CW: rotation = VwRotation.CW; break;
                        case SourceInfo.SourceRotation.rotate180: rotation = VwRotation.CW180; break;
                        case SourceInfo.SourceRotation.rotate90CCW: rotation = VwRotation.CW270; break;
                        default:
                            rotation = VwRotation.NONE;
                            break;
                    }
                    status = VwLib.VwVideoStream_SetRotation(streamID, rotation);
                    ThrowWhenNotSuccess(status);
                }
            }
        }
        /// <summary>
        /// Resolves a physical input index to its video stream ID, ignoring both statuses. If the
        /// lookups do not set it, the result stays 0, which SetSource treats as no stream.
        /// </summary>
        public override uint GetPhysicalSourceStreamID(int index)
        {
            uint uiAvInID = 0;
            uint uiVideoStreamID = 0;
            VwLib.VwAvIn_GetID((uint)index, ref uiAvInID);
            VwLib.VwAvIn_GetVideoStream(uiAvInID, ref uiVideoStreamID);
            return uiVideoStreamID;
        }

        /// <summary>
        /// Destroys a native window by ID, throwing on failure. It is used for both top-level
        /// windows and overlay sub-windows.
        /// </summary>
        public override void RemoveWindow(uint windowID)
        {
            ThrowWhenNotSuccess(VwLib.VwWindow_Destroy(windowID));
        }
        /// <summary>
        /// Applies every part of a WindowInfo to its native window in order. Any step that returns
        /// non-Success ends the call at once, leaving the earlier steps in effect. The overlay
        /// steps run last and their results are ignored.
        /// </summary>
        public override VideoWallResult SetWindow(WindowInfo windowInfo, uint streamID)
        {
            VideoWallResult result;
            if (windowInfo.Source != null)
            {
                // The index is taken before SetWindowType, because that call can replace the
                // window object at this index with one that has a new ID.
                int windowIndex = GetWindowIndex((uint)windowInfo.windowID);

                SetWindowType(windowInfo, streamID);

                // If the old ID is no longer in the list, the window was replaced, so windowInfo
                // takes the replacement's ID. All later calls then target the new window.
                if (GetWindowIndex((uint)windowInfo.windowID) == -1)
                {
                    windowInfo.windowID = (int)windows[windowIndex].WindowID;
                }
                result = SetWindowSource((uint)windowInfo.windowID, streamID);
                if (result != VideoWallResult.Success) { return result; }
            }

            if (windowInfo.HasBorder)
            {
                result = SetWindowBorders((uint)windowInfo.windowID, windowInfo.BorderInfo);
                if (result != VideoWallResult.Success)
                {
                    return result;
                }
            }
            // With no stream to show, the window gets its fill instead.
            if (streamID == 0)
            { 
                SetWindowFill((uint)windowInfo.windowID);
            }
            if (windowInfo.HasZIndex)
            {
                result = SetWindowZIndex((uint)windowInfo.windowID, windowInfo.ZIndex);
                if (result != VideoWallResult.Success)
                {
                    return result;
                }
            }

            // Settings and location are applied on every call, whether or not a source is set.
            SetWindowSettings(windowInfo);
            SetWindowLocation(windowInfo);

            // A source region is applied if the window defines one or if its source carries
            // cropping.
            bool hasSourceRegion = false;
            if (!string.IsNullOrEmpty(windowInfo.Source))
            {
                SourceBase source = sourceManager.GetSource(windowInfo.Source);
                if (source != null && (source.CurrentInfo != null) && (source.CurrentInfo.Cropping != null))
                {
                    hasSourceRegion = true;
                }
            }

            if (windowInfo.HasRegion || hasSourceRegion == true)
            {
                result = SetWindowSrcRegion(windowInfo);
                if (result != VideoWallResult.Success)
                {
                    return result;
                }
            }

            // The inactive action applies only to physical input sources that have current info.
            bool containsInputSource = false;
            if (!string.IsNullOrEmpty(windowInfo.Source))
            {
                SourceBase sourceBase = sourceManager.GetSource(windowInfo.Source);
                if ((sourceBase is SourceInput) && (sourceBase.CurrentInfo != null))
                {
                    containsInputSource = true;
                }
            }
            if (containsInputSource)
            {
                result = this.SetWindowSrcInactiveAction(windowInfo);
                if (result != VideoWallResult.Success)
                {
                    return result;
                }
            }
            // if windowInfo contains imageoverlay then call...
            if (windowInfo.HasImageOverlayInfo)
            {
                // ApplyWindowImageOverlay returns at once if the overlay is already displayed, so
                // repeated SetWindow calls do not rebuild it.
                ApplyWindowImageOverlay((uint)windowInfo.windowID, windowInfo.ImageOverlayInfo);
            }
            // Only overlays not yet marked displayed are drawn. ApplyWindowTextOverlay sets the
            // flag, so a caller must reset it to redraw text.
            foreach (TextOverlayInfo text in windowInfo.TextOverlayInfoList)
            {
                if (text.isDisplayed == false)
                {
                    ApplyWindowTextOverlay((uint)windowInfo.windowID, text);
                }
            }
            return VideoWallResult.Success;
        }
        /// <summary>
        /// Swaps the window object when its kind does not match its source. Application sources
        /// need a native shell window, and other sources use a video shell window unless
        /// UseNativeWindows is set. The window ID must already be in windows, and the source name
        /// must resolve to a source in either branch that swaps. When the kinds already match,
        /// nothing changes.
        /// </summary>
        private void SetWindowType(WindowInfo currentWindowInfo, uint streamID)
        {

            int windIndex = GetWindowIndex((uint)currentWindowInfo.windowID);
            // The old ID is kept because the replacement may have a different ID, and the old
            // native window is destroyed by it afterwards.
            uint oldWindowID = (uint)currentWindowInfo.windowID;
            SourceBase sourceInfo = sourceManager.GetSource(currentWindowInfo.Source);
            if ((windows.ElementAt(windIndex) is VwNativeVideoShellWindow) && !(sourceInfo is SourceApplication) && !UseNativeWindows)
            {
                VwNativeVideoShellWindow original = windows[windIndex] as VwNativeVideoShellWindow;
                VwVideoShellWindow newWindow = new VwVideoShellWindow(currentWindowInfo, sourceInfo, this);
                sourceInfo.RegisterWindow(newWindow);
                // The list entry is replaced before the old window is removed, so the list never
                // holds a removed window.
                windows[windIndex] = newWindow;
                original.Remove();
            }
            else if (!(windows.ElementAt(windIndex) is VwNativeVideoShellWindow) && sourceInfo is SourceApplication)
            {
                VwNativeVideoShellWindow newWindow = new VwNativeVideoShellWindow(uiThread, currentWindowInfo, sourceInfo, this);
                sourceInfo.RegisterWindow(newWindow);
                // The new native window is brought to the front before it takes the place of the
                // old window, which is then destroyed.
                newWindow.BringWindowToFront();
                windows[windIndex] = newWindow;
                RemoveWindow(oldWindowID);
            }
        }

        /// <summary>
        /// Shows an image overlay in a sub-window of windowID. It does nothing when imageInfo is
        /// null or already displayed, and it marks the overlay displayed at the end. With
        /// useSameImage set, the image, dimension and source are left alone, and only blending,
        /// alpha, colour keys and position are applied again.
        /// </summary>
        public override VideoWallResult ApplyWindowImageOverlay(uint windowID, ImageOverlayInfo imageInfo, bool useSameImage = false)
        {
            VwStatus status = VwStatus.Success;
            if (imageInfo != null && imageInfo.isDisplayed == false)
            {
                VwSizeF size;
                uint uiImageID;
                uint subwindowId = 0;
                // A subWindowID of 0 means no sub-window exists yet. The new ID is stored so later
                // calls and ClearWindowOverlay reuse it.
                if (imageInfo.subWindowID == 0)
                {
                    status = VwLib.VwWindow_CreateSub(ref subwindowId, windowID);
                    ThrowWhenNotSuccess(status);
                    imageInfo.subWindowID = (int)subwindowId; //Save the subwindowID in overlayinfo object.
                }
                else
                {
                    subwindowId = (uint)imageInfo.subWindowID;
                }
                if (!useSameImage)
                {
                    uiImageID = imageInfo.GetImageID();
                    size = new VwSizeF();
                    // Image ID 0 means the file has not been uploaded yet. It is loaded, uploaded
                    // and measured from its pixel size, and the GDI+ image is disposed once that
                    // is done.
                    if (uiImageID == 0)
                    {
                        Image img = Image.FromFile(imageInfo.ImageName);
                        uiImageID = GetImageIDFromImageStream(img);
                        size.fWidth = img.Width;
                        size.fHeight = img.Height;
                        img.Dispose();
                        imageInfo.SetImageID(uiImageID);
                    }
                    else
                    {
                        NorreTra.Common.Size imageSize = imageInfo.GetSize();
                        size.fWidth = (float)imageSize.Width;
                        size.fHeight = (float)imageSize.Height;
                        // Reusing an uploaded image adds a reference. ReleaseImageOverlay removes
                        // references and destroys the image only when none remain.
                        imageInfo.addRefToImageID();
                    }
                    status = VwLib.VwWindow_SetDimension(subwindowId, ref size);
                    ThrowWhenNotSuccess(status);
                    status = VwLib.VwWindow_SetSource(subwindowId, uiImageID);
                    ThrowWhenNotSuccess(status);
                }
                VwBlending blendmode = VwBlending.None;
                // Several BlendingType values share one native mode. For example, colorkey and
                // colorkeyrange both use ColorKey, and the single or range distinction is made
                // later by which keys are set.
                switch (imageInfo.BlendingType)
                {
                    case BlendingType.none:
                        blendmode = VwBlending.None;
                        break;
                    case BlendingType.blend:
                        blendmode = VwBlending.AlphaBlending;
                        break;
                    case BlendingType.colorkey:
                    case BlendingType.colorkeyrange:
                        blendmode = VwBlending.ColorKey;
                        break;
                    case BlendingType.alphachannel:
                    case BlendingType.colorkeyrangealphablending:
                        blendmode = VwBlending.ColorRange;
                        break;
                    case BlendingType.colorkeyblend:
                    case BlendingType.colorkeyrangeblend:
                        blendmode = VwBlending.ColorKeyedAlphaBlending;
                        break;
                    case BlendingType.alphablending:
                    case BlendingType.colorrangeblend:
                        blendmode = VwBlending.ColorRangeAlphaBlending;
                        break;
                    case BlendingType.alpha:
                        blendmode = VwBlending.None;
                        break;
                    default:
                        blendmode = VwBlending.None;
                        break;
                }
                status = VwLib.VwWindow_SetBlending(subwindowId, blendmode);
                ThrowWhenNotSuccess(status);
                if (imageInfo.HasAlpha)
                {
                    // Alpha is stored from 0 to 255 and the library takes 0 to 1, so 128 becomes
                    // 128 / 255 ≈ 0.502.
                    float alpha = (float)imageInfo.Alpha / 255.0f;
                    status = VwLib.VwWindow_SetAlpha(subwindowId, alpha);
                    ThrowWhenNotSuccess(status);
                }
                // These four types set one colour key, the four range types set a low and a high
                // key, and all other types set none.
                if (imageInfo.BlendingType == BlendingType.colorkey ||
                    imageInfo.BlendingType == BlendingType.colorkeyblend ||
                    imageInfo.BlendingType == BlendingType.alphachannel ||
                    imageInfo.BlendingType == BlendingType.alphablending
                    )
                {
                    SetWindowSrcColorKey(subwindowId, VwColorKey.VwColorKey_Single, imageInfo.SrcColorKey);
                }
                else if (imageInfo.BlendingType == BlendingType.colorkeyrange ||
                    imageInfo.BlendingType == BlendingType.colorkeyrangeblend ||
                    imageInfo.BlendingType == BlendingType.colorkeyrangealphablending ||
                    imageInfo.BlendingType == BlendingType.colorrangeblend
                    )
                {
                    SetWindowSrcColorKey(subwindowId, VwColorKey.VwColorKey_Low, imageInfo.SrcColorKeyLow);
                    SetWindowSrcColorKey(subwindowId, VwColorKey.VwColorKey_High, imageInfo.SrcColorKeyHigh);
                }
                // The offset becomes the sub-window's position.
                VwPointF po = new VwPointF();
                po.fX = imageInfo.Offset.X;
                po.fY = imageInfo.Offset.Y;
                status = VwLib.VwWindow_SetPosition(subwindowId, ref po);
                ThrowWhenNotSuccess(status);
                imageInfo.isDisplayed = true;
            }
            return VideoWallResult.Success;
        }
        /// <summary>
        /// Uploads a GDI+ image as a new native image. Copying it into a Bitmap and locking it as
        /// 32bpp ARGB gives CreateImage one fixed pixel format whatever the source format was.
        /// Width, height, stride and the first scan line are passed, and the bits are unlocked only
        /// after CreateImage returns. At 4 bytes per pixel, a 100 pixel wide image normally has a
        /// stride of 400.
        /// </summary>
        private uint GetImageIDFromImageStream(Image img)
        {
            uint imageID = 0;
            Bitmap bmpimg = new Bitmap(img);
            BitmapData bitmapData = bmpimg.LockBits(new Rectangle(0, 0, bmpimg.Width, bmpimg.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr ptr = bitmapData.Scan0;
            imageID = CreateImage(bitmapData.Width, bitmapData.Height, bitmapData.Stride, ptr);
            bmpimg.UnlockBits(bitmapData);
            bmpimg.Dispose();
            return imageID;
        }
        /// <summary>
        /// Writes new pixels into an existing native image through the same lock-and-pass sequence.
        /// Only the pointer is given to UpdateImage, with no size or stride. The ID it was given is
        /// returned unchanged.
        /// </summary>
        private uint UpdateImageIDFromImageStream(uint imageID, Image img)
        {
            Bitmap bmpimg = new Bitmap(img);
            BitmapData bitmapData = bmpimg.LockBits(new Rectangle(0, 0, bmpimg.Width, bmpimg.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr ptr = bitmapData.Scan0;
            UpdateImage(imageID, ptr);
            bmpimg.UnlockBits(bitmapData);
            bmpimg.Dispose();
            return imageID;
        }
        /// <summary>
        /// Removes all overlays from a window. The image overlay is destroyed and released only if
        /// it has a sub-window; otherwise its info is kept. The text list is cleared in every case.
        /// </summary>
        public override VideoWallResult ClearWindowOverlay(WindowInfo w)
        {
            if (w.HasImageOverlayInfo)
            {
                if (w.ImageOverlayInfo.subWindowID != 0)
                {
                    RemoveWindow((uint)w.ImageOverlayInfo.subWindowID);
                    ReleaseImageOverlay(w.ImageOverlayInfo);
                    w.ImageOverlayInfo = null;
                }
            }
            foreach (TextOverlayInfo text in w.TextOverlayInfoList)
            {
                if (text.subWindowID > 0)
                {
                    // The sub-window's source is the text image, which goes with it.
                    uint textImageID = 0;
                    // The image is destroyed only if the sub-window's source can be read. The
                    // sub-window itself is removed either way.
                    if (VwLib.VwWindow_GetSource((uint)text.subWindowID, ref textImageID) == VwStatus.VwStatus_OK)
                    {
                        ThrowWhenNotSuccess(VwLib.VwImage_Destroy(textImageID));
                    }
                    RemoveWindow((uint)text.subWindowID);
                }
            }
            w.TextOverlayInfoList.Clear();
            return VideoWallResult.Success;
        }
        /// <summary>
        /// The ID is read before the release so that it can still be destroyed afterwards. When two
        /// windows share an image, the first release leaves one reference and the second reaches
        /// zero and destroys it.
        /// </summary>
        public override VideoWallResult ReleaseImageOverlay(ImageOverlayInfo imageInfo)
        {
            uint ImageID = imageInfo.GetImageID();
            int remainingReferences = imageInfo.ReleaseImageID();
            if (remainingReferences == 0)
            {
                ThrowWhenNotSuccess(VwLib.VwImage_Destroy(ImageID));
            }
            return VideoWallResult.Success;
        }
        /// <summary>
        /// Renders a text overlay to a bitmap and shows it in a sub-window of windowID. It does
        /// nothing if the overlay is already displayed. Each call uploads a new image, and on later
        /// calls the image shown before is destroyed once the new one is set.
        /// </summary>
        public override VideoWallResult ApplyWindowTextOverlay(uint windowID, TextOverlayInfo textInfo)
        {
            VwStatus status = VwStatus.Success;
            if (textInfo.isDisplayed == false)
            {
                VwSizeF parentwindowsize = GetWindowSize(windowID);
                VwSizeF osdesktopsize = GetCompleteDesktopSize();
                Font font = null;
                // On Windows NT the font is built from a LOGFONT, so the height is in logical
                // units. On other platforms the same value is used as the em size in points.
                if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    LOGFONT lf = new LOGFONT()
                    {
                        faceName = textInfo.FaceName
                    };
                    // In output-proportional mode the font scales with the ratio of window height
                    // to desktop height. The zero check avoids a division by zero.
                    if (textInfo.ProportionalMode == ProportionalMode.outputproportional && osdesktopsize.fHeight != 0)
                    {
                        // Integer arithmetic with the multiplication done first. For example, size
                        // 40, window height 540 and desktop height 2160 give 40 × 540 / 2160 = 10.
                        lf.height = (textInfo.FontSize * (int)parentwindowsize.fHeight) / (int)osdesktopsize.fHeight;
                    }
                    else
                    {
                        lf.height = textInfo.FontSize;
                    }
                    // A weight of 400 is the normal, non-bold weight.
                    lf.weight = 400;
                    font = Font.FromLogFont(lf);
                }
                else
                {
                    if (textInfo.ProportionalMode == ProportionalMode.outputproportional && osdesktopsize.fHeight != 0)
                    {
                        font = new Font(textInfo.FaceName, (textInfo.FontSize * (int)parentwindowsize.fHeight) / (int)osdesktopsize.fHeight);
                    }
                    else
                    {
                        font = new Font(textInfo.FaceName, textInfo.FontSize);
                    }
                }
                if (font == null)
                {
                    return VideoWallResult.Failed;
                }
                // An empty message is marked displayed without creating a sub-window or an image,
                // so nothing is shown until the flag is reset.
                if (String.IsNullOrEmpty(textInfo.Message))
                {
                    textInfo.isDisplayed = true;
                    return VideoWallResult.Success;
                }

                int? desktopHorizontalResolution = null;
                // For a full-window background, the parent window's width is passed to DrawText;
                // otherwise null is passed.
                if (textInfo.BackGroundMode == BackgroundMode.BackgroundFullWindow)
                {
                    desktopHorizontalResolution = (int)parentwindowsize.fWidth;
                }

                Image osdBitmap = NorreTraUtils.DrawText(textInfo.Message, font, Color.FromArgb(textInfo.TextColor), Color.FromArgb(textInfo.BackgroundColor), desktopHorizontalResolution, textInfo.Alignment);
                if (osdBitmap == null)
                {
                    return VideoWallResult.Failed;
                }
                NorreTra.Common.Size textSize = new NorreTra.Common.Size(0, 0);
                VwSizeF subwindowSize;
                // The bitmap is uploaded and measured before it is disposed.
                uint imageID = GetImageIDFromImageStream(osdBitmap);
                textSize.Width = osdBitmap.Width;
                textSize.Height = osdBitmap.Height;
                osdBitmap.Dispose();
                uint subwindowKey = 0;
                uint oldImageID = 0;

                // Only a newly created sub-window gets its dimension from the bitmap size. An
                // existing sub-window keeps the dimension set when it was created.
                if (textInfo.subWindowID == 0)
                {
                    status = VwLib.VwWindow_CreateSub(ref subwindowKey, windowID);
                    ThrowWhenNotSuccess(status);
                    textInfo.subWindowID = (int)subwindowKey;
                    subwindowSize = new VwSizeF();
                    subwindowSize.fWidth = (float)textSize.Width;
                    subwindowSize.fHeight = (float)textSize.Height;

                    status = VwLib.VwWindow_SetDimension(subwindowKey, ref subwindowSize);
                    ThrowWhenNotSuccess(status);
                }
                else
                {
                    subwindowKey = (uint)textInfo.subWindowID;
                    // The image shown so far is destroyed once the new one replaces it.
                    VwLib.VwWindow_GetSource(subwindowKey, ref oldImageID);
                }
                VwPointF subwindowPosition = GetTextOverlayPosition(textInfo.Alignment, parentwindowsize, textSize);
                // The position status is not checked before it is overwritten by SetSource's
                // status.
                status = VwLib.VwWindow_SetPosition(subwindowKey, ref subwindowPosition);
                status = VwLib.VwWindow_SetSource(subwindowKey, imageID);
                ThrowWhenNotSuccess(status);
                // The old image is destroyed only after the new source is set, so the sub-window
                // never refers to a destroyed image.
                if (oldImageID != 0)
                {
                    ThrowWhenNotSuccess(VwLib.VwImage_Destroy(oldImageID));
                }
                VwBlending blendmode = VwBlending.None;
                float alpha = (float)textInfo.Alpha / 255.0f;
                // By default there is no blending and alpha comes from Alpha. A mask background
                // switches to alpha blending at 0.99, and the blend type then overrides that alpha
                // with Alpha.
                if (textInfo.BackGroundMode == BackgroundMode.BackgroundMask)
                {
                    blendmode = VwBlending.AlphaBlending;
                    alpha = 0.99f;
                }
                if (textInfo.BlendingType == BlendingType.blend)
                {
                    blendmode = VwBlending.AlphaBlending;
                    alpha = (float)textInfo.Alpha / 255.0f;
                }
                status = VwLib.VwWindow_SetBlending(subwindowKey, blendmode);
                ThrowWhenNotSuccess(status);
                status = VwLib.VwWindow_SetAlpha(subwindowKey, alpha);
                ThrowWhenNotSuccess(status);
                textInfo.isDisplayed = true;
            }
            return VideoWallResult.Success;
        }
    }
}
