using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using NetworkAPI;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.OPXMaster
{
	public partial class NorreTraCommandDispatcher
	{
		// Singleton Instance
		private static NorreTraCommandDispatcher instance;
		private VirtualWallDatabase virtualWallDatabase;
		// Dictionary to keep Virtual wall lock objects so that there is no deadlock when multiple user try to open a virtual wall at the same time
		private Dictionary<string, object> lockObjectDict = new Dictionary<string, object>();
		private VirtualWallManager virtualWallManager;
		private VirtualWallSerializer virtualWallSerializer;
		private Dictionary<string, TelnetClient> telnetClients;
		private Dictionary<string, CommandProcessingType> commandProcessingTypes;
		private bool isInPrimaryMode;

		private NorreTraCommandDispatcher()
		{
			ShowIPOnStartUp ShowIpObj = new ShowIPOnStartUp();
			ShowIpObj.InitVwLib();
			this.ConnectedDeviceIPAddress = ShowIpObj.GetIPAddress();
			this.ConnectedSerialNumber = ShowIpObj.GetOpxSerialNumber();
			ShowIpObj.Release();
			// This runs after the IP address is read, because setting false clears
			// PrimaryIPAddress.
			this.IsInPrimaryMode = false;
			// Set command processing types
			this.PopulateCommandProcessingTypes();
			virtualWallDatabase = new VirtualWallDatabase();
			virtualWallManager = new VirtualWallManager();
			// Subscribe VirtualWallSerializer to get all add/delete/update messages
			virtualWallSerializer = new VirtualWallSerializer();
			// The serializer is subscribed before the walls are read from file, so it is already
			// attached when InitializeVirtualWalls runs.
			virtualWallSerializer.Subscribe(virtualWallManager);
			//Read Virtual Walls from file
			this.virtualWallManager.InitializeVirtualWalls();
			this.telnetClients = new Dictionary<string, TelnetClient>();
		}


		/// <summary>
		/// The instance is created on first access.
		/// </summary>
		public static NorreTraCommandDispatcher Instance
		{
			get
			{
				// Instantiate New Instance
				if (instance == null) 
				{
					instance = new NorreTraCommandDispatcher();
				}

				return instance;
			}
		}


		/// <summary>
		/// Gets a value indicating whether device is in Primary Mode for Virtual Wall
		/// </summary>
		public bool IsInPrimaryMode
		{
			get
			{
				return this.isInPrimaryMode;
			}

			set
			{
				this.isInPrimaryMode = value;
				// The primary takes this device's own IP address and serial number. Clearing the
				// mode empties only the IP address, and the serial number is kept.
				if (value)
				{
					this.PrimaryIPAddress = this.ConnectedDeviceIPAddress;
					this.PrimarySerialNumber = this.ConnectedSerialNumber;
                }
                // WHen reconfigure does not sest the device as a primary
                else
                {
                    this.PrimaryIPAddress = string.Empty;
                }
			}
		}

		/// <summary>
		/// Gets or sets CurrentVirtualWall.
		/// </summary>
		public string CurrentVirtualWallName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether StartNoLayout is enabled or not
		/// </summary>
		public bool IsStartNoLayoutEnabled
		{
			get;
			set;
		}

		/// <summary>
		/// Gets IP Address of the active Primary OPX used in the seesion
		/// </summary>
		public string PrimaryIPAddress
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets Serial Number of the active Primary OPX used in the seesion
		/// </summary>
		public string PrimarySerialNumber
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets IP Address of currently active OPX 
		/// </summary>
		public string ConnectedDeviceIPAddress
		{
			get;
			private set;
		}


		/// <summary>
		/// Gets Serial Number of currently active OPX
		/// </summary>
		public string ConnectedSerialNumber
		{
			get;
			private set;
		}


		/// <summary>
		/// API to send a message to the matched IPs and send their responses back.
		/// the response from the primary device is consolidated and sent
		/// back to the caller.
		/// </summary>
		/// <param name="telnetMessage">Telnet Message .</param>
		/// <param name="response">Response to callee.</param>
		/// <param name="listenerMessage">Listener Message.</param>
		public bool DispatchToDevices(string telnetMessage, out string response, out string listenerMessage)
		{
			
			bool commandFound = false;

			// This is the reply if the method leaves before any result is set.
			response = (NorreTraResult.InvalidCommand).ToString();
			listenerMessage = string.Empty;

			ILogger logger = LogManager.GetLogger<BaseCommand>();
			logger.Debug(() => string.Format("TelnetServer received {0}", telnetMessage));

			string userResponse = Messages.ReturnCodes.InvalidCommand;

			try
			{
				try
				{
					string commandName = string.Empty;
					string subCommand = string.Empty;
					Type attributedType = null;
					BaseCommand commandObj = NorreTraCommands.GetCommandObject(telnetMessage, out commandName, out subCommand, out attributedType);
					// If command is an OPX command then break here, if it has been already started.
					if (commandObj.IsStarted && IsOPXCommand(commandName))
					{
						response = Messages.ReturnCodes.AlreadyStarted;
						return true;
					}

					Dictionary<string, VirtualWallDeviceInfo> virtualWallDevices = this.virtualWallManager.GetVirtualWallDevices(this.CurrentVirtualWallName);

					// A null result means no virtual wall is currently open.
					if (virtualWallDevices == null)
					{
						response = NorreTraResult.VirtualWallNotOpen.ToString();
						return false;
					}

					// Create DeviceCommand List that needs to executed by the OPXMaster
					// It contains IPAddress CommandString and Response for each device
					List<DeviceCommand> deviceCommandList = new List<DeviceCommand>();
					this.TranslateVirtualWallCommandToDeviceCommands(virtualWallDevices, telnetMessage, commandObj, attributedType, out deviceCommandList);

					// The dispatch should happen in paralled. Each IP Address will run in its own Task.
					List<Task> taskList = new List<Task>();
					// Out parameters cannot be used inside a lambda, so the tasks write to this
					// local. It is copied back once every task has finished.
					string listenerMessageTemp = listenerMessage;
					// There is one group per IP address, so each device gets a single task.
					// Commands within a group keep their list order and run one after another.
					foreach (var singleDeviceCommandList in deviceCommandList.GroupBy(x => x.IPAddress))
					{
						// Let the other devices finish before the primary device runs the last commands
						if (singleDeviceCommandList.First().IPAddress == this.PrimaryIPAddress && deviceCommandList.Last().IPAddress == this.PrimaryIPAddress)
						{
							// Only when the primary device's group holds the last command of the
							// whole list does it wait for all other devices first. Otherwise the
							// primary's task starts alongside the rest.
							Task.WaitAll(taskList.ToArray());
						}

						Action executeCommandAction = () =>
							{
								string refResponse;
								foreach (DeviceCommand item in singleDeviceCommandList)
								{
									// This is reset for each command so that a value from an
									// earlier command never carries over.
									refResponse = (NorreTraResult.InvalidCommand).ToString();
									// This takes the first word in lower case, e.g. "Start wall1"
									// gives "start". A command with no space is used whole.
									string firstCommand = item.CommandString.IndexOf(" ") > -1 ? item.CommandString.Substring(0, item.CommandString.IndexOf(" ")).ToLower() : item.CommandString.ToLower();
									if (item.IPAddress == this.PrimaryIPAddress)
									{
										#region calling primary device internal commands
										if (!(IsOPXCommand(firstCommand) || firstCommand == "start" || firstCommand == "stop"))
										{

											commandFound = NorreTraCommands.ProcessTelnetCommand(item.CommandString, out refResponse, out listenerMessageTemp);
											item.Response = refResponse;
										}
										else
										{
											// OPX, start and stop commands on the primary run only
											// if no device has so far reported a non-empty
											// response other than Ok. This reads other devices'
											// responses, so it relies on their tasks having
											// finished, which the wait above ensures when the
											// primary's commands come last.
											var invalidCommands = deviceCommandList.Where(x => !string.IsNullOrEmpty(x.Response) && x.Response != Messages.ReturnCodes.Ok).Select(x => x.Response).ToList();
											if (invalidCommands == null || invalidCommands.Count == 0)
											{
												commandFound = NorreTraCommands.ProcessTelnetCommand(item.CommandString, out refResponse, out listenerMessageTemp);
												item.Response = refResponse;
											}
										}
										#endregion
									}
									else
									{
										commandFound = this.SendCommand(item.CommandString, item.IPAddress, out refResponse);
										item.Response = refResponse;
									}
								}
							};
						Task task = Task.Run(executeCommandAction);
						taskList.Add(task);
					}
					// Wait for all the tasks (OPX stop) to be completed.
					Task.WaitAll(taskList.ToArray());
					listenerMessage = listenerMessageTemp;
  
					this.TranslateDeviceResponsesToVirtualWallResponse(virtualWallDevices, commandObj, attributedType, deviceCommandList, out userResponse);
				}
				catch (System.Reflection.TargetInvocationException ex)
				{
					Console.WriteLine("Exception:" + ex.Message);
					logger.Debug(() => string.Format("NorreTra Command error {0}", ex.Message));

					// The command's own exception sits two levels deep and is recognised only by
					// its message text containing the exception name.
					if (ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException.Message != null)
					{
						string innerExceptionString = ex.InnerException.InnerException.Message;
						if (innerExceptionString.Contains("InvalidParameterException"))
						{
							throw new BaseCommand.InvalidParameterException();
						}
						else if (innerExceptionString.Contains("InvalidCommandException"))
						{
							throw new BaseCommand.InvalidCommandException();
						}
						else if (innerExceptionString.Contains("NotSupportedException"))
						{
							throw new NotSupportedException();
						}
					}
					// Any other reflection failure is reported as an invalid parameter.
					throw new BaseCommand.InvalidParameterException();
				}

				response = userResponse;
				logger.Debug(() => string.Format("TelnetServer response {0}", userResponse));
				return true;
			}
			catch (BaseCommand.InvalidParameterException)
			{
				// Each known failure maps to its own return code. Every path through these
				// handlers returns false.
				userResponse = Messages.ReturnCodes.InvalidParameter;
			}
			catch (BaseCommand.InvalidCommandException)
			{
				userResponse = Messages.ReturnCodes.InvalidCommand;
			}
			catch (NotSupportedException)
			{
				userResponse = Messages.ReturnCodes.NotSupported;
			}
			catch (System.ArgumentOutOfRangeException)
			{
				userResponse = Messages.ReturnCodes.InvalidParameter;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Exception:" + ex.Message);
				logger.Debug(() => string.Format("NorreTra Command error {0}", ex.Message));
				userResponse = Messages.ReturnCodes.InternalError;
			}

			response = userResponse;
			logger.Debug(() => string.Format("TelnetServer response {0}", userResponse));
			return false;
		}

		/// <summary>
		/// Counts the distinct window indexes that the layout uses across all devices. For example,
		/// if device A maps windows 1 and 2 and device B maps 2 and 3, the count is 3. Devices
		/// without the layout add nothing.
		/// </summary>
		private static int GetVirtualWallLayoutWindowCount(string layoutName, VirtualWallInfo virtualWallInfo)
		{
			int windowCount = 0;
			Dictionary<int, string> windowIndex = new Dictionary<int, string>();
			foreach (VirtualWallDeviceInfo deviceInfo in virtualWallInfo.DeviceInfoCollection.Values)
			{
				if (deviceInfo.VirtualWallLayoutInfoCollection.ContainsKey(layoutName))
				{
					foreach (VirtualWallWindowMappingInfo mappingInfo in deviceInfo.VirtualWallLayoutInfoCollection[layoutName].WindowMappingInfoCollection.Values)
					{
						windowIndex[mappingInfo.VirtualWallWindowIndex] = string.Empty;
					}
				}
			}

			windowCount = windowIndex.Count;
			return windowCount;
		}

		/// <summary>
		/// The match ignores case, using the current culture.
		/// </summary>
		private static bool IsOPXCommand(string commandName)
		{
			return string.Equals(commandName, "virtualwall", StringComparison.CurrentCultureIgnoreCase) ||
					string.Equals(commandName, "createvirtualwall", StringComparison.CurrentCultureIgnoreCase) ||
					string.Equals(commandName, "renamevirtualwall", StringComparison.CurrentCultureIgnoreCase) ||
					string.Equals(commandName, "deletevirtualwall", StringComparison.CurrentCultureIgnoreCase) ||
					string.Equals(commandName, "setvirtualwall", StringComparison.CurrentCultureIgnoreCase) ||
					string.Equals(commandName, "addvirtualwalldevice", StringComparison.CurrentCultureIgnoreCase) ||
					string.Equals(commandName, "deletevirtualwalldevice", StringComparison.CurrentCultureIgnoreCase) ||
					string.Equals(commandName, "setvirtualwalldevice", StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
