/*
 * Linux variant of the video wall whose background colour, set-image and remove-image operations
 * do nothing and return VideoWallResult.Success, so callers treat those changes as applied.
 */
using System.Windows.Forms;
using NorreTra.Common;

namespace NorreTra.VideowallController.VideoWallLibraries
{
    /// <summary>
    /// Everything else comes from VwVideoWallBase, which receives the source manager and UI
    /// synchronization context.
    /// </summary>
    public class VwVideoWallLinux : VwVideoWallBase
    {
        public VwVideoWallLinux(VideoWallStartOptions videoWallOptions, SourceManager sourceManager, WindowsFormsSynchronizationContext uiThread)
            : base(sourceManager, uiThread)
        {
        }

        public override VideoWallResult SetBackgroundColor(System.Drawing.Color backgroundcolor)
        {
            return VideoWallResult.Success;
        }

        public override VideoWallResult SetBackgroundImage(ImageOverlayInfo imageInfo, bool useSameImage = false)
        {
            return VideoWallResult.Success;
        }

        public override VideoWallResult RemoveBackgroundImage(ImageOverlayInfo imageInfo)
        {
            return VideoWallResult.Success;
        }
    }
}
