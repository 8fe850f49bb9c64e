using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Text;
using Matrox;

namespace Sv2Updater
{
    /// <summary>
    /// A board on the PCI bus, reached through the update-client library. The firmware engine's
    /// shell commands and file copies go over the client's command channel; files are copied into
    /// the board's update folder.
    /// </summary>
    public class MatroxSv2PciDevice : MatroxSv2Device
    {
        /// <summary>
        /// Folder on the board that receives the package files.
        /// </summary>
        public const string DeviceSourceFolder = "/tmp/firmwareupdate/";

        /// <summary>
        /// Lock owner written on the board; a PCI host is local to the board.
        /// </summary>
        private const string LockOwner = "local";

        private const int ResponseBufferSize = 1024 * 1024;

        private readonly uint deviceIndex;

        public MatroxSv2PciDevice(string address, UpdateDelegate updateDelegate, string sourceFolder, string serialNumber, ResourceManager resources)
        {
            deviceIndex = Convert.ToUInt32(address);
            Identifier = address;
            SourceFolder = sourceFolder;
            UpdateHandler = updateDelegate;
            // Until the serial number is known, messages go to the row the detection worker made.
            UniqueIdentifier = string.IsNullOrWhiteSpace(serialNumber) ? "DEVICE " + (deviceIndex + 1).ToString() : serialNumber;

            Connect();
            Firmware = new MatroxSv2Firmware(RunCommands, ReportUpdate, DeviceSourceFolder, resources, CopyFiles);
        }

        /// <summary>
        /// True while the update client holds a connection to the board.
        /// </summary>
        public bool Connected { get; set; }

        public override bool Lock()
        {
            return Connect() && Firmware.Lock(LockOwner);
        }

        public override void Unlock()
        {
            if (Connect())
            {
                Firmware.Unlock();
            }
        }

        /// <summary>
        /// Reads the board's product information and the component versions it keeps in its
        /// persistent info files. False when the board cannot be reached, is held by another
        /// updater, or reports no PCB number.
        /// </summary>
        public bool GetVersionInformation(ref ProductInformation productInformation, ref List<NameValuePair> versionList)
        {
            if (!Connect() || Firmware.IsLocked(LockOwner))
            {
                return false;
            }

            productInformation = GetProductInformation();
            productInformation.OriginalProductInformation = new CustomizableInformation();
            productInformation.OriginalProductInformation.Manufacturer = Firmware.DevicePersistentInfo.GetValueFromCombinedPersistentInfo("MANUFACTURER", string.Empty);
            productInformation.OemProductInformation = new CustomizableInformation();

            versionList = Firmware.DevicePersistentInfo.GetComponentVersionList();
            string hardwareVersion = Firmware.DevicePersistentInfo.GetValueFromCombinedPersistentInfo(MatroxSv2Firmware.HardwareVersion, null);
            if (!string.IsNullOrWhiteSpace(hardwareVersion))
            {
                versionList.Add(new NameValuePair(MatroxSv2Firmware.HardwareVersion, hardwareVersion));
            }

            return !string.IsNullOrWhiteSpace(productInformation.PcbNumber);
        }

        /// <summary>
        /// Copies the files of the components to update onto the board, then runs the update; the
        /// engine looks for them in the board's update folder before it starts.
        /// </summary>
        public override UpdateReturnState PerformUpdate(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, UpdateParameters updateParameters = UpdateParameters.Default)
        {
            if (fileContents != null)
            {
                foreach (MatroxSv2FirmwareComponents.FirmwareComponent component in fileContents.FirmwareComponentList)
                {
                    if (!string.IsNullOrWhiteSpace(component.UpdateFileName) && !component.UpdateFileName.Contains("%") && !CopyFiles(component, false, false))
                    {
                        return UpdateReturnState.ErrorCommunicationFailed;
                    }
                }
            }
            return base.PerformUpdate(fileContents, updateParameters);
        }

        private bool Connect()
        {
            if (!Connected)
            {
                Connected = NativeMethods.UpdateClient_Connect(deviceIndex) == NativeMethods.UpdateStatus.Status_OK;
            }
            return Connected;
        }

        /// <summary>
        /// RunCommands delegate of the firmware engine: one batch, run in order on the board.
        /// </summary>
        private int RunCommands(IEnumerable<string> commands, out List<string> response)
        {
            response = new List<string>();
            if (!Connect())
            {
                return 1;
            }

            string batch = string.Join("\n", commands);
            byte[] buffer = new byte[ResponseBufferSize];
            uint length;
            NativeMethods.UpdateStatus status = NativeMethods.UpdateClient_RunCommands(deviceIndex, batch, buffer, (uint)buffer.Length, out length);
            if (status != NativeMethods.UpdateStatus.Status_OK)
            {
                return 1;
            }

            string text = Encoding.UTF8.GetString(buffer, 0, (int)Math.Min(length, (uint)buffer.Length));
            foreach (string line in text.Split('\n'))
            {
                response.Add(line.TrimEnd('\r'));
            }
            // The output ends with a newline, which leaves an empty last entry.
            if (response.Count > 0 && response[response.Count - 1].Length == 0)
            {
                response.RemoveAt(response.Count - 1);
            }
            return 0;
        }

        /// <summary>
        /// CopyFilesDelegate of the firmware engine: copies the component's files from the package
        /// folder into the board's update folder.
        /// </summary>
        private bool CopyFiles(MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent, bool copyForCanUpdateMethod, bool useHttp)
        {
            if (!Connect() || string.IsNullOrWhiteSpace(firmwareComponent.UpdateFileName))
            {
                return false;
            }

            bool copied = true;
            foreach (string fileName in firmwareComponent.UpdateFileName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ReportUpdate(-1, "Copying " + fileName);
                copied &= NativeMethods.UpdateClient_CopyFile(deviceIndex, Path.Combine(SourceFolder, fileName), DeviceSourceFolder + fileName) == NativeMethods.UpdateStatus.Status_OK;
            }
            return copied;
        }
    }
}
