/*
 * Configures a window by collecting switch-tagged parameters into a shared info object and sending
 * it through a remote SetWindow call. Each property reads and writes a field of that info object,
 * and the four picture-adjustment setters also raise procampsAreSet. IsValid requires a Layout and
 * rejects an inverse flag parsed as Disabled. Execute checks started state, OPX limits and
 * platform limits before making the remote call, returning a ReturnCodes value when a check fails
 * and the remote result's string otherwise.
 */
using System;
using System.Drawing;
using NorreTra.TerminalCommands.Common;
using NorreTra.TerminalCommands.Common.BaseCommands;
using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Platform
{
    public class SetWindow : SetWindowBase
    {
        /// <summary>
        /// The color is kept in info as a packed ARGB integer, so the getter rebuilds it with
        /// Color.FromArgb and a named color comes back as a plain ARGB value.
        /// </summary>
        [NorreTraParameter("/BC:", typeof(Color))]
        public Color BackColor
        {
            get
            {
                return Color.FromArgb(this.info.BackColor);
            }
            set
            {
                this.info.BackColor = value.ToArgb();
            }
        }
        [NorreTraParameter("/b:", typeof(int))]
        public Int32? Brightness
        {
            get
            {
                return this.info.ProcAmps.Brightness;

            }
            set
            {
                this.info.ProcAmps.Brightness = value;
                // Any procamp setter raises procampsAreSet, even when assigned null, and Execute
                // uses that flag to refuse these settings outside Win32NT.
                this.procampsAreSet = true;
            }
        }
        [NorreTraParameter("/co:", typeof(int))]
        public Int32? Contrast
        {
            get
            {
                return this.info.ProcAmps.Contrast;

            }
            set
            {
                this.info.ProcAmps.Contrast = value;
                this.procampsAreSet = true;
            }
        }
        [NorreTraParameter("/h:", typeof(int))]
        public Int32? Hue
        {
            get
            {
                return this.info.ProcAmps.Hue;

            }
            set
            {
                this.info.ProcAmps.Hue = value;
                this.procampsAreSet = true;
            }
        }
        [NorreTraParameter("/st:", typeof(int))]
        public Int32? Saturation
        {
            get
            {
                return this.info.ProcAmps.Saturation;

            }
            set
            {
                this.info.ProcAmps.Saturation = value;
                this.procampsAreSet = true;
            }
        }

        public SetWindow(string parameters) : base(parameters) { }

        public override bool IsValid
        {
            get
            {
                // A null or empty Layout makes the command invalid, since Execute passes it as the
                // target of the remote call.
                if (String.IsNullOrEmpty(this.Layout))
                {
                    return false;
                }
                // The flag is rejected only when it was actually supplied and its value is
                // Disabled; leaving it out is allowed.
                if (this.info.HasInverseSCKFlag && this.InverseSCKFlag == NorreTra.Common.InverseSCKFlag.Disabled)
                {
                    return false;
                }
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            // Checks run in order, and the first one that fails decides the returned code, so a
            // command that has not started reports NotStarted before any support check.
            if (!this.IsStarted)
            {
                return ReturnCodes.NotStarted;
            }

            if (NorreTra.Common.NorreTraCapsListGenerator.IsOPX())
            {
                if (this.info.HasGeometricRotationCenter || this.info.HasGeometricRotationAngle)
                {
                    return ReturnCodes.NotSupported;
                }
            }

            if (Environment.OSVersion.Platform != PlatformID.Win32NT && this.procampsAreSet == true)
            {
                return ReturnCodes.NotSupported;
            }

            // On OPX, source color keying is refused in any of its forms: the inverse flag set to
            // SourceKeyTransparent, the blending flag, a single key, or a key range.
            if (NorreTra.Common.NorreTraCapsListGenerator.IsOPX())
            {

                if (this.info.InverseSCKFlag == NorreTra.Common.InverseSCKFlag.SourceKeyTransparent ||
                    isBlendingTypeSrcColorKey || this.info.HasSrcColorKey || this.info.HasSrcColorKeyRange)
                {
                    return ReturnCodes.NotSupported;
                }
            }

            string result = ReturnCodes.InternalError;
            // The whole info object goes to the remote side, so every property set earlier on this
            // instance is applied in one call.
            NorreTra.Common.NorreTraResult res = this.NorreTraRemote.SetWindow(this.Layout, this.WindowRef, this.info);
            result = res.ToString();
            return result;
        }
    }
}
