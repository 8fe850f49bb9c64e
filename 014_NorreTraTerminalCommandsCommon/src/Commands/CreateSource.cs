/*
 * Command that creates a source from a name and a SourceType. IsValid rejects an empty name or
 * SourceType.Unknown. Execute refuses desktop sources on platforms other than Win32NT before
 * calling NorreTraRemote.CreateSource.
 */
using System;

using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.SourceCommand, BaseCommand.ListenerEventAttribute.Event.Add)]
    public class CreateSource : BaseCommand
	{
		public CreateSource(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
		public string SourceName { get; set; }

		[NorreTraParameter(1, typeof(SourceType), UseDelimiter = false)]
		public SourceType Type { get; set; }

		public override bool IsValid
		{
			get
			{
				return (Type != SourceType.Unknown) && !string.IsNullOrEmpty(SourceName);
			}
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;
			// Desktop sources are created only when Environment.OSVersion reports Win32NT;
			// elsewhere NotSupported is returned and nothing is sent.
			if((Environment.OSVersion.Platform != PlatformID.Win32NT) && (Type == SourceType.Desktop))
			{
				return Messages.ReturnCodes.NotSupported;
			}
			NorreTraResult retVal = NorreTraRemote.CreateSource(SourceName, Type);
			return retVal.ToString();
		}
	}
}
