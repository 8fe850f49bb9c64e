using System;

namespace SV2.Types
{
	/// <summary>
	/// A time to set the device clock to, in UTC.
	/// </summary>
	public class SystemTime
	{
		public DateTime DateTime { get; set; }
	}
}
