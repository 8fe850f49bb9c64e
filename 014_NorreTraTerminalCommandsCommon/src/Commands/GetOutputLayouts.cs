/*
 * Lists the output layout names from NorreTraRemote.GetOutputLayouts, one per line, or returns the
 * result code's name when the call fails.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using System;
    using System.Collections.Generic;

    public class GetOutputLayouts : BaseCommand
    {
        public GetOutputLayouts(string parameters)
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

            // Return the layout list
            List<string> layoutList;
            NorreTraResult result = NorreTraRemote.GetOutputLayouts(out layoutList);

            if (result != NorreTraResult.API_SUCCESS)
            {
                return result.ToString();
            }

            string layouts = String.Empty;

            foreach (string layout in layoutList)
            {
                // An empty accumulator marks the first line, so an empty entry at the start is
                // dropped and the following entry opens the list.
                if (String.IsNullOrEmpty(layouts))
                {
                    layouts = String.Format("{0}", layout);
                }
                else
                {
                    // Trims the accumulated text before each CRLF join. With no layouts the reply
                    // is an empty string.
                    layouts = String.Format("{0}\r\n{1}", layouts.Trim(), layout);
                }
            }

            return layouts.TrimEnd();
        }

        #endregion
    }
}
