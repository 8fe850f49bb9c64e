/*
 * Renames a source through NorreTraRemote.RenameSource. Its listener attribute tags it with the
 * source-command type and the rename event.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.Utilities;

    // <summary>
    // Rename a source.
    // </summary>
    [BaseCommand.ListenerEventAttribute(BaseCommand.ListenerEventAttribute.EventType.SourceCommand, BaseCommand.ListenerEventAttribute.Event.Rename)]
    public class RenameSource : BaseCommand
    {
        public RenameSource(string parameters)
            : base(parameters)
        {
        }
        #region Properties

        /// <summary>
        /// Index 1 is the new name and index 0 the old one, whatever the declaration order. Both
        /// are validated as file names.
        /// </summary>
        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string NewName { get; set; }
        

        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string OldName { get; set; }

        #endregion

        #region DrapSetSourceCommand

        public override bool IsValid
        {
            get
            {
                // Valid only when both names are non-empty.
                return !string.IsNullOrEmpty(OldName) && !string.IsNullOrEmpty(NewName);
            }
        }

        public override string Execute(string parameters)
        {
            // An unstarted service replies NotStarted without calling the remote API.
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            // Issue the RenameSource() API
            NorreTraResult result = NorreTraRemote.RenameSource(OldName, NewName);
            // Returns the result enum's name whether or not the rename succeeded.
            return result.ToString(); 
        }

        #endregion
    }
}
