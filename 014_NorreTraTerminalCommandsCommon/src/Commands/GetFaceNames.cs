/*
 * Command with no parameters that returns the font face names from NorreTraRemote.GetFontList,
 * sorted and one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class GetFaceNames : BaseCommand
	{
		public GetFaceNames(string parameters)
		: base(parameters) 
		{ }

		public override bool IsValid { get { return true; } }

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			List<string> fontNameList = new List<string>();
			NorreTraRemote.GetFontList(out fontNameList);

            // An empty font list is reported as InternalError.
            if (fontNameList.Count() <= 0)
            {
                return Messages.ReturnCodes.InternalError;
            }
                
			// Sorting uses the default string comparer. For example, Verdana and Arial come out as
			// Arial then Verdana, joined as Arial CRLF Verdana.
			fontNameList.Sort();
			string retVal = string.Empty;
			foreach (string s in fontNameList)
			{
				if (string.IsNullOrEmpty(retVal))
				{
					retVal = string.Format("{0}", s);	
				}
				else
				{
                    // Trim strips surrounding whitespace from the text built so far before the
                    // next name is appended.
                    retVal = string.Format("{0}\r\n{1}", retVal.Trim(), s);
				}
			}
		    return retVal.TrimEnd();
		}
	}
}
