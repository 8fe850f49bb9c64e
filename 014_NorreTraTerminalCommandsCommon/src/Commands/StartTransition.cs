/*
 * Starts one named transition in a layout or, with /ALL, every transition in that layout through
 * NorreTraRemote. It refuses to run before start-up or when IsOPX is true, and the remote result's
 * name is returned as text.
 */
using NorreTra.TerminalCommands.Common.Commands;
using NorreTra.TerminalCommands.Common.Utilities;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class StartTransition : BaseCommand
    {
        public StartTransition(string parameters) : base(parameters) { }

        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string TransitionName { get; set; }

        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter = false)]
        public bool StartAll { get; set; }

        public override bool IsValid
        {
            get
            {
                // The XOR requires exactly one of /ALL and a transition name: giving both, or
                // neither, fails even when the layout is set.
                if (!string.IsNullOrWhiteSpace(LayoutName)
                    && StartAll ^ !string.IsNullOrWhiteSpace(TransitionName))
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

            // With /ALL, TransitionName is absent because of the IsValid check, so only the layout
            // is passed.
            if (StartAll)
            {
                result = NorreTraRemote.StartTransitions(LayoutName);
            }
            else
                result = NorreTraRemote.StartTransition(LayoutName, TransitionName);

            return result.ToString();
        }
    }
}
