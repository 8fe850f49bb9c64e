/*
 * Asks the remote side to start the scheduler once the command is started. It returns the remote
 * result as text, or an internal-error code when the call raises an IOException, and IsValid
 * accepts any parameters.
 */
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class StartScheduler : BaseCommand
    {
        #region Constructor
        public StartScheduler(string parameters) : base(parameters)
        {
        }
        #endregion        

        #region Overrides
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return TerminalCommands.Common.Messages.ReturnCodes.NotStarted;
            }
            try
            {
                // Only IOException is mapped to InternalError. Any other exception from the remote
                // call propagates to the caller.
                NorreTraResult res = NorreTraRemote.StartScheduler();
                return res.ToString();
            }
            catch (System.IO.IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }

        }
        #endregion        
    }
}
