/*
 * Holds one unmanaged pointer, values, passed to native code unchanged.
 */
using System;

namespace MISADEX.SM.Marshallers
{
	public struct ALLOWED_SPLAY
	{
		public System.IntPtr values;
	};
}
