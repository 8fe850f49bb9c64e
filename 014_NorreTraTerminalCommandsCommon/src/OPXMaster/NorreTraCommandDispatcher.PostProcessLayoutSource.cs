/*
 * Post-processes the device replies to layout, source, output and monitor-position terminal
 * commands against the in-memory record of the dispatcher's current virtual wall. Every method
 * first sets the reply to InternalError, so any early return reports that code. Methods that
 * change layouts or sources look up the wall, scan the device replies for errors and return the
 * first one; only when no device failed do they edit each device's layout dictionary and pass the
 * whole record to SetVirtualWallMapping. The output and monitor-position methods change nothing;
 * they rewrite device-local coordinates into wall coordinates using each device's DisplayPosition,
 * keyed by IP address.
 */
namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    public partial class NorreTraCommandDispatcher
    {
        /// <summary>
        /// Adds an empty layout named commandObject.LayoutName to every device of the current wall,
        /// once all devices have accepted the command.
        /// </summary>
        private void PostProcessCreateLayoutCommand(NorreTra.TerminalCommands.Common.Commands.CreateLayout commandObject, System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            // Default reply for each early return: a missing wall record leaves InternalError as
            // the answer.
            userResponse = Messages.ReturnCodes.InternalError;
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            // The wall is resolved through the singleton by its current name, not through this
            // instance's own fields; a null result means no record exists for that name.
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            // Any reply that is neither null, empty nor Ok counts as a failure. Empty replies
            // pass, so a device that sent back nothing does not block the update. Failures keep
            // list order, so the first failing device's text becomes the user's reply.
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            // Runs only after the error check, so the wall record changes only when no device
            // reported a failure.
            System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallDeviceInfo>.ValueCollection.Enumerator enumerator = virtualWallInfo.DeviceInfoCollection.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    NorreTra.Common.VirtualWallDeviceInfo deviceInfo = enumerator.Current;
                    NorreTra.Common.VirtualWallLayoutInfo virtualWallLayoutInfo = new NorreTra.Common.VirtualWallLayoutInfo();
                    virtualWallLayoutInfo.Name = commandObject.LayoutName;
                    // The indexer assigns rather than adds. A layout that already has this name is
                    // replaced by a fresh one with no window mappings, and no duplicate-key error
                    // is raised.
                    deviceInfo.VirtualWallLayoutInfoCollection[commandObject.LayoutName] = virtualWallLayoutInfo;
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            // The record is passed on only after every device's dictionary has been edited, so
            // SetVirtualWallMapping receives one consistent record.
            this.SetVirtualWallMapping(virtualWallInfo);
            userResponse = Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Checks the device replies to a layout query and picks how to build the user's reply. It
        /// does not change the wall record.
        /// </summary>
        private void PostProcessLayoutCommand(NorreTra.TerminalCommands.Common.Commands.Layout commandObject, System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;
            // Only the listed return codes count as failures here. Any other text, such as a
            // device's layout listing, passes as a normal reply.
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response == Messages.ReturnCodes.InvalidParameter || x.Response == Messages.ReturnCodes.Unsupported || x.Response == Messages.ReturnCodes.NotSupported || x.Response == Messages.ReturnCodes.InvalidCommand || x.Response == Messages.ReturnCodes.NotFound || x.Response == Messages.ReturnCodes.InvalidIndex || x.Response == Messages.ReturnCodes.NotStarted || x.Response == Messages.ReturnCodes.InternalError)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            // Two cases pass the first device's reply through unchanged: no name and no
            // ShowAllLayouts, or a name without ShowAllWindows. Example: LayoutName "A" with
            // ShowAllWindows false returns the first reply; LayoutName empty with ShowAllLayouts
            // true falls through. First needs a non-empty list.
            if ((string.IsNullOrEmpty(commandObject.LayoutName) && !commandObject.ShowAllLayouts) || (!string.IsNullOrEmpty(commandObject.LayoutName) && !commandObject.ShowAllWindows))
            {
                userResponse = System.Linq.Enumerable.First<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList).Response;
                return;
            }
            // With no layout name, the only case left is "all layouts"; with a name, the only case
            // left is "all windows of that layout".
            if (string.IsNullOrEmpty(commandObject.LayoutName))
            {
                this.PostProcessLayoutAllCommand(commandObject, deviceCommandList, out userResponse);
                return;
            }
            this.PostProcessLayoutWCommand(commandObject, deviceCommandList, out userResponse);
        }

        /// <summary>
        /// Renames layout OldName to NewName on every device of the current wall, after the same
        /// error screen as the create path.
        /// </summary>
        private void PostProcessRenameLayoutCommand(NorreTra.TerminalCommands.Common.Commands.RenameLayout commandObject, System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallDeviceInfo>.ValueCollection.Enumerator enumerator = virtualWallInfo.DeviceInfoCollection.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    NorreTra.Common.VirtualWallDeviceInfo deviceInfo = enumerator.Current;
                    // Every device must already hold a layout named OldName, because the indexer
                    // reads it directly. The mappings are relabelled before the new entry is built
                    // from the old one, so whatever that constructor carries over already shows
                    // NewName.
                    System.Collections.Generic.Dictionary<int, NorreTra.Common.VirtualWallWindowMappingInfo>.ValueCollection.Enumerator enumerator2 = deviceInfo.VirtualWallLayoutInfoCollection[commandObject.OldName].WindowMappingInfoCollection.Values.GetEnumerator();
                    try
                    {
                        while (enumerator2.MoveNext())
                        {
                            NorreTra.Common.VirtualWallWindowMappingInfo windowMapping = enumerator2.Current;
                            windowMapping.LayoutName = commandObject.NewName;
                        }
                    }
                    finally
                    {
                        enumerator2.Dispose();
                    }
                    // The new entry is built from the existing one by its constructor, and only
                    // its Name is set here.
                    NorreTra.Common.VirtualWallLayoutInfo virtualWallLayoutInfo = new NorreTra.Common.VirtualWallLayoutInfo(deviceInfo.VirtualWallLayoutInfoCollection[commandObject.OldName]);
                    virtualWallLayoutInfo.Name = commandObject.NewName;
                    // Remove comes before the assignment. If NewName already named another layout
                    // on this device, that layout is overwritten by the renamed one.
                    deviceInfo.VirtualWallLayoutInfoCollection.Remove(commandObject.OldName);
                    deviceInfo.VirtualWallLayoutInfoCollection[commandObject.NewName] = virtualWallLayoutInfo;
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            this.SetVirtualWallMapping(virtualWallInfo);
            userResponse = Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Duplicates layout OriginalName as NewName on every device of the current wall, after the
        /// same error screen.
        /// </summary>
        private void PostProcessCopyLayoutCommand(NorreTra.TerminalCommands.Common.Commands.CopyLayout commandObject, System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallDeviceInfo>.ValueCollection.Enumerator enumerator = virtualWallInfo.DeviceInfoCollection.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    NorreTra.Common.VirtualWallDeviceInfo deviceInfo = enumerator.Current;
                    // The assignment replaces any existing layout named NewName. OriginalName must
                    // exist on every device, because it is read through the indexer.
                    deviceInfo.VirtualWallLayoutInfoCollection[commandObject.NewName] = new NorreTra.Common.VirtualWallLayoutInfo(deviceInfo.VirtualWallLayoutInfoCollection[commandObject.OriginalName]);
                    deviceInfo.VirtualWallLayoutInfoCollection[commandObject.NewName].Name = commandObject.NewName;
                    // Relabels the mappings reached through the new entry, so its windows report
                    // NewName as their layout.
                    System.Collections.Generic.Dictionary<int, NorreTra.Common.VirtualWallWindowMappingInfo>.ValueCollection.Enumerator enumerator2 = deviceInfo.VirtualWallLayoutInfoCollection[commandObject.NewName].WindowMappingInfoCollection.Values.GetEnumerator();
                    try
                    {
                        while (enumerator2.MoveNext())
                        {
                            NorreTra.Common.VirtualWallWindowMappingInfo windowMapping = enumerator2.Current;
                            windowMapping.LayoutName = commandObject.NewName;
                        }
                    }
                    finally
                    {
                        enumerator2.Dispose();
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            this.SetVirtualWallMapping(virtualWallInfo);
            userResponse = Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Removes layout LayoutName from every device of the current wall once no device reported
        /// a failure.
        /// </summary>
        private void PostProcessDeleteLayoutCommand(NorreTra.TerminalCommands.Common.Commands.DeleteLayout commandObject, System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallDeviceInfo>.ValueCollection.Enumerator enumerator = virtualWallInfo.DeviceInfoCollection.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    NorreTra.Common.VirtualWallDeviceInfo deviceInfo = enumerator.Current;
                    // Dictionary.Remove returns false for a missing key instead of throwing, so a
                    // device without this layout is skipped.
                    deviceInfo.VirtualWallLayoutInfoCollection.Remove(commandObject.LayoutName);
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            this.SetVirtualWallMapping(virtualWallInfo);
            userResponse = Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Renames a source in every window mapping of every layout on every device, by rewriting
        /// the mapping's SOption text.
        /// </summary>
        private void PostProcessRenameSourceCommand(NorreTra.TerminalCommands.Common.Commands.RenameSource commandObject, System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            System.Func<NorreTra.Common.VirtualWallWindowMappingInfo, bool> sourceFilter = null;
            userResponse = Messages.ReturnCodes.InternalError;
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallDeviceInfo>.ValueCollection.Enumerator enumerator = virtualWallInfo.DeviceInfoCollection.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    NorreTra.Common.VirtualWallDeviceInfo deviceInfo = enumerator.Current;
                    System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallLayoutInfo>.ValueCollection.Enumerator enumerator2 = deviceInfo.VirtualWallLayoutInfoCollection.Values.GetEnumerator();
                    try
                    {
                        while (enumerator2.MoveNext())
                        {
                            NorreTra.Common.VirtualWallLayoutInfo layoutInfo = enumerator2.Current;
                            System.Collections.Generic.Dictionary<int, NorreTra.Common.VirtualWallWindowMappingInfo>.ValueCollection values = layoutInfo.WindowMappingInfoCollection.Values;
                            // The predicate is built once, on the first layout, and reused for all
                            // later layouts and devices. It captures commandObject, so it always
                            // tests against this command's OldName.
                            if (sourceFilter == null)
                            {
                                // Prefix test that includes the quotes, ignoring case under the
                                // current culture. Example: OldName cam matches an SOption of
                                // /S:"CAM" followed by more text, but not /S:"cam1", because the
                                // closing quote must follow right after the name.
                                sourceFilter = (NorreTra.Common.VirtualWallWindowMappingInfo x) => x.DeviceWindowCommandInfo.SOption.StartsWith("/S:\"" + commandObject.OldName + "\"", System.StringComparison.CurrentCultureIgnoreCase);
                            }
                            System.Collections.Generic.IEnumerator<NorreTra.Common.VirtualWallWindowMappingInfo> enumerator3 = System.Linq.Enumerable.Where<NorreTra.Common.VirtualWallWindowMappingInfo>(values, sourceFilter).GetEnumerator();
                            try
                            {
                                while (enumerator3.MoveNext())
                                {
                                    NorreTra.Common.VirtualWallWindowMappingInfo windowMapping = enumerator3.Current;
                                    // The whole SOption is replaced, not just its prefix. Example:
                                    // /S:"cam" /X with NewName cam2 becomes /S:"cam2" with nothing
                                    // after it.
                                    windowMapping.DeviceWindowCommandInfo.SOption = "/S:\"" + commandObject.NewName + "\"";
                                }
                            }
                            finally
                            {
                                enumerator3.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        enumerator2.Dispose();
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            this.SetVirtualWallMapping(virtualWallInfo);
            userResponse = Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Clears the source option of every window mapping that names SourceName, across all
        /// layouts and devices. It uses the same quoted, case-insensitive prefix match as the
        /// rename path.
        /// </summary>
        private void PostProcessDeleteSourceCommand(NorreTra.TerminalCommands.Common.Commands.DeleteSource commandObject, System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            System.Func<NorreTra.Common.VirtualWallWindowMappingInfo, bool> sourceFilter = null;
            userResponse = Messages.ReturnCodes.InternalError;
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallDeviceInfo>.ValueCollection.Enumerator enumerator = virtualWallInfo.DeviceInfoCollection.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    NorreTra.Common.VirtualWallDeviceInfo deviceInfo = enumerator.Current;
                    System.Collections.Generic.Dictionary<string, NorreTra.Common.VirtualWallLayoutInfo>.ValueCollection.Enumerator enumerator2 = deviceInfo.VirtualWallLayoutInfoCollection.Values.GetEnumerator();
                    try
                    {
                        while (enumerator2.MoveNext())
                        {
                            NorreTra.Common.VirtualWallLayoutInfo layoutInfo = enumerator2.Current;
                            System.Collections.Generic.Dictionary<int, NorreTra.Common.VirtualWallWindowMappingInfo>.ValueCollection values = layoutInfo.WindowMappingInfoCollection.Values;
                            if (sourceFilter == null)
                            {
                                sourceFilter = (NorreTra.Common.VirtualWallWindowMappingInfo x) => x.DeviceWindowCommandInfo.SOption.StartsWith("/S:\"" + commandObject.SourceName + "\"", System.StringComparison.CurrentCultureIgnoreCase);
                            }
                            System.Collections.Generic.IEnumerator<NorreTra.Common.VirtualWallWindowMappingInfo> enumerator3 = System.Linq.Enumerable.Where<NorreTra.Common.VirtualWallWindowMappingInfo>(values, sourceFilter).GetEnumerator();
                            try
                            {
                                while (enumerator3.MoveNext())
                                {
                                    NorreTra.Common.VirtualWallWindowMappingInfo windowMapping = enumerator3.Current;
                                    // The mapping itself stays in its layout; only its SOption
                                    // becomes empty.
                                    windowMapping.DeviceWindowCommandInfo.SOption = string.Empty;
                                }
                            }
                            finally
                            {
                                enumerator3.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        enumerator2.Dispose();
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            this.SetVirtualWallMapping(virtualWallInfo);
            userResponse = Messages.ReturnCodes.Ok;
        }

        /// <summary>
        /// Merges each device's output listing into one reply, with the device's Position line
        /// replaced by its offset on the wall.
        /// </summary>
        private void PostProcessOutputCommand(System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;
            // Device errors are checked before the wall lookup here, so a device failure is
            // reported even when no wall record exists.
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response == Messages.ReturnCodes.InvalidParameter || x.Response == Messages.ReturnCodes.Unsupported || x.Response == Messages.ReturnCodes.NotSupported || x.Response == Messages.ReturnCodes.InvalidCommand || x.Response == Messages.ReturnCodes.NotStarted || x.Response == Messages.ReturnCodes.InternalError)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            // The header number is the device's place in deviceCommandList, counting from 0, not a
            // number taken from the device's reply.
            int displayIndex = 0;
            string text = string.Empty;
            System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand>.Enumerator enumerator = deviceCommandList.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    NorreTraCommandDispatcher.DeviceCommand deviceCommand = enumerator.Current;
                    text += "Display " + displayIndex + "\r\n";
                    // Each reply is split on CRLF with empty entries kept, so blank lines survive
                    // in the merged text.
                    System.Collections.Generic.List<string> responseLines = System.Linq.Enumerable.ToList<string>(deviceCommand.Response.Split(new string[]
                    {
                        "\r\n"
                    }, System.StringSplitOptions.None));
                    int positionLineIndex = responseLines.FindIndex((string x) => x.StartsWith(Messages.Labels.Position));
                    // Copies the lines before Position, dropping the device's own Display lines
                    // because a numbered header was already written above.
                    for (int i = 0; i < positionLineIndex; i++)
                    {
                        if (!responseLines[i].StartsWith(Messages.Labels.Display))
                        {
                            text = text + responseLines[i] + "\r\n";
                        }
                    }
                    // The wall offset is looked up by the device's IP address, so every replying
                    // device must have an entry in DeviceInfoCollection. Example: DisplayPosition
                    // Left 1920, Top 0 gives the value 1920,0.
                    string valueString = virtualWallInfo.DeviceInfoCollection[deviceCommand.IPAddress].DisplayPosition.Left + "," + virtualWallInfo.DeviceInfoCollection[deviceCommand.IPAddress].DisplayPosition.Top;
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    NorreTra.TerminalCommands.Common.CommandOutput.CommandOutputUtil.AddKeyValuePair(stringBuilder, Messages.Labels.Position, valueString);
                    text = text + stringBuilder.ToString() + "\r\n";
                    // Copies the lines after Position up to the next Display line. Anything after
                    // that second display block in the same reply is dropped.
                    for (int j = positionLineIndex + 1; j < responseLines.Count; j++)
                    {
                        if (responseLines[j].StartsWith(Messages.Labels.Display))
                        {
                            break;
                        }
                        text = text + responseLines[j] + "\r\n";
                    }
                    displayIndex++;
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            // Drops the trailing CRLF that every appended line carries. This relies on at least
            // one device having been appended, so the text is never shorter than two characters
            // here.
            userResponse = text.Remove(text.Length - 2);
        }

        /// <summary>
        /// Turns a single device's monitor rectangle, reported relative to that device, into wall
        /// coordinates by adding the device's DisplayPosition.
        /// </summary>
        private void PostProcessGetMonitorPositionCommand(System.Collections.Generic.List<NorreTraCommandDispatcher.DeviceCommand> deviceCommandList, out string userResponse)
        {
            userResponse = Messages.ReturnCodes.InternalError;
            // More than one reply leaves InternalError as the answer, because a position is
            // computed for exactly one device.
            if (deviceCommandList.Count > 1)
            {
                return;
            }
            System.Collections.Generic.List<string> errorResponses = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<NorreTraCommandDispatcher.DeviceCommand, string>(System.Linq.Enumerable.Where<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList, (System.Func<NorreTraCommandDispatcher.DeviceCommand, bool>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response == Messages.ReturnCodes.InvalidParameter || x.Response == Messages.ReturnCodes.Unsupported || x.Response == Messages.ReturnCodes.NotSupported || x.Response == Messages.ReturnCodes.InvalidCommand || x.Response == Messages.ReturnCodes.InvalidIndex || x.Response == Messages.ReturnCodes.NotStarted || x.Response == Messages.ReturnCodes.InternalError)), (System.Func<NorreTraCommandDispatcher.DeviceCommand, string>)((NorreTraCommandDispatcher.DeviceCommand x) => x.Response)));
            if (errorResponses != null && errorResponses.Count > 0)
            {
                userResponse = errorResponses[0];
                return;
            }
            NorreTra.Common.VirtualWallInfo virtualWallInfo = null;
            NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);
            if (virtualWallInfo == null)
            {
                return;
            }
            NorreTraCommandDispatcher.DeviceCommand deviceCommand = System.Linq.Enumerable.First<NorreTraCommandDispatcher.DeviceCommand>(deviceCommandList);
            // Reads four comma-separated, optionally negative integers at the start of the reply
            // (left, top, right, bottom); any text after them is ignored. If the reply does not
            // match, the reply stays InternalError, and a number too large for int makes
            // Convert.ToInt32 throw OverflowException.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^(-?\\d+)\\,(-?\\d+)\\,(-?\\d+)\\,(-?\\d+)");
            System.Text.RegularExpressions.Match match = regex.Match(deviceCommand.Response);
            if (match.Success)
            {
                int left = System.Convert.ToInt32(match.Groups[1].ToString());
                int top = System.Convert.ToInt32(match.Groups[2].ToString());
                int right = System.Convert.ToInt32(match.Groups[3].ToString());
                int bottom = System.Convert.ToInt32(match.Groups[4].ToString());
                // Left and right are shifted by the wall's Left, top and bottom by its Top.
                // Example: DisplayPosition (1920,0) and reply 10,20,110,220 give 1930,20,2030,220.
                userResponse = string.Concat(new object[]
                {
                    virtualWallInfo.DeviceInfoCollection[deviceCommand.IPAddress].DisplayPosition.Left + left,
                    ",",
                    virtualWallInfo.DeviceInfoCollection[deviceCommand.IPAddress].DisplayPosition.Top + top,
                    ",",
                    virtualWallInfo.DeviceInfoCollection[deviceCommand.IPAddress].DisplayPosition.Left + right,
                    ",",
                    virtualWallInfo.DeviceInfoCollection[deviceCommand.IPAddress].DisplayPosition.Top + bottom
                });
            }
        }
    }
}
