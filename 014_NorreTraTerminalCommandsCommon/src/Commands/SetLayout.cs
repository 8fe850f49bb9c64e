namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;

    using NorreTra.Common;

    /// <summary>
    /// Terminal command which sets the audio track of a layout
    /// </summary>
    public class SetLayout : BaseCommand
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SetLayout"/> class. 
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public SetLayout(string parameters)
            : base(parameters)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the layout.
        /// </summary>
        /// <value>
        /// The name of the layout.
        /// </value>
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        /// <summary>
        /// Gets or sets the name of the audio track.
        /// </summary>
        /// <value>
        /// The name of the audio track.
        /// </value>
        [NorreTraParameter("/A:", typeof(string))]
        public string AudioTrackName { get; set; }
        #endregion

        public override bool IsValid
        {
            get
            {
                // A layout name is required; the audio track may be left null.
                return !string.IsNullOrEmpty(this.LayoutName);
            }
        }

        /// <summary>
        /// Receives keyboard command set and executes it using the receiver object
        /// </summary>
        /// <param name="parameters">
        /// The name.
        /// </param>
        /// <returns>
        /// The execution result
        /// </returns>
        public override string Execute(string parameters)
        {
            if (!this.IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }

            // This condition differs from the recording commands: OPX is allowed on any platform,
            // and other units only on Windows NT.
            if (!NorreTraCapsListGenerator.IsOPX() && Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                    return Messages.ReturnCodes.NotSupported;
            }

            // AudioTrackName is passed through even when it is null, because the /A: option was
            // not given.
            var norreTraResult = NorreTraRemote.SetLayoutAudioTrack(this.LayoutName, this.AudioTrackName);
            return norreTraResult.ToString();
        }
    }
}
