using System.Timers;
using Utilities.Device;

namespace Utilities.Device
{
	/// <summary>
	/// Watchdog listener handler.
	/// </summary>
	public delegate bool WatchdogListenerHandler ();
}
