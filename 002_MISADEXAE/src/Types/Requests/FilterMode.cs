namespace MISADEX.AE.Types.Requests
{
    /// <summary>
    /// Which sources a quick map takes; the quick-map routes set All.
    /// </summary>
    public enum FilterMode
    {
        All = 0
    }
}
