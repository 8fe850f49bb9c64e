/*
 * Describes one image overlay placed in a sub-window: its image path, its offset and its blending
 * and colour-key settings. Each visual setting has a public setter that also raises a matching Has
 * flag. UpdateImageOverlayInfo then merges only the flagged values from another instance, and
 * ShouldSerialize keeps the flags out of saved data. AnalyzeBlendingOptions folds InverseSCKFlag
 * into BlendingType. GetImageName, GetSrcColorKeyRange and ShouldDisplaySrcColorKeyRange produce
 * values for display or output. OnDeserializing supplies defaults for the two optional members
 * when they arrive as null.
 */
namespace NorreTra.Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class ImageOverlayInfo : ICloneable
    {
        /// <summary>
        /// subWindowID and isDisplayed are runtime-only: NonSerialized and without DataMember, so
        /// they stay out of saved data, though MemberwiseClone in Clone still copies them.
        /// </summary>
        [NonSerialized]
        public int subWindowID;
        [NonSerialized]
        public bool isDisplayed;

        /// <summary>
        /// Backing store for InverseSCKFlag; AnalyzeBlendingOptions reads it to decide which way to
        /// convert blendingType.
        /// </summary>
        private InverseSCKFlag inverseSCKFlag;

        /// <summary>
        /// Assigns the lowercase private backing properties rather than the public setters, so
        /// every Has flag stays false; the explicit false assignments below only restate that.
        /// Alpha starts at 255 and every colour key starts at 0.
        /// </summary>
        public ImageOverlayInfo()
        {
            ImageName = null;
            this.IsImageNameEnteredByUser = false;
            this.blendingType = BlendingType.Default;
            this.alpha = 255;
            this.srcColorKey = 0;
            this.srcColorKeyLow = 0;
            this.srcColorKeyHigh = 0;
            this.dstColorKey = 0;
            this.inverseSCKFlag = InverseSCKFlag.Default;
            this.isDisplayed = false;

            Offset = new Point<int>(0, 0);
            this.subWindowID = 0;

            HasBlendingType = false;
            HasAlpha = false;
            HasSrcColorKey = false;
            HasSrcColorKeyRange = false;
            HasDstColorKey = false;
            HasInverseSCKFlag = false;
        }

        // Position
        [DataMember(IsRequired = true)]
        public Point<int> Offset { get; set; }

        // Image Name is the full path or empty
        [DataMember(IsRequired = true)]
        public string ImageName { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsImageNameEnteredByUser { get; set; }


        /// <summary>
        /// Private backing properties: writing them directly bypasses the Has flags, which the
        /// constructor and AnalyzeBlendingOptions rely on so that they do not mark values as
        /// user-set.
        /// </summary>
        private BlendingType blendingType { get; set; }
        private int alpha { get; set; }
        private int srcColorKey { get; set; }
        private int srcColorKeyLow { get; set; }
        private int srcColorKeyHigh { get; set; }
        private int dstColorKey { get; set; }



        /// <summary>
        /// Each flag becomes true once the matching public setter runs, even if the value assigned
        /// equals the default; UpdateImageOverlayInfo copies only flagged values.
        /// </summary>
        public bool HasBlendingType { get; set; }
        public bool HasAlpha { get; set; }
        public bool HasSrcColorKey { get; set; }
        public bool HasSrcColorKeyRange { get; set; }
        public bool HasDstColorKey { get; set; }
        public bool HasInverseSCKFlag { get; set; }


        // Visual / Rendering Parameters
        [DataMember(IsRequired = true)]
        public BlendingType BlendingType
        {
            get { return this.blendingType; }
            set
            {
                this.blendingType = value;
                HasBlendingType = true;
            }
        }

        [DataMember(IsRequired = true)]
        public int Alpha
        {
            get { return this.alpha; }
            set
            {
                this.alpha = value;
                HasAlpha = true;
            }
        }

        [DataMember(IsRequired = true)]
        public int SrcColorKey
        {
            get { return this.srcColorKey; }
            set
            {
                this.srcColorKey = value;
                HasSrcColorKey = true;
            }
        }

        /// <summary>
        /// Low and High share HasSrcColorKeyRange, so setting either bound alone marks the whole
        /// range as set.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int SrcColorKeyLow
        {
            get { return this.srcColorKeyLow; }
            set
            {
                this.srcColorKeyLow = value;
                HasSrcColorKeyRange = true;
            }
        }

        [DataMember(IsRequired = true)]
        public int SrcColorKeyHigh
        {
            get { return this.srcColorKeyHigh; }
            set
            {
                this.srcColorKeyHigh = value;
                HasSrcColorKeyRange = true;
            }
        }

        /// <summary>
        /// Optional in the contract, unlike its neighbours; OnDeserializing turns a null incoming
        /// value into 0 without raising HasDstColorKey.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int DstColorKey
        {
            get { return this.dstColorKey; }
            set
            {
                this.dstColorKey = value;
                HasDstColorKey = true;
            }
        }

        [DataMember(IsRequired = true)]
        public InverseSCKFlag InverseSCKFlag
        {
            get { return this.inverseSCKFlag; }
            set 
            {
                this.inverseSCKFlag = value;
                HasInverseSCKFlag = true;
            }
        }

        /**
         * \brief Check that image overlay is OK to save in config file or send in OPX mode
         */
        public bool IsInfosValid()
        {
            // Returns false for alpha outside 0..255, whenever NorreTraCapsListGenerator.IsOPX()
            // returns true, and whenever DstColorKey went through its setter, even with 0. For
            // example, alpha 300 gives false, while alpha 128 with no DstColorKey set and IsOPX
            // false gives true.
            if (this.alpha < 0 || this.alpha > 255 || NorreTraCapsListGenerator.IsOPX() || this.HasDstColorKey)
            {
                return false;
            }

            return true;
        }

        /**
         * \brief Get proper Blending Type from Inverse SCK Flag
         */
        public void AnalyzeBlendingOptions()
        {
            // With the flag ON, the four plain colour-key types become their Inverse forms, and
            // with it OFF they revert. Any other blending type, or a Default flag, is left as it
            // is. Calling this twice gives the same result, and because it writes the backing
            // property, HasBlendingType is not changed.
            if (this.inverseSCKFlag == InverseSCKFlag.ON)
            {
                switch (blendingType)
                {
                    case BlendingType.SrcColorKey:
                        this.blendingType = BlendingType.InverseSrcColorKey;
                        break;
                    case BlendingType.SrcColorKeyRange:
                        this.blendingType = BlendingType.InverseSrcColorKeyRange;
                        break;
                    case BlendingType.SrcColorKeyAlpha:
                        this.blendingType = BlendingType.InverseSrcColorKeyAlpha;
                        break;
                    case BlendingType.SrcColorKeyRangeAlpha:
                        this.blendingType = BlendingType.InverseSrcColorKeyRangeAlpha;
                        break;
                    default:
                        break;
                }
            }
            else if (this.inverseSCKFlag == InverseSCKFlag.OFF)
            {
                switch (blendingType)
                {
                    case BlendingType.InverseSrcColorKey:
                        this.blendingType = BlendingType.SrcColorKey;
                        break;
                    case BlendingType.InverseSrcColorKeyRange:
                        this.blendingType = BlendingType.SrcColorKeyRange;
                        break;
                    case BlendingType.InverseSrcColorKeyAlpha:
                        this.blendingType = BlendingType.SrcColorKeyAlpha;
                        break;
                    case BlendingType.InverseSrcColorKeyRangeAlpha:
                        this.blendingType = BlendingType.SrcColorKeyRangeAlpha;
                        break;
                    default:
                        break;
                }
            }
        }

        // Allow us not to serialize all the Has params
        public bool? ShouldSerialize(string fieldName)
        {
            // Any member whose name starts with "Has" is reported as not to be written and
            // everything else as written; null is never returned.
            if (fieldName.StartsWith("Has"))
            {
                return false;
            }

            return true;
        }

        /**
         * \brief Update image positions and visual parameters of subwindow
         */
        public void UpdateImageOverlayInfo(ImageOverlayInfo newInfo)
        {
            // These three are copied unconditionally. Offset is assigned by reference, so
            // afterwards both objects share one Point until either is given a new one.
            this.ImageName = newInfo.ImageName;
            this.Offset = newInfo.Offset;
            this.IsImageNameEnteredByUser = newInfo.IsImageNameEnteredByUser;

            // Look for visual params in NEW info
            if (newInfo.HasBlendingType)
            {
                // Visual parameters are taken only where newInfo flags them. The public setters
                // used here raise the same flags on this object. DstColorKey is not transferred by
                // this method.
                this.BlendingType = newInfo.BlendingType;
            }
            if (newInfo.HasAlpha)
            {
                this.Alpha = newInfo.Alpha;
            }
            if (newInfo.HasSrcColorKey)
            {
                this.SrcColorKey = newInfo.SrcColorKey;
            }
            if (newInfo.HasSrcColorKeyRange)
            {
                // Both bounds are copied together under the shared range flag, so a range set on
                // newInfo arrives here whole.
                this.SrcColorKeyLow = newInfo.SrcColorKeyLow;
                this.SrcColorKeyHigh = newInfo.srcColorKeyHigh;
            }
            if (newInfo.HasInverseSCKFlag)
            {
                this.InverseSCKFlag = newInfo.InverseSCKFlag;
            }
        }

        /**
         * This function should remove the ImagesRepo from any ImageName
         * if ImageName !isEnteredByUser
         */
        public string GetImageName()
        {
            // The images directory comes from a platform-dependent lookup and is compared as a
            // plain string prefix.
            string imgFolderRepo = NorreTraUtils.GetImagesDirLocation(Environment.OSVersion.Platform);

            string retImageName;

            // When IsImageNameEnteredByUser is false, ImageName must be non-null, since StartsWith
            // is called on it. A user-entered name is returned untouched even if it lies inside
            // the images directory.
            if (!this.IsImageNameEnteredByUser && ImageName.StartsWith(imgFolderRepo))
            {
                // The +1 also drops the separator after the directory. For example, directory
                // "/imgs" and name "/imgs/a.png" give "a.png".
                retImageName = ImageName.Substring(imgFolderRepo.Length + 1);
            }
            else
            {
                retImageName = ImageName;
            }

            return retImageName;
        }

        /**
         * \brief Get string representation of Source Color Key Range
         * \return \<srcColorKeyLow\> \<srcColorKeyHigh\>
         */
        public string GetSrcColorKeyRange()
        {
            string sckRange = string.Empty;

            // Filter out alpha value
            int keyLow = SrcColorKeyLow & 0x00FFFFFF;
            int keyHigh = SrcColorKeyHigh & 0x00FFFFFF;

            // The mask clears the top byte, so X8 always prints 00 there. For example, low
            // 0xFF112233 and high 0x7F445566 give "0x00112233,0x00445566".
            sckRange = "0x" + keyLow.ToString("X8") + "," + "0x" + keyHigh.ToString("X8");

            return sckRange;
        }

        /**
         * \brief Check if Source Color Key Range should be displayed based
         * on Blending Type.
         */
        public bool ShouldDisplaySrcColorKeyRange()
        {
            // True for all eight colour-key types, plain or Inverse and single key or range, and
            // false for every other blending type, such as Default.
            return this.BlendingType == BlendingType.SrcColorKeyRange
                || this.BlendingType == BlendingType.SrcColorKeyRangeAlpha
                || this.BlendingType == BlendingType.SrcColorKey
                || this.BlendingType == BlendingType.SrcColorKeyAlpha
                || this.BlendingType == BlendingType.InverseSrcColorKeyRange
                || this.BlendingType == BlendingType.InverseSrcColorKeyRangeAlpha
                || this.BlendingType == BlendingType.InverseSrcColorKey
                || this.BlendingType == BlendingType.InverseSrcColorKeyAlpha;
        }

        public object OnDeserializing(string fieldName, object value)
        {
            // Names are matched ignoring case. A null value for DstColorKey or
            // IsImageNameEnteredByUser becomes 0 or false and that value is returned; every other
            // value passes through unchanged.
            if (fieldName.Equals("DstColorKey", StringComparison.InvariantCultureIgnoreCase) && value == null)
            {
                this.dstColorKey = 0;
                return this.dstColorKey;
            }

            if (fieldName.Equals("IsImageNameEnteredByUser", StringComparison.InvariantCultureIgnoreCase) && value == null)
            {
                this.IsImageNameEnteredByUser = false;
                return this.IsImageNameEnteredByUser;
            }

            return value;
        }

        public object Clone()
        {
            // MemberwiseClone copies every field, including the flags and runtime-only fields.
            // Offset is then replaced by a fresh Point so the clone's position is independent;
            // ImageName is an immutable string and can be shared.
            ImageOverlayInfo imgOverlayInfo = (ImageOverlayInfo)this.MemberwiseClone();
            if (this.Offset != null)
            {
                imgOverlayInfo.Offset = new Point<int>(this.Offset);
            }
            return imgOverlayInfo;
        }
    }
}
