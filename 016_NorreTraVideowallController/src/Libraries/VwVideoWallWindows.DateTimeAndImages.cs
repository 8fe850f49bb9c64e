/*
 * Draws a live date/time overlay on the video wall, and also provides this class's window, image
 * and IP-stream helpers on top of the native video wall library. ShowDateTimeWindow removes any
 * earlier overlay and renders the current text once to measure it. It then places a top-most
 * library window at an alignment on the bounding box of the rendering displays and starts a
 * one-second timer. On each tick, DateTimeTimer renders the text into an image again and points
 * the window at it. The overlay state lives in the caller's DateTimeOverlayInfo (window ID, image
 * ID, last image size) and in the shared fields dateTimeTimer, dateTimeEvent and formDateTime,
 * which HideDateTimeWindow releases in the reverse order. When UseNativeWindows is set, the
 * overlay is a form created on uiThread and wrapped through its handle, instead of a pure library
 * window.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;

using System.Timers;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.Common;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.Common.Logging;
using NorreTra.VideowallController.VideoWallLibraries;
using Timer = System.Timers.Timer;
using System.Windows.Forms;
using System.Threading;

namespace NorreTra.VideowallController.Libraries
{
    public partial class VwVideoWallWindows : VwVideoWallBase
    {
        /// <summary>
        /// Stops the tick timer first, then destroys the image shown in the window, then the window
        /// itself, and finally resets the IDs and the stored size. Returns Success when no overlay
        /// window exists or when the window's source can't be read.
        /// </summary>
        public override VideoWallResult HideDateTimeWindow(DateTimeOverlayInfo dateTimeOverlayInfo)
        {
            if (dateTimeTimer != null)
            {
                if (dateTimeTimer.Enabled)
                {
                    // While the timer runs, this waits up to 3000 ms for dateTimeEvent, which
                    // DateTimeTimer raises after a successful redraw. A tick that fails never
                    // raises it, so in that case the wait can take the full 3 seconds.
                    dateTimeEvent.WaitOne(3000);
                }
                dateTimeTimer.Enabled = false;
                dateTimeTimer.Elapsed -= ((sender, e) => DateTimeTimer(sender, e, dateTimeOverlayInfo));
                dateTimeTimer.Dispose();
                dateTimeTimer = null;
            }

            if (dateTimeOverlayInfo.windowID != 0)
            {
                uint textImageID = 0;
                // The window's current source is the latest image set by DateTimeTimer, and
                // reading it back lets that image be destroyed before the window. If the read
                // fails, nothing is destroyed and the overlay info is left unchanged.
                if (VwLib.VwWindow_GetSource((uint)dateTimeOverlayInfo.windowID, ref textImageID) == VwStatus.VwStatus_OK)
                {
                    VwStatus status = VwLib.VwImage_Destroy(textImageID);
                    ThrowWhenNotSuccess(status);

                    status = VwLib.VwWindow_Destroy((uint)dateTimeOverlayInfo.windowID);
                    ThrowWhenNotSuccess(status);

                    // The native form owns the handle the library window was built from. It is
                    // therefore hidden and disposed only after VwWindow_Destroy and a 100 ms
                    // pause, and on uiThread, where ShowDateTimeWindow created it.
                    if (UseNativeWindows && formDateTime != null)
                    {
                        Thread.Sleep(100);
                        uiThread.Send(x =>
                        {
                            formDateTime.Hide();
                            formDateTime.Dispose();
                            formDateTime = null;
                        },
                        null);
                    }

                    // Zeroing imageSize as well as imageID means the first tick after a later show
                    // always takes the create-new-image branch in DateTimeTimer.
                    dateTimeOverlayInfo.windowID = 0;
                    dateTimeOverlayInfo.imageID = 0;
                    //clear the image size
                    dateTimeOverlayInfo.imageSize.Width = 0;
                    dateTimeOverlayInfo.imageSize.Height = 0;
                    // status here holds the result of VwWindow_Destroy, the last library call
                    // made.
                    if (status != VwStatus.VwStatus_OK)
                    {
                        return VideoWallResult.Failed;
                    }
                    return VideoWallResult.Success;
                }
            }
            return VideoWallResult.Success;

        }

        /// <summary>
        /// Serialized by lockShowDateTimeMethod so that concurrent calls can't interleave the
        /// teardown and creation of the shared timer and form. An existing overlay is removed
        /// first, then a new window is sized from a trial render, positioned, configured and handed
        /// to the timer. The window shows no image until the first Elapsed tick, about a second
        /// later.
        /// </summary>
        public override VideoWallResult ShowDateTimeWindow(DateTimeOverlayInfo dateTimeOverlayInfo)
        {
            lock (lockShowDateTimeMethod)
            {
                this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");

                VwStatus status = VwStatus.VwStatus_OK;

                // A windowID of 0 means no overlay exists, so the teardown block is skipped.
                if (dateTimeOverlayInfo.windowID != 0)
                {
                    if (dateTimeTimer != null)
                    {
                        this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Releasing Timer");

                        if (dateTimeTimer.Enabled)
                        {
                            dateTimeEvent.WaitOne(3000);
                        }
                        dateTimeTimer.Enabled = false;
                        dateTimeTimer.Elapsed -= ((sender, e) => DateTimeTimer(sender, e, dateTimeOverlayInfo));

                        this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Disposing Timer");

                        dateTimeTimer.Dispose();
                        dateTimeTimer = null;
                    }


                    uint textImageID = 0;


                    if (VwLib.VwWindow_GetSource((uint)dateTimeOverlayInfo.windowID, ref textImageID) == VwStatus.VwStatus_OK)
                    {
                        this.Log().Debug("{0} - {1}:{2}", NorreTraUtils.GetCurrentMethodName(), "Destroying Image", textImageID.ToString());
                        status = VwLib.VwImage_Destroy(textImageID);
                        ThrowWhenNotSuccess(status);

                        status = VwLib.VwWindow_Destroy((uint)dateTimeOverlayInfo.windowID);
                        ThrowWhenNotSuccess(status);


                        // As in HideDateTimeWindow, the form is hidden and disposed on uiThread,
                        // where it was created.
                        if (UseNativeWindows && formDateTime != null)
                        {
                            Thread.Sleep(100);
                            uiThread.Send(x =>
                            {
                                formDateTime.Hide();
                                formDateTime.Dispose();
                                formDateTime = null;
                            },
                            null);
                        }

                        // imageSize is not cleared here. Because imageID is reset to 0, the next
                        // tick still creates a new image, since DateTimeTimer checks for imageID
                        // == 0.
                        dateTimeOverlayInfo.windowID = 0;
                        dateTimeOverlayInfo.imageID = 0;


                    }
                }
                int imageWidth = 0;
                int imageHeight = 0;
                this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "GetDateTimeImageSizeParams");
                // Renders the current text once, only to learn its pixel size. The window keeps
                // this size, and with Stretch scaling, later images of a different width are
                // stretched to fit it.
                if (!GetDateTimeImageSizeParams(dateTimeOverlayInfo, out imageWidth, out imageHeight))
                {
                    return VideoWallResult.Failed;
                }

                VwSizeF size;
                size.fWidth = imageWidth;
                size.fHeight = imageHeight;
                // Example: two active 1920x1080 displays side by side give a 3840x1080 area, and a
                // 400x60 image aligned BottomRight lands at (3440, 1020) before the offset and
                // padding are applied.
                VwSizeF screensize = GetCompleteDesktopSize();

                VwPointF position = GetTextOverlayPosition(dateTimeOverlayInfo.Alignment, screensize, new NorreTra.Common.Size((int)size.fWidth, (int)size.fHeight));
                // GetCompleteDesktopSize returns only a width and a height, so the computed
                // position is relative to the desktop origin, and desktopOffSet shifts it into
                // library coordinates.
                position.fX += desktopOffSet.X;
                position.fY += desktopOffSet.Y;
                // With a Padding of 10, the BottomRight example above moves inward to (3430,
                // 1010), plus the desktop offset.
                GetNewPositionUsingPadding(dateTimeOverlayInfo.Alignment, dateTimeOverlayInfo.Padding, ref position);


                uint wID = 0;
                // Native mode builds a top-most form of the measured size and position on
                // uiThread, wraps its handle as a library window and shows it. The form's own
                // placement takes the place of the SetPosition and SetDimension calls made in the
                // other branch.
                if (UseNativeWindows)
                {
                    uiThread.Send(x =>
                    {
                        formDateTime = new FormNativeWindow();
                        formDateTime.Height = (int)size.fHeight;
                        formDateTime.Width = (int)size.fWidth;
                        formDateTime.Top = (int)position.fY;
                        formDateTime.Left = (int)position.fX;
                        formDateTime.Text = "SolvitraDateTimeOverlay";
                        formDateTime.TopMost = true;

                        IntPtr hWnd = formDateTime.Handle;
                        VwWindowCreateNativeFlag nativeFlag = VwWindowCreateNativeFlag.VwWindowCreateNativeFlag_None |
                                                      VwWindowCreateNativeFlag.VwWindowCreateNativeFlag_Generic;

                        status = VwLib.VwWindow_CreateFromNativeHandle(ref wID, hWnd, nativeFlag);

                        dateTimeOverlayInfo.windowID = (int)wID;
                        formDateTime.Show();
                    },
                    null);
                }
                else
                {
                    // Library-only mode creates a plain window and then sets its z-order,
                    // position, size, blending and alpha one call at a time, passing each result
                    // to ThrowWhenNotSuccess.
                    status = VwLib.VwWindow_Create(ref wID);
                    if (status != VwStatus.VwStatus_OK)
                    {
                        this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "VwLib.VwWindow_Create *** FAILED ***");
                        return VideoWallResult.Failed;
                    }
                    this.Log().Debug("{0} - {1}:{2}", NorreTraUtils.GetCurrentMethodName(), "VwLib.VwWindow_Create", wID.ToString());

                    dateTimeOverlayInfo.windowID = (int)wID;
                    status = VwLib.VwWindow_SetZOrderAttribute((uint)dateTimeOverlayInfo.windowID, VwWindowZOrderAttribute.VwWindowZOrderAttribute_TopMost);
                    ThrowWhenNotSuccess(status);
                    status = VwLib.VwWindow_SetPosition((uint)dateTimeOverlayInfo.windowID, ref position);
                    ThrowWhenNotSuccess(status);
                    status = VwLib.VwWindow_SetDimension((uint)dateTimeOverlayInfo.windowID, ref size);
                    ThrowWhenNotSuccess(status);

                    float alpha = 1f;
                    VwBlending bgModeSetting = VwBlending.VwBlending_None;
                    // A Transparent background uses chroma-key blending with an alpha of 0.99. Any
                    // other mode uses no blending and a full alpha of 1.
                    if (dateTimeOverlayInfo.BackGroundMode == BackgroundMode.Transparent)
                    {
                        bgModeSetting = VwBlending.VwBlending_Chroma_Key;
                        alpha = (1f - .01f); //since chroma key is being used, we need to use a high value for its alpha
                    }
                    //i didn't set the alpha using bgmode in the video window because it affects bg source as well:( ther were problems:(
                    status = VwLib.VwWindow_SetBlending((uint)dateTimeOverlayInfo.windowID, bgModeSetting);
                    ThrowWhenNotSuccess(status);
                    status = VwLib.VwWindow_SetAlpha((uint)dateTimeOverlayInfo.windowID, alpha);
                    ThrowWhenNotSuccess(status);
                }


                // Applies to both branches. Stretch scaling makes each tick's image fill the
                // window's fixed size.
                status = VwLib.VwWindow_SetScaling((uint)dateTimeOverlayInfo.windowID, VwScalingOpt.VwScalingOpt_Stretch);
                ThrowWhenNotSuccess(status);



                // A timer left from an earlier show is normally released above, so this usually
                // creates a new 1000 ms timer. An existing one is reused only when windowID was 0
                // on entry.
                if (dateTimeTimer == null)
                {
                    dateTimeTimer = new Timer(1000);
                }
                this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Start Timer");
                dateTimeTimer.Enabled = true;
                // The handler captures this dateTimeOverlayInfo, so every tick reads and updates
                // the same instance the caller passed in. As a System.Timers.Timer with the
                // default AutoReset, it fires repeatedly on thread-pool threads.
                dateTimeTimer.Elapsed += ((sender, e) => DateTimeTimer(sender, e, dateTimeOverlayInfo));
                this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
                return VideoWallResult.Success;
            }
        }



        /// <summary>
        /// Moves the aligned position inward from the edge it is anchored to by paddingValue
        /// pixels. Left alignments add to X and right ones subtract; top alignments add to Y and
        /// bottom ones subtract; MiddleCenter is left unchanged. Example: BottomLeft at (0, 1020)
        /// with padding 10 becomes (10, 1010).
        /// </summary>
        void GetNewPositionUsingPadding(OverlayAlignment overlayAlignment,float paddingValue, ref VwPointF oPosition)
        {
            switch (overlayAlignment)
            {
                case OverlayAlignment.BottomLeft:
                    oPosition.fX = oPosition.fX + paddingValue;
                    oPosition.fY = oPosition.fY - paddingValue;
                    break;
                case OverlayAlignment.BottomCenter:
                    oPosition.fY = oPosition.fY - paddingValue;
                    break;
                case OverlayAlignment.BottomRight:
                    oPosition.fX = oPosition.fX - paddingValue;
                    oPosition.fY = oPosition.fY - paddingValue;
                    break;
                case OverlayAlignment.MiddleLeft:
                    oPosition.fX = oPosition.fX + paddingValue;
                    break;
                case OverlayAlignment.MiddleCenter:
                    break;
                case OverlayAlignment.MiddlRight:
                    oPosition.fX = oPosition.fX - paddingValue;
                    break;
                case OverlayAlignment.TopLeft:
                    oPosition.fX = oPosition.fX + paddingValue;
                    oPosition.fY = oPosition.fY + paddingValue;
                    break;
                case OverlayAlignment.TopCenter:
                    oPosition.fY = oPosition.fY + paddingValue;
                    break;
                case OverlayAlignment.TopRight:
                    oPosition.fX = oPosition.fX - paddingValue;
                    oPosition.fY = oPosition.fY + paddingValue;
                    break;
            }
        }

        /// <summary>
        /// determines the size of the image needed by create a text overlay.
        /// </summary>
        /// <param name="dateTimeOverlayInfo">dateTimeOverlayInfo containing parameters to be used</param>
        /// <param name="imageWidth">the width determined</param>
        /// <param name="imageHeight">the height determined</param>

        bool GetDateTimeImageSizeParams(DateTimeOverlayInfo dateTimeOverlayInfo, out int imageWidth, out int imageHeight)
        {
            // Both outputs stay 0 whenever false is returned, which happens when no font or no
            // image could be made.
            imageWidth = 0;
            imageHeight = 0;
            DateTime now = DateTime.Now;
            // The date and time formats are joined by one space, and a null part becomes empty.
            // The text uses the invariant culture, so day and month names don't follow the
            // machine's locale.
            string format = string.Format("{0} {1}", dateTimeOverlayInfo.DateFormat ?? "", dateTimeOverlayInfo.TimeFormat ?? "");

            string oString = now.ToString(format, CultureInfo.InvariantCulture);
            Font font = null;

            // On Windows NT the font is built from a LOGFONT whose height is FontSize in logical
            // units, at normal weight. Elsewhere FontSize is taken as a point size, so the two
            // paths can measure the same setting differently.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                LOGFONT lf = new LOGFONT()
                {
                    faceName = dateTimeOverlayInfo.FaceName,
                    height = dateTimeOverlayInfo.FontSize,
                    weight = (int)FontWeight.FW_NORMAL
                };
                font = Font.FromLogFont(lf);
            }
            else
            {
                font = new System.Drawing.Font(dateTimeOverlayInfo.FaceName, dateTimeOverlayInfo.FontSize);
            }

            if (font != null)
            {
                // The bitmap is drawn only to read its width and height and is disposed at once.
                // DateTimeTimer renders the same way, so the sizes match whenever the text length
                // matches.
                Image img = NorreTraUtils.DrawText(oString, font, Color.FromArgb(dateTimeOverlayInfo.TextColor), Color.FromArgb(dateTimeOverlayInfo.BackgroundColor));
                if (img != null)
                {
                    imageWidth = img.Width;
                    imageHeight = img.Height;
                    img.Dispose();
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Runs on each timer tick with the overlay info captured by ShowDateTimeWindow, repeating
        /// the render from GetDateTimeImageSizeParams with the current time. The Elapsed handler
        /// discards its result, so failures show only in the debug log and in dateTimeEvent not
        /// being set.
        /// </summary>
        VideoWallResult DateTimeTimer(object sender, ElapsedEventArgs e, DateTimeOverlayInfo dateTimeOverlayInfo)
        {
            DateTime now = DateTime.Now;
            string format = string.Format("{0} {1}", dateTimeOverlayInfo.DateFormat ?? "", dateTimeOverlayInfo.TimeFormat ?? "");
            string oString = now.ToString(format, CultureInfo.InvariantCulture);
            Font font = null;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                LOGFONT lf = new LOGFONT()
                {
                    faceName = dateTimeOverlayInfo.FaceName,
                    height = dateTimeOverlayInfo.FontSize,
                    weight = (int)FontWeight.FW_NORMAL
                };
                font = Font.FromLogFont(lf);
            }
            else
            {
                font = new System.Drawing.Font(dateTimeOverlayInfo.FaceName, dateTimeOverlayInfo.FontSize);
            }

            if (font == null)
            {
                this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Failed font = null");
                return VideoWallResult.Failed;
            }
            Image img = NorreTraUtils.DrawText(oString, font, Color.FromArgb(dateTimeOverlayInfo.TextColor), Color.FromArgb(dateTimeOverlayInfo.BackgroundColor));
            if (img == null)
            {
                this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Failed Img = null");
                return VideoWallResult.Failed;
            }
            uint imageID = 0;
            // A new library image is needed when the rendered size changes or when no image exists
            // yet. Otherwise the existing image's pixels are overwritten in place under the same
            // ID.
            if (dateTimeOverlayInfo.imageSize.Width != img.Width ||
                dateTimeOverlayInfo.imageSize.Height != img.Height ||
                dateTimeOverlayInfo.imageID == 0)

            {
                imageID = GetImageIDFromImageStream(img);
                dateTimeOverlayInfo.imageSize.Width = img.Width;
                dateTimeOverlayInfo.imageSize.Height = img.Height;

            }
            else
            {
                imageID = UpdateImageIDFromImageStream((uint)dateTimeOverlayInfo.imageID, img);
            }
            // An ID of 0 means the image could not be created or updated, and the window keeps its
            // previous source.
            if (imageID == 0)
            {
                this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Failed ImageID = 0");
                return VideoWallResult.Failed;
            }
            img.Dispose();

            // The window is switched to the new image before the old one is destroyed. When the
            // image was only updated in place, the two IDs are equal and nothing is destroyed.
            VwLib.VwWindow_SetSource((uint)dateTimeOverlayInfo.windowID, imageID);
            if (imageID != dateTimeOverlayInfo.imageID)
            {
                VwLib.VwImage_Destroy((uint)dateTimeOverlayInfo.imageID);
                dateTimeOverlayInfo.imageID = (int)imageID;
            }
            // Signals HideDateTimeWindow and ShowDateTimeWindow, which wait on this event before
            // disabling the timer.
            dateTimeEvent.Set();
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Returns the width and height of the bounding box around every display whose rendering is
        /// active. Displays whose ID or state can't be read, or that are not rendering, are
        /// ignored. With no active display the result is 0 x 0. Example: displays spanning X
        /// 0..1920 and 1920..3840, with Y 0..1080, give 3840 x 1080.
        /// </summary>
        VwSizeF GetCompleteDesktopSize()
        {
            uint lDisplayCount = 0;
            bool isDesktopSizeSet = false;
            float minHOffset = float.MaxValue;
            float minVOffset = float.MaxValue;
            float maxHOffset = 0;
            float maxVOffset = 0;

            if (VwLib.VwDisplay_GetCount(ref lDisplayCount) == VwStatus.VwStatus_OK)
            {
                for (uint viDisplayIndex = 0; viDisplayIndex < lDisplayCount; ++viDisplayIndex)
                {
                    uint lDisplayID = 0;

                    if (VwLib.VwDisplay_GetID(viDisplayIndex, ref lDisplayID) == VwStatus.VwStatus_OK)
                    {
                        uint isRenderingActive = 0;
                        if (VwLib.VwDisplay_GetRenderingState(lDisplayID, ref isRenderingActive) == VwStatus.VwStatus_OK && 0 != isRenderingActive)
                        {
                            VwRectF ltDisplayCoordinates = new VwRectF();
                            VwLib.VwDisplay_GetCoordinates(lDisplayID, ref ltDisplayCoordinates);

                            if (ltDisplayCoordinates.fLeft < minHOffset)
                            {
                                minHOffset = ltDisplayCoordinates.fLeft;
                            }
                            if (ltDisplayCoordinates.fTop < minVOffset)
                            {
                                minVOffset = ltDisplayCoordinates.fTop;
                            }
                            if (ltDisplayCoordinates.fRight > maxHOffset)
                            {
                                maxHOffset = ltDisplayCoordinates.fRight;
                            }
                            if (ltDisplayCoordinates.fBottom > maxVOffset)
                            {
                                maxVOffset = ltDisplayCoordinates.fBottom;
                            }
                            isDesktopSizeSet = true;
                        }
                    }
                }
            }
            VwSizeF size = new VwSizeF();
            size.fHeight = 0;
            size.fWidth = 0;
            if (isDesktopSizeSet)
            {
                size.fWidth = maxHOffset - minHOffset;
                size.fHeight = maxVOffset - minVOffset;
            }
            return size;
        }

        /// <summary>
        /// Picks the top-left corner of an image of imagesize inside an area of size, choosing X
        /// and Y independently. Centre alignments use half the spare space, right and bottom
        /// alignments use all of it, and left and top use 0. Example: an area of 1920x1080 and an
        /// image of 400x60 with MiddleCenter give (760, 510).
        /// </summary>
        VwPointF GetTextOverlayPosition(OverlayAlignment alignment, VwSizeF size, NorreTra.Common.Size imagesize)
        {
            VwPointF ret;
            VwSizeF imgSize = imagesize.ToVwSizeF();
            switch (alignment)
            {
                case OverlayAlignment.BottomCenter:
                case OverlayAlignment.MiddleCenter:
                case OverlayAlignment.TopCenter:
                    ret.fX = (size.fWidth - imgSize.fWidth) / 2; // centreAlignment;
                    break;
                case OverlayAlignment.BottomRight:
                case OverlayAlignment.MiddlRight:
                case OverlayAlignment.TopRight:
                    ret.fX = (size.fWidth - imgSize.fWidth);
                    break;
                default:
                    ret.fX = 0;
                    break;
            }
            switch (alignment)
            {
                case OverlayAlignment.MiddleLeft:
                case OverlayAlignment.MiddleCenter:
                case OverlayAlignment.MiddlRight:
                    ret.fY = (size.fHeight - imgSize.fHeight) / 2;// centreAlignment;
                    break;
                case OverlayAlignment.BottomLeft:
                case OverlayAlignment.BottomCenter:
                case OverlayAlignment.BottomRight:
                    ret.fY = (size.fHeight - imgSize.fHeight);
                    break;
                default:
                    ret.fY = 0;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Attaches a stream to a library window and, on Windows, notifies the frame-rate updater.
        /// Returns Failed only for a window ID of 0; a streamID of 0 is passed through as is.
        /// </summary>
        public override VideoWallResult SetWindowSource(uint vwWindowID, uint streamID)
        {
            VwStatus status = unchecked((VwStatus)(-1));

            if (vwWindowID != 0)
            {
                if (streamID != 0)
                {
                    //need to check here for video l03 if stream is webcapture then its an application source:(  sigh!!
                    SourceBase sourceCef = sourceManager.GetSources().Find(s => s.StreamID == streamID);

                    if (sourceCef is SourceApplication)
                    {
                        streamID = 0;
                    }
                }
                status = VwLib.VwWindow_SetSource(vwWindowID, streamID);
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // The frame-rate updater is told of the change before the status is checked,
                    // so it tracks the new pairing even when VwWindow_SetSource fails.
                    frameRateUpdater.SetWindowsNewSource(vwWindowID, streamID);
                }
                ThrowWhenNotSuccess(status);
                return VideoWallResult.Success;
            }


            return VideoWallResult.Failed;
        }



        /// <summary>
        /// Scans windows in order and returns the position of the first window with this ID, or -1
        /// when none matches.
        /// </summary>
        public override int GetWindowIndex(uint id)
        {
            int index = 0;
            foreach (var window in windows)
            {
                if (window.WindowID == id)
                {
                    return index;
                }
                index++;

            }
            return -1;

        }

        /// <summary>
        /// Decides whether a source should be registered for a window. A video shell window takes
        /// any source that is not an application, and a native shell window takes application
        /// sources. Any other pairing is allowed only when UseNativeWindows is set; for example, a
        /// video shell window with an application source returns UseNativeWindows.
        /// </summary>
        public override bool ShouldRegisterSource(IVideoShellWindow window, SourceBase source)
        {
            //if video window and source is not Application then register
            if (window is VwVideoShellWindow && !(source is SourceApplication))
            {
                return true;
            }

            //if navtive window and source is not video then register
            if (window is VwNativeVideoShellWindow && source is SourceApplication)
            {
                return true;
            }


            return UseNativeWindows;
        }

        /// <summary>
        /// Returns null when index is at or past the end of windows.
        /// </summary>
        public override IVideoShellWindow GetVideoShellWindow(int index)
        {
            IVideoShellWindow window = null;
            if (windows.Count > index)
            {
                window = windows[index];
            }

            return window;
        }

        /// <summary>
        /// Returns -1 when index is past the last window; otherwise returns that window's ID cast
        /// to int.
        /// </summary>
        public override int GetWindowIDFromIndex(int index)
        {
            if (index > (windows.Count - 1))
            {
                return -1;
            }

            return (int)windows[index].WindowID;
        }

        /// <summary>
        /// Wraps the raw ARGB pixels at imageData as a library image. stride is the byte length of
        /// one row, at least width * 4 for 32-bit pixels (1600 for a width of 400). The library's
        /// status is not checked, so the returned ID is whatever the call left in imageID, starting
        /// from 0.
        /// </summary>
        public override uint CreateImage(int width, int height, int stride, System.IntPtr imageData)
        {
            uint imageID = 0;

            VwImageBufFmt imgBuffFormat = new VwImageBufFmt();
            imgBuffFormat.uiHeight = (uint)height;
            imgBuffFormat.uiWidth = (uint)width;
            imgBuffFormat.uiPitchBytes = (uint)stride;
            imgBuffFormat.ePixelFormat = VwPixelFormat.VwPixelFormat_ARGB;

            VwLib.VwImage_Create(ref imageID, ref imgBuffFormat, imageData);

            return imageID;
        }

        /// <summary>
        /// Same as the overload above, but takes a caller-built buffer format, which may use
        /// another pixel format.
        /// </summary>
        public override uint CreateImage(VwImageBufFmt imageBuffFormat, System.IntPtr imageData)
        {
            uint imageID = 0;
            VwLib.VwImage_Create(ref imageID, ref imageBuffFormat, imageData);

            return imageID;
        }

        /// <summary>
        /// destroys an image tied to the resourceid specified
        /// </summary>
        /// <param name="resourceID">id of the image to destroy</param>
        public override void DestroyImage(uint resourceID)
        {
            // An ID of 0 is treated as no image and skipped. On Windows the ID is also removed
            // from the frame-rate updater.
            if (resourceID != 0)
            {
                VwLib.VwImage_Destroy(resourceID);
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    frameRateUpdater.RemoveWindow(resourceID);
                }
            }
        }

        /// <summary>
        /// updates an imagetied with the image data specified
        /// </summary>
        /// <param name="resourceID">id of the imgage to update</param>
        /// <param name="imageData">image data containing bytes to update with</param>
        public override void UpdateImage(uint resourceID, System.IntPtr imageData)
        {
            // Refreshes an existing image's pixels from imageData. The two extra arguments are
            // passed as IntPtr.Zero and 0, and the status is not checked.
            VwLib.VwImage_Update(resourceID, imageData, System.IntPtr.Zero, 0);
        }

        /// <summary>
        /// Creates an IP input stream and returns its ID. On Windows, the video stream it exposes
        /// is looked up and registered with the frame-rate updater, so the ID tracked there differs
        /// from the one returned.
        /// </summary>
        public override uint CreateIPSource()
        {
            uint id = 0;
            VwLib.VwIpStreamIn_Create(ref id, 0);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                uint streamID = 0;
                VwLib.VwIpStreamIn_GetVideoStream(id, ref streamID);
                frameRateUpdater.AddSource(streamID, true);
            }
            return id;
        }

        /// <summary>
        /// Builds the connection flags and URL from ipInfo and connects the given IP input. A
        /// failed connect is only written to the debug log, and the caller gets no result.
        /// </summary>
        public override void ConnectIPSource(uint resourceID, SourceIPInfo ipInfo)
        {
            this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");


            VwIpConnectionConfig config = new VwIpConnectionConfig();

            // ForceStop is always set. Each optional State adds its flag only when its value is
            // On, so null and Off behave the same.
            VwIpConnectFlag flags = VwIpConnectFlag.VwIpConnectFlag_ForceStop;

            if (ipInfo.Multicast != null && ipInfo.Multicast == State.On)
            {
                flags |= VwIpConnectFlag.VwIpConnectFlag_Multicast;
            }

            if (ipInfo.LowLatency != null && ipInfo.LowLatency == State.On)
            {
                flags |= VwIpConnectFlag.VwIpConnectFlag_LowLatency;

            }

            if (ipInfo.LargePacket != null && ipInfo.LargePacket == State.On)
            {
                flags |= VwIpConnectFlag.VwIpConnectFlag_LargePacket;

            }
            if (ipInfo.ExtendedMediaStreaming != null && ipInfo.ExtendedMediaStreaming == State.On)
            {
                flags |= VwIpConnectFlag.VwIpConnectFlag_ExtendedMediaStreaming;
            }
            if (ipInfo.RTSPInterleave.HasValue && ipInfo.RTSPInterleave == State.On)
            {
                flags |= VwIpConnectFlag.VwIpConnectFlag_RTSPInterleave;
            }

            if (ipInfo.HasURI)
            {
                config.szUrl = ipInfo.URI;
            }
            else
            {
                config.szUrl = ""; //hashauth needs this
            }

            // Text starting with v=0, the opening line of an SDP session description, is passed
            // inline rather than as a URL, and its doubled backslashes are collapsed to single
            // ones first.
            if (config.szUrl.StartsWith("v=0", StringComparison.InvariantCultureIgnoreCase))
            {
                config.szUrl = config.szUrl.Replace("\\\\", "\\");
            }

            VwStatus status = VwLib.VwIpStreamIn_Connect(resourceID, ref config, 0, flags);
            if (status != VwStatus.VwStatus_OK)
            {
                this.Log().Debug(() => string.Format("Failed to connect to {0} with the following error {1}", config.szUrl, status.ToString()));
            }


            this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
        }
    }
}
