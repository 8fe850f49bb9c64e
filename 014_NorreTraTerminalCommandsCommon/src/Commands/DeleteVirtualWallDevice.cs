/*
 * Removes a device from a named virtual wall on an OPX unit. The parser fills the wall name, the
 * IP address and the optional secondary flag through the property setters. These setters record
 * only the first validation failure in parametersParsingResult instead of throwing. Execute then
 * checks the platform, the started state, the required fields and that stored failure, in that
 * order. Without the secondary flag the whole command is forwarded to the wall's devices through
 * the shared dispatcher; with it, the removal is applied by the dispatcher on this unit.
 */
using System;
using System.IO;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.CommandOutput;
using NorreTra.TerminalCommands.Common.OPXMaster;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class DeleteVirtualWallDevice : BaseCommand
	{
		/// <summary>
		/// Set only by the Secondary setter; it chooses between forwarding to devices and applying
		/// the change locally.
		/// </summary>
		private bool executeAsSecondary;
		private VirtualWallDeviceInfo virtualWallDeviceInfo = new VirtualWallDeviceInfo();
		/// <summary>
		/// Holds the first parameter error as a return-code string. It stays at the success string
		/// while every setter accepts its value, and a later error never overwrites an earlier one.
		/// </summary>
		private string parametersParsingResult = NorreTraResult.Success.ToString();

		public DeleteVirtualWallDevice(string parameters) : base(parameters) { }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false)]
		public string VirtualWallName
		{
			get { return virtualWallDeviceInfo.VirtualWallName; }
			set
			{
				// A name with invalid file-name characters is not stored. An empty name passes
				// this check and is caught later in Execute.
				if (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
				{
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidName;
				}
				else
					virtualWallDeviceInfo.VirtualWallName = value;
			}
		}

		[NorreTraParameter(1, typeof(string), UseDelimiter = false)]
		public string IPAddress
		{
			get { return virtualWallDeviceInfo.IPAddress; }
			set
			{
				if (!NorreTraUtils.IsIPAddress(value) || (value == "127.0.0.1"))
				{
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidIP;
				}
				else
					virtualWallDeviceInfo.IPAddress = value;
			}
		}

		[NorreTraParameter("secondary", typeof(string), UseDelimiter = false)]
		public string Secondary
		{
			set
			{
				// The flag is given without a value; any value after it is thrown to the caller as
				// a parse error.
				if (string.IsNullOrEmpty(value))
					executeAsSecondary = true;
				else
					throw new InvalidParameterException();
			}
		}

		public override bool IsValid
		{
			get { return true; }
		}

		public override string Execute(string parameters)
		{
			try
			{
				if (!NorreTraCapsListGenerator.IsOPX())
					return (Messages.ReturnCodes.InvalidCommand);

				if (IsStarted)
					return Messages.ReturnCodes.AlreadyStarted;

				if (string.IsNullOrEmpty(virtualWallDeviceInfo.VirtualWallName) || string.IsNullOrEmpty(virtualWallDeviceInfo.IPAddress))
					return Messages.ReturnCodes.InvalidParameter;

				if (parametersParsingResult != NorreTraResult.Success.ToString())
					return parametersParsingResult;

				// In primary mode the device the terminal is connected to cannot be removed from a
				// wall; a secondary receiver skips this check.
				if (!executeAsSecondary && virtualWallDeviceInfo.IPAddress == NorreTraCommandDispatcher.Instance.ConnectedDeviceIPAddress)
					return Messages.ReturnCodes.Blocked;

				if (!executeAsSecondary)
				{
					string res = Messages.ReturnCodes.InternalError;
					string strError;

					// The dispatcher state is set only for the duration of the dispatch and reset
					// afterwards, even when DispatchToDevices throws.
					NorreTraCommandDispatcher.Instance.IsInPrimaryMode = true;
					NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = virtualWallDeviceInfo.VirtualWallName;
					try
					{
						NorreTraCommandDispatcher.Instance.DispatchToDevices(CommandString, out res, out strError);
					}
					finally
					{
						NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
						NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
					}
					return res;
				}

				// Secondary path: the dispatcher removes the device from its own wall data, and
				// the flag is passed through.
				NorreTraResult result = NorreTraCommandDispatcher.Instance.DeleteVirtualWallDevice(virtualWallDeviceInfo, executeAsSecondary);
				return result.ToString();
			}
			catch (IOException)
			{
				// An IOException from any step above becomes InternalError instead of escaping the
				// command.
				return Messages.ReturnCodes.InternalError;
			}
		}
	}
}
