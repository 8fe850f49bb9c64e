/*
 * Serves help text from a file whose location depends on the OS platform. The file is split into
 * records at each "***" marker, and the first line of a record is its topic. With no argument the
 * reply lists every topic, sorted. With a command name it returns the matching record, converting
 * Unix line endings to CRLF.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using NorreTra.TerminalCommands.Common.Utilities;

    // <summary>
    // Command object to retrieve a text string when the command
    // is invoked by the Provider "Source" object.
    // </summary>
    public class Help : BaseCommand
    {
        public Help(string parameters)
            : base(parameters)
        {
        }
        #region Properties

        [NorreTraParameter(0, typeof(string))]
        public string Command 
        {
            get;
            set;
        }

        #endregion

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
            string helpText;

            string filePath = NorreTraUtils.GetHelpFileLocation(Environment.OSVersion.Platform);

            if (File.Exists(filePath))
            {
                // Retrieve help file
                helpText = File.ReadAllText(filePath);
                return BuildHelpTopic(helpText);
            }
            else
            {
                // A missing file replies with a message naming the path, not with a return code.
                return "help file ("+ filePath + ") not found";
            }
        }

        #endregion

        private string BuildHelpTopic(string helpText)
        {
            string retVal = String.Empty;
            // Empty pieces, such as the one before a leading "***", are dropped.
            var records = Regex.Split(helpText, @"\*\*\*").Where(s => s != String.Empty);
            if (String.IsNullOrEmpty(Command))
            {
                List<string> topics = new List<string>();
                foreach (string rec in records)
                {
                    // Each record must contain a line break, since IndexOf otherwise returns -1
                    // and Substring throws. On a CRLF file the topic keeps its trailing carriage
                    // return here.
                    string topic = rec.Substring(0, rec.IndexOf("\n"));
                    topics.Add(topic);
                }

                topics.Sort();
                retVal = String.Join(("\r\n"), topics) ;
                   
            }
            else
            {
                // InvalidCommand stays the reply when no topic matches.
                retVal = Messages.ReturnCodes.InvalidCommand;
                foreach (string rec in records)
                {
                    // get current record topic
                    string topic = rec.Substring(0, rec.IndexOf(Environment.NewLine));
                    // Environment.NewLine is "\n" on Unix and "\r\n" on Windows, and stripping
                    // both characters leaves the bare topic either way.
                    topic = topic.Replace("\r", string.Empty);
                    topic = topic.Replace("\n", string.Empty);

                    //compare with command wanting help
                    if (Command.Equals(topic, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Environment.OSVersion.Platform.ToString() == "Unix")
                        {
                            // Replace new line '\n' with carriage return and new line 
                            retVal = rec.Replace("\n", "\r\n");
                        }
                        else
                        {
                            // on windows use existing carriage return and new line
                            retVal = rec;
                        }
                        // Only the first matching record is returned.
                        break;
                    }
                }
            }

            // Catches an empty result, such as a file that holds no records, which the topic
            // listing would otherwise return as an empty string.
            if (String.IsNullOrEmpty(retVal))
                retVal = Messages.ReturnCodes.InternalError;

            return retVal;
        }

    }
}
