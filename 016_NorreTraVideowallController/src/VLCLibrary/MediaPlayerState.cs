/*
 * Media player states with fixed numeric codes 0 through 7, declared in a different order from
 * their numbers.
 */
namespace VLCLibrary
{
    public enum MediaPlayerState
    {
        Buffering = 2,
        Ended = 6,
        Error = 7,
        NothingSpecial = 0,
        Opening = 1,
        Paused = 4,
        Playing = 3,
        Stopped = 5
    }
}
