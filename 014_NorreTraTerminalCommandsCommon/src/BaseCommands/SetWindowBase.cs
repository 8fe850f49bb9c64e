/*
 * Collects the options of a window-change command into one shared WindowInfo object and sends it
 * through NorreTraRemote.SetWindow, together with a layout name and a window reference. As the
 * parser assigns each option property, the property writes straight into the info field. Most
 * getters read back through that object's Has flags, so an option that was never given reads as
 * null. IsValid decides from those flags whether anything worth sending was supplied. Execute
 * applies device and platform checks before the remote call and returns the result code's name as
 * text.
 */
namespace NorreTra.TerminalCommands.Common.BaseCommands
{
    using Commands;
    using Common;
    using NorreTra.Common;
    using NorreTra.Common.Logging;
    using System;
    using System.Drawing;

    // <summary>
    // Command object to be invoked by the Provider "Source" object.
    // </summary>
    [BaseCommand.ListenerEventAttribute(BaseCommand.ListenerEventAttribute.EventType.WindowCommand, BaseCommand.ListenerEventAttribute.Event.Change)]
    public abstract class SetWindowBase : BaseCommand
    {
        /// <summary>
        /// Read only in Execute, where a true value on a platform other than Win32NT makes the
        /// command reply NotSupported. Nothing in this class sets it.
        /// </summary>
        protected bool procampsAreSet = false;
        /// <summary>
        /// Single accumulator for every option below. It is handed whole to SetWindow, so any field
        /// written here reaches the remote call.
        /// </summary>
        protected WindowInfo info = new WindowInfo();
        /// <summary>
        /// Turns true when BlendingType is set to any of the four source-color-key kinds, and is
        /// never reset to false in this class.
        /// </summary>
        protected bool isBlendingTypeSrcColorKey = false;
        protected WindowReference windowRef;

        public SetWindowBase(string parameters)
            : base(parameters)
        {
        }

        #region Properties

        /// <summary>
        /// Positional parameter 0, checked as a valid file name. IsValid rejects the command when
        /// it is null or empty.
        /// </summary>
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string Layout 
        { 
            get; 
            set; 
        }


        /// <summary>
        /// Positional parameter 1. The setter runs NorreTraUtils.IsWindowReferenceValid and throws
        /// InvalidParameterException for a reference that fails it, leaving the previous value in
        /// place.
        /// </summary>
        [NorreTraParameter(1, typeof(WindowReference), UseDelimiter = false)]
        public WindowReference WindowRef
        {
            get
            {
                return this.windowRef;
            }

            set
            {
                if (!NorreTraUtils.IsWindowReferenceValid(value))
                    throw new InvalidParameterException();

                this.windowRef = value;
            }
        }


        [NorreTraParameter("/F:", typeof(WindowFilteringType), UseDelimiter = false)]
        public WindowFilteringType? WindowFiltering
        {
            get
            {
                return this.info.HasFiltering ? this.info.WindowFiltering : (WindowFilteringType?)null;
            }

            set
            {
                this.info.WindowFiltering = value.Value;
            }
        }


        [NorreTraParameter("/s:", typeof(string))]
        public string Source
        {
            get
            {
                return this.info.Source;
            }

            set
            {
                this.info.Source = value;
            }
        }


        [NorreTraParameter("/C:", typeof(string))]
        public string Caption
        {
            get
            {
                return this.info.Caption;
            }

            set
            {
                if (NorreTraUtils.ContainsInvalidCharacters(value))
                {
                    throw new InvalidParameterException();
                }

                // Unlike most setters here, this one raises HasCaption itself, and only after the
                // character check has passed.
                this.info.Caption = value;
                this.info.HasCaption = true;
            }
        }


        [NorreTraParameter("/z:", typeof(int))]
        public int? ZIndex
        {
            get
            {
                return this.info.HasZIndex ? this.info.ZIndex : (int?)null;
            }

            set
            {
                this.info.ZIndex = value.Value;
            }
        }


        [NorreTraParameter("/p:", typeof(NorreTra.Common.Rectangle))]
        public NorreTra.Common.Rectangle Position
        {
            get
            {
                // Converts the stored location and size back into edge form, so Location (10,20)
                // with Size 100x50 yields Left 10, Top 20, Right 110, Bottom 70. Both flags must
                // be set, otherwise the result is null.
                return (this.info.HasLocation && this.info.HasSize) ? new NorreTra.Common.Rectangle(this.info.Location.X, this.info.Location.Y, (int)(this.info.Location.X + this.info.Size.Width), (int)(this.info.Location.Y + this.info.Size.Height)) : null;
            }

            set
            {
                // Splits an edge rectangle into origin and extent: Left 10, Top 20, Right 110,
                // Bottom 70 becomes Location (10,20) and Size (100,50).
                this.info.Location = new NorreTra.Common.Point<int>(value.Left, value.Top);
                this.info.Size = new NorreTra.Common.Size(value.Right - value.Left, value.Bottom - value.Top);
            }
        }


