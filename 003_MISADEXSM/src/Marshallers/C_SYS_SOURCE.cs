/*
 * Five unmanaged pointers for one source record, kept in a fixed layout order.
 */
namespace MISADEX.SM.Marshallers
{
	public struct C_SYS_SOURCE
	{
		public System.IntPtr input_steps;
		public System.IntPtr FR_1V1m_bandlim;
		public System.IntPtr ball;
		public System.IntPtr MIV_curve;
		public System.IntPtr impedance_curve;
	}
}
