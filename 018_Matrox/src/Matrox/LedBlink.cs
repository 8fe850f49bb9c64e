/*
 * Lists the blink modes for an LED; zero means off.
 */
namespace Matrox
{
    public enum LedBlink
    {
        Off = 0,
        Solid = 1,
        Slow = 2,
        Fast = 3
  }
}
