/*
 * Holds a current version number and the oldest version still supported.
 */
namespace Matrox
{
    public struct VersionInformation
    {
        public int CurrentVersion;
        public int MinimumSupportedVersion;
    }
}
