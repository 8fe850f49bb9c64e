/*
 * Appends one key and value to a StringBuilder, formatted through the shared info label mask.
 */
using System.Text;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
	public static class CommandOutputUtil
	{
		public static void AddKeyValuePair(this StringBuilder result, string key, string value)
		{
			result.Append(string.Format(Messages.Labels.InfoMask, key, value));
		}
	}
}
