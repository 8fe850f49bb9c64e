/*
 * Declares private constant paths under /rw/etc for the network time daemon's init script, its
 * server name file and the local time file.
 */
using log4net;
using Utilities.Device;

namespace Utilities.Device
{
	/// <summary>
	/// Compactlogix network time API.
	/// </summary>
	public static class NetworkTime
	{
		#region Constants

		private const string NetworkTimeProtocolDaemonInitFilePath = "/rw/etc/S65ntp.sh";
		private const string NetworkTimeProtocolServerFilePath = "/rw/etc/ntpservername";
		private const string NetworkTimeProtocolLocalTimeFilePath = "/rw/etc/localtime";

		#endregion
	}
}
