/*
 * Stores the videowall controller's configuration as JSON files in one directory, which is chosen
 * from the OS platform, a pre-QA flag and a database name. Constructing a Database resolves and
 * creates that directory and sets the static DatabaseLocation that the static per-kind helpers
 * read. It then loads every layout into an in-memory list and loads or creates the current state.
 * Each record kind is one file named after the record with a kind-specific extension: the Get
 * methods list files by extension and call the matching Load, which returns null on failure so bad
 * files are skipped. Controller client data is a static list kept behind a lock and persisted only
 * by an explicit save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NorreTra.Common;
using ServiceStack.Text;

namespace NorreTra.VideowallController
{

    /// <summary>
    /// Layouts and the current state are per instance, while audio tracks, encoders, recordings,
    /// RTSP servers, sources, desktop and client data go through static members that depend on a
    /// constructor having set DatabaseLocation.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// Fixed name of the single file holding the whole client data list, kept directly in
        /// DatabaseLocation.
        /// </summary>
        private static readonly string clientDatasFileName = "ControllerClientData.dat";
        /// <summary>
        /// Filled once by InitializeLayouts and then kept in step with the files by
        /// SaveLayoutToDisk, RenameLayout and DeleteLayout, all matching names case-insensitively.
        /// </summary>
        private List<LayoutInfo> layouts;
        /// <summary>
        /// Shared by all instances and null until it is loaded or first set; every read and write
        /// of it in this class happens inside lock(thisLock).
        /// </summary>
        private static List<ClientDataProvider> controllerClientData;
        private static readonly object thisLock = new object();

        /// <summary>
        /// The steps run in order: resolve the location, ensure the directory exists, then load
        /// layouts and state, because GetFiles throws on a missing directory.
        /// </summary>
        public Database(bool preQA, string databaseName)
        {

            // The property is static, so the most recently constructed Database decides where
            // every static helper reads and writes.
            DatabaseLocation = NorreTraUtils.GetDataBaseDirLocation(Environment.OSVersion.Platform, preQA, databaseName);

            try
            {

                //Create the database directory if it doesn't exist
                if (!Directory.Exists(DatabaseLocation))
                {
                    Directory.CreateDirectory(DatabaseLocation);
                    // Access is granted only when the directory is newly created here, not to an
                    // existing one.
                    NorreTraUtils.GrantFolderAccess(DatabaseLocation);
                }

            }
            catch (IOException iox)
            {
                // Only IOException is logged; the rethrow still fails construction, and other
                // exception types pass through without the log line.
                Console.WriteLine("Error : " + NorreTraUtils.GetCurrentMethodName() + iox.Message);
                throw;
            }


            // Layouts and Current.State use Location, while the other kinds use DatabaseLocation,
            // so the two sets of files part ways if Location is later set to another folder.
            Location = DatabaseLocation;
            // The files are written with their types (IncludeTypeInfo); ServiceStack.Text reads nested typed values back only from allowed namespaces.
            JsConfig.AllowRuntimeTypeInTypesWithNamespaces.Add("NorreTra.Common");
            InitializeLayouts();
            InitializeCurrentState();
        }

        public static string DatabaseLocation { get; private set; }

        public string Location { get; set; }

        /// <summary>
        /// If Current.State cannot be read or parsed, InitializeCurrentState falls back to a fresh
        /// CurrentState.
        /// </summary>
        public CurrentState Current { get; set; }

        /// <summary>
        /// Merges a partial update into one window of a named layout: ProcAmps values and Source
        /// are copied only when not null, and size, location and z-order only when their Has flag
        /// is set. For example, a change carrying only Hue = 10 leaves every other property of the
        /// window as it was. GetLayout throws when no layout has the name.
        /// </summary>
        public void UpdateWindowInfo(string layout, WindowInfo changedWindowInfo, int windowIndex)
        {
            var layoutInfo = GetLayout(layout);
            var wnd = layoutInfo.Windows[windowIndex];

            if (changedWindowInfo.ProcAmps.Saturation != null)
            {
                wnd.ProcAmps.Saturation = changedWindowInfo.ProcAmps.Saturation;
            }
            if (changedWindowInfo.ProcAmps.Hue != null)
            {
                wnd.ProcAmps.Hue = changedWindowInfo.ProcAmps.Hue;
            }
            if (changedWindowInfo.ProcAmps.Contrast != null)
            {
                wnd.ProcAmps.Contrast = changedWindowInfo.ProcAmps.Contrast;
            }
            if (changedWindowInfo.ProcAmps.Brightness != null)
            {
                wnd.ProcAmps.Brightness = changedWindowInfo.ProcAmps.Brightness;
            }
            if (changedWindowInfo.Source != null)
            {
                wnd.Source = changedWindowInfo.Source;
            }
            if (changedWindowInfo.HasSize)
            {
                wnd.Size = changedWindowInfo.Size;
            }
            if (changedWindowInfo.HasLocation)
            {
                wnd.Location = changedWindowInfo.Location;
            }
            if (changedWindowInfo.HasZIndex)
            {
                wnd.ZIndex = changedWindowInfo.ZIndex;
            }

            // The in-memory window changes at once, but the file is written on a pool task, so the
            // method returns before the save and its bool result is never observed;
            // SaveLayoutToDisk locks the layout while it writes.
            System.Threading.Tasks.Task.Factory.StartNew(() => SaveLayoutToDisk(layoutInfo));
        }

        /// <summary>
        /// Overwrites Current.State in the database folder; unlike most saves here, write errors
        /// propagate to the caller.
        /// </summary>
        public void SaveCurrentState()
        {

            string txt = JsonSerializer.SerializeToString(Current);
            File.WriteAllText(Path.Combine(Location, "Current.State"), txt, System.Text.Encoding.UTF8);

        }

        /// <summary>
        /// The object is returned even if the write fails, because the bool from
        /// SaveSourceInfoToDisk is ignored.
        /// </summary>
        public SourceImageInfo CreateImageSource(string sourceName)
        {

            var si = new SourceImageInfo(sourceName);
            SaveSourceInfoToDisk(si);
            return si;

        }

        /// <summary>
        /// A missing file yields a default state that is written at once so the file exists next
        /// time; any exception, including one from that first save, leaves a default state in
        /// memory only.
        /// </summary>
        private void InitializeCurrentState()
        {
            try
            {
                string fname = Path.Combine(Location, "Current.State");

                if (File.Exists(fname))
                {
                    string txt = File.ReadAllText(fname);
                    Current = JsonSerializer.DeserializeFromString<CurrentState>(txt);
                }
                else
                {
                    Current = new CurrentState();
                    SaveCurrentState();
                }

            }
            catch
            {
                Current = new CurrentState();
            }
        }

        /// <summary>
        /// Combines a name with a folder and throws ArgumentException unless the full path stays
        /// inside it. For base "/data/db", "../x.enc" resolves to "/data/x.enc" and is rejected,
        /// and a rooted name replaces the base in Path.Combine and is also rejected. The separator
        /// is appended so that a sibling such as "/data/dbother" does not pass the prefix test; an
        /// empty base means the current directory, and the comparison ignores case.
        /// </summary>
        private static string GetPathInside(string baseDir, string fileName)
        {
            string path = Path.Combine(baseDir, fileName);
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The name does not refer to a file in the database folder.", "fileName");
            return path;
        }

        #region audiotrack
        /// <summary>
        /// Lists *.audio files, strips the extension (for example "Lobby.audio" gives "Lobby") and
        /// reloads each by name; files that fail to load are left out.
        /// </summary>
        public static AudioTrackInfo[] GetAudioTracksFromDisk()
        {
            AudioTrackInfo info;
            string name;
            List<AudioTrackInfo> infos;
            FileInfo[] files;

            files = new DirectoryInfo(DatabaseLocation).GetFiles("*.audio");
            infos = new List<AudioTrackInfo>();
            foreach (FileInfo file in files)
            {
                name = file.Name.Remove(file.Name.Length - ".audio".Length, ".audio".Length);
                info = LoadAudioTrackInfoFromDisk(name);
                if (info != null)
                    infos.Add(info);
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Any failure, whether a missing file, bad JSON or a name resolving outside the folder,
        /// returns null instead of throwing.
        /// </summary>
        public static AudioTrackInfo LoadAudioTrackInfoFromDisk(string AudioTrackName)
        {
            string txt;
            AudioTrackInfo info;
            try
            {

                txt = File.ReadAllText(GetPathInside(DatabaseLocation, AudioTrackName + ".audio"));
                info = JsonSerializer.DeserializeFromString<AudioTrackInfo>(txt);

                return info;
            }
            catch
            {
                info = null;
                return info;
            }
        }

        /// <summary>
        /// The file name comes from AudioTrackName, so saving a track of the same name overwrites
        /// its file; any error returns false.
        /// </summary>
        public static bool SaveAudioTrackInfoToDisk(AudioTrackInfo info)
        {
            string txt;

            try
            {
                // IncludeTypeInfo is a process-wide ServiceStack setting that is never reset, so
                // after this line every later serialization in the process also carries type info.
                JsConfig.IncludeTypeInfo = true;
                txt = JsonSerializer.SerializeToString<AudioTrackInfo>(info);
                File.WriteAllText(GetPathInside(DatabaseLocation, info.AudioTrackName + ".audio"), txt, System.Text.Encoding.UTF8);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so this returns true when the track was
        /// never saved; false means the path was rejected or the delete failed.
        /// </summary>
        public static bool RemoveAudioTrackInfoFromDisk(AudioTrackInfo info)
        {

            try
            {
                File.Delete(GetPathInside(DatabaseLocation, info.AudioTrackName + ".audio"));
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region desktop
        /// <summary>
        /// One fixed file holds the desktop layout; serialization and write errors propagate.
        /// </summary>
        public static void SaveDesktopInfoToDisk(DesktopInfo desktopInfo)
        {
            string txt = JsonSerializer.SerializeToString<DesktopInfo>(desktopInfo);
            File.WriteAllText(Path.Combine(DatabaseLocation, "DesktopLayout.Output"), txt, System.Text.Encoding.UTF8);
        }

        public static bool DoesSavedDesktopInfoExist()
        {
            return File.Exists(Path.Combine(DatabaseLocation, "DesktopLayout.Output"));
        }

        /// <summary>
        /// Returns a new DesktopInfo when nothing is saved; a read or parse error in an existing
        /// file propagates.
        /// </summary>
        public static DesktopInfo LoadDesktopInfoFromDisk()
        {
            DesktopInfo info = new DesktopInfo();
            if (DoesSavedDesktopInfoExist())
            {
                string txt = File.ReadAllText(Path.Combine(DatabaseLocation, "DesktopLayout.Output"));
                info = JsonSerializer.DeserializeFromString<DesktopInfo>(txt);
            }
            return info;
        }

        /// <summary>
        /// Reports success by checking that the file is gone after the delete, so an absent file
        /// also gives true.
        /// </summary>
        public bool RemoveDesktopInfoFromDisk()
        {
            try
            {
                string fname = Path.Combine(DatabaseLocation, "DesktopLayout.Output");
                File.Delete(fname);
                return !DoesSavedDesktopInfoExist();
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region encoder
        /// <summary>
        /// Lists *.enc files and loads each by its name without the extension, skipping files whose
        /// load returns null.
        /// </summary>
        public static EncoderInfo[] GetEncodersFromDisk()
        {
            EncoderInfo info;
            string name;
            List<EncoderInfo> infos;
            FileInfo[] files;

            files = new DirectoryInfo(DatabaseLocation).GetFiles("*.enc");
            infos = new List<EncoderInfo>();
            foreach (FileInfo file in files)
            {
                name = file.Name.Remove(file.Name.Length - ".enc".Length, ".enc".Length);
                info = LoadEncoderInfoFromDisk(name);
                if (info != null)
                    infos.Add(info);
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Returns null on any read, parse or path error.
        /// </summary>
        public static EncoderInfo LoadEncoderInfoFromDisk(string encoderName)
        {
            string txt;
            EncoderInfo info;
            try
            {

                txt = File.ReadAllText(GetPathInside(DatabaseLocation, encoderName + ".enc"));
                info = JsonSerializer.DeserializeFromString<EncoderInfo>(txt);

                return info;
            }
            catch
            {
                info = null;
                return info;
            }
        }

        /// <summary>
        /// Writes EncoderName plus ".enc", overwriting an encoder of the same name; returns false
        /// on any error.
        /// </summary>
        public static bool SaveEncoderInfoToDisk(EncoderInfo info)
        {
            string txt;

            try
            {
                JsConfig.IncludeTypeInfo = true;
                txt = JsonSerializer.SerializeToString<EncoderInfo>(info);
                File.WriteAllText(GetPathInside(DatabaseLocation, info.EncoderName + ".enc"), txt, System.Text.Encoding.UTF8);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true also when no such file existed, since File.Delete ignores missing files.
        /// </summary>
        public static bool RemoveEncoderInfoFromDisk(EncoderInfo info)
        {

            try
            {
                File.Delete(GetPathInside(DatabaseLocation, info.EncoderName + ".enc"));
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region recording
        /// <summary>
        /// Lists *.rec files and loads each by its name without the extension, skipping failed
        /// loads.
        /// </summary>
        public static RecordingInfo[] GetRecordingsFromDisk()
        {
            RecordingInfo info;
            string name;
            List<RecordingInfo> infos;
            FileInfo[] files;

            files = new DirectoryInfo(DatabaseLocation).GetFiles("*.rec");
            infos = new List<RecordingInfo>();
            foreach (FileInfo file in files)
            {
                name = file.Name.Remove(file.Name.Length - ".rec".Length, ".rec".Length);
                info = LoadRecordingInfoFromDisk(name);
                if (info != null)
                    infos.Add(info);
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Returns null on any read, parse or path error.
        /// </summary>
        public static RecordingInfo LoadRecordingInfoFromDisk(string recordingName)
        {
            string txt;
            RecordingInfo info;
            try
            {

                txt = File.ReadAllText(GetPathInside(DatabaseLocation, recordingName + ".rec"));
                info = JsonSerializer.DeserializeFromString<RecordingInfo>(txt);

                return info;
            }
            catch
            {
                info = null;
                return info;
            }
        }

        /// <summary>
        /// Writes RecordingName plus ".rec", overwriting an existing file of that name; returns
        /// false on error.
        /// </summary>
        public static bool SaveRecordingInfoToDisk(RecordingInfo info)
        {
            string txt;

            try
            {
                JsConfig.IncludeTypeInfo = true;
                txt = JsonSerializer.SerializeToString<RecordingInfo>(info);
                File.WriteAllText(GetPathInside(DatabaseLocation, info.RecordingName + ".rec"), txt, System.Text.Encoding.UTF8);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true also when the file was already absent.
        /// </summary>
        public static bool RemoveRecordingInfoFromDisk(RecordingInfo info)
        {

            try
            {
                File.Delete(GetPathInside(DatabaseLocation, info.RecordingName + ".rec"));
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region rtspserver
        /// <summary>
        /// Lists *.rtsp files and loads each by its name without the extension, skipping failed
        /// loads.
        /// </summary>
        public static RTSPServerInfo[] GetRTSPServersFromDisk()
        {
            RTSPServerInfo info;
            string name;
            List<RTSPServerInfo> infos;
            FileInfo[] files;

            files = new DirectoryInfo(DatabaseLocation).GetFiles("*.rtsp");
            infos = new List<RTSPServerInfo>();
            foreach (FileInfo file in files)
            {
                name = file.Name.Remove(file.Name.Length - ".rtsp".Length, ".rtsp".Length);
                info = LoadRTSPServerInfoFromDisk(name);
                if (info != null)
                    infos.Add(info);
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Returns null on any read, parse or path error.
        /// </summary>
        public static RTSPServerInfo LoadRTSPServerInfoFromDisk(string rtspServerName)
        {
            string txt;
            RTSPServerInfo info;
            try
            {

                txt = File.ReadAllText(GetPathInside(DatabaseLocation, rtspServerName + ".rtsp"));
                info = JsonSerializer.DeserializeFromString<RTSPServerInfo>(txt);

                return info;
            }
            catch
            {
                info = null;
                return info;
            }
        }

        /// <summary>
        /// Writes RTSPServerName plus ".rtsp", overwriting an existing file; returns false on
        /// error.
        /// </summary>
        public static bool SaveRTSPServerInfoToDisk(RTSPServerInfo info)
        {
            string txt;

            try
            {
                JsConfig.IncludeTypeInfo = true;
                txt = JsonSerializer.SerializeToString<RTSPServerInfo>(info);
                File.WriteAllText(GetPathInside(DatabaseLocation, info.RTSPServerName + ".rtsp"), txt, System.Text.Encoding.UTF8);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true also when the file was already absent.
        /// </summary>
        public static bool RemoveRTSPServerInfoFromDisk(RTSPServerInfo info)
        {

            try
            {
                File.Delete(GetPathInside(DatabaseLocation, info.RTSPServerName + ".rtsp"));
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region layout
        #region properties
        /// <summary>
        /// Names in list order, which is file order after startup with saved new layouts appended;
        /// OfType also drops null entries.
        /// </summary>
        public string[] Layouts
        {
            get
            {
                return layouts.OfType<LayoutInfo>().Select(l => l.Name).ToArray();
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Case-insensitive, the same matching GetLayout uses, so a true result means GetLayout
        /// will not throw for that name.
        /// </summary>
        public bool LayoutExists(string layout)
        {
            return (layouts.Exists(l => l.Name.Equals(layout, StringComparison.InvariantCultureIgnoreCase)));

        }

        /// <summary>
        /// Throws InvalidOperationException through First when no layout matches; returns the
        /// shared in-memory object, not a copy.
        /// </summary>
        public LayoutInfo GetLayout(string layoutName)
        {
            return layouts.First(l => l.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Moves the file first, so a missing original or an existing target throws before memory
        /// changes. Renaming "Day" to "Night" moves Day.Layout to Night.Layout, sets the entry's
        /// Name to "Night" and saves again, so the name stored inside the file matches. With no
        /// matching entry in memory, only the file is moved.
        /// </summary>
        public void RenameLayout(string originalName, string newName)
        {
            string fileOriginalPath = GetPathInside(Location, originalName + ".Layout");
            string fileNewPath = GetPathInside(Location, newName + ".Layout");
            File.Move(fileOriginalPath, fileNewPath);

            int index = layouts.FindIndex(l => originalName.Equals(l.Name, StringComparison.InvariantCultureIgnoreCase));
            if (index >= 0)
            {
                layouts[index].Name = newName;
                SaveLayoutToDisk(layouts[index]);
            }
        }

        /// <summary>
        /// Returns null on any load or path error; InitializeLayouts depends on this to skip
        /// unreadable layouts.
        /// </summary>
        public LayoutInfo LoadLayoutInfo(string name)
        {
            try
            {

                return LayoutInfoExtension.LoadFromDisk(GetPathInside(Location, name + ".Layout"));

            }
            catch (Exception)
            {
                LayoutInfo info = new LayoutInfo();
                return null;
            }
        }

        /// <summary>
        /// Deletes the file and then the in-memory entry; returns true even when neither existed,
        /// and false when the path is rejected or the delete throws, leaving the list unchanged.
        /// </summary>
        public bool DeleteLayout(string layoutName)
        {
            try
            {
                // The extension matches the one used when the file is written as ".Layout".
                var file = GetPathInside(Location, layoutName + ".Layout");
                File.Delete(file);
                var idx = layouts.FindIndex(l => l.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));
                if (idx >= 0)
                {
                    layouts.RemoveAt(idx);
                }
                return true;
            }
            catch { };
            return false;
        }

        /// <summary>
        /// Writes the file and then replaces the same-named entry or appends a new one; Find gives
        /// null when nothing matches and IndexOf(null) then gives -1. The lock on the layout itself
        /// keeps concurrent saves of one object, such as the background ones from UpdateWindowInfo,
        /// from writing at the same time.
        /// </summary>
        public bool SaveLayoutToDisk(LayoutInfo info)
        {

            try
            {
                lock (info)
                {
                    info.SaveToDisk(GetPathInside(Location, info.Name + ".Layout"));
                    int index = layouts.IndexOf(layouts.Find(l => l.Name.Equals(info.Name, StringComparison.InvariantCultureIgnoreCase)));

                    if (index >= 0)
                    {
                        layouts[index] = info;
                    }
                    else
                    {
                        layouts.Add(info);
                    }
                }
                return (true);
            }
            catch
            {
                return (false);
            }

        }
        #endregion

        #region private methods
        /// <summary>
        /// Replaces the whole list with what is on disk under Location, leaving out files that fail
        /// to load.
        /// </summary>
        private void InitializeLayouts()
        {
            LayoutInfo info;
            string name;
            List<LayoutInfo> infos;
            FileInfo[] files;

            files = new DirectoryInfo(Location).GetFiles("*.Layout");
            infos = new List<LayoutInfo>();
            foreach (FileInfo file in files)
            {
                name = file.Name.Remove(file.Name.Length - ".Layout".Length, ".Layout".Length);
                info = LoadLayoutInfo(name);
                if (info != null)
                    infos.Add(info);
            }
            layouts = infos;
        }
        #endregion
        #endregion

        #region source
        /// <summary>
        /// Lists *.Source files and loads each by its name without the extension, skipping failed
        /// loads.
        /// </summary>
        public static SourceInfo[] GetSourcesFromDisk()
        {
            SourceInfo info;
            string name;
            List<SourceInfo> infos;
            FileInfo[] files;

            files = new DirectoryInfo(DatabaseLocation).GetFiles("*.Source");
            infos = new List<SourceInfo>();
            foreach (FileInfo file in files)
            {
                name = file.Name.Remove(file.Name.Length - ".Source".Length, ".Source".Length);
                info = LoadSourceInfoFromDisk(name);
                if (info != null)
                    infos.Add(info);
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Reads in two passes: first as the base SourceInfo to learn Type, then again as the
        /// concrete class for that type. A file with Type Image comes back as SourceImageInfo;
        /// Group and any unlisted type keep the base object. Any error returns null.
        /// </summary>
        public static SourceInfo LoadSourceInfoFromDisk(string sourceName)
        {
            string txt;
            SourceInfo info;
            try
            {

                txt = File.ReadAllText(GetPathInside(DatabaseLocation, sourceName + ".Source"));
                info = JsonSerializer.DeserializeFromString<SourceInfo>(txt);

                switch (info.Type)
                {
                    case SourceType.Input:
                        info = JsonSerializer.DeserializeFromString<SourceInputInfo>(txt);
                        break;
                    case SourceType.Image:
                        info = JsonSerializer.DeserializeFromString<SourceImageInfo>(txt);
                        break;
                    case SourceType.Video:
                        info = JsonSerializer.DeserializeFromString<SourceVLCInfo>(txt);
                        break;
                    case SourceType.Page:
                        info = JsonSerializer.DeserializeFromString<SourceHTMLInfo>(txt);
                        break;
                    case SourceType.IP:
                        info = JsonSerializer.DeserializeFromString<SourceIPInfo>(txt);
                        break;
                    case SourceType.Group:
                        break;

                }

                return info;
            }
            catch
            {
                info = null;
                return info;
            }
        }

        /// <summary>
        /// Writes SourceName plus ".Source" with type info included; returns false on any error.
        /// </summary>
        public static bool SaveSourceInfoToDisk(SourceInfo info)
        {
            string txt;

            try
            {
                JsConfig.IncludeTypeInfo = true;
                txt = JsonSerializer.SerializeToString<SourceInfo>(info);
                File.WriteAllText(GetPathInside(DatabaseLocation, info.SourceName + ".Source"), txt, System.Text.Encoding.UTF8);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true also when the file was already absent.
        /// </summary>
        public static bool RemoveSourceInfoFromDisk(SourceInfo info)
        {

            try
            {
                File.Delete(GetPathInside(DatabaseLocation, info.SourceName + ".Source"));
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region controllerclientdata

        /// <summary>
        /// Replaces the shared list with the file's contents; the read happens outside the lock and
        /// only the assignment is locked. With no file, an empty one is created and the list is
        /// left as it was.
        /// </summary>
        public static NorreTraResult LoadControllerClientDataFromDisk()
        {
            try
            {
                string fileName = Path.Combine(DatabaseLocation, clientDatasFileName);
                if (File.Exists(fileName))
                {
                    string txt = File.ReadAllText(Path.Combine(DatabaseLocation, clientDatasFileName));
                    lock (thisLock)
                    {
                        controllerClientData = JsonSerializer.DeserializeFromString<List<ClientDataProvider>>(txt);
                    }
                }
                else
                {
                    File.Create(fileName).Dispose();
                }
                return NorreTraResult.Success;
            }

            catch
            {
                return NorreTraResult.Fail;
            }
        }
        /// <summary>
        /// Serializes and writes inside the lock, so no Set or Delete can change the list during
        /// the save.
        /// </summary>
        public static NorreTraResult SaveControllerDataClientInfoToDisk()
        {
            try
            {
                string txt;
                lock (thisLock)
                {
                    JsConfig.IncludeTypeInfo = true;
                    txt = JsonSerializer.SerializeToString<List<ClientDataProvider>>(controllerClientData);
                    File.WriteAllText(Path.Combine(DatabaseLocation, clientDatasFileName), txt, System.Text.Encoding.UTF8);
                }
                return NorreTraResult.Success;
            }
            catch
            {
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// Inserts or updates the entry keyed by client ID and name, both compared
        /// case-insensitively: Set("A","vol","3") then Set("a","VOL","5") leaves one entry with
        /// value "5". Changes stay in memory until SaveControllerDataClientInfoToDisk is called; an
        /// entry with a null ClientID or Name makes the search throw, which returns Fail.
        /// </summary>
        public static NorreTraResult SetControllerClientData(string clientID, string name, string value)
        {
            ClientDataProvider clientData = null;
            try
            {
                lock (thisLock)
                {
                    if (controllerClientData == null)
                        controllerClientData = new List<ClientDataProvider>();

                    clientData = controllerClientData.Find(item =>
                           item.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase)
                        && item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)
                    );

                    if (clientData == null)
                    {
                        clientData = new ClientDataProvider(clientID, name, value);
                        controllerClientData.Add(clientData);
                    }
                    else
                        clientData.Value = value;
                }

                return NorreTraResult.Success;
            }
            catch
            {
                return NorreTraResult.Fail;
            }

        }

        /// <summary>
        /// Removes the first entry matching client ID and name without case, which is the only one
        /// because Set never adds a second; the file is untouched until the next save.
        /// </summary>
        public static NorreTraResult DeleteControllerClientData(string clientID, string name)
        {
            ClientDataProvider clientData = null;
            try
            {
                lock (thisLock)
                {
                    if (controllerClientData == null || controllerClientData.Count == 0)
                        return (NorreTraResult.ClientDataNotFound);

                    clientData = controllerClientData.Find(item =>
                           item.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase)
                        && item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)
                    );

                    if (clientData == null)
                        return (NorreTraResult.ClientDataNotFound);

                    controllerClientData.Remove(clientData);
                }

                return NorreTraResult.Success;
            }
            catch
            {
                return NorreTraResult.Fail;
            }
        }

        /// <summary>
        /// On success the value comes back wrapped in double quotes, so a stored 5 gives "\"5\"";
        /// in every other case it stays an empty string.
        /// </summary>
        public static NorreTraResult GetControllerClientData(string clientID, string name, out string value)
        {
            ClientDataProvider clientData = null;
            value = string.Empty;

            try
            {
                lock (thisLock)
                {
                    if (controllerClientData == null || controllerClientData.Count == 0)
                        return (NorreTraResult.ClientDataNotFound);

                    clientData = controllerClientData.Find(item =>
                           item.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase)
                        && item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)
                    );

                    if (clientData == null)
                        return (NorreTraResult.ClientDataNotFound);

                    value = "\"" + clientData.Value + "\"";
                }
                return NorreTraResult.Success;
            }
            catch
            {
                return NorreTraResult.Fail;
            }
        }

        #endregion

    }
}
