/*
 * Represents a physical video input of the wall as a settable video stream whose settings are held
 * in a SourceInputInfo. SetSettings merges new settings into that info and pushes them to the
 * wall, and initialization simply reapplies the stored settings. UpdateRealTimeInfos refreshes
 * audio presence, activity, connection and resolution from the wall, then writes the info to disk.
 */
using System;
using NorreTra.Common;

namespace NorreTra.VideowallController
{
    public class SourceInput : SourceVideoStream
    {
        public SourceInput(SourceInputInfo info, IVideoWallAPILib videowall) : base(videowall)
        {
            this.CurrentInfo = info;
        }

        public override bool IsSettable
        {
            get { return true; }
        }

        public SourceInputInfo Info
        {
            get { return this.CurrentInfo as SourceInputInfo; }
        }

        /// <summary>
        /// Any other SourceInfo subtype is rejected with a plain Exception. The fields are merged
        /// into the existing info object, and that same object is returned.
        /// </summary>
        public override SourceInfo SetSettings(SourceInfo info)
        {
            if(!(info is SourceInputInfo))
                throw new Exception("The object info is not of the Type SourceInputInfo");

            this.Info.Update(info);

            if(this.IsSettable)
                this.Videowall.SetSource(this.StreamID, this.Info);

            return this.Info;
        }

        protected override void InitializeSource()
        {
            this.SetSettings(this.Info);
        }

        protected override void DisposeSource()
        {
        }

        public override void UpdateRealTimeInfos()
        {
            if (this.StreamID == 0)
                this.Info.AudioTrackExists = false;

            // The audio stream ID is looked up by input index only while it is still 0, so once
            // the wall reports a nonzero ID, later calls reuse it.
            if (this.audioStreamID == 0)
                this.Videowall.AvInGetAudioStreamID(this.Info.Index, ref this.audioStreamID);

            if (this.audioStreamID == 0)
                this.Info.AudioTrackExists = false;
            else
            {
                var isAvailable = false;
                this.Videowall.IsAudioStreamAvailable(this.audioStreamID, ref isAvailable);
                this.Info.AudioTrackExists = isAvailable;
            }

            // Update Source Active, Width and Height.
            var si = SourceFactory.VideoWall.GetSourceInfo(this.Info.Index) as SourceInputInfo;
            this.Info.Active = si.Active;
            this.Info.Connection = si.Connection;
            // Resolution and refresh rate are copied only while the input is active, so an idle
            // input keeps its last known values.
            if (si.Active)
            {
                this.Info.Width = si.Width;
                this.Info.Height = si.Height;
                this.Info.RefreshRate = si.RefreshRate;
            }
            Database.SaveSourceInfoToDisk(this.Info);
        }
    }
}
