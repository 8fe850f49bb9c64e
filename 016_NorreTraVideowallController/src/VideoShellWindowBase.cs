/*
 * Wraps one video wall window, identified by WindowID, and forwards index lookup, removal and
 * source changes to the IVideoWallAPILib instance passed in at construction. It also keeps each
 * source's window registrations in step: when the window moves to a different source, it
 * unregisters from the old source, registers with the new one, and then sends the new stream ID to
 * the wall.
 */
using System;
using NorreTra.Common;

namespace NorreTra.VideowallController
{
    public class VideoShellWindowBase : IVideoShellWindow
    {

        public FrameRates LastFrameRates { get; set; }

        protected IVideoWallAPILib videowall;

        public VideoShellWindowBase( SourceBase source, IVideoWallAPILib videowall )
        {
            Source = source;
            this.videowall = videowall;
        }

        public uint WindowID { get; set; }

        public int ZIndex { get; set; }

        public Guid UniqueID { get; set; }

        public uint ShowRatesSubWindowID { get; set; }

        public uint ShowRatesOverlayID { get; set; }

        public SourceBase Source { get; protected set; }

        public int GetWindowIndex()
        {
            return videowall.GetWindowIndex( WindowID );
        }

        public virtual void Remove()
        {
            videowall.RemoveWindow( WindowID );
        }

        public virtual void SetStream( SourceBase source )
        {
            if ( (object)Source != (object)source )
            {
                if ( Source != null )
                    Source.UnregisterWindow( this );
                Source = source;
                Source.RegisterWindow( this );
            }
            // source is dereferenced here, so a null source throws even if the registration step
            // was skipped.
            videowall.SetWindowSource( WindowID, source.StreamID );
        }

        public virtual void SetWindow( WindowInfo info, SourceBase source )
        {
            // When info.Source is null, registrations stay as they are and only the wall layout is
            // updated.
            if ( info.Source != null )
            {
                if ( Source != null && (object)source != (object)Source )
                {
                    Source.UnregisterWindow( this );
                }

                Source = source;
                // Unlike SetStream, registering with the new source is left to the wall's
                // ShouldRegisterSource decision.
                if ( videowall.ShouldRegisterSource( this, Source ) )
                {
                    source.RegisterWindow( this );
                }
                
            }
            videowall.SetWindow( info, source.StreamID );
        }
    }
}
