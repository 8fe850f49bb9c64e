/*
 * Drives a video wall through IVideoWallAPILib and keeps the VideoShell's current-state layout
 * name in step with what is shown. ApplyLayout does a full switch: it tears down the previously
 * applied layout's windows and overlays, then sets background, date/time window, windows, z-order
 * and borders for the new layout and records it. OnNext receives layout change items and passes
 * them to ApplyChanges, which replays each flagged change as separate wall calls. currentLayout is
 * set by ApplyLayout and read by several ApplyChanges branches, so those branches expect a layout
 * to have been applied first; ApplyChanges then replaces it with the item's layout.
 */
using NorreTra.Common;
using NorreTra.VideoWall.Native.VWLib.Types;
using ServiceStack.Text;
using System;
using System.Drawing;
using System.Linq;

namespace NorreTra.VideowallController.Layouts
{
    public class LayoutVideoWallExecutor : IObserver<LayoutInfoChangeItem>
    {
        /// <summary>
        /// The layout last put on the wall, null until the first ApplyLayout; ApplyLayout uses it
        /// to find the overlays and background to release before showing the next layout.
        /// </summary>
        private LayoutInfo currentLayout;
        private IVideoWallAPILib videoWall;
        private VideoShell videoshell;

        public LayoutVideoWallExecutor(IVideoWallAPILib videowall, VideoShell videoshell)
        {
            if (videowall == null)
            {
                throw new ArgumentNullException("IVideoWallAPILib");
            }

            if (videoshell == null)
            {
                throw new ArgumentNullException("VideoShell");
            }

            this.videoWall = videowall;
            this.videoshell = videoshell;
        }

        #region Implementation of IObserver<in LayoutInfoChangeItem>

        /// <summary>
        /// Notifies the observer that the provider has finished sending notifications.
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Notifies the observer that the provider has experienced an error condition.
        /// </summary>
        /// <param name="error">An object that provides additional information about the error.</param>
        public void OnError(System.Exception error)
        {
        }

        /// <summary>
        /// Provides the observer with new data.
        /// </summary>
        /// <param name="value">The current notification information.</param>
        public void OnNext(LayoutInfoChangeItem value)
        {
            // An empty layout name means no layout is active (ApplyChanges sets it so after a
            // rename), so change items are dropped until ApplyLayout stores a name again; items
            // with IsActive false are dropped as well.
            CurrentState currentState = videoshell.GetCurrentState();
            if (string.IsNullOrEmpty(currentState.Layout) || value.IsActive == false)
            {
                return;
            }

            ApplyChanges(value, currentState);
        }

        #endregion Implementation of IObserver<in LayoutInfoChangeItem>

        public void ApplyLayout(LayoutInfo layout)
        {
            // The state is read before teardown and written back with the new name only at the
            // end.
            var currentState = videoshell.GetCurrentState();

            // All windows are removed up front, so the new layout's windows are added to an empty
            // wall.
            videoWall.RemoveWindows();
            if (currentLayout != null)
            {
                // The previous layout's text and image overlays are marked not displayed with
                // sub-window id 0, and their images are released, so those objects no longer
                // describe anything on screen.
                foreach (WindowInfo windowInfo in currentLayout.Windows)
                {
                    if (windowInfo.HasTextOverlayInfo)
                    {
                        foreach (TextOverlayInfo textOverlayInfo in windowInfo.TextOverlayInfoList)
                        {
                            textOverlayInfo.isDisplayed = false;
                            textOverlayInfo.subWindowID = 0;
                        }
                    }
                    if (windowInfo.HasImageOverlayInfo)
                    {
                        windowInfo.ImageOverlayInfo.subWindowID = 0;
                        windowInfo.ImageOverlayInfo.isDisplayed = false;
                        videoWall.ReleaseImageOverlay(windowInfo.ImageOverlayInfo);
                    }
                }

            }

            if (currentLayout != null)
            {
                // A background image counts as shown only when its sub-window id is above zero;
                // only then is that window removed and the image released.
                if (currentLayout.BackgroundImage != null && currentLayout.BackgroundImage.subWindowID > 0)
                {
                    videoWall.RemoveWindow((uint)currentLayout.BackgroundImage.subWindowID);
                    currentLayout.BackgroundImage.subWindowID = 0;
                    currentLayout.BackgroundImage.isDisplayed = false;
                    videoWall.ReleaseImageOverlay(currentLayout.BackgroundImage);
                }

                if (currentLayout.DateTimeOverlayInfo != null)
                {
                    videoWall.HideDateTimeWindow(currentLayout.DateTimeOverlayInfo);
                }
            }

            // Color.FromArgb(int) unpacks a 32-bit ARGB value with alpha in the top byte, so hex
            // FF0000FF gives opaque blue.
            Color bgColor = Color.FromArgb(layout.BackgroundColor);
            videoWall.SetBackgroundColor(bgColor);

            // The false argument fills the slot that ApplyChanges fills with its same-image test,
            // so here the image is never treated as one already loaded.
            if (layout.BackgroundImage != null && string.IsNullOrEmpty(layout.BackgroundImage.ImageName)== false)
            {
                videoWall.SetBackgroundImage(layout.BackgroundImage, false);
            }

            if (layout.DateTimeOverlayInfo != null)
            {
                videoWall.ShowDateTimeWindow(layout.DateTimeOverlayInfo);
            }

            foreach (WindowInfo window in layout.Windows)
            {
                videoWall.AddWindow(window);
            }

            // Z-order and layout borders are set only after every window has been added.
            videoWall.RelocateWindowsInZOrder();
            videoWall.SetLayoutBorders(layout);

            // The name is stored last, so OnNext starts accepting change items only once the
            // layout is fully on the wall.
            currentState.Layout = layout.Name;
            this.currentLayout = layout;
            videoshell.SetCurrentState(currentState);
        }

