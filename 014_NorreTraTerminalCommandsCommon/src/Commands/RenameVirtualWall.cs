/*
 * Renames a virtual wall on an OPX unit. Both names are checked in their setters, which keep only
 * the first failure in parametersParsingResult. Execute checks the platform, that no session is
 * started, that both names are set, and then that stored failure. A primary unit forwards the
 * whole command to the wall's devices and tags the dispatcher with the old name while it does so.
 * A unit called with the secondary flag renames the wall through the dispatcher directly.
 */
using System.IO;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.OPXMaster;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class RenameVirtualWall : BaseCommand
	{
		private string oldName;
		private string newName;
		private bool executeAsSecondary;

		/// <summary>
		/// Keeps the first InvalidName set by either setter; it stays at the success string while
		/// both names are accepted.
		/// </summary>
		private string parametersParsingResult = NorreTraResult.Success.ToString();

		public RenameVirtualWall(string parameters) : base(parameters) { }

		[NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string OldName
		{
			get { return oldName; }
			set
			{
				// Rejects empty names, names with characters not allowed in file names, and the
				// reserved names Database, DatabaseQA and DatabaseVirtualWalls in any letter case,
				// so "databaseqa" is refused. A rejected name is not stored.
				if (string.IsNullOrEmpty(value) || (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
					|| string.Equals(value, "Database", System.StringComparison.CurrentCultureIgnoreCase)
					|| string.Equals(value, "DatabaseQA", System.StringComparison.CurrentCultureIgnoreCase)
					|| string.Equals(value, "DatabaseVirtualWalls", System.StringComparison.CurrentCultureIgnoreCase))
				{
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidName;
				}
				else
					oldName = value;
			}
		}

		[NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string NewName
		{
			get { return newName; }
			set
			{
				// Same rules as OldName; whichever name fails first sets InvalidName.
				if (string.IsNullOrEmpty(value) || (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
					|| string.Equals(value, "Database", System.StringComparison.CurrentCultureIgnoreCase)
					|| string.Equals(value, "DatabaseQA", System.StringComparison.CurrentCultureIgnoreCase)
					|| string.Equals(value, "DatabaseVirtualWalls", System.StringComparison.CurrentCultureIgnoreCase))
				{
					if (parametersParsingResult == NorreTraResult.Success.ToString())
						parametersParsingResult = Messages.ReturnCodes.InvalidName;
				}
				else
					newName = value;
			}
		}

		[NorreTraParameter("secondary", typeof(string), UseDelimiter = false)]
		public string Secondary
		{
			set
			{
				// Present with no value means this unit runs as secondary; a value throws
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

				if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
					return Messages.ReturnCodes.InvalidParameter;

				if (parametersParsingResult != NorreTraResult.Success.ToString())
					return parametersParsingResult;

				if (!executeAsSecondary)
				{
					string res = Messages.ReturnCodes.InternalError;
					string strError;

					NorreTraCommandDispatcher.Instance.IsInPrimaryMode = true;
					// The dispatcher is given the wall's name as it is before this rename.
					NorreTraCommandDispatcher.Instance.CurrentVirtualWallName = oldName;
					// The finally resets both dispatcher fields whether or not DispatchToDevices
					// throws, so later commands do not see this wall as current.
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

				// Secondary path: the rename is applied locally through the dispatcher.
				NorreTraResult result = NorreTraCommandDispatcher.Instance.RenameVirtualWall(oldName, newName);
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
