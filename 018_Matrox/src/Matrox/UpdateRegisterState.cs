/*
 * Update states use uint because values from 0x80000000 upward exceed int's positive range.
 */
namespace Matrox
{
    public enum UpdateRegisterState : uint
    {
        Unknown = 0x0,
        Updating = 0x80000000,
        Rebooting = 0x90000000,
        UpdateComplete = 0xC0000000,
        UpdateFailed = 0xE0000000
    }
}
