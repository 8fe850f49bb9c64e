using System;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
	/// <summary>
	/// Backward compatibility command.
	/// <para>Command removes schedule item for selected layout or all schedule items if /a parameter is used</para>
	/// </summary>
	/// <remarks>Parameters are parsed manualy.</remarks>
	public class DeleteScheduleItem : BaseCommand
	{
		string[] parametersArray;
		uint scItemIndex;
		string layoutName;
		WindowReference windowReference;

		/// <summary>
		/// Backward compatibility command.
		/// <para>Command removes schedule item for selected layout or all schedule items if /a parameter is used</para>
		/// </summary>
		/// <param name="parameters">Parameters are parsed manualy.</param>
		public DeleteScheduleItem(string parameters) : base(string.Empty) 
		{
			// The base class receives an empty string, so no attribute parsing happens and all
			// parameters are split here.
			parametersArray = SplitParameters(parameters);
		}

		public override bool IsValid
		{
			get { return true; }
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			// The accepted forms are [index|/a], [layout, index|/a] and [layout, window,
			// index|/a].
			if (parametersArray.Length == 0 || parametersArray.Length > 3)
				return Messages.ReturnCodes.InvalidParameter;

			// With one parameter, both the layout and the window stay null.
			if (parametersArray.Length == 3)
			{
				layoutName = parametersArray[0];
				windowReference = new WindowReference(parametersArray[1]);
			}
			else if (parametersArray.Length == 2)
			{
				layoutName = parametersArray[0];
			}

			// The last parameter is always either the /a flag, which selects every item, or an
			// item index.
			string delParam = parametersArray[parametersArray.Length - 1];
			bool delAll = false;
			if (delParam.Equals("/a", StringComparison.InvariantCultureIgnoreCase))
				delAll = true;
			else if (!uint.TryParse(delParam, out scItemIndex))
				return Messages.ReturnCodes.InvalidParameter;

			NorreTraResult result;
			if (delAll)
			{
				result = NorreTraRemote.ClearScheduleItems(layoutName, windowReference);
			}
			else
			{
				result = NorreTraRemote.DeleteScheduleItem(layoutName, windowReference, scItemIndex);
			}
			return result.ToString();
		}
	}
}
