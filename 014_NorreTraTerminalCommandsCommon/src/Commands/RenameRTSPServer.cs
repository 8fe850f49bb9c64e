namespace NorreTra.TerminalCommands.Common.Commands
{
    using System.IO;
    using NorreTra.Common;

    /// <summary>
    /// Renames a server. The ValidFileName validation in the base parser already throws for invalid
    /// characters, so the setter checks here see only names that passed that check.
    /// </summary>
    public class RenameRTSPServer : BaseCommand
    {
        private string oldName;
        private string newName;
        private string parametersParsingResult = NorreTraResult.Success.ToString();

        public RenameRTSPServer(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string OldName 
        {
            set
            {
                if (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    // Unlike NewName, this overwrites any earlier result; OldName is set first
                    // only if property reflection order follows declaration order.
                    this.parametersParsingResult = Messages.ReturnCodes.NotFound;   //returned in Execute()
                }
                else
                {
                    this.oldName = value;
                }
            }
        }

        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string NewName 
        {
            set
            {
                if (value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (this.parametersParsingResult == NorreTraResult.Success.ToString())
                    {
                        this.parametersParsingResult = Messages.ReturnCodes.InvalidName;    //returned in Execute()
                    }
                }
                else
                {
                    this.newName = value;
                }
            }
        }

        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Executes the command (renaming an RTSP server named from "OldName" to "NewName"). 
        /// </summary>
        /// <param name="parameters">Command parameters as a result of SERVER RENAME command parsing. </param>
        /// <returns>Returns the NorreTra result or a return code specifying failure. </returns>       
        public override string Execute(string parameters)
        {
            if (this.IsStarted == false)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                // RTSP server commands are supported only on Windows NT platforms.
                if (NorreTra.Common.NorreTraCapsListGenerator.IsOPX() || (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT))
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                // All SERVER commands require valid options since none are defaulted.
                if ((string.IsNullOrEmpty(this.oldName)) || (string.IsNullOrEmpty(this.newName)))
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                if (this.parametersParsingResult != NorreTraResult.Success.ToString())
                {
                    return this.parametersParsingResult;
                }

                NorreTraResult result = this.NorreTraRemote.RenameRTSPServer(this.oldName, this.newName);
                return result.ToString();
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
