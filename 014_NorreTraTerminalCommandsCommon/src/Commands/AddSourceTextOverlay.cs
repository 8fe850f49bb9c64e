/*
 * A terminal command that adds a text overlay to a named source. The attributed properties are set
 * from the parsed command parameters: index 0 and 1 are positional, and the rest are switch
 * prefixes. Most of them are write-only and fill one shared TextOverlayInfo. IsValid needs a
 * source name and valid overlay info. Execute checks that the service is started, rejects blending
 * types on OPX, forces an opaque background for the Normal and RoundEdges modes, and then passes
 * the info to NorreTraRemote, returning the result's text.
 */
using System;
using NorreTra.Common.Logging;
using NorreTra.Common;
using System.Drawing;

namespace NorreTra.TerminalCommands.Common.Commands
{
    [BaseCommand.ListenerEventAttribute(BaseCommand.ListenerEventAttribute.EventType.SourceCommand, BaseCommand.ListenerEventAttribute.Event.Change)]
    public class AddSourceTextOverlay : BaseCommand
    {
        /// <summary>
        /// Holds the overlay values. The setters write into it, and Execute reads and adjusts it
        /// before sending.
        /// </summary>
        protected TextOverlayInfo textOverlayInfo = new TextOverlayInfo();

        public AddSourceTextOverlay(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter=false, ValidationType=DataValidation.ValidFileName)]
        public string SourceName { get; set; }
        [NorreTraParameter(1, typeof (string), UseDelimiter = false, ValidationType=DataValidation.None)]
        public string Text
        {
            set
            {
                textOverlayInfo.Message = value;
            }
        }
        [NorreTraParameter("/A:", typeof(OverlayAlignment), UseDelimiter=false)]
        public OverlayAlignment Alignment
        {
            set
            {
                textOverlayInfo.Alignment = value;
            }
        }
        [NorreTraParameter("/C:", typeof(Color), UseDelimiter=false)]
        public Color TextColor
        {
            set
            {
                // Red and blue are swapped and the alpha is 255. An input of R=255, G=0, B=0 is
                // stored as 0xFF0000FF.
                Color newColor = Color.FromArgb(value.B, value.G, value.R);
                textOverlayInfo.TextColor = newColor.ToArgb();
            }
        }
        [NorreTraParameter("/BM:", typeof(BackgroundMode), UseDelimiter=false)]
        public BackgroundMode BackgFillMode
        {
            set
            {
                textOverlayInfo.BackGroundMode = value;
            }
        }
        [NorreTraParameter("/BC:", typeof(Color), UseDelimiter=false)]
        public Color BackgroundColor
        {
            set
            {
                // Red and blue are swapped the same way but the alpha is 0. Execute raises it to
                // 255 only for the Normal and RoundEdges background modes.
                Color newColor = Color.FromArgb(0, value.B, value.G, value.R);
                textOverlayInfo.BackgroundColor = newColor.ToArgb();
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
                // Casting the uint to int makes values above int.MaxValue negative.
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
        [NorreTraParameter("/S:", typeof(Int32), UseDelimiter = false)]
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
                // Supplying the /DCK: switch makes this setter throw NotSupportedException.
                throw new NotSupportedException();
            }
        }
        [NorreTraParameter("/BT:", typeof (BlendingType), UseDelimiter = false)]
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
                // Both checks are needed: an empty source name fails even when the overlay info is
                // valid.
                return !String.IsNullOrEmpty(SourceName) && textOverlayInfo.IsInfosValid();
            }
        }

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }
            if (NorreTraCapsListGenerator.IsOPX())
            {
                // On OPX, any blending type set with /BT: rejects the whole command before the
                // remote call.
                if (textOverlayInfo.HasBlendingType)
                {
                    this.Log<AddSourceTextOverlay>().Debug("CMD " + GetType() + ": BlendingType is not supported");
                    return Messages.ReturnCodes.NotSupported;
                }
            }
            // The stored background alpha is replaced with 255 and the RGB is kept. For example,
            // 0x00123456 becomes 0xFF123456. Other modes keep the alpha of 0 set by the /BC:
            // setter.
            if (textOverlayInfo.BackGroundMode == BackgroundMode.Normal || textOverlayInfo.BackGroundMode == BackgroundMode.RoundEdges)
            {
                Color newColor = Color.FromArgb(textOverlayInfo.BackgroundColor);
                newColor = Color.FromArgb(255, newColor);
                textOverlayInfo.BackgroundColor = newColor.ToArgb();
            }
            // The NorreTraResult is returned as its text form, which becomes the terminal
            // response.
            return NorreTraRemote.AddSourceTextOverlay(SourceName, textOverlayInfo).ToString();
        }
    }
}
