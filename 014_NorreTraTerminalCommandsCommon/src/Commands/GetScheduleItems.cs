/*
 * Lists the schedule items of a layout, optionally narrowed to one window, as one line per item
 * numbered from zero; it needs a started session.
 */
using NorreTra.Common;
using System.Collections.Generic;
using NorreTra.TerminalCommands.Common.CommandOutput;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class GetScheduleItems : BaseCommand
	{
		public GetScheduleItems(string parameters) : base(parameters) { }

		[NorreTraParameter(0, typeof(string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
		public string LayoutName { get; set; }

		[NorreTraParameter(1, typeof(WindowReference), UseDelimiter = false, ValidationType = DataValidation.None)]
		public WindowReference WindowReference { get; set; }

		public override bool IsValid
		{
			get { return true; }
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			List<BaseScheduleItem> result;
			NorreTraResult res = NorreTraRemote.GetScheduleItems(out result, LayoutName, WindowReference);

			// A failure code, or success with no list, is returned as the result's text.
			if (res != NorreTraResult.Success || result == null)
				return res.ToString();

			if (result.Count == 0)
				return Messages.ReturnCodes.NotFound;

			string finalRes = string.Empty;
			uint resCount = 0;
			foreach (BaseScheduleItem schItem in result)
			{
				finalRes += schItem.ToResult(resCount++) + "\r\n";
			}

			// Drops the trailing "\r\n". This cannot fail, because an empty list already returned
			// NotFound. Two items give "<item 0>\r\n<item 1>".
			finalRes = finalRes.Substring(0, finalRes.Length - 2);

			return finalRes.ToString();
		}
	}
}
