/*
 * A terminal command that resumes the automatic transition start, with an optional /Restart flag
 * passed on to NorreTraRemote. It is refused if the service is not started or on OPX.
 */
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class ResumeAutoTransitionStart : BaseCommand
    {
        public ResumeAutoTransitionStart(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter("/Restart", typeof(Flag), UseDelimiter=false)]
        public bool Restart { get; set; }

        public override bool IsValid
        {
            get
            {
                // The only parameter is an optional flag, so every parameter set is valid.
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }
            if (NorreTraCapsListGenerator.IsOPX())
            {
                return Messages.ReturnCodes.InvalidCommand;
            }

            // Restart stays false unless the /Restart flag was given.
            NorreTraResult result = NorreTraRemote.ResumeAutoTransitionStart(Restart);
            return result.ToString();
        }
    }
}
