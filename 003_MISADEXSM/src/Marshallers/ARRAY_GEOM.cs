/*
 * Two unmanaged pointers, whos and Y_Z_ang, laid out for native calls.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct ARRAY_GEOM
	{
		public IntPtr whos;
		public IntPtr Y_Z_ang;
	}
}
