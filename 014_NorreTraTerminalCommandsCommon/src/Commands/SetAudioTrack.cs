/*
 * Applies audio track settings: the track name, source, volume and mute state. The parameter
 * setters collect these into one AudioTrackInfo, which is passed to the remote side in a single
 * call. Unlike the virtual-wall commands, invalid values throw InvalidParameterException during
 * parsing, and this command needs a started session.
 */
using System.IO;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
	public class SetAudioTrack : BaseCommand
	{
		private AudioTrackInfo audioTrackInfo = new AudioTrackInfo();

		public SetAudioTrack(string parameters) : base(parameters) { }

		[NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string AudioTrackName
		{
			set
			{
				// The track name is required; an empty value fails parsing at once.
				if (string.IsNullOrEmpty(value))
					throw new InvalidParameterException();
				audioTrackInfo.AudioTrackName = value;
			}
		}
		[NorreTraParameter("/S:", typeof(string))]
		public string SourceName
		{
			set { audioTrackInfo.SourceName = value; }
		}

		[NorreTraParameter("/V:", typeof(int))]
		public int Volume
		{
			set 
			{
				// Accepts 0 to 100 inclusive; 101 or -1 throws.
				if (value < 0 || value > 100)
					throw new InvalidParameterException();

				audioTrackInfo.Volume = value;
			}
		}

		[NorreTraParameter("/Mute:", typeof(MuteState))]
		public MuteState Mute
		{
			set 
			{
				// Only the two named states are accepted; any other MuteState value throws.
				if (!value.Equals(MuteState.Mute) && !value.Equals(MuteState.Unmute))
					throw new InvalidParameterException();

				audioTrackInfo.Mute = value;
			}
		}

		public override bool IsValid
		{
			get { return true; }
		}

		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			try
			{
				// Runs on OPX units and, elsewhere, only on Windows NT-family platforms.
				if (!NorreTraCapsListGenerator.IsOPX() && System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
				{
					return Messages.ReturnCodes.NotSupported;
				}

				NorreTraResult result = NorreTraRemote.SetAudioTrack(audioTrackInfo);
				return result.ToString();
			}
			catch (IOException)
			{
				return Messages.ReturnCodes.InternalError;
			}
		}
	}
}
