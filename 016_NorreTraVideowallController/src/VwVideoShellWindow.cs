using NorreTra.Common;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// A hardware window drawn by the video wall itself; it has no desktop form, so moves are not
    /// reported back.
    /// </summary>
    public class VwVideoShellWindow : VideoShellWindowBase
    {
        /// <summary>
        /// Creates a VwVideoShellWindow with the specified WindowInfo and SourceInfo.
        /// </summary>
        public VwVideoShellWindow(WindowInfo info, SourceBase source, IVideoWallAPILib videowall)
            : base(source, videowall)
        {
            UniqueID = info.UniqueID;
            // The wall creates the window and shows the source's stream in it; the returned ID is
            // what later calls use.
            WindowID = videowall.CreateVideoWallWindow(info, source.StreamID);
            ZIndex = info.ZIndex;
        }

        #region Public Methods

        /// <summary>
        /// Removes this VwVideoShellWindow from the VideoWall.
        /// </summary>
        public override void Remove()
        {
            // The window is unregistered from the source before the base class removes it.
            Source.UnregisterWindow(this);
            base.Remove();
        }

        #endregion
    }
}
