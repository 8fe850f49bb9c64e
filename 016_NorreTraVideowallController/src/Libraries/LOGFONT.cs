/*
 * Mirrors the Win32 LOGFONT layout field for field, in declaration order, so it can be marshalled
 * to native code. FontWeight supplies the weight field's values, from 0 (don't care) up to 900 in
 * steps of 100.
 */
using System.Runtime.InteropServices;

namespace NorreTra.VideowallController.Libraries
{
    /// <summary>
    /// The Win32 LOGFONT structure that Font.FromLogFont reads on Windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class LOGFONT
    {
        public int height;
        public int width;
        public int escapement;
        public int orientation;
        public int weight;
        public byte italic;
        public byte underline;
        public byte strikeOut;
        public byte charSet;
        public byte outPrecision;
        public byte clipPrecision;
        public byte quality;
        public byte pitchAndFamily;
        /// <summary>
        /// Marshalled inline as a fixed 32-character buffer, so a longer face name is truncated to
        /// fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string faceName;
    }

    /// <summary>
    /// LOGFONT weights.
    /// </summary>
    public enum FontWeight
    {
        FW_DONTCARE = 0,
        FW_THIN = 100,
        FW_EXTRALIGHT = 200,
        FW_LIGHT = 300,
        FW_NORMAL = 400,
        FW_MEDIUM = 500,
        FW_SEMIBOLD = 600,
        FW_BOLD = 700,
        FW_EXTRABOLD = 800,
        FW_HEAVY = 900
    }
}
