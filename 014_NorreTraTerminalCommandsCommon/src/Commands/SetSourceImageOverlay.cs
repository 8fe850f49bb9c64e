using NorreTra.Common.Logging;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common.Utilities;
using System;
using System.Drawing;
using System.IO;

namespace NorreTra.TerminalCommands.Common.Commands
{
    /// <summary>
    /// Represents the setsourceimageoverlay-command of the terminal-interface. Look at norretra-manual for
    /// more informations.
    /// </summary>
    [ListenerEventAttribute(ListenerEventAttribute.EventType.SourceCommand, ListenerEventAttribute.Event.Change)]
    public class SetSourceImageOverlay : BaseCommand
    {
		#region member
		protected ImageOverlayInfo imageInfo = new ImageOverlayInfo( );
		#endregion

        #region c'tor

		public SetSourceImageOverlay(string parameters)
			: base(parameters)
        {
        }
        #endregion

        #region properties
        [NorreTraParameter(0, typeof(string), UseDelimiter=false, ValidationType = DataValidation.ValidFileName)]
        public string SourceName
		{
			get;
			set;
        }

		[NorreTraParameter(1, typeof(NorreTra.Common.Point<int>), UseDelimiter = false )]
		public Point<int> Location
		{
			set
			{
				imageInfo.Offset = value;
			}
		}
		
		[NorreTraParameter(2, typeof(string), UseDelimiter=false, ValidationType= DataValidation.ValidPathName)]
		public string ImageName
		{
			set
			{
				imageInfo.ImageName = value;
			}
        }

        [NorreTraParameter("/BT:", typeof(NorreTra.Common.BlendingType), UseDelimiter = false)]
		public BlendingType Type
		{
			set
			{
				imageInfo.BlendingType = value;
			}
		}

        [NorreTraParameter("/BA:", typeof(int), UseDelimiter = false)]
		public int BlendingAlpha
		{	 
			set
			{
				imageInfo.Alpha = value;
			}
        }

        [NorreTraParameter("/SCK:", typeof(string), UseDelimiter = false)]
		public string SourceColorKey
		{	get
			{
			   return System.Convert.ToString( imageInfo.SrcColorKey);
			}
			set
			{
				// One token sets a single key, so low, high and key all match; two tokens give a
				// range with the key equal to the low end. A value such as "FF0000,FF00FF" parses
				// each part as hex.
				string[] tokens = value.Split(new Char[] { ',' });

				switch (tokens.Length)
				{
					case 1: // single color key
						// Convert.ToInt32 with base 16 throws on text that is not hex, or on a
						// value wider than 32 bits, so a bad key fails while the parameter is
						// being set.
						imageInfo.SrcColorKey =	Color.FromArgb( Convert.ToInt32(tokens[0],16)).ToArgb();
						imageInfo.SrcColorKeyLow = imageInfo.SrcColorKey;
						imageInfo.SrcColorKeyHigh = imageInfo.SrcColorKey;
						break;

					case 2: // color key range: low and high.
						imageInfo.SrcColorKeyLow = Color.FromArgb( Convert.ToInt32(tokens[0],16)).ToArgb();
						imageInfo.SrcColorKey = imageInfo.SrcColorKeyLow;
						imageInfo.SrcColorKeyHigh = Color.FromArgb( Convert.ToInt32(tokens[1],16)).ToArgb();
						break;

					default: // anything else.
						throw new InvalidParameterException();
				}

			}

        }

        /// <summary>
        /// This parameter determines whether the specified color key shall be
        /// interpreted as transparency color key (flag) or opaque color key (flag)
        /// or none (flag).
        /// </summary>
        [NorreTraParameter("/ISCK:", typeof(NorreTra.Common.InverseSCKFlag), UseDelimiter = false)]
        public InverseSCKFlag InverseSCKFlag
        {
            set
            {
                imageInfo.InverseSCKFlag = value;
            }
        }


        /// <summary>
        /// This parameter has no functionality and is just here for backward compability (OPX).
        /// In this case, the ImageColorKey must be destination oriented. Only a 
        /// SC controller is capable of such a function.
        /// </summary>
        /// <exception cref="System.NotSupportedException">This method isn't supported, always.</exception>
        [NorreTraParameter("/DCK:", typeof(string), UseDelimiter = false)]
        public string DstColorKey
        {
			get
			{
				return System.Convert.ToString( imageInfo.DstColorKey );
			}
            set
            {
                // Any /DCK: value throws here, so a destination color key is refused while the
                // parameters are parsed.
                throw new System.NotSupportedException();
            }
        }

		#endregion

		#region BaseCommand overrides
		public override bool IsValid
		{
			get
			{
				// Check the source name first...
				if ( String.IsNullOrEmpty( SourceName ) || ( imageInfo.ImageName == null ) )
					return false;

                // Blending type BLND_SRCCOLOR_CK not allowed with 7.3 imaging
                // The FORCED_CLIENT_COLOR and DEFAULT_CLIENT_COLOR must be specified instead.
                if (imageInfo.BlendingType == BlendingType.BLND_SRCCOLOR_CK)
                    return false;

                // Inverse SCK flag can only be 1 or 2
                if (imageInfo.HasInverseSCKFlag)
                    if (imageInfo.InverseSCKFlag == InverseSCKFlag.INV_SCK_NONE)
                        return false;

				return imageInfo.IsInfosValid();
			}
		}

		public override string Execute(string parameters)
		{
			if ( !IsStarted )
				return Messages.ReturnCodes.NotStarted;


			// HasDstColorKey is checked after the OPX test; either one ends the command before any
			// file lookup or remote call.
			if (NorreTraCapsListGenerator.IsOPX() || imageInfo.HasDstColorKey)
				return Messages.ReturnCodes.NotSupported;

            #region Check if Image file exists
			// Only Check the Overlay-Image-File, if the Name is set....
			if ( !String.IsNullOrEmpty( imageInfo.ImageName ) )
			{
				// If the path to the image is given, we assume that the image name they
				// gave us is good so don't bother checking here.

                imageInfo.IsImageNameEnteredByUser = File.Exists(imageInfo.ImageName);

                if (!imageInfo.IsImageNameEnteredByUser)
                {
                    // Get the default image dir and expand to full path.

                    string imagesDir;

                    NorreTraResult res = NorreTraRemote.Image(out imagesDir, true);

                    if (res != NorreTraResult.Success)
                        return Messages.ReturnCodes.InternalError;

                    // Plain concatenation is used, so a directory "imgs" and a name "a.png" give
                    // "imgs" + separator + "a.png".
                    string fullFileName = imagesDir + System.IO.Path.DirectorySeparatorChar + imageInfo.ImageName;

                    if (!File.Exists(fullFileName))
                        return Messages.ReturnCodes.ImageNotFound;

                    // The resolved path replaces the name, so the remote call gets a file that
                    // exists.
                    imageInfo.ImageName = fullFileName;
                }
			}
			#endregion
			NorreTraResult netRet = NorreTraRemote.SetSourceImageOverlay(SourceName, imageInfo);

			return netRet.ToString();
		}
		#endregion
    }
}
