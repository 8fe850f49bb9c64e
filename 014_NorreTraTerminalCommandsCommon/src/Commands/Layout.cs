/*
 * Answers three kinds of layout query through NorreTraRemote. With no name and no /all, it returns
 * the strings from Layout(), each quoted. With /all, it prints every layout in detail. With a
 * name, it prints that one layout and lists its windows only under /w. IsValid limits the flag
 * combinations, Execute picks the branch, and an IOException anywhere becomes InternalError.
 */
namespace NorreTra.TerminalCommands.Common.Commands
{
    using Common;
    using NorreTra.Common;
    using NorreTra.TerminalCommands.Common.Utilities;
    using NorreTra.TerminalCommands.Common.CommandOutput;
    using System;
    using System.IO;
    using System.Text;


    // <summary>
    // Command object to retrieve a text string when the command
    // is invoked by the Provider "Source" object.
    // </summary>
    public class Layout : BaseCommand
    {
        public Layout(string parameters)
          : base(parameters)
        {

        }
        #region Properties

        [NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string LayoutName
        {
            get;
            set;
        }


        [NorreTraParameter("/w", typeof(Flag), UseDelimiter = false)]
        public bool ShowAllWindows
        {
            get;
            set;
        }

        [NorreTraParameter("/all", typeof(Flag), UseDelimiter = false)]
        public bool ShowAllLayouts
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
                // /all must stand alone, so adding /w or a name makes the command invalid.
                if (ShowAllLayouts)
                {
                    return !ShowAllWindows && String.IsNullOrEmpty(LayoutName);
                }
                else
                {
                    // Without /all, /w needs a layout name. A name without /w, or neither, is
                    // valid.
                    return !ShowAllWindows || !String.IsNullOrEmpty(LayoutName);
                }

            }
        }

        public override string Execute(string parameters)
        {
            try
            {
                if (!IsStarted) return Messages.ReturnCodes.NotStarted;

                // Issue the Layout(), Layouts() or Layout(string) API
                if (String.IsNullOrEmpty(LayoutName) && (!ShowAllLayouts))
                { // NorreTra Layout()
                    string[] base64EncodedSvgStringArray;

                    NorreTraResult result = NorreTraRemote.Layout(out base64EncodedSvgStringArray);
                    if (result == NorreTraResult.API_SUCCESS)
                    {
                        string retVal = String.Empty;
                        foreach (string item in base64EncodedSvgStringArray)
                        {
                            // Each string is quoted and followed by CRLF. Items a and b build
                            // quoted a, CRLF, quoted b, CRLF, and the removal below drops the
                            // final CRLF; an empty array leaves a zero-length string and replies
                            // NotFound.
                            retVal += "\"" + item + "\"" + "\r\n";
                        }
                        // Removes the CRLF after the last item; no item is reported as NotFound.
                        return (retVal.Length >= 2) ? retVal.Remove(retVal.Length - 2, 2) : Messages.ReturnCodes.NotFound;
                    }
                    else
                        return result.ToString();
                }
                else
                { // NorreTra Layout(string)
                    if (ShowAllLayouts)
                    {
                        System.Collections.Generic.List<LayoutInfo> allLayouts;
                        NorreTraResult result = NorreTraRemote.Layouts(out allLayouts);
                        if (result != NorreTraResult.API_SUCCESS)
                        {
                            return result.ToString();
                        }

                        // A null or empty list replies NotFound, which also ensures the trailing
                        // removal below has characters to remove.
                        if ((allLayouts == null) || (allLayouts.Count == 0))
                        {
                            return Messages.ReturnCodes.NotFound;
                        }

                        StringBuilder sb = new StringBuilder();

                        foreach (LayoutInfo layoutInfo in allLayouts)
                        { // show all layouts
                            sb.AddKeyValuePair(Messages.Labels.Layout, layoutInfo.Name);
                            // Every layout block is the name pair followed by ToResult(true), and
                            // each block ends in CRLF.
                            sb.Append("\r\n" + layoutInfo.ToResult(true) + "\r\n");
                        }
                        // Drops the final CRLF so the reply does not end in a blank line.
                        sb.Remove(sb.Length - 2, 2);

                        return sb.ToString();
                    }
                    else
                    { // show layout
                        LayoutInfo layoutInfo;
                        NorreTraResult result = NorreTraRemote.Layout(out layoutInfo, LayoutName);
                        if (result != NorreTraResult.API_SUCCESS)
                        {
                            return result.ToString();
                        }

                        // A successful call that still yields no layout replies NotFound.
                        if (layoutInfo == null)
                        {
                            return Messages.ReturnCodes.NotFound;
                        }

                        // The /w flag is passed on, so windows are listed only when it was given.
                        return layoutInfo.ToResult(ShowAllWindows);
                    }
                }
            }
            catch (IOException)
            {
                // Any IOException from these branches becomes InternalError, while other
                // exceptions propagate.
                return Messages.ReturnCodes.InternalError;
            }
        }

        #endregion
    }
}
