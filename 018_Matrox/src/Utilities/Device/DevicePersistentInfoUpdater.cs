/*
 * Reads and rewrites device info files on a device's partitions by sending shell commands through
 * a MatroxSv2Firmware object. The firmware constructor loads info1, info2 and info3 into the base
 * dictionaries. SetComponentVersion edits info3 only in memory and raises ComponentListChanged,
 * and CommitChangesToFile later writes the changes out. A commit mounts the read-write partition
 * and decides where info1 lives, then copies or regenerates it on the standard and maintenance
 * partitions. It rewrites info2 when OEM data differs and rebuilds info3 from kept file lines plus
 * the in-memory entries. DeleteComponentEntry edits info3 on the device directly and does not use
 * the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrox;

namespace Utilities.Device
{
    public class DevicePersistentInfoUpdater : DevicePersistentInfoBase
    {
        /// <summary>
        /// These suffixes are appended to the devicePath argument to name the maintenance (p1),
        /// read-write (p2) and standard (p3) partitions.
        /// </summary>
        private const string MaintenanceFileSystemDevice = "p1";
        private const string ReadWriteFileSystemDevice = "p2";
        private const string StandardFileSystemDevice = "p3";

        private const string Info1File = "info1.gg";
        private const string Info2File = "info2.gg";
        private const string Info3File = "info3.gg";
        /// <summary>
        /// The trailing slash makes mkdir and cp target the folder itself.
        /// </summary>
        private const string InfoFolder = "/etc/device/";

        /// <summary>
        /// Runs every command and mount. It is null when the object is built from a list, and then
        /// GetPersistentInfoFromFile returns empty dictionaries.
        /// </summary>
        public MatroxSv2Firmware firmware;

        /// <summary>
        /// firmware must be assigned before Initialize, because the reader returns nothing while
        /// firmware is null.
        /// </summary>
        public DevicePersistentInfoUpdater(MatroxSv2Firmware matroxSv2Firmware)
        {
            this.firmware = matroxSv2Firmware;
            Initialize();
        }

        /// <summary>
        /// Names are added as given, not uppercased, and a repeated name throws ArgumentException
        /// from Dictionary.Add. GetValueFromCombinedPersistentInfo uppercases its key, so it finds
        /// only names that were already uppercase. The three per-file dictionaries stay empty.
        /// </summary>
        public DevicePersistentInfoUpdater(List<NameValuePair> infoList)
        {
            foreach (NameValuePair keyValuePair in infoList)
            {
                CombinedPersistentInfo.Add(keyValuePair.Name, keyValuePair.Value);
            }
        }

        private DevicePersistentInfoUpdater()
        {

        }

        /// <summary>
        /// Raised by SetComponentVersion and cleared by CommitChangesToFile only after the
        /// read-write partition was mounted; callers may also set it to force a commit.
        /// </summary>
        public bool ComponentListChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Same shell quoting as the lock code: it's becomes it'\''s, so the text stays inside one
        /// single-quoted echo argument.
        /// </summary>
        private static string EscapeSingleQuotes(string value)
        {
            return value == null ? null : value.Replace("'", "'\\''");
        }

        /// <summary>
        /// The name is uppercased with the invariant culture and versions are compared ordinally.
        /// If "1.2" is stored, passing "1.2" changes nothing, while "1.3" replaces it and raises
        /// the flag.
        /// </summary>
        public void SetComponentVersion(string componentName, string componentVersion)
        {
            string existingVersion = null;
            if (PersistentInfo3.TryGetValue(componentName.ToUpperInvariant(), out existingVersion))
            {
                // Value exist
                if (existingVersion != componentVersion)
                {
                    // If value is different than existing one, update then
                    PersistentInfo3[componentName.ToUpperInvariant()] = componentVersion;
                    ComponentListChanged = true;
                }
            }
            else
            {
                PersistentInfo3.Add(componentName.ToUpperInvariant(), componentVersion);
                ComponentListChanged = true;
            }
        }

        /// <summary>
        /// Returns a new list in dictionary enumeration order, with names in their stored uppercase
        /// form.
        /// </summary>
        public List<NameValuePair> GetComponentVersionList()
        {
            List<NameValuePair> infoList = new List<NameValuePair>();
            foreach (KeyValuePair<string, string> persistedComponent in PersistentInfo3)
            {
                infoList.Add(new NameValuePair(persistedComponent.Key, persistedComponent.Value));
            }

            return infoList;
        }

        /// <summary>
        /// Works on the info3 file under the read-write partition's current mount path. The
        /// in-memory entry is removed only after the file held a matching line.
        /// </summary>
        public void DeleteComponentEntry(string componentName, string devicePath)
        {
            string partitionPath = this.firmware.GetPartitionMountPath(devicePath + ReadWriteFileSystemDevice);

            if (!String.IsNullOrWhiteSpace(partitionPath))
            {
                string entireFilePath = partitionPath + "/firmware/info3.gg";
                List<string> entireFileInfoRaw = null;

                // The appended echo makes the last output line cat's exit code; the rest of the
                // method runs only when that code is "0".
                this.firmware.RunCommand("cat " + entireFilePath + " ; echo $?", out entireFileInfoRaw);

                if (entireFileInfoRaw[entireFileInfoRaw.Count - 1] == "0")
                {
                    entireFileInfoRaw.RemoveAt(entireFileInfoRaw.Count - 1); // Pop return code value

                    bool changesMade = false;
                    // Compares the text before the first '=' case-insensitively, so "DECODER=2.1"
                    // matches componentName "decoder". Only the first matching line is removed.
                    for (int i = 0; i < entireFileInfoRaw.Count; ++i)
                    {
                        if (entireFileInfoRaw[i].Split('=')[0].ToUpper() == componentName.ToUpper())
                        {
                            entireFileInfoRaw.RemoveAt(i);
                            changesMade = true;
                            break;
                        }
                    }

                    if (changesMade)
                    {
                        // ComponentListChanged is left untouched, so this delete does not depend
                        // on a later commit.
                        PersistentInfo3.Remove(componentName.ToUpperInvariant());

                        List<string> rfCommands = new List<string>();

                        // The file is removed, then every remaining line is appended back in its
                        // original order, quoted so that ' characters survive.
                        rfCommands.Add("rm " + entireFilePath);
                        foreach (string infoLine in entireFileInfoRaw)
                        {
                            rfCommands.Add("echo '" + EscapeSingleQuotes(infoLine) + "' >> " + entireFilePath);
                        }
                        rfCommands.Add("echo $?");

                        this.firmware.RunCommands(rfCommands, out entireFileInfoRaw);
                    }
                } 
            }
        }

        /// <summary>
        /// Nothing runs unless ComponentListChanged is set. When mounting the read-write partition
        /// yields a blank path, nothing is written and the flag stays set, so a later call tries
        /// again.
        /// </summary>
        public void CommitChangesToFile(string devicePath)
        {
            // Only commit if there are changes
            if (ComponentListChanged)
            {
                List<string> returnValue = null;
                List<string> commandList = new List<string>();

                // Mounts p2 with the arguments true, 1 and "/rw/"; every later path in the info1
                // and info3 steps is built from the returned path.
                string readWritePartitionPath = firmware.MountPartition(devicePath + ReadWriteFileSystemDevice, true, 1, "/rw/");

                if (!String.IsNullOrWhiteSpace(readWritePartitionPath))
                {
                    string readWriteFirmwareFolder = readWritePartitionPath + "/firmware/";

                    // START >> if for info1
                    if (!String.IsNullOrWhiteSpace(this.firmware.ProductInformation.OriginalProductInformation.Manufacturer))
                    {
                        // Indicate that info1 should be written
                        bool info1FileShouldBeWrittenToP2 = false;

                        // If we are modifying a DAD file, skip the entire "smart" juggling of info files
                        if (firmware.ModifyParFile == false && MatroxSv2Firmware.Rebrand == false)
                        {
                            // Type should be already be "real" so don't bother checking the current rebrand status
                            // Check whether 'info1.gg' exists in read write partition
                            // Get the Link for read write firmware info1.gg
                            // Then follow the link and try to find "PRODUCTNAME="
                            // If it exists, this submit should write in the '/rw' partition.
                            // Otherwise you'll write on standard partition followed by maintenance partition
                            firmware.RunCommand("ls -l " + readWriteFirmwareFolder + Info1File + " ; echo $?", out returnValue);
                            // With "; echo $?" the last line is the exit code of ls -l; the first
                            // line is the listing of info1.gg.
                            if (returnValue[returnValue.Count-1] == "0")
                            {
                                // The last space-separated field is the link target when info1.gg
                                // is a symlink ("... info1.gg -> /etc/device/info1.gg") or the
                                // listed path itself for a regular file.
                                string[] files = returnValue[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                firmware.RunCommand("ls " + files[files.Length - 1] + " >& /dev/null 2> /dev/null ; echo $?", out returnValue);
                                // The ls output goes to /dev/null, so the first line holds only
                                // the echoed exit code.
                                if (returnValue[0] == "0")
                                {
                                    firmware.RunCommand("cat " + files[files.Length - 1], out returnValue);
                                    foreach (string line in returnValue)
                                    {
                                        // A line beginning with PRODUCTNAME in any case marks the
                                        // read-write copy as complete, and all the partition steps
                                        // below are skipped.
                                        if (line.ToUpper().StartsWith("PRODUCTNAME"))
                                        {
                                            info1FileShouldBeWrittenToP2 = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // This branch is also reached under ModifyParFile or Rebrand, because the
                        // read-write check above was skipped then.
                        if (!info1FileShouldBeWrittenToP2)
                        { 
                            // Only in `real` mode
                            // Check which info1.gg file is in use
                            // 1. check p3 first. If info1.gg exists, contains PRODUCTNAME and info2.gg exists, get productname
                            // 2. Otherwise, check p1. If info1.gg exists, contains PRODUCTNAME and info2.gg exists, get productname
                            bool info1FileExistsInP3 = false;
                            // p3 is mounted with false only to inspect its info1.gg; the returned
                            // path is reused later as a copy source.
                            string info1FileExistsInP3TempMountPath = firmware.MountPartition(devicePath + StandardFileSystemDevice, false);
                            if (!String.IsNullOrWhiteSpace(info1FileExistsInP3TempMountPath))
                            {
                                firmware.RunCommand("ls " + info1FileExistsInP3TempMountPath + "/etc/device/info1.gg >& /dev/null 2> /dev/null ; echo $?", out returnValue);
                                if (returnValue[0] == "0")
                                {
                                    firmware.RunCommand("cat " + info1FileExistsInP3TempMountPath + "/etc/device/info1.gg", out returnValue);
                                    foreach (string line in returnValue)
                                    {
                                        if (line.ToUpper().StartsWith("PRODUCTNAME"))
                                        {
                                            info1FileExistsInP3 = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Then check p1
                            bool info1FileExistsInP1 = false;
                            {
                                // p1 is inspected the same way, with the same PRODUCTNAME test.
                                string info1FileExistsInP1TempMountPath = firmware.MountPartition(devicePath + MaintenanceFileSystemDevice, false);
                                
                                if (!String.IsNullOrWhiteSpace(info1FileExistsInP1TempMountPath))
                                {
                                    firmware.RunCommand("ls " + info1FileExistsInP1TempMountPath + "/etc/device/info1.gg >& /dev/null 2> /dev/null ; echo $?", out returnValue);
                                    if (returnValue[0] == "0")
                                    {
                                        firmware.RunCommand("cat " + info1FileExistsInP1TempMountPath + "/etc/device/info1.gg", out returnValue);
                                        foreach (string line in returnValue)
                                        {
                                            if (line.ToUpper().StartsWith("PRODUCTNAME"))
                                            {
                                                info1FileExistsInP1 = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // If we are modifying a DAD file, we skip the "smart" part of this code block
                                if (firmware.ModifyParFile == false && MatroxSv2Firmware.Rebrand == false && (info1FileExistsInP3 || info1FileExistsInP1))
                                {
                                    // Just use path(s) provided to you
                                    if (info1FileExistsInP3)
                                    {
                                        // 1. Mount p1 to original path
                                        // 2. Copy info1/2.gg to p1
                                        info1FileExistsInP1TempMountPath = firmware.MountPartition(devicePath + MaintenanceFileSystemDevice, true);
                                        // With neither ModifyParFile nor Rebrand set, p3 wins when
                                        // both partitions hold a product name. p1 is remounted
                                        // with true and receives p3's files. The glob info?\.gg
                                        // matches info1.gg and info2.gg, since ? stands for any
                                        // one character.
                                        if (!String.IsNullOrWhiteSpace(info1FileExistsInP1TempMountPath))
                                        {
                                            firmware.RunCommand("mkdir -p " + info1FileExistsInP1TempMountPath + "/etc/device/ ; cp " + info1FileExistsInP3TempMountPath + "/etc/device/info?\\.gg " + info1FileExistsInP1TempMountPath + InfoFolder);
                                        }
                                    } // END info1FileExistsInP3
                                    else if (info1FileExistsInP1)
                                    {
                                        // 1. Mount p3 to original path
                                        // 2. Copy info1/2.gg to p3
                                        info1FileExistsInP3TempMountPath = firmware.MountPartition(devicePath + StandardFileSystemDevice, true);
                                        // Only p1 had a product name: p3 is remounted with true
                                        // and receives the copy, so both partitions end up the
                                        // same.
                                        if (!String.IsNullOrWhiteSpace(info1FileExistsInP3TempMountPath))
                                        {
                                            firmware.RunCommand("mkdir -p " + info1FileExistsInP3TempMountPath + "/etc/device/ ; cp " + info1FileExistsInP1TempMountPath + "/etc/device/info?\\.gg " + info1FileExistsInP3TempMountPath + InfoFolder);
                                        }
                                    } // END info1FileExistsInP1
                                }  // END sanity check for delete/recreate
                                else
                                {
                                    // Otherwise we need to find out if we are dealing with separate partitions
                                    // First, we will check if '/etc/device/info1.gg' has a 'HDCP' key that we need to copy to the new file
                                    string hdcpKeyValue = null;
                                    // This is the regenerate case, reached when ModifyParFile or
                                    // Rebrand is set or when neither partition had PRODUCTNAME. p3
                                    // is remounted with true to receive a newly built info1.gg.
                                    info1FileExistsInP3TempMountPath = firmware.MountPartition(devicePath + StandardFileSystemDevice, true);

                                    // The HDCP key comes from the running system's
                                    // /etc/device/info1.gg, not from the mounted copy. The key
                                    // must equal "HDCPKEY" exactly and the line must split into
                                    // exactly two parts: "HDCPKEY=abc" yields "abc". A later
                                    // matching line wins.
                                    firmware.RunCommand("cat /etc/device/info1.gg", out returnValue);
                                    foreach (string line in returnValue)
                                    {
                                        string[] lineContents = line.Split(new char[] { '=' });
                                        if (lineContents.Length == 2) // Only if key/value pair
                                        {
                                            string key = lineContents[0];
                                            if (key == "HDCPKEY")
                                            {
                                                hdcpKeyValue = lineContents[1];
                                            }
                                        }
                                    }

                                    if (!String.IsNullOrWhiteSpace(info1FileExistsInP3TempMountPath))
                                    {
                                        string info1FilePathInP3 = info1FileExistsInP3TempMountPath + "/etc/device/info1.gg";

                                        // Create folder if it does not exist yet
                                        commandList.Clear();
                                        // The first echo uses > and the rest use >>, so the new
                                        // file holds exactly the lines below, in order.
                                        commandList.Add("mkdir -p " + info1FileExistsInP3TempMountPath + InfoFolder);

                                        // Commit to disk
                                        commandList.Add("rm -f " + info1FilePathInP3);

                                        // Create a new file containing
                                        commandList.Add("echo 'ProductName=" + EscapeSingleQuotes(firmware.ProductInformation.ProductIdentifier) + "' > " + info1FilePathInP3);
                                        commandList.Add("echo 'SKU=" + EscapeSingleQuotes(firmware.ProductInformation.SKU) + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'HardwareVersion=" + firmware.ProductInformation.HardwareRevision + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'SerialNumber=" + EscapeSingleQuotes(firmware.ProductInformation.SerialNumber) + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'PcbNumber=" + EscapeSingleQuotes(firmware.ProductInformation.PcbNumber) + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'SubsysID=" + EscapeSingleQuotes(firmware.ProductInformation.SubsysID) + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'UPnPDevicePrefix=" + EscapeSingleQuotes(firmware.ProductInformation.OriginalProductInformation.UpnpIdentifier) + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'Manufacturer=" + EscapeSingleQuotes(firmware.ProductInformation.OriginalProductInformation.Manufacturer) + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'ManufacturerUrl=" + EscapeSingleQuotes(firmware.ProductInformation.OriginalProductInformation.ManufacturerUrl) + "' >> " + info1FilePathInP3);
                                        // The description is chosen by GetModelFromList from the
                                        // original model list, using SubsysID and
                                        // ProductIdentifier.
                                        commandList.Add("echo 'ModelDescription=" + EscapeSingleQuotes(MatroxSv2FirmwareComponents.GetModelFromList(firmware.ProductInformation.OriginalProductInformation.ModelList, firmware.ProductInformation.SubsysID, firmware.ProductInformation.ProductIdentifier)) + "' >> " + info1FilePathInP3);
                                        commandList.Add("echo 'ModelUrl=" + EscapeSingleQuotes(firmware.ProductInformation.OriginalProductInformation.ModelUrl) + "' >> " + info1FilePathInP3);
                                        // Optional lines are written only when non-blank, so a
                                        // missing EthernetPortPriority or HDCP key leaves no empty
                                        // "KEY=" line.
                                        if (!String.IsNullOrWhiteSpace(firmware.ProductInformation.OriginalProductInformation.EthernetPortPriority))
                                        {
                                            commandList.Add("echo 'EthernetPortPriority=" + EscapeSingleQuotes(firmware.ProductInformation.OriginalProductInformation.EthernetPortPriority) + "' >> " + info1FilePathInP3);
                                        }
                                        if (!String.IsNullOrWhiteSpace(hdcpKeyValue))
                                        {
                                            commandList.Add("echo 'HDCPKEY=" + EscapeSingleQuotes(hdcpKeyValue) + "' >> " + info1FilePathInP3);
                                        }
                                        // The file becomes read-only for everyone; the rm -f
                                        // earlier in this batch lets the next regeneration remove
                                        // it without a prompt.
                                        commandList.Add("chmod 0444 " + info1FilePathInP3);
                                        commandList.Add("echo $?");

                                        this.firmware.RunCommands(commandList, out returnValue);
                                        // commandList is shared with the symlink commands added
                                        // further down; without clearing it, this whole file batch
                                        // would run a second time.
                                        commandList.Clear();

                                        // If our maintenance partition exists, we want to update it on the device.
                                        // This may help us if we are deleting a file.
                                        info1FileExistsInP1TempMountPath = firmware.MountPartition(devicePath + MaintenanceFileSystemDevice, true);
                                        if (!String.IsNullOrWhiteSpace(info1FileExistsInP1TempMountPath))
                                        {
                                            firmware.RunCommand("mkdir -p " + info1FileExistsInP1TempMountPath + "/etc/device/ ; rm -f " + info1FileExistsInP1TempMountPath + "/etc/device/info1.gg ; cp " + info1FileExistsInP3TempMountPath + "/etc/device/info1.gg " + info1FileExistsInP1TempMountPath + InfoFolder, out returnValue);
                                        }
                                    }
                                }

                                // Runs in every case of this branch: p2's firmware/info1.gg is
                                // replaced by a symlink to the absolute path /etc/device/info1.gg.
                                // The link resolves against the running system's root, not the
                                // mount path. The list is cleared afterwards for the info3 batch.
                                commandList.Add("rm " + readWriteFirmwareFolder + Info1File);
                                commandList.Add("ln -s /etc/device/info1.gg " + readWriteFirmwareFolder + "info1.gg ; echo $?");
                                firmware.RunCommands(commandList, out returnValue);
                                commandList.Clear();
                            }
                        }
                    }
                    // END >> if for info1


                    // START >> if for info2
                    bool info2FileRequiredCustomizing = false;
                    // With no OEM manufacturer, info2 is rewritten only under Rebrand, and only
                    // when the running system has /etc/device/info2.gg; PersistentInfo2 is then
                    // used exactly as it was loaded.
                    if (String.IsNullOrWhiteSpace(firmware.ProductInformation.OemProductInformation.Manufacturer))
                    {       
                        if (MatroxSv2Firmware.Rebrand)
                        {
                            firmware.RunCommand("ls /etc/device/info2.gg >& /dev/null 2> /dev/null ; echo $?", out returnValue);
                            if (returnValue[0] == "0")
                            {
                                info2FileRequiredCustomizing = true;
                            }
                        }
                    }
                    else
                    {
                        // Core info2 information
                        foreach (string key in new string[] { "ProductName", "UPnPDevicePrefix", "Manufacturer", "ManufacturerUrl", "ModelDescription", "ModelUrl" })
                        {

                            // ProductName and ModelDescription both take the same GetModelFromList
                            // result from the OEM model list, and only when that list has entries;
                            // otherwise the value stays null and the key is kept.
                            string oemInformation = null;
                            switch (key)
                            {
                                case "ProductName":
                                    if (firmware.ProductInformation.OemProductInformation.ModelList.Count > 0)
                                    {
                                        oemInformation = MatroxSv2FirmwareComponents.GetModelFromList(firmware.ProductInformation.OemProductInformation.ModelList, firmware.ProductInformation.SubsysID, firmware.ProductInformation.ProductIdentifier);
                                    }
                                    break;
                                case "UPnPDevicePrefix":
                                    oemInformation = firmware.ProductInformation.OemProductInformation.UpnpIdentifier;
                                    break;
                                case "Manufacturer":
                                    oemInformation = firmware.ProductInformation.OemProductInformation.Manufacturer;
                                    break;
                                case "ManufacturerUrl":
                                    oemInformation = firmware.ProductInformation.OemProductInformation.ManufacturerUrl;
                                    break;
                                case "ModelDescription":
                                    if (firmware.ProductInformation.OemProductInformation.ModelList.Count > 0)
                                    {
                                        oemInformation = MatroxSv2FirmwareComponents.GetModelFromList(firmware.ProductInformation.OemProductInformation.ModelList, firmware.ProductInformation.SubsysID, firmware.ProductInformation.ProductIdentifier);
                                    }
                                    break;
                                case "ModelUrl":
                                    oemInformation = firmware.ProductInformation.OemProductInformation.ModelUrl;
                                    break;
                            }

                            bool valueIsSame = false;
                            // A blank OEM value counts as unchanged, so a blank field never clears
                            // an existing info2 entry.
                            if (String.IsNullOrWhiteSpace(oemInformation))
                            {
                                valueIsSame = true;
                            }
                            else
                            {
                                string itemContents = null;
                                // A missing key with a non-blank value counts as a change. If
                                // MANUFACTURER is stored as "A" and the OEM value is "B", it is
                                // replaced and the file is marked for rewriting.
                                if (PersistentInfo2.TryGetValue(key.ToUpper(), out itemContents))
                                {
                                    valueIsSame = itemContents == oemInformation;
                                }
                            }

                            if (!valueIsSame)
                            {
                                // The uppercase key matches the keys the reader stores, so the
                                // file is written back with lines such as "MANUFACTURER=...".
                                PersistentInfo2[key.ToUpper()] = oemInformation;
                                info2FileRequiredCustomizing = true;
                            }
                        }
                    }

                    // The p3 copy is rebuilt from the whole PersistentInfo2, then copied to p1
                    // when p1 mounts.
                    if (info2FileRequiredCustomizing)
                    {
                        // Update standard partition
                        string updatedInfoTempMountPath = firmware.MountPartition(devicePath + StandardFileSystemDevice, true);
                        if (!String.IsNullOrWhiteSpace(updatedInfoTempMountPath))
                        {
                            string updatedInfoLocation = updatedInfoTempMountPath + @"/etc/device/info2.gg";
                            // Create folder if it does not exist yet
                            commandList.Add("mkdir -p " + updatedInfoTempMountPath + InfoFolder);

                            // Create info2 file
                            // Commit to disk
                            commandList.Add("rm -f " + updatedInfoLocation);

                            // Create a new file containing
                            foreach (KeyValuePair<string, string> info2Item in PersistentInfo2)
                            {
                                // Values loaded as null from blank entries are written as "KEY=",
                                // because concatenating null gives empty text. Lines follow
                                // dictionary enumeration order.
                                commandList.Add("echo '" + EscapeSingleQuotes(info2Item.Key) + "=" + EscapeSingleQuotes(info2Item.Value) + "' >> " + updatedInfoLocation);
                            }

                            commandList.Add("echo $?");

                            this.firmware.RunCommands(commandList, out returnValue);
                            // Cleared because the info3 batch appends to the same list.
                            commandList.Clear();


                            // If our maintenance partition exists, we want to update it on the device.
                            // This may help us if we are deleting a file.
                            string maintenanceInfoTempMountPath = firmware.MountPartition(devicePath + MaintenanceFileSystemDevice, true);
                            if (!String.IsNullOrWhiteSpace(maintenanceInfoTempMountPath))
                            {
                                // p1's old info2.gg is removed before the fresh copy arrives.
                                firmware.RunCommand("mkdir -p " + maintenanceInfoTempMountPath + "/etc/device/ ; rm -f " + maintenanceInfoTempMountPath + "/etc/device/info2.gg", out returnValue);
                                firmware.RunCommand("cp " + updatedInfoTempMountPath + "/etc/device/info2.gg " + maintenanceInfoTempMountPath + InfoFolder, out returnValue);
                            }
                        }
                    }
                    // END >> if for info2

                    // START >> if for info3
                    string info3FilePath = readWriteFirmwareFolder + Info3File;
                    // The last output line is treated as an exit code: it is compared with "0" and
                    // then dropped before the lines are filtered.
                    firmware.RunCommand("cat " + info3FilePath, out returnValue);
                    // Create a new file containing
                    commandList.Add("rm " + readWriteFirmwareFolder + "info3.gg >& /dev/null");
                    if (returnValue[returnValue.Count-1] == "0")
                    {
                        returnValue.RemoveAt(returnValue.Count - 1); // Remove $?; value
                        foreach (string infoLine in returnValue)
                        {
                            bool componentFound = false;
                            foreach (KeyValuePair<string, string> info3ComponentFromList in PersistentInfo3)
                            {
                                // A case-sensitive prefix test against the uppercase keys.
                                // "DECODER=1.0" with key DECODER is dropped here and written again
                                // below with the in-memory version; lines with no matching key are
                                // kept as they are.
                                if (infoLine.StartsWith(info3ComponentFromList.Key))
                                {
                                    componentFound = true;
                                    break;
                                }
                            }
                            // Keep the line from file that does not exist in our list
                            if (!componentFound)
                            {
                                commandList.Add("echo '" + EscapeSingleQuotes(infoLine) + "' >> " + info3FilePath);
                            }
                        }
                    }


                    // In-memory entries are appended after the kept lines, so the file holds
                    // unknown lines first, then every entry from PersistentInfo3.
                    foreach (KeyValuePair<string, string> info3ComponentFromList in PersistentInfo3)
                    {
                        commandList.Add("echo '" + EscapeSingleQuotes(info3ComponentFromList.Key) + "=" + EscapeSingleQuotes(info3ComponentFromList.Value) + "' >> " + info3FilePath);
                    }
                    commandList.Add("echo $?");
                    // The batch result is not checked; the flag is cleared next whether or not
                    // these writes succeeded.
                    firmware.RunCommands(commandList, out returnValue);
                    // END >> if for info3

                    // Set changes to false
                    ComponentListChanged = false;
                }
            } // End if for this.ComponentListChanged
        }

        /// <summary>
        /// Always returns a dictionary, never null. It is empty when firmware is null or the file
        /// is missing, so the base class's alternate paths are never tried with this reader.
        /// </summary>
        protected override Dictionary<string, string> GetPersistentInfoFromFile(string filePath)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            if (firmware != null)
            {
                List<string> returnValue = null;
                // The ls output goes to /dev/null, so the first line is the echoed exit code.
                firmware.RunCommand("ls " + filePath + " >& /dev/null 2> /dev/null ; echo $?", out returnValue);
                if (returnValue[0] == "0")
                {
                    firmware.RunCommand("cat " + filePath, out returnValue);
                    foreach (string line in returnValue)
                    {
                        // Make sure key/value pair
                        if (line.Contains("="))
                        {
                            // Splits at the first '=' only, so values may contain '=':
                            // "ModelUrl=a=b" gives MODELURL with value "a=b". Blank values become
                            // null, a repeated key keeps its last value, and lines without '=' or
                            // with a blank key are skipped.
                            string[] lineContents = line.Split(new char[] { '=' }, 2);
                            // Make sure key is not empty
                            if (!String.IsNullOrWhiteSpace(lineContents[0]))
                            {
                                // We make sure the value is not empty, since we are now supporting blank oem information
                                dictionary[lineContents[0].ToUpperInvariant()] = String.IsNullOrWhiteSpace(lineContents[1]) ? null : lineContents[1];
                            }
                        }
                    }
                }
            }

            return dictionary;
        }
    }
}
