using System;

namespace NorreTra.VideowallController
{
    //this class represents transition finished event args
    public class TransitionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Carries the wall ID of the transition that finished.
        /// </summary>
        public TransitionEventArgs(UInt32 transitionID)
        {
            this.TransitionID = transitionID;
        }

        public UInt32 TransitionID { get; set; }
    }

}
