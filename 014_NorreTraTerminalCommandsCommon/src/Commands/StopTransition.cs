/*
 * Stops one named transition in a layout or, with /ALL, every transition in that layout through
 * NorreTraRemote. It uses the same guards and the same either-a-name-or-/ALL rule as the start
 * command, and returns the remote result's name.
 */
using NorreTra.TerminalCommands.Common.Commands;
using NorreTra.TerminalCommands.Common.Utilities;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class StopTransition : BaseCommand
    {
        public StopTransition(string parameters) : base(parameters) { }

        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string TransitionName { get; set; }

        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter = false)]
        public bool StopAll { get; set; }

        public override bool IsValid
        {
            get
            {
                // Exactly one of /ALL and a transition name must be given; for example, "Layout1
                // T1 /ALL" is rejected.
                if (!string.IsNullOrWhiteSpace(LayoutName)
                    && StopAll ^ !string.IsNullOrWhiteSpace(TransitionName))
                    return true;

                return false;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            if (NorreTraCapsListGenerator.IsOPX())
                return Messages.ReturnCodes.InvalidCommand;

            NorreTraResult result = NorreTraResult.Success;

            // The bulk stop takes only the layout; the single stop also needs the name that
            // IsValid guaranteed.
            if (StopAll)
            {
                result = NorreTraRemote.StopTransitions(LayoutName);
            }
            else
                result = NorreTraRemote.StopTransition(LayoutName, TransitionName);

            return result.ToString();
        }
    }
}
