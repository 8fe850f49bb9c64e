/*
 * Shows recordings in one of three ways, chosen by the parameters. With /ALL it shows the details
 * of every recording, each paired with its encoder. With no name it shows the recording names, one
 * per line. With a name it shows the details of that recording and its encoder. Details come from
 * RecordingInfo.ToResult using data fetched through NorreTraRemote. A failed encoder lookup is
 * reported as InternalError rather than as the remote code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.CommandOutput;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Recording : BaseCommand
    {
        private string recordingName;
        /// <summary>
        /// Unlike the other recording commands, the setter below overwrites this value on every
        /// rejected name instead of keeping the first error.
        /// </summary>
        string parametersParsingResult = NorreTraResult.NORRETRA_SUCCESS.ToString();

        public Recording(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string RecordingName
        {
            set
            {
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    parametersParsingResult = Messages.ReturnCodes.NotFound;
                }
                else
                {
                    this.recordingName = value;
                }                
            }
        }

        /// <summary>
        /// A Flag-typed switch; Execute rejects it when a recording name is also given.
        /// </summary>
        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter = false)]
        public bool ShowAllInfos { get; set; }

        public override bool IsValid => true;

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            try
            {
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                if (parametersParsingResult != NorreTraResult.NORRETRA_SUCCESS.ToString())
                {
                    return parametersParsingResult;
                }

                // recordingName stays null when no name was given. So null means "list", while a
                // name combined with /ALL is InvalidParameter.
                if (this.recordingName != null && ShowAllInfos)
                {
                    return Messages.ReturnCodes.InvalidParameter;
                }

                // An explicitly empty name gives NotFound rather than being treated as a request
                // to list names.
                if (this.recordingName == string.Empty)
                {
                    return Messages.ReturnCodes.NotFound;
                }

                ////// Print details of all recordings
                if (ShowAllInfos)
                {
                    List<RecordingInfo> recordingList = new List<RecordingInfo>();
                    // The out list replaces the empty one created above; if the call fails, the
                    // remote code is returned as text.
                    NorreTraResult result = NorreTraRemote.Recording(out recordingList);

                    if (result != NorreTraResult.NORRETRA_SUCCESS)
                    {
                        return result.ToString();
                    }

                    if (recordingList == null || recordingList.Count == 0)
                    {
                        return Messages.ReturnCodes.NotFound;
                    }                    

                    StringBuilder outputString = new StringBuilder();

                    foreach (var item in recordingList)
                    {
                        EncoderInfo encoderInfo;
                        // Each recording needs its encoder's settings for ToResult. A single
                        // failed lookup aborts the whole listing with InternalError and discards
                        // the text built so far.
                        result = NorreTraRemote.Encoder(item.EncoderName, out encoderInfo);
                        if (result != NorreTraResult.NORRETRA_SUCCESS)
                        {
                            return Messages.ReturnCodes.InternalError;
                        }
                        CommandOutputUtil.AddKeyValuePair(outputString, Messages.Labels.RecordingName, item.RecordingName);
                        // Each entry ends with CRLF. With two recordings the text is: name line,
                        // CRLF, details, CRLF, name line, CRLF, details, CRLF.
                        outputString.Append($"\r\n{item.ToResult(encoderInfo)}\r\n");
                    }
                    // Drops the final CRLF pair; the list is known to be non-empty here, so at
                    // least those two characters exist.
                    outputString.Remove(outputString.Length - 2, 2);

                    return outputString.ToString();
                }                

                ////// Print names of all recordings
                if (recordingName == null)
                {                    
                    NorreTraResult result = NorreTraRemote.Recording(out string[] recordingNamesList);
                    if (result == NorreTraResult.NORRETRA_SUCCESS)
                    {
                        // An empty name list is reported as NotFound instead of an empty string.
                        if (recordingNamesList.Length == 0)
                        {
                            return Messages.ReturnCodes.NotFound;
                        }

                        return string.Join("\r\n", recordingNamesList);
                    }
                    return result.ToString();
                }

                ////// Print details of one recording
                NorreTraResult apiResult = NorreTraRemote.Recording(this.recordingName, out RecordingInfo recordingInfo);
                if (apiResult != NorreTraResult.NORRETRA_SUCCESS)
                {
                    return apiResult.ToString();
                }
                // The same encoder lookup as in the /ALL branch, again mapping a failure to
                // InternalError.
                apiResult = NorreTraRemote.Encoder(recordingInfo.EncoderName, out EncoderInfo encoderDetails);
                if (apiResult != NorreTraResult.NORRETRA_SUCCESS)
                {
                    return Messages.ReturnCodes.InternalError;
                }
                return recordingInfo.ToResult(encoderDetails);
            }
            catch (IOException)
            {
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}
