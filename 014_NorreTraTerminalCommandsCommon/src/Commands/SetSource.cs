/*
 * Parses and applies a terminal command that changes the settings of a named source. Position 0
 * gives the source name, position 1 the source type, and slash options such as /CR:, /p: or /URL:
 * set single settings. Each option setter checks that the option fits the Type already assigned
 * and that its value is in range, throwing InvalidParameterException otherwise; it stores the
 * value in a field, most of them nullable, so an option not given stays null. The first read of
 * IsValid builds one private sub-command for that Type, whose constructor copies the given fields
 * into a SourceInfo subclass. Execute refuses options or platforms it does not support, checks
 * HTML and VLC path schemes, and sends the built info to NorreTraRemote.SetSource, returning its
 * result as text.
 */
using System;
using NorreTra.Common;
using NorreTra.Common.Logging;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.SourceCommand, BaseCommand.ListenerEventAttribute.Event.Change)]
    public class SetSource : BaseCommand
    {
        /// <summary>
        /// Backing field for /CR:, read through the Cropping getter by the VLC, Input, Image and
        /// HTML builders and by SetVideoStreamInfo.
        /// </summary>
        private Rectangle cropping;
		/// <summary>
		/// Created up front with all four channels null, so the Brightness, Contrast, Hue and
		/// Saturation setters can write into it without a null check; it is never replaced in this
		/// class, so the builders hand it on even when no channel was set.
		/// </summary>
		private ProcAmpInfo procAmpsInfo = new ProcAmpInfo(null, null, null, null);
		private int? phaseAdjustement = null;
		private SourceInfo.SourceRotation? rotation = null;
		private State? autoDetection = null;
		private string path;
		private int? audioVolume = null;
		private StreamState? streamState = null;
		private VideoFormat? format = null;
		private State? colorDecimation = null;
		private SourceFiltering? filter = null;
		private RenderingMode? renderingMode = null;
		private DetectionFilters? detectionFilters = null;
		private State? forceNoCopyProtect = null;
		private Size renderingSize;
		private string inactiveAction;
		private Point<int> captureOffsets;
		private Size prescaleSize;
		private string url;
        private string sdp;
		private SettingsState? autoRecovery = null;
		private uint? recoveryAttempts = null;
		private uint? recoveryDelays = null;
		private uint? recoveryStartDelay = null;
		private State? multiCast = null;
		private State? lowLatency = null;
		private State? largePacket = null;
		private uint? extraLatency = null;
		private State? extendedMediaStreaming = null;
		private State? rtspInterleave = null;
		private State? endlessInitialConnectionAttempts = null;
		private string appCommand;
		private bool? ignoreWindowStyleFlag = null;
		/// <summary>
		/// Built only by InitializeSubCommand on the first read of IsValid; Execute dereferences it
		/// without building it, so IsValid must be read before Execute.
		/// </summary>
		private SetSourceSubCommand subCommand;

		/// <summary>
		/// Base for the per-type builders: each subclass constructor reads the parent SetSource
		/// fields once and fills Info, so Info reflects the options as they stood when the builder
		/// was created.
		/// </summary>
		private abstract class SetSourceSubCommand
		{
			protected SetSource setCommand;

			/// <summary>
			/// Per-type check returned by SetSource.IsValid.
			/// </summary>
			public abstract bool IsValid { get; }

			public SetSourceSubCommand(SetSource command)
			{
				setCommand = command;
			}

			public SourceInfo Info { get; set; }

			/// <summary>
			/// Copies the video stream settings shared by Input and IP sources (processing
			/// amplifiers, colour decimation, cropping, prescale size) onto info. Colour decimation
			/// is copied only when given, so an absent option leaves info's own value in place.
			/// </summary>
			public static void SetVideoStreamInfo(SetSource command, SourceVideoStreamInfo info)
			{
				if (command.procAmpsInfo != null)
					info.ProcAmps = command.procAmpsInfo;
				if (command.colorDecimation.HasValue)
					info.ColorDecimation = command.colorDecimation;
				if (command.cropping != null)
					info.Cropping = command.Cropping;
				if (command.prescaleSize != null)
					info.PrescaleSize = command.PrescaleSize;
			}
		}

        /// <summary>
        /// Builds a SourceVLCInfo from the name, the path (stored as URI), stream mode, volume,
        /// cropping and video format, copying each value only when its option was given.
        /// </summary>
        private class SetVLCSource : SetSourceSubCommand
        {
            public SetVLCSource(SetSource command) : base(command)
            {
				base.Info = new SourceVLCInfo(setCommand.SourceName);
				if (command.procAmpsInfo != null)
					Info.ProcAmps = command.procAmpsInfo;
				if (command.path != null)
					Info.URI = setCommand.Path;
				if (command.streamState.HasValue)
					Info.State = command.streamState.Value;
				if (command.audioVolume.HasValue)
					Info.AudioVolume = command.audioVolume;
				if (setCommand.Cropping != null)
					Info.Cropping = setCommand.Cropping;
				if (setCommand.Format.HasValue)
					Info.VideoFormat = setCommand.Format;
            }

			/// <summary>
			/// Hides the base Info with a typed view; the cast succeeds because the constructor
			/// stores a SourceVLCInfo.
			/// </summary>
			public new SourceVLCInfo Info { get { return base.Info as SourceVLCInfo; } }

			public override bool IsValid
            {
                get
                {
                    // Only a non-empty name is checked; this builder is created only when
                    // InitializeSubCommand sees Type VLC.
                    return !String.IsNullOrEmpty(setCommand.SourceName);
                }
            }
		}

		private class SetInputSource : SetSourceSubCommand
		{
			/// <summary>
			/// Builds a SourceInputInfo, including parsing the /IA: text, which has the form
			/// action,trigger[,param].
			/// </summary>
			public SetInputSource(SetSource command) : base(command)
			{
				base.Info = new SourceInputInfo(setCommand.SourceName);

				if (command.filter.HasValue)
					Info.Filter = command.filter.Value;
				if (setCommand.InactiveAction != null)
				{
					// For example "Command,AllTheTime,restart.bat" splits into three parts; fewer
					// than two or more than three parts throw, so a parameter containing a comma
					// is rejected too.
					string[] parts = setCommand.inactiveAction.Split(',');
					if (parts.Length < 2 || parts.Length > 3)
						throw new InvalidParameterException();
					// Both sides are lowered before comparing, so "mutevideo" and "MuteVideo" both
					// select MuteVideo; an action name matching no member throws.
					if (parts[0].ToLower() == SourceInputInfo.InactiveActionType.MuteVideo.ToString().ToLower())
						Info.InactiveAction = SourceInputInfo.InactiveActionType.MuteVideo;
					else if (parts[0].ToLower() == SourceInputInfo.InactiveActionType.LastImage.ToString().ToLower())
						Info.InactiveAction = SourceInputInfo.InactiveActionType.LastImage;
					else if (parts[0].ToLower() == SourceInputInfo.InactiveActionType.SourceImageFile.ToString().ToLower())
					{
						Info.InactiveAction = SourceInputInfo.InactiveActionType.SourceImageFile;
						// SourceImageFile and Command need a third part; the other actions must
						// have exactly two, because the switch below throws for them when a third
						// part is present.
						if (parts.Length < 3)
							throw new InvalidParameterException();
					}
					else if (parts[0].ToLower() == SourceInputInfo.InactiveActionType.Command.ToString().ToLower())
					{
						Info.InactiveAction = SourceInputInfo.InactiveActionType.Command;
						if (parts.Length < 3)
							throw new InvalidParameterException();
					}
					else if (parts[0].ToLower() == SourceInputInfo.InactiveActionType.Blank.ToString().ToLower())
						Info.InactiveAction = SourceInputInfo.InactiveActionType.Blank;
					else
                        throw new InvalidParameterException();
					// The second part picks when the action applies, matched the same
					// case-insensitive way; anything but the two trigger names throws.
					if (parts[1].ToLower() == SourceInputInfo.InactiveActionTriggers.AllTheTime.ToString().ToLower())
						Info.InactiveActionTrigger = SourceInputInfo.InactiveActionTriggers.AllTheTime;
					else if (parts[1].ToLower() == SourceInputInfo.InactiveActionTriggers.ResetSource.ToString().ToLower())
						Info.InactiveActionTrigger = SourceInputInfo.InactiveActionTriggers.ResetSource;
					else
						throw new InvalidParameterException();
					if (parts.Length == 3)
					{
						switch (Info.InactiveAction)
						{
							case SourceInputInfo.InactiveActionType.Command:
								// A Command with an empty third part, as in
								// "Command,ResetSource,", is rejected.
								if (String.IsNullOrEmpty(parts[2]))
									throw new InvalidParameterException();
								Info.InactiveActionParam = parts[2];
								break;
							case SourceInputInfo.InactiveActionType.SourceImageFile:
								// The third part is read as hexadecimal and stored as the decimal
								// text of the ARGB value: "FF0000" gives "16711680" and "FFFFFFFF"
								// gives "-1". Text that is not hexadecimal makes Convert.ToInt32
								// throw FormatException, not InvalidParameterException.
								Info.InactiveActionParam = System.Drawing.Color.FromArgb(Convert.ToInt32(parts[2], 16)).ToArgb().ToString();
								break;
							// MuteVideo, LastImage or Blank with a third part end here and are
							// rejected.
							default:
								throw new InvalidParameterException();
						}
					}
				}
				// The shared video stream settings are applied after the inactive action has been
				// parsed, then rotation is added.
				SetVideoStreamInfo(setCommand, base.Info as SourceVideoStreamInfo);
				if (command.rotation.HasValue)
					Info.Rotation = setCommand.rotation.Value;
				if (setCommand.Cropping != null)
					Info.Cropping = setCommand.Cropping;
            }

            public override bool IsValid
			{
				get
                {
					return !String.IsNullOrEmpty(setCommand.SourceName) && setCommand.Type == SourceType.Input;
                }
			}

			/// <summary>
			/// Typed view of the SourceInputInfo built in the constructor.
			/// </summary>
			public new SourceInputInfo Info { get { return base.Info as SourceInputInfo; } }
        }

        private class SetIPSource : SetSourceSubCommand
        {
			/// <summary>
			/// Builds a SourceIPInfo; URL and SDP both go into URI, so with both given the SDP text
			/// would win, but IsValid rejects that pair.
			/// </summary>
			public SetIPSource(SetSource command) : base(command)
			{
				base.Info = new SourceIPInfo(setCommand.SourceName);

				if (setCommand.url != null)
					Info.URI = setCommand.url;
				if (setCommand.sdp != null)
					Info.URI = setCommand.sdp;
				SetVideoStreamInfo(setCommand, base.Info as SourceVideoStreamInfo);
				if (command.multiCast.HasValue)
					Info.Multicast = command.multiCast;
				if (command.lowLatency.HasValue)
					Info.LowLatency = command.lowLatency;
				if (command.largePacket.HasValue)
					Info.LargePacket = command.largePacket;
				if (command.extendedMediaStreaming.HasValue)
					Info.ExtendedMediaStreaming = command.extendedMediaStreaming;
				// The recovery numbers are copied as given; 0 here means the option was written as
				// "Default".
				if (command.recoveryStartDelay.HasValue)
					Info.RecoveryStartDelay = command.recoveryStartDelay.Value;
				if (command.recoveryAttempts.HasValue)
					Info.RecoveryAttempts = command.recoveryAttempts.Value;
				if (command.recoveryDelays.HasValue)
					Info.AttemptDelay = command.recoveryDelays.Value;
				// Only Enable turns auto recovery on; any other given state turns it off.
				if (command.autoRecovery.HasValue)
					Info.AutoRecovery = command.AutoRecovery == SettingsState.Enable;
				if (command.rotation.HasValue)
					Info.Rotation = command.rotation.Value;
                if (command.extraLatency.HasValue)
                    Info.ExtraLatency = command.extraLatency;
                if (command.rtspInterleave.HasValue)
                    Info.RTSPInterleave = command.rtspInterleave;
                if (command.endlessInitialConnectionAttempts.HasValue)
                    Info.EndlessInitialConnectionAttempts = command.endlessInitialConnectionAttempts;
            }

			public new SourceIPInfo Info { get { return base.Info as SourceIPInfo; } }

			public override bool IsValid
			{
				get
				{
                    // A URL and an SDP description cannot be given together; this returns false
                    // for that pair.
                    if (setCommand.sdp != null && setCommand.url != null)
                        return false;
					return (!String.IsNullOrEmpty(setCommand.SourceName)) || setCommand.Type == SourceType.IP;
				}
			}
		}

		private class SetImageSource : SetSourceSubCommand
		{
			/// <summary>
			/// Builds a SourceImageInfo from the path and cropping; an empty path is treated as not
			/// given.
			/// </summary>
			public SetImageSource(SetSource command) : base(command)
			{
				base.Info = new SourceImageInfo(setCommand.SourceName);

				if (!String.IsNullOrEmpty(setCommand.path))
					Info.Path = setCommand.path;
				if (setCommand.Cropping != null)
					Info.Cropping = setCommand.Cropping;
			}

			public new SourceImageInfo Info { get { return base.Info as SourceImageInfo; } }

			public override bool IsValid
			{
				get
				{
					return !String.IsNullOrEmpty(setCommand.SourceName) && setCommand.Type == SourceType.Image;
				}
			}
		}

		private class SetHTMLSource : SetSourceSubCommand
		{
			/// <summary>
			/// Builds a SourceHTMLInfo: path as URI, cropping, rendering size split into unsigned
			/// width and height, and rendering mode.
			/// </summary>
			public SetHTMLSource(SetSource command) : base(command)
			{
				base.Info = new SourceHTMLInfo(setCommand.SourceName);
				if (!String.IsNullOrEmpty(setCommand.path))
					Info.URI = setCommand.Path;
				if (setCommand.Cropping != null)
					Info.Cropping = setCommand.Cropping;
				if (setCommand.RenderingSize != null)
				{
					Info.Width = (uint)setCommand.RenderingSize.Width;
					Info.Height = (uint)setCommand.RenderingSize.Height;
				}
				if (command.RenderingMode.HasValue)
					Info.RenderingMode = command.RenderingMode;
			}

			public new SourceHTMLInfo Info { get { return base.Info as SourceHTMLInfo; } }

			public override bool IsValid
			{
				get
				{
					return !String.IsNullOrEmpty(setCommand.SourceName);
				}
			}
		}

		private class SetApplicationSource : SetSourceSubCommand
		{
			public SetApplicationSource(SetSource command) : base(command)
			{
				// Builds a SourceApplicationInfo from the launch command and the window style
				// flag.
				base.Info = new SourceApplicationInfo(setCommand.SourceName);

				if (setCommand.AppCommand != null)
					Info.Command = setCommand.AppCommand.Replace("\"\"", "\"");
				if (setCommand.IgnoreWindowStyleFlag != null)
					Info.IgnoreWindowStyleFlag = setCommand.IgnoreWindowStyleFlag.Value;
			}

			public new SourceApplicationInfo Info { get { return base.Info as SourceApplicationInfo; } }

			public override bool IsValid
			{
				get
				{
					return !String.IsNullOrEmpty(setCommand.SourceName) && setCommand.Type == SourceType.Application;
				}
			}
		}

		#region construction and destruction

#pragma warning disable 1591
		/// <summary>
		/// Hands the raw parameter string to BaseCommand; this constructor body sets nothing
		/// itself.
		/// </summary>
		public SetSource(string parameters) : base(parameters)
        {
		}

		/// <summary>
		/// Position 0: the source name, validated as a file name.
		/// </summary>
		[NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string SourceName { get; set; }
		/// <summary>
		/// Position 1: the source type, read without a delimiter. Every option setter below reads
		/// Type, so each gives the intended result only after Type has been assigned.
		/// </summary>
		[NorreTraParameter(1, typeof(SourceType), UseDelimiter=false)]
		public SourceType Type { get; set; }

        [NorreTraParameter("/CR:", typeof(Rectangle))]
        public Rectangle Cropping
        {
            get { return cropping; }
            set 
            {
                // Rejected for None and Application sources, and, when IsOPX is true, for every
                // type except IP and Image.
                if (Type == SourceType.None || Type == SourceType.Application || (NorreTraCapsListGenerator.IsOPX() && Type != SourceType.IP && Type != SourceType.Image))
                {
                    throw new InvalidParameterException();
                }
                // The left plus right crop, and the top plus bottom crop, must each stay below
                // 16384: Left 10000 with Right 6383 is accepted, while Right 6384 reaches 16384
                // and is rejected with an error logged.
                if (value.Left + value.Right >= 16384 || value.Top + value.Bottom >= 16384)
                {
                    this.Log().Error("CMD " + GetType() + ": invalid cropping values.");
                    throw new InvalidParameterException();
                }
                cropping = value;
            }
        }


        /// <summary>
        /// Brightness, Contrast, Hue and Saturation write straight into procAmpsInfo and are
        /// allowed only for Input, VLC and IP sources.
        /// </summary>
        [NorreTraParameter("/b:", typeof(int))]
        public int? Brightness
        {
            get { return procAmpsInfo.Brightness; }
			set
            {
				if (Type != SourceType.Input && Type != SourceType.VLC && Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
				procAmpsInfo.Brightness = value;
            }
        }

        [NorreTraParameter("/co:", typeof(int))]
        public int? Contrast
        {
            get { return procAmpsInfo.Contrast; }
			set
            {
				if (Type != SourceType.Input && Type != SourceType.VLC && Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
				procAmpsInfo.Contrast = value;
            }
        }

        [NorreTraParameter("/h:", typeof(int))]
        public int? Hue
        {
            get { return procAmpsInfo.Hue; }
			set
            {
				if (Type != SourceType.Input && Type != SourceType.VLC && Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
				procAmpsInfo.Hue = value;
            }
        }

        [NorreTraParameter("/s:", typeof(int))]
        public int? Saturation
        {
            get { return procAmpsInfo.Saturation; }
			set
            {
				if (Type != SourceType.Input && Type != SourceType.VLC && Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
				procAmpsInfo.Saturation = value;
            }
        }

		/// <summary>
		/// IP only; SetIPSource turns this into a true or false AutoRecovery flag.
		/// </summary>
		[NorreTraParameter("/AR:", typeof(SettingsState))]
		public SettingsState? AutoRecovery
		{
			get{ return autoRecovery; }
			set 
			{
				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				autoRecovery = value;
			}
		}

		/// <summary>
		/// Takes text so "Default" (any case) can be told apart from a number: "Default" stores 0,
		/// a number from 1 up is stored as given, and empty text, "0", negatives or non-numbers
		/// throw. For example "5" stores 5.
		/// </summary>
		[NorreTraParameter("/ARA:", typeof(string))]
		public string AutoRecoveryAttempts
		{
			set 
			{
				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				if (String.IsNullOrEmpty(value))
				{
                    throw new InvalidParameterException();
				}
				if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
				{
					recoveryAttempts = 0;
					return;
				}
				int attempts = 0;
				bool res = Int32.TryParse(value, out attempts);
                if (!res || attempts < 1 || attempts > Int32.MaxValue)
				{
					throw new InvalidParameterException();
				}
				recoveryAttempts = (uint)attempts;
			}
		}

		/// <summary>
		/// Same rules as AutoRecoveryAttempts, for the value copied into AttemptDelay.
		/// </summary>
		[NorreTraParameter("/ARD:", typeof(string))]
		public string AutoRecoveryDelay
		{
			set 
			{
				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				if (String.IsNullOrEmpty(value))
				{
					throw new InvalidParameterException();
				}
				if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
				{
					recoveryDelays = 0;
					return;
				}
				int delays = 0;
				bool res = Int32.TryParse(value, out delays);
                if (!res || delays < 1 || delays > Int32.MaxValue)
				{
					throw new InvalidParameterException();
				}
				recoveryDelays = (uint)delays;
			}
		}

		/// <summary>
		/// Same rules again, for the value copied into RecoveryStartDelay.
		/// </summary>
		[NorreTraParameter("/ARS:", typeof(string))]
		public string AutoRecoveryStart
		{
			set 
			{
				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				if (String.IsNullOrEmpty(value))
				{
					throw new InvalidParameterException();
				}
				if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
				{
					recoveryStartDelay = 0;
					return;
				}
				int startDelay = 0;
				bool res = Int32.TryParse(value, out startDelay);
                if (!res || startDelay < 1 || startDelay > Int32.MaxValue)
				{
					throw new InvalidParameterException();
				}
				recoveryStartDelay = (uint)startDelay;
			}
		}

		/// <summary>
		/// Allowed for VLC, HTML and Image sources; Execute checks the scheme of VLC and HTML
		/// paths.
		/// </summary>
		[NorreTraParameter("/p:", typeof(string))]
		public string Path
		{
			get 
			{
				return path;
			}
			set
			{
				if (Type != SourceType.VLC && Type != SourceType.HTML && Type != SourceType.Image)
				{
					throw new InvalidParameterException();
				}
				path = value;
			}
		}

        [NorreTraParameter("/URL:", typeof(string))]
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                if (Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
                url = value;
            }
        }

        [NorreTraParameter("/SDP:", typeof(string))]
        public string Sdp
        {
            get
            {
                return sdp;
            }
            set
            {
                // Checked only for IP sources: the text must begin with "v=0", the version line
                // that opens an SDP description, ignoring case. Type is tested first, so a null
                // value for a non-IP source throws InvalidParameterException before StartsWith
                // runs.
                if (Type != SourceType.IP || !value.StartsWith("v=0", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new InvalidParameterException();
                }
                sdp = value;
            }
        }

        [NorreTraParameter("/F:", typeof(SourceFiltering))]
        public SourceFiltering? SourceFilter
        {
            get { return filter; }
            set
            {
                // Input only; copied into SourceInputInfo.Filter.
                if (Type != SourceType.Input)
                {
                    throw new InvalidParameterException();
                }
                filter = value;
            }
        }

		[NorreTraParameter("/M:", typeof(StreamState))]
		public StreamState? StreamState
		{
			get { return streamState; }
			set
			{
				if (Type != SourceType.VLC)
				{
					throw new InvalidParameterException();
				}
                // Only Full and VideoOnly are accepted, and only for VLC sources.
                if (value != NorreTra.Common.StreamState.Full && value != NorreTra.Common.StreamState.VideoOnly)
				{
					throw new InvalidParameterException();
				}
				streamState = value;
			}
		}

		[NorreTraParameter("/V:", typeof(int))]
		public int? AudioVolume
		{
			get { return audioVolume; }
			set
			{
				if (Type != SourceType.VLC)
				{
					throw new InvalidParameterException();
				}
				// 0 to 100 inclusive; a null value passes both comparisons and clears the field.
				if (value < 0 || value > 100)
				{
					throw new InvalidParameterException();
				}
				audioVolume = value;
			}
		}

		[NorreTraParameter("/VF:", typeof(VideoFormat))]
		public VideoFormat? Format
		{
			get { return format; }
			set
			{
				if (Type != SourceType.VLC)
				{
					throw new InvalidParameterException();
				}
				format = value;
			}
		}

		[NorreTraParameter("/CD:", typeof(State))]
        public State? ColorDecimation
        {
            get { return colorDecimation; }
            set
            {
                // Only Enable or Disable is accepted, so null is rejected too; the value is
                // checked before the type, as in the other State options.
                if ((value != State.Enable && value != State.Disable))
                {
                    throw new InvalidParameterException();
                }

				if (Type != SourceType.Input && Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
				colorDecimation = value;
            }
        }

		[NorreTraParameter("/PA:", typeof(int))]
        public int? PhaseAdjustement
        {
            get { return phaseAdjustement; }
            set
            {
				// Input only, 0 to 31 inclusive; Execute still answers NotSupported whenever this
				// option was given.
				if (Type != SourceType.Input || value < 0 || value > 31)
                {
                    throw new InvalidParameterException();
                }
				phaseAdjustement = value;
            }
        }

		[NorreTraParameter("/R:", typeof(SourceInfo.SourceRotation))]
		public SourceInfo.SourceRotation? Rotation
		{
			get { return rotation; }
			set
			{
				if (Type != SourceType.Input && Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				// Only the four right-angle rotations are accepted, for Input and IP sources.
				if ((value != SourceInfo.SourceRotation.NONE && value != SourceInfo.SourceRotation.ROTATE_90 && value != SourceInfo.SourceRotation.ROTATE_180 && value != SourceInfo.SourceRotation.ROTATE_270))
				{
					throw new InvalidParameterException();
				}
				rotation = value;
			}
		}

        /// <summary>
        /// Input only; Execute answers NotSupported when it is given.
        /// </summary>
        [NorreTraParameter("/AD:", typeof(State))]
        public State? AutoDetection
        {
            get { return autoDetection; }
            set
            {
                if ((value != State.Enable && value != State.Disable))
                {
                    throw new InvalidParameterException();
                }

				if (Type != SourceType.Input)
                {
                    throw new InvalidParameterException();
                }
				autoDetection = value;
            }
        }

		[NorreTraParameter("/CMD:", typeof(string))]
		public string AppCommand
		{
			get { return appCommand; }
			set
			{
				if (Type != SourceType.Application)
				{
					throw new InvalidParameterException();
				}
				appCommand = value;
			}
		}

		[NorreTraParameter("/IS:", typeof(bool))]
		public bool? IgnoreWindowStyleFlag
		{
			get { return ignoreWindowStyleFlag; }
			set
			{
				if (Type != SourceType.Application)
				{
					throw new InvalidParameterException();
				}
				ignoreWindowStyleFlag = value;
			}
		}

		[NorreTraParameter("/RS:", typeof(Size))]
		public Size RenderingSize
		{
			get { return renderingSize; }
			set
			{
				if (Type != SourceType.HTML)
				{
					throw new InvalidParameterException();
				}
				renderingSize = value;
			}
		}

		[NorreTraParameter("/TR:", typeof(RenderingMode))]
		public RenderingMode? RenderingMode
		{
			get { return renderingMode; }
			set
			{
				if (Type != SourceType.HTML)
				{
					throw new InvalidParameterException();
				}
				renderingMode = value;
			}
		}

		/// <summary>
		/// Stored unparsed; SetInputSource splits and validates it when the builder is created, and
		/// Execute refuses it on Unix.
		/// </summary>
		[NorreTraParameter("/IA:", typeof(string))]
		public string InactiveAction
		{
			get { return inactiveAction; }
			set
			{
				if (Type != SourceType.Input)
				{
					throw new InvalidParameterException();
				}
				inactiveAction = value;
			}
		}

		/// <summary>
		/// Input only; Execute answers NotSupported when it is given.
		/// </summary>
		[NorreTraParameter("/DF:", typeof(DetectionFilters))]
		public DetectionFilters? DetectionFilters
		{
			get { return detectionFilters; }
			set
			{
				if (Type != SourceType.Input)
				{
					throw new InvalidParameterException();
				}
				detectionFilters = value;
			}
		}

		/// <summary>
		/// Input only; Execute answers NotSupported when it is set.
		/// </summary>
		[NorreTraParameter("/OFF:", typeof(Point<int>))]
		public Point<int> CaptureOffsets
		{
			get { return captureOffsets; }
			set
			{
				if (Type != SourceType.Input)
				{
					throw new InvalidParameterException();
				}
				captureOffsets = value;
			}
		}

		/// <summary>
		/// Input only, Enable or Disable; Execute answers NotSupported when it is given.
		/// </summary>
		[NorreTraParameter("/NCP:", typeof(State))]
		public State? ForceNoCopyProtect
		{
			get { return forceNoCopyProtect; }
			set
			{
				if ((value != State.Enable && value != State.Disable))
				{
					throw new InvalidParameterException();
				}

				if (Type != SourceType.Input)
				{
					throw new InvalidParameterException();
				}
				forceNoCopyProtect = value;
			}
		}

		/// <summary>
		/// Input and IP only; applied through SetVideoStreamInfo.
		/// </summary>
		[NorreTraParameter("/PS:", typeof(Size))]
		public Size PrescaleSize
		{
			get { return prescaleSize; }
			set
			{
				if (Type != SourceType.Input && Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				prescaleSize = value;
			}
		}

		/// <summary>
		/// This and the following IP switches accept only Enable or Disable and are copied into
		/// SourceIPInfo only when given.
		/// </summary>
		[NorreTraParameter("/MC:", typeof(State))]
		public State? MultiCast
		{
			get { return multiCast; }
			set
			{
				if ((value != State.Enable && value != State.Disable))
				{
					throw new InvalidParameterException();
				}

				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				multiCast = value;
			}
		}

		[NorreTraParameter("/LL:", typeof(State))]
		public State? LowLatency
		{
			get { return lowLatency; }
			set
			{
				if ((value != State.Enable && value != State.Disable))
				{
					throw new InvalidParameterException();
				}

				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				lowLatency = value;
			}
		}

		[NorreTraParameter("/LP:", typeof(State))]
		public State? LargePacket
		{
			get { return largePacket; }
			set
			{
				if ((value != State.Enable && value != State.Disable))
				{
					throw new InvalidParameterException();
				}

				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				largePacket = value;
			}
		}

		[NorreTraParameter("/XMSL:", typeof(State))]
		public State? ExtendedMediaStreaming
		{
			get { return extendedMediaStreaming; }
			set
			{
				if ((value != State.Enable && value != State.Disable))
				{
					throw new InvalidParameterException();
				}

				if (Type != SourceType.IP)
				{
					throw new InvalidParameterException();
				}
				extendedMediaStreaming = value;
			}
		}
        /// <summary>
        /// Any unsigned value is accepted for IP sources.
        /// </summary>
        [NorreTraParameter("/EL:", typeof(uint))]
        public uint? ExtraLatency
        {
            get { return extraLatency; }
            set
            {
                if (Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
                extraLatency = value;
            }
        }
        [NorreTraParameter("/IL:", typeof(State))]
        public State? RTSPInterleave
        {
            get { return rtspInterleave; }
            set
            {
                if ((value != State.Enable && value != State.Disable))
                {
                    throw new InvalidParameterException();
                }

                if (Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
                rtspInterleave = value;
            }
        }
        /// <summary>
        /// Stored in endlessInitialConnectionAttempts and copied to
        /// EndlessInitialConnectionAttempts by SetIPSource.
        /// </summary>
        [NorreTraParameter("/ICA:", typeof(State))]
        public State? InfiniteConnectionAttempts
        {
            get { return endlessInitialConnectionAttempts; }
            set
            {
                if ((value != State.Enable && value != State.Disable))
                {
                    throw new InvalidParameterException();
                }

                if (Type != SourceType.IP)
                {
                    throw new InvalidParameterException();
                }
                endlessInitialConnectionAttempts = value;
            }
        }

        #endregion

        #region overrides

        /// <summary>
        /// Builds the sub-command on the first read and reuses it afterwards, so options set after
        /// that read do not reach its Info. A Type of None throws InvalidParameterException from
        /// here.
        /// </summary>
        public override bool IsValid
        {
            get 
            {
				if (subCommand == null)
					InitializeSubCommand();
				return subCommand.IsValid;
            }
        }

        public override string Execute(string parameters)
        {
            // Nothing is checked or sent until the command has been started.
            if (!IsStarted)
                return ReturnCodes.NotStarted;

			// These options pass their setters but are refused here; rotation is also refused when
			// IsOPX is true.
			if ((phaseAdjustement != null || autoDetection != null || detectionFilters != null || captureOffsets != null || forceNoCopyProtect != null)
				|| (NorreTraCapsListGenerator.IsOPX() && rotation != null))
			{
                this.Log().Debug("CMD " + GetType() + ": some parameter(s) is not supported");
				return ReturnCodes.NotSupported;
			}

			// On Unix only the NV12 and I420 video formats are accepted.
			if (format != null && Environment.OSVersion.Platform == PlatformID.Unix && format.Value != VideoFormat.NV12 && format.Value != VideoFormat.I420)
				return ReturnCodes.NotSupported;
			// On Unix an inactive action returns Unsupported, a different code from the
			// NotSupported used above.
			if (InactiveAction != null && Environment.OSVersion.Platform == PlatformID.Unix)
				return ReturnCodes.Unsupported;

			// The application launch options work only on Windows NT platforms.
			if (!String.IsNullOrEmpty(AppCommand) || IgnoreWindowStyleFlag != null)
			{
				if (Environment.OSVersion.Platform != PlatformID.Win32NT)
					return ReturnCodes.NotSupported;
			}

			// Holds InternalError until the remote call below replaces it.
			string result = ReturnCodes.InternalError;

            if (subCommand.Info.Type == SourceType.HTML && !String.IsNullOrEmpty(path) && ((!Path.StartsWith(Uri.UriSchemeFile, StringComparison.CurrentCultureIgnoreCase)) && (!Path.StartsWith(Uri.UriSchemeHttp, StringComparison.CurrentCultureIgnoreCase)) && (!Path.StartsWith(Uri.UriSchemeHttps, StringComparison.CurrentCultureIgnoreCase)) && (!Path.StartsWith(Uri.UriSchemeFtp, StringComparison.CurrentCultureIgnoreCase))) )
            {
                return ReturnCodes.InvalidPath;
            }
            Uri uri;

            // The whole path must also parse as a relative or absolute URI.
            if (subCommand.Info.Type == SourceType.HTML && !String.IsNullOrEmpty(path) && !Uri.TryCreate(Path, UriKind.RelativeOrAbsolute, out uri))
            {
                return ReturnCodes.InvalidPath;
            }

			if (subCommand.Info.Type == SourceType.VLC && !String.IsNullOrEmpty(path))
            {
                if ( ( (!Path.StartsWith(Uri.UriSchemeFile, StringComparison.CurrentCultureIgnoreCase)) &&
                       (!Path.StartsWith(Uri.UriSchemeHttp, StringComparison.CurrentCultureIgnoreCase)) &&
                       (!Path.StartsWith(Uri.UriSchemeHttps, StringComparison.CurrentCultureIgnoreCase)) &&
                       (!Path.StartsWith(Uri.UriSchemeFtp, StringComparison.CurrentCultureIgnoreCase)) &&
                       (!Path.StartsWith("rtsp://", StringComparison.CurrentCultureIgnoreCase))
                    ) )
				    return ReturnCodes.InvalidPath;
            }

			// Sends the name and the built info to the remote side; the text of its result is the
			// command's reply.
			NorreTraResult addRes = NorreTraRemote.SetSource(SourceName, subCommand.Info);
			result = addRes.ToString();

			return result;
        }
        #endregion

		/// <summary>
		/// Picks the builder for Type; the chosen constructor reads all option fields at this
		/// moment. None throws InvalidParameterException.
		/// </summary>
		private void InitializeSubCommand()
		{
			switch (Type)
			{
				case SourceType.None:
					throw new InvalidParameterException();
				case SourceType.Input:
					subCommand = new SetInputSource(this);
					break;
				case SourceType.VLC:
					subCommand = new SetVLCSource(this);
					break;
				case SourceType.Image:
					subCommand = new SetImageSource(this);
					break;
				case SourceType.HTML:
					subCommand = new SetHTMLSource(this);
					break;
				case SourceType.IP:
					subCommand = new SetIPSource(this);
					break;
				case SourceType.Application:
					subCommand = new SetApplicationSource(this);
					break;
			}
		}
#pragma warning restore 1591
    }
}
