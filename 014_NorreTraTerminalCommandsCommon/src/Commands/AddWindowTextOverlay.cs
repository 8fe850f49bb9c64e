/*
 * Command that attaches a text overlay to a window in a layout. Apart from LayoutName and
 * WindowRef, every parameter property is write-only and stores its value straight into the shared
 * textOverlayInfo object. That object is what IsValid checks and what Execute sends. The colour
 * setters reorder bytes as they store, and Execute adjusts the background alpha for transparent
 * modes just before the single NorreTraRemote.AddWindowTextOverlay call.
 */
using System;
using System.Drawing;

using NorreTra;
using NorreTra.Common;
using NorreTra.Common.Logging;

using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
	[BaseCommand.ListenerEvent(BaseCommand.ListenerEventAttribute.EventType.WindowCommand, BaseCommand.ListenerEventAttribute.Event.Change)]
	public class AddWindowTextOverlay : BaseCommand
	{
		protected WindowReference windowRef;
		/// <summary>
		/// The field initializer runs before the base constructor, so this object already exists
		/// even if parameters are assigned during base construction.
		/// </summary>
		protected TextOverlayInfo textOverlayInfo = new TextOverlayInfo();
		public AddWindowTextOverlay(string parameters)
		: base(parameters) 
		{ }

		[NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
		public string LayoutName { get; set; }

		[NorreTraParameter(1, typeof(WindowReference), UseDelimiter = false)]
		public WindowReference WindowRef
		{
			get
			{
				return windowRef;
			}

			set
			{
				// An invalid reference throws InvalidParameterException and is never stored, so
				// windowRef is either null or a reference that passed the check.
				if (!NorreTraUtils.IsWindowReferenceValid(value))
				{
					throw new InvalidParameterException();
				}
				windowRef = value;
			}
		}

		[NorreTraParameter(2, typeof(string), ValidationType = DataValidation.None)]
		public string Text
		{
			set
			{
				textOverlayInfo.Message = value;
			}
		}

		[NorreTraParameter("/A:", typeof(OverlayAlignment), UseDelimiter = false)]
		public OverlayAlignment Alignment
		{
			set
			{
				textOverlayInfo.Alignment = value;
			}
		}

		[NorreTraParameter("/C:", typeof(Color), UseDelimiter = false)]
		public Color TextColor
		{
			set
			{
				// The three-argument FromArgb sets alpha to 255 and swaps red and blue. So red
				// (255,0,0) is stored as 0xFF0000FF, with the original red in the lowest byte.
				var swappedColor = Color.FromArgb(value.B, value.G, value.R);
				textOverlayInfo.TextColor = swappedColor.ToArgb();
			}
		}

		[NorreTraParameter("/BM:", typeof(BackgroundMode), UseDelimiter = false)]
		public BackgroundMode BackgFillMode
		{
			set
			{
				textOverlayInfo.BackGroundMode = value;
			}
		}

		[NorreTraParameter("/BC:", typeof(Color), UseDelimiter = false)]
		public Color BackgroundColor
		{
			set
			{
				// This is the same red/blue swap but with alpha 0, so red becomes 0x000000FF.
				// Execute raises the alpha for transparent background modes.
				var swappedColor = Color.FromArgb(0, value.B, value.G, value.R);
				textOverlayInfo.BackgroundColor = swappedColor.ToArgb();
			}
		}

		[NorreTraParameter("/F:", typeof(string), UseDelimiter = false)]
		public string Facename
		{
			set
			{
				textOverlayInfo.FaceName = value;
			}
		}

		[NorreTraParameter("/FS:", typeof(uint), UseDelimiter = false)]
		public uint FontSize
		{
			set
			{
				textOverlayInfo.FontSize = (int)value;
			}
		}

		[NorreTraParameter("/P:", typeof(ProportionalMode), UseDelimiter = false)]
		public ProportionalMode TextProportionalMode
		{
			set
			{
				textOverlayInfo.ProportionalMode = value;
			}
		}

		[NorreTraParameter("/S:", typeof(uint), UseDelimiter = false)]
		public uint ScrollSpeed
		{
			set
			{
				textOverlayInfo.ScrollSpeed = (int)value;
			}
		}

		[NorreTraParameter("/BL:", typeof(Point<int>), UseDelimiter = false)]
		public Point<int> Blinking
		{
			set
			{
				textOverlayInfo.Blinking = value;
			}
		}

		[NorreTraParameter("/BA:", typeof(uint), UseDelimiter = false)]
		public uint Alpha
		{
			set
			{
				textOverlayInfo.Alpha = (int)value;
			}
		}

		[NorreTraParameter("/DCK:", typeof(string), UseDelimiter = false)]
		public string DstColorKey
		{
			set
			{
				// Any /DCK: value is refused by throwing NotSupportedException.
				throw new NotSupportedException();
			}
		}

		[NorreTraParameter("/BT:", typeof(BlendingType), UseDelimiter = false)]
		public BlendingType Type
		{
			set
			{
				textOverlayInfo.BlendingType = value;
			}
		}

		public override bool IsValid
		{
			get
			{
				
				// Requires a non-empty layout name and overlay settings that
				// textOverlayInfo.IsInfosValid accepts.
				return !(string.IsNullOrEmpty(LayoutName) || !textOverlayInfo.IsInfosValid());
			}
		}
		
		public override string Execute(string parameters)
		{
			if (!IsStarted)
				return Messages.ReturnCodes.NotStarted;

			// On OPX systems, an overlay that carries a blending type is refused with NotSupported
			// before anything is sent.
			if(NorreTraCapsListGenerator.IsOPX() && textOverlayInfo.HasBlendingType)
			{
				this.Log().Debug("CMD " + this.GetType() + ": BlendingType is not supported");
				return Messages.ReturnCodes.NotSupported;
			}
			if (textOverlayInfo.BackGroundMode == BackgroundMode.Transparent || textOverlayInfo.BackGroundMode == BackgroundMode.TransparentFill)
			{
				// Rebuilds the stored background colour and keeps its RGB bytes while forcing
				// alpha to 255, so 0x000000FF becomes 0xFF0000FF. In other background modes the
				// alpha stays 0.
				var backgroundColor = Color.FromArgb(textOverlayInfo.BackgroundColor);
				backgroundColor = Color.FromArgb(255, backgroundColor);
				textOverlayInfo.BackgroundColor = backgroundColor.ToArgb();				
			}
			// The reply is the name of the NorreTraResult returned by the remote call.
			return NorreTraRemote.AddWindowTextOverlay(LayoutName, WindowRef, textOverlayInfo).ToString();
		}
	}
}
