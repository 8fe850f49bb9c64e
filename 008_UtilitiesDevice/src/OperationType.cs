using System.Security.Principal;

namespace Utilities.Device
{
	/// <summary>
	/// Operation type.
	/// </summary>
	public enum OperationType
	{
		/// <summary>
		/// Kinds of configuration change; names are upper case and must stay so where matched by
		/// text.
		/// </summary>
		ADD,
		DELETE,
		BONDINGCHANGE
	}
}
