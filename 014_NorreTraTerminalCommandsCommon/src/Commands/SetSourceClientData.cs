/*
 * Handles the terminal command that stores a named client value on a source. Four positional
 * string parameters fill the properties. IsValid needs a non-empty source name, client ID and
 * name. Execute passes all four to the remote and returns its result code as text.
 */
using NorreTra.Common;
using System;

namespace NorreTra.TerminalCommands.Common.Commands
{
	/// <summary>
	/// Represents the setsourceclientdata-command of the terminal-interface. Look at norretra-manual for
	/// more informations.
	/// </summary>
	public class SetSourceClientData : BaseCommand
	{
        #region member

		#endregion
		#region c'tors

		public SetSourceClientData(string parameters)
			: base(parameters)
		{
		}

		#endregion
		#region properties

		[NorreTraParameter(0, typeof(string))]
		public string SourceName { get; set; }

		[NorreTraParameter(1, typeof(string))]
		public string ClientID { get; set; }

		[NorreTraParameter(2, typeof(string))]
		public string Name { get; set; }

		[NorreTraParameter(3, typeof(string))]
		public string Value { get; set; }


		#endregion
		#region BaseCommand overrides

		public override bool IsValid
		{
			get
			{
				// Value only has to be non-null, so an empty string passes and is sent unchanged.
				if ( ( String.IsNullOrEmpty(SourceName) ) ||
					 ( String.IsNullOrEmpty(ClientID) ) ||
					 ( String.IsNullOrEmpty(Name) ) ||
					 ( Value == null ) )
					return false;
				
				return true;
			}
		}

		public override string Execute(string parameters)
		{
			// When not started, the remote is never called.
			if ( !IsStarted )
				return Messages.ReturnCodes.NotStarted;

			NorreTraResult netRet = NorreTraRemote.SetSourceClientData(SourceName, ClientID, Name, Value);

			return  netRet.ToString();
		}

		#endregion

	}
}
