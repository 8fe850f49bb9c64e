/*
 * Command that clears the database groups chosen by flags: /Layouts, /Encoders, /Sources, /Images,
 * /OutputLayout, or /All for every group. Execute runs each selected clear in a fixed order,
 * gathers the results, and reports the first failure or Ok.
 */
using System.Collections.Generic;

using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class ClearDatabase : BaseCommand
	{
		public ClearDatabase(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter("/Layouts", typeof(Flag), UseDelimiter = false)]
		public bool ClearLayouts { get; set; }

		[NorreTraParameter("/Encoders", typeof(Flag), UseDelimiter = false)]
		public bool ClearEncoders { get; set; }

		[NorreTraParameter("/Sources", typeof(Flag), UseDelimiter = false)]
		public bool ClearSources { get; set; }

		[NorreTraParameter("/Images", typeof(Flag), UseDelimiter = false)]
		public bool ClearImages { get; set; }

		[NorreTraParameter("/OutputLayout", typeof(Flag), UseDelimiter = false)]
		public bool ClearOutputLayout { get; set; }

		[NorreTraParameter("/All", typeof(Flag), UseDelimiter = false)]
		public bool ClearAll { get; set; }

		public override bool IsValid
		{
			get
			{
				// At least one flag must be set; with no flags the command is invalid.
				return ClearAll || ClearImages || ClearSources || ClearLayouts || ClearEncoders || ClearOutputLayout;
			}
		}
			
		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			// Results are collected rather than checked one by one, so a failed clear does not
			// stop the later ones from running.
			List<NorreTraResult> retValues = new List<NorreTraResult>();

			// Each group is cleared at most once, even when /All is combined with that group's own
			// flag.
			if(ClearLayouts || ClearAll)
				retValues.Add(NorreTraRemote.ClearDatabase_Layouts());

			if(ClearEncoders || ClearAll)
				retValues.Add(NorreTraRemote.ClearDatabase_Encoders());

			if(ClearSources || ClearAll)
				retValues.Add(NorreTraRemote.ClearDatabase_Sources());

			if(ClearImages || ClearAll)
				retValues.Add(NorreTraRemote.ClearDatabase_Images());
			
			if(ClearOutputLayout || ClearAll)
				retValues.Add(NorreTraRemote.ClearDatabase_OutputLayout());

			// The first non-OK result in clearing order decides the reply. For example, if sources
			// and images both fail, the sources error is returned.
			foreach(var ret in retValues)
			{
				if (ret != NorreTraResult.OK)
					return ret.ToString();
			}

			return Messages.ReturnCodes.Ok;
		}
	}
}
