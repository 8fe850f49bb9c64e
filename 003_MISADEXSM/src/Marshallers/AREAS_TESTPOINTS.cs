/*
 * Wraps one unmanaged pointer, points, for passing to native code.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct AREAS_TESTPOINTS
	{
		public System.IntPtr points;
	};
}
