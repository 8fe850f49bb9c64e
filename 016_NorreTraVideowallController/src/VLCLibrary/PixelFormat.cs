/*
 * Declares an enumeration whose only value is RV32; new members add further choices.
 */
using NorreTra.VideowallController;
using VLCLibrary;

namespace VLCLibrary
{
    public enum PixelFormat
    {
        RV32
    }
}
