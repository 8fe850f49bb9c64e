using System;

namespace Utilities.Device
{
	/// <summary>
	/// An external tool failed; holds the command run and what it wrote to its error stream.
	/// </summary>
	public class ExternalProcessException : Exception
	{
		public ExternalProcessException(string message, string command, string standardError)
			: base(message + " (" + command + "): " + standardError)
		{
			Command = command;
			StandardError = standardError;
		}

		public string Command { get; private set; }

		public string StandardError { get; private set; }
	}
}
