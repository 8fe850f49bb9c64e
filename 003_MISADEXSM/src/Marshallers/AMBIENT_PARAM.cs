/*
 * An internal record of six doubles, marshalled in declaration order.
 */
namespace MISADEX.SM.Marshallers
{
	struct AMBIENT_PARAM
	{
		public System.Double T;
		public System.Double T_ratio;
		public System.Double p_ratio;
		public System.Double f_rN;
		public System.Double f_rO;
		public System.Double c;
	}
}
