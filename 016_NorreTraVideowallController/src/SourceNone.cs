/*
 * Stands in when a requested source does not exist: it has stream ID 0, cannot be configured and
 * needs no setup or cleanup.
 */
using System;
using NorreTra.Common;

namespace NorreTra.VideowallController
{
    public class SourceNone : SourceBase
    {
        public SourceNone(IVideoWallAPILib videowall) :base(videowall)
        {
            this.StreamID = 0;
        }

        public override bool IsSettable
        {
            get
            {
                return false;
            }
        }

        public SourceInfo Info
        {
            // Builds a new SourceInfo named "None" on every read.
            get { return new SourceInfo("None"); }
        }

        public override SourceInfo SetSettings(SourceInfo info)
        {
            throw new NotSupportedException();
        }

        protected override void InitializeSource()
        {
            //Nothing required
        }

        protected override void DisposeSource()
        {
            //Nothing required
        }
    }
}
