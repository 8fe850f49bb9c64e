using System;

namespace Utilities.Device
{
	/// <summary>
	/// The privileges saved on the device for an authorized Active Directory account.
	/// </summary>
	[Serializable]
	public class ADUserPrivileges
	{
	}
}
