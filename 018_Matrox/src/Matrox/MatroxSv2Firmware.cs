using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Linq;
using log4net;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Threading;
using Utilities;
using Utilities.Device;

namespace Matrox
{
    /// <summary>
    /// Detects and installs firmware components by running shell commands through the command
    /// delegate. CanUpdate trims the package's FirmwareComponentList down to what needs installing,
    /// and PerformUpdate consumes that list. Progress that must survive a reboot is kept in files
    /// under the firmware and boot folders of the administrative partition.
    /// </summary>
    public class MatroxSv2Firmware
    {
        #region Types

        /// <summary>
        /// Called to fetch a component's update file into SourceFolder when it is absent or fails
        /// its MD5 or size check. The two flags are passed as false, false by
        /// UpdateComponentsThread.
        /// </summary>
        public delegate bool CopyFilesDelegate(MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent, bool copyForCanUpdateMethod, bool useHttp);

        /// <summary>
        /// One instance exists per distinct component Group. Its write lock serialises version
        /// reads of that group, and FirmwareComponentList holds the group's components scheduled in
        /// the current PerformUpdate pass. IndexList maps each entry to its slot in a shared
        /// version array.
        /// </summary>
        private class ItemLock
        {
            #region Constructors
            public ItemLock(string name)
            {
                Name = name;
                Locker = new ReaderWriterLockSlim();
                FirmwareComponentList = new List<MatroxSv2FirmwareComponents.FirmwareComponent>();
                IndexList = new List<int>();
            }

            /// <summary>
            /// Leaves every property null, so only the named constructor yields a usable lock.
            /// </summary>
            private ItemLock() { }

            #endregion

            #region Properties
            public ReaderWriterLockSlim Locker
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            public List<MatroxSv2FirmwareComponents.FirmwareComponent> FirmwareComponentList
            {
                get;
                private set;
            }

            public List<int> IndexList
            {
                get;
                private set;
            }
            #endregion
        }
        #endregion

        public const string HardwareVersion = "HardwareVersion";
        public const string ToolsFolder = "/tmp/tools/";

        #region Variables & Constants
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string DefaultVersion = "1.00.00.001";

        private const string HardwareVersionFile = "/rw/firmware/hardwareversion";

        private const string ConnmanStaticScript = "/tmp/connman_static.sh";


        private const string Info1File = "info1.gg";
        private const string InfoFolder = "/etc/device/";

        private const string ExclusiveComponent = "EXCLUSIVE";

        private const string FirmwareUpdaterBackground = "FirmwareUpdaterbackground.png";

        private const string PRODUCTION_PARAMETERS = "PRODUCTION_PARAMETERS";

        // Passed in into the constructor
        private RunCommands commandDelegate;
        private UpdateDelegate updateDelegate;
        private IDeviceLock deviceLocker;
        private string lockAddress;
        /// <summary>
        /// Returned unchanged by CanUpdate while CanUpdateResultCached is true.
        /// </summary>
        private UpdateReturnState cachedCanUpdateResult;
        private int totalComponentCount;
        /// <summary>
        /// Rebuilt by every CanUpdate call. LockItem and PerformUpdate iterate it, so CanUpdate
        /// must run on this instance before GetComponentVersion or PerformUpdate.
        /// </summary>
        private List<ItemLock> itemLockList;
        /// <summary>
        /// Running total of reported progress, clamped to 100 by ProgressReport. It is written to
        /// the firmware "cc" file so progress can resume after a reboot.
        /// </summary>
        private volatile int percentage;
        private ResourceManager localizationResources;
        private ReaderWriterLockSlim logLocker;
        /// <summary>
        /// Serialises reads of the mount table against mount, umount and partition-table changes.
        /// ReaderWriterLockSlim is not recursive by default, so no method may take it again while
        /// holding it.
        /// </summary>
        private ReaderWriterLockSlim mountLocker = new ReaderWriterLockSlim();
        private ReaderWriterLockSlim componentVersionCacheFileLocker;
        /// <summary>
        /// Guards updatingSv2Components while an SV2 group component is installing.
        /// </summary>
        private ReaderWriterLockSlim registerAccessLocker = new ReaderWriterLockSlim();
        private bool updateAllSelectedComponents;
        private List<string> addressList;
        private CopyFilesDelegate copyFilesDelegate;
        private bool handleReboots;
        /// <summary>
        /// Set by UpdateComponentsThread for network components whose name lacks "eth". It skips
        /// version validation and makes PerformUpdate return after the pass when reboots are not
        /// handled.
        /// </summary>
        private bool immediateAddressChange;
        /// <summary>
        /// Set by any update thread. It is reset only before a multi-group pass, and a set flag
        /// aborts the update after the threads finish.
        /// </summary>
        private volatile bool componentInstallFailed;
        /// <summary>
        /// Once the update files have been copied into the administrative "firmware/new/" folder,
        /// SetNextBoot does not copy them again for this instance.
        /// </summary>
        private bool filesCopiedLocally;
        private bool usbUpdate;
        private bool sv2DisplayProgress;
        private UpdateRegisterState state;
        /// <summary>
        /// The chroot bind mounts are made once per instance, whatever mount point is passed later.
        /// </summary>
        private bool mountChrootComplete;
        /// <summary>
        /// Set during version detection when an FPGA component's version command yields nothing.
        /// PerformUpdate then moves FPGA components ahead of POWER_MICROCONTROLLER.
        /// </summary>
        private bool updateFpgaBeforePmc;

        private volatile bool updatingSv2Components;

        private MatroxSv2FirmwareComponents.UpdatePackageContents fileContents;
        #endregion

        #region Constructors
        static MatroxSv2Firmware()
        {
            // -1 means no forced revision. CanUpdate then reads the revision from the device and
            // may enable the SV2 progress display.
            DefaultHardwareRevision = -1;
        }

        /// <summary>
        /// The device lock lives in /rw/lock on the device. A supplied persistent-info updater gets
        /// its firmware back-reference set to this instance, so one updater should not be shared by
        /// two instances.
        /// </summary>
        public MatroxSv2Firmware(RunCommands commandDelegate, UpdateDelegate updateDelegate, string sourceFolder, ResourceManager resources, CopyFilesDelegate copyFilesDelegate = null, DevicePersistentInfoUpdater devicePersistentInfoUpdater = null)
        {
            logLocker = new ReaderWriterLockSlim();
            componentVersionCacheFileLocker = new ReaderWriterLockSlim();
            localizationResources = resources;
            this.commandDelegate = commandDelegate;
            this.updateDelegate = updateDelegate;
            SourceFolder = sourceFolder;
            this.deviceLocker = new DeviceLock(commandDelegate, "/rw/lock", 60);
            this.copyFilesDelegate = copyFilesDelegate;

            UpdaterMounts = new List<string>();
            UpdaterMountsLocker = new ReaderWriterLockSlim();
            if (devicePersistentInfoUpdater == null)
                DevicePersistentInfo = new DevicePersistentInfoUpdater(this);
            else
            {
                DevicePersistentInfo = devicePersistentInfoUpdater;
                devicePersistentInfoUpdater.firmware = this;
            }
        }

        protected MatroxSv2Firmware()
        {
        }
        #endregion

        #region Properties
        public static bool Rebrand
        {
            get;
            set;
        }

        /// <summary>
        /// When not -1, this value replaces the device's hardware revision whenever no revision is
        /// stored in the persistent info.
        /// </summary>
        public static int DefaultHardwareRevision
        {
            get;
            set;
        }

        /// <summary>
        /// When true, GetComponentVersion skips the extracted-size check of file system images and
        /// always runs the version command.
        /// </summary>
        public static bool OnlyCheckFirmwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// When true, Lock only reports whether the device is currently unlocked and takes no lock,
        /// and Unlock does nothing.
        /// </summary>
        public static bool IgnoreLock
        {
            get;
            set;
        }

        /// <summary>
        /// When true, IsLocked always returns false and Lock takes over a lock held by another
        /// address.
        /// </summary>
        public static bool TakeOverLock
        {
            get;
            set;
        }

        public static bool LogFileSerialNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Written to the firmware "cmd" file whenever SetNextBoot schedules a restart of the
        /// updater.
        /// </summary>
        public static string CommandLine
        {
            get;
            set;
        }

        /// <summary>
        /// Joined to file names by plain concatenation, so it must end with '/'. A folder under
        /// /tmp/ makes UpdateComponentsThread delete each installed update file.
        /// </summary>
        public string SourceFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Set to the detected (or supplied) version of the Primary component during CanUpdate. If
        /// several components are Primary, the last one wins.
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// When true, CanUpdate skips detection and returns the cached result, but it still
        /// rebuilds the group locks and re-reads the update flags.
        /// </summary>
        public bool CanUpdateResultCached
        {
            get;
            set;
        }

        public ProductInformation ProductInformation
        {
            get;
            set;
        }

        public bool ModifyParFile
        {
            get;
            set;
        }

        public bool ModifyParFileRebrand
        {
            get;
            set;
        }

        /// <summary>
        /// When set, detection also dumps ifconfig, lspci and minfo.sh output into the progress
        /// log. It also tars image and read-write file systems to /tmp/firmwareupdate/ once per
        /// serial number and component.
        /// </summary>
        public bool BackupDuringDetection
        {
            get;
            set;
        }

        public DevicePersistentInfoUpdater DevicePersistentInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Polled by CanUpdate while each component version is read. Honouring it resets it to
        /// false.
        /// </summary>
        public bool DetectionAborted
        {
            get;
            set;
        }

        /// <summary>
        /// Device paths this instance mounted or remounted. Both CanUpdate and a successful
        /// PerformUpdate unmount everything listed here and then clear the list.
        /// </summary>
        protected List<string> UpdaterMounts
        {
            get;
            private set;
        }

        protected ReaderWriterLockSlim UpdaterMountsLocker
        {
            get;
            private set;
        }

        protected bool ResetConfiguration
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The total size reported by the shared helper is discarded.
        /// </summary>
        public static List<string> GetRequiredFilesList(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, string sourceFolder, bool includeAllComponentFiles = false)
        {
            long totalFileSize = 0;

            return MatroxSv2FirmwareComponents.GetRequiredFilesList(fileContents, sourceFolder, includeAllComponentFiles, out totalFileSize);
        }

        public List<string> GetRequiredFilesList(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, bool includeAllComponentFiles = false)
        {
            long totalFileSize = 0;

            return MatroxSv2FirmwareComponents.GetRequiredFilesList(fileContents, SourceFolder, includeAllComponentFiles, out totalFileSize);
        }

        public List<string> GetRequiredFilesList(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, bool includeAllComponentFiles, out long totalFileSize)
        {
            return MatroxSv2FirmwareComponents.GetRequiredFilesList(fileContents, SourceFolder, includeAllComponentFiles, out totalFileSize);
        }

