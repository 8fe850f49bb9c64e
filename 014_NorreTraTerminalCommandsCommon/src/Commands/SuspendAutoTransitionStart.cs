/*
 * Passes the presence of the /Stop flag to NorreTraRemote.SuspendAutoTransitionStart and returns
 * the result's name. The usual start-up and IsOPX guards apply.
 */
using NorreTra.TerminalCommands.Common.Commands;
using NorreTra.TerminalCommands.Common.Utilities;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SuspendAutoTransitionStart : BaseCommand
    {
        public SuspendAutoTransitionStart(string parameters)
            : base(parameters)
        { }

        [NorreTraParameter("/Stop", typeof(Flag), UseDelimiter = false)]
        public bool Stop { get; set; }

        public override bool IsValid
        {
            get
            {
                // No parameter is necessary, so no check is made
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            if (NorreTraCapsListGenerator.IsOPX())
                return Messages.ReturnCodes.InvalidCommand;

            // Stop is false unless the /Stop flag set it, so the bare command passes false.
            NorreTraResult result = NorreTraRemote.SuspendAutoTransitionStart(Stop);

            return result.ToString();
        }
    }
}
