/*
 * Handles the terminal start command. Switch and virtual-wall parameters are parsed into private
 * fields through attributed properties, and IsValid rejects conflicting combinations. Execute
 * checks for a display and a locally logged-in user and regenerates the caps list when needed. It
 * then dispatches to devices in primary mode, launches the Manager process and waits for its
 * signal file, or calls NorreTraRemote.Start when a Manager is already running.
 * NorreTraCommandDispatcher's IsInPrimaryMode and CurrentVirtualWallName are shared state that is
 * cleared on most failure paths.
 */
using NorreTra.Common;
using NorreTra.Common.Events;
using NorreTra.Common.Logging;
using System;
using System.Diagnostics;
using System.IO;
using NorreTra.TerminalCommands.Common.OPXMaster;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class Start : BaseCommand
	{
		private bool noBackground = false;
		private bool windowsAlwaysOnTop = false;
		private bool noWindowsFrame = false;
		private bool showID = false;
		private bool noLayout = false;
		private bool preQA = false;
		private string primaryVirtualWallName;
		private string secondaryVirtualWallName;
		/// <summary>
		/// Derived from the last wall name set, e.g. primary "Lobby" gives "VW_Lobby", and passed
		/// to the Manager at launch or to NorreTraRemote.Start.
		/// </summary>
		private string databaseName;

		public Start(string parameters)
			: base(parameters)
		{
		}

		/// <summary>
		/// Each switch takes no value: an empty value sets its flag, any other value throws
		/// InvalidParameterException, and the getter returns the flag as True or False.
		/// </summary>
		[NorreTraParameter("nobackground", typeof(string), UseDelimiter = false)]
		public string NoBackground
		{
			get
			{
				return noBackground.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					noBackground = true;
				}
				else
				{
					throw new InvalidParameterException();
				}
			}
		}

		[NorreTraParameter("windowsalwaysontop", typeof(string), UseDelimiter = false)]
		public string WindowsAlwaysOnTop
		{
			get
			{
				return windowsAlwaysOnTop.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					windowsAlwaysOnTop = true;
				}
				else
				{
					throw new InvalidParameterException();
				}
			}
		}

		[NorreTraParameter("nolayout", typeof(string), UseDelimiter = false)]
		public string NoLayout
		{
			get
			{
				return noLayout.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					noLayout = true;
				}
				else
				{
					throw new InvalidParameterException();
				}
			}
		}

		[NorreTraParameter("nowindowsframe", typeof(string), UseDelimiter = false)]
		public string NoWindowsFrame
		{
			get
			{
				return noWindowsFrame.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					noWindowsFrame = true;
				}
				else
				{
					throw new InvalidParameterException();
				}
			}
		}

		[NorreTraParameter("showid", typeof(string), UseDelimiter = false)]
		public string ShowID
		{
			get
			{
				return showID.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					showID = true;
				}
				else
				{
					throw new InvalidParameterException();
				}
			}
		}

		[NorreTraParameter("preqa", typeof(string), UseDelimiter = false)]
		public string PreQA
		{
			get
			{
				return preQA.ToString();
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					preQA = true;
				}
				else
				{
					throw new InvalidParameterException();
				}
			}
		}

		[NorreTraParameter("/primary:", typeof(string), UseDelimiter = false)]
		public string PrimaryVirtualWallName
		{
			get
			{
				return primaryVirtualWallName;
			}
			set
			{
				// Accepted names are 1 to 26 characters long and contain no character invalid in a
				// file name; both wall setters overwrite databaseName, and IsValid rejects setting
				// both.
				if(value.Length == 0 || value.Length > 26 || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				{
					throw new InvalidParameterException();
				}
				primaryVirtualWallName = value;
				databaseName = "VW_" + value;
			}
		}

		[NorreTraParameter("/secondary:", typeof(string), UseDelimiter = false)]
		public string SecondaryVirtualWallName
		{
			get
			{
				return secondaryVirtualWallName;
			}
			set
			{
				if (value.Length == 0 || value.Length > 26 || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				{
					throw new InvalidParameterException();
				}
				secondaryVirtualWallName = value;
				databaseName = "VW_" + value;
			}
		}

		public override bool IsValid
		{
			get
			{
				// The frame and always-on-top switches are allowed only together with
				// nobackground; preQA excludes any wall name, and the primary and secondary walls
				// exclude each other.
				if ((noWindowsFrame == true || windowsAlwaysOnTop == true) && noBackground == false)
				{
					return false;
				}

				if (preQA == true)
				{
					if (!String.IsNullOrEmpty(primaryVirtualWallName) || !String.IsNullOrEmpty(secondaryVirtualWallName))
					{
						return false;
					}
				}

				if (!String.IsNullOrEmpty(primaryVirtualWallName) && !String.IsNullOrEmpty(secondaryVirtualWallName))
				{
					return false;
				}

				return true;
			}
		}

		public override string Execute(string parameters)
		{
			if (IsStarted)
			{
				return Messages.ReturnCodes.AlreadyStarted;
			}

			NorreTraResult ret;

			var platformid = Environment.OSVersion.Platform;

			bool isLogged = false;

			// The display check also reports through isLogged whether a user is logged in locally;
			// a failed check returns InternalError before that flag is read.
			ret = NorreTraUtils.isValidDisplayAvailable(platformid, out isLogged);

			if (ret != NorreTraResult.Success)
			{
				return Messages.ReturnCodes.InternalError;
			}

			if (!isLogged)
			{
				return Messages.ReturnCodes.NoUserLocallyLogged;
			}

			NorreTraCapsListGenerator capsListGenerator = NorreTraCapsListGenerator.Instance;

			bool res;

			// The caps list is built on first use and rebuilt on every start while the detected
			// hardware is OPXPrimary; IsOPX below is read after this step.
			if (NorreTraCapsListGenerator.IsCapsListGenerated == false || capsListGenerator.CurrentDetectedHardware == "OPXPrimary")
			{
				res = capsListGenerator.GenerateCapsList(true, false);
				if (res == false)
				{
					var result = Messages.ReturnCodes.InternalError + " : Unable to generate caps list. Command Start failed.";
					return result;
				}
			}

			// On OPX hardware the display switches are rejected; elsewhere any wall name that is
			// set is rejected. Both cases return InvalidParameter.
			bool isOpx = NorreTra.Common.NorreTraCapsListGenerator.IsOPX();
			if (isOpx)
			{
				if (noBackground  || noWindowsFrame || windowsAlwaysOnTop)
				{
					return Messages.ReturnCodes.InvalidParameter;
				}
			}

			if (!isOpx)
			{
				if (primaryVirtualWallName != null || secondaryVirtualWallName != null)
				{
					return Messages.ReturnCodes.InvalidParameter;
				}
			}

			// A named primary wall with primary mode not yet on switches the dispatcher into
			// primary mode and forwards this command to the devices. An Ok capture result rebuilds
			// the caps list with the second argument true, any other result rolls the dispatcher
			// state back, and the capture result is returned either way. If primary mode is
			// already on, execution falls through to the Manager paths.
			if (!string.IsNullOrEmpty(primaryVirtualWallName) && !NorreTraCommandDispatcher.Instance.IsInPrimaryMode)
			{
				NorreTraCommandDispatcher.Instance.IsInPrimaryMode = true;
				NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = primaryVirtualWallName;
				string captureResult, previewResult;
				NorreTraCommandDispatcher.Instance.DispatchToDevices(CommandString, out captureResult, out previewResult);
				if (captureResult == Messages.ReturnCodes.Ok)
				{
					// if all secondary were ok, regenerate caps
					res = capsListGenerator.GenerateCapsList(true, true);
					if (res == false)
					{
						string result = Messages.ReturnCodes.InternalError + " : Unable to generate caps list. Command Start failed.";
						return result;
					}
				}
				else
				{
					NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
					NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
				}
				return captureResult;
			}

			// With no Manager process running, one is launched with the switches as arguments;
			// otherwise the running Manager is told to start through the remote call at the end.
			var processesByNameNew = Process.GetProcessesByName("NorreTra.Manager");
			if (processesByNameNew.Length == 0)
			{
				Process managerProcess = new Process();

				if (Environment.OSVersion.Platform == PlatformID.Unix)
				{
					managerProcess.StartInfo.FileName = "/usr/bin/mono";
					// The trailing space in the file name separates the executable path from the
					// switch arguments that follow.
					managerProcess.StartInfo.Arguments = Path.Combine(Directory.GetCurrentDirectory(), "NorreTra.Manager.exe ") + GetCommandLineArguments();
				}
				else if (Environment.OSVersion.Platform == PlatformID.Win32NT) 
				{
					managerProcess.StartInfo.FileName = Path.Combine(NorreTraUtils.GetCurrentProcessDirectory(), "NorreTra.Manager.exe");
					managerProcess.StartInfo.Arguments = GetCommandLineArguments();
				}
				else
				{
					// unknown platform
					NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
					NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
					return Messages.ReturnCodes.UnableToStart;
				}

				managerProcess.StartInfo.CreateNoWindow = true;
				managerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
				managerProcess.StartInfo.LoadUserProfile = true;
				managerProcess.StartInfo.UseShellExecute = false;

				// Deleting the signal file first means the poll below succeeds only on a file
				// written after this launch; File.Delete does not fail when the file is absent.
				string signalFilePath = NorreTraUtils.GetSignalFileLocation(Environment.OSVersion.Platform);
				File.Delete(signalFilePath);

				try
				{
					managerProcess.Start();
				}
				catch (Exception e)
				{
					this.Log().Error(() => String.Format(" Failed to launch Manager with the following error {0}", e.Message));
					NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
					NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
					return Messages.ReturnCodes.UnableToStart;
				}

				// Polls every 10 ms for up to 6000 tries, about 60 seconds; on timeout the
				// dispatcher state is cleared and UnableToStart is returned.
				int timeoutManagerStartedSignal = 0;
				while (timeoutManagerStartedSignal < 6000)
				{
					if (File.Exists(signalFilePath))
					{
						break;
					}
					System.Threading.Thread.Sleep(10);
					++timeoutManagerStartedSignal;
				}
				if (timeoutManagerStartedSignal >= 6000)
				{
					NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
					NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
					return Messages.ReturnCodes.UnableToStart;
				}

				// Cross-process events are set up only after the Manager signals, and then the
				// wait for sourceChanged begins.
				CrossProcessEventsManager.Instance.Init(false);
				CrossProcessEventsManager.Instance.StartWaitingEvent("sourceChanged");

				return Messages.ReturnCodes.Ok;
			}

			// Reached only when a Manager process already exists; the switches and databaseName go
			// through the remote call instead of the command line.
			NorreTraRemote.Start(this.noBackground, this.windowsAlwaysOnTop, this.noLayout, this.showID, this.noWindowsFrame, this.preQA, databaseName);
			return Messages.ReturnCodes.Ok;
		}

		/// <summary>
		/// Builds one token per set switch, each followed by a space, and preQA suppresses
		/// DatabaseName. E.g. nobackground, showid and VW_Lobby give Nobackground ShowID
		/// DatabaseName:"VW_Lobby" with a trailing space.
		/// </summary>
		private string GetCommandLineArguments()
		{
			string commandLineArguments = string.Empty;
			if (noBackground)
			{
				commandLineArguments = "Nobackground ";
			}

			if (windowsAlwaysOnTop)
			{
				commandLineArguments += "WindowsAlwaysOnTop ";
			}

			if (noWindowsFrame)
			{
				commandLineArguments += "NoWindowsFrame ";
			}

			if (showID)
			{
				commandLineArguments += "ShowID ";
			}

			if (noLayout)
			{
				commandLineArguments += "NoLayout ";
			}

			if (preQA)
			{
				commandLineArguments += "PreQA ";
			}
			else if (!String.IsNullOrEmpty(databaseName))
			{
				commandLineArguments += String.Format("DatabaseName:\"{0}\" ", databaseName);
			}

			return commandLineArguments;
		}
	}
}
