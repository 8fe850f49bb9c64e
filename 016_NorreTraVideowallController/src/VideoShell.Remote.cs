/*
 * Serves the remote commands for layouts, sources, audio tracks, encoders, recordings, RTSP
 * servers, schedules, outputs, input and controller settings. Most public calls log on entry and
 * exit, check their arguments against the layout notifier or a manager, and hand the work to that
 * component, to the wall or to the native board library. They map the outcome to a NorreTraResult
 * and turn exceptions into a logged failure code. Changed source names are queued under a lock for
 * GetSourceChangedList. The schedule calls share GetScheduleList and SaveScheduleList.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.Remoting;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using ServiceStack.Text;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// The INorreTraRemote calls that hand on to the layout notifier, the managers, the
    /// scheduler and the wall: each checks what it is given, calls the part that does the work,
    /// saves to the database folder where that part does not, and answers a result code.
    /// </summary>
    public partial class VideoShell : INorreTraRemote
    {
        #region LAYOUTS
        /// <summary>
        /// The out array is never null. If the notifier returned null, reading Length would throw
        /// and the catch would hand back an empty array.
        /// </summary>
        public NorreTraResult Layout(out string[] layouts)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                layouts = this.layoutNotifier.LayoutNames;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                // No layout: NotFound, as the Layout command answers for /all.
                return layouts.Length == 0 ? NorreTraResult.NotFound : NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                layouts = new string[0];
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// The name is looked up through the layout notifier. A null result becomes LayoutNotFound,
        /// and the out value is null on both failure paths.
        /// </summary>
        public NorreTraResult Layout(out LayoutInfo layoutInfo, string layoutName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return layoutInfo == null ? NorreTraResult.LayoutNotFound : NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                layoutInfo = null;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Layouts(out List<LayoutInfo> allLayoutInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // AllLayouts resolves every name the notifier lists and drops names that no longer
                // resolve. The list can therefore be shorter than LayoutNames.
                allLayoutInfo = AllLayouts().ToList();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                allLayoutInfo = new List<LayoutInfo>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// A new empty layout, saved as "&lt;name&gt;.Layout" by the layout serializer.
        /// </summary>
        public NorreTraResult CreateLayout(string layoutName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Blank names and names rejected by ContainsInvalidCharacters are refused before
                // the duplicate check. An invalid name that also exists therefore reports
                // ErrorLayoutNameInvalid, not AlreadyExist.
                if (string.IsNullOrWhiteSpace(layoutName) || NorreTraUtils.ContainsInvalidCharacters(layoutName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                // The duplicate test goes through GetLayoutInfo, so the notifier's own name
                // comparison decides what counts as the same layout.
                if (this.layoutNotifier.GetLayoutInfo(layoutName) != null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.AlreadyExist;
                }

                // The new layout gets only its name. Its windows, colour and schedule lists stay
                // as the LayoutInfo constructor leaves them until later calls set them.
                LayoutInfo layoutInfo = new LayoutInfo();
                layoutInfo.Name = layoutName;
                this.layoutNotifier.AddLayout(layoutInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult DeleteLayout(string layoutName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Deleting an unknown name answers LayoutNotFound, and nothing on the wall
                // changes.
                if (this.layoutNotifier.GetLayoutInfo(layoutName) == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                // The applied layout's windows leave the wall with it.
                if (layoutName.Equals(this.dataBase.Current.Layout, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The current-layout match ignores case, so deleting "lobby" while "Lobby" is
                    // applied also empties the wall. Transitions are released before the windows
                    // are removed.
                    this.layoutTransitionExecutor.ReleaseTransitions(layoutName);
                    this.videowall.RemoveWindows();
                    // Only the Layout field of the state read back is changed before it is written
                    // again. An empty name here makes later calls such as Focus answer
                    // LayoutNotFound.
                    CurrentState state = GetCurrentState();
                    state.Layout = string.Empty;
                    SetCurrentState(state);
                }
                // The notifier removes the layout only after the wall has let go of it, so the
                // wall never shows a layout the notifier has dropped.
                this.layoutNotifier.DeleteLayout(layoutName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Shows the layout on the wall, makes it the current one and starts its transitions.
        /// </summary>
        public NorreTraResult ApplyLayout(string layoutName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // An unknown layout is rejected before anything is released, so the wall keeps
                // showing what it showed before.
                LayoutInfo layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
                if (layoutInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }

                // The previous layout name is read before the new one becomes active. Its
                // transitions are released even when the same layout is applied again. With no
                // current layout, the release is skipped.
                string previousLayout = this.dataBase.Current.Layout;
                if (!string.IsNullOrEmpty(previousLayout))
                    this.layoutTransitionExecutor.ReleaseTransitions(previousLayout);

                // The wall's windows are created on the UI thread, which owns the native forms.
                this.UIThread.Send(_ => this.layoutVideowallExecutor.ApplyLayout(layoutInfo), null);
                // ActiveLayout is set only after the windows exist on the wall.
                // InitLayoutTransitions then starts the new layout's transitions by name. Its
                // result becomes the call's result, so a transition error is reported even though
                // the layout is already shown.
                this.layoutNotifier.ActiveLayout = layoutInfo.Name;
                NorreTraResult result = this.layoutTransitionExecutor.InitLayoutTransitions(layoutInfo.Name);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult RenameLayout(string oldName, string newName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The checks run in the order existence, validity, collision. A missing old name
                // therefore reports LayoutNotFound even when the new name is also invalid.
                if (this.layoutNotifier.GetLayoutInfo(oldName) == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }
                if (string.IsNullOrWhiteSpace(newName) || NorreTraUtils.ContainsInvalidCharacters(newName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                if (this.layoutNotifier.GetLayoutInfo(newName) != null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.AlreadyExist;
                }

                // The notifier must rename first, because UpdateLayoutNameInScheduleItems looks
                // the layout up under its new name to rewrite that layout's own items. If the two
                // calls were swapped, the lookup would find nothing and only the controller items
                // would be updated.
                this.layoutNotifier.RenameLayout(oldName, newName);
                UpdateLayoutNameInScheduleItems(oldName, newName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Copies a layout file under a new name; an existing target is replaced only with
        /// overWrite.
        /// </summary>
        public NorreTraResult CopyLayout(string oldName, string newName, bool overWrite)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The source layout must exist, and the target name must pass the same validity
                // rules as CreateLayout.
                if (this.layoutNotifier.GetLayoutInfo(oldName) == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }
                if (string.IsNullOrWhiteSpace(newName) || NorreTraUtils.ContainsInvalidCharacters(newName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.ErrorLayoutNameInvalid;
                }
                // If the target exists, overWrite decides what happens: without it the call
                // answers AlreadyExist. With it the target goes through DeleteLayout, which also
                // empties the wall when the target is the applied layout. A failed delete stops
                // the copy and its code is returned.
                if (this.layoutNotifier.GetLayoutInfo(newName) != null)
                {
                    if (!overWrite)
                    {
                        this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                        return NorreTraResult.AlreadyExist;
                    }
                    NorreTraResult deleted = DeleteLayout(newName);
                    if (deleted != NorreTraResult.OK)
                        return deleted;
                }

                // The notifier does the copy itself, and its result code is passed straight back.
                NorreTraResult result = this.layoutNotifier.CopyLayout(oldName, newName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult ClearDatabase_Layouts()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                NorreTraResult result = NorreTraResult.OK;
                // Every layout goes through DeleteLayout, so the applied one is also taken off the
                // wall. A failure does not stop the loop, and the last non-OK code is returned.
                // For example, with layouts A, B and C where only B fails, the call returns B's
                // code.
                foreach (string layoutName in this.layoutNotifier.LayoutNames)
                {
                    NorreTraResult deleted = DeleteLayout(layoutName);
                    if (deleted != NorreTraResult.OK)
                        result = deleted;
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetLayoutColor(string layoutName, Color backgroundColor)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (this.layoutNotifier.GetLayoutInfo(layoutName) == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }
                // Only the layout's existence is checked here. The notifier applies the colour and
                // owns the saving.
                this.layoutNotifier.SetLayoutColor(layoutName, backgroundColor);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// An empty image name removes the background image; any other name must be a file of the
        /// images folder.
        /// </summary>
        public NorreTraResult SetLayoutImage(string layoutName, ImageOverlayInfo imageInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (this.layoutNotifier.GetLayoutInfo(layoutName) == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }
                // A null info is refused before the image check. An info with an empty ImageName
                // passes and is handed to the notifier.
                if (imageInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.ImageOverlayInfoIsNull;
                }
                // A non-empty name has to resolve to an existing file through ImageExists.
                // Otherwise the call answers InvalidFile and the layout keeps its current image.
                if (!string.IsNullOrEmpty(imageInfo.ImageName) && !ImageExists(imageInfo.ImageName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.InvalidFile;
                }
                this.layoutNotifier.SetLayoutImage(layoutName, imageInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        private bool ImageExists(string imageName)
        {
            string imagesLocation;
            this.imagesManager.GetImagesLocation(out imagesLocation);
            // Rooted names are tested exactly as given. Relative names are joined to the folder
            // the images manager reports, so "logo.png" is looked for as imagesLocation/logo.png.
            return File.Exists(Path.IsPathRooted(imageName) ? imageName : Path.Combine(imagesLocation, imageName));
        }
        #endregion

        #region SOURCES
        public NorreTraResult Source(out string[] sources, bool available)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Names come from each source's CurrentInfo, in the order the manager returns the
                // sources.
                IEnumerable<SourceBase> all = this.sourceManager.GetSources();
                // With available set, only sources whose CurrentInfo.Active is true are listed. An
                // inactive source is simply left out, not reported as an error.
                if (available)
                    all = all.Where(s => s.CurrentInfo.Active);
                sources = all.Select(s => s.CurrentInfo.SourceName).ToArray();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                sources = new string[0];
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Sources(out List<SourceInfo> sourcesInfos)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The list holds the CurrentInfo of every source the manager holds, inputs
                // included.
                sourcesInfos = this.sourceManager.GetSources().Select(s => s.CurrentInfo).ToList();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                sourcesInfos = new List<SourceInfo>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Source(string sourceName, out SourceInfo sourceInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // sourceInfo is set to null up front, so the not-found exit also leaves a defined
                // value.
                sourceInfo = null;
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                sourceInfo = this.sourceManager.GetSource(sourceName).CurrentInfo;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                sourceInfo = null;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Applies new settings to a source; the source serializer saves them.
        /// </summary>
        public NorreTraResult SetSource(string sourceName, SourceInfo sourceInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                // SourceNone entries cannot be configured. The new info must be non-null and have
                // the same SourceType as the existing source, so passing VLC settings to an Image
                // source gives InvalidParameter. A type change needs a delete followed by a
                // create.
                SourceBase source = this.sourceManager.GetSource(sourceName);
                if (source is SourceNone || sourceInfo == null || sourceInfo.Type != source.CurrentInfo.Type)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.InvalidParameter;
                }
                // SetSettings applies the settings to the live source, and UpdateSource stores it
                // in the manager. The name queued as changed is read from CurrentInfo after
                // SetSettings.
                source.SetSettings(sourceInfo);
                this.sourceManager.UpdateSource(source);
                AddSourceChanged(source.CurrentInfo.SourceName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// A new source of the given type with default settings; inputs come from the boards and
        /// cannot be created.
        /// </summary>
        public NorreTraResult CreateSource(string sourceName, SourceType type)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Names are limited to MAX_SOURCE_NAME_CHARS, which is MAX_SOURCE_NAME_LENGTH
                // minus one, or 255 characters. A 255-character name passes and a 256-character
                // one gives INPUT_NAME_INVALID.
                if (string.IsNullOrWhiteSpace(sourceName) || sourceName.Length > MAX_SOURCE_NAME_CHARS || NorreTraUtils.ContainsInvalidCharacters(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.INPUT_NAME_INVALID;
                }
                // Existence is tested through the manager, so the manager's name comparison
                // decides what counts as a duplicate.
                if (this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceAlreadyExists;
                }

                SourceInfo info;
                // Each of the six listed types gets its own default info carrying only the name.
                // Any other SourceType value answers NotSupported before anything is stored.
                switch (type)
                {
                    case SourceType.Image: info = new SourceImageInfo(sourceName); break;
                    case SourceType.VLC: info = new SourceVLCInfo(sourceName); break;
                    case SourceType.HTML: info = new SourceHTMLInfo(sourceName); break;
                    case SourceType.IPSource: info = new SourceIPInfo(sourceName); break;
                    case SourceType.Application: info = new SourceApplicationInfo(sourceName); break;
                    case SourceType.None: info = new SourceNoneInfo(sourceName); break;
                    default:
                        this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                        return NorreTraResult.NotSupported;
                }

                // SourceFactory turns the default info into the matching SourceBase subclass and
                // UpdateSource registers it. The name is then queued, so clients that poll
                // GetSourceChangedList see the new source.
                this.sourceManager.UpdateSource(SourceFactory.CreateSource(info));
                AddSourceChanged(sourceName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Deletes a source no layout window, audio track, encoder or schedule item uses. An input
        /// is deleted only when forced, and comes back at the next start.
        /// </summary>
        public NorreTraResult DeleteSource(string sourceName, bool forceInputDelete = false)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                SourceBase source = this.sourceManager.GetSource(sourceName);
                // Inputs need forceInputDelete. Without it they answer NotSupported before any
                // reference check runs.
                if (source is SourceInput && !forceInputDelete)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.NotSupported;
                }

                // A source counts as used when a layout window shows it, an audio track or encoder
                // takes it, or a schedule command names it as a separate word, all ignoring case.
                // The checks short-circuit, so the schedule files are read only when nothing else
                // uses the source. The schedule check goes through UpdateScheduleItems with a
                // change function that returns false, so it saves nothing.
                bool used = AllLayouts().Any(l => l.Windows.Any(w => sourceName.Equals(w.Source, StringComparison.InvariantCultureIgnoreCase)))
                    || this.audioTrackManager.GetAudioTracks().Any(a => sourceName.Equals(a.CurrentInfo.SourceName, StringComparison.InvariantCultureIgnoreCase))
                    || this.encodingManager.GetEncoders().Any(e => sourceName.Equals(e.CurrentInfo.SourceName, StringComparison.InvariantCultureIgnoreCase))
                    || IsSourceNameUsedByAnyScheduleItem(sourceName);
                if (used)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.ReferenceStillExists;
                }

                // Release is called on the source before the manager removes it. The name is then
                // queued, so pollers of GetSourceChangedList also learn about deletions.
                source.Release();
                this.sourceManager.DeleteSource(source);
                AddSourceChanged(sourceName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Deletes every source but the inputs; sources still in use stay.
        /// </summary>
        public NorreTraResult ClearDatabase_Sources()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                NorreTraResult result = NorreTraResult.OK;
                // Inputs are skipped outright, so forceInputDelete is never needed here. Every
                // other source goes through DeleteSource, which keeps sources still referenced and
                // reports ReferenceStillExists for them. The last failing code becomes the result.
                foreach (string name in this.sourceManager.GetSourceNames())
                {
                    if (this.sourceManager.GetSource(name) is SourceInput)
                        continue;
                    NorreTraResult deleted = DeleteSource(name, false);
                    if (deleted != NorreTraResult.OK)
                        result = deleted;
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetSourceClientData(string sourceName, string clientID, string name, string value)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                // Client data is edited on the source's CurrentInfo, and the whole info is then
                // written with Database.SaveSourceInfoToDisk. A null list is replaced by an empty
                // one first.
                SourceInfo info = this.sourceManager.GetSource(sourceName).CurrentInfo;
                if (info.ClientDatas == null)
                    info.ClientDatas = new List<ClientDataProvider>();

                // Entries are keyed by (clientID, name), ignoring case, as for layouts and windows.
                ClientDataProvider clientData = info.ClientDatas.Find(x => x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                // An existing (clientID, name) pair gets its value replaced, and otherwise a new
                // entry is appended. When every write goes through here, a pair therefore appears
                // at most once.
                if (clientData == null)
                    info.ClientDatas.Add(new ClientDataProvider(clientID, name, value));
                else
                    clientData.Value = value;

                Database.SaveSourceInfoToDisk(info);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult GetSourceClientData(string sourceName, string clientID, string name, out string value)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // value starts empty, so each failure exit returns an empty string rather than
                // null.
                value = string.Empty;
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                SourceInfo info = this.sourceManager.GetSource(sourceName).CurrentInfo;
                // A null ClientDatas list means there are no entries and leads to
                // ClientDataNotFound. The match uses the same case-insensitive (clientID, name)
                // key as SetSourceClientData.
                ClientDataProvider clientData = info.ClientDatas == null ? null
                    : info.ClientDatas.Find(x => x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                if (clientData == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.ClientDataNotFound;
                }
                // Quoted, as the layout and window client data are.
                value = "\"" + clientData.Value + "\"";
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                value = string.Empty;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult DeleteSourceClientData(string sourceName, string clientID, string name)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                SourceInfo info = this.sourceManager.GetSource(sourceName).CurrentInfo;
                // The lookup matches SetSourceClientData's key. A missing entry or a null list
                // answers ClientDataNotFound and writes nothing.
                ClientDataProvider clientData = info.ClientDatas == null ? null
                    : info.ClientDatas.Find(x => x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                if (clientData == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.ClientDataNotFound;
                }
                // Only that one entry is removed, and the updated info is saved at once.
                info.ClientDatas.Remove(clientData);
                Database.SaveSourceInfoToDisk(info);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetSourceImageOverlay(string sourceName, ImageOverlayInfo imageInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                // Only existence is checked here. imageInfo is passed on unchecked, and the
                // manager's result is returned.
                NorreTraResult result = this.sourceManager.SetSourceImageOverlay(sourceName, imageInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult AddSourceTextOverlay(string sourceName, TextOverlayInfo textOverlayInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                // The overlay info goes to the manager unchecked, and the manager decides how the
                // text overlay is added. Its result is returned.
                NorreTraResult result = this.sourceManager.AddSourceTextOverlay(sourceName, textOverlayInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult ClearSourceOverlay(string sourceName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                // The source manager clears the overlays; this call only checks that the source
                // exists.
                NorreTraResult result = this.sourceManager.ClearSourceOverlay(sourceName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Names of the sources changed since the last call (by a command or in the wall), each
        /// once; the lists are emptied.
        /// </summary>
        public List<string> GetSourceChangedList()
        {
            // The list lock is held across the whole drain. A concurrent AddSourceChanged waits,
            // so its name lands either in this result or in the next one and is never lost between
            // the copy and the Clear. The locks are taken in the order list, then videowall.
            lock (this.sourceChangedList)
            {
                // Sources whose video stream the wall reported changed (VideoStreamChangedIDList).
                lock (this.videowall)
                {
                    // Stream IDs that the wall reports as changed are mapped to source names
                    // through StreamID. Sources with StreamID 0 are skipped, so a source without a
                    // wall stream never matches.
                    if (this.videowall.VideoStreamChangedIDList != null)
                    {
                        this.sourceChangedList.AddRange(this.sourceManager.GetSources().Where(s => s.StreamID != 0 && this.videowall.VideoStreamChangedIDList.Contains(s.StreamID)).Select(s => s.CurrentInfo.SourceName));
                        // The wall's list is cleared right after it is read, under the videowall
                        // lock, so each stream change is reported once.
                        this.videowall.VideoStreamChangedIDList.Clear();
                    }
                }
                // Duplicates are folded ignoring case, and the first spelling is kept. For
                // example, "Cam1", "cam1", "Clip" gives "Cam1", "Clip".
                List<string> changed = this.sourceChangedList.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
                this.sourceChangedList.Clear();
                return changed;
            }
        }

        private void AddSourceChanged(string sourceName)
        {
            lock (this.sourceChangedList)
            {
                // Duplicates are allowed here, because GetSourceChangedList removes them when it
                // reads the list.
                this.sourceChangedList.Add(sourceName);
            }
        }

        /// <summary>
        /// Renders one frame of a source at the given size into a PNG file (outputLocation) or
        /// into the shared preview memory after its header.
        /// </summary>
        public NorreTraResult CreateImagePreview(string sourceName, int width, int height, string outputLocation, MemoryMappedViewAccessor memoryMappedViewAccessor = null)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The pixel count width*height is capped at MAX_PREVIEW_SIZE, which is 4096*4096 =
                // 16,777,216. For example, 1920x1080 = 2,073,600 passes and 8192x4096 = 33,554,432
                // gives InvalidParameter. Zero or negative sizes are refused first.
                if (width <= 0 || height <= 0 || width * height > MAX_PREVIEW_SIZE)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.InvalidParameter;
                }
                if (!this.sourceManager.SourceExists(sourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }
                SourceBase source = this.sourceManager.GetSource(sourceName);

                // The bitmap is 32-bit ARGB to match the VwPixelFormat_ARGB that GetPreviewFrame
                // requests. The native side writes straight into the locked pixel memory.
                using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    VwStatus status;
                    try
                    {
                        // The locked Stride is passed as the pitch, so every row the native call
                        // writes lands where the bitmap expects it.
                        status = GetPreviewFrame(source.StreamID, width, height, data.Stride, data.Scan0);
                    }
                    finally
                    {
                        // UnlockBits runs in finally, so the bitmap is unlocked even if the native
                        // call throws. The Save calls below need the bitmap unlocked.
                        bitmap.UnlockBits(data);
                    }
                    // A failing native status answers OperationFailed before any file or shared
                    // memory is written.
                    if (status != VwStatus.VwStatus_OK)
                    {
                        this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                        return NorreTraResult.OperationFailed;
                    }

                    // Both outputs can be produced in one call: a PNG file when outputLocation is
                    // set, and the shared memory when an accessor is given. With neither, the
                    // frame is rendered and then discarded.
                    if (!string.IsNullOrEmpty(outputLocation))
                        bitmap.Save(outputLocation, ImageFormat.Png);

                    if (memoryMappedViewAccessor != null)
                    {
                        // The PNG bytes start right after a gap the size of ImageDataHeader, and
                        // the header region itself is not written here. If the view is too small
                        // for the header plus the PNG, WriteArray throws and the call answers
                        // OperationFailed.
                        int headerSize = Marshal.SizeOf(typeof(ImageDataHeader));
                        using (MemoryStream png = new MemoryStream())
                        {
                            bitmap.Save(png, ImageFormat.Png);
                            byte[] bytes = png.ToArray();
                            memoryMappedViewAccessor.WriteArray(headerSize, bytes, 0, bytes.Length);
                        }
                    }
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Creates a native preview that matches the caller's buffer, points it at the stream, and
        /// copies one frame into destination. The preview is destroyed whenever its creation
        /// succeeded.
        /// </summary>
        private static VwStatus GetPreviewFrame(uint streamID, int width, int height, int stride, IntPtr destination)
        {
            // The format mirrors the locked bitmap: its width, height and stride, in ARGB. For
            // example, 640x360 ARGB has a pitch of 640*4 = 2560 bytes per row.
            VwImageBufFmt format = new VwImageBufFmt();
            format.uiWidth = (uint)width;
            format.uiHeight = (uint)height;
            format.uiPitchBytes = (uint)stride;
            format.ePixelFormat = VwPixelFormat.VwPixelFormat_ARGB;
            uint previewID = 0;
            // If creation fails, there is no preview to destroy, so the status is returned before
            // the try.
            VwStatus status = VwLib.VwPreview_Create(ref previewID, ref format);
            if (status != VwStatus.VwStatus_OK)
                return status;
            try
            {
                // GetFrame runs only after SetSource succeeds. The first failing status is the one
                // returned.
                status = VwLib.VwPreview_SetSource(previewID, streamID);
                if (status == VwStatus.VwStatus_OK)
                    status = VwLib.VwPreview_GetFrame(previewID, destination, VwPreviewGetFrameFlag.VwPreviewGetFrameFlag_NONE);
            }
            finally
            {
                // Destroy's own status is not read, so it cannot replace the status of the frame
                // copy.
                VwLib.VwPreview_Destroy(previewID);
            }
            return status;
        }
        #endregion

        #region AUDIO TRACKS
        public NorreTraResult SetAudioTrack(AudioTrackInfo audioTrackInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // A track needs a non-blank name. A null info or a blank name answers
                // InvalidParameter.
                if (audioTrackInfo == null || string.IsNullOrWhiteSpace(audioTrackInfo.AudioTrackName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.InvalidParameter;
                }
                // An empty SourceName is allowed and skips the source check. A named source must
                // exist in the source manager.
                if (!string.IsNullOrEmpty(audioTrackInfo.SourceName) && !this.sourceManager.SourceExists(audioTrackInfo.SourceName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.SourceNotFound;
                }

                NorreTraResult result;
                // An existing track name means an update through SetAudioTrack, and a new name
                // means a create. A null from CreateAudioTrack is mapped to OperationFailed.
                if (this.audioTrackManager.AudioTrackExists(audioTrackInfo.AudioTrackName))
                {
                    result = this.audioTrackManager.SetAudioTrack(audioTrackInfo);
                }
                else
                {
                    result = this.audioTrackManager.CreateAudioTrack(audioTrackInfo) == null ? NorreTraResult.OperationFailed : NorreTraResult.OK;
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Plays the audio track behind every layout and keeps its name in the current state; an
        /// empty name stops the one playing.
        /// </summary>
        public NorreTraResult SetBackgroundAudio(string audioTrackName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                AudioTrackHandler newTrack = null;
                // The new track is resolved before anything stops. An unknown name answers
                // NotFound and leaves the current background audio playing.
                if (!string.IsNullOrEmpty(audioTrackName))
                {
                    newTrack = this.audioTrackManager.GetAudioTrack(audioTrackName);
                    if (newTrack == null)
                    {
                        this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                        return NorreTraResult.NotFound;
                    }
                }

                CurrentState state = GetCurrentState();
                // The old track is found by the name kept in the current state. If that track no
                // longer exists, the stop is skipped.
                if (!string.IsNullOrEmpty(state.BackgroundAudioTrackName))
                {
                    AudioTrackHandler oldTrack = this.audioTrackManager.GetAudioTrack(state.BackgroundAudioTrackName);
                    if (oldTrack != null)
                        oldTrack.Stop();
                }
                // Asking for the track that is already playing stops it and then plays it again.
                if (newTrack != null)
                    newTrack.Play();

                // The stored name comes from the track's CurrentInfo rather than from the
                // argument, so it keeps the track's own spelling. An empty request stores null.
                state.BackgroundAudioTrackName = newTrack == null ? null : newTrack.CurrentInfo.AudioTrackName;
                SetCurrentState(state);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult AudioTracks(out string[] audioTracks)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The names come as the audio track manager returns them.
                audioTracks = this.audioTrackManager.GetAudioTrackNames();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                audioTracks = new string[0];
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult AudioTrack(string audioTrackName, out AudioTrackInfo audioTrackInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                AudioTrackHandler handler = this.audioTrackManager.GetAudioTrack(audioTrackName);
                audioTrackInfo = handler == null ? null : handler.CurrentInfo;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                // A missing track gives NotFound with a null info.
                return handler == null ? NorreTraResult.NotFound : NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                audioTrackInfo = null;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region ENCODERS
        public NorreTraResult CreateEncoder(string encoderName, string SourceName, NorreTra.Common.Rectangle desktopRegion)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoder carries both the source name and the region as given, and RegionType
                // tells the manager which to use. Any non-null SourceName, even an empty one,
                // selects Input, and null selects Desktop.
                EncoderInfo encoderInfo = new EncoderInfo(encoderName);
                encoderInfo.SourceName = SourceName;
                encoderInfo.Region = desktopRegion;
                // CreateEncoder gives a source (/S:) or a desktop region (/D:).
                encoderInfo.RegionType = SourceName != null ? EncodingRegionType.Input : EncodingRegionType.Desktop;
                // Name validity and duplicates are left to the encoding manager, and its result is
                // returned unchanged.
                NorreTraResult result = this.encodingManager.CreateEncoder(encoderInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Encoder(out string[] encoderNames)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The array comes straight from the encoding manager.
                encoderNames = this.encodingManager.GetEncoderNames();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                encoderNames = new string[0];
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Encoder(out List<EncoderInfo> encoderInfos)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Each element is the CurrentInfo of an encoder handler from the manager.
                encoderInfos = this.encodingManager.GetEncoders().Select(e => e.CurrentInfo).ToList();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                encoderInfos = new List<EncoderInfo>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Encoder(string encoderName, out EncoderInfo encoderInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                EncoderHandler handler = this.encodingManager.GetEncoder(encoderName);
                encoderInfo = handler == null ? null : handler.CurrentInfo;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                // A missing encoder answers EncoderNotFound, while audio tracks, recordings and
                // RTSP servers answer NotFound for the same case.
                return handler == null ? NorreTraResult.EncoderNotFound : NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                encoderInfo = null;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetEncoder(EncoderInfo encoderInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The info goes to the encoding manager unchecked, and the manager decides which
                // encoder it names and how it is saved.
                NorreTraResult result = this.encodingManager.SetEncoder(encoderInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult DeleteEncoder(string encoderName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager performs the delete and decides what happens to recordings
                // or servers built on the encoder.
                NorreTraResult result = this.encodingManager.DeleteEncoder(encoderName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult RenameEncoder(string oldName, string newName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager checks and applies both names, and its result is returned.
                NorreTraResult result = this.encodingManager.RenameEncoder(oldName, newName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Removes the RTSP servers, the recordings and the encoders, in that order, since each
        /// rests on the next.
        /// </summary>
        public NorreTraResult ClearDatabase_Encoders()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                NorreTraResult result = NorreTraResult.OK;
                // Each RTSP server is deleted one by one, and then recordings and encoders are
                // cleared in bulk. A failure at one stage does not stop the later ones, and the
                // last non-OK code is returned.
                foreach (string name in this.encodingManager.GetRTSPServerNames())
                {
                    NorreTraResult deleted = this.encodingManager.DeleteRTSPServer(name);
                    if (deleted != NorreTraResult.OK)
                        result = deleted;
                }
                NorreTraResult cleared = this.encodingManager.ClearRecordings();
                if (cleared != NorreTraResult.OK)
                    result = cleared;
                cleared = this.encodingManager.ClearEncoders();
                if (cleared != NorreTraResult.OK)
                    result = cleared;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region RECORDINGS
        public NorreTraResult CreateRecording(RecordingInfo recordingInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager checks and stores the recording info, and its result is
                // returned unchanged.
                NorreTraResult result = this.encodingManager.CreateRecording(recordingInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Recording(out string[] recordingNames)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The array comes straight from the encoding manager.
                recordingNames = this.encodingManager.GetRecordingNames();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                recordingNames = new string[0];
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Recording(out List<RecordingInfo> recordingInfos)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Each element is the CurrentInfo of a recording handler from the manager.
                recordingInfos = this.encodingManager.GetRecordings().Select(r => r.CurrentInfo).ToList();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                recordingInfos = new List<RecordingInfo>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult Recording(string recordingName, out RecordingInfo recordingInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                RecordingHandler handler = this.encodingManager.GetRecording(recordingName);
                recordingInfo = handler == null ? null : handler.CurrentInfo;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                // A missing recording gives NotFound with a null info.
                return handler == null ? NorreTraResult.NotFound : NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                recordingInfo = null;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetRecording(RecordingInfo recordingInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager applies the new recording settings.
                NorreTraResult result = this.encodingManager.SetRecording(recordingInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult DeleteRecording(string recordingName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager removes the recording and returns its own result.
                NorreTraResult result = this.encodingManager.DeleteRecording(recordingName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult RenameRecording(string oldName, string newName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager applies the rename; nothing else here refers to recording
                // names.
                NorreTraResult result = this.encodingManager.RenameRecording(oldName, newName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult StartRecording(string recordingName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Starting is left entirely to the encoding manager, including how it reacts to an
                // unknown name.
                NorreTraResult result = this.encodingManager.StartRecording(recordingName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult StopRecording(string recordingName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Stopping is left entirely to the encoding manager, including how it reacts to an
                // unknown name.
                NorreTraResult result = this.encodingManager.StopRecording(recordingName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region RTSP SERVERS
        public NorreTraResult CreateRTSPServer(RTSPServerInfo rtspServerInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The RTSP server info goes to the encoding manager, which owns validation and
                // saving.
                NorreTraResult result = this.encodingManager.CreateRTSPServer(rtspServerInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult RTSPServer(out string[] rtspServerNames)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The array comes straight from the encoding manager.
                rtspServerNames = this.encodingManager.GetRTSPServerNames();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                rtspServerNames = new string[0];
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult RTSPServer(out List<RTSPServerInfo> rtspServerInfos)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Each element is the CurrentInfo of an RTSP server handler from the manager.
                rtspServerInfos = this.encodingManager.GetRTSPServers().Select(r => r.CurrentInfo).ToList();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                rtspServerInfos = new List<RTSPServerInfo>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult RTSPServer(string rstpServerName, out RTSPServerInfo rtspServerInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                RTSPServerHandler handler = this.encodingManager.GetRTSPServer(rstpServerName);
                rtspServerInfo = handler == null ? null : handler.CurrentInfo;
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                // A missing server gives NotFound with a null info.
                return handler == null ? NorreTraResult.NotFound : NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                rtspServerInfo = null;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult DeleteRTSPServer(string recordingName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The name is handed to the encoding manager's DeleteRTSPServer.
                NorreTraResult result = this.encodingManager.DeleteRTSPServer(recordingName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult RenameRTSPServer(string oldName, string newName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager applies the rename and checks the names.
                NorreTraResult result = this.encodingManager.RenameRTSPServer(oldName, newName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult StartRTSPServer(string rtspServerName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager starts the server and reports the outcome.
                NorreTraResult result = this.encodingManager.StartRTSPServer(rtspServerName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult StopRTSPServer(string rtspServerName)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The encoding manager stops the server and reports the outcome.
                NorreTraResult result = this.encodingManager.StopRTSPServer(rtspServerName);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetRTSPServer(RTSPServerInfo rtspServerInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The new settings go to the encoding manager unchecked.
                NorreTraResult result = this.encodingManager.SetRTSPServer(rtspServerInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region SCHEDULER
        /// <summary>
        /// The schedule list an item belongs to: the controller's (no layout), a layout's (no
        /// window reference) or a window's.
        /// </summary>
        private NorreTraResult GetScheduleList(string layoutName, WindowReference windowRef, out List<BaseScheduleItem> items, out LayoutInfo layoutInfo)
        {
            // Both outs start null, so callers get null items on any failure. layoutInfo stays
            // null for the controller list, and SaveScheduleList uses that to choose where to
            // write.
            items = null;
            layoutInfo = null;
            if (string.IsNullOrEmpty(layoutName))
            {
                // The controller list is read from disk on every call. The list returned is
                // therefore a fresh object, and changes to it last only once saved.
                items = LoadControllerScheduleItems();
                return NorreTraResult.OK;
            }
            layoutInfo = this.layoutNotifier.GetLayoutInfo(layoutName);
            if (layoutInfo == null)
                return NorreTraResult.LayoutNotFound;
            if (windowRef == null)
            {
                // Layout and window lists are created on first use and attached to the layout
                // object. Edits to the returned list change that layout directly and reach disk
                // when the layout is saved.
                if (layoutInfo.LayoutScheduleItems == null)
                    layoutInfo.LayoutScheduleItems = new List<BaseScheduleItem>();
                items = layoutInfo.LayoutScheduleItems;
                return NorreTraResult.OK;
            }
            int windowIndex = -1;
            // The window is found through GetWindowIndexFromWindowReference, and a failure code
            // from it is returned as is.
            NorreTraResult res = GetWindowIndexFromWindowReference(layoutName, windowRef, ref windowIndex);
            if (res != NorreTraResult.OK)
                return res;
            WindowInfo window = layoutInfo.Windows[windowIndex];
            if (window.WindowScheduleItems == null)
                window.WindowScheduleItems = new List<BaseScheduleItem>();
            items = window.WindowScheduleItems;
            return NorreTraResult.OK;
        }

        private void SaveScheduleList(LayoutInfo layoutInfo, List<BaseScheduleItem> items)
        {
            // A null layoutInfo means the controller list, which is written to
            // ControllerSchedule.dat. Otherwise the whole layout, with its window lists, is saved
            // as <name>.Layout in the database folder.
            if (layoutInfo == null)
                SaveControllerScheduleItems(items);
            else
                layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutInfo.Name + ".Layout"));

            // A running scheduler is restarted so that it runs the changed items.
            if (this.dataBase.Current.IsSchedulerStarted)
            {
                // The executor's StopScheduler and StartScheduler are called rather than the
                // public ones, so the saved IsSchedulerStarted flag is not rewritten.
                this.schedulerExecutor.StopScheduler();
                this.schedulerExecutor.StartScheduler();
            }
        }

        /// <summary>
        /// Add and Append put the item last, Insert puts it at scIndex, Modify and Set replace the
        /// item at scIndex, ModifyOrAdd replaces it or, past the end, adds it.
        /// </summary>
        public NorreTraResult SetScheduleItem(BaseScheduleItem scItem, SetScheduleActionType scActionType, int scIndex)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The target list is chosen by the item's own LayoutName and WindowReference, so a
                // single call covers all three schedule levels.
                if (scItem == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.InvalidParameter;
                }
                List<BaseScheduleItem> items;
                LayoutInfo layoutInfo;
                NorreTraResult res = GetScheduleList(scItem.LayoutName, scItem.WindowReference, out items, out layoutInfo);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }

                // A clone of the item is stored, not the caller's object.
                BaseScheduleItem item = (BaseScheduleItem)scItem.Clone();
                switch (scActionType)
                {
                    case SetScheduleActionType.Add:
                    case SetScheduleActionType.Append:
                        items.Add(item);
                        break;
                    case SetScheduleActionType.Insert:
                        // Insert accepts indexes 0 through Count, where Count appends. For
                        // example, with 3 items, index 3 adds at the end and index 4 answers
                        // NotSuccessful.
                        if (scIndex < 0 || scIndex > items.Count)
                            return NorreTraResult.NotSuccessful;
                        items.Insert(scIndex, item);
                        break;
                    case SetScheduleActionType.Modify:
                    case SetScheduleActionType.Set:
                        // Modify and Set need an existing slot, 0 through Count-1. For example,
                        // with 3 items, index 3 answers NotSuccessful.
                        if (scIndex < 0 || scIndex >= items.Count)
                            return NorreTraResult.NotSuccessful;
                        items[scIndex] = item;
                        break;
                    case SetScheduleActionType.ModifyOrAdd:
                        // ModifyOrAdd accepts any index of 0 or more. Below Count it replaces, and
                        // at or past Count it appends. For example, with 2 items, index 7 appends
                        // the item as item 2.
                        if (scIndex < 0)
                            return NorreTraResult.NotSuccessful;
                        if (scIndex < items.Count)
                            items[scIndex] = item;
                        else
                            items.Add(item);
                        break;
                    default:
                        return NorreTraResult.InvalidParameter;
                }

                // The list is saved only after a successful change. The range failures above
                // return NotSuccessful without saving, and this path returns Success rather than
                // OK.
                SaveScheduleList(layoutInfo, items);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.Error;
            }
        }

        public NorreTraResult GetScheduleItems(out List<BaseScheduleItem> scItems, string layoutName, WindowReference windowRef)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                LayoutInfo layoutInfo;
                // The code from GetScheduleList is returned even on failure, with an empty list in
                // place of null, so callers can always iterate.
                NorreTraResult res = GetScheduleList(layoutName, windowRef, out scItems, out layoutInfo);
                if (scItems == null)
                    scItems = new List<BaseScheduleItem>();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return res;
            }
            catch (Exception ex)
            {
                scItems = new List<BaseScheduleItem>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult DeleteScheduleItem(string layoutName, WindowReference windowReference, uint scItemIndex)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                List<BaseScheduleItem> items;
                LayoutInfo layoutInfo;
                NorreTraResult res = GetScheduleList(layoutName, windowReference, out items, out layoutInfo);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }
                // scItemIndex is unsigned, so only the upper bound needs checking. For example,
                // with 2 items, index 2 answers NotFound.
                if (scItemIndex >= items.Count)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.NotFound;
                }
                items.RemoveAt((int)scItemIndex);
                // Saving also restarts a running scheduler, so the removed item stops running at
                // once.
                SaveScheduleList(layoutInfo, items);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult ClearScheduleItems(string layoutName, WindowReference windowReference)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                List<BaseScheduleItem> items;
                LayoutInfo layoutInfo;
                NorreTraResult res = GetScheduleList(layoutName, windowReference, out items, out layoutInfo);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }
                // The emptied list is still saved, so the controller file holds an empty list and
                // a running scheduler restarts with nothing to run.
                items.Clear();
                SaveScheduleList(layoutInfo, items);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.Success;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Starts the scheduler and keeps it started across restarts (current state).
        /// </summary>
        public NorreTraResult StartScheduler()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                NorreTraResult result = this.schedulerExecutor.StartScheduler();
                // The state flag is written only when the executor reports OK, so a failed start
                // leaves the stored flag as it was. SaveScheduleList reads this flag when it
                // decides whether to restart.
                if (result == NorreTraResult.OK)
                {
                    CurrentState state = GetCurrentState();
                    state.IsSchedulerStarted = true;
                    SetCurrentState(state);
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult StopScheduler()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The flag is cleared only on a successful stop, so later schedule edits no longer
                // restart the scheduler.
                NorreTraResult result = this.schedulerExecutor.StopScheduler();
                if (result == NorreTraResult.OK)
                {
                    CurrentState state = GetCurrentState();
                    state.IsSchedulerStarted = false;
                    SetCurrentState(state);
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Follows a layout rename in the schedule items that name the layout.
        /// </summary>
        private void UpdateLayoutNameInScheduleItems(string oldName, string newName)
        {
            // Controller items are matched on LayoutName ignoring case. The file is saved only if
            // at least one item changed.
            List<BaseScheduleItem> controllerItems = LoadControllerScheduleItems();
            bool changed = false;
            foreach (BaseScheduleItem item in controllerItems)
            {
                if (oldName.Equals(item.LayoutName, StringComparison.InvariantCultureIgnoreCase))
                {
                    item.LayoutName = newName;
                    changed = true;
                }
            }
            if (changed)
                SaveControllerScheduleItems(controllerItems);

            // Inside the renamed layout, every item is stamped with the new name whatever it held
            // before. The layout is then saved as <newName>.Layout.
            LayoutInfo layoutInfo = this.layoutNotifier.GetLayoutInfo(newName);
            if (layoutInfo == null)
                return;
            IEnumerable<BaseScheduleItem> layoutItems = (layoutInfo.LayoutScheduleItems ?? new List<BaseScheduleItem>())
                .Concat(layoutInfo.Windows.Where(w => w.WindowScheduleItems != null).SelectMany(w => w.WindowScheduleItems));
            foreach (BaseScheduleItem item in layoutItems)
                item.LayoutName = newName;
            layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, newName + ".Layout"));
        }
        #endregion

        #region OUTPUTS
        /// <summary>
        /// The output layout is saved to the database so that the next start drives the outputs
        /// the same way.
        /// </summary>
        public NorreTraResult SetOutputLayout(uint layoutWidth, uint layoutHeight, int bezelHorizontal, int bezelVertical)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                DesktopInfo desktopInfo;
                // The bezel values are passed by reference to the wall, which also hands back the
                // resulting desktop info.
                NorreTraResult result = this.videowall.SetOutputLayout(layoutWidth, layoutHeight, ref bezelHorizontal, ref bezelVertical, out desktopInfo);
                // Desktop info is saved only on OK with a non-null result, so a failed change
                // keeps the last saved layout. ApplyStartupOutputLayout reads this file at the
                // next start.
                if (result == NorreTraResult.OK && desktopInfo != null)
                    Database.SaveDesktopInfoToDisk(desktopInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult GetOutputLayouts(out List<string> possibleOutputList)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The list of possible output layouts comes from the wall unchanged.
                NorreTraResult result = this.videowall.GetOutputLayouts(out possibleOutputList);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                possibleOutputList = new List<string>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult GetOutputInfo(out DesktopInfo desktopInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The desktop info is read live from the wall; the saved copy on disk is not
                // consulted.
                NorreTraResult result = this.videowall.GetOutputInfo(out desktopInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                desktopInfo = null;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult GetMonitorPosition(int monitorIndex, out System.Drawing.Rectangle rect)
        {
            // rect is set before the try, so it is an empty rectangle whenever the wall call
            // throws or leaves it unchanged.
            rect = new System.Drawing.Rectangle(0, 0, 0, 0);
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                NorreTraResult result = this.videowall.GetMonitorPosition(monitorIndex, ref rect);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult GetModes(out List<string> modeList)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The mode list comes from the wall as it reports it.
                NorreTraResult result = this.videowall.GetModes(out modeList);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                modeList = new List<string>();
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetMode(int modeIndex, bool tenBit, ColorDecimationFormat colorDecimation)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                DesktopInfo desktopInfo;
                // The same save-on-success rule as SetOutputLayout applies, so a mode change also
                // survives a restart.
                NorreTraResult result = this.videowall.SetMode(modeIndex, tenBit, colorDecimation, out desktopInfo);
                if (result == NorreTraResult.OK && desktopInfo != null)
                    Database.SaveDesktopInfoToDisk(desktopInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult ForceMode(VideoParams videoParams)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                DesktopInfo desktopInfo;
                // Forced video parameters are saved the same way as SetMode, but only when the
                // wall reports OK.
                NorreTraResult result = this.videowall.ForceMode(videoParams, out desktopInfo);
                if (result == NorreTraResult.OK && desktopInfo != null)
                    Database.SaveDesktopInfoToDisk(desktopInfo);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult ShowRates(bool show)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The wall handles the on-screen rate display directly, and nothing is saved.
                NorreTraResult result = this.videowall.ShowRates(show);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// The date and time overlays are drawn again so that they pick up a new time zone or
        /// clock.
        /// </summary>
        public NorreTraResult ResetDateTimeCache()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Both ClearCachedData calls drop the cached culture and time zone data. Later
                // date and time formatting and conversions in this process then read the system
                // settings again.
                System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
                TimeZoneInfo.ClearCachedData();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region MOUSE, KEYBOARD AND FOCUS
        /// <summary>
        /// Moves the pointer to a wall position and presses or releases the buttons, as the
        /// desktop's input injection does; only Windows has one.
        /// </summary>
        public NorreTraResult SetMouse(int xCoordinate, int yCoordinate, MouseKeyState leftMouseButtonState, MouseKeyState rightMouseButtonState, int wheelTick)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Cursor.Position is set on the UI thread.
                this.UIThread.Send(_ =>
                {
                    // Wall coordinates are shifted by DesktopOffset into desktop coordinates. For
                    // example, (100, 50) with an offset of (1920, 0) becomes (2020, 50).
                    System.Windows.Forms.Cursor.Position = new System.Drawing.Point(xCoordinate + this.videowall.DesktopOffset.X, yCoordinate + this.videowall.DesktopOffset.Y);
                }, null);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Brings the application shown in the referenced window of the current layout to the
        /// front.
        /// </summary>
        public NorreTraResult Focus(WindowReference windowRef)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The window is looked up in the layout the database holds as current. With no
                // current layout, the call answers LayoutNotFound.
                string layoutName = this.dataBase.Current.Layout;
                if (string.IsNullOrEmpty(layoutName))
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.LayoutNotFound;
                }
                int windowIndex = -1;
                NorreTraResult res = GetWindowIndexFromWindowReference(layoutName, windowRef, ref windowIndex);
                if (res != NorreTraResult.OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return res;
                }
                // The layout's window index is used as the wall's window index. Only windows whose
                // source is a SourceApplication can be focused, and all others answer
                // NotSupported.
                IVideoShellWindow window = this.videowall.GetVideoShellWindow(windowIndex);
                VideoShellWindowBase shellWindow = window as VideoShellWindowBase;
                SourceApplication application = shellWindow == null ? null : shellWindow.Source as SourceApplication;
                if (application == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.NotSupported;
                }
                // A false from Focus becomes NotSuccessful, so a caller can tell a failed focus
                // from an unsupported window.
                bool focused = application.Focus(window);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return focused ? NorreTraResult.OK : NorreTraResult.NotSuccessful;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Sends a key press or release to the focused application; only Windows has input
        /// injection.
        /// </summary>
        public NorreTraResult SendKeyboardInput(ushort keyCode, MouseKeyState state)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The platform is checked before any Win32API call, so a non-Windows host answers
                // NotSupported instead of failing inside a P/Invoke.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.NotSupported;
                }
                // Up sends the key-up flag, and any other state sends a key press. keybd_event
                // takes a byte virtual-key code, so only the low byte of keyCode is sent.
                uint flags = (uint)(state == MouseKeyState.Up ? Win32API.Keybd_eventFlag.KeyUp : Win32API.Keybd_eventFlag.KeyEvent);
                Win32API.keybd_event((byte)keyCode, 0, flags, 0);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion

        #region CONTROLLER
        /// <summary>
        /// Keeps the auto-start settings in AutoStart.txt of the NorreTra folder, which the telnet
        /// daemon reads at its start (line 1 show IP ON/OFF, line 2 the start arguments, line 3 wait
        /// for the network ON/OFF) and then runs start; disabling removes the file.
        /// </summary>
        public NorreTraResult SetAutoStart(bool autoStartState, bool showIPOnStart, bool waitOnValidNetwork, string autoStartArguements)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // The file lives in the NorreTra folder for the current platform. Disabling
                // deletes it, and File.Delete does not throw for a missing file, so repeated
                // disables still answer OK.
                string autoStartFile = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform), "AutoStart.txt");
                // Enabling rewrites all three lines, and a null argument string becomes an empty
                // second line. For example, (true, true, false, "/x") writes ON, /x, OFF.
                if (!autoStartState)
                    File.Delete(autoStartFile);
                else
                    File.WriteAllLines(autoStartFile, new[] { showIPOnStart ? "ON" : "OFF", autoStartArguements ?? string.Empty, waitOnValidNetwork ? "ON" : "OFF" });
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult SetControllerClientData(string clientID, string name, string value)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                NorreTraResult result = Database.SetControllerClientData(clientID, name, value);
                // The client data is written to disk only when Database answers Success, not OK.
                if (result == NorreTraResult.Success)
                    Database.SaveControllerDataClientInfoToDisk();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult GetControllerClientData(string clientID, string name, out string value)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Database answers directly, and nothing is written.
                NorreTraResult result = Database.GetControllerClientData(clientID, name, out value);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                value = string.Empty;
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        public NorreTraResult DeleteControllerClientData(string clientID, string name)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // As with setting, only a Success from Database triggers the save of the
                // controller client data.
                NorreTraResult result = Database.DeleteControllerClientData(clientID, name);
                if (result == NorreTraResult.Success)
                    Database.SaveControllerDataClientInfoToDisk();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return result;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// The boards of the wall, each with its serial number and product name.
        /// </summary>
        public NorreTraResult GetDeviceInfoList(out List<DeviceInfo> deviceInfoList)
        {
            // The list is created before the try. A failure part-way returns the boards gathered
            // so far together with OperationFailed.
            deviceInfoList = new List<DeviceInfo>();
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                uint count = 0;
                // A failed board count fails the whole call. A board whose ID or info cannot be
                // read is skipped and does not fail it.
                VwStatus status = VwLib.VwBoard_GetCount(ref count);
                if (status != VwStatus.VwStatus_OK)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.OperationFailed;
                }
                for (uint i = 0; i < count; i++)
                {
                    uint boardID = 0;
                    if (VwLib.VwBoard_GetID(i, ref boardID) != VwStatus.VwStatus_OK)
                        continue;
                    VwLib.VwBoardInfo boardInfo = new VwLib.VwBoardInfo();
                    if (VwLib.VwBoard_GetInfo(boardID, ref boardInfo) != VwStatus.VwStatus_OK)
                        continue;
                    DeviceInfo deviceInfo = new DeviceInfo();
                    // Serial and product names drop every NUL from the whole char array. The
                    // firmware field goes through ConvertCharArrayToString instead.
                    deviceInfo.SerialNumber = new string(boardInfo.szSerialNumber).Replace("\0", string.Empty);
                    deviceInfo.ProductName = new string(boardInfo.szProductName).Replace("\0", string.Empty);
                    deviceInfo.Firmware = NorreTraUtils.ConvertCharArrayToString(boardInfo.szFirmwareVersion);
                    // The temperature is set only when the read succeeds. Otherwise
                    // BoardTemperature keeps the DeviceInfo default.
                    float temperature = 0;
                    if (VwLib.VwBoard_GetTemperature(boardID, ref temperature) == VwStatus.VwStatus_OK)
                        deviceInfo.BoardTemperature = temperature;
                    // The board's network adapter holds its addresses.
                    uint adapterID = GetBoardNetAdapter(boardID);
                    VwLib.VwNetAdapterIpConfig ipConfig = new VwLib.VwNetAdapterIpConfig();
                    ipConfig.Init();
                    uint dhcp = 0;
                    // Network fields are filled only when an adapter parented to the board exists
                    // (a non-zero ID) and its IP config reads OK. The MAC address also needs a
                    // successful net-config read.
                    if (adapterID != 0 && VwLib.VwNetAdapter_GetIpConfig(adapterID, ref ipConfig, ref dhcp) == VwStatus.VwStatus_OK)
                    {
                        VwLib.VwNetAdapterNetConfig netConfig = new VwLib.VwNetAdapterNetConfig();
                        if (VwLib.VwNetAdapter_GetNetConfig(adapterID, ref netConfig) == VwStatus.VwStatus_OK)
                            deviceInfo.networkInfo.MacAddress = NorreTraUtils.ConvertCharArrayToString(netConfig.MacAddress);
                        // A non-zero dhcp value from the native call means DHCP is on.
                        deviceInfo.networkInfo.DHCP = dhcp != 0;
                        deviceInfo.networkInfo.IPv4Address = NorreTraUtils.ConvertCharArrayToString(ipConfig.szIpv4Address);
                        deviceInfo.networkInfo.IPv4NetMask = NorreTraUtils.ConvertCharArrayToString(ipConfig.szIpv4NetMask);
                        deviceInfo.networkInfo.IPv4Gateway = NorreTraUtils.ConvertCharArrayToString(ipConfig.szIpv4Gateway);
                        deviceInfo.networkInfo.IPv6Address = NorreTraUtils.ConvertCharArrayToString(ipConfig.szIpv6Address);
                        deviceInfo.networkInfo.IPv6NetMask = NorreTraUtils.ConvertCharArrayToString(ipConfig.szIpv6NetMask);
                        deviceInfo.networkInfo.IPv6Gateway = NorreTraUtils.ConvertCharArrayToString(ipConfig.szIpv6Gateway);
                    }
                    // A board is listed even when its network data could not be read, with those
                    // fields left at their defaults.
                    deviceInfoList.Add(deviceInfo);
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// Sets the addresses (or DHCP) of the network adapter of the board with that serial
        /// number.
        /// </summary>
        public NorreTraResult SetIPDeviceInfo(string serialNumber, DeviceInfo.NetworkInfo networkInfo)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // Boards are searched by serial number, ignoring case, and the loop ends at the
                // first matching board that has a network adapter. If counting fails, count stays
                // 0 and the call answers NotFound.
                uint count = 0, boardID = 0, adapterID = 0;
                VwLib.VwBoard_GetCount(ref count);
                for (uint i = 0; i < count && adapterID == 0; i++)
                {
                    VwLib.VwBoardInfo boardInfo = new VwLib.VwBoardInfo();
                    if (VwLib.VwBoard_GetID(i, ref boardID) == VwStatus.VwStatus_OK && VwLib.VwBoard_GetInfo(boardID, ref boardInfo) == VwStatus.VwStatus_OK
                        && string.Equals(NorreTraUtils.ConvertCharArrayToString(boardInfo.szSerialNumber), serialNumber, StringComparison.InvariantCultureIgnoreCase))
                        adapterID = GetBoardNetAdapter(boardID);
                }
                // A null networkInfo is also reported as NotFound, after the search.
                if (adapterID == 0 || networkInfo == null)
                {
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.NotFound;
                }
                VwLib.VwNetAdapterIpConfig ipConfig = new VwLib.VwNetAdapterIpConfig();
                ipConfig.Init();
                uint dhcp = 0;
                // The current config is read first, so fields not replaced below keep their values
                // when it is written back. A DHCP request therefore changes no address field.
                VwLib.VwNetAdapter_GetIpConfig(adapterID, ref ipConfig, ref dhcp);
                // IPv4 and IPv6 are handled separately: a null IPv4Address keeps the current IPv4
                // fields, and the same holds for IPv6. A null mask or gateway is written as all
                // NULs.
                if (!networkInfo.DHCP && networkInfo.IPv4Address != null)
                {
                    ipConfig.szIpv4Address = (networkInfo.IPv4Address + new string('\0', 16)).Substring(0, 16).ToCharArray();
                    ipConfig.szIpv4NetMask = ((networkInfo.IPv4NetMask ?? string.Empty) + new string('\0', 16)).Substring(0, 16).ToCharArray();
                    ipConfig.szIpv4Gateway = ((networkInfo.IPv4Gateway ?? string.Empty) + new string('\0', 16)).Substring(0, 16).ToCharArray();
                }
                if (!networkInfo.DHCP && networkInfo.IPv6Address != null)
                {
                    // IPv6 strings are padded and cut the same way to exactly 46 characters.
                    // "fe80::1" becomes its 7 characters followed by 39 NULs.
                    ipConfig.szIpv6Address = (networkInfo.IPv6Address + new string('\0', 46)).Substring(0, 46).ToCharArray();
                    ipConfig.szIpv6NetMask = ((networkInfo.IPv6NetMask ?? string.Empty) + new string('\0', 46)).Substring(0, 46).ToCharArray();
                    ipConfig.szIpv6Gateway = ((networkInfo.IPv6Gateway ?? string.Empty) + new string('\0', 46)).Substring(0, 46).ToCharArray();
                }
                VwStatus status = VwLib.VwNetAdapter_SetIpConfig(adapterID, ref ipConfig, networkInfo.DHCP ? 1u : 0u);
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                // Any failing native status is reported as InvalidParameter.
                return status == VwStatus.VwStatus_OK ? NorreTraResult.OK : NorreTraResult.InvalidParameter;
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }

        /// <summary>
        /// The network adapter whose parent is the board, or 0.
        /// </summary>
        private static uint GetBoardNetAdapter(uint boardID)
        {
            // Scans every adapter for the first one whose parent device is the board. 0 means none
            // was found, and both callers test for it. If counting fails, count stays 0 and
            // nothing is scanned.
            uint count = 0;
            VwLib.VwNetAdapter_GetCount(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint adapterID = 0, parentID = 0;
                if (VwLib.VwNetAdapter_GetID(i, ref adapterID) == VwStatus.VwStatus_OK
                    && VwLib.VwNetAdapter_GetParentDevice(adapterID, ref parentID) == VwStatus.VwStatus_OK && parentID == boardID)
                    return adapterID;
            }
            return 0;
        }

        /// <summary>
        /// The folders and files of a folder, folders first, each ending with a separator when it
        /// is a folder.
        /// </summary>
        public NorreTraResult Dir(string path, out string[] content)
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                // A null, empty or missing path answers InvalidPath with an empty array.
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    content = new string[0];
                    this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                    return NorreTraResult.InvalidPath;
                }
                DirectoryInfo directory = new DirectoryInfo(path);
                // Folder names get Path.DirectorySeparatorChar appended. For example, folder
                // "logs" and file "a.txt" list as "logs/" then "a.txt" on Linux. Within each group
                // the order is what DirectoryInfo returns.
                content = directory.GetDirectories().Select(d => d.Name + Path.DirectorySeparatorChar)
                    .Concat(directory.GetFiles().Select(f => f.Name)).ToArray();
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
                return NorreTraResult.OK;
            }
            catch (Exception ex)
            {
                content = new string[0];
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
                return NorreTraResult.OperationFailed;
            }
        }
        #endregion
    }
}
