using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.Remoting;
using NorreTra.VideowallController.Layouts;
using ServiceStack.Text;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// The fields of the shell and the start-up helpers the other parts call.
    /// </summary>
    public partial class VideoShell : INorreTraRemote
    {
        /// <summary>
        /// Bytes of a source name in the preview header shared with the window manager.
        /// </summary>
        private const int MAX_SOURCE_NAME_LENGTH = 256;

        /// <summary>
        /// Largest preview, in pixels, the shell renders.
        /// </summary>
        private const int MAX_PREVIEW_SIZE = 4096 * 4096;

        /// <summary>
        /// Longest source name CreateSource accepts, as the preview header holds it.
        /// </summary>
        private const int MAX_SOURCE_NAME_CHARS = MAX_SOURCE_NAME_LENGTH - 1;

        /// <summary>
        /// File of the controller-level schedule items in the database folder.
        /// </summary>
        private const string ControllerScheduleFileName = "ControllerSchedule.dat";

        private static VideoShell instance;

        private Database dataBase;
        private VideoWallStartOptions startOptions = new VideoWallStartOptions();
        private IVideoWallAPILib videowall;
        private bool OPXPresent;

        private LayoutNotifier layoutNotifier;
        private LayoutSerializer layoutSerializer;
        private LayoutVideoWallExecutor layoutVideowallExecutor;
        private LayoutTransitionExecutor layoutTransitionExecutor;
        private SchedulerExecutor schedulerExecutor;

        private SourceManager sourceManager;
        private SourceSerializer sourceSerializer;
        private AudioTrackManager audioTrackManager;
        private AudioTrackSerializer audioTrackSerializer;
        private EncodingManager encodingManager;
        private EncoderSerializer encoderSerializer;
        private RecordingSerializer recordingSerializer;
        private RTSPServerSerializer rtspServerSerializer;
        private ImagesManager imagesManager;

        private IdentificationWindowHandler identificationWindowHandler;

        private EventWaitHandle handleGetImagePreviewFromWndMgrEvent;
        private EventWaitHandle handleOnImagePreviewReadyEvent;
        private EventWaitHandle handleCleanupPreviews;
        private Mutex memoryMapFileHeaderMutex;
        private Thread imagePreviewThread;

        /// <summary>
        /// Names of the sources whose state changed since the last GetSourceChangedList.
        /// </summary>
        private readonly List<string> sourceChangedList = new List<string>();

        /// <summary>
        /// Creates the source objects: one per physical input of the wall (keeping a saved
        /// input's settings), then every other source saved in the database.
        /// </summary>
        private void InitializeSources()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                SourceInfo[] savedSources = Database.GetSourcesFromDisk() ?? new SourceInfo[0];

                for (uint i = 0; i < videowall.AvInCount; i++)
                {
                    SourceInfo inputInfo = videowall.GetSourceInfo(i);
                    if (inputInfo == null)
                        continue;
                    SourceInfo saved = savedSources.FirstOrDefault(s => s is SourceInputInfo && ((SourceInputInfo)s).Index == ((SourceInputInfo)inputInfo).Index);
                    if (saved != null)
                        inputInfo.Update(saved);
                    SourceBase input = SourceFactory.CreateSource(inputInfo);
                    input.StreamID = videowall.GetPhysicalSourceStreamID((int)i);
                    sourceManager.UpdateSource(input);
                }

                foreach (SourceInfo info in savedSources)
                {
                    if (info is SourceInputInfo || info.Type == SourceType.Undefined || sourceManager.SourceExists(info.SourceName))
                        continue;
                    sourceManager.UpdateSource(SourceFactory.CreateSource(info));
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
            }
        }

        /// <summary>
        /// Drives the outputs as the saved output layout says, when one was saved.
        /// </summary>
        private void ApplyStartupOutputLayout()
        {
            try
            {
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Entered");
                if (Database.DoesSavedDesktopInfoExist())
                {
                    videowall.ApplyStartupOutputLayout(Database.LoadDesktopInfoFromDisk());
                }
                this.Log().Debug(NorreTraUtils.GetCurrentMethodName() + " - " + "Exited");
            }
            catch (Exception ex)
            {
                this.Log().Error("Application crashed. Call stack : " + ex.StackTrace + ".");
            }
        }

        /// <summary>
        /// True when a schedule item of the controller, a layout or a window names the source in
        /// its command.
        /// </summary>
        private bool IsSourceNameUsedByAnyScheduleItem(string sourceName)
        {
            bool used = false;
            UpdateScheduleItems(item =>
            {
                if (item.Command != null
                    && item.Command.Split(new[] { ' ', '"' }, StringSplitOptions.RemoveEmptyEntries).Any(word => word.Equals(sourceName, StringComparison.InvariantCultureIgnoreCase)))
                    used = true;
                return false;
            });
            return used;
        }

        private IEnumerable<LayoutInfo> AllLayouts()
        {
            return layoutNotifier.LayoutNames.Select(name => layoutNotifier.GetLayoutInfo(name)).Where(l => l != null);
        }

        private List<BaseScheduleItem> LoadControllerScheduleItems()
        {
            string file = Path.Combine(Database.DatabaseLocation, ControllerScheduleFileName);
            if (!File.Exists(file))
                return new List<BaseScheduleItem>();
            return JsonSerializer.DeserializeFromString<List<BaseScheduleItem>>(File.ReadAllText(file)) ?? new List<BaseScheduleItem>();
        }

        private void SaveControllerScheduleItems(List<BaseScheduleItem> items)
        {
            File.WriteAllText(Path.Combine(Database.DatabaseLocation, ControllerScheduleFileName), JsonSerializer.SerializeToString(items), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Controller-level schedule items, as the scheduler runs them.
        /// </summary>
        public NorreTraResult GetScheduleItems(out List<BaseScheduleItem> scItems)
        {
            return GetScheduleItems(out scItems, null, null);
        }
        /// <summary>
        /// Runs the change on the controller's and every layout's and window's schedule items and
        /// saves the lists it changed.
        /// </summary>
        private void UpdateScheduleItems(Func<BaseScheduleItem, bool> change)
        {
            List<BaseScheduleItem> controllerItems = LoadControllerScheduleItems();
            bool changed = false;
            foreach (BaseScheduleItem item in controllerItems)
                changed |= change(item);
            if (changed)
                SaveControllerScheduleItems(controllerItems);

            foreach (LayoutInfo layout in AllLayouts().ToList())
            {
                changed = false;
                IEnumerable<BaseScheduleItem> items = (layout.LayoutScheduleItems ?? new List<BaseScheduleItem>())
                    .Concat(layout.Windows.Where(w => w.WindowScheduleItems != null).SelectMany(w => w.WindowScheduleItems));
                foreach (BaseScheduleItem item in items)
                    changed |= change(item);
                if (changed)
                    layout.SaveToDisk(Path.Combine(Database.DatabaseLocation, layout.Name + ".Layout"));
            }
        }

        /// <summary>
        /// The word (ignoring case) standing alone in a schedule command, quoted or not.
        /// </summary>
        private static string CommandWordPattern(string word)
        {
            return "(?<=^|[\\s\"])" + System.Text.RegularExpressions.Regex.Escape(word) + "(?=$|[\\s\"])";
        }

        private static bool CommandNamesWord(string command, string word)
        {
            return !string.IsNullOrEmpty(command) && !string.IsNullOrEmpty(word)
                && System.Text.RegularExpressions.Regex.IsMatch(command, CommandWordPattern(word), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Replaces the word oldWord (ignoring case, quoted or not) by newWord in a schedule
        /// command; true when it changed.
        /// </summary>
        private static bool ReplaceCommandWord(BaseScheduleItem item, string oldWord, string newWord)
        {
            if (string.IsNullOrEmpty(item.Command) || string.IsNullOrEmpty(oldWord))
                return false;
            string command = System.Text.RegularExpressions.Regex.Replace(item.Command, CommandWordPattern(oldWord), newWord.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (command == item.Command)
                return false;
            item.Command = command;
            return true;
        }

        private void UpdateSourceNameInScheduleItems(string oldName, string newName)
        {
            UpdateScheduleItems(item => ReplaceCommandWord(item, oldName, newName));
        }

        /// <summary>
        /// True when a schedule item refers to a window by this caption, or names it in its command.
        /// </summary>
        private bool IsWindowCaptionUsedByAnyScheduleItem(string caption)
        {
            bool used = false;
            UpdateScheduleItems(item =>
            {
                if (item.WindowReference != null && caption.Equals(item.WindowReference.Caption, StringComparison.InvariantCultureIgnoreCase))
                    used = true;
                if (CommandNamesWord(item.Command, caption))
                    used = true;
                return false;
            });
            return used;
        }

        private void UpdateWindowCaptionInScheduleItems(string oldCaption, string newCaption)
        {
            UpdateScheduleItems(item =>
            {
                bool changed = false;
                if (item.WindowReference != null && oldCaption.Equals(item.WindowReference.Caption, StringComparison.InvariantCultureIgnoreCase))
                {
                    item.WindowReference.Caption = newCaption;
                    changed = true;
                }
                return ReplaceCommandWord(item, oldCaption, newCaption) | changed;
            });
        }
    }
}