        [NorreTraParameter("/gp:", typeof(NorreTra.Common.RectangleF))]
        public NorreTra.Common.RectangleF PositionF
        {
            get
            {
                // Builds a new RectangleF from the stored edges rather than returning the stored
                // object itself.
                return this.info.HasGeometricCoordinates ? new NorreTra.Common.RectangleF(this.info.GeometricCoordinates.Left,
                                                                          this.info.GeometricCoordinates.Top,
                                                                          this.info.GeometricCoordinates.Right,
                                                                          this.info.GeometricCoordinates.Bottom) : null;
            }
            set
            {
                this.info.GeometricCoordinates = new NorreTra.Common.RectangleF(value.Left, value.Top, value.Right, value.Bottom);
            }
        }


        [NorreTraParameter("/GRC:", typeof(NorreTra.Common.Point<float>))]
        public NorreTra.Common.Point<float> GeometricRotationCenter
        {
            get
            {
                return this.info.HasGeometricRotationCenter ? 
                    new NorreTra.Common.Point<float>((float)this.info.GeometricRotationCenter.X, (float)this.info.GeometricRotationCenter.Y) : null;
            }

            set
            {
                this.info.GeometricRotationCenter = new NorreTra.Common.Point<float>(value.X, value.Y);
            }
        }


        [NorreTraParameter("/GRA:", typeof(float))]
        public float? GeometricRoationAngle
        {
            get
            {
                return this.info.HasGeometricRotationAngle ? this.info.GeometricRotationAngle : (float?)null;
            }

            set
            {
                this.info.GeometricRotationAngle = (float)value.Value;
            }
        }


        [NorreTraParameter("/r:", typeof(NorreTra.Common.Rectangle))]
        public NorreTra.Common.Rectangle Region
        {
            get
            {
                return this.info.HasRegion ? this.info.Region : null;
            }

            set
            {
                this.info.Region = value;
            }
        }


        [NorreTraParameter("/BT:", typeof(BlendingType), UseDelimiter = false)]
        public BlendingType? BlendingType
        {
            get
            {
                return this.info.HasBlendingType ? this.info.BlendingType : (BlendingType?)null;
            }

            set
            {
                // Every blending type is stored, and only the four color-key kinds additionally
                // raise isBlendingTypeSrcColorKey.
                info.BlendingType = value.Value;
                if (info.BlendingType == NorreTra.Common.BlendingType.SourceColorKey ||
                     info.BlendingType == NorreTra.Common.BlendingType.SourceColorKeyAlpha ||
                     info.BlendingType == NorreTra.Common.BlendingType.SourceColorKeyContrast ||
                     info.BlendingType == NorreTra.Common.BlendingType.SourceColorKeyContrastAlpha)
                { 
                    // hack: we need isBlendingTypeSrcColorKey for SourceColorKey parsing
                    isBlendingTypeSrcColorKey = true;
                }
            }
        }


        [NorreTraParameter("/BA:", typeof(int), UseDelimiter = false)]
        public int? BlendingAlpha
        {
            get
            {
                return this.info.HasAlpha ? this.info.Alpha : (int?)null;
            }

            set
            {
                this.info.Alpha = value.Value;
                this.info.HasAlpha = true;
            }
        }


        [NorreTraParameter("/SCK:", typeof(string))]
        public string SourceColorKey
        {
            get
            {
                // Reports the key as a decimal integer string, not in the hexadecimal form the
                // setter accepts.
                return this.info.HasSrcColorKey ? Convert.ToString(this.info.SrcColorKey) : null;

            }

            set
            {
                // Accepts one or two comma-separated hexadecimal ARGB values. Any other count
                // throws InvalidParameterException.
                string[] arguments = value.Split(',');

                if (arguments.Length == 1)
                {
                    // A single value is a one-color key, so low, high and the key itself all get
                    // the same value. For example, "FF00FF00" stores the bit pattern 0xFF00FF00
                    // three times.
                    this.info.SrcColorKey = Color.FromArgb(Convert.ToInt32(arguments[0], 16)).ToArgb();
                    this.info.SrcColorKeyLow = this.info.SrcColorKey;
                    this.info.SrcColorKeyHigh = this.info.SrcColorKey;
                }
                else if (arguments.Length == 2)
                {
                    // Two values form a range: the first is both the low bound and the reported
                    // key, and the second is the high bound. For example, "FF000000,FF101010"
                    // gives low FF000000 and high FF101010.
                    this.info.SrcColorKeyLow = Color.FromArgb(Convert.ToInt32(arguments[0], 16)).ToArgb();
                    this.info.SrcColorKey = this.info.SrcColorKeyLow;
                    this.info.SrcColorKeyHigh = Color.FromArgb(Convert.ToInt32(arguments[1], 16)).ToArgb();
                }
                else
                {
                    throw new InvalidParameterException();
                }
            }
        }


