/*
 * Adds or updates a device within a virtual wall on an OPX unit: the wall name, the device's IP
 * address, its position on the wall and its output layout. The setters write accepted values into
 * one VirtualWallDeviceInfo and record only the first rejected value in parametersParsingResult.
 * Execute checks the platform, that no session is started, the required fields and then that
 * stored error. A primary unit forwards the command to the wall's devices through the shared
 * dispatcher. A unit given the secondary flag stores the device settings through the dispatcher
 * directly.
 */
using System;
using System.IO;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.OPXMaster;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class SetVirtualWallDevice : BaseCommand
	{
		private bool executeAsSecondary;
		private VirtualWallDeviceInfo virtualWallDeviceInfo = new VirtualWallDeviceInfo();
		/// <summary>
		/// Keeps the first rejection from the name, IP or layout setters as a return-code string.
		/// </summary>
		private string parametersParsingResult = NorreTraResult.Success.ToString();

		public SetVirtualWallDevice(string parameters) : base(parameters) { }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false)]
		public string VirtualWallName
		{
			get { return virtualWallDeviceInfo.VirtualWallName; }
			set
			{
				// Only characters invalid in file names are refused here; an empty name is stored
				// and then rejected by Execute.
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
				// IsIPAddress must accept the value, and it must not be the loopback address
				// 127.0.0.1.
				if (!NorreTraUtils.IsIPAddress(value) || (value == "127.0.0.1"))
				{
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidIP;
				}
				else
					virtualWallDeviceInfo.IPAddress = value;
			}
		}

		[NorreTraParameter("/P:", typeof(Point<int>), UseDelimiter = false)]
		public Point<int> DisplayPosition
		{
			set
			{
				// A new Rectangle receives only the left and top position from the point; its
				// other fields stay as the constructor sets them.
				virtualWallDeviceInfo.DisplayPosition = new Rectangle();
				virtualWallDeviceInfo.DisplayPosition.Left = value.X;
				virtualWallDeviceInfo.DisplayPosition.Top = value.Y;
			}
		}

		[NorreTraParameter("/OL:", typeof(string), UseDelimiter = false)]
		public string OutputLayout
		{
			set
			{
				try
				{
					if (string.IsNullOrEmpty(value))
						throw new Exception();
					// Splits on x or X. "2x2" gives width 2 and height 2, a product of 4, which is
					// accepted. "3x2" gives 6 and "0x1" gives 0, and both are refused, since only
					// products from 1 to 4 pass.
					string[] layout = value.Split(new char[] { 'x', 'X' });
					if (layout.Length != 2)
						throw new Exception();
					uint layoutWidth = 0;
					uint layoutHeigh = 0;
					if (!uint.TryParse(layout[0], out layoutWidth))
						throw new Exception();
					if (!uint.TryParse(layout[1], out layoutHeigh))
						throw new InvalidParameterException();
					if ((layoutWidth * layoutHeigh < 1) || ((layoutWidth * layoutHeigh > 4)))
						throw new Exception();

					virtualWallDeviceInfo.OutputLayoutWidth = layoutWidth;
					virtualWallDeviceInfo.OutputLayoutHeight = layoutHeigh;
				}
				catch
				{
					// Every failure inside the try ends here, whatever exception was thrown. It
					// records InvalidParameter if no earlier error exists, and nothing is stored.
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = NorreTraResult.InvalidParameter.ToString();
				}								
			}
		}

		[NorreTraParameter("secondary", typeof(string), UseDelimiter = false)]
		public string Secondary
		{
			set
			{
				// Present with no value marks this unit as secondary; a value throws
				// InvalidParameterException.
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

				// Besides the name and IP, at least one of the position or the output layout must
				// have been set.
				if (string.IsNullOrEmpty(virtualWallDeviceInfo.VirtualWallName) || string.IsNullOrEmpty(virtualWallDeviceInfo.IPAddress)
					|| ((null == virtualWallDeviceInfo.DisplayPosition) && (null == virtualWallDeviceInfo.OutputLayoutWidth) && (null == virtualWallDeviceInfo.OutputLayoutHeight)))
					return Messages.ReturnCodes.InvalidParameter;

				if (parametersParsingResult != NorreTraResult.Success.ToString())
					return parametersParsingResult;

				if (!executeAsSecondary)
				{
					string res = Messages.ReturnCodes.InternalError;
					string strError;

					NorreTraCommandDispatcher.Instance.IsInPrimaryMode = true;
					NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = virtualWallDeviceInfo.VirtualWallName;
					// The finally resets both dispatcher fields whether or not DispatchToDevices
					// throws.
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

				// Secondary path: the dispatcher stores the device settings locally.
				NorreTraResult result = NorreTraCommandDispatcher.Instance.SetVirtualWallDevice(virtualWallDeviceInfo);
				return result.ToString();
			}
			catch (IOException)
			{
				// An IOException from any step becomes InternalError.
				return Messages.ReturnCodes.InternalError;
			}
		}
	}
}