        /// <summary>
        /// Decides what must be installed and replaces fileContents.FirmwareComponentList with that
        /// ordered list. With a versionList, installed versions come from the caller and the device
        /// is not queried for them. Results: UpdateNotRequired for an empty list,
        /// DeviceCannotBeUpdated for an unsupported revision or an unreachable device or /tmp,
        /// RequiresRestartToContinue when reboots are handled and the root is not partition 3, and
        /// ErrorCommunicationFailed for any exception.
        /// </summary>
        public UpdateReturnState CanUpdate(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, UpdateParameters updateParameters, List<NameValuePair> versionList = null)
        {
            UpdateReturnState decideResult = UpdateReturnState.Success;

            try
            {
                // These flags are taken from updateParameters on every call, including calls that
                // return a cached result.
                updateAllSelectedComponents = (updateParameters & UpdateParameters.UpdateAllSelectedComponents) == UpdateParameters.UpdateAllSelectedComponents;
                ModifyParFileRebrand = (updateParameters & UpdateParameters.ForceParFileUpdate) == UpdateParameters.ForceParFileUpdate;
                BackupDuringDetection = (updateParameters & UpdateParameters.BackupDuringDetection) == UpdateParameters.BackupDuringDetection;
                // The locks must exist before any GetComponentVersion call, because LockItem looks
                // groups up in this list.
                itemLockList = new List<ItemLock>();
                foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.FirmwareComponentList)
                {
                    AddItemLockToList(firmwareComponent.Group);
                    // A PINS component anywhere in the package turns ModifyParFile on; nothing
                    // here turns it back off.
                    if (firmwareComponent.Name.ToUpper().Contains("PINS"))
                        ModifyParFile = true;
                }


                if (CanUpdateResultCached == true)
                {
                    decideResult = cachedCanUpdateResult;
                }
                else
                {
                    percentage = 0;
                    Version = GetResource("Unknown");

                    if (DefaultHardwareRevision == -1)
                    {
                        // The progress display is enabled when the package contains an
                        // FWUPDATER_IMAGE, even if that component is later filtered out.
                        foreach(MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.CompleteFirmwareComponentList)
                        {
                            //Just turn it on if it could be needed
                            if( firmwareComponent.Name=="FWUPDATER_IMAGE")
                            {
                                sv2DisplayProgress=true;
                                break;
                            }

                        }

                    }
                    
                    //Verify hardware revision
                    if (versionList == null)
                    {
                        // Revision precedence: the persistent info, then DefaultHardwareRevision
                        // if set, then the device file, then the package maximum. A non-numeric
                        // stored value throws and ends as ErrorCommunicationFailed.
                        string hwVersion = DevicePersistentInfo.GetValueFromCombinedPersistentInfo(HardwareVersion, null);
                        if (string.IsNullOrWhiteSpace(hwVersion))
                        {
                            if (DefaultHardwareRevision == -1)
                            {
                                List<string> response;
                                RunCommand("cat " + HardwareVersionFile + " ; echo $?", out response);
                                int revision = -1;
                                // RunCommand appends "echo $?", so the last line is the exit
                                // status and the file content precedes it.
                                if (response[response.Count - 1] == "0")
                                {
                                    if (int.TryParse(response[0], out revision))
                                    {
                                        this.ProductInformation.HardwareRevision = revision;
                                    }
                                }

                                // An unreadable revision is treated as the newest the package
                                // supports, so the range check below passes.
                                if (revision == -1)
                                {
                                    this.ProductInformation.HardwareRevision = fileContents.MaximumHardwareVersion;
                                }
                            }
                            else
                            {
                                this.ProductInformation.HardwareRevision = DefaultHardwareRevision;
                            }

                            // Forces the persistent info to be written out even though no
                            // component version changed.
                            DevicePersistentInfo.ComponentListChanged = true;
                            DevicePersistentInfo.CommitChangesToFile(fileContents.DevicePath);
                        }
                        else
                        {
                            this.ProductInformation.HardwareRevision = Convert.ToInt32(hwVersion);
                        }
                    }
                    else
                    {
                        foreach (NameValuePair nameValuePair in versionList)
                        {
                            // The caller's list may use either spelling of the key. Only the first
                            // match is used, and if none matches the previous HardwareRevision is
                            // kept.
                            if(nameValuePair.Name == "Hardware Version" || nameValuePair.Name == HardwareVersion)
                            {
                                this.ProductInformation.HardwareRevision = Convert.ToInt32(nameValuePair.Value);
                                break;
                            }
                        }
                    }
                    // Both bounds are inclusive. For example, with a minimum of 2 and a maximum of
                    // 4, revision 4 is accepted and 5 is not.
                    if (this.ProductInformation.HardwareRevision > fileContents.MaximumHardwareVersion || this.ProductInformation.HardwareRevision < fileContents.MinimumHardwareVersion)
                    {
                        ProgressReport(-200, GetResource("ErrorUnsupported") + GetResource("ErrorUpdateCannotProceed"));
                        decideResult = UpdateReturnState.DeviceCannotBeUpdated;
                    }
                    else
                    {
                        string latestUpdatedComponentVersion = string.Empty;

                        //Check each file against what's in the device
                        if (versionList == null)
                        {
                            string rootMountDevice = GetRootMountDevice();

                                List<string> response;

                                // Slots are aligned with FirmwareComponentList positions,
                                // including children inserted after their parent.
                                // CheckForComponentChildren also uses the slot at the list's
                                // current count as scratch, so the list must stay below 100
                                // entries.
                                string[] currentVersions = new string[100];

                                // The "cl" file is written by SetNextBoot when it schedules a
                                // restart of the updater. Its presence means an update is being
                                // resumed, so the remaining names are rebuilt into a list without
                                // any version check and the result is Success.
                                RunCommand("ls /rw/firmware/cl >& /dev/null ; echo $?", out response);
                                if (response[response.Count - 1] == "0")
                                {
                                    List<MatroxSv2FirmwareComponents.FirmwareComponent> componentListCopy = new List<MatroxSv2FirmwareComponents.FirmwareComponent>();
                                    RunCommand("cat /rw/firmware/cl", out response);
                                    //We've rebooted, continue with the list of components left from before
                                    foreach (string lineAction in response)
                                    {
                                        // Skips the exit-status line appended by RunCommand. A
                                        // component literally named "0" would be skipped as well.
                                        if (lineAction != "0")
                                        {
                                            bool updateFound = false;
                                            //Find the update
                                            foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.FirmwareComponentList)
                                            {
                                                if (lineAction == firmwareComponent.Name)
                                                {
                                                    updateFound = true;
                                                    componentListCopy.Add(firmwareComponent);
                                                    CheckForComponentChildren(componentListCopy, fileContents.DevicePath, componentListCopy.Count - 1, rootMountDevice, true);
                                                    break;
                                                }
                                            }
                                            if (!updateFound)
                                            {
                                                //Check if the update is already in the list because it was a parent
                                                bool isAlreadyInList = false;
                                                // A child may already have been added while an
                                                // earlier parent line was expanded.
                                                foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponentLookingForParent in componentListCopy)
                                                {
                                                    if (firmwareComponentLookingForParent.Name == lineAction)
                                                    {
                                                        isAlreadyInList = true;
                                                        break;
                                                    }
                                                }
                                                if (!isAlreadyInList)
                                                {
                                                    //Check if we need to go deeper to find any required or child components
                                                    foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.FirmwareComponentList)
                                                    {
                                                        if (MatroxSv2FirmwareComponents.ComponentContainsChildRecursive(firmwareComponent, lineAction))
                                                        {
                                                            // Cleared so the parent's children are enumerated
                                                            // again, this time filtered to the one named child.
                                                            firmwareComponent.ChildrenFound = false;
                                                            int firmwareComponentIndex = -1;
                                                            if (componentListCopy.Contains(firmwareComponent))
                                                            {
                                                                firmwareComponentIndex = componentListCopy.IndexOf(firmwareComponent);
                                                            }
                                                            if (firmwareComponentIndex == -1)
                                                            {
                                                                // The parent is added only long enough to expand the
                                                                // named child after it, then removed so that only
                                                                // the child stays in the resumed list.
                                                                componentListCopy.Add(firmwareComponent);
                                                                CheckForComponentChildren(componentListCopy, fileContents.DevicePath, componentListCopy.Count - 1, rootMountDevice, true, lineAction);
                                                                componentListCopy.Remove(firmwareComponent);
                                                            }
                                                            else
                                                            {
                                                                CheckForComponentChildren(componentListCopy, fileContents.DevicePath, firmwareComponentIndex, rootMountDevice, true, lineAction);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    fileContents.FirmwareComponentList = componentListCopy;
                                    decideResult = UpdateReturnState.Success;
                                }
                                else if (CanCreateTempFolders())
                                {
                                    //Check if device exists first
                                    bool deviceExists = false;
                                    // An empty DevicePath means there is no block device to probe,
                                    // so the device is assumed present.
                                    if (string.IsNullOrWhiteSpace(fileContents.DevicePath))
                                    {
                                        deviceExists = true;
                                    }
                                    else
                                    {
                                        RunCommand("ls " + fileContents.DevicePath + " ; echo $?", out response);
                                        deviceExists = (response[response.Count - 1] == "0");
                                    }

                                    if (deviceExists)
                                    {
                                        if (fileContents.FirmwareComponentList.Count == 0)
                                        {
                                            decideResult = UpdateReturnState.UpdateNotRequired;
                                        }
                                        else
                                        {
                                            if (BackupDuringDetection)
                                            {
                                                ProgressReport(-1, "ifconfig:", false);
                                                RunCommand("ifconfig", out response);
                                                foreach (string responseLine in response)
                                                {
                                                    ProgressReport(-1, responseLine, false);
                                                }

                                                ProgressReport(-1, "lspci:", false);
                                                RunCommand("lspci", out response);
                                                foreach (string responseLine in response)
                                                {
                                                    ProgressReport(-1, responseLine, false);
                                                }

                                                ProgressReport(-1, "minfo.sh:", false);
                                                RunCommand("/usr/local/bin/minfo.sh", out response);
                                                foreach (string responseLine in response)
                                                {
                                                    ProgressReport(-1, responseLine, false);
                                                }
                                            }

                                            // Filled once per instance. Every line except the
                                            // trailing exit status is a broadcast-capable IPv4
                                            // address.
                                            if (addressList == null)
                                            {
                                                addressList = new List<string>();
                                                RunCommand("ifconfig | grep 'inet addr:' | grep 'Bcast:' | cut -f2 -d':' | cut -f1 -d' ' ; echo $?", out response);
                                                if (response.Count > 1)
                                                {
                                                    for (int addressIndex = 0; addressIndex < (response.Count - 1); addressIndex++)
                                                    {
                                                        addressList.Add(response[addressIndex].Trim());
                                                    }
                                                }
                                            }

                                            List<MatroxSv2FirmwareComponents.FirmwareComponent> firmwareComponentListCopy = new List<MatroxSv2FirmwareComponents.FirmwareComponent>();

                                            //range is from 0 to 100
                                            int componentListCount = fileContents.FirmwareComponentList.Count;

                                            for (int index = 0; index < fileContents.FirmwareComponentList.Count; index++)
                                            {
                                                var indexCopy = index;
                                                if (!string.IsNullOrWhiteSpace(fileContents.FirmwareComponentList[index].Name))
                                                {
                                                    // Each read runs on its own thread only so that
                                                    // DetectionAborted can be polled every millisecond.
                                                    // The reads still happen one after another.
                                                    Thread getComponentVersionThread = new Thread(() => this.GetComponentVersion(
                                                  fileContents.FirmwareComponentList[indexCopy],
                                                  fileContents.DevicePath,
                                                  rootMountDevice,
                                                  out currentVersions[indexCopy]));
                                                    getComponentVersionThread.Start();
                                                    while (getComponentVersionThread.IsAlive)
                                                    {
                                                        Thread.Sleep(1);
                                                        if (DetectionAborted)
                                                        {
                                                            getComponentVersionThread.Abort();
                                                            break;
                                                        }
                                                    }

                                                    // An abort returns without caching a result and
                                                    // leaves FirmwareComponentList unchanged.
                                                    if (DetectionAborted)
                                                    {
                                                        DetectionAborted = false;
                                                        return UpdateReturnState.ErrorCommunicationFailed;
                                                    }
                                                }
                                            }

                                            // Each component reported below adds this share to the
                                            // progress. For example, 3 components give 33 each,
                                            // for 99 in total. The list cannot be empty here
                                            // because an empty list was answered earlier.
                                            int percentageWeight = 100 / componentListCount;
                                            // The loop re-reads Count because
                                            // CheckForComponentChildren inserts children right
                                            // after their parent. Those children are visited here
                                            // with their versions already shifted into matching
                                            // slots.
                                            for (int index = 0; index < fileContents.FirmwareComponentList.Count; index++)
                                            {
                                                if(string.IsNullOrWhiteSpace(fileContents.FirmwareComponentList[index].Name))
                                                    continue;

                                                MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent = fileContents.FirmwareComponentList[index];

                                                if (MatroxSv2FirmwareComponents.IsComponentTargetedMatch(firmwareComponent, this.ProductInformation))
                                                {
                                                    string currentVersion = currentVersions[index];

                                                    bool versionMatch = MatroxSv2FirmwareComponents.ComponentVersionMatch(firmwareComponent, currentVersion);
                                                    // UnknownVersionDetected stays set only when it was
                                                    // already set, the version string is valid and the
                                                    // version does not match. An invalid version is
                                                    // replaced by the "Unknown" resource text.
                                                    if (ValidateVersionString(ref currentVersion, firmwareComponent))
                                                    {
                                                        firmwareComponent.UnknownVersionDetected &= !versionMatch;
                                                    }

                                                    // The cache lock is skipped because detection here
                                                    // runs one component at a time.
                                                    UpdateComponentVersionCacheFile(firmwareComponent, currentVersion, true);

                                                    if (firmwareComponent.ComponentImportance == MatroxSv2FirmwareComponents.Importance.Primary)
                                                    {
                                                        latestUpdatedComponentVersion = firmwareComponent.VersionList[0];
                                                        Version = currentVersion;
                                                    }
                                                    //Another check because a sub-component can be a required or parent node of another sub component
                                                    if (!firmwareComponentListCopy.Contains(firmwareComponent))
                                                    {
                                                        bool updateComponent = true;

                                                        // A production update never selects HMC, PINS or
                                                        // FPGA components, even when their versions differ.
                                                        if((updateParameters & UpdateParameters.ProductionUpdate) == UpdateParameters.ProductionUpdate)
                                                        {
                                                            updateComponent = 
                                                                firmwareComponent.Name != "HMC" && 
                                                                !firmwareComponent.Name.ToUpper().Contains("PINS") &&
                                                                !firmwareComponent.Name.Contains("FPGA") ;
                                                            

                                                        }
                                                        
                                                        if(updateComponent)
                                                        {

                                                            // A version is shown only when the expected version
                                                            // is longer than two characters, the condition is
                                                            // not DoesNotEqual, and the component is not a
                                                            // partition.
                                                            bool showVersionInfo = (firmwareComponent.RequiresUpdateCondition != MatroxSv2FirmwareComponents.UpdateToCondition.DoesNotEqual && firmwareComponent.VersionList[0].Length > 2 && !(firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation));

                                                            //We now apply system update to all components
                                                            if ( (updateAllSelectedComponents && !(firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation))
                                                                || (!versionMatch || ((firmwareComponent.Name.ToUpper().Contains("PINS") || firmwareComponent.Name.ToUpper().Contains("HOSTNAME")) && ModifyParFileRebrand)) )
                                                            {
                                                                if (showVersionInfo)
                                                                {
                                                                    ProgressReport(percentageWeight, GetResource("ComponentRequiresUpdateVersion").Replace("%name%", firmwareComponent.FriendlyName).Replace("%version%", currentVersion));
                                                                }
                                                                else
                                                                {
                                                                    ProgressReport(percentageWeight, GetResource("ComponentRequiresUpdate").Replace("%name%", firmwareComponent.FriendlyName));
                                                                }
                                                                firmwareComponentListCopy.Add(firmwareComponent);
                                                                // Pulls in the components this one requires after
                                                                // it, and inserts those it requires before it.
                                                                IncludeRequiredComponents(firmwareComponent, ref firmwareComponentListCopy, fileContents.FirmwareComponentList, fileContents.DevicePath, rootMountDevice);
                                                            }
                                                            else
                                                            {
                                                                if (showVersionInfo)
                                                                {
                                                                    ProgressReport(percentageWeight, GetResource("ComponentDoesNotRequireUpdateVersion").Replace("%name%", firmwareComponent.FriendlyName).Replace("%version%", currentVersion));
                                                                }
                                                                else
                                                                {
                                                                    ProgressReport(percentageWeight, GetResource("ComponentDoesNotRequireUpdate").Replace("%name%", firmwareComponent.FriendlyName));
                                                                }

                                                                //Make note where it would need to go into
                                                                firmwareComponent.RequiredBeforeIndex = firmwareComponentListCopy.Count;
                                                            }

                                                        }

                                                    }
                                                    // Children are enumerated only when the parent is
                                                    // current or can report children while outdated.
                                                    // Otherwise they are found after the parent is
                                                    // installed, because UpdateComponentsThread calls
                                                    // CheckForComponentChildren.
                                                    if (versionMatch || firmwareComponent.CanDetectChildrenWhenOutdated)
                                                    {
                                                        CheckForComponentChildren(fileContents.FirmwareComponentList, fileContents.DevicePath, index, rootMountDevice, ref currentVersions);
                                                    }
                                                    else
                                                    {
                                                        foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponentChild in firmwareComponent.ChildPrototypeList)
                                                        {
                                                            ProgressReport(percentageWeight, GetResource("DelayedDetection").Replace("%name%", firmwareComponent.FriendlyName).Replace("%child%", firmwareComponentChild.FriendlyName));
                                                        }
                                                    }
                                                }
                                            }
                                            // Writes out the versions collected by
                                            // UpdateComponentVersionCacheFile during this pass.
                                            DevicePersistentInfo.CommitChangesToFile(fileContents.DevicePath);
                                            fileContents.FirmwareComponentList = firmwareComponentListCopy;
                                        }
                                    }
                                    else
                                    {
                                        ProgressReport(-200, GetResource("ErrorCannotAccessFlashDevice") + GetResource("ErrorUpdateCannotProceed"));
                                        decideResult = UpdateReturnState.DeviceCannotBeUpdated;
                                    }

                                    //Check if result is for real
                                    if (decideResult == UpdateReturnState.Success)
                                    {
                                        if (fileContents.FirmwareComponentList.Count == 0)
                                        {
                                            decideResult = UpdateReturnState.UpdateNotRequired;
                                        }
                                    }
                                }
                                else
                                {
                                    ProgressReport(-200, GetResource("ErrorCannotAccessTmpFolder") + GetResource("ErrorUpdateCannotProceed"));
                                    decideResult = UpdateReturnState.DeviceCannotBeUpdated;
                                }

                            //Check if our administrative partition is mounted and requires reboot because we are mounted
                            //on a non-administrative SD partition
                            if (decideResult == UpdateReturnState.Success && handleReboots == true && rootMountDevice.EndsWith("3") == false)
                            {
                                decideResult = UpdateReturnState.RequiresRestartToContinue;
                            }
                        }
                        else
                        {
                            // Here only a non-Optional component makes an update required. A list
                            // holding only Optional components therefore ends as
                            // UpdateNotRequired, although the list is still replaced.
                            bool updateIsRequired = updateAllSelectedComponents;
                            string noVersion = GetResource("Unknown");

                            List<MatroxSv2FirmwareComponents.FirmwareComponent> newFileContentsList = new List<MatroxSv2FirmwareComponents.FirmwareComponent>();
                            foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.FirmwareComponentList)
                            {
                                if (MatroxSv2FirmwareComponents.IsComponentTargetedMatch(firmwareComponent, this.ProductInformation))
                                {
                                    bool showVersionInfo = (firmwareComponent.RequiresUpdateCondition != MatroxSv2FirmwareComponents.UpdateToCondition.DoesNotEqual && firmwareComponent.VersionList[0].Length > 2 && !(firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation));

                                    string newFileContentsVersion = noVersion;
                                    foreach (NameValuePair fileContentsPair in versionList)
                                    {
                                        // Names are compared case-insensitively, and entries equal
                                        // to the "Unknown" text are ignored. If several entries
                                        // match, the last one wins.
                                        if (fileContentsPair.Name.ToUpper() == firmwareComponent.Name.ToUpper() && fileContentsPair.Value != noVersion)
                                        {
                                            newFileContentsVersion = fileContentsPair.Value;
                                        }
                                    }
                                    if (firmwareComponent.ComponentImportance == MatroxSv2FirmwareComponents.Importance.Primary)
                                    {
                                        latestUpdatedComponentVersion = firmwareComponent.VersionList[0];
                                        Version = newFileContentsVersion;
                                    }
                                    //Another check because a sub-component can be a required or parent node of another sub component
                                    if (!newFileContentsList.Contains(firmwareComponent))
                                    {
                                        //We now apply system update to all components
                                        if (!updateAllSelectedComponents || firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation)
                                        {
                                            // A matching version is skipped unless the component
                                            // is PINS or HOSTNAME and a PAR rebrand is forced.
                                            if (MatroxSv2FirmwareComponents.ComponentVersionMatch(firmwareComponent, newFileContentsVersion) == true && ((firmwareComponent.Name.ToUpper().Contains("PINS") == false && firmwareComponent.Name.ToUpper().Contains("HOSTNAME") == false) || ModifyParFileRebrand == false))
                                            {
                                                if (showVersionInfo)
                                                {
                                                    ProgressReport(-1, GetResource("ComponentDoesNotRequireUpdateVersion").Replace("%name%", firmwareComponent.FriendlyName).Replace("%version%", newFileContentsVersion));
                                                }
                                                else
                                                {
                                                    ProgressReport(-1, GetResource("ComponentDoesNotRequireUpdate").Replace("%name%", firmwareComponent.FriendlyName));
                                                }
                                                continue;
                                            }
                                        }
                                        if (firmwareComponent.ComponentImportance != MatroxSv2FirmwareComponents.Importance.Optional)
                                        {
                                            updateIsRequired = true;
                                        }
                                        if (showVersionInfo)
                                        {
                                            ProgressReport(-1, GetResource("ComponentRequiresUpdateVersion").Replace("%name%", firmwareComponent.FriendlyName).Replace("%version%", newFileContentsVersion));
                                        }
                                        else
                                        {
                                            ProgressReport(-1, GetResource("ComponentRequiresUpdate").Replace("%name%", firmwareComponent.FriendlyName));
                                        }
                                        newFileContentsList.Add(firmwareComponent);
                                        // No root device is passed, so required components are
                                        // reported without reading their versions from the device.
                                        IncludeRequiredComponents(firmwareComponent, ref newFileContentsList, fileContents.FirmwareComponentList, fileContents.DevicePath, null);
                                    }
                                }
                            }
                            fileContents.FirmwareComponentList = newFileContentsList;
                            //Check if result is for real
                            if (!updateIsRequired)
                            {
                                decideResult = UpdateReturnState.UpdateNotRequired;
                            }
                        }


                        if (decideResult == UpdateReturnState.Success)
                        {
                            if (string.IsNullOrWhiteSpace(latestUpdatedComponentVersion) == false)
                            {
                                ProgressReport(-1, GetResource("FirmwareVersionUpdate").Replace("%current%", this.Version).Replace("%new%", latestUpdatedComponentVersion));
                            }

                        }
                        else
                        {
                            ProgressReport(-1, GetResource("FirmwareVersionNoUpdate").Replace("%current%", this.Version));
                        }
                    }

                    // The cache is written only on this path. Aborts and exceptions leave the
                    // previous cache state as it was.
                    CanUpdateResultCached = true;
                    cachedCanUpdateResult = decideResult;

                    if (decideResult == UpdateReturnState.Success)
                    {
                        ProgressReport(100, GetResource("UpdateRequired"));
                    }
                }

                // Mounts made during detection are undone on every normal return, including cached
                // ones. After an exception they stay mounted.
                if (UpdaterMounts.Count > 0)
                {
                    foreach (string partition in UpdaterMounts.ToArray())
                    {
                        DismountPartition(partition);
                    }
                }
                UpdaterMounts.Clear();
            }
            catch (Exception)
            {
                decideResult = UpdateReturnState.ErrorCommunicationFailed;
            }

            return decideResult;
        }

        /// <summary>
        /// Uses a throw-away 100-slot version array; the versions read for the children are
        /// discarded.
        /// </summary>
        public void CheckForComponentChildren(List<MatroxSv2FirmwareComponents.FirmwareComponent> firmwareComponentList, string devicePath, int componentIndex, string rootMountDevice, bool onlyAddIfUpdateRequired, string requiredComponent = null)
        {
            string[] currentVersions = new string[100];
            this.CheckForComponentChildren(firmwareComponentList, devicePath, componentIndex, rootMountDevice, ref currentVersions, onlyAddIfUpdateRequired, requiredComponent);
        }

        /// <summary>
        /// Expands the parent at componentIndex by running each child prototype's index-list
        /// command. Each reported index becomes a copy of the prototype, inserted after the parent
        /// and its earlier siblings, with currentVersions shifted to stay aligned. A parent is
        /// expanded only once, because ChildrenFound is set. With requiredComponent set, only the
        /// child of that exact name is added.
        /// </summary>
        public void CheckForComponentChildren(List<MatroxSv2FirmwareComponents.FirmwareComponent> firmwareComponentList, string devicePath, int componentIndex, string rootMountDevice, ref string[] currentVersions, bool onlyAddIfUpdateRequired = false, string requiredComponent = null)
        {
            MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent = firmwareComponentList[componentIndex];
            if (firmwareComponent.ChildPrototypeList.Count > 0 && !firmwareComponent.ChildrenFound)
            {
                List<string> response;
                List<MatroxSv2FirmwareComponents.FirmwareComponent> childComponents = new List<MatroxSv2FirmwareComponents.FirmwareComponent>();
                foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponentChild in firmwareComponent.ChildPrototypeList)
                {
                    // Targeting is checked on the parent. When it does not match, the parent is
                    // marked as expanded with no children.
                    if (MatroxSv2FirmwareComponents.IsComponentTargetedMatch(firmwareComponent, this.ProductInformation))
                    {
                        RunCommand(firmwareComponentChild.PrototypeIndexListCommand.Replace("%tools%", ToolsFolder).Replace("%parentindex%", firmwareComponent.ChildIndex), out response);
                        // At least one index line plus an exit status of "0" is required.
                        // Otherwise ChildrenFound stays false and a later call tries again.
                        if (response.Count > 1 && response[response.Count - 1] == "0")
                        {
                            firmwareComponent.ChildrenFound = true;
                            for (int responseIndex = 0; responseIndex < response.Count - 1; responseIndex++)
                            {
                                string childIndex = response[responseIndex].Trim();
                                if (!string.IsNullOrWhiteSpace(childIndex))
                                {
                                    MatroxSv2FirmwareComponents.FirmwareComponent childComponent = MatroxSv2FirmwareComponents.FirmwareComponent.Copy(firmwareComponentChild);
                                    // For example, prototype "X" with index "2" becomes "X-2" / "X
                                    // 2". With AppendParentName and parent index "1" it becomes
                                    // "X-2-1" / "X 2 (1)".
                                    if (childComponent.AppendIndex)
                                    {
                                        childComponent.FriendlyName = childComponent.FriendlyName + " " + childIndex;
                                        childComponent.Name = childComponent.Name + "-" + childIndex;
                                    }
                                    if (childComponent.AppendParentName)
                                    {
                                        childComponent.FriendlyName = childComponent.FriendlyName + " (" + firmwareComponent.ChildIndex + ")";
                                        childComponent.Name = childComponent.Name + "-" + firmwareComponent.ChildIndex;
                                    }
                                    childComponent.ChildIndex = childIndex;
                                    childComponent.UpdateFileName = childComponent.UpdateFileName.Replace("%index%", childIndex);
                                    childComponent.PrototypeIndexListCommand = string.Empty;

                                    if (childComponent is MatroxSv2FirmwareComponents.FileSystemComponent)
                                    {
                                        MatroxSv2FirmwareComponents.FileSystemComponent childFileSystemComponent = (MatroxSv2FirmwareComponents.FileSystemComponent)childComponent;
                                        childFileSystemComponent.VersionCommand = childFileSystemComponent.VersionCommand.Replace("%index%", childIndex).Replace("%parentindex%", firmwareComponent.ChildIndex).Replace("%source%", SourceFolder);

                                        if (childComponent is MatroxSv2FirmwareComponents.ScriptComponent)
                                        {
                                            MatroxSv2FirmwareComponents.ScriptComponent childChildScriptComponent = (MatroxSv2FirmwareComponents.ScriptComponent)childComponent;

                                            childChildScriptComponent.Command = childChildScriptComponent.Command.Replace("%index%", childIndex).Replace("%parentindex%", firmwareComponent.ChildIndex);
                                        }
                                    }
                                    // The slot just past the last list entry is scratch for the
                                    // new child's version; its value is moved into place below.
                                    GetComponentVersion(childComponent, devicePath, rootMountDevice, out currentVersions[firmwareComponentList.Count]);
                                    bool addComponent = true;
                                    if (onlyAddIfUpdateRequired)
                                    {
                                        if (string.IsNullOrEmpty(requiredComponent))
                                        {
                                            addComponent = !MatroxSv2FirmwareComponents.ComponentVersionMatch(childComponent, currentVersions[firmwareComponentList.Count]) || updateAllSelectedComponents;
                                        }
                                        else
                                        {
                                            addComponent = childComponent.Name == requiredComponent;
                                        }
                                    }
                                    if (addComponent)
                                    {
                                        childComponents.Add(childComponent);
                                        string originalVersion = currentVersions[firmwareComponentList.Count];
                                        // Shifts versions up one slot from the insert position.
                                        // For example, with 6 entries and the parent at 2, the
                                        // first child goes to 3: v[6]=v[5], v[5]=v[4], v[4]=v[3],
                                        // then v[3] gets the saved version.
                                        for (int i = firmwareComponentList.Count; i > componentIndex + childComponents.Count; i--)
                                        {
                                            {
                                                currentVersions[i] = currentVersions[i - 1];
                                            }
                                        }
                                        currentVersions[componentIndex + childComponents.Count] = originalVersion;
                                        firmwareComponentList.Insert(componentIndex + childComponents.Count, childComponent);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(requiredComponent) && MatroxSv2FirmwareComponents.ComponentContainsChildRecursive(childComponent, requiredComponent))
                                    {
                                        addComponent = true;
                                        foreach (MatroxSv2FirmwareComponents.FirmwareComponent existingFirmwareComponent in firmwareComponentList)
                                        {
                                            // This is a substring test, so any listed name
                                            // contained in requiredComponent (for example "X"
                                            // inside "X-2") stops the descent.
                                            if (requiredComponent.Contains(existingFirmwareComponent.Name))
                                            {
                                                addComponent = false;
                                                break;
                                            }
                                        }
                                        if (addComponent && !childComponent.ChildrenFound && childComponent.ChildPrototypeList.Count > 0)
                                        {
                                            // The child is added temporarily so the recursive call
                                            // can index it, then removed so that only its matching
                                            // descendants remain.
                                            firmwareComponentList.Add(childComponent);
                                            CheckForComponentChildren(firmwareComponentList, devicePath, firmwareComponentList.Count - 1, rootMountDevice, onlyAddIfUpdateRequired, requiredComponent);
                                            firmwareComponentList.Remove(childComponent);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        firmwareComponent.ChildrenFound = true;
                    }
                }
                if (childComponents.Count > 0)
                {
                    // The parent's progress share is split evenly among the parent and its
                    // children, and the remainder is dropped. For example, 30 with 2 children
                    // gives 10 each.
                    int percentValue = firmwareComponent.Percentage / (childComponents.Count + 1);
                    firmwareComponent.Percentage = percentValue;
                    foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponentChild in childComponents)
                    {
                        firmwareComponentChild.Percentage = percentValue;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the installed version of one component. It makes up to 5 attempts 1 s apart until
        /// the result is non-blank, and leaves null if all attempts fail. The group's write lock is
        /// held for the whole call and released only at the end, so an exception in between leaves
        /// the group locked.
        /// </summary>
        public void GetComponentVersion(MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent, string devicePath, string rootMountDevice, out string currentVersion, bool checkSize = true)
        {
            currentVersion = null;

            LockItem(firmwareComponent.Group, true);
            int retryCount = 5;
            while (retryCount > 0)
            {
                if (firmwareComponent is MatroxSv2FirmwareComponents.FileSystemComponent || firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent || firmwareComponent is MatroxSv2FirmwareComponents.ScriptComponent)
                {
                    // File system images and script components are both handled through the
                    // FileSystemComponent cast.
                    MatroxSv2FirmwareComponents.FileSystemComponent fileFileSystemComponent = (MatroxSv2FirmwareComponents.FileSystemComponent)firmwareComponent;
                    string devicePathMount = string.Empty;
                    if (!string.IsNullOrWhiteSpace(firmwareComponent.Path))
                    {
                        // The running root partition is read in place at "/" instead of being
                        // mounted a second time.
                        if (rootMountDevice == (devicePath + firmwareComponent.Path))
                        {
                            devicePathMount = "/";
                        }
                        else
                        {
                            devicePathMount = MountPartition(devicePath + fileFileSystemComponent.Path, false, 1, fileFileSystemComponent.MountFolder);
                        }
                    }
                    string command = ReplaceCommandVariables(fileFileSystemComponent.VersionCommand, devicePathMount, SourceFolder);
                    bool versionFromPersistentInfo = false;
                    // For rpm queries and service components on a partition other than the running
                    // root, the version comes from the persistent info instead. A blank stored
                    // value still skips the command, so every attempt returns null.
                    if(command.StartsWith("rpm") || firmwareComponent is MatroxSv2FirmwareComponents.ServiceComponent)
                    {
                        if(devicePathMount != "/")
                        {
                            string value = DevicePersistentInfo.GetValueFromCombinedPersistentInfo(fileFileSystemComponent.Name, null);
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                currentVersion = value;
                            }
                            versionFromPersistentInfo = true;
                        }
                    }

                    if (!versionFromPersistentInfo)
                    {
                        List<string> response;

                        bool versionCheck = true;

                        if(BackupDuringDetection && !string.IsNullOrWhiteSpace(devicePathMount))
                        {
                            if(firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent || firmwareComponent.Name.ToUpper() == "READ_WRITE_FILE_SYSTEM")
                            {
                                // The backup is made once: if the archive already exists, the
                                // partition is not archived again.
                                string backupFileName = "/tmp/firmwareupdate/" + ProductInformation.SerialNumber + "-" + firmwareComponent.Name + ".tar.gz";
                                RunCommand("ls " + backupFileName + " >& /dev/null; echo $?", out response);
                                // ls output goes to /dev/null, so the first line is the exit
                                // status.
                                if (response[0] != "0")
                                {
                                    string rootExcluded = string.Empty;
                                    if (devicePathMount == "/")
                                    {
                                        RunCommand("rm -f /tmp/exclude.txt");
                                        List<string> possibleExcludes = new List<string>();
                                        possibleExcludes.Add("dev");
                                        possibleExcludes.Add("media");
                                        possibleExcludes.Add("mnt");
                                        possibleExcludes.Add("proc");
                                        possibleExcludes.Add("run");
                                        possibleExcludes.Add("rw");
                                        possibleExcludes.Add("sys");
                                        possibleExcludes.Add("tmp");
                                        foreach (string possibleExclude in possibleExcludes)
                                        {
                                            RunCommand("ls " + devicePathMount + "/" + possibleExclude + " >& /dev/null; echo $?", out response);
                                            if (response[0] == "0")
                                            {
                                                RunCommand("echo \"" + possibleExclude + "/*\" >> /tmp/exclude.txt");
                                                rootExcluded = "-X /tmp/exclude.txt ";
                                            }
                                        }
                                    }
                                    RunCommand("cd " + devicePathMount + " ; tar " + rootExcluded + "-zcvf " + backupFileName + " ./ ; echo $?", out response);
                                }
                            }
                        }

                        if (firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent)
                        {
                            MatroxSv2FirmwareComponents.FileSystemImageComponent fileSystemComponent = (MatroxSv2FirmwareComponents.FileSystemImageComponent)firmwareComponent;
                            // du -sm reports megabytes, so ExtractedSize is compared in the same
                            // unit. Below 90% the version is not read. For example, with
                            // ExtractedSize 1000, at least 900 is needed. Reading no version means
                            // every attempt stays empty and the image is treated as needing an
                            // update.
                            if (checkSize && fileSystemComponent.ExtractedSize > 0 && OnlyCheckFirmwareVersion == false)
                            {
                                RunCommand("du -sm " + devicePathMount + "/ 2> /dev/null | cut -f1 -d'/'", out response);
                                long backupSize = 0L;
                                if (response != null)
                                {
                                    if (response.Count > 0)
                                    {
                                        // A non-numeric first line makes this conversion throw.
                                        backupSize = System.Convert.ToInt64(response[0].Trim());
                                    }
                                }
                                if (backupSize < (fileSystemComponent.ExtractedSize * 0.9))
                                {
                                    versionCheck = false;
                                }
                            }

                            // A forced PAR rebrand makes the standard file system read as unknown,
                            // so it is reinstalled.
                            if (ModifyParFileRebrand && fileSystemComponent.Name == "STANDARD_FILE_SYSTEM")
                            {
                                versionCheck = false;
                            }

                        }
                        if (versionCheck)
                        {
                            RunCommand(command, out response);
                            // Only an exit-status line, or a blank first line, means the command
                            // detected nothing.
                            if(response.Count == 1 || string.IsNullOrWhiteSpace(response[0]))
                            {
                                if(firmwareComponent.Name.Contains("FPGA"))
                                {
                                    //An undetected FPGA has to be updated before the PMC.
                                    updateFpgaBeforePmc = true;
                                }

                            }
                            
                            if (response[response.Count - 1] == "0")
                            {
                                if (firmwareComponent.Name.Contains("EDID") && firmwareComponent.Name != "EDID_MICROCONTROLLER" && firmwareComponent.Name != "EDID")
                                {
                                    //The version string is actually a percentage
                                    currentVersion = response[0] == "0" ? firmwareComponent.VersionList[0] : "Unknown";
                                }
                                else
                                {
                                    currentVersion = response[0];
                                }
                            }
                            else if (!string.IsNullOrWhiteSpace(fileFileSystemComponent.LegacyVersionCommand))
                            {
                                // The legacy command runs only when the main command exits
                                // non-zero. %mount% is left in place when nothing was mounted.
                                string versionCommand = fileFileSystemComponent.LegacyVersionCommand.Replace("%tools%", ToolsFolder);
                                if (!string.IsNullOrWhiteSpace(devicePathMount))
                                {
                                    versionCommand = versionCommand.Replace("%mount%", devicePathMount);
                                }

                                RunCommand(versionCommand, out response);
                                if (response[response.Count - 1] == "0")
                                {
                                    currentVersion = response[0];
                                }
                            }
                        }
                    }
                }
                else if (firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation)
                {
                    // A partition's "version" is its size in fdisk sectors (end minus start).
                    int partitionSize = GetPartitionSize(devicePath, firmwareComponent.Path);

                    // "+N" means at least N sectors. A larger partition reports "+N" itself so
                    // that it matches; a smaller one reports its actual size.
                    if (firmwareComponent.VersionList[0].StartsWith("+"))
                    {
                        int minimumPartitionSize = Convert.ToInt32(firmwareComponent.VersionList[0].Substring(1));
                        if (partitionSize > minimumPartitionSize)
                        {
                            currentVersion = firmwareComponent.VersionList[0];
                        }
                        else
                        {
                            currentVersion = partitionSize.ToString();
                        }
                    }
                    else
                    {
                        currentVersion = partitionSize.ToString();
                    }
                }
                else if (firmwareComponent is MatroxSv2FirmwareComponents.NetworkAddress)
                {
                    MatroxSv2FirmwareComponents.NetworkAddress networkComponent = (MatroxSv2FirmwareComponents.NetworkAddress)firmwareComponent;

                    // The version is the current IPv4 address. It stays null, and the read is
                    // retried, while the interface has none.
                    GetNetworkAddress(networkComponent);
                    currentVersion = networkComponent.CurrentAddress;
                }
                else if (firmwareComponent is MatroxSv2FirmwareComponents.ServiceComponent)
                {
                    MatroxSv2FirmwareComponents.ServiceComponent serviceComponent = (MatroxSv2FirmwareComponents.ServiceComponent)firmwareComponent;
                    List<string> commandResponse = null;
                    string serviceComponentValue = null;
                    // Each service maps to mask, disable or enable from its "Loaded:" line. If the
                    // services disagree, the result is "unknown". A service whose output has no
                    // such line repeats the previous service's value.
                    foreach (string serviceComponentName in serviceComponent.ServiceNameList)
                    {
                        RunCommand("systemctl status " + serviceComponentName, out commandResponse);
                        foreach (string status in commandResponse)
                        {
                            if (status.Contains("Loaded:"))
                            {
                                if (status.Contains("masked (/dev/null)"))
                                {
                                    serviceComponentValue = "mask";
                                    break;
                                }
                                else if (status.Contains("disabled; "))
                                {
                                    serviceComponentValue = "disable";
                                    break;
                                }

                                serviceComponentValue = "enable";
                                break;
                            }
                        }
                        if (string.IsNullOrWhiteSpace(currentVersion))
                        {
                            currentVersion = serviceComponentValue;
                        }
                        else if (currentVersion != serviceComponentValue)
                        {
                            currentVersion = "unknown";
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(currentVersion))
                {
                    break;
                }
                // Each failed attempt costs one second, so an undetectable component holds its
                // group lock for at least 5 s.
                retryCount--;
                Thread.Sleep(1000);
            }
            LockItem(firmwareComponent.Group, false);
        }

        /// <summary>
        /// Returns how many leading components can be installed in the current boot. 0 means a
        /// restart must come before the first one, and an empty list returns 1. Deferrable
        /// components that need a different boot are moved to the end of the list, together with
        /// their RequiredAfter followers.
        /// </summary>
        public int ComponentRequiresRestart(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, bool handleReboots)
        {
            if (fileContents.FirmwareComponentList.Count == 0)
            {
                return 1;
            }

            bool restartDone = false;
            string rootMountDevice = GetRootMountDevice();
            int i = 0;
            // The loop variable is the result. A break leaves it at the component that stops the
            // batch, and a full pass leaves it equal to Count.
            for (; !restartDone && (i < fileContents.FirmwareComponentList.Count); i++)
            {
                MatroxSv2FirmwareComponents.FirmwareComponent component = fileContents.FirmwareComponentList[i];

                //If the RebootAfterUpdate is enabled go to the next component and set RebootRequired to true
                if (component.RebootAfterUpdate && (i < fileContents.FirmwareComponentList.Count - 1))
                {
                    fileContents.FirmwareComponentList[i + 1].RebootRequired = true;
                }

                bool rebootRequired = false;
                bool maintenanceRebootRequired = false;
                // These components cannot be written while their partition is the running root. A
                // boot into maintenance is requested unless the partition ends in "1".
                if (component.MustUpdateWhileNotCurrentBoot || component is MatroxSv2FirmwareComponents.FileSystemImageComponent)
                {
                    if (rootMountDevice == (fileContents.DevicePath + component.Path))
                    {
                        rebootRequired = true;
                        maintenanceRebootRequired = !component.Path.EndsWith("1");
                    }
                }
                // These components must be written while their partition is the running root. A
                // boot into maintenance is requested only when that partition ends in "1".
                if (component.MustUpdateWhileCurrentBoot)
                {
                    if (rootMountDevice != (fileContents.DevicePath + component.Path))
                    {
                        rebootRequired = true;
                        maintenanceRebootRequired = component.Path.EndsWith("1");
                    }
                }

                if (rebootRequired)
                {
                    bool performLater = false;
                    // A component is deferred only while some later component cannot be deferred,
                    // so a tail of deferrable components stops moving.
                    if (component.CanBePerformedLater)
                    {
                        for (int index2 = i + 1; index2 < fileContents.FirmwareComponentList.Count; index2++)
                        {
                            if (!fileContents.FirmwareComponentList[index2].CanBePerformedLater)
                            {
                                performLater = true;
                                break;
                            }
                        }
                    }
                    if (performLater)
                    {
                        ProgressReport(-1, GetResource("UpdateComponentLast").Replace("%name%", component.FriendlyName), true);
                        fileContents.FirmwareComponentList.RemoveAt(i);
                        fileContents.FirmwareComponentList.Add(component);
                        // The slot now holds the next component, so it is examined again.
                        i--;
                        foreach (string requiredAfterComponent in component.RequiredAfterList)
                        {
                            for (int j = 0; j < fileContents.FirmwareComponentList.Count; j++)
                            {
                                if (fileContents.FirmwareComponentList[j].Name == requiredAfterComponent)
                                {
                                    MatroxSv2FirmwareComponents.FirmwareComponent actualRequiredAfterComponent = fileContents.FirmwareComponentList[j];
                                    fileContents.FirmwareComponentList.RemoveAt(j);
                                    fileContents.FirmwareComponentList.Add(actualRequiredAfterComponent);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A reboot is scheduled only when the blocking component is first.
                        // Otherwise the batch ends so the components before it can run first.
                        if (i == 0)
                        {
                            ProgressReport(-1, GetResource("MustRebootToUpdateComponent").Replace("%name%", component.FriendlyName), true);

                            SetNextBoot(maintenanceRebootRequired, handleReboots, fileContents);
                        }
                        restartDone = true;
                        break;
                    }
                }

                //If the RebootRequired is enabled
                if (component.RebootRequired)
                {
                    // A component flagged RebootRequired ends the batch at its index. At index 0
                    // the method returns 0, which makes PerformUpdate restart.
                    if (i != 0)
                    {
                        break;
                    }
                    else
                    {
                        ProgressReport(-1, GetResource("MustRebootToUpdateComponent").Replace("%name%", component.FriendlyName), true);
                    }
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// Installs the list prepared by CanUpdate, in batches that end at reboot points. When
        /// reboots are handled, the remaining list is written by SetNextBoot so CanUpdate can
        /// resume it after the restart. Returns RequiresRestartToContinue, CanContinueUpdate,
        /// MissingSourceFiles, AbortedComponentUpdateFailed or Success.
        /// </summary>
        public UpdateReturnState PerformUpdate(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, UpdateParameters updateParameters, bool handleReboots = true)
        {
            string rootMountDevice = GetRootMountDevice();

            this.fileContents = fileContents;

            this.handleReboots = handleReboots;

            foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.CompleteFirmwareComponentList)
            {
                if(firmwareComponent.Name == "POWER_MICROCONTROLLER")
                {
                    // The returned value is discarded; the call is made only when the package
                    // contains a POWER_MICROCONTROLLER component.
                    DevicePersistentInfo.GetValueFromCombinedPersistentInfo("PMCSETTING", string.Empty);
                    break;
                }
            }

            bool rootMountDeviceChange = false;
            bool addressChange = false;

            ModifyParFileRebrand = (updateParameters & UpdateParameters.ForceParFileUpdate) == UpdateParameters.ForceParFileUpdate;
            ResetConfiguration = (updateParameters & UpdateParameters.ResetConfigurationSettings) == UpdateParameters.ResetConfigurationSettings;
            bool testTools = (updateParameters & UpdateParameters.TestTools) == UpdateParameters.TestTools;
            string maintenanceFileSystemMountPath = null;

            if (handleReboots)
            {
                // For example, "/dev/sda" gives "/dev/sda2", and "/dev/mmcblk0" gives
                // "/dev/mmcblk0p2".
                string adminPartition = fileContents.DevicePath.StartsWith("/dev/sd") ? "2" : "p2";

                maintenanceFileSystemMountPath = MountPartition(fileContents.DevicePath + adminPartition, true);
                usbUpdate = (updateParameters & UpdateParameters.NotifyUsbBeforeReboot) == UpdateParameters.NotifyUsbBeforeReboot;
                // A "usb" marker left by an earlier pass keeps the USB flag set across reboots.
                if (!usbUpdate)
                {
                    List<string> response = null;
                    RunCommand("ls /rw/firmware/usb ; echo $?", out response);

                    if (response[response.Count - 1] == "0")
                    {
                        usbUpdate = true;
                    }
                }
            }
            if (ResetConfiguration == true)
            {
                addressChange = true;
            }

            // Runs only on the first call for this instance. After a reboot, progress and the
            // total component count are restored from the "cc" and "ct" files.
            if (totalComponentCount == 0)
            {
                percentage = 0;
                int next = 0;
                if (handleReboots == true)
                {
                    if (string.IsNullOrWhiteSpace(maintenanceFileSystemMountPath))
                    {
                        totalComponentCount = fileContents.FirmwareComponentList.Count;
                    }
                    else
                    {
                        List<string> response = null;

                        RunCommand("cat " + maintenanceFileSystemMountPath + "/firmware/cc", out response);
                        int storedNext = 0;
                        if (Int32.TryParse(response[0], out storedNext))
                        {
                            next = storedNext;                          
                        }

                        RunCommand("cat " + maintenanceFileSystemMountPath + "/firmware/ct", out response);
                        int storedComponentCount = 0;
                        if ( Int32.TryParse(response[0], out storedComponentCount) )
                        {
                            totalComponentCount = storedComponentCount;                            
                        }
                        else
                        {
                            totalComponentCount = fileContents.FirmwareComponentList.Count;
                        }                       
                    }
                }
                else
                {
                    totalComponentCount = fileContents.FirmwareComponentList.Count;
                }
                // Reported progress never starts below 20.
                if (next < 20)
                {
                    next = 20;
                }
                ProgressReport(next, GetResource("StartingUpdateProcess"));
            }

            if (fileContents.FirmwareComponentList.Count > 0)
            {
                if (fileContents.FirmwareComponentList.Count == 1 && fileContents.FirmwareComponentList[0].RebootAfterUpdate)
                {
                    addressChange = true;
                }
                List<string> response = null;

                bool deviceDetected = false;
                // The update proceeds only when lspci shows a matching line that names Matrox.
                // Otherwise the boot markers are cleared and the update aborts with a red LED.
                RunCommand("lspci | grep 0550", out response);
                if (response.Count > 0 && response[0].Contains("Matrox"))
                {
                    deviceDetected = true;
                }

                if (deviceDetected)
                {

                    ProgressReport(-1, GetResource("MediaProcessorDetected"));

                    // Services are stopped and the pre-update commands run only when at least one
                    // component can be installed in this boot.
                    if (ComponentRequiresRestart(fileContents, handleReboots) < fileContents.FirmwareComponentList.Count)
                    {
                        //Stop our internal dependent services that we need to restart
                        RunCommand("systemctl stop refreshinfo3.service");
                        if (fileContents.ServicesToStopBeforeUpdate.Count > 0)
                        {
                            foreach (string serviceName in fileContents.ServicesToStopBeforeUpdate)
                            {
                                RunCommand("systemctl stop " + serviceName);
                            }
                        }
                        if (fileContents.ServicesToStartBeforeUpdate.Count > 0)
                        {
                            foreach (string serviceName in fileContents.ServicesToStartBeforeUpdate)
                            {
                                RunCommand("systemctl start " + serviceName);
                            }
                        }
                        if (fileContents.CommandsToRunBeforeUpdate.Count > 0)
                        {
                            foreach (string command in fileContents.CommandsToRunBeforeUpdate)
                            {
                                RunCommand(command);
                            }
                        }
                    }

                    // Percentages are computed once, and the "cw" file keeps the denominator
                    // across reboots so the shares stay fixed as the list shrinks. For example,
                    // weights 2, 3 and 5 give 14, 21 and 35 of 70. All weights being zero leaves a
                    // denominator of 0, and the division throws.
                    if (fileContents.FirmwareComponentList[0].Percentage == 0)
                    {
                        int percentageDenominator = 0;

                        if (handleReboots && !string.IsNullOrWhiteSpace(maintenanceFileSystemMountPath))
                        {
                            RunCommand("cat " + maintenanceFileSystemMountPath + "/firmware/cw ; echo $?", out response);
                            if (response[response.Count - 1] == "0")
                            {
                                Int32.TryParse(response[0], out percentageDenominator);
                            }
                        }
                        if (percentageDenominator == 0)
                        {
                            for (int i = 0; i < fileContents.FirmwareComponentList.Count; i++)
                            {
                                percentageDenominator += fileContents.FirmwareComponentList[i].Weight;
                            }
                            if (handleReboots && !string.IsNullOrWhiteSpace(maintenanceFileSystemMountPath))
                            {
                                RunCommand("echo \"" + percentageDenominator.ToString() + "\" > " + maintenanceFileSystemMountPath + "/firmware/cw");
                            }
                        }


                        const int PercentageTillReboot = 70;
                        for (int i = 0; i < fileContents.FirmwareComponentList.Count; i++)
                        {
                            fileContents.FirmwareComponentList[i].Percentage = (fileContents.FirmwareComponentList[i].Weight * PercentageTillReboot) / percentageDenominator;
                            if (fileContents.FirmwareComponentList[i].Percentage == 0)
                            {
                                fileContents.FirmwareComponentList[i].Percentage = 1;
                            }
                        }
                    }
                }
                else
                {
                    ProgressReport(-1, GetResource("MediaProcessorNotDetected"));
                    SetNextBoot(false, false, fileContents);
                    SetLedFlashState(LedColor.Red, LedBlink.Solid, true);
                    return UpdateReturnState.AbortedComponentUpdateFailed;
                }
            }

            if (ModifyParFileRebrand)
            {
                bool pinsComponentFound = false;
                foreach (MatroxSv2FirmwareComponents.FirmwareComponent pinsComponent in fileContents.FirmwareComponentList)
                {
                    if (pinsComponent.Name.ToUpper().Contains("PINS"))
                    {
                        pinsComponentFound = true;
                        break;
                    }
                }
                // Without a PINS component, the rebrand is applied directly, but only while
                // running from a partition ending in "1". The flag is then cleared.
                if (!pinsComponentFound && rootMountDevice.EndsWith("1"))
                {
                    RunCommand(ToolsFolder + "SolvitraParFileInternal -rebrand " + ProductInformation.SubsysID);
                    ModifyParFileRebrand = false;
                }
            }

            while (fileContents.FirmwareComponentList.Count > 0)
            {
                MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent = fileContents.FirmwareComponentList[0];
                // After a partition-table change, only further partition components run before the
                // reboot into maintenance.
                if (rootMountDeviceChange && !(firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation))
                {
                    ProgressReport(-1, GetResource("UpdateRequiresReboot"), true);
                    SetNextBoot(true, handleReboots, fileContents);
                    if (handleReboots)
                    {
                        SendRestartCommand();
                    }
                    return UpdateReturnState.RequiresRestartToContinue;
                }

                // Every FPGA listed after POWER_MICROCONTROLLER is moved in front of it, keeping
                // their relative order. The first FPGA takes the PMC's slot, and later ones go
                // just after it.
                if (updateFpgaBeforePmc)
                {
                    int pmcIndex = -1;
                    for (int i = 0; i < fileContents.FirmwareComponentList.Count; i++)
                    {
                        if (fileContents.FirmwareComponentList[i].Name == "POWER_MICROCONTROLLER")
                        {
                            pmcIndex = i;
                            break;
                        }
                    }
                    if (pmcIndex > -1)
                    {
                        bool fpgaMoved = false;
                        for (int i = 0; i < fileContents.FirmwareComponentList.Count; i++)
                        {
                            if (fileContents.FirmwareComponentList[i].Name.Contains("FPGA") && i > pmcIndex)
                            {
                                firmwareComponent = fileContents.FirmwareComponentList[i];
                                fileContents.FirmwareComponentList.RemoveAt(i);
                                fileContents.FirmwareComponentList.Insert(fpgaMoved ? pmcIndex + 1 : pmcIndex, firmwareComponent);
                                fpgaMoved = true;
                            }
                        }
                    }
                }

                int componentCount = ComponentRequiresRestart(fileContents, handleReboots);
                // 0 means the first component needs a different boot. SetNextBoot has already been
                // called by ComponentRequiresRestart.
                if (componentCount == 0)
                {
                    if (handleReboots)
                    {
                        SendRestartCommand();
                    }
                    return UpdateReturnState.RequiresRestartToContinue;
                }

                //Verify the update files are present
                for (int i = 0; i < componentCount; i++)
                {
                    firmwareComponent = fileContents.FirmwareComponentList[i];
                    if (!string.IsNullOrWhiteSpace(firmwareComponent.UpdateFileName))
                    {
                        // UpdateFileName may list several space-separated files. ls output is
                        // discarded, so the first line is the exit status.
                        foreach (string updateFileName in firmwareComponent.UpdateFileName.Split(new char[] { ' ' }))
                        {
                            List<string> response = null;
                            RunCommand("ls " + SourceFolder + updateFileName + " >& /dev/null", out response);
                            if (response[0] != "0")
                            {
                                SetLedFlashState(LedColor.Red, LedBlink.Solid, true);
                                return UpdateReturnState.MissingSourceFiles;
                            }
                        }
                    }
                }

                SetLedFlashState(LedColor.Amber, LedBlink.Fast, false);
                if (handleReboots)
                {
                    // The next boot resumes the updater with the current list, so an interruption
                    // during installation continues from where it stopped.
                    SetNextBoot(true, true, fileContents);
                }

                int corebootIndex = -1;
                int maintenanceIndex = -1;
                bool splashVideoRequired = false;
                // When a SPLASH component exists, the boot command line must set the video mode,
                // unless the coreboot image in the package already contains it.
                foreach (MatroxSv2FirmwareComponents.FirmwareComponent completeComponent in fileContents.CompleteFirmwareComponentList)
                {
                    if (completeComponent.Name.Contains("SPLASH"))
                    {
                        splashVideoRequired = true;
                        break;
                    }
                }
                if (splashVideoRequired)
                {
                    foreach (MatroxSv2FirmwareComponents.FirmwareComponent completeComponent in fileContents.CompleteFirmwareComponentList)
                    {
                        if (completeComponent.Name.Contains("COREBOOT"))
                        {
                            List<string> response = null;
                            RunCommand("cat " + SourceFolder + completeComponent.UpdateFileName + " | grep 'video=1280x720-32@60' >& /dev/null ; echo $?", out response);
                            if (response[0] == "0")
                            {
                                //The coreboot image already sets the video mode
                                splashVideoRequired = false;
                            }
                            break;
                        }
                    }
                }

                for (int i = 0; i < fileContents.FirmwareComponentList.Count; i++)
                {
                    if (fileContents.FirmwareComponentList[i].Name == "COREBOOT")
                    {
                        corebootIndex = i;
                    }
                    else if (fileContents.FirmwareComponentList[i].Name == "MAINTENANCE_FILE_SYSTEM")
                    {
                        maintenanceIndex = i;
                    }
                }

                // Results in the order safeguard, MAINTENANCE_FILE_SYSTEM, finalize, because the
                // finalize step goes to maintenanceIndex + 2 after the first insert. Both steps
                // share the EEPROM group, so they run in list order on one thread, and they skip
                // validation because their version is always "0".
                if (maintenanceIndex > -1 && corebootIndex == -1 && maintenanceIndex < componentCount)
                {
                    //Boot from the standard partition while the maintenance partition is being replaced
                    MatroxSv2FirmwareComponents.ScriptComponent safeguardComponent = new MatroxSv2FirmwareComponents.ScriptComponent();
                    safeguardComponent.Name = "MAINTENANCE_UPDATE_SAFEGUARD";
                    safeguardComponent.Group = "EEPROM";
                    safeguardComponent.VersionList.Add("0");
                    safeguardComponent.FriendlyName = "Maintenance update safeguard";
                    safeguardComponent.Command = "cd /tmp/tools ; rm -f temp.rom ; ./flashrom -p internal -r ./temp.rom >& /dev/null ; sed -i -e 's|G_LOCALVERSION=\"1.|G_LOCALVERSION=\"0.|g' ./temp.rom ; sed -i -e 's|/dev/mmcblk0p1|/dev/mmcblk0p3|g' ./temp.rom ; ./flashrom -n -p internal:boardmismatch=force -w ./temp.rom";
                    safeguardComponent.VersionCommand = "echo 0";
                    safeguardComponent.SkipValidation = true;
                    fileContents.FirmwareComponentList.Insert(maintenanceIndex, safeguardComponent);

                    MatroxSv2FirmwareComponents.ScriptComponent finalizeComponent = new MatroxSv2FirmwareComponents.ScriptComponent();
                    finalizeComponent.Name = "FINALIZE_MAINTENANCE_UPDATE";
                    finalizeComponent.Group = "EEPROM";
                    finalizeComponent.VersionList.Add("0");
                    finalizeComponent.FriendlyName = "Finalize maintenance update";
                    finalizeComponent.Command = "cd /tmp/tools ; rm -f temp.rom ; ./flashrom -p internal -r ./temp.rom >& /dev/null ; sed -i -e 's|G_LOCALVERSION=\"0.|G_LOCALVERSION=\"1.|g' ./temp.rom ; sed -i -e 's|/dev/mmcblk0p3|/dev/mmcblk0p1|g' ./temp.rom ; " + (splashVideoRequired ? "sed -i -e 's|rootfstype=ext4                     |rootfstype=ext4 video=1280x720-32@60|g' ./temp.rom ; " : string.Empty) + " ./flashrom -n -p internal:boardmismatch=force -w ./temp.rom";
                    finalizeComponent.VersionCommand = "echo 0";
                    finalizeComponent.SkipValidation = true;
                    fileContents.FirmwareComponentList.Insert(maintenanceIndex + 2, finalizeComponent);

                    // The list grew by two, so the batch length is recomputed.
                    componentCount = ComponentRequiresRestart(fileContents, handleReboots);
                }
                else if (splashVideoRequired && corebootIndex > -1 && corebootIndex < componentCount)
                {
                    MatroxSv2FirmwareComponents.ScriptComponent corebootComponent = (MatroxSv2FirmwareComponents.ScriptComponent)fileContents.FirmwareComponentList[corebootIndex];
                    // The image is patched in a per-serial copy so the packaged file stays
                    // unchanged.
                    string romFile = "%source%coreboot_" + ProductInformation.SerialNumber + ".rom";
                    corebootComponent.Command = "cp %source%" + corebootComponent.UpdateFileName + " " + romFile + " ; sed -i -e 's|rootfstype=ext4                     |rootfstype=ext4 video=1280x720-32@60|g' " + romFile + " ; %tools%flashrom -V -p internal:boardmismatch=force -w " + romFile + " ; rm " + romFile;
                }

                // Group lists are refilled on every pass, holding only this batch's components.
                foreach (MatroxSv2Firmware.ItemLock itemLock in itemLockList)
                {
                    itemLock.FirmwareComponentList.Clear();
                }

                //Only include the components we need
                List<MatroxSv2Firmware.ItemLock> threadUpdateList = new List<ItemLock>();
                // A component whose Group is blank or unknown is never dispatched here, so it is
                // neither installed nor removed from the list.
                for (int i = 0; i < componentCount; i++)
                {
                    firmwareComponent = fileContents.FirmwareComponentList[i];

                    if (firmwareComponent is MatroxSv2FirmwareComponents.NetworkAddress)
                    {
                        addressChange = true;
                    }

                    if (ModifyParFileRebrand && firmwareComponent.Name.ToUpper().Contains("PINS"))
                    {
                        // A PINS component must be a ScriptComponent, or this cast throws.
                        MatroxSv2FirmwareComponents.ScriptComponent scriptComponent = (MatroxSv2FirmwareComponents.ScriptComponent)firmwareComponent;

                        foreach (string inputFile in firmwareComponent.UpdateFileName.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            RunCommand("SNLINE=$(cat " + SourceFolder + inputFile + " | grep ';szSerialNumber') ; sed -i -e \"s/$SNLINE/12   16  '" + ProductInformation.SerialNumber + "'         ;szSerialNumber/\" " + SourceFolder + inputFile);
                            RunCommand("SIDLINE=$(cat " + SourceFolder + inputFile + " | grep ':SubSystemVendorID') ; sed -i -e \"s/$SIDLINE/:SubSystemVendorID  " + ProductInformation.SubsysID + "/\" " + SourceFolder + inputFile);

                        }

                        // The PAR files were just edited, so their MD5 and size no longer match
                        // the package. Clearing them stops UpdateComponentsThread from fetching
                        // them again.
                        firmwareComponent.UpdateFileMD5 = string.Empty;
                        firmwareComponent.Size = 0;
                        if (!scriptComponent.Command.Contains("SolvitraParFileInternal"))
                            scriptComponent.Command = scriptComponent.Command.Replace("SolvitraParFile", "SolvitraParFileInternal -sn -force -sid ");
                    }
                    if (testTools && firmwareComponent.Name.ToUpper().Contains("FPGA"))
                    {
                        MatroxSv2FirmwareComponents.ScriptComponent scriptComponent = (MatroxSv2FirmwareComponents.ScriptComponent)firmwareComponent;
                        scriptComponent.Command = scriptComponent.Command.Replace("-forcemagnidp", "-forcespi");
                        scriptComponent.Command = scriptComponent.Command.Replace("-forcemagni", string.Empty);
                        scriptComponent.Command = scriptComponent.Command.Replace("-forcexto3", "-forcespi");
                        scriptComponent.Command = scriptComponent.Command.Replace("-forcedevkit", string.Empty);
                        scriptComponent.Command = scriptComponent.Command.Replace("-forcemaevex2", string.Empty);
                        scriptComponent.Command = scriptComponent.Command.Replace(".tar.gz -C %source% ;", ".tar.gz -C %source% ; rm -f %source%/*.bit ;");
                    }

                    foreach (MatroxSv2Firmware.ItemLock itemLock in itemLockList)
                    {
                        if (itemLock.Name == firmwareComponent.Group)
                        {
                            if (!threadUpdateList.Contains(itemLock))
                            {
                                threadUpdateList.Add(itemLock);
                            }
                            itemLock.FirmwareComponentList.Add(firmwareComponent);
                            break;
                        }
                    }
                }

                // One slot per group, filled by that group's thread.
                bool[] rebootToContinueArray = new bool[threadUpdateList.Count];
                bool[] rebootAtEndArray = new bool[threadUpdateList.Count];
                bool exclusiveComponentFound = false;
                bool exclusiveUpdateFoundAndRunning = false;
                // A single group runs on the calling thread. An EXCLUSIVE group on its own is
                // therefore installed right here.
                if (threadUpdateList.Count == 1)
                {
                    if (threadUpdateList[0].Name == ExclusiveComponent)
                    {
                        exclusiveUpdateFoundAndRunning = true;
                    }
                    UpdateComponentsThread(
                        threadUpdateList[0].FirmwareComponentList,
                        fileContents.DevicePath,
                        rootMountDevice,
                        out rebootToContinueArray[0],
                        out rebootAtEndArray[0]);
                }
                else
                {
                    List<Thread> threadList = new List<Thread>();
                    componentInstallFailed = false;
                    // Each group gets its own thread, so groups install in parallel while a
                    // group's components install in sequence. The EXCLUSIVE group is held back and
                    // the thread starts are 100 ms apart.
                    for (int j = 0; j < threadUpdateList.Count; j++)
                    {
                        if (threadUpdateList[j].Name == ExclusiveComponent)
                        {
                            exclusiveComponentFound = true;
                            continue;
                        }
                        var indexCopy = j;
                        Thread updateComponentThread = new Thread(() => this.UpdateComponentsThread(
                         threadUpdateList[indexCopy].FirmwareComponentList,
                         fileContents.DevicePath,
                         rootMountDevice,
                         out rebootToContinueArray[indexCopy],
                         out rebootAtEndArray[indexCopy]));
                        updateComponentThread.Start();
                        threadList.Add(updateComponentThread);
                        Thread.Sleep(100);
                    }
                    // Polls every 100 ms until every group thread has finished.
                    bool drop = false;
                    while (!drop)
                    {
                        drop = true;
                        foreach (Thread testThreadAlive in threadList)
                        {
                            if (testThreadAlive.IsAlive)
                            {
                                drop = false;
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }

                //This is necessary to make sure all the persistent settings are updated
                DevicePersistentInfo.ComponentListChanged = true;
                DevicePersistentInfo.CommitChangesToFile(fileContents.DevicePath);


                // Any failed component aborts the whole update and clears the next-boot markers,
                // leaving a solid red LED.
                if (componentInstallFailed)
                {
                    SetNextBoot(false, false, fileContents);
                    SetLedFlashState(LedColor.Red, LedBlink.Solid, true);
                    return UpdateReturnState.AbortedComponentUpdateFailed;
                }

                if (ModifyParFileRebrand == true)
                {
                    RunCommand("rm " + SourceFolder + ProductInformation.SerialNumber + ".par");
                }
                rootMountDeviceChange = false;
                // Any group that changed the partition table or the running root sets the matching
                // flag for the whole pass.
                for (int componentListIndex = 0; componentListIndex < threadUpdateList.Count; componentListIndex++)
                {
                    rootMountDeviceChange |= rebootToContinueArray[componentListIndex];
                    addressChange |= rebootAtEndArray[componentListIndex];
                }

                //Remove the completed items from the original list
                foreach (MatroxSv2Firmware.ItemLock itemLock in itemLockList)
                {
                    // When EXCLUSIVE ran after the other groups, its components stay in the list.
                    // The next pass re-reads their versions first and skips those that match.
                    if (exclusiveComponentFound == false || itemLock.Name != ExclusiveComponent)
                    {
                        foreach (MatroxSv2FirmwareComponents.FirmwareComponent component in itemLock.FirmwareComponentList)
                        {
                            if (component.Completed)
                            {
                                fileContents.FirmwareComponentList.Remove(component);
                            }
                        }
                    }
                }

                if (exclusiveComponentFound || exclusiveUpdateFoundAndRunning)
                {
                    //Now we'll update it by itself
                    for (int j = 0; j < threadUpdateList.Count; j++)
                    {
                        if (threadUpdateList[j].Name == ExclusiveComponent)
                        {
                            // The next-boot markers are cleared before the exclusive components
                            // run, because they may reboot the device part way through.
                            if (exclusiveUpdateFoundAndRunning == false)
                            {
                                SetNextBoot(false, handleReboots, fileContents);
                                UpdateComponentsThread(
                                    threadUpdateList[j].FirmwareComponentList,
                                    fileContents.DevicePath,
                                    rootMountDevice,
                                    out rebootToContinueArray[j],
                                    out rebootAtEndArray[j]);
                            }
                            if (fileContents.FirmwareComponentList.Count > 0)
                            {
                                fileContents.FirmwareComponentList[0].RebootRequired = false;
                            }

                            DevicePersistentInfo.ComponentListChanged = true;
                            DevicePersistentInfo.CommitChangesToFile(fileContents.DevicePath);

                            SetNextBoot(false, handleReboots, fileContents);
                            if (handleReboots == true)
                            {
                                // Starts a fresh pass over the remaining list. The progress totals
                                // are not reset, because totalComponentCount is already set.
                                return PerformUpdate(fileContents, updateParameters);
                            }
                            return UpdateReturnState.CanContinueUpdate;
                        }
                    }
                }

                // A RebootRequired component at the head ends this boot's work; the reboot is
                // handled below.
                if (fileContents.FirmwareComponentList.Count > 0 && fileContents.FirmwareComponentList[0].RebootRequired)
                {
                    break;
                }

                if (!handleReboots)
                {
                    //Useful if we are updating from an external web service (not this device)

                    if (immediateAddressChange || fileContents.FirmwareComponentList.Count > 0)
                    {
                        immediateAddressChange = false;

                        if (rootMountDeviceChange)
                        {
                            ProgressReport(-1, GetResource("MustRebootToUpdateComponent").Replace("%name%", fileContents.FirmwareComponentList[0].FriendlyName), true);
                            return UpdateReturnState.RequiresRestartToContinue;
                        }
                        return UpdateReturnState.CanContinueUpdate;
                    }
                }
            }
            // A reboot follows when the head component needs one, when the root is not partition
            // 3, or when a network address or configuration reset is pending.
            if ((fileContents.FirmwareComponentList.Count > 0 && fileContents.FirmwareComponentList[0].RebootRequired) || rootMountDevice.EndsWith("3") == false || addressChange)
            {
                if (fileContents.FirmwareComponentList.Count == 0)
                {
                    List<string> response = null;
                    RunCommand("ls /rw/boot/resetlater ; echo $?", out response);

                    // A reset requested before an earlier reboot is turned into "resetrw" only on
                    // the final reboot.
                    if (response[response.Count - 1] == "0")
                    {
                        RunCommand("touch  /rw/boot/resetrw");
                        ResetConfiguration = false;
                    }
                    SetLedFlashState(LedColor.Amber, LedBlink.Fast, true);
                    SetNextBoot(false, handleReboots, fileContents);
                    ProgressReport(-1, GetResource("FinalReboot"));
                }
                else
                {
                    ProgressReport(-1, GetResource("MustRebootToUpdateComponent").Replace("%name%", fileContents.FirmwareComponentList[0].FriendlyName), true);
                    fileContents.FirmwareComponentList[0].RebootRequired = false;
                }
                if (handleReboots)
                {
                    SendRestartCommand();
                }
                return UpdateReturnState.RequiresRestartToContinue;

            }

            SetLedFlashState(LedColor.Green, LedBlink.Solid, true);

            SetNextBoot(false, false, fileContents);
            if (UpdaterMounts.Count > 0)
            {
                foreach (string partition in UpdaterMounts.ToArray())
                {
                    DismountPartition(partition);
                }
            }
            UpdaterMounts.Clear();
            return UpdateReturnState.Success;
        }

        /// <summary>
        /// Returns true only when /tmp/testaccess could be recreated.
        /// </summary>
        public bool CanCreateTempFolders()
        {
            List<string> commands = new List<string>();
            commands.Add("rm -rf /tmp/testaccess");
            commands.Add("mkdir /tmp/testaccess ; echo $?");

            List<string> response = null;
            this.RunCommands(commands, out response);
            return (response[response.Count - 1] == "0");
        }

        /// <summary>
        /// Reads fdisk -u, which lists sizes in sectors, and returns end minus start of the first
        /// line starting with the partition's device name, or 0 when none does. For example, start
        /// 2048 and end 1050623 give 1048575.
        /// </summary>
        public int GetPartitionSize(string devicePath, string partitionIdentifier)
        {
            int size = 0;
            List<string> response = null;
            RunCommand("/sbin/fdisk -u -l " + devicePath, out response);
            foreach (string line in response)
            {
                if (line.StartsWith(devicePath + partitionIdentifier))
                {
                    string[] values = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                    size = Convert.ToInt32(values[2]) - Convert.ToInt32(values[1]);
                    break;
                }
            }
            return size;
        }

        /// <summary>
        /// Returns the highest end sector among the device's partitions, or 0 when none are listed.
        /// </summary>
        public int GetLastPartitionBlock(string devicePath)
        {
            int lastPartitionBlock = 0;
            List<string> response = null;
            RunCommand("/sbin/fdisk -u -l " + devicePath, out response);
            foreach (string line in response)
            {
                if (line.StartsWith(devicePath))
                {
                    int partitionBlockIndex = Convert.ToInt32((line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries))[2]);
                    {
                        if (partitionBlockIndex > lastPartitionBlock)
                        {
                            lastPartitionBlock = partitionBlockIndex;
                        }
                    }
                }
            }
            return lastPartitionBlock;
        }

        /// <summary>
        /// Writes the administrative partition's boot markers. "mm" requests maintenance. With
        /// restartUpdater, it also writes "go", "ct", "cc" and "cl" (the remaining component names,
        /// read back by CanUpdate) and copies the update files once. Without it, those markers are
        /// removed and a pending reset becomes "resetrw".
        /// </summary>
        public virtual void SetNextBoot(bool maintenance, bool restartUpdater, MatroxSv2FirmwareComponents.UpdatePackageContents fileContents)
        {
            string adminPartition = fileContents.DevicePath.StartsWith("/dev/sd") ? "2" : "p2";
            string maintenanceFileSystemMountPath = MountPartition(fileContents.DevicePath + adminPartition, true);

            if (!string.IsNullOrWhiteSpace(maintenanceFileSystemMountPath))
            {
                if (!maintenanceFileSystemMountPath.EndsWith("/"))
                {
                    maintenanceFileSystemMountPath = maintenanceFileSystemMountPath + "/";
                }


                RunCommand("mkdir -p " + maintenanceFileSystemMountPath + "config/ >& /dev/null");
                RunCommand("mkdir -p " + maintenanceFileSystemMountPath + "logs/ >& /dev/null");

                string bootPath = maintenanceFileSystemMountPath + "boot/";
                RunCommand("mkdir -p " + bootPath + " >& /dev/null");
                string firmwarePath = maintenanceFileSystemMountPath + "firmware/";
                RunCommand("mkdir -p " + firmwarePath + " >& /dev/null");
                RunCommand("mkdir -p " + firmwarePath + "new/ >& /dev/null");

                //Delete the version cache file if maintenance will be run. Maintenance could overwrite component versions that this cache holds.
                bool maintenanceWillBeRun = true;
                // The cache is kept only when the pending list contains MAINTENANCE_FILE_SYSTEM.
                if (fileContents != null)
                {
                    foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.FirmwareComponentList)
                    {
                        if (firmwareComponent.Name == "MAINTENANCE_FILE_SYSTEM")
                        {
                            maintenanceWillBeRun = false;
                            break;
                        }
                    }
                }
                if (maintenanceWillBeRun)
                {
                    RunCommand("rm " + maintenanceFileSystemMountPath + "/firmware/versioncache");
                }

                if (maintenance == true)
                {
                    RunCommand("touch " + bootPath + "mm");
                }
                else
                {
                    RunCommand("rm " + bootPath + "mm >& /dev/null");
                }
                //Clear the runthrough list if it is set
                RunCommand("rm " + firmwarePath + "cl >& /dev/null");
                RunCommand("rm " + bootPath + "rt >& /dev/null");
                if (restartUpdater)
                {
                    if (usbUpdate)
                    {
                        RunCommand("touch " + firmwarePath + "usb");
                    }

                    if (ResetConfiguration)
                    {
                        RunCommand("touch " + bootPath + "resetlater");
                    }

                    if (!string.IsNullOrWhiteSpace(CommandLine))
                    {
                        string commandLineFile = firmwarePath + "cmd";

                        // This uses the local file API instead of the command delegate, so the
                        // mount path must exist on the machine running this code.
                        if (File.Exists(commandLineFile))
                        {
                            File.Delete(commandLineFile);
                        }

                        StreamWriter cmdWriteFile = File.AppendText(commandLineFile);
                        cmdWriteFile.Write(CommandLine);
                        cmdWriteFile.Close();
                    }

                    // The copy is skipped when the files are already being read from that folder.
                    if (filesCopiedLocally == false && SourceFolder != firmwarePath + "new/")
                    {
                        ProgressReport(-1, GetResource("CopyingUpdateFiles").Replace("%source%", SourceFolder).Replace("%destination%", firmwarePath + "new/"));

                        RunCommand("rm -rf " + firmwarePath + "new/*");
                        RunCommand("cp " + SourceFolder + "* " + firmwarePath + "new/");
                        filesCopiedLocally = true;
                    }

                    RunCommand("echo \"/rw/firmware/new/\" > " + firmwarePath + "go");
                    RunCommand("echo \"" + totalComponentCount.ToString() + "\" > " + firmwarePath + "ct");
                    RunCommand("echo \"" + percentage.ToString() + "\" > " + firmwarePath + "cc");
                    // One name per line, in install order, matching the names CanUpdate compares
                    // against.
                    foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContents.FirmwareComponentList)
                    {
                        RunCommand("echo \"" + firmwareComponent.Name + "\" >> " + firmwarePath + "cl");
                    }
                }
                else
                {
                    RunCommand("rm -f " + firmwarePath + "usb >& /dev/null");
                    RunCommand("rm -f " + firmwarePath + "go >& /dev/null");
                    // The patterns cover the two- and three-letter state files, including "cc",
                    // "ct", "cw" and "cl".
                    RunCommand("rm -f " + firmwarePath + "c? >& /dev/null");
                    RunCommand("rm -f " + firmwarePath + "c?? >& /dev/null");

                    if (ResetConfiguration)
                    {
                        RunCommand("touch " + bootPath + "resetrw");
                        ResetConfiguration = false;
                    }
                }
                RunCommand("sync");
            }
        }

        /// <summary>
        /// Reads each component of one group into the shared array slot given by IndexList.
        /// </summary>
        private void GetComponentsVersionThread(ItemLock getVersionsItemList, string devicePath, string rootMountDevice, ref string[] currentVersions)
        {
            for (int index = 0; index < getVersionsItemList.FirmwareComponentList.Count; index++)
            {
                this.GetComponentVersion(
                getVersionsItemList.FirmwareComponentList[index],
                devicePath,
                rootMountDevice,
                out currentVersions[getVersionsItemList.IndexList[index]]);
            }
        }

        private bool ValidateVersionString(ref string version, MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent)
        {
            bool componentIsValid = false;
            if (!string.IsNullOrWhiteSpace(version))
            {
                if (firmwareComponent.VersionList.Count > 0)
                {
                    if (version.Length <= firmwareComponent.VersionList[0].Length + 5)
                    {
                        // Only the final character is tested, because the pattern is anchored at
                        // the end alone.
                        Regex regEx = new Regex("[^a-zA-Z0-9/+.$ ]$");
                        if (!regEx.IsMatch(version))
                        {
                            componentIsValid = true;
                        }
                    }
                }
            }
            if (!componentIsValid)
            {
                version = GetResource("Unknown");
            }
            return componentIsValid;
        }

        /// <summary>
        /// Never returns null: a missing resource or any exception yields an empty string, so
        /// messages built from it lose that text.
        /// </summary>
        private string GetResource(string resourceName)
        {
            string returnValue = null;

            try
            {
                returnValue = Matrox.MatroxCommon.GetResourceString(resourceName);
            }
            catch { }

            if (returnValue == null)
            {
                returnValue = string.Empty;
            }

            return returnValue;
        }

        /// <summary>
        /// Positive values add to the running percentage, clamped at 100. Negative values such as
        /// -1 (information) or -200 (error) are passed to the delegate as-is, and 0 reports the
        /// current total. The whole call, including the shell commands, holds logLocker, so
        /// concurrent update threads report one at a time.
        /// </summary>
        private void ProgressReport(int percentToAdd, string message, bool setRegisterPercent = true)
        {
            logLocker.EnterWriteLock();
            if (percentToAdd > 0)
            {
                percentage = percentage + percentToAdd;
                if (percentage > 100)
                {
                    percentage = 100;
                }
            }

            // Timing messages add the elapsed seconds to the per-component line of updatetime.csv.
            // For example, a message naming "X" and "took 42" appends ",42" to the line starting
            // with "X".
            if (message.StartsWith("Updating") && message.Contains("seconds to complete"))
            {
                // The message must contain "took" followed by a number and a double-quoted name,
                // or these indexes throw.
                string updateTime = message.Split(new string[] { "took" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries)[0];
                string lookupString = message.Split('"')[1];

                List<string> response = null;
                RunCommand("cat /rw/firmware/updatetime.csv ; echo $?", out response);
                bool found = false;
                if (response[response.Count - 1] == "0")
                {
                    for (int responseIndex = 0; responseIndex < response.Count - 1; responseIndex++)
                    {
                        if (response[responseIndex].StartsWith(lookupString))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        for (int responseIndex = 0; responseIndex < response.Count - 1; responseIndex++)
                        {
                            if (response[responseIndex].StartsWith(lookupString))
                            {
                                // The file is rebuilt into ".new" and then moved over the
                                // original, so that only the matching line changes.
                                RunCommand("echo \"" + response[responseIndex] + "," + updateTime + "\" >> /rw/firmware/updatetime.csv.new");
                            }
                            else
                            {
                                RunCommand("echo \"" + response[responseIndex] + "\" >> /rw/firmware/updatetime.csv.new");
                            }
                        }

                        RunCommand("rm /rw/firmware/updatetime.csv ; mv /rw/firmware/updatetime.csv.new /rw/firmware/updatetime.csv ; echo $?");
                    }
                }

                if (!found)
                {
                    RunCommand("echo \"" + lookupString + "," + updateTime + "\" >> /rw/firmware/updatetime.csv");
                }
            }

            int totalProgress = percentToAdd < 0 ? percentToAdd : percentage;
            updateDelegate.Invoke(totalProgress, message);
            logLocker.ExitWriteLock();
        }

        /// <summary>
        /// Installs one group's components in list order. Each component is retried until its
        /// version verifies, giving up after 3 failed checks: an Optional component is then
        /// skipped, while any other sets componentInstallFailed and stops the group. Children found
        /// after an install are inserted into componentList and installed by this same loop.
        /// </summary>
        private void UpdateComponentsThread(List<MatroxSv2FirmwareComponents.FirmwareComponent> componentList, string devicePath, string rootMountDevice, out bool rebootToContinue, out bool rebootAtEnd)
        {
            rebootToContinue = false;
            rebootAtEnd = false;

            for (int index = 0; index < componentList.Count; index++)
            {
                MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent = componentList[index];



                DateTime firmwareComponentStart = DateTime.Now;
                string currentVersion = null;
                int loopForVersion = 0;
                string maintenanceFileSystemMountPath = null;
                List<string> response = null;
                bool versionDetected = false;

                if (sv2DisplayProgress && firmwareComponent.Group == "SV2")
                {
                    registerAccessLocker.EnterWriteLock();
                    updatingSv2Components = true;
                    registerAccessLocker.ExitWriteLock();
                }

                do
                {
                    // Components with a doubtful recorded version (HMC, PRODUCTION_PARAMETERS, or
                    // an unknown version, unless all are forced), and every EXCLUSIVE component,
                    // are re-read first and skipped when already current. UnknownVersionDetected
                    // is cleared so this check happens once.
                    if (((updateAllSelectedComponents == false && (firmwareComponent.Name == "HMC" || firmwareComponent.Name == PRODUCTION_PARAMETERS || firmwareComponent.UnknownVersionDetected)) || firmwareComponent.Group == ExclusiveComponent))
                    {
                        GetComponentVersion(firmwareComponent, devicePath, rootMountDevice, out currentVersion);
                        firmwareComponent.UnknownVersionDetected = false;
                        if (MatroxSv2FirmwareComponents.ComponentVersionMatch(firmwareComponent, currentVersion))
                        {
                            break;
                        }
                    }
                    if (copyFilesDelegate != null)
                    {
                        // Names with spaces list several files and are never fetched or verified
                        // here.
                        if (!string.IsNullOrWhiteSpace(firmwareComponent.UpdateFileName) && !firmwareComponent.UpdateFileName.Contains(" "))
                        {
                            bool updateFileExists = false;
                            RunCommand("ls -l " + SourceFolder + firmwareComponent.UpdateFileName, out response);
                            if (response[response.Count - 1] == "0")
                            {
                                updateFileExists = true;
                                //if update file does exist, verify it
                                if (!string.IsNullOrWhiteSpace(firmwareComponent.UpdateFileMD5) || firmwareComponent.Size > 0)
                                {

                                    if (!string.IsNullOrWhiteSpace(firmwareComponent.UpdateFileMD5))
                                    {
                                        RunCommand("/usr/bin/md5sum " + SourceFolder + firmwareComponent.UpdateFileName + " | cut -f1 -d' '", out response);
                                        if (firmwareComponent.UpdateFileMD5 != response[0])
                                        {
                                            updateFileExists = false;
                                        }
                                    }

                                    if (firmwareComponent.Size > 0)
                                    {
                                        RunCommand("ls -l " + SourceFolder + firmwareComponent.UpdateFileName, out response);
                                        // Field 4 of an "ls -l" line is the size in bytes.
                                        string[] parts = response[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                        long fileSize = firmwareComponent.Size;

                                        if (fileSize.ToString() != parts[4])
                                        {
                                            updateFileExists = false;
                                        }
                                    }
                                }

                            }
                            if (!updateFileExists)
                            {
                                //We need to copy the update file
                                copyFilesDelegate.Invoke(firmwareComponent, false, false);
                            }
                        }
                    }
                    if (firmwareComponent.Group == ExclusiveComponent)
                    {
                        //We can't verify these, we are rebooting in the middle
                        firmwareComponent.SkipValidation = true;
                    }

                    if (firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent || firmwareComponent is MatroxSv2FirmwareComponents.FileSystemComponent || firmwareComponent is MatroxSv2FirmwareComponents.ScriptComponent || firmwareComponent is MatroxSv2FirmwareComponents.ServiceComponent)
                    {
                        ProgressReport(-1, GetResource("UpdatingComponent").Replace("%name%", firmwareComponent.FriendlyName), true);

                        if (firmwareComponent is MatroxSv2FirmwareComponents.FileSystemComponent || firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent)
                        {
                            MatroxSv2FirmwareComponents.FileSystemComponent fileSystemComponent = ((MatroxSv2FirmwareComponents.FileSystemComponent)firmwareComponent);

                            // Listed files are copied to /tmp/preservedFileN before the partition
                            // is rewritten. They are restored by the same index after a .tar.gz
                            // extraction.
                            if (fileSystemComponent.FilesToPreserveList.Count > 0)
                            {
                                maintenanceFileSystemMountPath = MountPartition(devicePath + firmwareComponent.Path, true, 3, fileSystemComponent.MountFolder);
                                if (!string.IsNullOrWhiteSpace(maintenanceFileSystemMountPath))
                                {
                                    int i = 0;
                                    foreach (string fileSystemPath in fileSystemComponent.FilesToPreserveList)
                                    {
                                        RunCommand("cp -d " + fileSystemPath.Replace("%mount%", maintenanceFileSystemMountPath) + " /tmp/preservedFile" + i.ToString());
                                        i++;
                                    }
                                }
                            }
                        }

                        if (firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent)
                        {
                            //First umount to be safe
                            DismountPartition(devicePath + firmwareComponent.Path);
                            //Recreate the partition.
                            RunCommand("yes | mkfs.ext4 " + devicePath + firmwareComponent.Path + " ; echo $?", out response);

                            // If formatting fails on a partition that is not the running root, its
                            // contents are deleted instead.
                            if (response[response.Count - 1] != "0" && rootMountDevice != devicePath + firmwareComponent.Path)
                            {
                                maintenanceFileSystemMountPath = MountPartition(devicePath + firmwareComponent.Path, true, 3, ((MatroxSv2FirmwareComponents.FileSystemComponent)firmwareComponent).MountFolder);
                                if (!string.IsNullOrWhiteSpace(maintenanceFileSystemMountPath))
                                {
                                    RunCommand("rm -rf " + maintenanceFileSystemMountPath + "/");
                                }
                            }
                        }
                        else
                        {
                            // Changing the running root in place requires a reboot once all groups
                            // are done.
                            if (rootMountDevice == devicePath + firmwareComponent.Path)
                            {
                                rebootAtEnd = true;
                            }
                        }


                        if (!string.IsNullOrWhiteSpace(firmwareComponent.Path))
                        {
                            //Either it is not a script component, or it needs to be signed.

                            if (!firmwareComponent.MustUpdateWhileNotCurrentBoot || firmwareComponent.Sign)
                            {
                                string mountFolder = null;
                                if (!(firmwareComponent is MatroxSv2FirmwareComponents.ServiceComponent))
                                {
                                    mountFolder = ((MatroxSv2FirmwareComponents.FileSystemComponent)firmwareComponent).MountFolder;
                                }
                                maintenanceFileSystemMountPath = MountPartition(devicePath + firmwareComponent.Path, true, 3, mountFolder);
                                // The return neither marks the component completed nor sets a
                                // failure, so it stays in the list and the rest of the group is
                                // not installed in this pass.
                                if (string.IsNullOrWhiteSpace(maintenanceFileSystemMountPath))
                                {
                                    ProgressReport(-1, GetResource("ErrorMountFailed").Replace("%path%", devicePath + firmwareComponent.Path) + GetResource("ErrorUpdateCannotProceed"));
                                    return;
                                }
                            }
                        }
                        string commandPrefix = string.Empty;
                        // Commands run inside the mounted partition through chroot unless it is
                        // the running root.
                        if (maintenanceFileSystemMountPath != "/")
                        {
                            commandPrefix = "chroot " + maintenanceFileSystemMountPath + " ";
                        }

                        if (firmwareComponent is MatroxSv2FirmwareComponents.ScriptComponent)
                        {
                            if (!string.IsNullOrWhiteSpace(firmwareComponent.UpdateFileName))
                            {
                                RunCommand("/bin/chmod +x " + SourceFolder + firmwareComponent.UpdateFileName);
                            }
                            // SMART inside chroot reads its files from the administrative
                            // partition mounted at /rw. If that mount fails, an rpm marker is left
                            // and a reboot is requested instead.
                            if (firmwareComponent.Name == "SMART" && !string.IsNullOrWhiteSpace(commandPrefix))
                            {
                                string mountPathAdmin = MountPartition(devicePath + "p2", true, 3, "/rw");
                                if (filesCopiedLocally == false)
                                {
                                    // Ensures the update files are in the administrative
                                    // "firmware/new/" folder before the chroot command needs them.
                                    SetNextBoot(true, true, fileContents);
                                }

                                if (string.IsNullOrWhiteSpace(mountPathAdmin))
                                {
                                    RunCommand("touch /rw/boot/rpm ; sync");
                                    firmwareComponent.RebootRequired = true;
                                    return;
                                }
                                else
                                {
                                    MountForChroot(maintenanceFileSystemMountPath);
                                    string chrootScriptCommand = ReplaceCommandVariables(((MatroxSv2FirmwareComponents.ScriptComponent)firmwareComponent).Command, maintenanceFileSystemMountPath, mountPathAdmin + "/firmware/new/");

                                    RunCommand(commandPrefix + chrootScriptCommand, out response);
                                }
                            }
                            else
                            {
                                string scriptCommand = ReplaceCommandVariables(((MatroxSv2FirmwareComponents.ScriptComponent)firmwareComponent).Command, maintenanceFileSystemMountPath, SourceFolder);

                                RunCommand(scriptCommand, out response);
                            }
                        }
                        else if (firmwareComponent is MatroxSv2FirmwareComponents.ServiceComponent)
                        {
                            MatroxSv2FirmwareComponents.ServiceComponent systemComponent = ((MatroxSv2FirmwareComponents.ServiceComponent)firmwareComponent);
                            foreach (string component in systemComponent.ServiceNameList)
                            {
                                // A masked unit cannot be enabled or disabled, so it is unmasked
                                // first.
                                if (systemComponent.VersionList[0].ToLower() == "enable" || systemComponent.VersionList[0].ToLower() == "disable")
                                {
                                    RunCommand(commandPrefix + "systemctl unmask " + component);
                                }
                                RunCommand(commandPrefix + "systemctl " + systemComponent.VersionList[0].ToLower() + " " + component);
                            }

                            if (!string.IsNullOrWhiteSpace(commandPrefix))
                            {
                                // A change made through chroot cannot be read back, so it is
                                // accepted without validation.
                                firmwareComponent.SkipValidation = true;
                            }
                            if (rootMountDevice == devicePath + firmwareComponent.Path)
                            {
                                rebootAtEnd = true;
                            }
                        }
                        else if (firmwareComponent.UpdateFileName.EndsWith(".tar.gz"))
                        {
                            RunCommand("tar -v -zxf " + SourceFolder + firmwareComponent.UpdateFileName + " -C " + maintenanceFileSystemMountPath + "/", out response);
                            if (firmwareComponent is MatroxSv2FirmwareComponents.FileSystemComponent || firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent)
                            {
                                MatroxSv2FirmwareComponents.FileSystemComponent fileSystemComponent = ((MatroxSv2FirmwareComponents.FileSystemComponent)firmwareComponent);

                                int i = 0;
                                foreach (string fileSystemPath in fileSystemComponent.FilesToPreserveList)
                                {
                                    RunCommand("cp -d -f /tmp/preservedFile" + i.ToString() + " " + fileSystemPath.Replace("%mount%", maintenanceFileSystemMountPath));
                                    RunCommand("rm -f /tmp/preservedFile" + i.ToString());
                                    i++;
                                }
                            }
                            // "error" makes the validation below skip the version read and count
                            // the attempt as a failure.
                            if (response[response.Count - 1] == "0")
                            {
                                currentVersion = string.Empty;
                            }
                            else
                            {
                                currentVersion = "error";
                            }

                            //Copy the device info files into the new file system

                            if (firmwareComponent is MatroxSv2FirmwareComponents.FileSystemImageComponent && (!firmwareComponent.Path.EndsWith("2")))
                            {
                                RunCommand("ls " + InfoFolder + Info1File + " >& /dev/null 2> /dev/null ; echo $?", out response);
                                if (response[0] == "0")
                                {
                                    RunCommand("mkdir -p " + maintenanceFileSystemMountPath + InfoFolder + " ; cp " + InfoFolder + "info?.gg " + maintenanceFileSystemMountPath + InfoFolder + " ; echo $?", out response);
                                }
                            }
                        }
                        else if (firmwareComponent.UpdateFileName.EndsWith(".rpm"))
                        {
                            // The package name comes from RpmPackageName, else from the update
                            // file name, else from "rpm -qf" on RpmInstalledFile.
                            string rpmPackageName = null;
                            bool aborted = false;
                            MatroxSv2FirmwareComponents.FileSystemComponent fileSystemComponent = (MatroxSv2FirmwareComponents.FileSystemComponent)firmwareComponent;
                            if (string.IsNullOrWhiteSpace(fileSystemComponent.RpmPackageName))
                            {
                                if (string.IsNullOrWhiteSpace(fileSystemComponent.RpmInstalledFile))
                                {
                                    // Parts after the first dotted triple of numbers and the one
                                    // following it are dropped. For example,
                                    // "foo-bar-1.2.3-r0.arm.rpm" gives "foo-bar".
                                    string[] rpmPackageNameParts = firmwareComponent.UpdateFileName.Split(new char[] { '-' });
                                    rpmPackageName = rpmPackageNameParts[0];
                                    int versionIndex = -1;
                                    for (int i = 1; i < rpmPackageNameParts.Length; i++)
                                    {
                                        string[] versionCheck = rpmPackageNameParts[i].Split(new char[] { '.' });
                                        if (versionCheck.Length == 3)
                                        {
                                            bool validVersion = true;
                                            foreach (string versionPart in versionCheck)
                                            {
                                                int versionNumber = 0;
                                                if (!Int32.TryParse(versionPart, out versionNumber))
                                                {
                                                    validVersion = false;
                                                    break;
                                                }
                                            }
                                            if (validVersion)
                                            {
                                                versionIndex = i;
                                                break;
                                            }
                                        }
                                    }

                                    for (int i = 1; i < rpmPackageNameParts.Length; i++)
                                    {
                                        if (i == versionIndex)
                                        {
                                            i++; //Skip the version and the part after it
                                            continue;
                                        }
                                        else if (rpmPackageNameParts[i] == "pub.rpm")
                                        {
                                            continue;
                                        }
                                        rpmPackageName += "-" + rpmPackageNameParts[i];
                                        if (rpmPackageName.EndsWith(".rpm"))
                                        {
                                            rpmPackageName = rpmPackageName.Substring(0, rpmPackageName.Length - 4);
                                        }
                                    }

                                    if (rpmPackageName == "SoftwarePack")
                                    {
                                        rpmPackageName = "Maevex2Pack";
                                    }
                                }
                                else
                                {
                                    bool done = false;
                                    // Repeats until the query finishes within RunRpmCommand's 120
                                    // s limit; each timeout resets the package database.
                                    while (!done)
                                    {
                                        if (!string.IsNullOrWhiteSpace(commandPrefix))
                                        {
                                            MountForChroot(maintenanceFileSystemMountPath);
                                        }
                                        done = RunRpmCommand(commandPrefix + "rpm -qf " + fileSystemComponent.RpmInstalledFile + " ; echo $?", out response);
                                    }
                                    if (response[response.Count - 1] == "0")
                                    {
                                        // The last two dash-separated parts (version and release)
                                        // are dropped. For example, "foo-bar-1.2-r0.arm" gives
                                        // "foo-bar".
                                        string[] rpmPackageNameParts = response[0].Split(new char[] { '-' });
                                        rpmPackageName = rpmPackageNameParts[0];
                                        for (int i = 1; i < (rpmPackageNameParts.Length - 2); i++)
                                        {
                                            rpmPackageName += "-" + rpmPackageNameParts[i];
                                        }
                                    }
                                    else
                                    {
                                        aborted = true;
                                    }
                                }
                            }
                            else
                            {
                                rpmPackageName = fileSystemComponent.RpmPackageName;
                            }

                            if (!aborted)
                            {
                                bool done = false;
                                if (!string.IsNullOrWhiteSpace(commandPrefix))
                                {
                                    MountForChroot(maintenanceFileSystemMountPath);
                                }
                                while (!done)
                                {
                                    // A non-zero exit here means the package is not known, so
                                    // installation goes straight to "rpm -ivh".
                                    done = RunRpmCommand(commandPrefix + "smart info " + rpmPackageName + " >& /dev/null ; echo $?", out response);
                                }
                                if (response[response.Count - 1] != "0")
                                {
                                    aborted = true;
                                }
                            }
                            if (!aborted)
                            {
                                if (RunRpmCommand(commandPrefix + "rpm --nodeps -e " + rpmPackageName + " ; echo $?", out response) && response[response.Count - 1] == "0")
                                {
                                    aborted = true;
                                }
                            }

                            if (aborted)
                            {
                                string mountPathAdmin = MountPartition(devicePath + "p2", true, 3, "/rw");
                                if (!string.IsNullOrWhiteSpace(commandPrefix))
                                {
                                    MountForChroot(maintenanceFileSystemMountPath);
                                }
                                // From the second attempt on, the package database is reset before
                                // installing.
                                if (loopForVersion > 0)
                                {
                                    RunCommand(commandPrefix + "if [ -z `smart channel --list` ]; then smart channel --add mydb type=rpm-sys name=\"RPM Database\" -y ; fi ; rm /var/lib/rpm/__db.* ; echo \"1.0\" > /etc/smart");
                                }

                                if (!RunRpmCommand(commandPrefix + "rpm --nosignature --nodeps " + (string.IsNullOrWhiteSpace(fileSystemComponent.RpmExtraParameters) ? string.Empty : fileSystemComponent.RpmExtraParameters) + " -ivh " + (string.IsNullOrWhiteSpace(commandPrefix) ? SourceFolder : mountPathAdmin + "/firmware/new/") + firmwareComponent.UpdateFileName, out response))
                                {
                                    aborted = false;
                                }
                            }
                            if (aborted)
                            {
                                RunCommand("rm /rw/boot/rpm");
                            }
                            else
                            {
                                // Reaching here a second time with the "rpm" marker already
                                // present fails the whole update instead of rebooting again.
                                RunCommand("ls /rw/boot/rpm>& /dev/null ; echo $?", out response);
                                if (response[response.Count - 1] == "0")
                                {
                                    componentInstallFailed = true;
                                    return;
                                }
                                RunCommand("touch /rw/boot/rpm ; sync");
                                // Returning here leaves the rest of this group for the next boot.
                                firmwareComponent.RebootRequired = true;
                                return;
                            }
                            if (!string.IsNullOrWhiteSpace(commandPrefix))
                            {
                                firmwareComponent.SkipValidation = true;
                            }
                        }
                        RunCommand("sync");
                    }
                    else if (firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation)
                    {
                        CreatePartition(devicePath, rootMountDevice, ref rebootToContinue, ((MatroxSv2FirmwareComponents.PartitionInformation)firmwareComponent));

                    }
                    else if (firmwareComponent is MatroxSv2FirmwareComponents.NetworkAddress)
                    {
                        immediateAddressChange = !firmwareComponent.Name.Contains("eth");

                        ProgressReport(-1, GetResource("UpdatingComponent").Replace("%name%", firmwareComponent.FriendlyName), true);

                        MatroxSv2FirmwareComponents.NetworkAddress networkComponent = ((MatroxSv2FirmwareComponents.NetworkAddress)firmwareComponent);
                        if (string.IsNullOrWhiteSpace(networkComponent.MacAddress))
                        {
                            GetNetworkAddress(networkComponent);
                        }
                        if (networkComponent.Name.StartsWith("eth"))
                        {
                            SetNetworkAddressSysVinit((MatroxSv2FirmwareComponents.NetworkAddress)firmwareComponent);
                        }
                        else
                        {
                            SetNetworkAddressSystemd((MatroxSv2FirmwareComponents.NetworkAddress)firmwareComponent);
                        }
                    }
                    // Unvalidated components, and any component handled while an immediate address
                    // change is pending, take their expected version as installed.
                    if (firmwareComponent.SkipValidation || immediateAddressChange)
                    {
                        currentVersion = firmwareComponent.VersionList[0];
                        versionDetected = true;
                    }
                    else
                    {
                        if (currentVersion != "error")
                        {
                            GetComponentVersion(firmwareComponent, devicePath, rootMountDevice, out currentVersion);
                        }
                        versionDetected = MatroxSv2FirmwareComponents.ComponentVersionMatch(firmwareComponent, currentVersion);
                        if (!versionDetected)
                        {
                            loopForVersion++;
                            // The third failed verification is final.
                            if (loopForVersion > 2)
                            {
                                ProgressReport(firmwareComponent.Percentage, GetResource("ComponentUpdateFailed").Replace("%name%", firmwareComponent.FriendlyName), true);
                                if (firmwareComponent.ComponentImportance == MatroxSv2FirmwareComponents.Importance.Optional)
                                {
                                    break;
                                }
                                else
                                {
                                    componentInstallFailed = true;
                                    return;
                                }
                            }
                        }
                    }
                }
                while (!versionDetected);

                foreach (string entry in firmwareComponent.DeleteEntry)
                {
                    DevicePersistentInfo.DeleteComponentEntry(entry, devicePath);
                }

                TimeSpan elapsed = DateTime.Now - firmwareComponentStart;
                // For example, 40.7 s is recorded as 42.
                int firmwareComponentUpdateTime = ((int)(elapsed.TotalSeconds)) + 2; //Fudge factor

                //We'll assume our firmware component completion time can't be an hour long, if so there's
                //obviously a time drift on our update processor and we shouldn't record it.
                if (firmwareComponentUpdateTime > 3600 || firmwareComponentUpdateTime < 1) firmwareComponentUpdateTime = 2;

                if (sv2DisplayProgress && firmwareComponent.Group == "SV2")
                {
                    registerAccessLocker.EnterWriteLock();
                    // Stops the SV2 progress display once its component is done; the 2 s pause
                    // lets the process exit.
                    RunCommand("killall SolvitraProgressBarDisplay-NoDrv ; sleep 2");
                    updatingSv2Components = false;
                    registerAccessLocker.ExitWriteLock();
                }


                if (immediateAddressChange == false)
                {
                    UpdateComponentVersionCacheFile(firmwareComponent, currentVersion, false);
                }
                // Inserts this component's outdated children right after it, so the next
                // iterations install them.
                CheckForComponentChildren(componentList, devicePath, index, rootMountDevice, true);
                if (versionDetected && currentVersion.Length > 2 && !(firmwareComponent is MatroxSv2FirmwareComponents.PartitionInformation))
                {
                    ProgressReport(firmwareComponent.Percentage, GetResource("ComponentUpdateCompleteVersion").Replace("%name%", firmwareComponent.FriendlyName).Replace("%version%", currentVersion).Replace("%seconds%", firmwareComponentUpdateTime.ToString()), true);
                }
                else
                {
                    ProgressReport(firmwareComponent.Percentage, GetResource("ComponentUpdateComplete").Replace("%name%", firmwareComponent.FriendlyName).Replace("%seconds%", firmwareComponentUpdateTime.ToString()), true);
                }

                // Installed files are deleted from a /tmp source to free space, except files
                // needed to read versions and the background image.
                if (SourceFolder.StartsWith("/tmp/"))
                {
                    if (!string.IsNullOrWhiteSpace(firmwareComponent.UpdateFileName) && !firmwareComponent.FileRequiredToGetVersion && firmwareComponent.UpdateFileName != FirmwareUpdaterBackground)
                    {
                        RunCommand("rm -f " + SourceFolder + firmwareComponent.UpdateFileName);
                    }
                }

                firmwareComponent.Completed = true;
                // A partition-table change stops the group; the remaining components wait for the
                // reboot.
                if (rebootToContinue)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Fills in the %mount%, %source%, %tools% and %serialnumber% placeholders.
        /// ProductInformation must be set. A null mount point removes %mount% entirely, because
        /// string.Replace treats null as empty.
        /// </summary>
        private string ReplaceCommandVariables(string command, string deviceMountPoint, string sourceFolder)
        {
            return command.Replace("%mount%", deviceMountPoint).Replace("%source%", sourceFolder).Replace("%tools%", ToolsFolder).Replace("%serialnumber%", this.ProductInformation.SerialNumber);
        }

        /// <summary>
        /// Binds the administrative partition, /proc, /sys, /dev, /run, /var/volatile and /tmp into
        /// the given root. This happens only once per instance, so a later call with a different
        /// mount point does nothing.
        /// </summary>
        private void MountForChroot(string deviceMountPoint)
        {
            if (!mountChrootComplete)
            {
                RunCommand("mount /dev/mmcblk0p2 " + deviceMountPoint + "/rw/ ; mount -t proc proc " + deviceMountPoint + "/proc/ ; mount --rbind /sys " + deviceMountPoint + "/sys/ ; mount --rbind /dev " + deviceMountPoint + "/dev/ ; mount --rbind /run " + deviceMountPoint + "/run/ ; mount --rbind /var/volatile " + deviceMountPoint + "/var/volatile ; mount --rbind /tmp " + deviceMountPoint + "/tmp/");
                mountChrootComplete = true;

            }
        }

        /// <summary>
        /// Runs the command with a 120 s limit. On timeout the thread is aborted, the package
        /// database is reset, and the method returns false with a null response, so callers must
        /// test the result before reading the response.
        /// </summary>
        private bool RunRpmCommand(string command, out List<string> response)
        {
            List<string> responseCopy = null;
            bool validResponse = false;

            int timeOut = 120;
            Thread updateRpmThread = new Thread(() => this.RunCommand(command, out responseCopy));
            updateRpmThread.Start();
            while (updateRpmThread.IsAlive && timeOut > 0)
            {
                timeOut--;
                Thread.Sleep(1000);
            }
            if (updateRpmThread.IsAlive)
            {
                //The RPM Database gets confused and throws it into a perpetual update mode, if it is done incorrectly
                //We terminate it if necessary and then forcibly clean up the database.
                updateRpmThread.Abort();
                RunCommand("if [ -z `smart channel --list` ]; then smart channel --add mydb type=rpm-sys name=\"RPM Database\" -y ; fi ; rm /var/lib/rpm/__db.* ; echo \"1.0\" > /etc/smart");
                response = null;
            }
            else
            {
                response = responseCopy;
                validResponse = true;
            }
            return validResponse;
        }

        /// <summary>
        /// Rewrites the interface's stanza as static, with the component's address, a /24 mask and
        /// a gateway ending in ".1". The old stanza's address, netmask, network and gateway lines
        /// are dropped.
        /// </summary>
        private void SetNetworkAddressSysVinit(MatroxSv2FirmwareComponents.NetworkAddress networkComponent)
        {

            string interfaceName = (networkComponent.Name).Split(new char[] { ' ' })[0];

            List<string> response = null;
            RunCommand("cat /rw/shared/etc/network/interfaces", out response);
            List<string> commands = new List<string>();
            commands.Add("rm /rw/shared/etc/network/interfaces.new");
            // The trailing exit-status line is excluded. It contains none of the skipped keywords,
            // so the look-ahead below stops on it.
            for (int i = 0; i < (response.Count - 1); i++)
            {
                if (response[i].Contains("iface " + interfaceName + " inet"))
                {
                    commands.Add("echo 'iface " + interfaceName + " inet static' >> /rw/shared/etc/network/interfaces.new");
                    commands.Add("echo '    address " + networkComponent.VersionList[0] + "' >> /rw/shared/etc/network/interfaces.new");
                    commands.Add("echo '    netmask 255.255.255.0' >> /rw/shared/etc/network/interfaces.new");
                    commands.Add("echo '    gateway " + GetGateway(networkComponent.VersionList[0]) + "' >> /rw/shared/etc/network/interfaces.new");
                    for (; response[i + 1].Contains("address ") || response[i + 1].Contains("netmask ") || response[i + 1].Contains("network ") || response[i + 1].Contains("gateway "); i++) ;
                }
                else
                {
                    commands.Add("echo '" + response[i] + "' >> /rw/shared/etc/network/interfaces.new");
                }
            }
            commands.Add("rm /rw/shared/etc/network/interfaces");
            commands.Add("mv /rw/shared/etc/network/interfaces.new /rw/shared/etc/network/interfaces");
            commands.Add("echo $?");

            this.RunCommands(commands, out response);
        }

        /// <summary>
        /// Builds a connman script that switches the cable service to a manual /24 address and runs
        /// it. Lines are appended with "&gt;&gt;", so repeated calls accumulate in the script.
        /// RunCommands sends a command starting with this script's path only once and does not wait
        /// for a result.
        /// </summary>
        private void SetNetworkAddressSystemd(MatroxSv2FirmwareComponents.NetworkAddress networkComponent)
        {
            string macAddress = networkComponent.MacAddress.ToLower();

            List<string> response = null;
            List<string> commands = new List<string>();
            commands.Add("echo '/usr/bin/connmanctl disconnect ethernet_" + macAddress + "_cable' >> " + ConnmanStaticScript);
            commands.Add("echo 'rm /rw/shared/var/lib/connman/network.config' >> " + ConnmanStaticScript);
            commands.Add("echo '/usr/bin/connmanctl config ethernet_" + macAddress + "_cable --ipv4 manual " + networkComponent.VersionList[0] + " 255.255.255.0 " + GetGateway(networkComponent.VersionList[0]) + "' >> " + ConnmanStaticScript);
            commands.Add("echo '/usr/bin/connmanctl connect ethernet_" + macAddress + "_cable' >> " + ConnmanStaticScript);
            commands.Add("/bin/chmod +x " + ConnmanStaticScript);
            commands.Add("echo $?");
            this.RunCommands(commands, out response);

            RunCommand(ConnmanStaticScript);
        }

        private string GetGateway(string networkAddress)
        {
            string[] addressParts = networkAddress.Split(new char[] { '.' });
            return addressParts[0] + "." + addressParts[1] + "." + addressParts[2] + ".1";
        }

        /// <summary>
        /// Recreates the partition when it is absent, smaller than a "+N" minimum, or of a
        /// different size. The partition and every higher-numbered one are deleted, and the new one
        /// starts after the highest remaining end sector. A partition below its minimum takes
        /// fdisk's default size.
        /// </summary>
        private void CreatePartition(string devicePath, string rootMountDevice, ref bool rebootToContinue, MatroxSv2FirmwareComponents.PartitionInformation partitionComponent)
        {

            int partitionSize = GetPartitionSize(devicePath, partitionComponent.Path);

            bool partitionGreaterThanMinimumFound = false;
            if (partitionComponent.VersionList[0].StartsWith("+"))
            {
                int minimumPartitionSize = Convert.ToInt32(partitionComponent.VersionList[0].Substring(1));
                if (partitionSize > minimumPartitionSize)
                {
                    // A partition larger than its "+N" minimum is kept, because its actual size
                    // becomes the expected size.
                    partitionComponent.VersionList[0] = partitionSize.ToString();
                }
                else
                {
                    partitionGreaterThanMinimumFound = true;
                }
            }

            if (partitionSize == 0 | partitionGreaterThanMinimumFound | partitionSize.ToString() != partitionComponent.VersionList[0])
            {
                // For example, Path "1" gives 1, and "p3" gives 3. deviceName keeps the "p" so
                // partition numbers can be appended to it.
                int partitionNumber = (partitionComponent.Path.Length) == 1 ? Convert.ToInt32(partitionComponent.Path) : Convert.ToInt32(partitionComponent.Path.Substring(1));
                //Unmount it first, if we are going to recreate it
                mountLocker.EnterUpgradeableReadLock();
                string myPartitionMountPath = GetPartitionMountPath(devicePath + partitionComponent.Path);
                mountLocker.ExitUpgradeableReadLock();
                //For all partitions after this one we'll also have to change the sector number
                string deviceName = devicePath + (partitionComponent.Path.Length > 1 ? partitionComponent.Path.Substring(0, partitionComponent.Path.Length - 1) : string.Empty);

                // Partition 2's connman settings are saved into partition 1 before it is deleted.
                if (partitionNumber == 2 && !string.IsNullOrWhiteSpace(myPartitionMountPath))
                {
                    //Back up the network configuration first
                    string mountPathAdmin = MountPartition(deviceName + "1", true);
                    if (!string.IsNullOrWhiteSpace(mountPathAdmin))
                    {
                        RunCommand("cd " + myPartitionMountPath + "/shared/var/lib/connman/ ; tar -zcf " + mountPathAdmin + "/connman.tar.gz ./ ; echo $?");
                    }
                }
                if (partitionSize > 0)
                {
                    // Partition 1 may not be deleted while the device runs from another partition
                    // on the same disk. Throwing here stops this group's thread.
                    if (rootMountDevice.Contains(devicePath) && !rootMountDevice.EndsWith("1") && partitionComponent.Path.EndsWith("1"))
                    {
                        string errorMessage = GetResource("ErrorCannotDeletePartition") + GetResource("ErrorUpdateCannotProceed");
                        ProgressReport(-1, errorMessage);

                        throw new Exception(errorMessage);
                    }
                }
                ProgressReport(-1, GetResource("UpdatingComponent").Replace("%name%", partitionComponent.FriendlyName), true);
                //We cannot delete mounted partitions
                if (rootMountDevice.Contains(devicePath))
                {
                    if (!string.IsNullOrWhiteSpace(myPartitionMountPath))
                    {
                        DismountPartition(devicePath + partitionComponent.Path, 3);
                    }
                }
                else
                {
                    for (int mountIndex = 4; mountIndex >= 0; mountIndex--)
                    {
                        DismountPartition(deviceName + mountIndex.ToString(), 3);
                    }
                }

                mountLocker.EnterWriteLock();
                if (partitionSize > 0)
                {
                    List<string> response = null;
                    List<string> commands = new List<string>();
                    commands.Add("echo '#!/bin/sh' > /tmp/part.sh");
                    commands.Add("echo 'cat <<EOF | /sbin/fdisk -u " + devicePath + "' >> /tmp/part.sh");
                    // Deletes from 4 down to the target. For example, target 2 gives "d 4", "d 3",
                    // "d 2".
                    for (int partitionWriteNumber = 4; partitionWriteNumber >= partitionNumber; partitionWriteNumber--)
                    {
                        commands.Add("echo 'd' >> /tmp/part.sh");
                        commands.Add("echo '" + partitionWriteNumber.ToString() + "' >> /tmp/part.sh");
                    }
                    commands.Add("echo 'w' >> /tmp/part.sh");
                    commands.Add("echo 'EOF' >> /tmp/part.sh");
                    commands.Add("/bin/chmod +x /tmp/part.sh");
                    commands.Add("/tmp/part.sh ; echo $?");
                    this.RunCommands(commands, out response);
                }
                int lastBlock = GetLastPartitionBlock(devicePath);

                {
                    List<string> response = null;
                    List<string> commands = new List<string>();
                    commands.Add("echo '#!/bin/sh' > /tmp/part.sh");
                    commands.Add("echo 'cat <<EOF | /sbin/fdisk -u " + devicePath + "' >> /tmp/part.sh");
                    commands.Add("echo 'n' >> /tmp/part.sh");
                    commands.Add("echo 'p' >> /tmp/part.sh");
                    commands.Add("echo '" + partitionNumber.ToString() + "' >> /tmp/part.sh");
                    // A blank answer accepts fdisk's default first sector.
                    if (lastBlock == 0)
                    {
                        commands.Add("echo ' ' >> /tmp/part.sh");
                    }
                    else
                    {
                        commands.Add("echo '" + (lastBlock + 1).ToString() + "' >> /tmp/part.sh");
                    }
                    commands.Add("echo '" + (partitionGreaterThanMinimumFound ? " " : "+" + partitionComponent.VersionList[0]) + "' >> /tmp/part.sh");
                    commands.Add("echo 'w' >> /tmp/part.sh");
                    commands.Add("echo 'EOF' >> /tmp/part.sh");
                    commands.Add("/bin/chmod +x /tmp/part.sh");
                    commands.Add("/tmp/part.sh ; echo $?");
                    this.RunCommands(commands, out response);
                    if (response[response.Count - 1] != "0")
                    {
                        if (!rootMountDevice.Contains(devicePath))
                        {
                            // DismountPartition takes the same lock, and a non-recursive
                            // ReaderWriterLockSlim throws if this thread still holds the write
                            // lock, so it is released around the loop.
                            mountLocker.ExitWriteLock();
                            for (int mountIndex = 4; mountIndex >= 0; mountIndex--)
                            {
                                DismountPartition(deviceName + mountIndex.ToString(), 3);
                            }
                            mountLocker.EnterWriteLock();
                        }

                        commands.Clear();
                        commands.Add("echo '#!/bin/sh' > /tmp/part.sh");
                        commands.Add("echo 'cat <<EOF | /sbin/fdisk -u " + devicePath + "' >> /tmp/part.sh");
                        commands.Add("echo 'w' >> /tmp/part.sh");
                        commands.Add("echo 'EOF' >> /tmp/part.sh");
                        commands.Add("/bin/chmod +x /tmp/part.sh");
                        commands.Add("/tmp/part.sh ; echo $?");
                        this.RunCommands(commands, out response);
                        // If even a plain table write fails, the new partition is left unformatted
                        // and a reboot is requested to continue.
                        if (response[response.Count - 1] != "0")
                        {
                            //The reboot will recreate all partitions
                            rebootToContinue = true;
                        }
                    }
                    else
                    {
                        RunCommand("yes | mkfs.ext4 " + devicePath + partitionComponent.Path);
                    }
                }
                mountLocker.ExitWriteLock();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Adds one lock per distinct non-blank group name; blank names get no lock.
        /// </summary>
        private void AddItemLockToList(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                bool found = false;
                foreach (MatroxSv2Firmware.ItemLock itemLock in itemLockList)
                {
                    if (itemLock.Name == name)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    itemLockList.Add(new MatroxSv2Firmware.ItemLock(name));
                }
            }
        }

        /// <summary>
        /// Blank or unknown groups are never locked. The locks are not recursive, so re-entering on
        /// the same thread, or releasing a lock not held, throws here and is only logged.
        /// </summary>
        private void LockItem(string name, bool lockItem)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                foreach (ItemLock itemLock in itemLockList)
                {
                    if (itemLock.Name == name)
                    {
                        try
                        {
                            if (lockItem)
                            {
                                itemLock.Locker.EnterWriteLock();
                            }
                            else
                            {
                                itemLock.Locker.ExitWriteLock();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("LockItem(\"" + name + "\", " + lockItem.ToString() + ") threw an exception: ", ex);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For each RequiredAfter name: an entry not added by a parent is moved to the end;
        /// otherwise the component is added from componentListProvided and marked AddedByParent.
        /// For each RequiredBefore name: the component is inserted at its RequiredBeforeIndex.
        /// Non-targeted entries are dropped or ignored, and added components are expanded
        /// recursively.
        /// </summary>
        private void IncludeRequiredComponents(MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent, ref List<MatroxSv2FirmwareComponents.FirmwareComponent> componentListBeingAddedInto, List<MatroxSv2FirmwareComponents.FirmwareComponent> componentListProvided, string devicePath, string rootMountDevice)
        {
            foreach (string componentAfter in firmwareComponent.RequiredAfterList)
            {
                bool alreadyAdded = false;
                for (int i = 0; i < componentListBeingAddedInto.Count; i++)
                {
                    MatroxSv2FirmwareComponents.FirmwareComponent checkFirmwareComponent = componentListBeingAddedInto[i];
                    if (checkFirmwareComponent.Name == componentAfter)
                    {
                        if (checkFirmwareComponent.AddedByParent == true)
                        {
                            alreadyAdded = true;
                            break;
                        }
                        else
                        {
                            componentListBeingAddedInto.RemoveAt(i);
                            if (!MatroxSv2FirmwareComponents.IsComponentTargetedMatch(checkFirmwareComponent, this.ProductInformation))
                            {
                                break;
                            }
                            componentListBeingAddedInto.Add(checkFirmwareComponent);
                            alreadyAdded = true;
                            break;
                        }
                    }
                }
                if (alreadyAdded == false)
                {
                    for (int index = 0; index < componentListProvided.Count; index++)
                    {
                        if (componentListProvided[index].Name == componentAfter)
                        {
                            if (!MatroxSv2FirmwareComponents.IsComponentTargetedMatch(componentListProvided[index], this.ProductInformation))
                            {
                                break;
                            }
                            // The version is read only when the expected version has at least 3
                            // characters and a root device is known.
                            if (componentListProvided[index].VersionList[0].Length < 3 || string.IsNullOrWhiteSpace(rootMountDevice))
                            {
                                ProgressReport(-1, GetResource("AddingRequiredComponent").Replace("%name%", componentListProvided[index].FriendlyName), true);
                            }
                            else
                            {
                                string currentVersion = null;
                                GetComponentVersion(componentListProvided[index], devicePath, rootMountDevice, out currentVersion);

                                ValidateVersionString(ref currentVersion, componentListProvided[index]);
                                ProgressReport(-1, GetResource("AddingRequiredComponentVersion").Replace("%name%", componentListProvided[index].FriendlyName).Replace("%version%", currentVersion), true);
                            }
                            componentListBeingAddedInto.Add(componentListProvided[index]);
                            componentListProvided[index].AddedByParent = true;
                            if (componentListProvided[index].RequiredAfterList.Count > 0)
                            {
                                IncludeRequiredComponents(componentListProvided[index], ref componentListBeingAddedInto, componentListProvided, devicePath, rootMountDevice);
                            }
                            break;
                        }
                    }
                }
            }


            foreach (string componentBefore in firmwareComponent.RequiredBeforeList)
            {
                bool alreadyAdded = false;
                for (int i = 0; i < componentListBeingAddedInto.Count; i++)
                {
                    MatroxSv2FirmwareComponents.FirmwareComponent checkFirmwareComponent = componentListBeingAddedInto[i];
                    if (checkFirmwareComponent.Name == componentBefore)
                    {
                        if (MatroxSv2FirmwareComponents.IsComponentTargetedMatch(checkFirmwareComponent, this.ProductInformation))
                        {
                            alreadyAdded = true;
                            break;
                        }
                        else
                        {
                            componentListBeingAddedInto.RemoveAt(i);
                            break;
                        }
                    }
                }
                if (alreadyAdded == false)
                {
                    for (int index = 0; index < componentListProvided.Count; index++)
                    {
                        if (componentListProvided[index].Name == componentBefore)
                        {
                            if (!MatroxSv2FirmwareComponents.IsComponentTargetedMatch(componentListProvided[index], this.ProductInformation))
                            {
                                break;
                            }
                            if (componentListProvided[index].VersionList[0].Length < 3)
                            {
                                ProgressReport(-1, GetResource("AddingRequiredComponentBefore").Replace("%name%", componentListProvided[index].FriendlyName).Replace("%parent%", firmwareComponent.FriendlyName), true);
                            }
                            else
                            {
                                string currentVersion = null;
                                GetComponentVersion(componentListProvided[index], devicePath, rootMountDevice, out currentVersion);

                                ValidateVersionString(ref currentVersion, componentListProvided[index]);
                                ProgressReport(-1, GetResource("AddingRequiredComponentBeforeVersion").Replace("%name%", componentListProvided[index].FriendlyName).Replace("%parent%", firmwareComponent.FriendlyName).Replace("%version%", currentVersion), true);
                            }
                            // RequiredBeforeIndex must not exceed the list's current count, or
                            // Insert throws.
                            componentListBeingAddedInto.Insert(componentListProvided[index].RequiredBeforeIndex, componentListProvided[index]);
                            if (componentListProvided[index].RequiredAfterList.Count > 0)
                            {
                                IncludeRequiredComponents(componentListProvided[index], ref componentListBeingAddedInto, componentListProvided, devicePath, rootMountDevice);
                            }
                            break;
                        }
                    }
                }
            }
        }

        private bool RootMountHasWriteAccess()
        {
            List<string> response;
            RunCommand("mount", out response);

            // Only the first line of the mount output is examined.
            return (response[0].Contains("(rw"));
        }

        private string GetMountPathPartition(string mountPath)
        {
            Log.Debug(@"Entering MatroxSv2Firmware.GetMountPathPartition with mountPath=" + mountPath);

            string partitionLabel = string.Empty;

            List<string> response = null;
            RunCommand("mount | grep \"" + mountPath + "\" ; echo $?", out response);
            if (response[response.Count - 1] == "0")
            {
                // Returns the first field (the device) of the first mount line containing the
                // path, or empty.
                partitionLabel = response[0].Split(new char[0])[0];
            }
            Log.Debug(@"Exiting MatroxSv2Firmware.GetMountPathPartition with partitionLabel=" + partitionLabel);

            return partitionLabel;
        }

        /// <summary>
        /// Returns the largest power of two up to 1024 that divides fileSize. For example, 3072
        /// gives 1024, 1536 gives 512 and 100 gives 4; an odd size gives 1 and 0 gives 1024.
        /// </summary>
        private int GetBlockSize(int fileSize)
        {
            int blockSize = 1024;
            for (; ((fileSize % blockSize) != 0); blockSize /= 2) { }
            return blockSize;
        }

        /// <summary>
        /// Compares dot-separated numbers left to right, treating absent parts as 0. For example,
        /// "1.2" equals "1.2.0" and "1.10" is newer than "1.9". An empty reference always passes,
        /// an empty current version always fails, and non-numeric parts throw.
        /// </summary>
        private bool VersionEqualOrNewer(string currentVersion, string referenceVersion)
        {
            Log.Debug(@"Entering MatroxSv2Firmware.VersionEqualOrNewer with currentVersion: " + currentVersion + " and referenceVersion: " + referenceVersion);

            if (referenceVersion.Length == 0)
            {
                return true;
            }
            if (currentVersion.Length == 0)
            {
                return false;
            }

            bool equalOrNewer = true;
            string[] currentVersionDotParts = currentVersion.Split(new char[] { '.' });
            string[] referenceVersionDotParts = referenceVersion.Split(new char[] { '.' });
            int maxIndex = referenceVersionDotParts.Length > currentVersionDotParts.Length ? referenceVersionDotParts.Length : currentVersionDotParts.Length;
            for (int i = 0; i < maxIndex; i++)
            {
                int currentVersionNumber = currentVersionDotParts.Length > i ? Convert.ToInt32(currentVersionDotParts[i], CultureInfo.InvariantCulture.NumberFormat) : 0;
                int referenceVersionNumber = referenceVersionDotParts.Length > i ? Convert.ToInt32(referenceVersionDotParts[i], CultureInfo.InvariantCulture.NumberFormat) : 0;

                if (currentVersionNumber > referenceVersionNumber)
                {
                    break;
                }
                else if (currentVersionNumber < referenceVersionNumber)
                {
                    equalOrNewer = false;
                    break;
                }
            }

            Log.Debug(@"Exiting MatroxSv2Firmware.VersionEqualOrNewer");

            return equalOrNewer;
        }

        /// <summary>
        /// Accepts exactly four numeric dot-separated parts. Anything else, for example "1.2.3",
        /// becomes DefaultVersion.
        /// </summary>
        private void ValidateVersion(ref string version)
        {
            Log.Debug(@"Entering MatroxSv2Firmware.ValidateVersion with version: " + version);

            bool versionValid = false;

            if (version.Length > 0)
            {
                string[] versionDotParts = version.Split(new char[] { '.' });
                versionValid = (versionDotParts.Length == 4);
                if (versionValid)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        try
                        {
                            Convert.ToInt32(versionDotParts[i]);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception occurred in MatroxSv2Firmware.ValidateVersion", ex);
                            versionValid = false;
                            break;
                        }
                    }
                }
            }

            if (!versionValid)
            {
                version = DefaultVersion;
            }

            Log.Debug(@"Exiting MatroxSv2Firmware.ValidateVersion");
        }

        /// <summary>
        /// Expects raw deflate data with no zlib or gzip header, as DeflateStream reads.
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {
            MemoryStream compressedStream = new MemoryStream(data);
            MemoryStream decompressedStream = new MemoryStream();
            using (DeflateStream deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
            {
                deflateStream.CopyTo(decompressedStream);
            }
            return decompressedStream.ToArray();
        }

        /// <summary>
        /// Detection passes skipLock because it reads versions one at a time; the parallel update
        /// threads take the lock.
        /// </summary>
        protected virtual void UpdateComponentVersionCacheFile(MatroxSv2FirmwareComponents.FirmwareComponent component, string version, bool skipLock = false)
        {
            if (!skipLock)
            {
                componentVersionCacheFileLocker.EnterWriteLock();
            }
            DevicePersistentInfo.SetComponentVersion(component.Name, version);
            if (!skipLock)
            {
                componentVersionCacheFileLocker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Takes the last "root=" value on the kernel command line, up to the next space. If the
        /// value contains ':', the part after the first colon is used. For example,
        /// "root=/dev/mmcblk0p3 rw" gives "/dev/mmcblk0p3".
        /// </summary>
        protected string GetRootMountDevice()
        {
            string rootMountDevice = string.Empty;

            List<string> response;
            RunCommand("cat /proc/cmdline", out response);

            string[] rootValueParts = response[0].Split(new string[] { "root=" }, StringSplitOptions.RemoveEmptyEntries);

            rootValueParts = rootValueParts[rootValueParts.Length - 1].Split(new char[] { ' ' });
            if (rootValueParts[0].Contains(":"))
            {
                rootValueParts = rootValueParts[0].Split(new char[] { ':' });
                rootMountDevice = rootValueParts[1];
            }
            else
            {
                rootMountDevice = rootValueParts[0];
            }
            return rootMountDevice;
        }

        protected bool GetPartitionMountWriteAccess(string partitionLabel)
        {
            Log.Debug(@"Entering MatroxSv2Firmware.GetPartitionMountWriteAccess with label=" + partitionLabel);

            bool writeAccess = false;
            List<string> response = null;
            // A mount line is writable when its options start with "(rw,".
            RunCommand("mount | grep \"" + partitionLabel + "\" | grep \"(rw,\" ; echo $?", out response);
            writeAccess = (response[response.Count - 1] == "0");

            Log.Debug(@"Exiting MatroxSv2Firmware.GetPartitionMountWriteAccess with writeAccess=" + writeAccess.ToString());
            return writeAccess;
        }

        /// <summary>
        /// Unmounts repeatedly until the partition no longer appears or the retries run out; the
        /// default count is effectively unlimited. "/" is never unmounted, and mount folders under
        /// /tmp/ are removed.
        /// </summary>
        protected void DismountPartition(string partitionLabel, int retry = 99999999)
        {
            Log.Debug("Entering MatroxSv2Firmware.DismountPartition with partition label=" + partitionLabel);

            string mountPath = string.Empty;

            mountLocker.EnterUpgradeableReadLock();
            while (string.Empty != (mountPath = GetPartitionMountPath(partitionLabel)))
            {
                if (mountPath == "/")
                {
                    break;
                }
                mountLocker.EnterWriteLock();
                RunCommand(@"/bin/umount " + mountPath + " >& /dev/null");
                if (mountPath.StartsWith("/tmp/"))
                {
                    RunCommand(@"rmdir " + mountPath);
                }
                mountLocker.ExitWriteLock();
                retry--;
                if (retry < 1)
                {
                    break;
                }
            }
            mountLocker.ExitUpgradeableReadLock();
            Log.Debug("Exiting MatroxSv2Firmware.DismountPartition");
        }

        /// <summary>
        /// Locked only when another identifier holds the lock. With TakeOverLock set this always
        /// returns false.
        /// </summary>
        public bool IsLocked(string systemIdentifier)
        {
            bool locked = false;
            if (TakeOverLock == false)
            {
                string currentLockAddress = GetLockAddress();
                if (currentLockAddress != string.Empty)
                {
                    locked = (currentLockAddress != systemIdentifier);
                }
            }

            return locked;
        }

        public string GetLockAddress()
        {
            Log.Debug("Entering MatroxSv2Firmware.GetLockAddress");

            string address = deviceLocker.LockAddress;

            Log.Debug("Exiting MatroxSv2Firmware.GetLockAddress with address=" + address);
            return address;
        }

        public bool Lock(string systemAddress)
        {
            bool returnValue = true;
            if (IgnoreLock)
            {
                // Reports whether the device is free without taking the lock.
                returnValue = !deviceLocker.IsLocked;
            }
            else
            {

                Log.Debug("Entering MatroxSv2Firmware.Lock with systemAddress=" + systemAddress);

                lockAddress = systemAddress;
                returnValue = deviceLocker.Lock(systemAddress, TakeOverLock);

                Log.Debug("Exiting MatroxSv2Firmware.Lock with returnValue=" + returnValue.ToString());
            }

            return returnValue;
        }

        public void Unlock()
        {
            if (!IgnoreLock)
            {
                Log.Debug("Entering MatroxSv2Firmware.Unlock");

                deviceLocker.Unlock();

                Log.Debug("Exiting MatroxSv2Firmware.Unlock");
            }
        }

        public bool IsWebServiceRunning(string serviceName)
        {
            Log.Debug("Entering MatroxSv2Firmware.IsWebServiceRunning checking for " + serviceName);

            bool found = false;

            List<string> response = null;
            RunCommand("ps | grep " + serviceName + ".WebServiceHost", out response);
            foreach (string responseLine in response)
            {
                // The grep process itself also matches, so its line is excluded.
                if (responseLine.Contains(serviceName) && responseLine.Contains("grep") == false)
                {
                    found = true;
                    break;
                }
            }

            Log.Debug("Entering MatroxSv2Firmware.IsWebServiceRunning returning " + found.ToString());
            return found;
        }

        /// <summary>
        /// Leaves a /tmp/rebooting marker and syncs before rebooting. The reboot runs on its own
        /// thread because the command may never return, and the 1 s pause gives it time to start.
        /// </summary>
        public virtual void SendRestartCommand()
        {
            Log.Debug("Entering MatroxSv2Firmware.SendRestartCommand");
            List<string> response = null;

            List<string> commands = new List<string>();
            commands.Add("touch /tmp/rebooting");
            commands.Add("sync");
            commands.Add("echo $?");
            this.RunCommands(commands, out response);

            Thread rebootThreadProcess = new Thread(() => this.RunCommand("/sbin/reboot"));
            rebootThreadProcess.Start();
            Thread.Sleep(1000);

            Log.Debug("Exiting MatroxSv2Firmware.SendRestartCommand");
        }

        /// <summary>
        /// Repeats the call until the delegate returns 0 with at least one line, and treats
        /// exceptions as a failed attempt. Reboot, connman-script and LocalUpdater.exe commands are
        /// sent once, and their response may stay null. The return value is always Success.
        /// </summary>
        public UpdateReturnState RunCommands(List<string> commands, out List<string> response)
        {
            UpdateReturnState returnValue = UpdateReturnState.Success;

            int tries = 0;
            response = null;
            bool gatherResponseCodes = false;

            foreach (string command in commands)
            {
                if (command.Contains("/sbin/reboot") || command.StartsWith(ConnmanStaticScript) || command.Contains("LocalUpdater.exe"))
                {
                    gatherResponseCodes = true;
                    break;
                }
            }
            while (tries == 0)
            {
                int result = -1;
                try
                {
                    result = commandDelegate.Invoke(commands, out response);
                }
                catch
                {
                    //Assume reboot was issued..
                }
                // These commands may cut the connection, so no result is waited for.
                if (gatherResponseCodes)
                {
                    break;
                }

                if (result == 0)
                {
                    tries = response.Count;
                }
            }

            return returnValue;
        }

        public UpdateReturnState RunCommand(string command)
        {
            List<string> response = null;
            return RunCommand(command, out response);
        }

        public UpdateReturnState RunCommand(string command, out List<string> response)
        {
            // With the appended exit status, callers can read response[Count - 1] as the status,
            // and response[0] is the status too when the output is redirected away.
            if (!command.Contains("echo $?"))
            {
                command += " ; echo $?"; //Try to ensure the mechanisms returns at least one value
            }

            List<string> commands = new List<string>();
            commands.Add(command);

            return this.RunCommands(commands, out response);
        }

        public void SetDateTime()
        {
            Log.Debug("Entering SetDateTime");

            // The device clock is set from this process's local time, and hwclock -u -w then
            // stores it in the hardware clock as UTC.
            RunCommand("date -s \"" + DateTime.Now.ToString("yyyy-MM-dd H:mm:ss") + "\"");

            RunCommand("/sbin/hwclock -u -w");

            Log.Debug("Exiting SetDateTime");
        }

        /// <summary>
        /// Finds the interface's "HWaddr" line and stores the MAC without colons. The IPv4 address
        /// comes from the following "inet addr:" line. CurrentAddress is left unchanged when that
        /// line is absent.
        /// </summary>
        public void GetNetworkAddress(MatroxSv2FirmwareComponents.NetworkAddress networkComponent)
        {
            string interfaceName = (networkComponent.Name).Split(new char[] { ' ' })[0];
            string networkAddress = string.Empty;

            List<string> response = null;
            RunCommand("ifconfig | grep -A1 'HWaddr'", out response);
            for (int i = 0; i < response.Count; i++)
            {
                if (response[i].StartsWith(interfaceName))
                {
                    string[] responseParts = (response[i].Split(new string[] { "HWaddr " }, StringSplitOptions.RemoveEmptyEntries))[1].Split(new char[] { ':' });
                    networkComponent.MacAddress = string.Empty;
                    foreach (string responsePart in responseParts)
                    {
                        networkComponent.MacAddress += responsePart;
                    }
                    networkComponent.MacAddress = networkComponent.MacAddress.Trim();

                    if (response.Count <= (i + 1) || !response[i + 1].Contains("inet addr:"))
                    {
                        break;
                    }
                    networkAddress = response[i + 1].Split(new char[] { ':' })[1].Split(new char[] { ' ' })[0];
                    networkComponent.CurrentAddress = networkAddress;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when md5sum exits non-zero.
        /// </summary>
        public string GetFileMD5(string filePath)
        {
            string md5 = string.Empty;
            List<string> response = null;
            RunCommand("/usr/bin/md5sum " + filePath + " | cut -f1 -d ' ' ; echo $?", out response);
            if (response[response.Count - 1] == "0")
            {
                md5 = response[0];
            }
            return md5;
        }

        public void SetLedFlashState(LedColor ledColor, LedBlink ledBlink, bool finished = false)
        {
            // When not finished, further setled calls are appended for the second LED.
            RunCommand("cd /tmp/tools ; ./setled.sh -sc 0 0 ; ./setled.sh -sc 1 0 ; ./setled.sh -i 0 -c " + ((int)ledColor).ToString() + " -b " + ((int)ledBlink).ToString() + (finished ? string.Empty : " ; ./setled.sh -i 1 -c 0 -b 0 ; ./setled.sh -sc 0 2 ; ./setled.sh -sc 1 2"));
        }

        /// <summary>
        /// Returns the third field ("&lt;dev&gt; on &lt;path&gt; ...") of the first mount line
        /// containing the label, or empty. The match is by substring.
        /// </summary>
        public string GetPartitionMountPath(string partitionLabel)
        {
            Log.Debug(@"Entering MatroxSv2Firmware.GetPartitionMountPath with label=" + partitionLabel);

            string mountPath = string.Empty;

            List<string> response = null;
            RunCommand("mount | grep \"" + partitionLabel + "\" ; echo $?", out response);
            if (response[response.Count - 1] == "0")
            {
                mountPath = response[0].Split(new char[0])[2];
            }
            Log.Debug(@"Exiting MatroxSv2Firmware.GetPartitionMountPath with mountPath=" + mountPath);

            return mountPath;
        }

        /// <summary>
        /// Returns the existing mount path, or mounts at preferredMountFolder (default
        /// "/tmp/&lt;label&gt;") for up to numberOfAttempts tries, returning empty on failure. A
        /// read-only mount is remounted read-write when required. Any mount or remount is recorded
        /// in UpdaterMounts for later unmounting.
        /// </summary>
        public virtual string MountPartition(string devicePath, bool requireWriteAccess, int numberOfAttempts = 3, string preferredMountFolder = null)
        {
            string[] partitionPathParts = devicePath.Split(new char[] { '/' });
            string partitionLabel = partitionPathParts[partitionPathParts.Length - 1];

            string mountPath = string.Empty;
            bool changesWereMade = false;
            if (preferredMountFolder == null)
            {
                preferredMountFolder = "/tmp/" + partitionLabel;
            }

            mountLocker.EnterUpgradeableReadLock();
            while (string.Empty == (mountPath = GetPartitionMountPath(partitionLabel)))
            {
                if (numberOfAttempts <= 0)
                {
                    break;
                }

                changesWereMade = true;
                numberOfAttempts--;

                List<string> commands = new List<string>();
                // Any stale mount at the folder is forced off before mounting.
                commands.Add(@"umount -f " + preferredMountFolder + " >& /dev/null");
                commands.Add(@"mkdir -p " + preferredMountFolder + " >& /dev/null");
                commands.Add(@"mount -o " + (requireWriteAccess ? "rw" : "ro") + @" " + devicePath + @" " + preferredMountFolder + " >& /dev/null ; echo $?");

                mountLocker.EnterWriteLock();
                List<string> response = null;
                this.RunCommands(commands, out response);
                mountLocker.ExitWriteLock();
            }

            if (!changesWereMade && requireWriteAccess)
            {
                if (!GetPartitionMountWriteAccess(partitionLabel))
                {
                    RunCommand("mount -o remount,rw " + mountPath);
                    changesWereMade = true;

                    if (mountPath == "/")
                    {
                        // When "/" itself is remounted writable, /var/lib is unmounted as well.
                        RunCommand("umount /var/lib");
                    }
                }
            }
            mountLocker.ExitUpgradeableReadLock();

            if (changesWereMade)
            {
                UpdaterMountsLocker.EnterUpgradeableReadLock();
                if (!UpdaterMounts.Contains(devicePath))
                {
                    UpdaterMountsLocker.EnterWriteLock();
                    UpdaterMounts.Add(devicePath);
                    UpdaterMountsLocker.ExitWriteLock();
                }
                UpdaterMountsLocker.ExitUpgradeableReadLock();
            }

            return mountPath;
        }
        #endregion
    }
}
