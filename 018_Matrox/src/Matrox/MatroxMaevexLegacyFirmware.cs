using System.Collections.Generic;
using System.Resources;
using System.Threading;
using System;
using System.Globalization;

namespace Matrox
{
    /// <summary>MAEVEX-specific implementation for firmware upgrades</summary>
    public class MatroxMaevexLegacyFirmware : MatroxSv2Firmware
    {
        /// <summary>
        /// Path for the pass-thru backup EDID file
        /// </summary>
        private const string PassThroughBackupEdidFile = "/rw/Saved-EDID-EEPROM.bin";

        /// <summary>
        /// File system label for the standard file system
        /// </summary>
        private const string StandardFileSystemLabel = "maevexfs";

        /// <summary>
        /// File system label for the maintenance (updater) file system
        /// </summary>
        private const string MaintenanceFileSystemLabel = "updatefs";

        /// <summary>
        /// File system label for the read-write file system
        /// </summary>
        private const string ReadWriteFileSystemLabel = "rwfs";

        /// <summary>
        /// The matrox maevex firmware constructor which calls the base class (MatroxSv2Firmware)
        /// Handle low level operations for firmware on the maevex hardware implementation.
        /// </summary>
        /// <param name="commandDelegate"><see cref="MatroxSv2Firmware.RunCommands"/></param>
        /// <param name="updateDelegate">used to callback virtual api on updates</param>
        /// <param name="sourceFolder">where the firmware package resides for this system</param>
        /// <param name="resources">Store for localized literals for UpdaterOverBus</param>
        /// <param name="copyFilesDelegate">Delegate used to return a set of file(s) from another system</param>
        public MatroxMaevexLegacyFirmware(RunCommands commandDelegate,
                                    UpdateDelegate updateDelegate,
                                    string sourceFolder,
                                    ResourceManager resources,
                                    MatroxSv2Firmware.CopyFilesDelegate copyFilesDelegate = null)
            : base(commandDelegate, updateDelegate, sourceFolder, resources, copyFilesDelegate, null)
        {
        }

        /// <summary>
        /// Folder path set by callers; nothing in this class reads it.
        /// </summary>
        public string LocalSourceFolder { get; set; }

        /// <summary>
        /// Determine if the web service is running on the device
        /// </summary>
        /// <returns>True if web service is running</returns>
        public bool IsWebServiceRunning()
        {
            bool serviceFound = false;
            List<string> commandOutput = null;
            // Both greps match the command line itself, so each output line is checked for the
            // full mono host path before it counts as a running service.
            RunCommand("ps | grep 'Maevex.' | grep '.WebServiceHost'", out commandOutput);
            foreach (string outputLine in commandOutput)
            {
                if (outputLine.Contains("/usr/bin/mono /usr/local/Maevex/Maevex."))
                {
                    serviceFound = true;
                    break;
                }
            }

            return serviceFound;
        }

