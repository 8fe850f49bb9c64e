namespace NorreTra.TerminalCommands.Common.Commands
{
    using NorreTra.Common;

    /// <summary>
    /// Hides the date/time display of the named layout and replies with the name of the
    /// NorreTraResult.
    /// </summary>
    public class HideLayoutDateTime : BaseCommand
    {
        /// <summary>
        /// Initialize instance of <see cref="HideLayoutDateTime"/> class.
        /// </summary> 
        public HideLayoutDateTime(string parameters) :
            base(parameters)
        {
        }

        /// <summary>
        /// Gets or sets the name of the layout.
        /// </summary>
        /// <value>The name of the layout.</value>
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName
        {
            get;
            set;
        }
        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public override bool IsValid
        {
            // A null or empty layout name makes the command invalid.
            get { return !string.IsNullOrEmpty(LayoutName); }
        }

        /// <summary>
        /// Executes this command.
        /// </summary>
        /// <param name="parameters">Command parameters to execute.</param>
        /// <returns>The result code of the operation.</returns>
        public override string Execute(string parameters)
        {
            // Nothing is sent to the appliance unless it is started; the reply is then NotStarted.
            if (false == IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            NorreTraResult result = NorreTraRemote.HideLayoutDateTime(LayoutName);
            return result.ToString();                      
        }
    }
}
