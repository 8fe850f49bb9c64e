namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.CommandOutput;

    // <summary>
    // Display information on all configured displays.
    // </summary>
    public class Output : BaseCommand
    {
        public Output(string parameters)
            : base(parameters)
        {
        }
        #region Terminal Commands

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Prints information for every configured display.
        /// </summary>
        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            // Issue the GetOutputInfo() API
            DesktopInfo metrics;
            // No output information answers the call's code. An empty display list is NotFound.
            var result = NorreTraRemote.GetOutputInfo(out metrics);
            if (metrics == null)
            {
                return result.ToString();
            }

            if (metrics.Displays.Count == 0)
            {
                return Messages.ReturnCodes.NotFound;
            }

            return metrics.ToResult();
        }

        #endregion
    }
}
