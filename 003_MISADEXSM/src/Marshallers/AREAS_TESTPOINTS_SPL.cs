/*
 * Three unmanaged pointers and a one-byte audienceAvoid field, marshalled in order.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct AREAS_TESTPOINTS_SPL
	{
		public System.IntPtr points;
		public System.IntPtr previousSpls;
		public System.IntPtr targetSpls;
		public byte audienceAvoid;
	};
}
