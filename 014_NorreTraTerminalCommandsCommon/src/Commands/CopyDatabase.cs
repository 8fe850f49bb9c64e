/*
 * Copies database, image, log and config files, plus an optional QA database folder, between the
 * local installation and the folder named by the path parameter, in the direction chosen by the
 * export or import flag. Execute turns that path into a root directory, either by mounting a CIFS
 * or NFS share at /mnt on non-Windows hosts or by opening an authenticated connection to a network
 * path on Windows, and then hands the root to CopyFiles. CopyFiles gets parallel source and
 * destination folder lists from InitializeDirectories and keeps only the files that pass the
 * per-kind checks in GetValidFiles. On an OPX it then checks free space, and after that it empties
 * every destination folder and copies the kept files in. A share that Execute mounted itself is
 * unmounted after the copy.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.Utilities;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace NorreTra.TerminalCommands.Common.Commands
{
    /// <summary>
    /// This command abstraction is used to copy/synchronize metadata (Presentation Sources/Series/Groups/Layouts/Settings and Log files) between server installation and Data Server environment.
    /// </summary>
    public class CopyDatabase : BaseCommand
    {
        /// <summary>
        /// Creates a new instance of a <see cref="CopyDatabase"/> term instance.
        /// <para>Calls the base constructor to parse the command line parameters.</para>
        /// </summary>
        /// <param name="parameters">
        /// The command line parameters provided for this command. 
        /// </param>
        public CopyDatabase(string parameters) : base(parameters)
        {
        }

        /// <summary>
        /// For a stand alone.
        /// The export path. The network share is used as the export destination.
        /// 
        /// For an OPX.
        /// The import path. A network share is used to transfer metadata from a stand alone into the OPX. The content must be under the same path as the stand alone database folder (i.e.: between net and aip)
        /// </summary>
        [NorreTraParameter(@"/p:", typeof(string), ValidationType = DataValidation.ValidPathName)]
        public string Path { get; set; }

        /// <summary>
        /// User credentials used to access the export path.
        /// </summary>
        private string rawCredentials;
        /// <summary>
        /// Filled only by the Credentials setter, so it keeps its default user name and password
        /// when no /credentials: parameter is given.
        /// </summary>
        private Credentials credentials = new Credentials();
        [NorreTraParameter(@"/credentials:", typeof(string))]
        public string Credentials
        {
            get
            {
                return rawCredentials;
            }
            set
            {
                rawCredentials = value;
                // The first space-separated token is the user name and the remaining tokens are
                // joined back with single spaces to form the password. For example, "admin my
                // secret" gives user "admin" and password "my secret", and "admin" alone gives an
                // empty password. Consecutive spaces produce empty tokens, so "a  b" gives
                // password " b".
                string[] comps = Credentials.Split(' ');
                credentials.UserName = comps[0];
                credentials.Password = comps.Length > 1 ? comps[1] : string.Empty;
                for (int i = 2; i < comps.Length; i++)
                    credentials.Password = credentials.Password + ' ' + comps[i];
            }
        }
        /// <summary>
        /// Flag to indicate an export operation.
        /// </summary>
        [NorreTraParameter(@"/export", typeof(Flag))]
        public bool Export { get; set; }
        /// <summary>
        /// Flag to indicate an import operation.
        /// </summary>
        [NorreTraParameter(@"/import", typeof(Flag))]
        public bool Import { get; set; }

        /// <summary>
        /// Defaults to cifs when /FS: is absent. IsValid accepts only nfs or cifs, in any letter
        /// case.
        /// </summary>
        private string fileSystemType = "cifs";
        [NorreTraParameter(@"/FS:", typeof(string), UseDelimiter = false)]
        public string FileSystemType
        {
            get
            {
                return fileSystemType;
            }
            set
            {
                fileSystemType = value;
            }
        }

        public override bool IsValid
        {
            get
            {
                // Requires exactly one of Export and Import, so setting both flags or neither
                // fails. It also requires a non-empty Path, which IsNetwork depends on because it
                // reads Path[0].
                if ((Export == Import)
                    || string.IsNullOrEmpty(Path)
                    || (!fileSystemType.Equals("nfs", StringComparison.InvariantCultureIgnoreCase) && !fileSystemType.Equals("cifs", StringComparison.InvariantCultureIgnoreCase)))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Executes the command using the given <paramref name="parameters"/>.
        /// </summary>
        /// <param name="parameters">
        /// The parameters required by the command. Null parameters are allowed as long as all parameters required by the command are already set on command instance creation.
        /// </param>
        /// <returns>
        /// A string containing the result message. <c>null</c> is not allowed.
        /// </returns>
        public override string Execute(string parameters)
        {
            // An import is refused while IsStarted is true, whereas an export goes ahead in either
            // state.
            if (Import && IsStarted)
                return Messages.ReturnCodes.CopyFailedDisplayWallRunning;
            bool isOPX = NorreTraCapsListGenerator.IsOPX();
            string rootDirectory = null;
            bool ret;
            bool mounted = false;
            // This is the non-Windows network branch. If the share is already mounted,
            // rootDirectory comes from the out parameter and mounted stays false, so the existing
            // mount is left in place afterwards.
            if (IsNetwork() && Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Mount network drive if not already
                if (Path.StartsWith(@"smb:", StringComparison.InvariantCultureIgnoreCase))
                    Path = Path.Remove(0, 4);
                if (!NetworkShare.IsNetworkShareMounted(Path, out rootDirectory))
                {
                    ret = false;
                    if (FileSystemType.Equals("cifs", StringComparison.InvariantCultureIgnoreCase))
                        ret = NetworkShare.MountNetworkShareCifs(Path, credentials, "/mnt", string.Empty);
                    else
                        ret = NetworkShare.MountNetworkShareNfs(Path, "/mnt");
                    // Records that this call created the mount, which is the only case in which
                    // the tail of Execute unmounts the share.
                    mounted = ret;
                    if (ret)
                        rootDirectory = @"/mnt";
                    else
                        return Messages.ReturnCodes.DriveUnmountable;
                }
            }
            else
            {
                // A network path with a user name, reached on Windows, is copied inside the
                // connection scope. This branch therefore returns directly and disposes the
                // connection after CopyFiles, without running the shared tail below.
                if (IsNetwork() && (!string.IsNullOrEmpty(credentials.UserName)))
                {
                    NetworkCredential netCredentials = new NetworkCredential(credentials.UserName, credentials.Password, Path);
                    try
                    {
                        using (NetworkConnection netConn = new NetworkConnection(Path, netCredentials))
                        {
                            if (!Directory.Exists(Path))
                                return Messages.ReturnCodes.InvalidPath;
                            rootDirectory = Path;
                            return CopyFiles(rootDirectory, isOPX);
                        }
                    }
                    catch (InvalidCredentialsException)
                    {
                        return Messages.ReturnCodes.InvalidCredentials;
                    }
                    catch (InvalidPathException)
                    {
                        return Messages.ReturnCodes.InvalidPath;
                    }
                    catch (Exception)
                    {
                        return Messages.ReturnCodes.InternalError;
                    }
                }
                else if (isOPX)
                {
                    // On an OPX, any path that reaches this point is rejected. That includes a
                    // local folder and, on Windows, a network path without a user name.
                    return Messages.ReturnCodes.InvalidParameter;
                }
                else
                {
                    // Check that the path exists
                    if (!Directory.Exists(Path))
                        return Messages.ReturnCodes.InvalidPath;
                    rootDirectory = Path;
                }
            }
            // This shared tail handles shares mounted or found mounted on non-Windows hosts, as
            // well as local folders on a stand-alone.
            var result = CopyFiles(rootDirectory, isOPX);
            if (mounted)
            {
                ret = NetworkShare.UnmountNetworkShare(rootDirectory);
                // A failed unmount changes the result to InternalError only when the copy had
                // already failed. A successful copy still reports Ok.
                if (!ret && result != Messages.ReturnCodes.Ok)
                    result = Messages.ReturnCodes.InternalError;
            }
            return result;
        }

        /// <summary>
        /// Any exception during listing, validation, deleting or copying is logged at debug level
        /// with its stack trace and turns into InternalError. Files already deleted or copied
        /// before the exception stay that way.
        /// </summary>
        string CopyFiles(string rootDirectory, bool isOPX)
        {
            try
            {
                List<DirectoryInfo> srcDirs = new List<DirectoryInfo>();
                List<DirectoryInfo> destDirs = new List<DirectoryInfo>();
                List<KeyValuePair<string, FileInfo>> filesToCopy = new List<KeyValuePair<string, FileInfo>>();

                // Both lists are parallel by index: 0 Database, 1 Images, 2 Logs, 3 Config, and 4
                // DatabaseQA when it is present. The switch below depends on this order.
                InitializeDirectories(rootDirectory, srcDirs, destDirs);

                // Build the list of files that need to be copied. Make sure they are valid Preset database/Images/logs file so that it does
                // not contaminate the OPX.
                filesToCopy = this.GetValidFiles(srcDirs);

                string result;

                // Before doing anything, check if the OPX has sufficient space. Do this only if we are on the OPX
                if (isOPX && (result = this.IsStorageAvailable(filesToCopy)) != Messages.ReturnCodes.Ok)
                {
                    // The space check runs before EmptyOutDirectories, so a shortage leaves the
                    // destination folders untouched.
                    return result;
                }

                // Clean out the destination directories
                EmptyOutDirectories(destDirs);

                // Now copy all valid files into their destination folder
                foreach (var file in filesToCopy)
                {
                    string destFileName = null;
                    // Keys come only from GetValidFiles, which uses exactly these five names, so
                    // each file receives a destination.
                    switch (file.Key)
                    {
                        case "Database":
                            // Each file keeps its own name, and CopyTo with overwrite set to true
                            // replaces any file of the same name.
                            destFileName = System.IO.Path.Combine(destDirs[0].FullName, file.Value.Name);
                            break;
                        case "Images":
                            destFileName = System.IO.Path.Combine(destDirs[1].FullName, file.Value.Name);
                            break;
                        case "Logs":
                            destFileName = System.IO.Path.Combine(destDirs[2].FullName, file.Value.Name);
                            break;
                        case "Config":
                            destFileName = System.IO.Path.Combine(destDirs[3].FullName, file.Value.Name);
                            break;
                        case "DatabaseQA":
                            destFileName = System.IO.Path.Combine(destDirs[4].FullName, file.Value.Name);
                            break;
                    }
                    // Copy the file.
                    file.Value.CopyTo(destFileName, true);
                }

                return Messages.ReturnCodes.Ok;
            }
            catch (Exception e)
            {
                this.Log().Debug(String.Format("{0} : {1}.", "Application crashed. Call stack", e.StackTrace));
                return Messages.ReturnCodes.InternalError;
            }

        }

        bool IsNetwork()
        {
            return (Path.StartsWith(@"\\", StringComparison.InvariantCultureIgnoreCase) || Path.StartsWith(@"smb:", StringComparison.InvariantCultureIgnoreCase) || Char.IsDigit(Path[0]));
        }

        /// <summary>
        /// On export, the local installation folders are the sources and subfolders created under
        /// the root are the destinations; on import the roles are reversed. CreateDirectory also
        /// runs on the import source side, so a root missing a subfolder yields an empty folder
        /// instead of an error.
        /// </summary>
        private void InitializeDirectories(string rootDirectory, List<DirectoryInfo> srcDirs, List<DirectoryInfo> destDirs)
        {
            // Initialize source directories
            srcDirs.Add(new DirectoryInfo(Export ? NorreTraUtils.GetDataBaseDirLocation(Environment.OSVersion.Platform, false) : Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Database")).FullName));
            srcDirs.Add(new DirectoryInfo(Export ? NorreTraUtils.GetImagesDirLocation(Environment.OSVersion.Platform) : Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Images")).FullName));
            srcDirs.Add(new DirectoryInfo(Export ? NorreTraUtils.GetLogsDirLocation(Environment.OSVersion.Platform) : Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Logs")).FullName));
            srcDirs.Add(new DirectoryInfo(Export ? NorreTraUtils.GetConfigDirLocation(Environment.OSVersion.Platform) : Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Config")).FullName));

            // Initialize destination directories
            destDirs.Add(new DirectoryInfo(Export ? Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Database")).FullName : NorreTraUtils.GetDataBaseDirLocation(Environment.OSVersion.Platform, false)));
            destDirs.Add(new DirectoryInfo(Export ? Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Images")).FullName : NorreTraUtils.GetImagesDirLocation(Environment.OSVersion.Platform)));
            destDirs.Add(new DirectoryInfo(Export ? Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Logs")).FullName : NorreTraUtils.GetLogsDirLocation(Environment.OSVersion.Platform)));
            destDirs.Add(new DirectoryInfo(Export ? Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "Config")).FullName : NorreTraUtils.GetConfigDirLocation(Environment.OSVersion.Platform)));

            // The QA pair is added only when the folder being read from exists. On export that is
            // DatabaseQA under the installation directory, and on import it is DatabaseQA under
            // the root.
            if ((Export && Directory.Exists(System.IO.Path.Combine(NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform), "DatabaseQA"))) ||
                (!Export && Directory.Exists(System.IO.Path.Combine(rootDirectory, "DatabaseQA"))))
            {
                srcDirs.Add(new DirectoryInfo(Export ? NorreTraUtils.GetDataBaseDirLocation(Environment.OSVersion.Platform, true) : Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "DatabaseQA")).FullName));
                destDirs.Add(new DirectoryInfo(Export ? Directory.CreateDirectory(System.IO.Path.Combine(rootDirectory, "DatabaseQA")).FullName : NorreTraUtils.GetDataBaseDirLocation(Environment.OSVersion.Platform, true)));
            }
        }

        /// <summary>
        /// Sums the byte lengths of all kept files and allows the copy only if the total is at most
        /// 40% of the available storage. For example, with 1,000,000 bytes free, 400,000 bytes pass
        /// and 400,001 bytes return InsufficentStorageSpace. A result of -1 from
        /// GetAvailableStorage maps to InternalError.
        /// </summary>
        private string IsStorageAvailable(List<KeyValuePair<string, FileInfo>> filesToCopy)
        {

            long totalSize = 0;

            foreach (var file in filesToCopy)
            {
                totalSize += file.Value.Length;
            }
            long storageAvailable = DeviceHelper.GetAvailableStorage();
            if (storageAvailable == -1)
            {
                return Messages.ReturnCodes.InternalError;
            }

            if (totalSize > (0.4 * storageAvailable))
            {
                return Messages.ReturnCodes.InsufficentStorageSpace;
            }
            else
            {
                return Messages.ReturnCodes.Ok;
            }
        }

        /// <summary>
        /// Deletes only the files directly inside each folder, and subfolders are left in place.
        /// During an export this clears the folders on the share, and during an import it clears
        /// the local installation folders.
        /// </summary>
        private void EmptyOutDirectories(List<DirectoryInfo> dirs)
        {

            foreach (DirectoryInfo dir in dirs)
            {
                // Clean the destination folder of all previous Data
                FileInfo[] filesAlreadyThere = dir.GetFiles();
                foreach (FileInfo fi in filesAlreadyThere)
                {
                    fi.Delete();
                }
            }
        }
        /// <summary>
        /// Walks the source folders in the fixed order set by InitializeDirectories and looks only
        /// at top-level files. The first four MoveNext results go unchecked because four sources
        /// are always added, and the fifth is read only if it exists. Validators return false for
        /// an unsupported extension, which skips that file. A content check that throws aborts the
        /// whole copy through CopyFiles, before any destination file is deleted.
        /// </summary>
        private List<KeyValuePair<string, FileInfo>> GetValidFiles(List<DirectoryInfo> srcDirs)
        {
            List<KeyValuePair<string, FileInfo>> filesToCopy = new List<KeyValuePair<string, FileInfo>>();

            // Check all the files in the source directories and make sure there aren't any big/invalid corrupt file around.
            var iter = srcDirs.GetEnumerator();

            // 1. Database Directory
            iter.MoveNext();

            // The first folder is the Database source, and its files are tagged "Database" for
            // index 0 of the destination list.
            FileInfo[] files = iter.Current.GetFiles();
            foreach (var file in files)
            {
                if (this.IsValidDatabaseFile(file))
                {
                    filesToCopy.Add(new KeyValuePair<string, FileInfo>("Database", file));
                }
            }


            // 2. Image Directory
            iter.MoveNext();
            files = iter.Current.GetFiles();
            foreach (var file in files)
            {
                if (this.IsValidImageFile(file))
                {
                    filesToCopy.Add(new KeyValuePair<string, FileInfo>("Images", file));
                }
            }

            // 3. Logs directory
            iter.MoveNext();
            // Log files are tagged "Logs", which CopyFiles maps to destination index 2.
            files = iter.Current.GetFiles();
            foreach (var file in files)
            {
                if (this.IsValidLogFile(file))
                {
                    filesToCopy.Add(new KeyValuePair<string, FileInfo>("Logs", file));
                }
            }

            // 4. Config directory
            iter.MoveNext();
            files = iter.Current.GetFiles();
            foreach (var file in files)
            {
                // Config files go through the database check. Only the five JSON extensions are
                // parsed, so a .config file passes after only being read in full.
                if (this.IsValidDatabaseFile(file))
                {
                    filesToCopy.Add(new KeyValuePair<string, FileInfo>("Config", file));
                }
            }

            // 5. [Optional] DatabaseQA
            if (iter.MoveNext())
            {
                files = iter.Current.GetFiles();
                foreach (var file in files)
                {
                    if (this.IsValidDatabaseFile(file))
                    {
                        filesToCopy.Add(new KeyValuePair<string, FileInfo>("DatabaseQA", file));
                    }
                }
            }
            iter.Dispose();

            return filesToCopy;
        }

        /// <summary>
        /// Extension matching uses List.Contains, so it is case-sensitive and skips a file named
        /// "a.DAT". The deserialized objects are discarded because each call serves only as a
        /// content check, and any exception it raises propagates to CopyFiles.
        /// </summary>
        private bool IsValidDatabaseFile(FileInfo file)
        {
            if (!ListSupportedExtension.Contains(file.Extension))
                return false;
            var fileContent = File.ReadAllText(file.FullName);
            switch (file.Extension)
            {
                // Database files with this extension are parsed as a list of ClientDataProvider.
                case ".dat":
                    JsonSerializer.DeserializeFromString<List<ClientDataProvider>>(fileContent);

                    break;
                case ".State":
                    JsonSerializer.DeserializeFromString<CurrentState>(fileContent);

                    break;
                case ".Source":
                    JsonSerializer.DeserializeFromString<SourceInfo>(fileContent);

                    break;
                case ".Layout":
                    JsonSerializer.DeserializeFromString<LayoutInfo>(fileContent);

                    break;
                case ".Output":
                    JsonSerializer.DeserializeFromString<DesktopInfo>(fileContent);

                    break;
            }
            // A supported extension outside the five parsed ones, such as .png in a database
            // folder, reaches this point without any content check.
            return true;
        }

        private bool IsValidImageFile(FileInfo file)
        {
            if (!ListSupportedExtension.Contains(file.Extension))
                return false;
            // Loading the file checks that it decodes as an image, and System.Drawing throws when
            // it does not. Because the extension list is shared, a .txt file in the images folder
            // also reaches this call.
            System.Drawing.Image.FromFile(file.FullName);
            return true;
        }

        private bool IsValidLogFile(FileInfo file)
        {
            if (!ListSupportedExtension.Contains(file.Extension))
                return false;

            // Only the first line is inspected, so an empty file passes. Any character that is not
            // a letter, digit, punctuation or whitespace throws. For example, a first line "a+b=c"
            // throws because '+' and '=' are symbols rather than punctuation.
            using (StreamReader reader = new StreamReader(file.FullName))
            {
                var content = reader.ReadLine();
                foreach (char ch in content ?? string.Empty)
                {
                    if (!Char.IsLetterOrDigit(ch) && !Char.IsPunctuation(ch) && !Char.IsWhiteSpace(ch))
                        throw new Exception("Log file is not what it claims to be");
                }
            }
            return true;
        }

        /// <summary>
        /// Shared by all three validators, so any listed extension passes the extension test in
        /// every folder. Entries are matched case-sensitively against FileInfo.Extension, including
        /// the leading dot.
        /// </summary>
        static readonly List<string> ListSupportedExtension = new List<string> 
        {
            ".dat",
            ".Layout",
            ".State",
            ".Source",
            ".png",
            ".bmp",
            ".txt",
            ".Output",
            ".config"
        };
    }
}
