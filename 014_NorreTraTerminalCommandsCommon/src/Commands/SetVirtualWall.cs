/*
 * Creates or updates a virtual wall on an OPX unit: its name, output mode and bezel sizes. The
 * setters store accepted values in one VirtualWallInfo and record only the first rejected value in
 * parametersParsingResult. Execute checks the platform, that no session is started and that the
 * required fields are present, then returns any stored error. A primary unit forwards the whole
 * command string to the wall's devices through the shared dispatcher. A unit given the secondary
 * flag applies the VirtualWallInfo through the dispatcher itself.
 */
using System;
using System.Text.RegularExpressions;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.OPXMaster;
using System.IO;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class SetVirtualWall : BaseCommand
	{
		private bool executeAsSecondary;

		private VirtualWallInfo virtualWallInfo = new VirtualWallInfo();
		private string parametersParsingResult = NorreTraResult.Success.ToString();

		public SetVirtualWall(string parameters) : base(parameters) { }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false)]
		public string VirtualWallName
		{
			set
			{
				// Same name rules as the other wall commands: not empty, valid as a file name, and
				// not Database, DatabaseQA or DatabaseVirtualWalls in any letter case.
				if (string.IsNullOrEmpty(value) || (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
					|| string.Equals(value, "Database", System.StringComparison.CurrentCultureIgnoreCase)
					|| string.Equals(value, "DatabaseQA", System.StringComparison.CurrentCultureIgnoreCase)
					|| string.Equals(value, "DatabaseVirtualWalls", System.StringComparison.CurrentCultureIgnoreCase))
				{
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidName;
				}
				else
					virtualWallInfo.Name = value;
			}
		}

		[NorreTraParameter("/M:", typeof(string), UseDelimiter = false)]
		public string Mode
		{
			set
			{
				// The mode has the form WIDTHxHEIGHT@RATE, with 3–4, 3–4 and 2–3 digits and x in
				// either case. "1920x1080@60" gives width 1920, height 1080 and rate 60.
				// "000x1080@60" matches the pattern, but its zero width sets UnsupportedMode.
				var reg = new Regex(@"^(\d{3,4})x(\d{3,4})@(\d{2,3})$", RegexOptions.IgnoreCase);
				Match match = reg.Match(value);
				if (!match.Success || Convert.ToInt32(match.Groups[1].ToString()) == 0 || Convert.ToInt32(match.Groups[2].ToString()) == 0 || Convert.ToInt32(match.Groups[3].ToString()) == 0)
				{
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = Messages.ReturnCodes.UnsupportedMode;
				}
				else
				{
					// The three values are stored only together, so this parameter yields either a
					// complete mode or none.
					virtualWallInfo.OutputWidth = Convert.ToInt32(match.Groups[1].ToString());
					virtualWallInfo.OutputHeight = Convert.ToInt32(match.Groups[2].ToString());
					virtualWallInfo.OutputRefreshRate = Convert.ToInt32(match.Groups[3].ToString());
				}
			}
		}

		/// <summary>
		/// Bezel values are stored as given, with no range check here.
		/// </summary>
		[NorreTraParameter("/HB:", typeof(int), UseDelimiter = false)]
		public int? HorizontalBezel
		{
			get { return virtualWallInfo.HorizontalBezel; }
			set { virtualWallInfo.HorizontalBezel = value; }
		}

		[NorreTraParameter("/VB:", typeof(int), UseDelimiter = false)]
		public int? VerticalBezel
		{
			get { return virtualWallInfo.VerticalBezel; }
			set { virtualWallInfo.VerticalBezel = value; }
		}

		/// <summary>
		/// Present with no value marks this unit as secondary; a value throws
		/// InvalidParameterException.
		/// </summary>
		[NorreTraParameter("secondary", typeof(string), UseDelimiter = false)]
		public string Secondary
		{
			set
			{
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

				// A valid request has a name plus either a complete mode or at least one bezel. A
				// name with only /HB: passes, while a name alone returns InvalidParameter.
				if (string.IsNullOrEmpty(virtualWallInfo.Name) || (((null == virtualWallInfo.OutputWidth) || (null == virtualWallInfo.OutputHeight)
					|| (null == virtualWallInfo.OutputRefreshRate)) && (null == virtualWallInfo.HorizontalBezel) && (null == virtualWallInfo.VerticalBezel)))
					return Messages.ReturnCodes.InvalidParameter;

				if (parametersParsingResult != NorreTraResult.Success.ToString())
					return parametersParsingResult;

				if (!executeAsSecondary)
				{
					string res = Messages.ReturnCodes.InternalError;
					string strError;
					// The dispatcher fields are set inside the try, so the finally resets them
					// even if setting them throws.
					try
					{
						NorreTraCommandDispatcher.Instance.IsInPrimaryMode = true;
						NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = virtualWallInfo.Name;
						NorreTraCommandDispatcher.Instance.DispatchToDevices(CommandString, out res, out strError);
					}
					finally
					{
						NorreTraCommandDispatcher.Instance.IsInPrimaryMode = false;
						NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = null;
					}
					return res;
				}

				// Secondary path: the dispatcher applies the wall settings locally.
				NorreTraResult result = NorreTraCommandDispatcher.Instance.SetVirtualWall(virtualWallInfo);
				return result.ToString();
			}
			catch (IOException)
			{
				return Messages.ReturnCodes.InternalError;
			}
		}
	}
}
