/*
 * Configures an image overlay on a layout. Write-only parameter setters store straight into one
 * shared ImageOverlayInfo, and two flags record whether a location and an image name were given.
 * IsValid checks how those fit together and then defers to IsInfosValid. Execute refuses on OPX
 * and resolves an image name that is not an existing file against the working directory from the
 * remote Image call. It then sends the info to SetLayoutImage.
 */
using System;
using System.Drawing;
using System.IO;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetLayoutImage : BaseCommand
    {
        public SetLayoutImage(string parameters) : base(parameters) {}

        private bool hasCoordinates = false;
        private bool hasImageName = false;
        /// <summary>
        /// Every parameter setter writes into this object, and Execute sends it as is once the
        /// image path is resolved.
        /// </summary>
        protected ImageOverlayInfo imageInfo = new ImageOverlayInfo();

        [NorreTraParameter(0, typeof (string), UseDelimiter = false, ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }

        [NorreTraParameter(1, typeof (Point<int>), UseDelimiter = false, ValidationType = DataValidation.None)]
        public Point<int> Location
        {
            set
            {
                imageInfo.Offset = value;
                hasCoordinates = true;
            }
        }

        [NorreTraParameter(2, typeof (string), UseDelimiter = false, ValidationType = DataValidation.None)]
        public string ImageName
        {
            set
            {
                imageInfo.ImageName = value;
                hasImageName = true;
            }
        }

        [NorreTraParameter("/BT:", typeof (BlendingType), UseDelimiter = false)]
        public BlendingType Type
        {
            set => imageInfo.BlendingType = value;
        }

        [NorreTraParameter("/BA:", typeof (int), UseDelimiter = false)]
        public int BlendingAlpha
        {
            set => imageInfo.Alpha = value;
        }

        [NorreTraParameter("/SCK:", typeof (string), UseDelimiter = false)]
        public string SourceColorKey
        {
            // The getter returns the key as decimal text of its ARGB integer, not the hex text
            // that was given.
            get => Convert.ToString(imageInfo.SrcColorKey);
            set
            {
                // One hex value sets the key, low and high to the same color. Two comma-separated
                // values set low and high, with the key equal to the low value, and more than two
                // throw. Non-hex text makes Convert.ToInt32 throw its own exception.
                var colors = value.Split(',');

                if(colors.Length == 1)
                {
                    imageInfo.SrcColorKey = Color.FromArgb(Convert.ToInt32(colors[0], 16)).ToArgb();
                    imageInfo.SrcColorKeyLow = imageInfo.SrcColorKey;
                    imageInfo.SrcColorKeyHigh = imageInfo.SrcColorKey;
                    return;
                }
                if(colors.Length != 2)
                    throw new InvalidParameterException();

                imageInfo.SrcColorKeyLow = Color.FromArgb(Convert.ToInt32(colors[0], 16)).ToArgb();
                imageInfo.SrcColorKey = imageInfo.SrcColorKeyLow;
                imageInfo.SrcColorKeyHigh = Color.FromArgb(Convert.ToInt32(colors[1], 16)).ToArgb();
            }
        }

        [NorreTraParameter("/ISCK:", typeof (InverseSCKFlag), UseDelimiter = false)]
        public InverseSCKFlag InverseSCKFlag
        {
            set => imageInfo.InverseSCKFlag = value;
        }

        public override bool IsValid
        {
            get
            {
                if(String.IsNullOrEmpty(LayoutName))
                    return false;

                // The Alpha blending type always fails validation here.
                if(imageInfo.BlendingType == BlendingType.Alpha)
                    return false;

                // A location and an image name must be given together or not at all.
                if((hasImageName && !hasCoordinates) || (hasCoordinates && !hasImageName))
                    return false;

                // An inverse source-color-key flag recorded as present must not be OFF.
                if(imageInfo.HasInverseSCKFlag && imageInfo.InverseSCKFlag == InverseSCKFlag.OFF)
                    return false;

                return imageInfo.IsInfosValid();
            }
        }
            
        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;

            if(NorreTraCapsListGenerator.IsOPX())
            {
                this.Log().Debug("CMD " + GetType() + " is not supported");
                return Messages.ReturnCodes.NotSupported;
            }

            if(!String.IsNullOrEmpty(imageInfo.ImageName))
            {
                // A name that already exists as a file path is used unchanged, and this flag
                // records that case.
                imageInfo.IsImageNameEnteredByUser = File.Exists(imageInfo.ImageName);

                if(!imageInfo.IsImageNameEnteredByUser)
                {
                    var result = NorreTraRemote.Image(out var workingDirectory, true);

                    // Failing to get the working directory returns InternalError rather than the
                    // remote code.
                    if(result != NorreTraResult.Ok)
                        return Messages.ReturnCodes.InternalError;

                    // For example, a working directory "images" and the name "logo.png" give
                    // "images" plus the separator plus "logo.png". That full path replaces the
                    // name sent onward.
                    var fullImagePath = workingDirectory + Path.DirectorySeparatorChar + imageInfo.ImageName;

                    if (!File.Exists(fullImagePath))
                        return Messages.ReturnCodes.ImageNotFound;

                    imageInfo.ImageName = fullImagePath;
                }
            }
            
            return NorreTraRemote.SetLayoutImage(LayoutName, imageInfo).ToString();
        }
    }
}