        /// <summary> Perform the MAEVEX sequence commands to mount a flash memory partition </summary>
        /// <param name="devicePath">Partition name (or MTD partition device path)</param>
        /// <param name="requireWriteAccess">Should write access be enabled for the partition</param>
        /// <param name="numberOfAttempts">Number of mount attempts</param>
        /// <param name="preferredMountFolder">Pass a mounting path to attempt</param>
        /// <returns>New mounting path for the requested partition</returns>
        public override string MountPartition(string devicePath, bool requireWriteAccess, int numberOfAttempts = 3, string preferredMountFolder = null)
        {
            string result = string.Empty;
            bool markAsMountedPartition = false;

            // The MAEVEX firmware has all 3 sections on the same flash memory device
            // The partitions within the flash are defined by the MTD device index.
            int mtdIndex = GetMtdFromPartitionName(devicePath);

            if (preferredMountFolder == null)
            {
                preferredMountFolder = "/tmp/mount/" + devicePath; // mount device path folder
            }

            // Loops until the partition shows up in the mount table or the attempts run out. If it
            // was already mounted, the body never runs and the existing path is returned as is.
            while ((result = GetPartitionMountPath(devicePath)) == string.Empty && numberOfAttempts > 0)
            {
                // Entering the body means this call did the mount, so the partition is recorded in
                // UpdaterMounts below for a later dismount.
                markAsMountedPartition = true;
                numberOfAttempts--;

                List<string> response;
                List<string> commands = new List<string>();
                commands.Add("mkdir -p /tmp/mount >& /dev/null");
                // Force-unmounts whatever is on the target folder so the new mount does not stack
                // on top of an old one.
                commands.Add("umount -f " + preferredMountFolder + " >& /dev/null");
                commands.Add("mkdir -p " + preferredMountFolder + " >& /dev/null");
                // The detach clears any stale attach of the same MTD index. Without it, ubiattach
                // fails because the device is already attached.
                commands.Add("/usr/sbin/ubidetach -m " + mtdIndex.ToString(CultureInfo.InvariantCulture.NumberFormat) + " >& /dev/null");
                commands.Add("/usr/sbin/ubiattach /dev/ubi_ctrl -m " + mtdIndex.ToString(CultureInfo.InvariantCulture.NumberFormat));
                commands.Add("echo $?");
                RunCommands(commands, out response);

                int ubiDeviceNumber = -1;
                // Starts at Count - 2 because the last line is the exit code from "echo $?". It
                // scans backwards so the newest attach message wins.
                for (int responseIndex = response.Count - 2; responseIndex >= 0; responseIndex--)
                {
                    if (response[responseIndex].StartsWith("UBI device number", StringComparison.OrdinalIgnoreCase))
                    {
                        // Reads the one character at offset 18, just past "UBI device number ".
                        // Only single-digit device numbers parse correctly; "UBI device number 12"
                        // yields 1.
                        ubiDeviceNumber = Convert.ToInt32(response[responseIndex].Substring(18, 1), CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    }
                }

                // If no "UBI device number" line was found, the attach failed and the mount is
                // skipped. The loop then retries while attempts remain.
                if (ubiDeviceNumber > -1)
                {
                    string mountOptions = string.Empty;
                    if (!requireWriteAccess)
                    {
                        mountOptions = " -o ro";
                    }

                    // MTD device indexes:
                    //      7 = "maevex-images" =System Partition
                    //      6 = "read-write-user-acct-and-config" =R/W Partition
                    //      4 = "maintenance-image" =Updater Partition
                    if (mtdIndex == 4) 
                    {
                        // Enable the compression option when writing this partition's file system
                        if (mountOptions == string.Empty)
                        {
                            // Mount options join with commas after a single -o. A read-only
                            // updater mount becomes " -o ro,compr=zlib"; a writable one becomes "
                            // -o compr=zlib".
                            mountOptions = " -o compr=zlib";
                        }
                        else
                        {
                            mountOptions += ",compr=zlib";
                        }
                    }

                    RunCommand("/bin/mount " + mountOptions + " -t ubifs ubi" + ubiDeviceNumber.ToString(CultureInfo.InvariantCulture.NumberFormat) + ":" + devicePath + " " + preferredMountFolder);
                }

                // sleep long enough for the folder to show up
                Thread.Sleep(100);
            }

            // Make sure the file system is writable
            if (!markAsMountedPartition && requireWriteAccess && !GetPartitionMountWriteAccess(devicePath))
            {
                // This runs only when the partition was already mounted by someone else but
                // read-only; it is remounted in place with write access.
                this.RunCommand("mount -o remount,rw " + result);
                markAsMountedPartition = true;
            }

            // Mark as a file system being accessed that we mounted
            if (markAsMountedPartition)
            {
                // The upgradeable read lock lets the Contains check and the Add happen without a
                // second thread adding the same device in between.
                UpdaterMountsLocker.EnterUpgradeableReadLock();
                if (!UpdaterMounts.Contains(devicePath))
                {
                    UpdaterMountsLocker.EnterWriteLock();
                    UpdaterMounts.Add(devicePath);
                    UpdaterMountsLocker.ExitWriteLock();
                }

                UpdaterMountsLocker.ExitUpgradeableReadLock();
            }

            return result;
        }

        public override void SetNextBoot(bool maintenance, bool restartUpdater, MatroxSv2FirmwareComponents.UpdatePackageContents fileContents)
        {
            // The next-boot flag is written first and unconditionally. The factory-reset rebuild
            // below happens only when the system is currently running from the maintenance
            // partition.
            RunCommand("/usr/local/bin/SetPartitionOnNextBoot.exe " + (maintenance ? "1" : "0"));

            // If we are in maintenance mode when doing a factory reset then we need to copy the maevexfs
            // read-write portion over to rwfs (read-write file system)
            if (ResetConfiguration && this.GetRootMountDevice() == MaintenanceFileSystemLabel)
            {
                // Maintenance mode, so we need to fixup rwfs (read-write)
                // First we need to mount maevexfs (system) so we can copy the files
                string systemMountDirectory = MountPartition(StandardFileSystemLabel, false);

                List<string> commands = new List<string>();
                // The lock file and boot mark are saved to /tmp because MTD 6 (rwfs, mounted at
                // /rw) is erased and reformatted next. They are put back once the new volume is
                // mounted.
                commands.Add("cp /rw/lock /tmp/lock");
                commands.Add("cp /rw/config/BootMark.txt /tmp/BootMark.txt");
                commands.Add("echo $?");
                List<string> results;
                this.RunCommands(commands, out results);

                // rwfs must be unmounted before its MTD device can be detached and erased.
                DismountPartition(ReadWriteFileSystemLabel, 99999999);

                // MTD device indexes:
                //      7 = "maevex-images" =System Partition
                //      6 = "read-write-user-acct-and-config" =R/W Partition
                //      4 = "maintenance-image" =Updater Partition
                commands.Clear();
                commands.Add("/usr/sbin/ubidetach -m 6 >& /dev/null");
                commands.Add("/usr/sbin/flash_erase /dev/mtd6 0 256");
                commands.Add("/usr/sbin/ubiformat -y /dev/mtd6");
                commands.Add("/usr/sbin/ubiattach /dev/ubi_ctrl -m 6");
                commands.Add("echo $?");
                this.RunCommands(commands, out results);

                // find the UBI device number in the ubiattach output which for MAEVEX will be of the format:
                // "UBI device number 0, total 825 LEBs (341098496 bytes, 325.3 MiB), available 0 LEBs (0 bytes),
                // alignment 1, block size 413584, minimal I/O unit size 1, character device major/minor are 248:0"
                int ubiVolNumber = -1;
                // This scan starts at Count - 1, so the exit-code line is checked too. It cannot
                // match the prefix, so the result is the same.
                for (int responseIndex = results.Count - 1; responseIndex >= 0; responseIndex--)
                {
                    if (results[responseIndex].StartsWith("UBI device number", StringComparison.OrdinalIgnoreCase))
                    {
                        // Same single-digit parse at offset 18. If no line matched, the value
                        // stays -1 and the commands below target "/dev/ubi-1".
                        ubiVolNumber = Convert.ToInt32(results[responseIndex].Substring(18, 1), CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    }
                }

                commands.Clear();
                // -m makes the new rwfs volume take all remaining space on the freshly formatted
                // UBI device.
                commands.Add("/usr/sbin/ubimkvol /dev/ubi" + ubiVolNumber.ToString(CultureInfo.InvariantCulture.NumberFormat) + " -N rwfs -m");
                commands.Add("/bin/mount -t ubifs ubi" + ubiVolNumber.ToString(CultureInfo.InvariantCulture.NumberFormat) + ":rwfs /rw");
                // Repopulates /rw from the factory archive kept on the system partition, which
                // must still be mounted here.
                commands.Add("/bin/gzip -dc " + systemMountDirectory + "/usr/mtd6rw.tar.gz | tar xf - -C /rw/");

                // Clear out the SN in EEPROM
                commands.Add("printf \"\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\\x0\" | dd bs=1 count=16 seek=8176 of=/sys/devices/platform/omap/omap_i2c.1/i2c-1/1-0050/eeprom");
                commands.Add("echo $?");
                this.RunCommands(commands, out results);

                commands.Clear();
                commands.Add("cp /tmp/lock /rw/lock");
                commands.Add("cp /tmp/BootMark.txt /rw/config/BootMark.txt");
                commands.Add("echo $?");
                this.RunCommands(commands, out results);

                // Write the default EDID into the WP eeprom
                commands.Clear();
                // GPIO 16 is driven high only for the duration of the dd, matching
                // AccessEdidEeprom, so the EDID EEPROM is writable only during this write.
                commands.Add("echo 16 > /sys/class/gpio/export");
                commands.Add("echo out > /sys/class/gpio/gpio16/direction");
                commands.Add("echo 1 > /sys/class/gpio/gpio16/value");
                commands.Add("dd bs=1 count=256 if=" + systemMountDirectory + "/usr/local/Maevex/edid.bin of=/sys/devices/platform/omap/omap_i2c.1/i2c-1/1-0051/eeprom");
                commands.Add("echo 0 > /sys/class/gpio/gpio16/value");
                commands.Add("echo 16 > /sys/class/gpio/unexport");
                commands.Add("echo $?");
                this.RunCommands(commands, out results);

                // The system partition stays mounted until after the EDID copy, because edid.bin
                // is read from it.
                DismountPartition(StandardFileSystemLabel, 99999999);
                // Cleared so that a later SetNextBoot call does not repeat the destructive
                // rebuild.
                ResetConfiguration = false;
            }
        }

        /// <summary>
        /// Stops both services, marks the reboot in /tmp and flushes disks, then forces a reboot.
        /// </summary>
        public override void SendRestartCommand()
        {
            // Try to shut down the services using the initialization scripts
            this.KillMaevexService(true);
            // Both services are stopped because the device role is not known here; stopping one
            // that is not running just finds no process.
            this.KillMaevexService(false);

            List<string> response = null;
            List<string> commands = new List<string>();
            commands.Add("touch /tmp/rebooting");
            commands.Add("sync");
            commands.Add("echo $?");
            this.RunCommands(commands, out response);

            // Need to really restart the device in separate thread
            Thread restartThread = new Thread(() => { this.RunCommand("/sbin/reboot -f"); });
            restartThread.Start();
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Stop the encoder or decoder service through its init script and wait for it to exit.
        /// </summary>
        /// <param name="encoder">Should the encoder be terminated (vs. the decoder)</param>
        private void KillMaevexService(bool encoder)
        {
            string serviceName = null;
            string initServiceName = null;
            if (encoder)
            {
                serviceName = "Maevex.Encoder";
                initServiceName = "maevex_encoder";
            }
            else
            {
                serviceName = "Maevex.Decoder";
                initServiceName = "maevex_decoder";
            }

            // If the service is running try to shut it down so that the firmware components are not
            // still writing to the files we need to overwrite.
            bool serviceStopRequested = false;
            bool serviceIsRunning = true;
            // Six checks spaced 500 ms apart give about 3 s before giving up. The method returns
            // even if the process is still alive.
            int attemptsCountdown = 6; // NOTE - the encoder may take a good while to normally exit
            while (serviceIsRunning && attemptsCountdown > 0)
            {
                List<string> commandOutput;
                RunCommand("ps | grep " + serviceName, out commandOutput);

                serviceIsRunning = false;
                foreach (string outputLine in commandOutput)
                {
                    if (outputLine.Contains(serviceName + ".exe"))
                    {
                        serviceIsRunning = true;
                        break;
                    }
                }

                if (serviceIsRunning)
                {
                    // The init script stop is sent only once; later iterations only poll the
                    // process list.
                    if (!serviceStopRequested)
                    {
                        // Shut down the middleware service
                        RunCommand("/etc/init.d/" + initServiceName + " stop");
                        serviceStopRequested = true;
                    }

                    Thread.Sleep(500);
                    attemptsCountdown--;
                }
            }
        }

        /// <summary>
        /// Get the memory technology device index from the partition name.  If no match then return 0.
        /// Determined using cat /proc/mtd
        /// </summary>
        /// <param name="partitionName">Max 10 char string with the desired partition name</param>
        /// <returns>index 0-9 for the mtd device</returns>
        public int GetMtdFromPartitionName(string partitionName)
        {
            // Unknown names fall through to 0, so MountPartition then attaches MTD 0.
            int mtdIndex = 0;
            switch (partitionName)
            {
                case MaintenanceFileSystemLabel:
                    mtdIndex = 4;
                    break;

                case StandardFileSystemLabel:
                    mtdIndex = 7;
                    break;

                case ReadWriteFileSystemLabel:
                    mtdIndex = 6;
                    break;

                default:
                    break;
            }

            return mtdIndex;
        }
      
        public void FlashEdid(string edidFile)
        {
            try
            {
                List<string> response;
                List<string> consoleCommands = new List<string>();
                // If the file cannot be parsed, this throws; every failure in this method is
                // caught below and only logged at debug level.
                Edid maevexEdid = new Edid(edidFile, 2, true, true);

                // Update the serial number of the SV2 device
                maevexEdid.UpdateEdidSerialNumber(this.ProductInformation.SerialNumber);

                // If we are in pass through mode then we should store the EDID on flash instead of runtime
                bool passThroughEnabled = IsPassThroughEnabled();
                string flushStoreLocation = string.Empty;
                if (passThroughEnabled)
                {
                    flushStoreLocation = PassThroughBackupEdidFile;
                }
                else
                {
                    flushStoreLocation = "/tmp/edid.bin";
                }

                foreach (string consoleCommand in maevexEdid.CreateLinuxConsoleCommands(flushStoreLocation))
                {
                    consoleCommands.Add(consoleCommand);
                }

                consoleCommands.Add("echo $?");
                this.RunCommands(consoleCommands, out response);

                // If we are not in pass through mode then we need to also store on the EEPROM
                if (passThroughEnabled == false)
                {
                    this.AccessEdidEeprom(true);
                    // Appended to the list that was already run, so this second call replays the
                    // EDID console commands and the first "echo $?" before the dd.
                    consoleCommands.Add("dd bs=1 count=256 if=/tmp/edid.bin of=/sys/devices/platform/omap/omap_i2c.1/i2c-1/1-0051/eeprom");
                    consoleCommands.Add("echo $?");
                    this.RunCommands(consoleCommands, out response);
                    this.AccessEdidEeprom(false);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("FlashEdid threw an exception", ex);
            }
        }

        public byte[] GetEdid()
        {
            byte[] edid = new byte[256];
            List<string> response = null;
            List<string> consoleCommands = new List<string>();

            bool passThroughEnabled = this.IsPassThroughEnabled();
            if (passThroughEnabled)
            {
                consoleCommands.Add("hexdump -n 256 /rw/Saved-EDID-EEPROM.bin");
                consoleCommands.Add("echo $?");
            }
            else
            {
                this.AccessEdidEeprom(true);
                consoleCommands.Add("hexdump -n 256 /sys/devices/platform/omap/omap_i2c.1/i2c-1/1-0051/eeprom");
                consoleCommands.Add("echo $?");
            }

            this.RunCommands(consoleCommands, out response);

            // Parses only when the final "echo $?" line reads 0. Otherwise the buffer returns all
            // zeros.
            if (response[response.Count - 1] == "0")
            {
                // Parse the 0x000000 XX XX XX XX ... format into bytes
                 int edidByteIndex = 0;
                // Column 0 of each hexdump line is the offset and is skipped. The last line is the
                // exit code and is excluded.
                for (int responseIndex = 0; responseIndex < response.Count - 1; responseIndex++)
                {
                    string[] responseLine = response[responseIndex].Split(' ');
                    for (int responseLineIndex = 1; responseLineIndex < responseLine.Length; responseLineIndex++)
                    {
                        if (responseLine[responseLineIndex].Length > 0)
                        {
                            int wordValue = 0;
                            // Parsing of a line stops at the first token that is not hex.
                            if (!int.TryParse(responseLine[responseLineIndex], NumberStyles.HexNumber, CultureInfo.InvariantCulture.NumberFormat, out wordValue))
                            {
                                break;
                            }

                            // hexdump prints 16-bit little-endian words by default, so the low
                            // byte comes first. For example, the word "ff00" becomes bytes 00 ff.
                            edid[edidByteIndex++] = (byte)(wordValue & 0x00ff);
                            edid[edidByteIndex++] = (byte)((wordValue & 0xff00) >> 8);
                        }
                    }
                }
            }

            if (passThroughEnabled == false)
            {
                this.AccessEdidEeprom(false);
            }

            return edid;
        }

        public void SetLedFlashing()
        {
            // Set Maevex LED's to light up system specific pattern
            // Mount maintenance partition if necessary
            // Run /../../Maevex/updatefs/Maintenance\: (hdimm155i-201410-p700004-20140919-b10)/usr/local/bin/FlashLeds.sh
            string maintenanceMountDirectory = MountPartition(MaintenanceFileSystemLabel, false);
            // A failed mount returns an empty path, so the LED script is skipped rather than run
            // from the root.
            if (!string.IsNullOrWhiteSpace(maintenanceMountDirectory))
            {
                RunCommand(maintenanceMountDirectory + "/usr/local/bin/FlashLeds.sh a 1000");
            }
        }

        /// <summary>
        /// Override the empty base implementation to store the version numbers in the device firmware
        /// for Maevex.
        /// </summary>
        /// <param name="component">the target object</param>
        /// <param name="version">the firmware version to store</param>
        /// <param name="skipLock">unused for Maevex</param>
        protected override void UpdateComponentVersionCacheFile(MatroxSv2FirmwareComponents.FirmwareComponent component, string version, bool skipLock = false)
        {
            // In Maevex the version represents the current firmware, so we do not need to write the version to a file.
            // We already know the device's version because we read it from the device in GetDeviceVersion()
        }

        /// <summary>
        /// Determines if passthrough is enabled
        /// </summary>
        /// <returns> true if passthrough is enabled, false otherwise</returns>
        protected bool IsPassThroughEnabled()
        {
            List<string> response = null;
            this.RunCommand("hexdump -s 8176 /sys/devices/platform/omap/omap_i2c.1/i2c-1/1-0050/eeprom", out response);

            // Takes the first hex word at offset 8176, keeps its low byte (the byte at 8176
            // itself) and tests bit 0x08. For example, word 0x0108 means enabled and 0x0100 means
            // disabled.
            return ((int.Parse(response[0].Split(' ')[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture.NumberFormat) & 0x00ff) & 0x08) == 0x08;
        }

        /// <summary>
        /// Enable and disable the write protected EDID EEPROM
        /// </summary>
        /// <param name="enable">true to allow writes, false to protect from writes</param>
        protected void AccessEdidEeprom(bool enable)
        {
            List<string> response;
            List<string> consoleCommands = new List<string>();
            if (enable)
            {
                // Driving GPIO 16 high allows writes to the 1-0051 EDID EEPROM; value 0 followed
                // by unexport protects it again. Each enable call must be paired with a disable
                // call.
                consoleCommands.Add("echo 16 > /sys/class/gpio/export");
                consoleCommands.Add("echo out > /sys/class/gpio/gpio16/direction");
                consoleCommands.Add("echo 1 > /sys/class/gpio/gpio16/value");
                consoleCommands.Add("echo $?");
            }
            else
            {
                consoleCommands.Add("echo 0 > /sys/class/gpio/gpio16/value");
                consoleCommands.Add("echo 16 > /sys/class/gpio/unexport");
                consoleCommands.Add("echo $?");
            }

            this.RunCommands(consoleCommands, out response);
        }
    }
}
