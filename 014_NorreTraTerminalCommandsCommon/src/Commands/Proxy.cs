/*
 * Reports the proxy settings held by the ProxyInfo singleton. OPX units answer NotSupported, and
 * InternalError is returned when no ProxyInfo instance exists.
 */
using System.Diagnostics;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.CommandOutput;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class Proxy : BaseCommand
	{
		public Proxy(string parameters) : base(parameters) {}

		public override bool IsValid
		{
			get
			{
				return true;
			}
		}

		public override string Execute(string parameters)
		{
			if (NorreTraCapsListGenerator.IsOPX())
			{
				this.Log().Debug("CMD " + GetType() + " is not supported");
				return Messages.ReturnCodes.NotSupported;
			}
			string serr = Messages.ReturnCodes.InternalError;

			if (null != ProxyInfo.Instance)
				return ProxyInfo.Instance.ToResult();

			return serr;
		}
	}
}
