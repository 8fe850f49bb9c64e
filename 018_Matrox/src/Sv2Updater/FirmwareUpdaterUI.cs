/*
 * Drives a Windows Forms wizard that finds PCI devices, matches each one against the update
 * packages listed in a contents file, and runs firmware updates on the devices the user selects.
 * Loading the form parses command-line switches, checks the packages and starts a detection worker
 * that spawns one thread per device. Each of those threads runs DeviceLocated, which registers the
 * device with the ProgressTracker and decides whether it needs an update. A polling worker keeps
 * the selection label and the Update button current while the form runs. The Update button, or
 * automatic mode, starts a second worker that runs one update thread per selected row and turns
 * the results into the process exit code. Worker threads change controls through Invoke or
 * BeginInvoke, and they share the detection count under a reader-writer lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.IO.Compression;
using Microsoft.Deployment.Compression.Cab;
using Matrox;

namespace Sv2Updater
{
    /// <summary>
    /// This Class provides a User Interface to update the Firmware
    /// of a Matrox Sv2 Device.
    /// </summary>
    public partial class FirmwareUpdaterUI : Form
    {
        /// <summary>
        /// Shared log4net logger for this class; exceptions caught on worker threads are written
        /// here at Debug level and otherwise swallowed.
        /// </summary>
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Separator placed between an identifier and its text. ProgressReport splits each message
        /// at the first colon and skips two characters, so every message must use exactly this
        /// two-character form.
        /// </summary>
        private const string ColonSpace = ": ";
        private const char ForwardSlash = '/';
        private const char BackSlash = '\\';
        private const int ExpandedHeight = 500;
        private const int CollapsedHeight = 320;
        /// <summary>
        /// Equals 500 / 320 = 1.5625. The log toggle multiplies or divides the current height by
        /// it, so a 320-pixel form grows to 500 and shrinks back to 320.
        /// </summary>
        private const float HeightResizeRatio = ExpandedHeight / (float)CollapsedHeight;
        private bool showingLog = false;
        /// <summary>
        /// Guards detectionThreadCount, which several detection threads change at the same time.
        /// </summary>
        private ReaderWriterLockSlim detectionThreadCountLocker = new System.Threading.ReaderWriterLockSlim();
        private ProgressTracker progressTracker;
        private string sourceFolder;
        /// <summary>
        /// Set while updates run. It is volatile because the selection poller thread reads it every
        /// 100 ms, and OnFormClosing checks it before asking for confirmation.
        /// </summary>
        private volatile bool updateInProgress = false;
        /// <summary>
        /// Number of DeviceLocated calls still running; the Update button stays disabled while it
        /// is above zero.
        /// </summary>
        private int detectionThreadCount = 0;
        /// <summary>
        /// Path separator used to cut the executable path down to its folder and to end the log
        /// folder; it is chosen in the constructor.
        /// </summary>
        private char folderCharacter = '\\';
        /// <summary>
        /// Reads the package contents file from the executable's folder at load time.
        /// </summary>
        private MatroxSv2FirmwareComponents componentReader = new MatroxSv2FirmwareComponents();
        /// <summary>
        /// Keeps the selection poller looping; it is cleared when the form closes.
        /// </summary>
        private volatile bool running = false;
        /// <summary>
        /// Flags passed to each device's CanUpdate and PerformUpdate. They are reset to Default at
        /// load and then extended by the /u switch.
        /// </summary>
        private Matrox.UpdateParameters updateParameters = Matrox.UpdateParameters.Default;
        /// <summary>
        /// Set by the /g or /s switch. Detection then ends by pressing Update itself, and the
        /// message boxes shown before exiting are suppressed.
        /// </summary>
        private bool automaticallyStartUpdate = false;
        // Serial numbers of the boards forced by an unbranded package identifier.
        private ConcurrentDictionary<string, bool> forcedDevices = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// True for the whole detection pass, so UpdateControls keeps the progress bar visible even
        /// while the thread count is zero between thread starts.
        /// </summary>
        private volatile bool detectionRunning;
        /// <summary>
        /// Process exit code used on a normal close; it becomes 1 once any device update fails.
        /// </summary>
        private int returnErrorLevel = 0;
        private NativeMethods.UpdateClient_Callback updateClientCallback;
        /// <summary>
        /// Set by /s. It hides the form before an automatic update, and it stops a later /parent
        /// switch from positioning the window.
        /// </summary>
        private bool silent;
        /// <summary>
        /// Path of a .cab or .zip package given by /cab or /zip. When it is set, the signature
        /// checks wait until the package is unpacked.
        /// </summary>
        private string compressedFile = null;
        /// <summary>
        /// Makes a close started by the Cancel button exit with code 1.
        /// </summary>
        private bool cancelButtonClicked;
        /// <summary>
        /// Folder for the per-device log files. It ends with the separator so identifiers can be
        /// appended directly as file names.
        /// </summary>
        private string persistentLogFolder = null;
        /// <summary>
        /// Set when /parent supplies a window handle that parses; the Update button is then never
        /// turned into a Close button.
        /// </summary>
        private bool hasParent = false;

        /// <summary>
        /// Package descriptions loaded at startup. The list is static, and detection threads
        /// enumerate it at the same time, so entries are pruned only during load, before detection
        /// begins.
        /// </summary>
        public static List<MatroxSv2FirmwareComponents.UpdatePackageContents> FileContentsList { get; set; }

        
        /// <summary>
        /// Constructor.
        /// Initialize the components on the form.
        /// </summary>
        public FirmwareUpdaterUI()
        {
            // load needed stuff from ressources before initialization
            DeviceProgressIndicatorControl.LabelSerialNumber = MatroxCommon.GetResourceString("LabelSerialNumber");
            DeviceProgressIndicatorControl.LabelVersion = MatroxCommon.GetResourceString("LabelVersion");

            // Initialize
            InitializeComponent();

            // Load strings from resources
            this.buttonUpdate.Text = MatroxCommon.GetResourceString("Next");
            this.buttonAbort.Text = MatroxCommon.GetResourceString("Cancel");
            this.buttonBack.Text = MatroxCommon.GetResourceString("Back");
            this.labelStatus.Text = MatroxCommon.GetResourceString("LabelSelected");
            this.labelSerialNumberColumn.Text = MatroxCommon.GetResourceString("SerialNumber");
            this.labelVersionColumn.Text = MatroxCommon.GetResourceString("Version");
            this.labelStatusColumn.Text = MatroxCommon.GetResourceString("Status");
            // Replaces the designer's placeholder title with the localized one.
            this.Text= MatroxCommon.GetResourceString("BusUpdaterTitle");
            this.buttonShowHideLog.Text = MatroxCommon.GetResourceString("ShowLog");

            // Kept in a field so the same delegate instance stays referenced for as long as the
            // form exists.
            updateClientCallback = UpdateClientCallback;

            // Replaces the icon that InitializeComponent loaded with the one from the localized
            // resources.
            this.Icon = (Icon)MatroxCommon.GetResourceObject("MainIcon", CultureInfo.CurrentUICulture);

            // create the device list
            NativeMethods.avslDeviceList = new List<string>();

            // get the source folder from the path of this exe
            sourceFolder = Application.ExecutablePath;

            // see what flavor of OS we're on
            if (Path.DirectorySeparatorChar == BackSlash)
            {
                // if executing from a network location error and close
                if (sourceFolder.StartsWith(@"\\"))
                {
                    // A path that starts with two backslashes is a UNC network share. The updater
                    // warns and exits with code 1 instead of running from there.
                    MessageBox.Show(MatroxCommon.GetResourceString("ErrorNetworkExecution"), MatroxCommon.GetResourceString("BusUpdaterTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(1);
                }

                this.folderCharacter = BackSlash;
                // Default Windows log folder: the ProgramData directory plus a subfolder named in
                // the resources, ending in a backslash. The /l switch can replace it.
                persistentLogFolder = Environment.GetEnvironmentVariable("ProgramData") + BackSlash + MatroxCommon.GetResourceString("PersistentLogLocation") + BackSlash;
            }
            else
            {
                // the O/S is Unix based
                this.folderCharacter = ForwardSlash;
                // On Unix-like systems the logs go to /tmp/ by default.
                persistentLogFolder = ForwardSlash + "tmp" + ForwardSlash;
            }
        }

        /// <summary>
        /// Called with true when each DeviceLocated call starts and with false when it ends. The
        /// new count is handed to UpdateControls while the write lock is still held. Without that,
        /// UpdateControls would take the read lock itself, and ReaderWriterLockSlim in its default
        /// non-recursive mode throws when a thread that holds the write lock asks for the read
        /// lock.
        /// </summary>
        private void IncrementDetectionThreadCount(bool add)
        {
            this.detectionThreadCountLocker.EnterWriteLock();

            if(add)
                this.detectionThreadCount++;
            else
                this.detectionThreadCount--;

            int detectionThreadCountCopy = this.detectionThreadCount;

            UpdateControls(detectionThreadCountCopy);

            this.detectionThreadCountLocker.ExitWriteLock();
        }

        /// <summary>
        /// -100 is a marker meaning no count was supplied, so the current count is read under the
        /// read lock. Callers that already hold the write lock pass the value in instead.
        /// </summary>
        private void UpdateControls(int detectionCount = -100)
        {
            if (detectionCount == -100)
            {
                this.detectionThreadCountLocker.EnterReadLock();
                detectionCount = this.detectionThreadCount;
                this.detectionThreadCountLocker.ExitReadLock();
            }

            // The bar is shown while detection runs or any device thread is still working. The
            // Update button is enabled only when no device thread is active.
            bool progressBarVisible = detectionRunning == true || detectionCount > 0;

            // Invoke runs each setter on the UI thread and waits for it. Any exception from these
            // calls is logged at Debug level and otherwise ignored.
            try
            {
                buttonUpdate.Invoke(new MethodInvoker(() => SetControlEnabled(buttonUpdate, detectionCount == 0)));
                progressBar.Invoke(new MethodInvoker(() => SetControlVisible(progressBar, progressBarVisible)));
            }
            catch (Exception e)
            {
                Log.Debug("Exception occurred in UpdateControls: ", e);
            }
        }

        /// <summary>
        /// Update the progress bar and write progress message to the screen
        /// </summary>
        /// <param name="percentComplete"></param>
        /// <param name="message"></param>
        private void ProgressReport(int percentComplete, string message)
        {
            // Messages must have the form 'identifier: text'. In 'DEVICE 1: Detecting' the colon
            // is at index 8, so the identifier is 'DEVICE 1' and the text starts at index 10,
            // after the colon and the space. The identifier also names the log file and the
            // tracker row.
            int separatorIndex = message.IndexOf(':');
            string identifier = message.Substring(0, separatorIndex);
            string text = message.Substring(separatorIndex + 2);

            if(!string.IsNullOrWhiteSpace(text))
            {
                // Percent values below zero are markers, not progress, so only values of 0 or more
                // add a suffix: 50 gives '  (50%)'. The list box and the console get the whole
                // original message, including any timestamp prefix.
                string logText = message + (percentComplete >= 0 ? "  (" + percentComplete.ToString() + "%)" : "");
                DateTime messageDateTime = DateTime.Now;

                // Text may begin with a bracketed timestamp in yyyy-MM-dd H:mm:ss form. If it
                // parses, it replaces the current time in the log file, and the bracketed part is
                // cut from the text. If the parse fails, messageDateTime becomes
                // DateTime.MinValue, because TryParseExact sets its out argument even on failure.
                if (text.StartsWith("["))
                {
                    int endDateTimeIndex = text.IndexOf(']');
                    DateTime.TryParseExact(text.Substring(1, endDateTimeIndex - 1), "yyyy-MM-dd H:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out messageDateTime);

                    // When nothing follows the closing bracket the text becomes empty, and the
                    // tracker below still receives it.
                    if (text.Length > endDateTimeIndex + 1)
                    {
                        text = text.Substring(endDateTimeIndex + 1);
                    }
                    else
                    {
                        text = string.Empty;
                    }
                }

                try
                {
                    // BeginInvoke queues the list box update without waiting, so detection and
                    // update threads do not block on the UI thread.
                    listBoxLog.BeginInvoke(new MethodInvoker(() => AddItemToListBox(listBoxLog, logText)));
                    Console.WriteLine(logText);

                    // Each message is appended to the log folder plus identifier plus '.log', and
                    // the file is opened and closed for every message. The identifier changes from
                    // 'DEVICE n' to the serial number during detection, so early lines land in a
                    // different file from later ones.
                    StreamWriter logFile = File.AppendText(persistentLogFolder + identifier + ".log");
                    logFile.WriteLine(messageDateTime + ColonSpace + text);
                    logFile.Close();
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception occurred in ProgressReport: ", ex);
                }
            }
            // The tracker is updated for every message, including ones with blank text that
            // skipped the logging above.
            progressTracker.UpdateItem(identifier, percentComplete, text);
        }

        /// <summary>
        /// Adds a message to a List box and increments the scrollbar
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="logMessage"></param>
        private void AddItemToListBox(ListBox listBox, string logMessage)
        {
            // Adds the message and scrolls so the newest item stays in view.
            listBox.Items.Add(logMessage);

            // Rows that fit = client height / item height. With 12 rows and 20 items, TopIndex
            // becomes 20 - 12 + 1 = 9. When there are fewer items than rows, Math.Max keeps it at
            // 0.
            int newTopIndex = listBox.ClientSize.Height / listBox.ItemHeight;
            listBox.TopIndex = Math.Max(listBox.Items.Count - newTopIndex + 1, 0);
        }

        /// <summary>
        /// Update client callback; always reports success.
        /// </summary>
        /// <param name="uiDeviceIndex"></param>
        /// <param name="uiEvent"></param>
        /// <param name="uiData"></param>
        /// <param name="pvContext"></param>
        /// <returns></returns>
        private NativeMethods.UpdateStatus UpdateClientCallback(uint uiDeviceIndex, uint uiEvent, uint uiData, IntPtr pvContext)
        {
            return NativeMethods.UpdateStatus.Status_OK;
        } //UpdateClientCallback

        /// <summary>
        /// Matrox device found, check
        /// </summary>
        /// <param name="device"></param>
        public void DeviceLocated(DeviceLocater.Device device)
        {
            // Runs on its own thread for each device. The count goes up first so the Update button
            // stays disabled until every detection thread has decremented it at the end. The
            // decrement still happens after a caught exception.
            IncrementDetectionThreadCount(true);
            
            // Address holds the zero-based index set by the detection worker. The temporary row
            // name is one-based, so index 0 shows as 'DEVICE 1' until the serial number is known.
            uint deviceIndex = Convert.ToUInt32(device.Address);

            string identifier = "DEVICE " + (deviceIndex + 1).ToString();
            progressTracker.AddItem(identifier);
            ProgressReport(1, identifier + ColonSpace + MatroxCommon.GetResourceString("DetectingStatus"));

            // connect to the device
            Matrox.ProductInformation productInformation = new Matrox.ProductInformation();
            List<Matrox.NameValuePair> mifExtendedMetaData = new List<Matrox.NameValuePair>();
            
            try
            {
                // The device wrapper receives ProgressReport as its report callback, so its
                // messages flow into the log and the tracker rows.
                MatroxSv2PciDevice matroxPciDevice = new MatroxSv2PciDevice(device.Address, ProgressReport, sourceFolder, device.SerialNumber, Resources);
                
                // A false result is reported later with the update-in-progress text. A true result
                // with a blank serial number counts as a failed detection.
                bool retVal = matroxPciDevice.GetVersionInformation(ref productInformation, ref mifExtendedMetaData);
                if (retVal == true)
                {                    
                    matroxPciDevice.Firmware.ProductInformation = productInformation;

                    // need a serial number
                    if (string.IsNullOrWhiteSpace(productInformation.SerialNumber))
                    {
                        // Device detection failed
                        ProgressReport(-100, identifier + ColonSpace + MatroxCommon.GetResourceString("DetectionFailedStatus"));
                    }
                    else
                    {
                        MatroxSv2FirmwareComponents.UpdatePackageContents newFileContents = null;
                        string deviceForceIdentifier = null;
                        // Per-device copy of the flags, so forcing one board leaves
                        // updateParameters unchanged for the others.
                        Matrox.UpdateParameters deviceUpdateParameters = updateParameters;

                        // Check if the current device is part of a forced product identifier, searching for a match
                        foreach (MatroxSv2FirmwareComponents.UpdatePackageContents contents in FileContentsList)
                        {
                            // First pass: the first package whose unbranded identifier matches
                            // this board forces it. The identifier is either 'PCB' or
                            // 'PCB:SUBSYS'. For 'ABC:12', a PCB number starting with 'ABC' and a
                            // SubsysID of exactly '12' match; 'ABC' alone matches on the prefix. A
                            // forced board gets ForceParFileUpdate for CanUpdate and is recorded
                            // by serial number so the update worker adds the same flag.
                            if (!string.IsNullOrWhiteSpace(contents.UnbrandedProductIdentifier))
                            {
                                string[] productIdentifierArray = contents.UnbrandedProductIdentifier.Split(':');
                                if (productInformation.PcbNumber.StartsWith(productIdentifierArray[0]) && (productIdentifierArray.Length < 2 || productInformation.SubsysID == productIdentifierArray[1]))
                                {
                                    deviceForceIdentifier = contents.UnbrandedProductIdentifier;
                                    deviceUpdateParameters |= Matrox.UpdateParameters.ForceParFileUpdate;
                                    forcedDevices[productInformation.SerialNumber] = true;
                                    break;
                                }
                            }
                        }

                        // if we are forcing a product identifier
                        if (string.IsNullOrWhiteSpace(deviceForceIdentifier) == false)
                        {
                            // The board's reported PCB number and subsystem ID are overwritten
                            // with the forced identifier, so the package match below treats the
                            // board as that product. Without a colon, only the PCB number is
                            // replaced.
                            if (deviceForceIdentifier.Contains(':'))
                            {
                                string[] pidValues = deviceForceIdentifier.Split(':');
                                productInformation.PcbNumber = pidValues[0];
                                productInformation.SubsysID = pidValues[1];
                            }
                            else
                                productInformation.PcbNumber = deviceForceIdentifier;
                        }

                        // re-index using serial number
                        device.SerialNumber = productInformation.SerialNumber;
                        // From here on, the serial number replaces 'DEVICE n' as the identifier
                        // for the tracker row, the device wrapper and the log messages.
                        matroxPciDevice.UniqueIdentifier = productInformation.SerialNumber;
                        progressTracker.ChangeIdentifier(identifier, device.SerialNumber);

                        foreach (MatroxSv2FirmwareComponents.UpdatePackageContents contents in FileContentsList)
                        {
                            // Second pass: the first package that lists a matching product
                            // identifier wins. Entries with a colon need both the PCB prefix and
                            // an exact SubsysID; entries without one match on the PCB prefix
                            // alone.
                            bool isProductMatch = false;

                            foreach (string id in contents.ProductIdentifierList)
                            {
                                if (id.Contains(':'))
                                {
                                    string[] productIdentifierArray = id.Split(':');
                                    if (productInformation.PcbNumber.StartsWith(productIdentifierArray[0]) && productInformation.SubsysID == productIdentifierArray[1])
                                    {
                                        isProductMatch = true;
                                        break;
                                    }
                                }
                                else if (productInformation.PcbNumber.StartsWith(id))
                                {
                                    isProductMatch = true;
                                    break;
                                }
                            }

                            if (isProductMatch == true)
                            {
                                // Check manufacturer
                                string manufacturer = productInformation.OriginalProductInformation.Manufacturer;
                                // A manufacturer mismatch rules a package out only when both the
                                // board and the package name a manufacturer. If either is blank,
                                // the product match stands.
                                if (string.IsNullOrWhiteSpace(manufacturer) == false && string.IsNullOrWhiteSpace(contents.Manufacturer) == false && manufacturer != contents.Manufacturer)
                                    isProductMatch = false;

                                if (isProductMatch == true)
                                {
                                    newFileContents = MatroxSv2FirmwareComponents.Copy(contents);
                                    break;
                                }
                            }
                        } // end foreach file

                        if (newFileContents == null)
                        {
                            // Device is not supported
                            ProgressReport(-100, device.SerialNumber + ColonSpace + MatroxCommon.GetResourceString("UnsupportedDeviceStatus"));

                            // UpdateClient_Reboot is called on an unsupported board that is still
                            // connected, before it is left.
                            if(matroxPciDevice.Connected)
                                NativeMethods.UpdateClient_Reboot(Convert.ToUInt32(device.Address), 0);

                        }
                        else
                        {
                            // Only supported boards get a full tracker row with their device and
                            // package. An old '<serial>.log' in the working directory is deleted.
                            progressTracker.AddItem(device.SerialNumber, matroxPciDevice, newFileContents);

                            if(File.Exists(device.SerialNumber+".log"))
                                File.Delete(device.SerialNumber+".log");

                            // dump out additional info for the device
                            ProgressReport(-1, device.SerialNumber + ColonSpace + MatroxCommon.GetResourceString("DeviceIdentifiedAs") + productInformation.ProductIdentifier);
                            ProgressReport(-1, device.SerialNumber + ColonSpace + MatroxCommon.GetResourceString("SerialNumber") + ColonSpace + productInformation.SerialNumber);

                            if (!String.IsNullOrWhiteSpace(productInformation.Sv2Temperature))
                                ProgressReport(-1, device.SerialNumber + ColonSpace + MatroxCommon.GetResourceString("SV2") + MatroxCommon.GetResourceString("Temperature") + ColonSpace + productInformation.Sv2Temperature);

                            if (productInformation.FpgaTemperatureList != null)
                            {
                                foreach (var nvp in productInformation.FpgaTemperatureList)
                                {
                                    ProgressReport(-1, device.SerialNumber + ColonSpace + nvp.Name + MatroxCommon.GetResourceString("Temperature") + ColonSpace + nvp.Value);
                                }
                            }

                            // check if we are not already up to date
                            Matrox.UpdateReturnState requiredUpdate = matroxPciDevice.CanUpdate(newFileContents, deviceUpdateParameters, mifExtendedMetaData);

                            // set version before any reboot or disconnect
                            progressTracker.SetVersion(device.SerialNumber, matroxPciDevice.Firmware.Version);

                            // Success means an update is needed: the row is selected and given
                            // status code -300 with the update-required text.
                            // AbortedNoUpdateRequired means the board is current:
                            // UpdateClient_Reboot is called and the row shows 100. Any other
                            // result marks the row unsupported with -100.
                            if (requiredUpdate == Matrox.UpdateReturnState.Success)
                            {
                                // we have files to use for updating
                                progressTracker.SelectItem(device.SerialNumber, true);
                                progressTracker.UpdateItem(device.SerialNumber, -300, MatroxCommon.GetResourceString("UpdateRequiredStatus"));
                            }
                            else if (requiredUpdate == Matrox.UpdateReturnState.AbortedNoUpdateRequired)
                            {
                                if(matroxPciDevice.Connected)
                                    NativeMethods.UpdateClient_Reboot(Convert.ToUInt32(device.Address), 0);

                                ProgressReport(-1, device.SerialNumber + ColonSpace + MatroxCommon.GetResourceString("UpdateNotRequired"));

                                progressTracker.UpdateItem(device.SerialNumber, 100, MatroxCommon.GetResourceString("UpdatedStatus"));
                            }
                            else
                            {
                                // log a failure
                                progressTracker.UpdateItem(device.SerialNumber, -100, MatroxCommon.GetResourceString("Unsupported"));
                            }
                        }

                        // if we are still connected disconnect
                        if (matroxPciDevice.Connected == true)
                        {
                            // Disconnects every identified board that one of the branches above
                            // left connected.
                            NativeMethods.Disconnect(deviceIndex);
                            matroxPciDevice.Connected = false;
                        }
                    }
                }
                else
                {
                    // GetVersionInformation returned false, so the row is reported with the
                    // update-in-progress text and failure code -100.
                    ProgressReport(-100, identifier + ColonSpace + MatroxCommon.GetResourceString("UpdateInProgressStatus"));
                }
            }
            catch (Exception e)
            {
                // An exception ends this device's detection with only the status already reported,
                // and the decrement below still runs.
                Log.Debug("Exception occurred in DeviceLocated: ", e);
            }

            IncrementDetectionThreadCount(false);
        }

        #region Background Workers

        /// <summary>
        /// Gets a string from a null-terminated byte array.
        /// </summary>
        /// <param name="stringBytes">The null-terminated byte array.</param>
        /// <returns>A C# string.</returns>
        private string GetStringFromByteArray(byte[] stringBytes)
        {
            // Convert the contained ANSI string
            int count = 0;
            // Counts bytes up to the first zero; if there is none, the whole array is decoded. For
            // a 32-byte buffer whose third byte is zero, count stops at 2 and only the first two
            // bytes are decoded.
            for (count = 0; count < stringBytes.Length; count ++)
            {
                if (stringBytes[count] == 0x00)
                {
                    break;
                }
            }
            return System.Text.Encoding.Default.GetString(stringBytes, 0, count);
        } // GetStringFromByteArray

        /// <summary>
        /// Runs on a worker thread. The whole form is disabled during detection, so no selection or
        /// button press can happen until every device thread has finished.
        /// </summary>
        private void backgroundWorkerAddDevices_DoWork(object sender, DoWorkEventArgs e)
        {
            detectionRunning = true;

            List<Thread> threadList = new List<Thread>();

            this.Invoke((MethodInvoker)delegate
            {
                SetControlEnabled(this, false);
            });

            // Check if we have devices to stop
            uint devicesToStop = 0;
            try
            {
                // Board list from the avsl functions: each board whose info can be read is added
                // to the shared avslDeviceList as '<pcbuid>:<index>'. The five 32-byte buffers are
                // reused for every board.
                if (NativeMethods.avslGetBoardCount(out devicesToStop) == NativeMethods.avslErr.AVSLERR_SUCCESS && devicesToStop > 0)
                {
                    byte[] boardName = new byte[32];
                    byte[] pcbuid = new byte[32];
                    byte[] busLocation = new byte[32];
                    byte[] busType = new byte[32];
                    byte[] driverName = new byte[32];
                    uint pid = 0;
                    uint boardState = 0;

                    for (uint i = 0; i < devicesToStop; i++)
                    {
                        if (NativeMethods.avslGetBoardInfo(i, boardName, pcbuid, busLocation, busType, driverName, out pid, out boardState) == NativeMethods.avslErr.AVSLERR_SUCCESS)
                        {
                            string deviceName = GetStringFromByteArray(pcbuid);
                            NativeMethods.avslDeviceList.Add(deviceName + ":" + i.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in backgroundWorkerAddDevices_DoWork: ", ex);
            }

            // if no boards were found, get the number of Vcam PCI Devices
            uint numberOfDevices = devicesToStop;
            if (numberOfDevices == 0)
                numberOfDevices = NativeMethods.GetDeviceCount();

            if (numberOfDevices > 0)
            {
                // Found some Vcam PCI Devices, spawn worker threads to check them in parallel
                for (int currentDevice =0; currentDevice<numberOfDevices; currentDevice++)
                {
                    // A new Device is created inside the loop on each iteration, so each thread's
                    // lambda captures its own object. Address holds the index as text, which
                    // DeviceLocated reads back.
                    DeviceLocater.Device newDevice = new DeviceLocater.Device();
                    newDevice.Location = DeviceLocater.Location.PCI_UpdateClientServer;
                    newDevice.Address = currentDevice.ToString();
                    Thread newThread = new Thread(() => DeviceLocated(newDevice));

                    newThread.Start();
                    threadList.Add(newThread);
                }
            }

            // Polls once a second and leaves the loop only after every detection thread has
            // returned.
            if(numberOfDevices > 0)
            { 
                bool workDone = false;
                while(!workDone)
                {
                    Thread.Sleep(1000);
                    workDone = true;
                    foreach (var thread in threadList)
                    {
                        if (thread.IsAlive)
                        {
                            workDone = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no devices there is nothing to update, so the Update button becomes a Close
                // button; buttonUpdate_Click then exits because nothing is selected. When a parent
                // window was given, the button stays as it is.
                if (!hasParent)
                {
                    buttonUpdate.Invoke(new MethodInvoker(() => { SetControlText(buttonUpdate, MatroxCommon.GetResourceString("Close")); SetControlEnabled(buttonUpdate, true); }));
                }
            }

            progressBar.Invoke(new MethodInvoker(() => SetControlVisible(progressBar, false)));
            
            this.Invoke((MethodInvoker)delegate
            {
                SetControlEnabled(this, true);
            });

            // Cleared only after all threads have finished and the form is enabled again.
            detectionRunning = false;
            
            // Automatic mode presses Update itself on this worker thread; silent mode hides the
            // form first.
            if (automaticallyStartUpdate)
            {
                if (silent)
                {
                    // If we are silent, hide the device updater UI
                    this.Invoke(new MethodInvoker(() => this.Hide()));
                }
                buttonUpdate_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// Start the Workerthread that will detect the devices and
        /// connect to the Matrox device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FirmwareUpdaterUI_Load(object sender, EventArgs e)
        {
            // running lets the selection poller loop, and the tracker must exist before any worker
            // reports progress.
            running = true;
            progressTracker = new ProgressTracker(progressBar, flowLayoutPanelDeviceList);
            progressTracker.Initialize();
            // the selection poller keeps the "devices selected" label and the Update button current
            backgroundWorkerCheckSelection.RunWorkerAsync();

            // read the command line parameters
            string[] argvList = Environment.GetCommandLineArgs();

            updateParameters = Matrox.UpdateParameters.Default;

            // Switches are split at '='. The name is lower-cased and matched by prefix, so
            // '/update=all' counts as /u, and its value is checked only for a first letter of 'a'
            // in either case. Index 0 is skipped because GetCommandLineArgs puts the program path
            // there.
            for (int i = 1; i < argvList.Length; i++)
            {
                string[] parameterCheck = argvList[i].Split('=');
                string parameter = parameterCheck[0].ToLower();

                if (parameterCheck.Length > 1)
                {
                    // check for upload method - overwrite the callback
                    if (parameter.StartsWith("/u"))
                    {
                        if (parameterCheck[1].ToLower().StartsWith("a"))
                        {
                            updateParameters |= Matrox.UpdateParameters.UpdateAllSelectedComponents;
                        }
                    }
                    // check for update file
                    else if (parameter.StartsWith("/cab"))
                    {
                        // /cab and /zip both only store the path; the file extension decides how
                        // it is unpacked later.
                        compressedFile = parameterCheck[1];
                    }
                    else if (parameter.StartsWith("/zip"))
                    {
                        compressedFile = parameterCheck[1];
                    }
                    else if (parameter.StartsWith("/l"))
                    {
                        // /l sets the log folder and adds a trailing separator when it is missing,
                        // so 'logs' becomes 'logs\' on Windows.
                        persistentLogFolder = parameterCheck[1];

                        if (persistentLogFolder.StartsWith("\""))
                            persistentLogFolder = persistentLogFolder.Substring(2, persistentLogFolder.Length - 2);

                        if (persistentLogFolder.EndsWith(folderCharacter.ToString()) == false)
                            persistentLogFolder = persistentLogFolder + folderCharacter.ToString();
                    }
                    else if (parameter.StartsWith("/parent"))
                    {
                        // /parent is ignored if /s appeared earlier on the command line. The value
                        // must parse as a 32-bit window handle. The form then moves to the
                        // parent's top-left corner and is made topmost, with its size left
                        // unchanged.
                        if (silent == false)
                        {
                            int parentWindowHandleInt32 = 0;
                            if (Int32.TryParse(parameterCheck[1], out parentWindowHandleInt32))
                            {
                                IntPtr parentWindowHandle = (IntPtr)parentWindowHandleInt32;
                                NativeMethods.RECT parentWindowLocation = new NativeMethods.RECT();
                                NativeMethods.GetWindowRect(parentWindowHandle, ref parentWindowLocation);
                                this.Left = parentWindowLocation.Left;
                                this.Top = parentWindowLocation.Top;
                                NativeMethods.SetForegroundWindow(this.Handle);
                                NativeMethods.BringWindowToTop(this.Handle);
                                NativeMethods.SetWindowPos(this.Handle, NativeMethods.HWND_TOPMOST, 0, 0, 0, 0, NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE);

                                hasParent = true;
                            }
                        }
                    }                 
                }
                else
                {
                    // Switches without a value: /g starts the update automatically after
                    // detection. /s does the same, marks the run as silent and moves the form
                    // off-screen at Left = -99999.
                    if (parameter.StartsWith("/g") || parameter.StartsWith("/s"))
                    {
                        automaticallyStartUpdate = true;

                        if (parameter.StartsWith("/s"))
                        {
                            silent = true;
                            this.Left = -99999;
                        }
                    }
                    
                }
            }

            try
            {
                // A failure to create the log folder is ignored.
                Directory.CreateDirectory(persistentLogFolder);
            }
            catch
            {
            }

            // Cuts the executable path down to its folder and keeps the separator: dir\app.exe
            // becomes dir\.
            sourceFolder = sourceFolder.Substring(0, sourceFolder.LastIndexOf(folderCharacter) + 1);
            FileContentsList = componentReader.ReadContentsFile(sourceFolder);

            // verify all signatures
            SignatureValidator signatureValidator = new SignatureValidator();
            MatroxSv2FirmwareComponents mfc = new MatroxSv2FirmwareComponents();
            bool hasFuture = true;
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            // Without a compressed package, each entry must pass the signature and component
            // checks, or its FileLock is closed and it is dropped. With a compressed package,
            // entries are kept for now and checked after unpacking.
            for (int i = FileContentsList.Count - 1; i > -1; i--)
            {
                bool isPresent = false;
                if (string.IsNullOrWhiteSpace(compressedFile))
                {
                    if (signatureValidator.VerifySignature(FileContentsList[i].FileName)
                        && mfc.ValidateComponents(sourceFolder, FileContentsList[i], ProgressReport))
                    {
                        isPresent = true;
                    }
                }
                else
                {
                    isPresent = true;
                }
                
                if (isPresent)
                {
                    // A kept package whose file was last written later than the current time makes
                    // hasFuture false and stops the scan, which leads to exit code 3.
                    if (File.GetLastWriteTime(FileContentsList[i].FileName) > DateTime.Now)
                    {
                        hasFuture = false;
                        break;
                    }
                }
                else
                {
                    FileContentsList[i].FileLock.Close();
                    FileContentsList.RemoveAt(i);
                }
            }

            // Exits with code 2 when no usable package remains and with code 3 after the time
            // check fails. Message boxes are shown only outside automatic mode.
            if (hasFuture)
            {
                // exit here if we don't have any files to use
                if (FileContentsList.Count == 0)
                {
                    if (!automaticallyStartUpdate)
                    {
                        System.Windows.Forms.MessageBox.Show(MatroxCommon.GetResourceString("ErrorInvalidPackage"));
                    }
                    Environment.Exit(2);//Package Error.
                }
                else
                {
                    // start detecting devices
                    backgroundWorkerAddDevices.RunWorkerAsync();
                }
            }
            else
            {
                if (!automaticallyStartUpdate)
                {
                    System.Windows.Forms.MessageBox.Show(MatroxCommon.GetResourceString("ErrorInvalidSystemDateTime"));
                }
                Environment.Exit(3);//System Time Error.
            }
        }

        /// <summary>
        /// Start the update process for the selected devices
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // loop through the device list and upload firmware to each one
            int selectedItemCount = 0;
            // Counts selected rows. With none selected the click exits with returnErrorLevel,
            // which is how the button works as Close.
            foreach (DeviceProgressIndicatorControl item in flowLayoutPanelDeviceList.Controls)
            {
                if (item.IsSelected)
                    selectedItemCount++;
            }

            if (selectedItemCount > 0)
            {
                // start the background worker and update the device
                // first reset the progress bar so we can draw on it
                progressBar.Invoke(new MethodInvoker(() => SetProgressBarValue(0)));
                progressBar.Invoke(new MethodInvoker(() => SetControlVisible(progressBar, true)));
                buttonUpdate.Invoke(new MethodInvoker(() => SetControlEnabled(buttonUpdate, false)));

                // indicate that we are doing an update
                updateInProgress = true;

                // A compressed package is unpacked into the executable's folder, and then every
                // listed package is checked again. Any failed check exits with code 2 before the
                // update worker starts.
                if (!string.IsNullOrWhiteSpace(compressedFile))
                {
                    if (compressedFile.EndsWith(".cab"))
                    {
                        // Cab files are unpacked with the cab library. The extension test is
                        // case-sensitive, and a name ending in neither .cab nor .zip is not
                        // unpacked, though the checks below still run.
                        new CabInfo(compressedFile).Unpack(sourceFolder);
                    }
                    else if (compressedFile.EndsWith(".zip"))
                    {
                        try
                        {
                            // A failed zip extraction, which includes target files that already
                            // exist, shows a message and exits with code 1.
                            ZipFile.ExtractToDirectory(compressedFile, sourceFolder);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(MatroxCommon.GetResourceString("ErrorExtractingZip"));
                            Environment.Exit(1);
                        }
                    }

                    // verify the signatures of the unpacked package contents
                    SignatureValidator signatureValidator = new SignatureValidator();
                    MatroxSv2FirmwareComponents mfc = new MatroxSv2FirmwareComponents();
                    foreach (MatroxSv2FirmwareComponents.UpdatePackageContents contents in FileContentsList)
                    {
                        if (!signatureValidator.VerifySignature(contents.FileName)
                            || !mfc.ValidateComponents(sourceFolder, contents, ProgressReport))
                        {
                            if (!automaticallyStartUpdate)
                            {
                                System.Windows.Forms.MessageBox.Show(MatroxCommon.GetResourceString("ErrorInvalidPackage"));
                            }
                            Environment.Exit(2);//Package Error.
                        }
                    }
                }

                // The updates themselves run on the worker, so this handler returns at once.
                backgroundWorkerUpdateFirmware.RunWorkerAsync();
            }
            else
                Environment.Exit(returnErrorLevel);
        }

        /// <summary>
        /// Small setters that serve as Invoke targets for worker threads.
        /// </summary>
        private void SetControlText(Control control, string text)
        {
            control.Text = text;
        }

        private void SetControlEnabled(Control control, bool enabled)
        {
            control.Enabled = enabled;
        }

        private void SetControlVisible(Control control, bool visible)
        {
            control.Visible = visible;
        }

        private void SetProgressBarValue(int value)
        {
            progressBar.Value = value;
        }

        private void SetLabelText(Label label, string text)
        {
            label.Text = text;
        }

        /// <summary>
        /// Invoked when the form is closing. If an update is in progress ask 
        /// confirmation, if user accept close update will be aborted. 
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only an update in progress asks for confirmation; choosing Cancel keeps the form
            // open and the update running.
            bool close = true;

            // if we are doing an update abort? pop-up
            if (this.updateInProgress == true
                && (MessageBox.Show(MatroxCommon.GetResourceString("WarnCloseDuringUpdate")
                    , string.Empty, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Cancel))
            {
                e.Cancel = true;
                close = false;
            }

            if (close)
            {
                this.running = false;
                base.OnFormClosing(e);

                // Exits with code 1 if any row is still selected or the Cancel button was pressed;
                // otherwise exits with returnErrorLevel.
                if (progressTracker.SelectedCount > 0 || cancelButtonClicked)
                    Environment.Exit(1);
                else
                    Environment.Exit(returnErrorLevel);
            }
        }

        /// <summary>
        /// Starts the thread that does and restarts the device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorkerUpdateFirmware_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and starts one update thread per selected row.
            List<Thread> threadList = new List<Thread>();

            int selectedCount = 0;
            foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls)
            {
                if (control.IsSelected)
                    selectedCount++;
            }

            // One result slot per selected row. indexCopy is read from threadList.Count before the
            // thread is added, so the k-th selected row writes slot k. The result loop below walks
            // the rows in the same order to read the slots back, which requires the selection not
            // to change in between.
            Matrox.UpdateReturnState[] updateReturnStateList = new Matrox.UpdateReturnState[selectedCount];

            foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls)
            {
                if (control.IsSelected)
                {
                    Thread thread = null;
                    control.ProgressIndicator.PercentComplete = 0;

                    int indexCopy = threadList.Count;

                    MatroxSv2FirmwareComponents.UpdatePackageContents fileContents = control.FileContents;
                    // Boards recorded as forced during detection get ForceParFileUpdate on top of
                    // the command-line flags.
                    Matrox.UpdateParameters deviceUpdateParameters = forcedDevices.ContainsKey(control.Identifier) ? updateParameters | Matrox.UpdateParameters.ForceParFileUpdate : updateParameters;
                    // fileContents, deviceUpdateParameters and indexCopy are locals of this
                    // iteration, so each thread captures its own values.
                    thread = new Thread(() => control.Device.PerformUpdate(out updateReturnStateList[indexCopy], fileContents, deviceUpdateParameters));
                   
                    thread.Start();
                    threadList.Add(thread);

                    // add a little bit of a delay so we don't start all
                    // the updates at the same time
                    Thread.Sleep(100);
                }
            }

            // wait for all threads to finish
            bool workDone = false;
            // Polls once a second until every update thread has finished.
            while (workDone == false)
            {
                // sleep for 1 second as we wait for the threads to finish
                Thread.Sleep(1000);

                // assume all threads are done
                workDone = true;

                // check for a thread that is not done
                foreach (Thread thread in threadList)
                {
                    if (thread.IsAlive)
                    {
                        workDone = false;
                        break;
                    }
                }
            }

            bool updateSuccessful = true;
            int selectedItem = 0;
            foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls)
            {
                if (control.IsSelected)
                {
                    // Three return states count as failures. Any row with UpdateError set is drawn
                    // red and sets exit code 1; every other row takes the package version as its
                    // displayed version.
                    if (updateReturnStateList[selectedItem] == Matrox.UpdateReturnState.AbortedComponentUpdateFailed
                        || updateReturnStateList[selectedItem] == Matrox.UpdateReturnState.ErrorCommunicationFailed
                        || updateReturnStateList[selectedItem] == Matrox.UpdateReturnState.ErrorUpdateCannotComplete)
                    {
                        control.UpdateError = true;
                    }

                    selectedItem++;
                    if (control.UpdateError)
                    {
                        updateSuccessful = false;
                        control.ProgressIndicator.SetProgressBarColor(Color.Red);
                    }
                    else
                    {
                        control.Version = control.FileContents.Version;
                    }
                    // Every handled row is deselected and its cached CanUpdate result is cleared.
                    control.Device.Firmware.CanUpdateResultCached = false;
                    control.IsSelected = false;
                }
            }

            if (!updateSuccessful)
            {
                returnErrorLevel = 1;
            }

            updateInProgress = false;
            progressBar.Invoke(new MethodInvoker(() => SetControlVisible(progressBar, false)));
            
            buttonUpdate.Invoke(new MethodInvoker(() => SetControlEnabled(buttonUpdate, true)));

            // Automatic mode exits here with 0 or 1. Interactive mode turns Update into Close
            // unless a parent window was given.
            if (automaticallyStartUpdate)
            {
                // close myself because we are done updating
                Environment.Exit(returnErrorLevel);
            }
            else
            {
                if (!hasParent)
                {
                    buttonUpdate.Invoke(new MethodInvoker(() => { SetControlText(buttonUpdate, MatroxCommon.GetResourceString("Close")); SetControlEnabled(buttonUpdate, true); }));
                }
            }
        }

        /// <summary>
        /// MessageBox isn't accessible as it is in the thread, so need to make
        /// it accessible through a proxy.
        /// </summary>
        /// <param name="message"></param>
        private void ShowMessageBox(string message)
        {
            MessageBox.Show(this, message, this.Text);
        }


        /// <summary>
        /// Polls every 100 ms while the form runs. During an update the "updating" text is written
        /// only once, and the upToDateStatus latch prevents repeats. Otherwise the "selected" text
        /// and the Update button (enabled with a selection, or while it reads Close) refresh when the
        /// count changes or right after an update ends.
        /// </summary>
        private void backgroundWorkerCheckSelection_DoWork(object sender, DoWorkEventArgs e)
        {
            // -1 differs from any real count, so the first pass always writes the label.
            int oldSelectedCount = -1;
            bool upToDateStatus = false;
            string statusText = MatroxCommon.GetResourceString("StatusSelectedDevices");

            while (this.running == true)
            {
                Thread.Sleep(100);

                if (updateInProgress)
                {
                    if (upToDateStatus == false)
                    {
                        int newSelectedCount = 0;
                        foreach (DeviceProgressIndicatorControl item in flowLayoutPanelDeviceList.Controls)
                        {
                            if (item.IsSelected)
                                newSelectedCount++;
                        }

                        statusText = MatroxCommon.GetResourceString("StatusUpdatingDevices");
                        // '%number%' becomes the count and '%plural%' becomes 's' unless the count
                        // is 1: three rows give '3' and 's', one row gives '1' and an empty
                        // string.
                        labelStatus.Invoke(new MethodInvoker(() => SetLabelText(labelStatus, statusText.Replace("%number%", 
                            newSelectedCount.ToString()).Replace("%plural%", newSelectedCount == 1 ? "" : "s"))));

                        upToDateStatus = true;
                    }
                }
                else
                {
                    if (upToDateStatus == true)
                        statusText = MatroxCommon.GetResourceString("StatusSelectedDevices");

                    int newSelectedCount = 0;
                    foreach (DeviceProgressIndicatorControl item in flowLayoutPanelDeviceList.Controls)
                    {
                        if (item.IsSelected)
                            newSelectedCount++;
                    }

                    // upToDateStatus still being true here means an update has just ended, so the
                    // label and button refresh even if the count is unchanged.
                    if (upToDateStatus == true || newSelectedCount != oldSelectedCount)
                    {
                        oldSelectedCount = newSelectedCount;
                        labelStatus.Invoke(new MethodInvoker(() => SetLabelText(labelStatus, statusText.Replace("%number%", 
                            newSelectedCount.ToString()).Replace("%plural%", newSelectedCount == 1 ? "" : "s"))));
                        // With zero rows selected, the button stays enabled only while its text is
                        // Close.
                        buttonUpdate.Invoke(new MethodInvoker(() => SetControlEnabled(buttonUpdate, newSelectedCount > 0 || buttonUpdate.Text == MatroxCommon.GetResourceString("Close"))));
                    }

                    upToDateStatus = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Switches between the collapsed and expanded heights using the fixed ratio: from 320
        /// pixels it goes to 500, and 500 / 1.5625 brings it back to 320.
        /// </summary>
        private void buttonShowHideLog_Click(object sender, EventArgs e)
        {
            int updatedHeight = 0;
            if (showingLog == true)
            {
                buttonShowHideLog.Text = MatroxCommon.GetResourceString("ShowLog");
                updatedHeight = Convert.ToInt32(this.Height / HeightResizeRatio);
            }
            else
            {
                buttonShowHideLog.Text = MatroxCommon.GetResourceString("HideLog");
                updatedHeight = Convert.ToInt32(this.Height * HeightResizeRatio);
            }

            this.Height = updatedHeight;
            this.showingLog = !this.showingLog;
        }

        private void backgroundWorkerAutomaticallyStart_DoWork(object sender, DoWorkEventArgs e)
        {

        }

        /// <summary>
        /// Sets the flag before the closing logic runs, so the program exits with code 1, after the
        /// confirmation prompt if an update is running.
        /// </summary>
        private void buttonAbort_Click(object sender, EventArgs e)
        {
            this.cancelButtonClicked = true;
            this.OnFormClosing(new FormClosingEventArgs(CloseReason.UserClosing, true));
        }

        /// <summary>
        /// Resource manager handed to each device wrapper created in DeviceLocated.
        /// </summary>
        public ResourceManager Resources { get; private set; } 
    }
}
