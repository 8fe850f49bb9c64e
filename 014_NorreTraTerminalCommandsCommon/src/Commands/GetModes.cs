/*
 * Lists the modes reported by NorreTraRemote.GetModes, one per line, or returns the result code's
 * name when the call fails.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using System;
    using System.Collections.Generic;

    public class GetModes : BaseCommand
    {
        public GetModes(string parameters)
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

        public override string Execute(string parameters)
        {
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            // Return the modes
            List<string> modeList;
            NorreTraResult result = NorreTraRemote.GetModes(out modeList);

            if (result != NorreTraResult.API_SUCCESS)
            {
                return result.ToString();
            }

            string modes = String.Empty;

            foreach (string mode in modeList)
            {
                // Starts the list while nothing has been collected yet. An empty first entry
                // leaves the text empty, so the next entry starts it instead.
                if (String.IsNullOrEmpty(modes))
                {
                    modes = String.Format("{0}", mode);
                }
                else
                {
                    // Appends with CRLF after trimming the text so far. For ["A","B"] the reply is
                    // "A\r\nB", and an empty list replies with an empty string.
                    modes = String.Format("{0}\r\n{1}", modes.Trim(), mode);
                }
            }

            return modes.TrimEnd();
        }

        #endregion
    }
}
