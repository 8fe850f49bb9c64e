namespace NorreTra.VideoWall.Native.DWCLib.Types
{
    /// <summary>
    /// These values go to vwSetAdvWindowSource as dwSourceType. The uint backing type matches that
    /// parameter.
    /// </summary>
    public enum SourceType : uint
    {
        ADV_WINDOW_SOURCE_NONE = 0,
        ADV_WINDOW_SOURCE_COLORFILL = 1,
        ADV_WINDOW_SOURCE_STREAM = 2,
        ADV_WINDOW_SOURCE_IMAGE = 3
    }
}
