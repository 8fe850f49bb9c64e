/*
 * Formats the red, green and blue channels of a Color as text, either as a hex string or as an RGB
 * tuple. The alpha channel is ignored by both.
 */
using System.Drawing;

namespace NorreTra.Common
{
    public static class ColorTranslator
    {
        /// <summary>
        /// Each channel becomes two uppercase hex digits after "0x00". For example, R=255, G=128,
        /// B=0 gives "0x00FF8000". The method returns an empty string if formatting throws.
        /// </summary>
        public static string HexConverter(Color c)
        {
            var hexa = string.Empty;

            try
            {
                hexa = "0x00" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            }
            catch
            {
            }

            return hexa;
        }

        /// <summary>
        /// Channels are written in decimal, so R=255, G=128, B=0 gives "RGB(255,128,0)".
        /// </summary>
        public static string RGBConverter(Color c)
        {
            var rgb = string.Empty;

            try
            {
                rgb = "RGB(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
            }
            catch
            {
            }

            return rgb;
        }
    }
}
