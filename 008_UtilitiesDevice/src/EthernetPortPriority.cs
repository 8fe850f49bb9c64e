namespace Utilities.Device
{
	/// <summary>
	/// Ethernet port priority.
	/// </summary>
	public enum EthernetPortPriority
	{
		/// <summary>
		/// Values are fixed explicitly, so existing numbers must not be reordered or reused.
		/// </summary>
		First = 0,
		Second = 1,
		FirstThenSecond = 2,
		SecondThenFirst = 3
	}
}
