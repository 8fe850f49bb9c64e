/*
 * Reports transitions of a layout as text in one of three modes: with /ALL, full info for every
 * transition; with no name, a list of quoted names; otherwise, the info of one named transition. A
 * failed remote call yields the result's name, and an empty list yields NotExist.
 */
using NorreTra.TerminalCommands.Common.Commands;
using NorreTra.TerminalCommands.Common.Utilities;
using NorreTra.TerminalCommands.Common.CommandOutput;
using NorreTra.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class Transition : BaseCommand
    {
        public Transition(string parameters) : base(parameters) { }

        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        [NorreTraParameter(1, typeof(string))]
        public string TransitionName { get; set; }

        [NorreTraParameter("/ALL", typeof(Flag), UseDelimiter = false)]
        public bool ShowAllInfo { get; set; }

        public override bool IsValid
        {
            get
            {
                // Only null is checked here, not whitespace. A name together with /ALL is
                // contradictory and is rejected.
                if (LayoutName == null)
                    return false;

                if (TransitionName != null && ShowAllInfo)
                    return false;

                return true;
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            if (NorreTraCapsListGenerator.IsOPX())
                return Messages.ReturnCodes.InvalidCommand;

            NorreTraResult result = NorreTraResult.Success;
            string resultStr = string.Empty;

            if (ShowAllInfo)
            {
                List<TransitionInfo> allInfo;
                result = NorreTraRemote.GetTransitionsInfo(LayoutName, out allInfo);

                if (result != NorreTraResult.Success)
                    resultStr = result.ToString();

                else if (allInfo == null || allInfo.Count == 0)
                    resultStr =  NorreTraResult.NotExist.ToString();

                else
                {
                    // Sorted by name so that the output order does not depend on the order the
                    // remote side returns.
                    allInfo = allInfo.OrderBy(t => t.TransitionName).ToList();

                    foreach(TransitionInfo info in allInfo)
                    {
                        // Each transition adds its name line, its ToResult text and a line break.
                        // For transitions A and B this gives "A\r\n<A info>\r\nB\r\n<B info>\r\n"
                        // before trimming.
                        resultStr += info.TransitionName + "\r\n" + info.ToResult() + "\r\n";
                    }

                    // Drops only the final "\r\n", so the entries stay separated by single line
                    // breaks. The list is known not to be empty here.
                    resultStr = resultStr.Substring(0,resultStr.Length-("\r\n".Length));
                }
            }
            else if(TransitionName == null)
            {
                List<string> names;
                result = NorreTraRemote.GetTransitionsNames(LayoutName, out names);

                if (result != NorreTraResult.Success)
                    resultStr = result.ToString();

                else if (names == null || names.Count == 0)
                    resultStr =  NorreTraResult.NotExist.ToString();

                else
                {
                    // Each name is wrapped in double quotes before sorting. Since every name gains
                    // the same leading quote, the sort order still follows the names themselves.
                    for (int i = 0; i < names.Count; i++)
                        names[i] = "\"" + names[i] + "\"";

                    names.Sort();
                    // The names are joined with "\r\n" and no trailing break, so a single name
                    // gives just "\"T1\"".
                    resultStr = string.Join("\r\n", names);
                }
            }
            else
            {
                TransitionInfo info;
                result = NorreTraRemote.GetTransitionInfo(LayoutName, TransitionName, out info);

                if (result != NorreTraResult.Success)
                    resultStr = result.ToString();

                else
                    resultStr = info.ToResult();
            }

            return resultStr;
        }
    }
}
