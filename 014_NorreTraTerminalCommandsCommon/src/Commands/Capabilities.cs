/*
 * Implements a terminal command that reports capabilities, either as the full list or as a yes/no
 * answer for one tag. Execute first requires a valid display check and a locally logged-on user.
 * It then generates the caps list through the NorreTraCapsListGenerator singleton if that has not
 * been done yet. Finally it reads the platform-specific capabilities file line by line and builds
 * the reply from it.
 */
using NorreTra.Common;
using System;
using System.Collections.Generic;
using TC = NorreTra.TerminalCommands.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Capabilities : BaseCommand
    {
        public Capabilities(string parameters) :
            base(parameters)
        {
        }

        /// <summary>
        /// Position 0 of the parameters with no validation; a null or empty tag means the whole
        /// list is returned.
        /// </summary>
        [NorreTraParameter(0, typeof(string), ValidationType = TC.DataValidation.None)]
        public String CapsTag
        {
            get; set;
        }

        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            string result;
            string[] capsData = null;
            string capabilitiesDataFileLocation;
            Boolean isUserLoggernOn = false;

            // Both the display check and the logged-on check must pass before the caps list is
            // touched; each failure returns a return code instead of capability data.
            NorreTraResult ret = NorreTraUtils.isValidDisplayAvailable(Environment.OSVersion.Platform, out isUserLoggernOn);

            if (ret != NorreTraResult.SUCCESS)
            {
                return Messages.ReturnCodes.InternalError;
            }

            if (!isUserLoggernOn)
            {
                return Messages.ReturnCodes.NoUserLocallyLogged;
            }

            // Generation is attempted only while the generator reports no list yet; a failed
            // attempt returns InternalError with a text suffix.
            if (NorreTraCapsListGenerator.IsCapsListGenerated == false)
            {
                NorreTraCapsListGenerator generator = NorreTraCapsListGenerator.Instance;
                Boolean generated = generator.GenerateCapsList(false, false);

                if (generated == false)
                {
                    result = Messages.ReturnCodes.InternalError + " : Unable to generate caps list.";
                    return result;
                }
            }

            capabilitiesDataFileLocation = NorreTraUtils.GetCapabilitiesDataFileLocation(Environment.OSVersion.Platform);

            if (System.IO.File.Exists(capabilitiesDataFileLocation))
            {
                capsData = System.IO.File.ReadAllLines(capabilitiesDataFileLocation);
                result = string.Empty;

                //if no tag is present, display all list here
                if (string.IsNullOrEmpty(CapsTag))
                {
                    // Each file line is appended followed by CRLF.
                    foreach (string str in capsData)
                    {
                        result += str + "\r\n";
                    }

                    //remove the last \r\n
                    if (result.Length >= 2)
                    {
                        // For lines "A" and "B" the text is "A\r\nB\r\n", trimmed here to
                        // "A\r\nB"; an empty file leaves an empty string and skips the trim.
                        result = result.Remove(result.Length - 2, 2);
                    }
                }
                else
                {
                    result = "NotSupported";

                    foreach (String str in capsData)
                    {                        
                        // A tag matches only a whole line, ignoring case: "abc" matches "ABC" but
                        // not "ABC " or "xABC".
                        if (CapsTag.Equals(str,StringComparison.OrdinalIgnoreCase))
                        {
                            result = "Supported";
                            break;
                        }
                    }

                }
            }
            else
            {
                // A missing file yields this plain message rather than a return code.
                result = "Capabilities file is not found";
            }

            return result;
        }
    }
}
