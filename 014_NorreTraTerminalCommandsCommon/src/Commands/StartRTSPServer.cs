/*
 * Terminal command that starts an RTSP server by name on Windows, outside OPX, and returns the
 * remote result as text. The name setter records NotFound instead of throwing, and Execute checks
 * that record after the started, platform and name checks.
 */
using System;
using System.IO;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class StartRTSPServer : BaseCommand
    {
        private string rtspServerName;
        private string parametersParsingResult = NorreTraResult.Ok.ToString();

        public StartRTSPServer(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string RTSPServerName
        {
            set
            {
                // A name containing characters not allowed in file names is left unset, and
                // NotFound is recorded only if no earlier error exists.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.Ok.ToString())
                    {
                        parametersParsingResult = ReturnCodes.NotFound;
                    }                    
                }
                else
                {
                    rtspServerName = value;
                }
            }
        }

        public override bool IsValid
        {
            get { return true; }
        }

        public override string Execute(string parameters)
        {

            if (!IsStarted) return ReturnCodes.NotStarted;

            try
            {
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT) return ReturnCodes.NotSupported;

                // The empty-name test runs before the recorded parse result, so a rejected name,
                // which leaves the field null, comes back as InvalidParameter.
                if (String.IsNullOrEmpty(rtspServerName)) return ReturnCodes.InvalidParameter;
                if (parametersParsingResult != NorreTraResult.Ok.ToString()) return parametersParsingResult;

                var result = NorreTraRemote.StartRTSPServer(rtspServerName);
                return result.ToString();
            }
            catch (IOException)
            {
                // An IOException anywhere in the try block becomes InternalError.
                return ReturnCodes.InternalError;
            }
        
        }


    }
}
