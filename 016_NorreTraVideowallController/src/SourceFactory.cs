using System;
using System.Windows.Forms;
using NorreTra.Common;
using NorreTra.VideowallController.Sources;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// Builds the source object for a source info, over the wall VideoShell set at start.
    /// </summary>
    public static class SourceFactory
    {
        /// <summary>
        /// The wall the sources and handlers drive; set by VideoShell.Start before sources exist.
        /// </summary>
        public static IVideoWallAPILib VideoWall { get; set; }

        /// <summary>
        /// The UI thread of the controller, for sources whose engines run there.
        /// </summary>
        public static WindowsFormsSynchronizationContext VideoShellMainThread { get; set; }

        public static SourceBase CreateSource(SourceInfo info)
        {
            switch (info.Type)
            {
                case SourceType.Input:
                    return new SourceInput(info as SourceInputInfo, VideoWall);
                case SourceType.IPSource:
                    return new SourceIP(info as SourceIPInfo, VideoWall);
                case SourceType.Image:
                    return new SourceImage(info as SourceImageInfo, VideoWall);
                case SourceType.VLC:
                    return new SourceVLC(info as SourceVLCInfo, VideoWall);
                case SourceType.HTML:
                    return new SourceHTML(info as SourceHTMLInfo, VideoWall);
                case SourceType.Application:
                    return new SourceApplication(info as SourceApplicationInfo, VideoWall);
                case SourceType.None:
                    return new SourceNone(VideoWall) { CurrentInfo = info };
                default:
                    throw new NotSupportedException("Unknown source type " + info.Type);
            }
        }
    }
}
