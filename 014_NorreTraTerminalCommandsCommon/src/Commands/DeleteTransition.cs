/*
 * A terminal command that deletes one named transition from a layout, or clears all of them with
 * /ALL. IsValid accepts exactly one of the two choices, and Execute refuses the command on OPX
 * before it calls NorreTraRemote.
 */
using System;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class DeleteTransition : BaseCommand
    {
        public DeleteTransition(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof (string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }
        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string TransitionName { get; set; }
        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter=false)]
        public bool DeleteAllTransitions { get; set; }

        public override bool IsValid
        {
            get
            {
                // The XOR needs exactly one of a transition name or /ALL. Giving both, or neither,
                // fails even with a valid layout name.
                if (!String.IsNullOrWhiteSpace(LayoutName) && 
                    (!String.IsNullOrWhiteSpace(TransitionName) ^ DeleteAllTransitions))
                {
                    return true;
                }
                return false;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }
            // On OPX the command is refused outright, whatever parameters it has.
            if (NorreTraCapsListGenerator.IsOPX())
            {
                return Messages.ReturnCodes.InvalidCommand;
            }
            // Both branches overwrite this starting value, so InvalidParameter is never returned
            // from here.
            NorreTraResult result = NorreTraResult.InvalidParameter;
            if (DeleteAllTransitions)
            {
                result = NorreTraRemote.ClearTransitions(LayoutName);
            }
            else
            {
                result = NorreTraRemote.DeleteTransition(LayoutName, TransitionName);
            }
            return result.ToString();
        }
    }
}
