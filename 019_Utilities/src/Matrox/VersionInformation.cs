/*
 * Declares callback signatures for a text message and for percent-complete progress, plus a pair
 * of version numbers.
 */
namespace Matrox
{
    public delegate void LogDelegate(string message);
    public delegate void UpdateDelegate(int percentComplete, string message);
    public struct VersionInformation
    {
        public int CurrentVersion;
        public int MinimumSupportedVersion;
    }
}
