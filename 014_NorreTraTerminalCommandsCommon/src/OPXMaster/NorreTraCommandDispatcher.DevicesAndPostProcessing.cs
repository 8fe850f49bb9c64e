/*
 * Sends commands to the devices of a virtual wall over telnet and merges their replies into one
 * reply for the user. PopulateCommandProcessingTypes fills a table that sorts each command name
 * into a processing type. TranslateDeviceResponsesToVirtualWallResponse uses that type to pass on
 * the primary's reply, return the first error from all devices, or hand off to a command-specific
 * step through PostProcessSpecialCommands. SendCommand runs one device at a time under a
 * per-address lock from lockObjectDict, gets a connected client from telnetClients through
 * ConnectToDevice, and strips the echoed command and prompt from the reply. Both dictionaries are
 * keyed by IP address and shared by all calls, and the translation indexes commandProcessingTypes
 * directly, so the table must be filled and hold the command's name.
 */
using NorreTra.TerminalCommands.Common.Commands;
using NetworkAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text;
using NorreTra.TerminalCommands.Common;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    public partial class NorreTraCommandDispatcher
    {
        /// <summary>
        /// Builds a new table from command name to the rule for merging device replies, replacing
        /// any earlier one. Dictionary.Add throws on a repeated key, so each name may appear once.
        /// A name left out makes the later lookup throw KeyNotFoundException. Keys are compared
        /// with the default ordinal, case-sensitive string comparer against commandType.Name, so
        /// they must match the command class names exactly.
        /// </summary>
        private void PopulateCommandProcessingTypes()
        {
            commandProcessingTypes = new Dictionary<string, CommandProcessingType>();
            // NotImplementedInPrimaryMode has no case of its own in the translation and falls to
            // its default, which returns the primary device's reply.
            commandProcessingTypes.Add("StartScheduler", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("StopScheduler", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("GetScheduleItems", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("DeleteScheduleItem", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetScheduleItem", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("StartEventMonitoring", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("StopEventMonitoring", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetPassword", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("ClearWindowOverlay", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("AddWindowTextOverlay", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetWindowBordersOverride", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetWindowClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("GetWindowClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("DeleteWindowClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetOutputLayout", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetMode", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("ShowLayoutDateTime", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("ClearDatabase", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("IPXDevice", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetIPDevice", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("CopyDatabase", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("ForceMode", CommandProcessingType.NotImplementedInPrimaryMode);
            // GetResponsesFromAll checks the reply of every device, and the first one that is
            // neither empty nor Ok becomes the user's reply.
            commandProcessingTypes.Add("CreateSource", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("SetSource", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("ClearSourceOverlay", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("AddSourceTextOverlay", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("SetSourceClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("DeleteSourceClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetLayout", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("SetLayoutColor", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("SetBorders", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetLayoutClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("DeleteLayoutClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetDateTime", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("HideLayoutDateTime", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("ApplyLayout", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("SetControllerClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("GetControllerClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("DeleteControllerClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("Shutdown", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("Reboot", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetTimeZone", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("SetAutoStart", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("SetAudioTrack", CommandProcessingType.GetResponsesFromAll);
            commandProcessingTypes.Add("SetBackgroundAudio", CommandProcessingType.GetResponsesFromAll);
            // GetResponseFromPrimary passes on only the reply from the device at PrimaryIPAddress,
            // and the other devices' replies are ignored.
            commandProcessingTypes.Add("Capabilities", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("GetOutputLayouts", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("GetModes", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("Source", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("GetSourceClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("GetLayoutClientData", CommandProcessingType.NotImplementedInPrimaryMode);
            commandProcessingTypes.Add("GetDateTime", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("Help", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("Status", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("GetFaceNames", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("Dir", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("GetInstalledApps", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("GetTimeZones", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("AudioTrack", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("CreateVirtualWall", CommandProcessingType.GetResponseFromPrimary);
            commandProcessingTypes.Add("VirtualWall", CommandProcessingType.GetResponseFromPrimary);
            // The translation handles InvalidCommand the same way as GetResponseFromPrimary, so
            // the user sees the primary's own reply.
            commandProcessingTypes.Add("NetInfo", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("NetSetup", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetSourceImageOverlay", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetLayoutImage", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetWindowImageOverlay", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetTransition", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("DeleteTransition", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Transition", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SuspendAutoTransitionStart", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("ResumeAutoTransitionStart", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("StartTransition", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("StopTransition", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Image", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetCustomFields", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Focus", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Keyboard", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Mouse", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Proxy", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetProxy", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("CreateSourcePreviewImage", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Encoder", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("CreateEncoder", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("RenameEncoder", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("DeleteEncoder", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetEncoder", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("RTSPServer", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("CreateRTSPServer", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("RenameRTSPServer", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("DeleteRTSPServer", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("StartRTSPServer", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("StopRTSPServer", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetRTSPServer", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("Recording", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("CreateRecording", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("RenameRecording", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("DeleteRecording", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("StartRecording", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("StopRecording", CommandProcessingType.InvalidCommand);
            commandProcessingTypes.Add("SetRecording", CommandProcessingType.InvalidCommand);
            // Each Custom name has a matching case in PostProcessSpecialCommands. A Custom name
            // added here without a case there lands in that method's default, which is the
            // primary's reply.
            commandProcessingTypes.Add("RenameVirtualWall", CommandProcessingType.Custom);
            commandProcessingTypes.Add("DeleteVirtualWall", CommandProcessingType.Custom);
            commandProcessingTypes.Add("SetVirtualWall", CommandProcessingType.Custom);
            commandProcessingTypes.Add("AddVirtualWallDevice", CommandProcessingType.Custom);
            commandProcessingTypes.Add("DeleteVirtualWallDevice", CommandProcessingType.Custom);
            commandProcessingTypes.Add("SetVirtualWallDevice", CommandProcessingType.Custom);
            commandProcessingTypes.Add("Start", CommandProcessingType.Custom);
            commandProcessingTypes.Add("Stop", CommandProcessingType.Custom);
            commandProcessingTypes.Add("Window", CommandProcessingType.Custom);
            commandProcessingTypes.Add("Output", CommandProcessingType.Custom);
            commandProcessingTypes.Add("GetMonitorPosition", CommandProcessingType.Custom);
            commandProcessingTypes.Add("RenameSource", CommandProcessingType.Custom);
            commandProcessingTypes.Add("DeleteSource", CommandProcessingType.Custom);
            commandProcessingTypes.Add("CreateLayout", CommandProcessingType.Custom);
            commandProcessingTypes.Add("Layout", CommandProcessingType.Custom);
            commandProcessingTypes.Add("RenameLayout", CommandProcessingType.Custom);
            commandProcessingTypes.Add("CopyLayout", CommandProcessingType.Custom);
            commandProcessingTypes.Add("DeleteLayout", CommandProcessingType.Custom);
            commandProcessingTypes.Add("AddWindow", CommandProcessingType.Custom);
            commandProcessingTypes.Add("DeleteWindow", CommandProcessingType.Custom);
            commandProcessingTypes.Add("SetWindow", CommandProcessingType.Custom);
        }

        /// <summary>
        /// Makes sure a connected telnet client exists for the address. SendCommand calls it inside
        /// the per-address lock. A new connection goes to port 23 and is polled every 100 ms for up
        /// to 30000 ms, then the login greeting is consumed. Any exception returns false and leaves
        /// the client in the table, so the next call tries again on the same client.
        /// </summary>
        private bool ConnectToDevice(string ipAddress)
        {
            try
            {
                string host = ipAddress;
                if (!telnetClients.ContainsKey(ipAddress))
                {
                    // The client is created once per address and stays in telnetClients after a
                    // failed connect; DisconnectDevice removes it.
                    telnetClients.Add(ipAddress, new TelnetClient());
                }

                if (telnetClients[ipAddress].IsConnected)
                {
                    // An already connected client is reused as is, with no greeting read and no
                    // network traffic.
                    return true;
                }

                // The loop below polls IsConnectionAttemptComplete and IsConnected for the outcome
                // of this connect.
                telnetClients[ipAddress].Connect(host, 23);

                // This budget in milliseconds is shared by the connect wait and the greeting read.
                // For example, if the client is connected when the loop condition is checked after
                // the third sleep, 29700 ms are left for the greeting.
                int remainingTime = 30000;
                do
                {
                    // The check runs before each sleep. A timeout is caught once 300 sleeps bring
                    // the budget to zero, and a refused connection ends the wait at the next poll
                    // rather than after the full 30 s.
                    if (remainingTime <= 0 || (telnetClients[ipAddress].IsConnectionAttemptComplete && !telnetClients[ipAddress].IsConnected))
                    {
                        return false;
                    }
                    Thread.Sleep(100);
                    remainingTime -= 100;
                } while (telnetClients[ipAddress] == null || !telnetClients[ipAddress].IsConnected);

                // The login greeting is read until it ends with ":" or ">", so later command
                // replies start clean. If neither comes within the remaining connect time, or the
                // connection drops, the client is disconnected and false is returned.
                StringBuilder greeting = new StringBuilder();
                DateTime greetingDeadline = DateTime.UtcNow.AddMilliseconds(remainingTime);
                do
                {
                    // The client is disconnected before false is returned, so the next call does
                    // not take the early IsConnected return on a session whose greeting was never
                    // fully read.
                    if (DateTime.UtcNow > greetingDeadline || !telnetClients[ipAddress].IsConnected)
                    {
                        telnetClients[ipAddress].Disconnect();
                        return false;
                    }
                    // Reads are added to one buffer, and the whole trimmed buffer is tested each
                    // time, so a greeting whose final ":" arrives in a later read still matches.
                    greeting.Append(telnetClients[ipAddress].Receive());
                } while (!greeting.ToString().Trim().EndsWith(":") && !greeting.ToString().Trim().EndsWith(">"));

                return telnetClients[ipAddress] != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes and forgets the cached client for the address, and ignores an unknown address. It
        /// does not take the per-address lock, and it leaves that address's lock object in
        /// lockObjectDict.
        /// </summary>
        public void DisconnectDevice(string ipAddress)
        {
            if (telnetClients.ContainsKey(ipAddress))
            {
                telnetClients[ipAddress].Disconnect();
                telnetClients.Remove(ipAddress);
            }
        }

        /// <summary>
        /// Sends one command line to a device. It returns true with the cleaned reply in
        /// deviceResponse, or false with the InternalError text. Commands holding CR or LF are
        /// refused before any connection is made, and the method appends the only CRLF itself.
        /// Calls to the same address run one at a time under its lock, while calls to different
        /// addresses are not blocked by each other.
        /// </summary>
        private bool SendCommand(string deviceCommandString, string deviceIpAddress, out string deviceResponse)
        {
            bool result = false;
            // Every false return leaves this default in place: a refused command, a failed
            // connect, a timeout and a caught exception.
            deviceResponse = NorreTraResult.InternalError.ToString();
            LogManager.GetLogger<BaseCommand>();

            try
            {
                // A null command passes this check and is sent as a bare CRLF, because
                // concatenating null with a string gives just the string.
                if (deviceCommandString != null && deviceCommandString.IndexOfAny(new[] { '\r', '\n' }) >= 0)
                {
                    return result;
                }

                // One lock object per device address is created on first use. Sending, reading and
                // cleaning up the reply for one device therefore cannot interleave with another
                // call to that device.
                if (!lockObjectDict.ContainsKey(deviceIpAddress))
                {
                    lockObjectDict[deviceIpAddress] = new object();
                }

                lock (lockObjectDict[deviceIpAddress])
                {
                    if (!ConnectToDevice(deviceIpAddress))
                    {
                        return result;
                    }

                    // The read loop and the prefix removal below look for the echo of this exact
                    // string, CRLF included.
                    string command = deviceCommandString + "\r\n";
                    telnetClients[deviceIpAddress].Send(command);

                    StringBuilder response = new StringBuilder();
                    // Outlasts a device's own waits, such as Start's 60 s for the manager.
                    DateTime responseDeadline = DateTime.UtcNow.AddMilliseconds(180000);
                    do
                    {
                        // The client is disconnected before returning, so a reply that arrives
                        // late is not left in the session for the next command to this device.
                        if (DateTime.UtcNow > responseDeadline)
                        {
                            telnetClients[deviceIpAddress].Disconnect();
                            return result;
                        }
                        // The 10 ms pause stops the loop from spinning. Each read is appended, so
                        // the echo and prompt checks always see the whole reply so far.
                        Thread.Sleep(10);
                        response.Append(telnetClients[deviceIpAddress].Receive());
                        // The read ends once the buffer starts with the echoed command (after an
                        // optional "\n>" or ">") and ends with the ">" prompt. Otherwise it runs
                        // until the connection drops, a "Password:" prompt appears, or the wait
                        // time runs out, in which case the client is disconnected and the
                        // response stays InternalError.
                        if ((response.ToString().StartsWith("\n>" + command) || response.ToString().StartsWith(">" + command) || response.ToString().StartsWith(command)) && response.ToString().EndsWith(">"))
                        {
                            break;
                        }
                    } while (telnetClients[deviceIpAddress].IsConnected && !response.ToString().TrimEnd().EndsWith("Password:"));

                    // Removes the echo together with any prompt before it. For example, with
                    // command "Status\r\n" (8 chars) and buffer "\n>Status\r\nOK\r\n>", 10 chars
                    // are removed, leaving "OK\r\n>". The trailing ">" is then cut, and trimming
                    // gives "OK". If the loop ended on a dropped connection or a "Password:"
                    // prompt, this same cleanup runs on whatever arrived, and the method still
                    // returns true.
                    if (response.ToString().StartsWith("\n>" + command))
                    {
                        response.Remove(0, command.Length + 2);
                    }
                    else if (response.ToString().StartsWith(">" + command))
                    {
                        response.Remove(0, command.Length + 1);
                    }
                    else if (response.ToString().StartsWith(command))
                    {
                        response.Remove(0, command.Length);
                    }

                    // Only one trailing ">" is removed. Line breaks and spaces are then trimmed
                    // from both ends.
                    if (response.ToString().EndsWith(">"))
                    {
                        response.Remove(response.Length - 1, 1);
                    }

                    deviceResponse = response.ToString().TrimStart().TrimEnd();
                    result = true;
                    return result;
                }
            }
            catch (Exception)
            {
                deviceResponse = NorreTraResult.InternalError.ToString();
                return result;
            }
        }

        /// <summary>
        /// Turns a null or disconnected client into a ConnectionLostException; a connected client
        /// passes with no effect.
        /// </summary>
        private void CheckConnection(IConnectionInterface connectionClient)
        {
            if (connectionClient == null || !connectionClient.IsConnected)
            {
                throw new ConnectionLostException();
            }
        }

        /// <summary>
        /// Merges the per-device results of one wall command into the single reply given to the
        /// user. It returns InternalError when there are no device results. It also returns
        /// InternalError when PrimaryIPAddress is missing from allDevicesInfo, unless the command
        /// is Stop. Otherwise, the entry for commandType's class name in commandProcessingTypes
        /// picks the merge rule, and the lookup throws if that name is not in the table.
        /// </summary>
        private void TranslateDeviceResponsesToVirtualWallResponse(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, BaseCommand commandObject, Type commandType, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;

            if (deviceCommandList == null || deviceCommandList.Count == 0)
            {
                return;
            }

            if (!allDevicesInfo.ContainsKey(PrimaryIPAddress) && commandType.Name != "Stop")
            {
                return;
            }

            switch (commandProcessingTypes[commandType.Name])
            {
                case CommandProcessingType.Custom:
                    PostProcessSpecialCommands(allDevicesInfo, commandObject, commandType, deviceCommandList, out userResponse);
                    break;

                case CommandProcessingType.InvalidCommand:
                case CommandProcessingType.GetResponseFromPrimary:
                    // Needs an entry for PrimaryIPAddress in deviceCommandList. Without one, Find
                    // returns null and reading Response throws NullReferenceException.
                    userResponse = deviceCommandList.Find(x => x.IPAddress == PrimaryIPAddress).Response;
                    break;

                case CommandProcessingType.GetResponsesFromAll:
                    // Null or empty replies count as success here. For example, replies Ok, "" and
                    // "E2" from three devices give "E2". If several devices report errors, the one
                    // earliest in deviceCommandList wins, because Where and ToList keep the list
                    // order.
                    List<string> errorResponses = deviceCommandList
                        .Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)
                        .Select(x => x.Response)
                        .ToList();
                    if (errorResponses != null && errorResponses.Count > 0)
                    {
                        userResponse = errorResponses[0];
                    }
                    else
                    {
                        userResponse = Messages.ReturnCodes.Ok;
                    }
                    break;

                // Reached for NotImplementedInPrimaryMode and any other type without its own case.
                // Like the primary case above, it relies on the primary being in
                // deviceCommandList.
                default:
                    userResponse = deviceCommandList.Find(x => x.IPAddress == PrimaryIPAddress).Response;
                    break;
            }
        }

        /// <summary>
        /// Sends a Custom command to its own post-processing, chosen by the class name of
        /// commandType. The primary check matches the one in
        /// TranslateDeviceResponsesToVirtualWallResponse, so only Stop goes on without the primary
        /// in allDevicesInfo, whoever calls. Each name mapped to Custom in
        /// PopulateCommandProcessingTypes has a case here, so the default is reached only for names
        /// not marked Custom.
        /// </summary>
        private void PostProcessSpecialCommands(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, BaseCommand commandObject, Type commandType, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;

            if (!allDevicesInfo.ContainsKey(PrimaryIPAddress) && commandType.Name != "Stop")
            {
                return;
            }

            switch (commandType.Name)
            {
                case "DeleteVirtualWall":
                    // DeleteVirtualWall, Stop, Output and GetMonitorPosition are merged from the
                    // device results alone, without the command's arguments.
                    PostProcessDeleteVirtualWallCommand(deviceCommandList, out userResponse);
                    break;
                case "RenameVirtualWall":
                    // Cases that need the command's arguments cast commandObject to the class
                    // named by commandType. A commandObject of another class throws
                    // InvalidCastException, which nothing in this method catches.
                    PostProcessRenameVirtualWallCommand((Commands.RenameVirtualWall)commandObject, deviceCommandList, out userResponse);
                    break;
                case "SetVirtualWall":
                    PostProcessSetVirtualWallCommand((Commands.SetVirtualWall)commandObject, deviceCommandList, out userResponse);
                    break;
                case "AddVirtualWallDevice":
                    PostProcessAddVirtualWallDeviceCommand((Commands.AddVirtualWallDevice)commandObject, deviceCommandList, out userResponse);
                    break;
                case "DeleteVirtualWallDevice":
                    PostProcessDeleteVirtualWallDeviceCommand((Commands.DeleteVirtualWallDevice)commandObject, deviceCommandList, out userResponse);
                    break;
                case "SetVirtualWallDevice":
                    PostProcessSetVirtualWallDeviceCommand((Commands.SetVirtualWallDevice)commandObject, deviceCommandList, out userResponse);
                    break;
                case "Start":
                    PostProcessStartCommand((Commands.Start)commandObject, deviceCommandList, out userResponse);
                    break;
                case "Stop":
                    PostProcessStopCommand(deviceCommandList, out userResponse);
                    break;
                case "Window":
                    PostProcessWindowCommand((Commands.Window)commandObject, deviceCommandList, out userResponse);
                    break;
                case "AddWindow":
                    PostProcessAddWindowCommand((Commands.AddWindow)commandObject, deviceCommandList, out userResponse);
                    break;
                case "DeleteWindow":
                    PostProcessDeleteWindowCommand((Commands.DeleteWindow)commandObject, deviceCommandList, out userResponse);
                    break;
                case "SetWindow":
                    PostProcessSetWindowCommand((Commands.SetWindow)commandObject, deviceCommandList, out userResponse);
                    break;
                case "Layout":
                    PostProcessLayoutCommand((Commands.Layout)commandObject, deviceCommandList, out userResponse);
                    break;
                case "CreateLayout":
                    PostProcessCreateLayoutCommand((Commands.CreateLayout)commandObject, deviceCommandList, out userResponse);
                    break;
                case "RenameLayout":
                    PostProcessRenameLayoutCommand((Commands.RenameLayout)commandObject, deviceCommandList, out userResponse);
                    break;
                case "CopyLayout":
                    PostProcessCopyLayoutCommand((Commands.CopyLayout)commandObject, deviceCommandList, out userResponse);
                    break;
                case "DeleteLayout":
                    PostProcessDeleteLayoutCommand((Commands.DeleteLayout)commandObject, deviceCommandList, out userResponse);
                    break;
                case "RenameSource":
                    PostProcessRenameSourceCommand((Commands.RenameSource)commandObject, deviceCommandList, out userResponse);
                    break;
                case "DeleteSource":
                    PostProcessDeleteSourceCommand((Commands.DeleteSource)commandObject, deviceCommandList, out userResponse);
                    break;
                case "Output":
                    PostProcessOutputCommand(deviceCommandList, out userResponse);
                    break;
                case "GetMonitorPosition":
                    PostProcessGetMonitorPositionCommand(deviceCommandList, out userResponse);
                    break;
                default:
                    userResponse = deviceCommandList.Find(x => x.IPAddress == PrimaryIPAddress).Response;
                    break;
            }
        }

        /// <summary>
        /// Settles the outcome of a wall rename across devices and undoes a partial success. The
        /// current wall must still be found through Instance.VirtualWall under
        /// Instance.CurrentVirtualWallName; otherwise it returns InternalError and rolls nothing
        /// back. Any reply that is neither empty nor Ok makes the first such reply the result and
        /// starts the rollback. With no such reply, the result is Ok.
        /// </summary>
        private void PostProcessRenameVirtualWallCommand(Commands.RenameVirtualWall commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;

            VirtualWallInfo virtualWallInfo = null;
            // Only the null test uses the looked-up info; its contents play no part in this
            // method.
            Instance.VirtualWall(Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }

            List<string> errorResponses = deviceCommandList
                .Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)
                .Select(x => x.Response)
                .ToList();

            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];

                string rollbackResponse;
                // Only devices that answered exactly Ok are renamed back. Devices with an error or
                // an empty reply get nothing. For example, if A replies Ok, B "E1" and C "", the
                // user gets "E1" and only A receives a rollback.
                foreach (DeviceCommand deviceCommand in deviceCommandList.Where(x => x.Response == Messages.ReturnCodes.Ok))
                {
                    // The rollback swaps the names, renaming NewName back to OldName, and adds the
                    // secondary argument. Each call goes through SendCommand, so it takes that
                    // device's lock, may connect again, and may wait up to 180 s. Its result in
                    // rollbackResponse is not checked, and the user still receives the first
                    // error.
                    SendCommand("RenameVirtualWall \"" + commandObject.NewName + "\" \"" + commandObject.OldName + "\" secondary", deviceCommand.IPAddress, out rollbackResponse);
                }
                return;
            }

            userResponse = Messages.ReturnCodes.Ok;
        }
    }
}
