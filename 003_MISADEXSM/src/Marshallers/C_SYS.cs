/*
 * Eleven unmanaged pointers for one system record. DIM reuses several of these field names, some
 * of them as inline two-element UInt16 arrays instead of pointers.
 */
namespace MISADEX.SM.Marshallers
{
	public struct C_SYS
	{
		public System.IntPtr source_N;
		public System.IntPtr source_positions;
		public System.IntPtr source;
		public System.IntPtr sou_bandXX;
		public System.IntPtr source_flip;
		public System.IntPtr source_rot;
		public System.IntPtr Gsou_fil;
		public System.IntPtr Ginp_fil;
		public System.IntPtr Gdir_preset;
		public System.IntPtr Iinp_fil;
		public System.IntPtr Iext_set;
	}
}
