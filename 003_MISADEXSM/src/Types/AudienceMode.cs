/*
 * Three-way mode with values 1, 0 and -1, so the sign separates Audience, Avoid and Ignore.
 */
namespace MISADEX.SM.Types
{
    public enum AudienceMode
    {
        Audience = 1,
        Avoid = 0,
        Ignore = -1
    }
}
