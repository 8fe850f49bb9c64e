/*
 * Event data carrying the IP stream ID set by the constructor, plus a settable Response string.
 */
using System;

namespace NorreTra.VideowallController
{
    public class IpConnectedEventArgs : EventArgs
    {
        public IpConnectedEventArgs(UInt32 IPStreamID)

        {
            this.IPStreamID = IPStreamID;
        }
        public UInt32 IPStreamID { get; set; }
        public String Response { get; set; }

    }
}
