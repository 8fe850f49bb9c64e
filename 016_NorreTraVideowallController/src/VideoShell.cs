using System;
using System.Collections.Generic;
using NorreTra.Remoting;
using NorreTra.Common;
using System.Windows.Forms;
using NorreTra.VideowallController.Layouts;
using NorreTra.TerminalCommands.Common;
using NorreTra.Common.Logging;
namespace NorreTra.VideowallController
{
    public partial class VideoShell : INorreTraRemote
    {
        #region Public method

        /// <summary>
        /// used to modifiy a SourceInfo object
        /// </summary>
        /// <param name="oldName">
        /// old name of the device.
        /// </param>
        /// <param name="newName">
        /// new name of the device.
        /// </param>
        /// <returns>
        /// NorreTraResult.Success (2) success.
        /// NorreTraResult.Fail(1) fail.
        /// NorreTraResult.ErrorXXX
        /// </returns>
        public NorreTraResult RenameSource(string oldName, string newName)
        {
            // Set only when this call stops the scheduler. Every exit restarts the scheduler only
            // in that case, and never starts one that was already stopped before the rename.
            bool schedulerStoppedForRename = false;
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // The scheduler is stopped only when it is running and some schedule item names
                // the old source. It stays stopped until the schedule items, windows, audio tracks
                // and encoders all carry the new name.
                if (IsSourceNameUsedByAnyScheduleItem(oldName) && dataBase.Current.IsSchedulerStarted)
                {
                    schedulerExecutor.StopScheduler();
                    schedulerStoppedForRename = true;
                }

                // The source manager is renamed first. If it refuses, nothing else has changed
                // yet: the scheduler is restarted if this call stopped it, and that result is
                // passed back as is instead of Success.
                NorreTraResult sourceRenameResult = sourceManager.RenameSource(oldName, newName);
                if (sourceRenameResult != NorreTraResult.Success)
                {
                    if (schedulerStoppedForRename)
                    {
                        schedulerExecutor.StartScheduler();
                    }
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return sourceRenameResult;
                }

                // The steps from here on are applied one after another. If one throws, the changes
                // already made stay in place and Fail is returned.
                UpdateSourceNameInScheduleItems(oldName, newName);

                foreach (string layout in layoutNotifier.LayoutNames)
                {
                    LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layout);
                    if (layoutInfo == null) continue;

                    // Counts every window, matching or not, so windowIndex is the position in
                    // layoutInfo.Windows. For windows A, B and C where only C uses the old name,
                    // the update goes to index 2.
                    int windowIndex = 0;
                    foreach (WindowInfo winInfo in layoutInfo.Windows)
                    {
                        // Null or empty sources are skipped. The comparison ignores case, so
                        // "Cam1" and "CAM1" both count as the old name.
                        if (!string.IsNullOrEmpty(winInfo.Source) && winInfo.Source.Equals(oldName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The change object carries only the new Source; no other window field
                            // is set on it.
                            WindowInfo changedInfo = new WindowInfo();
                            changedInfo.Source = newName;

                            layoutNotifier.UpdateWindow(layout, windowIndex, changedInfo);
                        }
                        windowIndex++;
                    }
                }

                foreach (AudioTrackHandler audioTrack in audioTrackManager.GetAudioTracks())
                {
                    if (!string.IsNullOrEmpty(audioTrack.CurrentInfo.SourceName) && audioTrack.CurrentInfo.SourceName.Equals(oldName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        audioTrack.CurrentInfo.SourceName = newName;
                        // Each matching track is written to disk as soon as it changes. A failure
                        // further on leaves the earlier tracks saved with the new name.
                        Database.SaveAudioTrackInfoToDisk(audioTrack.CurrentInfo);
                    }
                }

                foreach (EncoderHandler encoder in encodingManager.GetEncoders())
                {
                    if (!string.IsNullOrEmpty(encoder.CurrentInfo.SourceName) && encoder.CurrentInfo.SourceName.Equals(oldName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        encoder.CurrentInfo.SourceName = newName;
                        // Each matching encoder is written to disk right away, the same way as the
                        // audio tracks.
                        Database.SaveEncoderInfoToDisk(encoder.CurrentInfo);
                    }
                }
                if (schedulerStoppedForRename)
                {
                    schedulerExecutor.StartScheduler();
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                // Restarts the scheduler on the exception path too, so a failed rename does not
                // leave it stopped when this call was the one that stopped it.
                if (schedulerStoppedForRename)
                {
                    schedulerExecutor.StartScheduler();
                }
                // Only the stack trace is logged; the exception message and type are not part of
                // the entry. Every public method here catches all exceptions and reports them as
                // Fail.
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Sets a new or replaces an existing transition to the layout.
        /// </summary>
        /// <param name="layoutName">The layout to add the transition to.</param>
        /// <param name="transitionInfo">The transition info to add/replace.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorTransitionIndexOutOfRange - Transition index out of range for adding a new transition.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult SetTransition(string layoutName, TransitionInfo transitionInfo)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // The executor's result is returned as is. Any exception becomes Fail, so no
                // exception leaves this remote interface.
                NorreTraResult result = layoutTransitionExecutor.SetTransition(layoutName, transitionInfo);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Deletes a transition.
        /// </summary>
        /// <param name="layoutName">The layout to delete the transition from.</param>
        /// <param name="transitionName">The transition name to delete.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.ErrorTransitionNameInvalid - Transition name not found.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult DeleteTransition(string layoutName, string transitionName)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                NorreTraResult result = layoutTransitionExecutor.DeleteTransitions(layoutName, transitionName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Clear all transitions.
        /// </summary>
        /// <param name="layoutName">The layout to clear the transitions from.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult ClearTransitions(string layoutName)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                NorreTraResult result = layoutTransitionExecutor.ClearTransitions(layoutName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result; ;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Get the transition info.
        /// </summary>
        /// <param name="layoutName">The layout to query from.</param>
        /// <param name="transitionName">The transition to query.</param>
        /// <param name="transitionInfo">Out parameter, the requested transitions info. If transition cannot be found, transitionInfo is null.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult GetTransitionInfo(string layoutName, string transitionName, out TransitionInfo transitionInfo)
        {
            // Assigned before the try so the out parameter is null on the exception path, where C#
            // still requires it to be set.
            transitionInfo = null;
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                transitionInfo = layoutTransitionExecutor.GetTransition(layoutName, transitionName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                // A null lookup is reported as InvalidParamters, which lets callers tell a missing
                // transition from a thrown exception (Fail).
                return transitionInfo != null ? NorreTraResult.Success : NorreTraResult.InvalidParamters;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Get all transitions info.
        /// </summary>
        /// <param name="layoutName">The layout to retrieve from.</param>
        /// <param name="transitionInfoList">Out parameter. List of all transitions in the layout . If there are no transtions, transitionInfoList is null.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult GetTransitionsInfo(string layoutName, out List<TransitionInfo> transitionInfoList)
        {
            transitionInfoList = null;
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                transitionInfoList = layoutTransitionExecutor.GetTransitionsInfo(layoutName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                // Success is returned whatever the executor hands back, including null, so callers
                // must check the list before using it.
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Get all transitions names.
        /// </summary>
        /// <param name="layoutName">The layout to retrieve from.</param>
        /// <param name="transitionsNames">Out parameter. List of all transitions names in the layout.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult GetTransitionsNames(string layoutName, out List<string> transitionsNames)
        {
            transitionsNames = null;
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                transitionsNames = layoutTransitionExecutor.GetTransitionNames(layoutName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                // Success does not guarantee a non-null list; the executor's value is passed
                // through unchecked.
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Suspends layout transition. If no layout transitions are currently running, fails.
        /// </summary>
        /// <param name="stopCurrent">If true, stops all layout transitions within the layout. If not, lets it continue it's execution until auto start should have taken place, and then
        /// suspends the auto starting.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.NoEffect - Already suspended.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult SuspendAutoTransitionStart(bool stopCurrent)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // stopCurrent is passed through unchanged. This wrapper adds no check of its own
                // on whether anything is running.
                NorreTraResult result = layoutTransitionExecutor.SuspendAutoTransitionStart(stopCurrent);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Resumes layout transitions after they were stopped using the macro "Suspend Auto Start".
        /// </summary>
        /// <param name="startCurrent">If true, wait for current transition to end then resumes. If false, start the next layout transition now.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.NoEffect - Already resumed, or not configurd to automatically start.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult ResumeAutoTransitionStart(bool startCurrent)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // startCurrent is passed through unchanged, and the executor's result, whatever it
                // is, goes back to the caller.
                NorreTraResult result = layoutTransitionExecutor.ResumeAutoTransitionStart(startCurrent);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Start all layout transitions on the layout.
        /// </summary>
        /// <param name="layoutName">The layout to start the transitions on.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult StartTransitions(string layoutName)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                NorreTraResult result = layoutTransitionExecutor.StartTransitions(layoutName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Start a layout transitions.
        /// </summary>
        /// <param name="layoutName">The layout to start the transitions on.</param>
        /// <param name="transitionName">The transition to start.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult StartTransition(string layoutName, string transitionName)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                NorreTraResult result = layoutTransitionExecutor.StartTransition(layoutName, transitionName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        ///  Stop all transitions in the layout.
        /// </summary>
        /// <param name="layoutName">The layout to stop all transitions.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult StopTransitions(string layoutName)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                NorreTraResult result = layoutTransitionExecutor.StopTransitions(layoutName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Stop a transition.
        /// </summary>
        /// <param name="layoutName">The layout to stop the transition in.</param>
        /// <param name="transitionName">The transitio to stop.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult StopTransition(string layoutName, string transitionName)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                NorreTraResult result = layoutTransitionExecutor.StopTransition(layoutName, transitionName);
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }
        #endregion

        public WindowsFormsSynchronizationContext UIThread { get; private set; }

        /// <summary>
        /// Resolves a WindowReference to a position in the layout's window list, either by index or
        /// by caption. Callers then use that position directly on layoutInfo.Windows.
        /// </summary>
        public NorreTraResult GetWindowIndexFromWindowReference(string layout, WindowReference windowRef, ref int windowIndex)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // Reset before any check, so on every error result the ref parameter holds -1 and
                // never a stale index from the caller.
                windowIndex = -1;
                LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layout);
                if (layoutInfo == null)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                // The reference is validated before its Type is read. A reference that fails this
                // check gets ErrorWindowIndexInvalid, the same code as an unknown caption.
                if (!NorreTraUtils.IsWindowReferenceValid(windowRef))
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return NorreTraResult.ErrorWindowIndexInvalid;
                }
                else
                {
                    if (windowRef.Type == WindowReferenceType.WINDOW_INDEX_REFERENCE)
                    {
                        NorreTraResult result = NorreTraResult.Success;
                        // Valid indices run from 0 to Count - 1. With 3 windows, 0, 1 and 2 are
                        // accepted and 3 gives ErrorWindowIndexOutOfRange. With no windows, Count
                        // - 1 is -1 and every index is rejected.
                        if (windowRef.Index > (layoutInfo.Windows.Count - 1))
                        {
                            result = NorreTraResult.ErrorWindowIndexOutOfRange;
                        }
                        else
                        {
                            // The index has just been checked to be below Count, so it fits in an
                            // int.
                            windowIndex = (int)windowRef.Index;
                        }
                        this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                        return result;
                    }

                    // Any reference type other than an index is matched by caption. The first
                    // window whose caption equals it, ignoring case, wins.
                    int i = 0;
                    foreach (WindowInfo wndInfo in layoutInfo.Windows)
                    {
                        if (windowRef.Caption.Equals(wndInfo.Caption, StringComparison.InvariantCultureIgnoreCase))
                        {
                            windowIndex = i;
                            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                            return NorreTraResult.Success;
                        }
                        i++;
                    }
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    // An unmatched caption reports ErrorWindowIndexInvalid rather than
                    // ErrorWindowIndexOutOfRange.
                    return NorreTraResult.ErrorWindowIndexInvalid;
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Sets a window
        /// </summary>
        /// <param name="layout">The layout to set a window in</param>
        /// <param name="windowRef">The window to set.</param>
        /// <param name="changedWindowInfo">The new window information.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorLayoutNameInvalid - The layout name is invalid.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorWindowIndexInvalid - Invalid window reference.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorWindowIndexOutOfRange - window index out of range.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorWindowCaptionAlreadyExists - Window caption already used in the layout.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorSourceNotFound - Source name is invalid.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.WindowCannotUpdateDispositionOfSource - Geometry or proc amps cannot be set for an application source.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult SetWindow(string layout, WindowReference windowRef, WindowInfo changedWindowInfo)
        {
            // Both are filled in before the window is updated, because UpdateWindow replaces the
            // caption that the schedule items still refer to. The old caption has to be known
            // beforehand to rename those items afterwards.
            bool windowCaptionUsedBySchedItem = false;
            string schedToRenameOld = null;

            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layout);
                if (layoutInfo == null)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                int windowIndex = -1;
                // The returned index is used against the layoutInfo fetched above.
                NorreTraResult windowIndexResult = GetWindowIndexFromWindowReference(layout, windowRef, ref windowIndex);
                if (windowIndexResult != NorreTraResult.Success)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return windowIndexResult;
                }

                // Uniqueness is checked only when a non-empty new caption is supplied. Captions
                // compare ignoring case, so renaming a window to "Main" fails if another window is
                // called "MAIN".
                if (changedWindowInfo.HasCaption && !string.IsNullOrEmpty(changedWindowInfo.Caption))
                {
                    foreach (WindowInfo info in layoutInfo.Windows)
                    {
                        // The target window is skipped by reference, so setting a window's own
                        // caption again is allowed, even in a different case.
                        if (!object.ReferenceEquals(info, layoutInfo.Windows[windowIndex]) && changedWindowInfo.Caption.Equals(info.Caption, StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                            return NorreTraResult.ErrorWindowCaptionAlreadyExists;
                        }
                    }
                    schedToRenameOld = layoutInfo.Windows[windowIndex].Caption;
                    // A window without a caption skips the schedule lookup, so no schedule item is
                    // renamed for it.
                    if(!string.IsNullOrEmpty(schedToRenameOld))
                    {
                        windowCaptionUsedBySchedItem = IsWindowCaptionUsedByAnyScheduleItem(schedToRenameOld);
                    }
                }

                if (!string.IsNullOrEmpty(changedWindowInfo.Source))
                {
                    if (!sourceManager.SourceExists(changedWindowInfo.Source))
                    {
                        this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                        return NorreTraResult.ErrorSourceNotFound;
                    }

                    SourceBase source = sourceManager.GetSource(changedWindowInfo.Source);
                    if (source == null)
                    {
                        this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                        return NorreTraResult.InvalidParamters;
                    }
                    // The caller's source name is replaced with the name the source manager holds,
                    // so the window stores that spelling rather than the one passed in.
                    changedWindowInfo.Source = source.CurrentInfo.SourceName;
                }

                // The source checked is the new one if given, otherwise the window's current one.
                // For an application source, geometry, rotation and proc amp changes are refused,
                // while other fields such as caption or source can still be set.
                if ((!string.IsNullOrEmpty(changedWindowInfo.Source) && sourceManager.GetSource(changedWindowInfo.Source) is SourceApplication)
                    || (string.IsNullOrEmpty(changedWindowInfo.Source) && sourceManager.GetSource(layoutInfo.Windows[windowIndex].Source) is SourceApplication))
                {
                    if (changedWindowInfo.HasGeometricCoordinates
                        || changedWindowInfo.HasGeometricRotationCenter
                        || changedWindowInfo.HasGeometricRotationAngle
                        || changedWindowInfo.ProcAmps.HasAnyValue())
                    {
                        // Returned before UpdateWindow, so nothing in the layout changes.
                        return NorreTraResult.WindowCannotUpdateDispositionOfSource;
                    }
                }

                // All checks above return before this point, so a rejected request leaves the
                // window unchanged. Schedule items are renamed only after the window update has
                // not thrown.
                layoutNotifier.UpdateWindow(layout, windowIndex, changedWindowInfo);

                if (windowCaptionUsedBySchedItem)
                {
                    // Uses the caption captured before the update as the old name. This runs only
                    // when a non-empty new caption was given and a schedule item used the old
                    // caption.
                    UpdateWindowCaptionInScheduleItems(schedToRenameOld, changedWindowInfo.Caption);
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Deletes a window computing the windowRef reference.
        /// </summary>
        /// <param name="layout">The layout to set a window in</param>
        /// <param name="windowRef">The window to delete.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorLayoutNameInvalid - The layout name is invalid.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorWindowIndexInvalid - Invalid window reference.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorWindowIndexOutOfRange - window index out of range.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult DeleteWindow(string layout, WindowReference windowRef)
        {
            bool schedulerStoppedForWindowDelete = false;
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layout);
                if (layoutInfo == null)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                int windowIndex = -1;
                NorreTraResult windowIndexResult = GetWindowIndexFromWindowReference(layout, windowRef, ref windowIndex);
                if (windowIndexResult != NorreTraResult.Success)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return windowIndexResult;
                }
                
                // Taken before deletion and passed along with its index, because the list entry is
                // gone once DeleteWindow has run.
                WindowInfo wInfo = layoutInfo.Windows[windowIndex];

                // The scheduler is stopped only if this window has schedule items and the
                // scheduler is running. It is restarted afterwards only if this call stopped it.
                if (wInfo.WindowScheduleItems.Count > 0  && dataBase.Current.IsSchedulerStarted)
                {
                    schedulerExecutor.StopScheduler();
                    schedulerStoppedForWindowDelete = true;
                }                

                layoutNotifier.DeleteWindow(layout, wInfo, windowIndex);
                if (schedulerStoppedForWindowDelete)
                {
                    schedulerExecutor.StartScheduler();
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Gets a window
        /// </summary>
        /// <param name="layout">The layout to get a window from</param>
        /// <param name="windowRef">The window to get.</param>
        /// <param name="windowInfo">Out param, On success, the output of the requested window.</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorLayoutNameInvalid - The layout name is invalid.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorWindowIndexInvalid - Invalid window reference.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorWindowIndexOutOfRange - window index out of range.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult Window(string layout, WindowReference windowRef, out WindowInfo windowInfo)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                // Cleared first, so an error result never hands back a window.
                windowInfo = null;
                LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layout);
                if (layoutInfo == null)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                int windowIndex = -1;
                NorreTraResult windowIndexResult = GetWindowIndexFromWindowReference(layout, windowRef, ref windowIndex);
                if (windowIndexResult != NorreTraResult.Success)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return windowIndexResult;
                }
                // The entry at the resolved index in the layout's window list is handed out.
                windowInfo = layoutInfo.Windows[windowIndex];
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                // The out parameter must be assigned on this path as well, since the assignment
                // inside the try may not have been reached.
                windowInfo = null;
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Gets the window count in a layout
        /// </summary>
        /// <param name="layout">The layout to get a window from</param>
        /// <param name="windowsCount">The output count</param>
        /// <returns><list type="bullet">
        /// <item>
        /// <description>NorreTraResult.Success - Operation successful.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.ErrorLayoutNameInvalid - The layout name is invalid.</description>
        /// </item>
        /// <item>
        /// <description>NorreTraResult.Fail - Operation failed.</description>
        /// </item>
        /// </list></returns>
        public NorreTraResult GetWindowCnt(string layout, out uint windowsCount)
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                windowsCount = 0;
                LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layout);
                if (layoutInfo == null)
                {
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                // A layout with a null window list reports 0 windows and Success.
                if (layoutInfo.Windows != null)
                {
                    windowsCount = (uint)layoutInfo.Windows.Count;
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                // Reset on failure so the out value is defined even when the exception came before
                // the assignment above.
                windowsCount = 0;
                this.Log().Error(String.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
                return NorreTraResult.Fail;
            }
        }
    }
}
