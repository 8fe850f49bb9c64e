/*
 * Shows a web page on the wall through an off-screen HTMLEngine whose frames are copied into a
 * wall image. InitializeSource builds the engine on the controller's UI thread. The first frame
 * creates the wall image and points the source's windows at it, and later frames overwrite it.
 * frameLock keeps frame handling and DisposeSource from using the stream ID at the same time.
 */
using System;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.HTML;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// Source showing a web page: HTMLEngine renders the page off screen and every frame it
    /// paints is copied into a wall image whose ID is the stream the windows show.
    /// </summary>
    public class SourceHTML : SourceBase
    {
        private const uint DefaultWidth = 1920;
        private const uint DefaultHeight = 1080;
        private HTMLEngine engine;
        private readonly object frameLock = new object();

        public SourceHTML(SourceHTMLInfo info, IVideoWallAPILib videowall) : base(videowall)
        {
            this.CurrentInfo = info;
        }

        public override bool IsSettable
        {
            get { return true; }
        }

        public SourceHTMLInfo Info
        {
            get { return this.CurrentInfo as SourceHTMLInfo; }
        }

        public override SourceInfo SetSettings(SourceInfo info)
        {
            if (!(info is SourceHTMLInfo))
                throw new Exception("The object info is not of the Type SourceHTMLInfo");

            this.Info.Update(info);
            // Only the URI reaches a running engine; size and rendering mode are read when the
            // engine is built.
            if (engine != null && !string.IsNullOrEmpty(this.Info.URI))
                engine.URI = new Uri(this.Info.URI);
            return this.Info;
        }

        protected override void InitializeSource()
        {
            // Unset sizes fall back to 1920 x 1080 and are written back, so the info reports the
            // rendered size.
            uint width = this.Info.Width ?? DefaultWidth;
            uint height = this.Info.Height ?? DefaultHeight;
            this.Info.Width = width;
            this.Info.Height = height;
            // CEF is driven from the UI thread, as its message loop runs there.
            SourceFactory.VideoShellMainThread.Send(_ =>
            {
                engine = new HTMLEngine(width, height, this.Info.RenderingMode ?? RenderingMode.Opaque);
                engine.OnImageReady += Engine_OnImageReady;
                if (!string.IsNullOrEmpty(this.Info.URI))
                    engine.URI = new Uri(this.Info.URI);
            }, null);
        }

        protected override void DisposeSource()
        {
            if (engine != null)
            {
                // Detached first so this source stops receiving frames before the engine is
                // released.
                engine.OnImageReady -= Engine_OnImageReady;
                engine.Release();
                engine.Dispose();
                engine = null;
            }
            lock (frameLock)
            {
                if (this.StreamID != 0)
                {
                    this.Videowall.DestroyImage(this.StreamID);
                    this.StreamID = 0;
                }
            }
            this.Info.Active = false;
        }

        private void Engine_OnImageReady(object sender, ImageReadyEventArgs e)
        {
            lock (frameLock)
            {
                // 0 means there is no wall image yet: the first frame creates one with stride
                // width x 4, and Active is true only if the wall returned a nonzero ID.
                if (this.StreamID == 0)
                {
                    this.StreamID = this.Videowall.CreateImage(e.Width, e.Height, e.Stride, e.Buffer);
                    this.Info.Active = this.StreamID != 0;
                    lock (this.Windows)
                    {
                        // Iterating a copy keeps the loop valid if the list changes during
                        // SetStream.
                        foreach (var window in this.Windows.ToArray())
                            window.SetStream(this);
                    }
                }
                else
                {
                    this.Videowall.UpdateImage(this.StreamID, e.Buffer);
                }
            }
        }
    }
}
