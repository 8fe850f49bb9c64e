/*
 * An FR pointer followed by bandXX, which is stored inline as two UInt16 values.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
	public struct C_SYS_INPUT_FILTER
	{
		public System.IntPtr FR;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public System.UInt16[] bandXX;
	}
}
