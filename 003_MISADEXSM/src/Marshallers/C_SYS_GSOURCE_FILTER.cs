/*
 * Wraps one unmanaged pointer, FR, for passing to native code.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct C_SYS_GSOURCE_FILTER
	{
		public System.IntPtr FR;
	}
}
