/*
 * Turns a command aimed at a virtual wall into telnet commands for the wall's devices, and merges
 * the replies those devices give to a Layout command into one wall-level reply.
 * TranslateVirtualWallCommandToDeviceCommands picks the routing from the command type name. Custom
 * types go to PreProcessSpecialCommands, which sends each command to the primary only, to every
 * device, or to the secondaries first and the primary last. The two Layout post-processors split
 * each device reply into lines keyed by IP address. They then walk the current wall's window
 * mappings and use AppendCurrentWindowLines to rewrite each device window as a wall window, with
 * the wall index, a position offset by the device's display position, and the wall z-order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

using NorreTra.Common;
using NorreTra.TerminalCommands.Common.Commands;
using NorreTra.TerminalCommands.Common.CommandOutput;

using ServiceStack.Text;

namespace NorreTra.TerminalCommands.Common.OPXMaster
{
	public partial class NorreTraCommandDispatcher
	{
		/// <summary>
		/// Builds the reply to a Layout command that lists all layouts by merging the lines each
		/// device returned. Layouts are walked in name order as the primary device holds them. A
		/// layout with no mapped windows is copied as is from one device reply. A mapped layout
		/// gets its header lines once, then one rewritten block per virtual wall window. On success
		/// the result is the joined lines without the final CRLF; otherwise it stays InternalError
		/// or becomes the first device reply.
		/// </summary>
		private void PostProcessLayoutAllCommand(Layout commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
		{
			userResponse = Messages.ReturnCodes.InternalError;

			VirtualWallInfo virtualWallInfo = null;

			NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);

			// This should never happen
			if (virtualWallInfo == null)
			{
				// Leaves the reply as InternalError.
				return;
			}

			List<VirtualWallWindowMappingInfo> virtualWallWindowMappingInfo = new List<VirtualWallWindowMappingInfo>();

			// Each mapping ties a wall window to a device IP address and that device's own window
			// index, and carries the wall-level index and z-order used when rewriting.
			GetTargetWindowsMappingInfo(commandObject, "Layout", out virtualWallWindowMappingInfo);

			if (virtualWallWindowMappingInfo.Count == 0)
			{
				// With nothing to remap, the first device reply is passed through unchanged.
				userResponse = deviceCommandList.First().Response;
				return;
			}

			// Keeps one mapping per layout and wall window index, so a wall window spanning
			// several devices is reported once, by the first mapping found; sorting by layout then
			// index fixes the output order.
			virtualWallWindowMappingInfo = virtualWallWindowMappingInfo.GroupBy(x => new { x.LayoutName, x.VirtualWallWindowIndex }).Select(x => x.First()).OrderBy(x => x.LayoutName).ThenBy(x => x.VirtualWallWindowIndex).ToList();

			Dictionary<string, List<string>> deviceResponses = new Dictionary<string, List<string>>();

			foreach (DeviceCommand deviceCommand in deviceCommandList)
			{
				// Lines are keyed by IP address, so a later command to the same address replaces
				// the earlier reply. Splitting on CRLF with None keeps empty lines, so line
				// indexes match the reply as sent.
				deviceResponses[deviceCommand.IPAddress] = deviceCommand.Response.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
			}

			string temporaryUserResponse = string.Empty;

			int index = 0;
			
			// Layout names come from the primary device's layout collection rather than from the
			// mappings, so layouts without wall windows are still listed.
			foreach (string layout in virtualWallInfo.DeviceInfoCollection[PrimaryIPAddress].VirtualWallLayoutInfoCollection.Values.OrderBy(x => x.Name).Select(x => x.Name))
			{
				if (!virtualWallWindowMappingInfo.Exists(x => string.Equals(x.LayoutName, layout, StringComparison.CurrentCultureIgnoreCase)))
				{
					// For an unmapped layout, the reply in the dictionary's first entry is used,
					// since no device holds a mapped window of it.
					List<string> deviceResponseLines = deviceResponses.First().Value;
					
					// The header line is the Layout label, fourteen spaces and the layout name,
					// matched ignoring case.
					index = deviceResponseLines.FindIndex(x => x.Equals(Messages.Labels.Layout + "              " + layout, StringComparison.CurrentCultureIgnoreCase));
					
					// The copy runs through the NoWindow line inclusive, so such a layout comes
					// out as its header lines ending with that marker.
					int layoutEndLineIndex = deviceResponseLines.FindIndex(index, x => x.Equals(Messages.ReturnCodes.NoWindow));
					
					for (int i = index; i <= layoutEndLineIndex; i++)
					{
						temporaryUserResponse += deviceResponseLines[i] + "\r\n";
					}

					continue;
				}

				// Both are reset per layout: header lines are added once per layout, and the
				// layout header is searched for again each time the device changes.
				bool hasStartingLinesBeenAdded = false;
				string currentDeviceIPAddress = string.Empty;

				foreach (VirtualWallWindowMappingInfo windowMappingItem in virtualWallWindowMappingInfo.Where(x => string.Equals(x.LayoutName, layout, StringComparison.CurrentCultureIgnoreCase)))
				{
					List<string> deviceResponseLines = deviceResponses[windowMappingItem.DeviceIPAddress];

					int layoutStartLineIndex = 0;

					// Mappings are sorted by wall window index, not by device, so consecutive
					// items may alternate between devices; index is recomputed at each switch and
					// reused for runs on the same device.
					if (currentDeviceIPAddress != windowMappingItem.DeviceIPAddress)
					{
						currentDeviceIPAddress = windowMappingItem.DeviceIPAddress;

						// index marks this layout's header in the current device reply; the window
						// searches below start there, so a window with the same number in an
						// earlier layout is not matched.
						index = deviceResponseLines.FindIndex(x => x.Equals(Messages.Labels.Layout + "              " + windowMappingItem.LayoutName, StringComparison.CurrentCultureIgnoreCase));
						
						if (!hasStartingLinesBeenAdded)
						{
							// Lines from the layout header up to, but not including, the first
							// "Window " line are the layout's header lines, taken only from the
							// first device seen for this layout.
							layoutStartLineIndex = deviceResponseLines.FindIndex(index, x => x.StartsWith(Messages.Labels.Window + " "));
							
							for (int i = index; i < layoutStartLineIndex; i++)
							{
								temporaryUserResponse += deviceResponseLines[i] + "\r\n";
							}

							hasStartingLinesBeenAdded = true;
						}
					}
					
					// The device's own window number locates the block; AppendCurrentWindowLines
					// renumbers it to the wall index.
					int currentWindowStartLineIndex = deviceResponseLines.FindIndex(index, x => x.Equals(Messages.Labels.Window + " " + windowMappingItem.DeviceWindowIndex));
					
					int currentWindowZIndexLineIndex = deviceResponseLines.FindIndex(currentWindowStartLineIndex + 1, x => x.StartsWith(Messages.Labels.ZOrder));
					
					// The block ends before the next Window or Layout line. When none follows,
					// FindIndex gives -1, so the value is -2 and the block runs to the last line;
					// with 40 lines the end becomes 39.
					int currentWindowEndLineIndex = deviceResponseLines.FindIndex(currentWindowStartLineIndex + 1, x => x.StartsWith(Messages.Labels.Window + " ") || x.StartsWith(Messages.Labels.Layout)) - 1;

					if (currentWindowEndLineIndex == -2)
					{
						currentWindowEndLineIndex = deviceResponseLines.Count - 1;
					}

					temporaryUserResponse = AppendCurrentWindowLines(virtualWallInfo, temporaryUserResponse, windowMappingItem, deviceResponseLines, currentWindowStartLineIndex, currentWindowZIndexLineIndex, currentWindowEndLineIndex);
				}
			}

			// Drops the CRLF added after the last line.
			userResponse = temporaryUserResponse.Remove(temporaryUserResponse.Length - 2);
		}
		
		/// <summary>
		/// Builds the reply to a Layout command for a single layout. It works like
		/// PostProcessLayoutAllCommand, but all mappings belong to one layout. Mappings are
		/// therefore deduplicated by wall window index only, the header lines are everything before
		/// the first "Window " line, and each search starts from the top of the device reply.
		/// </summary>
		private void PostProcessLayoutWCommand(Layout commandObject, List<DeviceCommand> deviceCommandList, out string userResponse)
		{
			userResponse = Messages.ReturnCodes.InternalError;

			VirtualWallInfo virtualWallInfo = null;
			
			NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);

			// This should never happen
			if (virtualWallInfo == null)
			{
				return;
			}

			List<VirtualWallWindowMappingInfo> virtualWallWindowMappingInfo = new List<VirtualWallWindowMappingInfo>();
			
			GetTargetWindowsMappingInfo(commandObject, "Layout", out virtualWallWindowMappingInfo);

			if (virtualWallWindowMappingInfo.Count == 0)
			{
				userResponse = deviceCommandList.First().Response;
				return;
			}
			
			// One mapping per wall window index, in ascending order; for a window spanning devices
			// the first mapping found is kept.
			virtualWallWindowMappingInfo = virtualWallWindowMappingInfo.GroupBy(x => x.VirtualWallWindowIndex).Select(x => x.First()).OrderBy(x => x.VirtualWallWindowIndex).ToList();

			Dictionary<string, List<string>> deviceResponses = new Dictionary<string, List<string>>();

			foreach (DeviceCommand deviceCommand in deviceCommandList)
			{
				deviceResponses[deviceCommand.IPAddress] = deviceCommand.Response.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
			}

			string temporaryUserResponse = string.Empty;

			if (virtualWallWindowMappingInfo == null || virtualWallWindowMappingInfo.Count == 0)
			{
				userResponse = deviceCommandList.First().Response;
				return;
			}

			// Header lines are copied once, from whichever device owns the lowest wall window
			// index.
			bool hasStartingLinesBeenAdded = false;
			string currentIPAddress = string.Empty;

			foreach (VirtualWallWindowMappingInfo windowMappingItem in virtualWallWindowMappingInfo)
			{
				List<string> deviceResponseLines = deviceResponses[windowMappingItem.DeviceIPAddress];

				int startLineIndex = 0;

				if (currentIPAddress != windowMappingItem.DeviceIPAddress)
				{
					currentIPAddress = windowMappingItem.DeviceIPAddress;

					if (!hasStartingLinesBeenAdded)
					{
						startLineIndex = deviceResponseLines.FindIndex(x => x.StartsWith(Messages.Labels.Window + " "));

						for (int i = 0; i < startLineIndex; i++)
						{
							temporaryUserResponse += deviceResponseLines[i] + "\r\n";
						}

						hasStartingLinesBeenAdded = true;
					}
				}

				// Searched from the start of the reply, since it holds one layout; the block ends
				// before the next "Window " line, or at the last line when FindIndex returns -1.
				int searchIndex = deviceResponseLines.FindIndex(x => x.Equals(Messages.Labels.Window + " " + windowMappingItem.DeviceWindowIndex));
				int currentWindowZIndexLineIndex = deviceResponseLines.FindIndex(searchIndex + 1, x => x.StartsWith(Messages.Labels.ZOrder));
				int currentWindowEndLineIndex = deviceResponseLines.FindIndex(searchIndex + 1, x => x.StartsWith(Messages.Labels.Window + " ")) - 1;
				if (currentWindowEndLineIndex == -2)
				{
					currentWindowEndLineIndex = deviceResponseLines.Count - 1;
				}

				temporaryUserResponse = AppendCurrentWindowLines(virtualWallInfo, temporaryUserResponse, windowMappingItem, deviceResponseLines, searchIndex, currentWindowZIndexLineIndex, currentWindowEndLineIndex);
			}

			// Removes the trailing CRLF.
			userResponse = temporaryUserResponse.Remove(temporaryUserResponse.Length - 2);
		}
		
		/// <summary>
		/// Appends one rewritten window block to the reply and returns the longer string. The block
		/// holds a "Window" line with the wall index and a Position line taken from the mapped
		/// device window command and shifted into wall coordinates. Next come the device lines
		/// between the header and the ZOrder line, a ZOrder line with the wall z-order, then the
		/// device lines after ZOrder up to the end index. All three indexes must be valid for
		/// deviceResponseLines.
		/// </summary>
		private static string AppendCurrentWindowLines(VirtualWallInfo virtualWallInfo, string temporaryUserResponse, VirtualWallWindowMappingInfo windowMappingItem, List<string> deviceResponseLines, int currentWindowStartLineIndex, int currentWindowZIndexLineIndex, int currentWindowEndLineIndex)
		{
			temporaryUserResponse += Messages.Labels.Window + " " + windowMappingItem.VirtualWallWindowIndex + "\r\n";
			
			// Drops the first three characters of the option value, leaving the coordinates and
			// anything after them.
			string position = windowMappingItem.DeviceWindowCommandInfo.POption.Substring(3);

			NorreTra.Common.Rectangle	devicePosition = virtualWallInfo.DeviceInfoCollection[windowMappingItem.DeviceIPAddress].DisplayPosition;

			// Matches four signed integers separated by commas at the start of the string: left,
			// top, right and bottom in device coordinates.
			Regex regex		= new Regex(@"^(-?\d+)\,(-?\d+)\,(-?\d+)\,(-?\d+)");
			Match	match	= regex.Match(position);
			
			if (match.Success)
			{
				int	x1	= Convert.ToInt32(match.Groups[1].ToString());
				int	y1	= Convert.ToInt32(match.Groups[2].ToString());
				int	x2	= Convert.ToInt32(match.Groups[3].ToString());
				int	y2	= Convert.ToInt32(match.Groups[4].ToString());

				// Each corner is shifted by the device's display position. With the device at Left
				// 1920 and Top 1080, "10,20,110,220" becomes "1930,1100,2030,1300". The anchored
				// pattern replaces only that leading match, so text after the fourth number is
				// kept. Without a match the position is written unshifted.
				position = regex.Replace(position, (devicePosition.Left + x1).ToString() + "," + (devicePosition.Top + y1).ToString() + "," + (devicePosition.Left + x2).ToString() + "," + (devicePosition.Top + y2).ToString());
			}
			
			StringBuilder temporaryStringBuilder = new StringBuilder();
			CommandOutputUtil.AddKeyValuePair(temporaryStringBuilder, Messages.Labels.Position, position);
			
			temporaryUserResponse += temporaryStringBuilder.ToString() + "\r\n";

			// Starts two lines after the device window header, skipping that header and the line
			// that follows it, and stops before the ZOrder line.
			for (int i = currentWindowStartLineIndex + 2; i <= currentWindowZIndexLineIndex - 1; i++)
			{
				temporaryUserResponse += deviceResponseLines[i] + "\r\n";
			}

			temporaryStringBuilder = new StringBuilder();
			// The device's own z-order is replaced with the z-order the window holds on the
			// virtual wall.
			CommandOutputUtil.AddKeyValuePair(temporaryStringBuilder, Messages.Labels.ZOrder, windowMappingItem.VirtualWallZIndex.ToString());

			temporaryUserResponse += temporaryStringBuilder.ToString() + "\r\n";;

			// Copies whatever follows the ZOrder line, up to and including the end index.
			for (int i = currentWindowZIndexLineIndex + 1; i <= currentWindowEndLineIndex; i++)
			{
				temporaryUserResponse += deviceResponseLines[i] + "\r\n";
			}

			return temporaryUserResponse;
		}
		
		/// <summary>
		/// Chooses which devices get a command and what text each receives. The type name is looked
		/// up in commandProcessingTypes, and names not found there go to the primary only. With no
		/// primary in allDevicesInfo the list is left empty.
		/// </summary>
		private void TranslateVirtualWallCommandToDeviceCommands(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, BaseCommand commandObject, Type commandType, out List<DeviceCommand> deviceCommandList)
		{
			deviceCommandList = new List<DeviceCommand>();

			if (!allDevicesInfo.ContainsKey(PrimaryIPAddress))
			{
				return;
			}

			if (commandProcessingTypes.ContainsKey(commandType.Name))
			{
				CommandProcessingType commandProcessingType = commandProcessingTypes[commandType.Name];
				
				switch (commandProcessingType)
				{
					case CommandProcessingType.Custom:
						// Custom commands get per-command routing, ordering and added arguments.
						PreProcessSpecialCommands(allDevicesInfo, telnetMessage, commandObject, commandType, out deviceCommandList);
						break;

					case CommandProcessingType.GetResponsesFromAll:
						// Order follows the dictionary's enumeration, with no rule placing the
						// primary first or last.
						foreach (VirtualWallDeviceInfo d in allDevicesInfo.Values)
						{
							deviceCommandList.Add(new DeviceCommand(d.IPAddress, telnetMessage));
						}
						break;

					case CommandProcessingType.InvalidCommand:
					case CommandProcessingType.GetResponseFromPrimary:
						deviceCommandList.Add(new DeviceCommand(allDevicesInfo[PrimaryIPAddress].IPAddress, telnetMessage));
						break;

					// Any other processing type sends the literal "DummyCommand" to the primary
					// instead of the user's message.
					default:
						deviceCommandList.Add(new DeviceCommand(allDevicesInfo[PrimaryIPAddress].IPAddress, "DummyCommand"));
						break;
				}
			}
			else
			{
				deviceCommandList.Add(new DeviceCommand(allDevicesInfo[PrimaryIPAddress].IPAddress, telnetMessage));
			}
		}
		
		/// <summary>
		/// Routes commands that need per-type handling by switching on the command type name.
		/// Depending on the name, a command goes to every device with the primary last, to every
		/// device in dictionary order, through a dedicated preprocessor, or to the primary only.
		/// </summary>
		private void PreProcessSpecialCommands(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, BaseCommand commandObject, Type commandType, out List<DeviceCommand> deviceCommandList)
		{
			deviceCommandList = new List<DeviceCommand>();

			if (!allDevicesInfo.ContainsKey(PrimaryIPAddress))
			{
				return;
			}

			switch (commandType.Name)
			{
				// These commands are sent to all devices
				// The primary device is the last one to execute them
				case "RenameVirtualWall":
				case "DeleteVirtualWall":
				case "SetVirtualWall":
				case "DeleteVirtualWallDevice":
				case "SetVirtualWallDevice":
					SetPrimaryDeviceAsLastToExecute(allDevicesInfo, telnetMessage, commandObject, out deviceCommandList);
					break;

				// Special cases
				case "AddVirtualWallDevice":
					// The cast relies on the type name matching the command object's class.
					PreProcessAddVirtualWallDeviceCommand(allDevicesInfo, telnetMessage, (AddVirtualWallDevice)commandObject, out deviceCommandList);
					break;

				case "Start":
					PreProcessStartCommand(allDevicesInfo, telnetMessage, (Start)commandObject, out deviceCommandList);
					break;

				case "Window":
					PreProcessWindowCommand(telnetMessage, (Window)commandObject, out deviceCommandList);
					break;

				case "AddWindow":
					PreProcessAddWindowCommand(allDevicesInfo, (AddWindow)commandObject, out deviceCommandList);
					break;

				case "DeleteWindow":
					PreProcessDeleteWindowCommand(telnetMessage, (DeleteWindow)commandObject, out deviceCommandList);
					break;

				case "SetWindow":
					PreProcessSetWindowCommand(allDevicesInfo, telnetMessage, (SetWindow)commandObject, out deviceCommandList);
					break;

				case "Layout":
					PreProcessLayoutCommand(allDevicesInfo, telnetMessage, (Layout)commandObject, out deviceCommandList);
					break;

				case "GetMonitorPosition":
					PreProcessGetMonitorPositionCommand(allDevicesInfo, telnetMessage, (GetMonitorPosition)commandObject, out deviceCommandList);
					break;

				case "Stop":
					// Secondaries are stopped before the primary.
					foreach (VirtualWallDeviceInfo d in allDevicesInfo.Values.Where(x => x.IPAddress != PrimaryIPAddress))
					{
						deviceCommandList.Add(new DeviceCommand(d.IPAddress, telnetMessage));
					}

					// Add primary last
					deviceCommandList.Add(new DeviceCommand(PrimaryIPAddress, telnetMessage));
					break;

				// Layout
				case "CreateLayout":
				case "RenameLayout":
				case "CopyLayout":
				case "DeleteLayout":
				// Source
				case "RenameSource":
				case "DeleteSource":
				// Output
				case "Output":
					// Sent unchanged to every device, in dictionary order, without the "
					// secondary" suffix.
					foreach (VirtualWallDeviceInfo d in allDevicesInfo.Values)
					{
						deviceCommandList.Add(new DeviceCommand(d.IPAddress, telnetMessage));
					}
					break;

				// Defaults
				default:
					deviceCommandList.Add(new DeviceCommand(allDevicesInfo[PrimaryIPAddress].IPAddress, telnetMessage));
					break;
			}
		}
		
		/// <summary>
		/// Sends the command to every device with " secondary" appended, secondaries first and the
		/// primary last. An invalid command goes unchanged to the primary only, so just one device
		/// handles it.
		/// </summary>
		private void SetPrimaryDeviceAsLastToExecute(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, BaseCommand commandObject, out List<DeviceCommand> deviceCommandList)
		{
			deviceCommandList = new List<DeviceCommand>();

			if (!commandObject.IsValid)
			{
				deviceCommandList.Add(new DeviceCommand(PrimaryIPAddress, telnetMessage));
				return;
			}

			foreach (VirtualWallDeviceInfo d in allDevicesInfo.Values.Where(x => x.IPAddress != PrimaryIPAddress))
			{
				deviceCommandList.Add(new DeviceCommand(d.IPAddress, telnetMessage + " secondary"));
			}

			// Add primary last
			deviceCommandList.Add(new DeviceCommand(PrimaryIPAddress, telnetMessage + " secondary"));
		}
		
		/// <summary>
		/// Brings a device being added in line with the current wall before the add runs
		/// everywhere. SendCommand goes straight to the new device's address to delete and recreate
		/// the wall there, set its bezels (0 when unset), and add and position every existing
		/// device. The returned list then runs the add on the new device first, the secondaries
		/// next and the primary last, each with " secondary" appended. An invalid command goes
		/// unchanged to the primary only; a missing wall leaves the list empty.
		/// </summary>
		private void PreProcessAddVirtualWallDeviceCommand(Dictionary<string, VirtualWallDeviceInfo> allDevicesInfo, string telnetMessage, AddVirtualWallDevice commandObject, out List<DeviceCommand> deviceCommandList)
		{
			deviceCommandList = new List<DeviceCommand>();

			if (!commandObject.IsValid)
			{
				deviceCommandList.Add(new DeviceCommand(PrimaryIPAddress, telnetMessage));
				return;
			}

			VirtualWallInfo virtualWallInfo = null;

			NorreTraCommandDispatcher.Instance.VirtualWall(NorreTraCommandDispatcher.Instance.CurrentVirtualWallName, out virtualWallInfo);

			// This should never happen
			if (virtualWallInfo == null)
			{
				return;
			}

			// Reused for every SendCommand reply below, each overwriting the last.
			string temporaryUserResponse;

			// Delete virtual wall
			SendCommand("DeleteVirtualWall \"" + virtualWallInfo.Name + "\" secondary", commandObject.IPAddress, out temporaryUserResponse);
			
			// Create virtual wall
			SendCommand(@"CreateVirtualWall """ + virtualWallInfo.Name + "\" " + virtualWallInfo.OutputWidth + "x" + virtualWallInfo.OutputHeight + "@" + virtualWallInfo.OutputRefreshRate +" secondary", commandObject.IPAddress, out temporaryUserResponse);

			// Set virtual wall
			SendCommand("SetVirtualWall \"" + virtualWallInfo.Name + "\" /HB:" + (virtualWallInfo.HorizontalBezel.HasValue ? virtualWallInfo.HorizontalBezel.ToString() : "0") + " /VB:" + (virtualWallInfo.VerticalBezel.HasValue ? virtualWallInfo.VerticalBezel.ToString() : "0") + " secondary", commandObject.IPAddress, out temporaryUserResponse);

			// Add virtual wall device
			foreach (VirtualWallDeviceInfo d in allDevicesInfo.Values)
			{
				// Each device in allDevicesInfo is added to the new device's copy of the wall. It
				// is then given its display position as left,top and its output layout as width x
				// height, for example " /P:1920,0 /OL:1920x1080".
				SendCommand("AddVirtualWallDevice \"" + virtualWallInfo.Name + "\" " + d.IPAddress + " secondary", commandObject.IPAddress, out temporaryUserResponse);
				
				// Set virtual wall device
				SendCommand("SetVirtualWallDevice \"" + virtualWallInfo.Name + "\" " + d.IPAddress + " /P:" + d.DisplayPosition.Left + "," + d.DisplayPosition.Top + " /OL:" + d.OutputLayoutWidth + "x" + d.OutputLayoutHeight + " secondary", commandObject.IPAddress, out temporaryUserResponse);
			}

			// Execute OPXMaster command first
			deviceCommandList.Add(new DeviceCommand(commandObject.IPAddress, telnetMessage + " secondary"));

			// Secondaries follow the new device, in dictionary order.
			foreach (VirtualWallDeviceInfo d in allDevicesInfo.Values.Where(x => x.IPAddress != PrimaryIPAddress))
			{
				deviceCommandList.Add(new DeviceCommand(d.IPAddress, telnetMessage + " secondary"));
			}

			// Add primary last
			deviceCommandList.Add(new DeviceCommand(PrimaryIPAddress, telnetMessage + " secondary"));
		}
	}
}