        [NorreTraParameter("/DCK:", typeof(string), UseDelimiter = false)]
        public string DstColorKey
        {
            get
            {
                return this.info.HasDstColorKey ? Convert.ToString(this.info.DstColorKey) : null;
            }
            set
            {
                // Every assignment throws NotSupportedException, so any command that supplies
                // /DCK: raises it here. The getter only reports a key already present in the info
                // object.
                throw new NotSupportedException();
            }
        }


        [NorreTraParameter("/ISCK:", typeof(InverseSCKFlag), UseDelimiter = false)]
        public InverseSCKFlag? InverseSCKFlag
        {
            get
            {
                return this.info.HasInverseSCKFlag ? this.info.InverseSCKFlag : (InverseSCKFlag?)null;
            }

            set
            {
                info.InverseSCKFlag = value.Value;
                info.HasInverseSCKFlag = true;
            }
        }
        #endregion

        #region Terminal Commands

        public override bool IsValid
        {
            get
            {
                // Test for valid layout name
                if (string.IsNullOrEmpty(Layout))
                    return false;

                // Reading through the property yields null unless HasInverseSCKFlag is set, so a
                // flag that was never given is not tested.
                InverseSCKFlag? flag = InverseSCKFlag;
                // an explicitly given flag must not have the enum's default value
                if (flag.HasValue && flag.Value == default(NorreTra.Common.InverseSCKFlag))
                    return false;

                // if any of the procamps is set, exit
                if (!string.IsNullOrEmpty(Layout))
                    if (!info.HasBackColor)
                        if (!info.ProcAmps.Brightness.HasValue)
                            if (!info.ProcAmps.Contrast.HasValue)
                                if (!info.ProcAmps.Saturation.HasValue)
                                    if (!info.ProcAmps.Hue.HasValue)
                                        // if any of the other parameters are set, exit
                                        if (!info.HasLocation && string.IsNullOrEmpty(info.Source) &&
                                            !info.HasFiltering &&
                                            !info.HasRegion && !info.HasGeometricCoordinates &&
                                            !info.HasGeometricRotationCenter && !info.HasGeometricRotationAngle)
                                        {
                                            // Reached only when none of these is set: back color,
                                            // any procamp value, location, source, filtering,
                                            // region, geometric coordinates, rotation center or
                                            // rotation angle. Caption, z-index, blending, alpha
                                            // and color-key options do not count, so a command
                                            // carrying only those is rejected.
                                            return false;
                                        }
                // Any one of the listed settings is enough to make the command valid, for example
                // only /s: with a source name.
                return true;
            }
        }

        public override string Execute(string parameters)
        {
            // Checked first, so an unstarted service never reaches the device checks or the remote
            // call.
            if (!IsStarted) return Messages.ReturnCodes.NotStarted;

            // Reads InverseSCKFlag on the info object directly, without its Has flag. The
            // rejection applies on OPX devices only.
            if (NorreTraCapsListGenerator.IsOPX() && info.InverseSCKFlag == NorreTra.Common.InverseSCKFlag.On)
            {
                // not supported for OPX
                this.Log<SetWindowBase>().Debug("CMD " + GetType() + ": InverseSCKFlag_ON is not supported");

                return Messages.ReturnCodes.NotSupported;
            }

            // The device will raise an exception if procamp values are set and the O/S is not Win32NT
            if (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT && procampsAreSet)
            {
                // not supported on non-Windows platforms
                this.Log<SetWindowBase>().Debug("CMD " + GetType() + ": Windows procamps are not supported");

                return Messages.ReturnCodes.NotSupported;
            }


            // Issue the SetWindow() API
            NorreTraResult result = NorreTraRemote.SetWindow(Layout, WindowRef, this.info);

            // The remote result enum's name is returned as text, on success and on failure alike.
            return result.ToString();
        }

        #endregion

    }
}
