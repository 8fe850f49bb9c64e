using log4net;
using System.Xml.Serialization;
using System.Diagnostics;
using Utilities.Device;

namespace Utilities.Device
{
	/// <summary>
	/// Process start type.
	/// </summary>
	public enum ProcessStartType
	{
		/// <summary>
		/// Launch and Wait are the two ways a supervised process can be started.
		/// </summary>
		Launch,
		Wait
	}
}
