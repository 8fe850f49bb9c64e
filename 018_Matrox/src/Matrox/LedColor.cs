/*
 * Lists the LED colours; zero turns the LED off.
 */
namespace Matrox
{
    public enum LedColor
    {
        Off = 0,
        Green = 1,
        Red = 2,
        Amber = 3
}
}
