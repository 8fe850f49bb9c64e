/*
 * Event data naming the audio stream whose status changed, with an optional response string
 * attached.
 */
using System;

namespace NorreTra.VideowallController
{
    public class AudioStreamStatusChangedEventArgs : EventArgs
    {
        public AudioStreamStatusChangedEventArgs(uint audioStreamID)
        {
            AudioStreamID = audioStreamID;
        }

        public uint AudioStreamID { get; set; }
        public string Response { set; get; }
    }
}