        /// <summary>
        /// Round-trips the layout through ServiceStack JSON text to produce a separate object
        /// graph; serializing with the runtime type writes any derived-type members, and only
        /// members the serializer writes survive the copy.
        /// </summary>
        private static LayoutInfo DeepCopy(LayoutInfo layout)
        {
            var json = JsonSerializer.SerializeToString(layout, layout.GetType());
            return JsonSerializer.DeserializeFromString<LayoutInfo>(json);
        }

        /// <summary>
        /// Each flag is tested independently in a fixed order, so one item can carry several
        /// changes; an added window exists before its property flags are applied, and the rename
        /// check returns before anything else runs.
        /// </summary>
        private void ApplyChanges(LayoutInfoChangeItem value, CurrentState currentState)
        {
            int srcIndex, windowID;
            BorderInfo borderInfo;

            //Apply layout

            // Check if Layout Renamed
            if ((value.ChangeFlags & LayoutChangesFlags.LAYOUT_RENAMED) >0)
            {
                // After a rename the name is cleared and the method returns before currentLayout
                // is updated, so OnNext ignores later items until ApplyLayout runs.
                currentState.Layout = string.Empty;
                videoshell.SetCurrentState(currentState);
                // don't apply any more changes
                return;
            }
            
            if ((value.ChangeFlags & LayoutChangesFlags.OPERATION_ADD) >0)
            {
                //Add Window operation
                videoWall.AddWindow(value.WindowInfo);
                // A new window inherits the layout border unless there is none or its type is Non.
                if (currentLayout.BorderInfo != null && currentLayout.BorderInfo.borderType != BorderType.Non)
                {
                    //When create new window panel , check if layout had layout border 
                    videoWall.SetWindowBorders((uint)value.WindowInfo.windowID, currentLayout.BorderInfo);
                }

            }

            if ((value.ChangeFlags & LayoutChangesFlags.OPERATION_REMOVE) >0)
            {
                //Delete Window operation
                videoWall.DeleteWindow(value.WindowIndex);
            }

            // The index of the window holding the item's windowID is taken before SetWindow
            // replaces the window at WindowIndex; the id then found at that index is copied back
            // into the item unless the lookup gives -1.
            if ((value.ChangeFlags & LayoutChangesFlags.SOURCE_REFERENCE) >0)
            {

                //Change source Video Operation
                srcIndex = videoWall.GetWindowIndex((uint)value.WindowInfo.windowID);

                videoWall.SetWindow((uint)value.WindowIndex, value.WindowInfo);
                windowID = videoWall.GetWindowIDFromIndex(srcIndex);
                if (windowID != -1)
                {
                    value.WindowInfo.windowID = windowID;
                }
            }

            //To  PanelProperties

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_ZINDEX) >0)
            {
                //Window Properties Chanegs change ZIndex
                videoWall.SetWindowZIndex((uint)value.WindowInfo.windowID, value.WindowInfo.ZIndex);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_PROCAMPS) >0)
            {
                //Change Window Porc Amps 
                videoWall.SetWindowProcAmps((uint)value.WindowInfo.windowID, value.WindowInfo.ProcAmps);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_WINDOW_FILTERING) >0)
            {
                //Change Window Filtering
                videoWall.SetWindowFiltering((uint)value.WindowInfo.windowID, value.WindowInfo.WindowFiltering);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_WINDOW_BACKGROUND_COLOR) >0)
            {
                //Change Windows background color
                videoWall.SetWindowBackgroundColor((uint)value.WindowInfo.windowID, value.WindowInfo.BackColor);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_SOURCE_REGION) >0)
            {
                //Change Source Region
                videoWall.SetWindowSrcRegion(value.WindowInfo);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_SOURCE_INACTIVE_ACTION) >0)
            {
                //Change Source Inactive Action
                videoWall.SetWindowSrcInactiveAction(value.WindowInfo);
            }

            // Any of the four flags updates both blending and colour key, because
            // HandleSrcColorKey picks which keys to send from the blending type.
            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_BLENDING_TYPE) >0 || (value.ChangeFlags & LayoutChangesFlags.PROPERTY_SRC_COLOR_KEY) >0
                || (value.ChangeFlags & LayoutChangesFlags.PROPERTY_SRC_COLOR_KEY_LOW) >0 || (value.ChangeFlags & LayoutChangesFlags.PROPERTY_SRC_COLOR_KEY_HIGH) >0)
            {
                //Change blending Type And Source Color Key
                videoWall.SetWindowBlending((uint)value.WindowInfo.windowID, value.WindowInfo.BlendingType);
                HandleSrcColorKey(value);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_ALPHA) >0)
            {
                //Change Alpha
                videoWall.SetWindowAlpha((uint)value.WindowInfo.windowID, value.WindowInfo.Alpha);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_WINDOW_BACKGROUND_IMAGE) > 0)
            {
                WindowInfo window = value.Layout.Windows[value.WindowIndex];
                // An empty image name means removal, done only when the overlay has a sub-window
                // (id above zero).
                if (string.IsNullOrEmpty(value.WindowInfo.ImageOverlayInfo.ImageName))
                {
                    if (value.WindowInfo.ImageOverlayInfo.subWindowID > 0)
                    {
                        videoWall.RemoveWindow((uint)value.WindowInfo.ImageOverlayInfo.subWindowID);
                        videoWall.ReleaseImageOverlay(window.ImageOverlayInfo);
                        value.WindowInfo.ImageOverlayInfo.subWindowID = 0;
                    }
                }
                else
                {
                    // Names are compared ignoring case: the same name keeps the loaded image and
                    // passes true, a different name releases the old image first.
                    bool isSameImage = false;
                    if (window.ImageOverlayInfo != null
                            && string.IsNullOrEmpty(window.ImageOverlayInfo.ImageName) == false)
                    {
                        isSameImage = window.ImageOverlayInfo.ImageName.Equals(value.WindowInfo.ImageOverlayInfo.ImageName, StringComparison.InvariantCultureIgnoreCase);
                        if (isSameImage == false)
                        {
                            videoWall.ReleaseImageOverlay(window.ImageOverlayInfo);
                        }
                    }
                    videoWall.ApplyWindowImageOverlay((uint)value.WindowInfo.windowID, value.WindowInfo.ImageOverlayInfo, isSameImage);
                }
                window.ImageOverlayInfo = value.WindowInfo.ImageOverlayInfo;
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_WINDOW_BACKGROUND_CLEAR_OVERLAY) >0)
            {
                videoWall.ClearWindowOverlay(value.WindowInfo);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_WINDOW_TEXT_OVELAY) >0)
            {
                foreach (TextOverlayInfo textInfo in value.WindowInfo.TextOverlayInfoList)
                {
                    // Only text overlays not yet displayed are applied; ones already shown are
                    // left as they are.
                    if (textInfo.isDisplayed == false)
                    {
                        videoWall.ApplyWindowTextOverlay((uint)value.WindowInfo.windowID, textInfo);
                    }
                }
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_DATETIME_BACKGROUND_SHOW) >0)
            {
                ////Screen Properties Changes

                videoWall.ShowDateTimeWindow(value.Layout.DateTimeOverlayInfo);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_DATETIME_BACKGROUND_HIDE) >0)
            {
                // The overlay is set to null after hiding, so a later hide flag on this layout
                // finds nothing to hide.
                if (value.Layout.DateTimeOverlayInfo != null)
                {//Hide DateTIme Overlay
                    videoWall.HideDateTimeWindow(value.Layout.DateTimeOverlayInfo);
                    value.Layout.DateTimeOverlayInfo = null;
                }

            }

            #region State
            // Writes the item's layout name into the shell state, the same way ApplyLayout does at
            // its end.
            if ((value.ChangeFlags & LayoutChangesFlags.STATE_CHANGE) > 0)
            {
                currentState.Layout = value.Layout.Name;
                videoshell.SetCurrentState(currentState);
            }
            #endregion State

            // Same packed ARGB conversion as in ApplyLayout.
            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_BACKGROUND_COLOR) > 0)
            {
                Color bgColor = Color.FromArgb(value.Layout.BackgroundColor);

                videoWall.SetBackgroundColor(bgColor);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_BACKGROUND_IMAGE) > 0)
            {
                // Same pattern as the window image: a case-insensitive name match keeps the loaded
                // background, otherwise the current one is released before the new one is set.
                bool isSameBackground = false;
                if (currentLayout.BackgroundImage != null
                        && string.IsNullOrEmpty(currentLayout.BackgroundImage.ImageName) == false)
                {
                    isSameBackground = currentLayout.BackgroundImage.ImageName.Equals(value.Layout.BackgroundImage.ImageName, StringComparison.InvariantCultureIgnoreCase);
                    if (isSameBackground == false)
                    {
                        videoWall.ReleaseImageOverlay(currentLayout.BackgroundImage);
                    }
                }

                videoWall.SetBackgroundImage(value.Layout.BackgroundImage, isSameBackground);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_BACKGROUND_RELEASE) > 0)
            {
                // The image removed is currentLayout's, while the sub-window id cleared is on the
                // item's layout, which becomes currentLayout at the end.
                videoWall.RemoveBackgroundImage(currentLayout.BackgroundImage);
                value.Layout.BackgroundImage.subWindowID = 0;
            }

            //Update and replace window Characteristics and Geometry

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_WINDOW_POSITION) > 0)
            {
                videoWall.SetWindowLocation(value.WindowInfo);

                // Geometry is reset only when the aspect-ratio flag is absent, since that flag's
                // branch below sets the geometry itself.
                if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_ASPECT_RATIO) <= 0)
                    videoWall.ResetWindowGeometry(value.WindowInfo);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_WINDOW_BORDER) > 0)
            {
                // A window border of type Non falls back to the layout border when the layout has
                // one.
                if (value.WindowInfo.BorderInfo.borderType == BorderType.Non && currentLayout.BorderInfo != null)
                {
                    videoWall.SetWindowBorders((uint)value.WindowInfo.windowID, currentLayout.BorderInfo);
                }
                else
                {
                    videoWall.SetWindowBorders((uint)value.WindowInfo.windowID, value.WindowInfo.BorderInfo);
                }
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_ASPECT_RATIO) > 0)
            { //change window geometry and aspect ratio
                videoWall.SetWindowGeometry(value.WindowInfo);
            }

            if ((value.ChangeFlags & LayoutChangesFlags.PROPERTY_BORDER_FROM_LAYOUT) > 0)
            {//change layout border
                int count = 0;

                foreach (var window in value.Layout.Windows)
                {
                    // Each window gets its own border when HasBorder is true, otherwise the layout
                    // border; the new BorderInfo is always overwritten by one of the two.
                    borderInfo = new BorderInfo();
                    if (window.HasBorder)
                    {
                        borderInfo = window.BorderInfo;
                    }
                    else
                    {
                        borderInfo = value.Layout.BorderInfo;
                    }
                    //Set all window border according to new layout

                    videoWall.SetWindowBorders((uint)window.windowID, borderInfo);
                    count++;

                }
            }

            // Stored last so a later ApplyLayout tears down this version of the layout.
            currentLayout = value.Layout;
        }

        /// <summary>
        /// The four single-colour blending types send one Single key; the four range types send Low
        /// then High; any other blending type sends no key.
        /// </summary>
        private void HandleSrcColorKey(LayoutInfoChangeItem value)
        {
            if (value.WindowInfo.BlendingType == BlendingType.ColorSingle ||
                value.WindowInfo.BlendingType == BlendingType.ColorSingleReversed ||
                value.WindowInfo.BlendingType == BlendingType.ColorSingleOver ||
                value.WindowInfo.BlendingType == BlendingType.ColorSingleOverReversed)
            {
                videoWall.SetWindowSrcColorKey((uint)value.WindowInfo.windowID, VwColorKey.Single, value.WindowInfo.SrcColorKey);
            }
            else if (value.WindowInfo.BlendingType == BlendingType.ColorRange ||
                value.WindowInfo.BlendingType == BlendingType.ColorRangeReversed ||
                value.WindowInfo.BlendingType == BlendingType.ColorRangeOver ||
                value.WindowInfo.BlendingType == BlendingType.ColorRangeOverReversed)
            {
                videoWall.SetWindowSrcColorKey((uint)value.WindowInfo.windowID, VwColorKey.Low, value.WindowInfo.SrcColorKeyLow);
                videoWall.SetWindowSrcColorKey((uint)value.WindowInfo.windowID, VwColorKey.High, value.WindowInfo.SrcColorKeyHigh);
            }
        }
    }
}
