using System;

namespace NorreTra.Common
{
    /// <summary>
    /// What the controller was showing, saved beside the database so a restart resumes it.
    /// </summary>
    [Serializable]
    public class CurrentState
    {
        public string Layout { get; set; }
        public bool TransitionAutoStart { get; set; }
        public bool IsSchedulerStarted { get; set; }
        public string BackgroundAudioTrackName { get; set; }
    }
}
