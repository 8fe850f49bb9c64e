/*
 * Stores virtual walls with ServiceStack.Text as JSON files, each named after the lowercased wall
 * name plus ".vw", in a "DatabaseVirtualWalls" folder under the NorreTra directory. The
 * constructor sets the static DatabaseLocation and creates the folder, so it must run before any
 * static load, save or remove method, since they build paths from that location. Load returns null
 * on failure, and save and remove return false. RenameDatabase and DeleteDatabase act on separate
 * "VW_" directories and return NorreTraResult codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using NorreTra.Common;
using ServiceStack.Text;

namespace NorreTra.Common
{
    public class VirtualWallDatabase
    {
        public static string DatabaseLocation { get; private set; }
        public VirtualWallDatabase()
        {
            // The saved walls name their types (IncludeTypeInfo); ServiceStack reads such types back only when allowed.
            JsConfig.AllowRuntimeTypeInTypesWithNamespaces.Add("NorreTra.Common");
            // Creation (if necessary) of the directory to save the virtual wall databases
            DatabaseLocation = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform), "DatabaseVirtualWalls");
            // Only an IOException is logged and rethrown. Other exceptions, such as a denied
            // access, reach the caller without logging.
            try
            {
                if (!Directory.Exists(DatabaseLocation))
                {
                    Directory.CreateDirectory(DatabaseLocation);
                    NorreTraUtils.GrantFolderAccess(DatabaseLocation);// We give read access to the folder to all users, may not be necessary
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("Error : " + NorreTraUtils.GetCurrentMethodName() + ex.Message);
                throw;
            }

            // Location is a copy. Changing it later does not affect the static methods, which read
            // DatabaseLocation.
            Location = DatabaseLocation;
        }

        #region Properties
        public string Location { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Load into memory virtual walls contained in database
        /// </summary>
        /// <returns></returns>
        public static VirtualWallInfo[] GetVirtualWallsFromDisk()
        {
            List<VirtualWallInfo> virtualWalls;

            DirectoryInfo directory = new DirectoryInfo(DatabaseLocation);
            FileInfo[] files = directory.GetFiles("*.vw");

            virtualWalls = new List<VirtualWallInfo>();

            foreach (var file in files)
            {
                // Strips the extension: "Lobby.vw" becomes "Lobby", which the loader lowercases to
                // "lobby.vw". Files that fail to load return null and are skipped.
                string fileName = file.Name.Remove(file.Name.Length - ".vw".Length, ".vw".Length);
                VirtualWallInfo info =
                    LoadVirtualWallInfoFromDisk(fileName);
                if (info != null)
                {
                    virtualWalls.Add(info);
                }
            }

            return virtualWalls.ToArray();
        }

        /// <summary>
        /// Load a virtual wall from disk
        /// </summary>
        /// <param name="virtualWallName"></param>
        /// <returns></returns>
        public static VirtualWallInfo LoadVirtualWallInfoFromDisk(string virtualWallName)
        {
            VirtualWallInfo virtualWall;
            try
            {
                // Names are lowercased, so "Lobby" and "lobby" share one file. Any failure,
                // including a missing file, malformed JSON or a null name, yields null.
                string path = Path.Combine(DatabaseLocation, virtualWallName.ToLower() + ".vw");
                string jsonCodedVW = File.ReadAllText(path);

                virtualWall = JsonSerializer.DeserializeFromString<VirtualWallInfo>(jsonCodedVW);

            }
            catch
            {

                virtualWall = null;
            }

            return virtualWall;
        }

        /// <summary>
        /// Save a virtual wall to disk
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool SaveVirtualWallInfoToDisk(VirtualWallInfo info)
        {
            try
            {
                // JsConfig is global, so turning on type info here affects every later
                // ServiceStack serialization in the process. Reading the saved type names back
                // relies on the namespace allowed in the constructor.
                JsConfig.IncludeTypeInfo = true;

                string jsonCodedVW = JsonSerializer.SerializeToString(info);

                // A wall with the same lowercased name is overwritten. A null info or name throws
                // inside the try, so the method returns false.
                string path = Path.Combine(DatabaseLocation, info.Name.ToLower() + ".vw");


                File.WriteAllText(path, jsonCodedVW, Encoding.UTF8);

            }
            catch
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Delete virtual wall from database
        /// </summary>
        /// <param name="info"> </param>
        /// <returns></returns>
        public static bool RemoveVirtualWallInfoFromDisk(VirtualWallInfo info)
        {
            try
            {
                // File.Delete does not throw for a missing file, so removing a wall that was never
                // saved still returns true.
                File.Delete(Path.Combine(DatabaseLocation, info.Name.ToLower() + ".vw"));
            }
            catch
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Acts on "VW_" folders directly under the NorreTra directory, not on the .vw files in
        /// DatabaseLocation.
        /// </summary>
        public static NorreTraResult RenameDatabase(string oldName, string newName)
        {
            // Returns NotFound if the old folder is missing, AlreadyExist if the new one exists,
            // and Blocked on any exception, including one from GrantFolderAccess after the move is
            // done. Because both names are lowercased, renaming "Main" to "main" maps to the same
            // existing folder and returns AlreadyExist. The paths are built outside the try, so a
            // null name throws to the caller.
            NorreTraResult retParam = NorreTraResult.Ok;
            string oldDatabasePath = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform), "VW_" + oldName.ToLower());
            string newDatabasePath = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform), "VW_" + newName.ToLower());
            try
            {
                if (!Directory.Exists(oldDatabasePath))
                {
                    return NorreTraResult.NotFound;
                }

                if (Directory.Exists(newDatabasePath))
                {
                    return NorreTraResult.AlreadyExist;
                }

                Directory.Move(oldDatabasePath, newDatabasePath);
                NorreTraUtils.GrantFolderAccess(newDatabasePath);
            }
            catch (Exception)
            {
                return NorreTraResult.Blocked;
            }
            return retParam;
        }

        public static NorreTraResult DeleteDatabase(string databaseName)
        {
            NorreTraResult retParam = NorreTraResult.Ok;
            string databasePath = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(Environment.OSVersion.Platform), "VW_" + databaseName.ToLower());
            try
            {
                if (!Directory.Exists(databasePath))
                {
                    return NorreTraResult.NotFound;
                }

                // Deletes the folder recursively with all its contents. Any failure returns
                // Blocked.
                Directory.Delete(databasePath, true);
            }
            catch (Exception)
            {
                return NorreTraResult.Blocked;
            }
            return retParam;
        }
        #endregion
    }
}
