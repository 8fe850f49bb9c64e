/*
 * Terminal command that stops a named RTSP server through NorreTraRemote.StopRTSPServer. It
 * applies the same checks as starting one: started state, Windows only, not OPX, and a usable
 * name.
 */
using System;
using System.IO;
using NorreTra.Common;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class StopRTSPServer : BaseCommand
    {
        private string rtspServerName;
        private string parametersParsingResult = NorreTraResult.Ok.ToString();

        public StopRTSPServer(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string RTSPServerName
        {
            set
            {
                // Names with characters not allowed in file names are not stored; NotFound is
                // recorded unless an error is already set.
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
                // Refused with NotSupported on OPX or on any platform other than Windows, before
                // the name is examined.
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT) return ReturnCodes.NotSupported;

                // A missing or rejected name yields InvalidParameter here, ahead of the recorded
                // parse result.
                if (String.IsNullOrEmpty(rtspServerName)) return ReturnCodes.InvalidParameter;
                if (parametersParsingResult != NorreTraResult.Ok.ToString()) return parametersParsingResult;

                var result = NorreTraRemote.StopRTSPServer(rtspServerName);
                return result.ToString();
            }
            catch (IOException)
            {
                // An IOException raised inside the try becomes InternalError instead of
                // propagating to the caller.
                return ReturnCodes.InternalError;
            }

        }


    }
}
