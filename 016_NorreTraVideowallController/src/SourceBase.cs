/*
 * Base for video wall sources: it tracks the wall windows and transition IDs that use a source,
 * running InitializeSource when the first user arrives and DisposeSource when the last one leaves.
 * A SourceIP also counts its audio track and encoder handlers as users. The class keeps one image
 * overlay and a list of text overlays in CurrentInfo and applies them to every registered window
 * through Videowall, reading back a sub-window ID for each overlay and window. Those IDs are kept
 * in two maps keyed by window ID, so overlays can be updated in place, removed per window on
 * unregister, or cleared for the whole source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using NorreTra.Common;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.VideowallController.Sources;
namespace NorreTra.VideowallController
{
    /// <summary>
    ///  <para>This class is a base class for all Source.</para>
    /// </summary>
    public abstract class SourceBase
    {
        /// <summary>
        /// <para>Uri format used for standard decoding using ffmpegMediaPlayer.</para>
        /// </summary>
        public const string URIPrefix = "file:///";
        /// <summary>
        /// <para>Protected Constructor use to create the base source.</para>
        /// </summary>
        /// <param name="videowall">Videowall Object of type IVideoWallAPILib</param>
        public SourceBase(IVideoWallAPILib videowall)
        {
            // A null library throws here, so the rest of the class uses Videowall without null
            // checks.
            if (videowall == null)
            {
                throw new Exception("IVideoWallAPILib cannot be null");
            }
            Videowall = videowall;
            // Both lists start empty; together they count the users that decide when the source is
            // initialized and disposed.
            Windows = new List<IVideoShellWindow>();
            TransitionIDs = new List<uint>();
        }
        /// <summary>
        /// 	<para>Applies all settings for source object.</para>
        /// </summary>
        /// <param name="info">The source information object of type SourceInfo</param>
        /// <returns>SourceInfo before making any changes</returns>
        public abstract SourceInfo SetSettings(SourceInfo info);
        /// <summary>
        /// 	<para>Initializes all source required settings.</para>
        /// </summary>
        protected abstract void InitializeSource();
        /// <summary>
        /// 	<para>Releases all the source resources.</para>
        /// </summary>
        protected abstract void DisposeSource();
        #region Properties
        /// <summary>
        ///  Holds all IVideoShellWindow registered for this source
        /// </summary>
        public List<IVideoShellWindow> Windows { get; protected set; }
        /// <summary>
        /// 	 Access VWlib object.
        /// </summary>
        public IVideoWallAPILib Videowall { get; protected set; }
        /// <summary>
        /// Assigned by derived classes; SourceApplication gives each instance its own value from a
        /// shared counter.
        /// </summary>
        public uint StreamID { get; set; }
        /// <summary>
        /// 	Current information object of this source created by default with specific object constructor.
        /// </summary>
        public SourceInfo CurrentInfo { get; set; }
        /// <summary>
        ///  Tells whether the source has at least one registered window.
        /// </summary>
        public virtual bool IsSettable
        {
            get
            {
                return this.Windows != null && this.Windows.Count > 0;
            }
        }
        #endregion
        /// <summary>
        /// This public list is also the lock object for AttachTransition and DetachTransition.
        /// </summary>
        public List<uint> TransitionIDs;
        public void AttachTransition(uint transitionID)
        {
            lock (TransitionIDs)
            {
                // Evaluated before the ID is added, so only the first user triggers
                // initialization. Attaching ID 3 to a source with no windows initializes it;
                // attaching 4 afterwards finds one transition and does not.
                bool isSourceInitializeRequired = Windows.Count == 0 && TransitionIDs.Count == 0;

                if (isSourceInitializeRequired && this is SourceIP)
                {
                    SourceIP src = this as SourceIP;
                    isSourceInitializeRequired &= src.AudioTrackHandlers.Count == 0 && src.EncoderHandlers.Count == 0;
                }

                // Attaching an ID twice keeps a single entry, so one DetachTransition removes it.
                if (!TransitionIDs.Contains(transitionID))
                {
                    TransitionIDs.Add(transitionID);
                }
                if (isSourceInitializeRequired)
                {
                    InitializeSource();
                }
            }
        }

        public void DetachTransition(uint transitionID)
        {
            lock (TransitionIDs)
            {
                // Removing an ID that was never attached leaves the list unchanged, but the
                // disposal check below still runs.
                TransitionIDs.Remove(transitionID);
                // Disposes only when no window and no transition remain; a SourceIP also waits
                // until it has no audio track or encoder handlers.
                if (Windows.Count == 0 && TransitionIDs.Count == 0)
                {
                    if (this is SourceIP)
                    {
                        SourceIP src = this as SourceIP;
                        if (src.AudioTrackHandlers.Count == 0 && src.EncoderHandlers.Count == 0)
                        {
                            DisposeSource();
                        }
                    }
                    else
                        DisposeSource();
                }
            }
        }

        /// <summary>
        ///  <para>Register window, creates a link with the window object.</para>
        /// </summary>
        /// <param name="window">Window object of type IVideoShellWindow</param>
        public virtual void RegisterWindow(IVideoShellWindow window)
        {
            if (window == null)
            {
                throw new Exception("IVideoShellWindow can't be null!");
            }
            // SourceNone never tracks windows, so registration has no effect for it.
            if (this is SourceNone)
                return;
            if (Windows == null)
            {
                Windows = new List<IVideoShellWindow>();
            }

            lock (Windows)
            {
                // Computed before the window is added, so InitializeSource runs only when this
                // window is the very first user; the window is already in Windows when
                // InitializeSource runs.
                bool isSourceInitializeRequired = Windows.Count == 0 && TransitionIDs.Count == 0;
                bool isAlreadyRegistered = true;
                // Registering the same window twice keeps one entry and skips the overlay step
                // below, so overlays are applied once per window.
                if (!Windows.Contains(window))
                {
                    Windows.Add(window);
                    isAlreadyRegistered = false;
                }

                if (isSourceInitializeRequired)
                {
                    InitializeSource();
                }

                // Overlays are applied only to a newly added window with a nonzero ID; a window
                // with ID 0 gets no overlay sub-windows.
                if (this.CurrentInfo != null && window.WindowID != 0 && !isAlreadyRegistered)
                {
                    if (CurrentInfo.HasImageOverlayInfo)
                    {
                        ApplyCurrentImageOverlay(window.WindowID);
                    }
                    if (CurrentInfo.HasTextOverlayInfo)
                    {
                        ApplyCurrentTextOverlays(window.WindowID);
                    }
                }
            }
        }
        /// <summary>
        /// 	<para>UnRegister window, Removes the link with the window object.</para>
        /// </summary>
        /// <param name="window">Window object of type IVideoShellWindow</param>
        public virtual void UnregisterWindow(IVideoShellWindow window)
        {
            if (window == null)
            {
                throw new Exception("IVideoShellWindow can't be null!");
            }
            if (this is SourceNone)
                return;
            // The window's image sub-window is removed only when its ID is positive, but the
            // overlay is released once for every window that had an entry.
            if (this.imageSubWindowIDMap != null && this.imageSubWindowIDMap.ContainsKey(window.WindowID))
            {
                uint subWinId = this.imageSubWindowIDMap[window.WindowID];
                if (subWinId > 0)
                    Videowall.RemoveWindow(subWinId);
                this.imageSubWindowIDMap.Remove(window.WindowID);
                Videowall.ReleaseImageOverlay(CurrentInfo.ImageOverlayInfo);
            }

            // All of this window's text sub-windows are removed together with its map entry, so
            // the other windows' entries stay aligned with the text overlay list.
            if (this.textSubWindowIDMap != null && this.textSubWindowIDMap.ContainsKey(window.WindowID))
            {
                foreach (uint subWinId in this.textSubWindowIDMap[window.WindowID])
                {
                    if (subWinId > 0)
                        Videowall.RemoveWindow(subWinId);
                }
                this.textSubWindowIDMap.Remove(window.WindowID);
            }


            if (this.Windows != null)
            {
                this.Windows.Remove(window);
            }

            // Unbinds the window by assigning source 0, even when the window was not registered.
            Videowall.SetWindowSource(window.WindowID, 0);
            if (this.Windows != null && this.Windows.Count == 0 && TransitionIDs.Count == 0)
            {
                if (this is SourceIP)
                {
                    SourceIP src = this as SourceIP;
                    if (src.AudioTrackHandlers.Count == 0 && src.EncoderHandlers.Count == 0)
                    {
                        DisposeSource();
                    }
                }
                else
                    DisposeSource();
            }
        }
        /// <summary>
        /// 	<para>Sets or displays the image overlay with subwindow.</para>
        /// </summary>
        /// <param name="imageInfo">The <see cref = "NorreTra.Common.ImageOverlayInfo">Image Overlay object</see> associated with a window.</param> 
        /// <returns>NorreTra.Common.NorreTraResult.Success if the set operation succeded or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        public NorreTraResult SetSourceImageOverlay(ImageOverlayInfo imageInfo)
        {
            // Returns ImageOverlayInfoIsNull for a null argument; every other path returns
            // Success.
            if (imageInfo == null)
            {
                return NorreTraResult.ImageOverlayInfoIsNull;
            }
            // An overlay already shown on windows is updated in place when the new name matches
            // the current one case-insensitively. A different non-empty name releases the current
            // image but keeps the sub-window IDs, so ApplyCurrentImageOverlay below passes the
            // same sub-window IDs for the new image.
            if (CurrentInfo.HasImageOverlayInfo && imageSubWindowIDMap != null)
            {
                if (String.Equals(imageInfo.ImageName, CurrentInfo.ImageOverlayInfo.ImageName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The blending type decides which colour key is sent below: the four per-pixel
                    // colour-key types take the fixed key, and the four advanced types take the
                    // low and high keys.
                    if (imageInfo.HasBlendingType || imageInfo.HasInverseSCKFlag || imageInfo.HasSrcColorKey || imageInfo.HasSrcColorKeyRange)
                    {
                        if (imageInfo.HasBlendingType)
                            CurrentInfo.ImageOverlayInfo.BlendingType = imageInfo.BlendingType;
                        if (imageInfo.HasInverseSCKFlag)
                            CurrentInfo.ImageOverlayInfo.InverseSCKFlag = imageInfo.InverseSCKFlag;

                        // Runs after the blending type and inverse flag are updated and before the
                        // blending is sent, so each sub-window receives the blending type as it
                        // stands after this call.
                        CurrentInfo.ImageOverlayInfo.AnalyzeBlendingOptions();
                        foreach (KeyValuePair<uint, uint> pair in imageSubWindowIDMap)
                        {
                            Videowall.SetWindowBlending(pair.Value, CurrentInfo.ImageOverlayInfo.BlendingType);
                        }
                        if (imageInfo.HasSrcColorKey)
                            CurrentInfo.ImageOverlayInfo.SrcColorKey = imageInfo.SrcColorKey;
                        if (CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.PerPixelColorKeyAndAlphaBlend ||
                            CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.PerPixelColorKeyAndAlphaBlendForStaticBG ||
                            CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.PerPixelColorKeyAlphaBlendWithGlobalAlpha ||
                            CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.PerPixelColorKeyAlphaBlendWithGlobalAlphaForStaticBG)
                        {
                            foreach (KeyValuePair<uint, uint> pair in imageSubWindowIDMap)
                            {
                                Videowall.SetWindowSrcColorKey(pair.Value, VwColorKey.Fixed, CurrentInfo.ImageOverlayInfo.SrcColorKey);
                            }
                        }
                        if (imageInfo.HasSrcColorKeyRange)
                        {
                            CurrentInfo.ImageOverlayInfo.SrcColorKeyLow = imageInfo.SrcColorKeyLow;
                            CurrentInfo.ImageOverlayInfo.SrcColorKeyHigh = imageInfo.SrcColorKeyHigh;
                        }
                        if (CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.AdvancedFixedColorKeyAlphaBlend ||
                            CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.AdvancedFixedColorKeyAlphaBlendForStaticBG ||
                            CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.AdvancedRangeKeyAlphaBlendWithGlobalAlpha ||
                            CurrentInfo.ImageOverlayInfo.BlendingType == BlendingType.AdvancedRangeColorKeyAlphaBlendWithGlobalAlphaForStaticBG)
                        {
                            foreach (KeyValuePair<uint, uint> pair in imageSubWindowIDMap)
                            {
                                Videowall.SetWindowSrcColorKey(pair.Value, VwColorKey.Low, CurrentInfo.ImageOverlayInfo.SrcColorKeyLow);
                                Videowall.SetWindowSrcColorKey(pair.Value, VwColorKey.High, CurrentInfo.ImageOverlayInfo.SrcColorKeyHigh);
                            }
                        }
                    }
                    // Alpha is sent to every sub-window whenever the new info carries it,
                    // independently of the blending flags.
                    if (imageInfo.HasAlpha)
                    {
                        CurrentInfo.ImageOverlayInfo.Alpha = imageInfo.Alpha;
                        foreach (KeyValuePair<uint, uint> pair in imageSubWindowIDMap)
                        {
                            Videowall.SetWindowAlpha(pair.Value, imageInfo.Alpha);
                        }
                    }
                    // The offset is sent only when X or Y differs from the stored offset.
                    if (CurrentInfo.ImageOverlayInfo.Offset.X != imageInfo.Offset.X || CurrentInfo.ImageOverlayInfo.Offset.Y != imageInfo.Offset.Y)
                    {
                        CurrentInfo.ImageOverlayInfo.Offset = imageInfo.Offset;
                        foreach (KeyValuePair<uint, uint> pair in imageSubWindowIDMap)
                        {
                            Videowall.SetWindowPosition(pair.Value, imageInfo.Offset);
                        }
                    }
                    // This path ends here without ApplyCurrentImageOverlay, so only the properties
                    // sent above change on the sub-windows.
                    CurrentInfo.ImageOverlayInfo.IsImageNameEnteredByUser = imageInfo.IsImageNameEnteredByUser;
                    return NorreTraResult.Success;
                }
                else if (!String.IsNullOrEmpty(imageInfo.ImageName))
                {
                    // ReleaseImageOverlay is called once per map entry with the current overlay,
                    // matching the per-window release in UnregisterWindow.
                    foreach (KeyValuePair<uint, uint> pair in imageSubWindowIDMap)
                    {
                        Videowall.ReleaseImageOverlay(CurrentInfo.ImageOverlayInfo);
                    }
                }
            }
            // The first overlay is stored as the passed object itself; later ones are merged into
            // the stored one.
            if (CurrentInfo.ImageOverlayInfo == null)
            {
                CurrentInfo.ImageOverlayInfo = imageInfo;
            }
            else
            {
                CurrentInfo.ImageOverlayInfo.UpdateImageOverlayInfo(imageInfo);
            }
            // An empty or null name removes every image sub-window and drops the ID map, leaving
            // the merged info in CurrentInfo.
            if (String.IsNullOrEmpty(imageInfo.ImageName))
            {
                RemoveSourceImageOverlay(imageInfo);
                return NorreTraResult.Success;
            }
            CurrentInfo.ImageOverlayInfo.AnalyzeBlendingOptions();

            // With no windows the overlay is only stored; RegisterWindow applies it when a window
            // is added.
            if ((Windows == null) || (Windows.Count == 0))
            {
                return NorreTraResult.Success;
            }
            foreach (IVideoShellWindow window in Windows)
            {
                ApplyCurrentImageOverlay(window.WindowID);
            }

            return NorreTraResult.Success;
        }

        /// <summary>
        /// <para>Adds a text overlay to the source.</para>
        /// </summary>
        /// <param name="textInfo">The <see cref = "NorreTra.Common.TextOverlayInfo">Text Overlay object</see> associated with a window.</param> 
        /// <returns>NorreTra.Common.NorreTraResult.Success if the operation succeded or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        public NorreTraResult AddSourceTextOverlay(TextOverlayInfo textInfo)
        {
            // A null overlay returns ImageOverlayInfoIsNull, the same code that
            // SetSourceImageOverlay uses.
            if (textInfo == null)
            {
                return NorreTraResult.ImageOverlayInfoIsNull;
            }

            if (CurrentInfo.TextOverlayInfoList == null)
            {
                CurrentInfo.TextOverlayInfoList = new List<TextOverlayInfo>();
            }
            // The overlay is appended even without windows, so RegisterWindow later applies it
            // together with the others.
            CurrentInfo.TextOverlayInfoList.Add(textInfo);
            if ((Windows == null) || (Windows.Count == 0))
            {
                return NorreTraResult.Success;
            }
            ApplyLastAddedTextOverlay();
            return NorreTraResult.Success;
        }
        /// <summary>
        /// <para>Applies the current image overlay to a subwindow of a given window and update the sub-window id map accordingly.</para>
        /// </summary>
        /// <param name="windowId">Id of the window where the image overlay will be applied.</param>
        /// <returns>NorreTra.Common.NorreTraResult.Success if the operation succeed or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        protected NorreTraResult ApplyCurrentImageOverlay(uint windowID)
        {
            // Returns NoImageOverlayInfo for no windows, no overlay or window ID 0, and
            // WindowDoesNotExist when the ID belongs to no registered window.
            if ((this.Windows == null) || (this.Windows.Count == 0) || (CurrentInfo.ImageOverlayInfo == null) || (windowID == 0))
            {
                return NorreTraResult.NoImageOverlayInfo;
            }
            IVideoShellWindow window = this.Windows.Find(w => w.WindowID == windowID);
            if (window == null)
            {
                return NorreTraResult.WindowDoesNotExist;
            }
            if (imageSubWindowIDMap == null)
            {
                imageSubWindowIDMap = new Dictionary<uint, uint>();
            }
            // subWindowID on the shared overlay info carries this window's existing sub-window ID,
            // or 0 for a window without one, into ApplyWindowImageOverlay. It is read back
            // afterwards and must then be nonzero, or an exception is thrown.
            if (imageSubWindowIDMap.ContainsKey(windowID))
            {
                CurrentInfo.ImageOverlayInfo.subWindowID = (int)imageSubWindowIDMap[windowID];
            }
            Videowall.ApplyWindowImageOverlay(windowID, CurrentInfo.ImageOverlayInfo, false);
            if (CurrentInfo.ImageOverlayInfo.subWindowID == 0)
            {
                throw new Exception();
            }
            // A new window's sub-window ID is recorded: for window 5 coming back with subWindowID
            // 12, the map gains an entry from 5 to 12. An existing entry is kept as it was.
            if (!imageSubWindowIDMap.ContainsKey(windowID))
            {
                imageSubWindowIDMap.Add(windowID, (uint)CurrentInfo.ImageOverlayInfo.subWindowID);
            }
            // Resetting both fields keeps one window's sub-window ID from carrying into the next
            // call on the same shared info object.
            CurrentInfo.ImageOverlayInfo.subWindowID = 0;
            CurrentInfo.ImageOverlayInfo.isDisplayed = false;
            return NorreTraResult.Success;
        }
        /// <summary>
        /// <para>Applies the current text overlays to a subwindow of a given window and update the sub-window id map accordingly.</para>
        /// </summary>
        /// <param name="windowId">Id of the window where the text overlays will be applied.</param>
        /// <returns>NorreTra.Common.NorreTraResult.Success if the operation succeded or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        protected NorreTraResult ApplyCurrentTextOverlays(uint windowID)
        {
            if ((this.Windows == null) || (this.Windows.Count == 0) || !CurrentInfo.HasTextOverlayInfo || (windowID == 0))
            {
                return NorreTraResult.NoImageOverlayInfo;
            }
            IVideoShellWindow window = this.Windows.Find(w => w.WindowID == windowID);
            if (window == null)
            {
                return NorreTraResult.WindowDoesNotExist;
            }

            if (textSubWindowIDMap == null)
            {
                textSubWindowIDMap = new Dictionary<uint, List<uint>>();
            }
            // Sub-window IDs are appended in list order, so position i in the window's ID list
            // belongs to TextOverlayInfoList[i]; GetWindowTextOverlaysInfos depends on this.
            foreach (TextOverlayInfo textInfo in CurrentInfo.TextOverlayInfoList)
            {
                Videowall.ApplyWindowTextOverlay(windowID, textInfo);
                if (!textSubWindowIDMap.ContainsKey(windowID))
                {
                    textSubWindowIDMap.Add(windowID, new List<uint>());
                }
                textSubWindowIDMap[windowID].Add((uint)textInfo.subWindowID);
                // Reset after reading, so the TextOverlayInfo carries no sub-window ID into its
                // next apply for another window.
                textInfo.subWindowID = 0;
                textInfo.isDisplayed = false;
            }
            return NorreTraResult.Success;
        }
        /// <summary>
        /// <para>Applies the last added text overlay to all the sources' windows.</para>
        /// </summary>
        /// <returns>NorreTra.Common.NorreTraResult.Success if the operation succeded or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        protected NorreTraResult ApplyLastAddedTextOverlay()
        {
            // Returns NoImageOverlayInfo when no text overlay exists, but Success when there are
            // no windows.
            if (!CurrentInfo.HasTextOverlayInfo)
            {
                return NorreTraResult.NoImageOverlayInfo;
            }
            if ((this.Windows == null) || (this.Windows.Count == 0))
            {
                return NorreTraResult.Success;
            }
            if (textSubWindowIDMap == null)
            {
                textSubWindowIDMap = new Dictionary<uint, List<uint>>();
            }
            // Only the newest overlay is applied; appending its sub-window ID to each window's
            // list keeps the lists aligned with TextOverlayInfoList.
            TextOverlayInfo textInfo = CurrentInfo.TextOverlayInfoList[CurrentInfo.TextOverlayInfoList.Count - 1];
            foreach (IVideoShellWindow window in this.Windows)
            {
                Videowall.ApplyWindowTextOverlay(window.WindowID, textInfo);
                if (!textSubWindowIDMap.ContainsKey(window.WindowID))
                {
                    textSubWindowIDMap.Add(window.WindowID, new List<uint>());
                }
                textSubWindowIDMap[window.WindowID].Add((uint)textInfo.subWindowID);
                textInfo.subWindowID = 0;
                textInfo.isDisplayed = false;
            }

            return NorreTraResult.Success;
        }
        /// <summary>
        /// <para>Clears all the image and text overlays from this source.</para>
        /// </summary>
        /// <returns>NorreTra.Common.NorreTraResult.Success if the operation succeded or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        public NorreTraResult ClearSourceOverlay()
        {

            NorreTraResult result = NorreTraResult.Success;
            // The image overlay is cleared first, and text overlays only if that returned Success;
            // as written, RemoveSourceImageOverlay always returns Success, so both steps run.
            result = ClearSourceImageOverlay();
            if (result != NorreTraResult.Success)
            {
                return result;
            }
            result = ClearSourceTextOverlays();
            return result;
        }

        /// <summary>
        /// <para>Clears the image overlay from this source.</para>
        /// </summary>
        /// <returns>NorreTra.Common.NorreTraResult.Success if the operation succeded or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        protected NorreTraResult ClearSourceImageOverlay()
        {
            NorreTraResult result = RemoveSourceImageOverlay(CurrentInfo.ImageOverlayInfo);
            // Dropping the info means later RegisterWindow calls apply no image overlay.
            CurrentInfo.ImageOverlayInfo = null;
            return result;
        }

        private NorreTraResult RemoveSourceImageOverlay(ImageOverlayInfo imageInfo)
        {
            if (imageSubWindowIDMap != null)
            {
                // Entries with sub-window ID 0 are neither removed nor released.
                foreach (KeyValuePair<uint, uint> pair in imageSubWindowIDMap)
                {
                    if (pair.Value > 0)
                    {
                        Videowall.RemoveWindow(pair.Value);
                        Videowall.ReleaseImageOverlay(imageInfo);
                    }
                }
                imageSubWindowIDMap.Clear();
                // Setting the map to null lets the next ApplyCurrentImageOverlay start with a
                // fresh map.
                imageSubWindowIDMap = null;
            }
            return NorreTraResult.Success;
        }

        /// <summary>
        /// <para>Clears the text overlays from this source.</para>
        /// </summary>
        /// <returns>NorreTra.Common.NorreTraResult.Success if the operation succeded or else an appropriate 'NorreTra.Common.NorreTraResult' error.</returns>
        protected NorreTraResult ClearSourceTextOverlays()
        {
            if (textSubWindowIDMap != null)
            {
                // Every recorded text sub-window of every window is removed before the map is
                // dropped.
                foreach (KeyValuePair<uint, List<uint>> pair in textSubWindowIDMap)
                {
                    foreach (uint subWindowId in pair.Value)
                    {
                        Videowall.RemoveWindow(subWindowId);
                    }
                    pair.Value.Clear();
                }
                textSubWindowIDMap.Clear();
                textSubWindowIDMap = null;
            }

            // The list is cleared as well, so the overlay list and the now empty map stay
            // consistent for later AddSourceTextOverlay calls.
            if (CurrentInfo.TextOverlayInfoList != null)
            {
                CurrentInfo.TextOverlayInfoList.Clear();
                CurrentInfo.TextOverlayInfoList = null;
            }
            return NorreTraResult.Success;
        }
        /// <summary>
        /// <para>Kills application associated with this source.</para>
        /// </summary>
        public void Release()
        {
            if (this.Windows != null)
            {
                lock (Windows)
                {
                    // Each window is unbound by assigning source 0 before the list is emptied,
                    // under the same Windows lock that RegisterWindow takes. Transition IDs are
                    // left as they are.
                    foreach (IVideoShellWindow w in this.Windows)
                    {
                        Videowall.SetWindowSource(w.WindowID, 0);
                    }
                    this.Windows.RemoveRange(0, this.Windows.Count); 
                    ClearSourceOverlay();
                    // DisposeSource runs here regardless of remaining transitions or handlers.
                    DisposeSource();
                }
            }
        }
        /// <summary>
        /// Maps a window ID to that window's image sub-window ID. It is null until the first
        /// ApplyCurrentImageOverlay and again after removal.
        /// </summary>
        private Dictionary<uint, uint> imageSubWindowIDMap { get; set; }
        /// <summary>
        /// Maps a window ID to the IDs of that window's text sub-windows, kept index-aligned with
        /// TextOverlayInfoList.
        /// </summary>
        private Dictionary<uint, List<uint>> textSubWindowIDMap { get; set; }
        /// <summary>
        /// <para>Retrieve text overlays infos that belong to a given window.</para>
        /// </summary>
        /// <param name="windowID">Id of the window from which the text overlay infos will be retrieved.</param>
        /// <returns>The text overlay infos that belong to the window.</returns>
        public List<TextOverlayInfo> GetWindowTextOverlaysInfos(uint windowID)
        {
            List<TextOverlayInfo> textOverlayInfos = new List<TextOverlayInfo>();
            // A missing map or an unknown window yields an empty list rather than null.
            if ((textSubWindowIDMap == null) || (textSubWindowIDMap.Count == 0) || !textSubWindowIDMap.ContainsKey(windowID))
            {
                return textOverlayInfos;
            }
            List<uint> subWindowIds = textSubWindowIDMap[windowID];
            // A count mismatch between the overlays and this window's sub-window IDs throws,
            // because the pairing below is by index.
            if (this.CurrentInfo.TextOverlayInfoList.Count != subWindowIds.Count)
            {
                throw new Exception();
            }
            for (int i = 0; i < CurrentInfo.TextOverlayInfoList.Count; i++)
            {
                // Each result is a new TextOverlayInfo built from the stored one and given this
                // window's sub-window ID. With overlays A and B and IDs 21 and 22 for window 7,
                // A's result gets 21 and B's gets 22.
                TextOverlayInfo textOverlayInfo = new TextOverlayInfo(CurrentInfo.TextOverlayInfoList[i]);
                textOverlayInfo.subWindowID = (int)subWindowIds[i];
                textOverlayInfos.Add(textOverlayInfo);
            }
            return textOverlayInfos;
        }
    }//End of SourceBase
}//End of NameSpace
