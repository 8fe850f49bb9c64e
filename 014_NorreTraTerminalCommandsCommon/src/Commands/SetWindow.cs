/*
 * Handles the setwindow command on top of SetWindowBase. The optional switches here write the
 * background colour and four proc-amp values into the inherited info object. IsValid requires a
 * layout name and a non-zero inverse SCK flag. Execute refuses features the current platform
 * lacks, then sends layout, window reference and info to the remote.
 */
using System;
using System.Drawing;
using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.TerminalCommands.Common.Utilities;
using NorreTra.TerminalCommands.Common.BaseCommands;

namespace NorreTra.TerminalCommands.Common.Commands
{
	/// <summary>
	/// Represents the setwindow-command of the terminal-interface. Look at norretra-manual for
	/// more informations.
	/// </summary>
	public class SetWindow : SetWindowBase
	{
		#region member
		#endregion

		#region c'tor

		public SetWindow( string parameters )
			: base( parameters )
		{
		}

		#endregion

		#region properties

		/// <summary>
		/// The colour is stored as its ARGB integer. Reading rebuilds it with Color.FromArgb, or
		/// gives Color.Empty while no colour was set.
		/// </summary>
		[NorreTraParameter("/BC:", typeof(Color))]
		public Color BackColor
		{
			get
			{
				if ( !info.HasBackColor )
					return Color.Empty;

				return Color.FromArgb( info.BackColor );
			}
			set
			{
				info.BackColor = value.ToArgb();
			}
		}

		/// <summary>
		/// Each proc-amp setter also raises procampsAreSet, which Execute uses to refuse the
		/// command off Windows. Getters return null while the value is absent.
		/// </summary>
		[NorreTraParameter("/b:", typeof(int))]
		public int? Brightness
		{
			get
			{
				if ( !info.ProcAmps.HasBrightness )
					return null;

				return info.ProcAmps.Brightness;
			}
			set
			{
				info.ProcAmps.Brightness = value;
				procampsAreSet = true;
			}
		}

		[NorreTraParameter("/co:", typeof(int))]
		public int? Contrast
		{
			get
			{
				if ( !info.ProcAmps.HasContrast )
					return null;

				return info.ProcAmps.Contrast;
			}
			set
			{
				info.ProcAmps.Contrast = value;
				procampsAreSet = true;
			}
		}

		[NorreTraParameter("/h:", typeof(int))]
		public int? Hue
		{
			get
			{
				if ( !info.ProcAmps.HasHue )
					return null;

				return info.ProcAmps.Hue;
			}
			set
			{
				info.ProcAmps.Hue = value;
				procampsAreSet = true;
			}
		}

		[NorreTraParameter("/st:", typeof(int))]
		public int? Saturation
		{
			get
			{
				if ( !info.ProcAmps.HasSaturation )
					return null;

				return info.ProcAmps.Saturation;
			}
			set
			{
				info.ProcAmps.Saturation = value;
				procampsAreSet = true;
			}
		}

		#endregion

		#region BaseCommand overrides

		public override bool IsValid
		{
			get
			{
                // Check the layout name first...
                if (String.IsNullOrEmpty(this.Layout))
                    return false;

                // Check, if Inverse SCK flag is not 0
                if (InverseSCKFlag == 0)
                    return false;
            
				// All we can do is validate the ranges of the parameters...
				return true;
			}
		}

		public override string Execute( string parameters )
		{
			// The checks run in this order: started, OPX rotation, non-Windows proc-amps, OPX
			// colour keying. The first one that fails decides the returned code.
			if ( !IsStarted )
				return Messages.ReturnCodes.NotStarted;


			// OPX systems doesn't support geometric rotation center point
			if (NorreTraCapsListGenerator.IsOPX())
			{
                // On OPX, either a rotation centre or a rotation angle alone is enough to refuse
                // the command.
                if ((info.HasGeometricRotationCenter) || (info.HasGeometricRotationAngle))
                    return Messages.ReturnCodes.NotSupported;
			}

			// OSes except Windows does not support procamps
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
                // This is true once any of the four proc-amp switches was parsed, whatever its
                // value.
                if (procampsAreSet)
                    return Messages.ReturnCodes.NotSupported;
            }

			// OPX systems do not support image transparency color keying
			if (NorreTraCapsListGenerator.IsOPX())
			{
                // On OPX, an opaque inverse flag, source colour-key blending, a single key or a
                // key range each lead to NotSupported.
                if ((info.InverseSCKFlag == NorreTra.Common.InverseSCKFlag.INV_SCK_OPAQUE) || isBlendingTypeSrcColorKey || info.HasSrcColorKey || info.HasSrcColorKeyRange)
                    return Messages.ReturnCodes.NotSupported;
            }

			string returnString = Messages.ReturnCodes.InternalError;

			// The default InternalError is replaced by whatever result the remote returns.
			NorreTraResult netRet = NorreTraRemote.SetWindow(this.Layout, WindowRef, info);

			returnString = netRet.ToString();

			return returnString;
		}
		#endregion


	}
}
