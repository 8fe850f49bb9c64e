/*
 * Passes the controller's encoder and recording requests to the native VwLib H.264 encoder, board,
 * device and file-output functions. Most methods first reject a zero encoder ID or a null
 * argument. They then map the controller's enums and value types onto native enums and structs and
 * make one or a few native calls, and any native status other than VW_STAT_OK ends the method with
 * VideoWallResult.Failed. Each setter pushes a single encoder parameter, while GetEncoderSettings
 * reads the whole native parameter block in one call and maps it back the other way. StartEncoder
 * reads the encoder's status before starting it and polls until encoding begins. CreateRecording
 * writes the new recording's ID into the RecordingInfo it is given, and RecordingSetSource takes
 * that ID later.
 */
using NorreTra.Common;
using NorreTra.VideowallController.VideoWallLibraries;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using System;

namespace NorreTra.VideowallController.Libraries
{
    public partial class VwVideoWallWindows : VwVideoWallBase
    {
        /// <summary>
        /// Gets the serial number of video wall device connected to an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="deviceSerialNumber">Reference to the serial number.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderGetDeviceSerialNumber(uint encoderID, ref string deviceSerialNumber)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            uint boardID = UInt32.MinValue;
            // The encoder has no serial number of its own, so its parent board ID is looked up
            // first and that board's info is read next; the order matters because the second call
            // needs boardID. On any failure deviceSerialNumber keeps the value the caller passed
            // in.
            result = VwLib.VwH264Enc_GetParentDevice(encoderID, ref boardID);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            VwLib.VwBoardInfo boardInfo = new VwLib.VwBoardInfo();
            result = VwLib.VwBoard_GetInfo(boardID, ref boardInfo);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            // szSerialNumber is a fixed-size character buffer, so the new string holds the whole
            // buffer, including any NUL padding after the text.
            deviceSerialNumber = new string(boardInfo.szSerialNumber);
            // Every NUL character is removed, not only trailing ones; for example a buffer holding
            // "AB12" followed by four NULs becomes "AB12".
            deviceSerialNumber = deviceSerialNumber.Replace("\0", String.Empty);
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the source region of an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="region">Source region on the desktop.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetSourceRegion(uint encoderID, Rectangle region)
        {
            // These checks fail before any native call is made, so the encoder's current region is
            // left as it was.
            if (encoderID == 0 || region == null)
            {
                return VideoWallResult.Failed;
            }
            VwStatus resultFile = VwStatus.VW_STAT_OK;
            // srcRegion starts with all four margins at zero. If region has a zero or negative
            // width or height, the block below is skipped and these zeros are sent, which in
            // exclude mode cuts nothing from the source.
            VwRectF srcRegion = new VwRectF();

            if (region.Width > 0 && region.Height > 0)
            {
                uint srcWidth = 0;
                uint srcHeight = 0;
                VwH264EncParams encoderParameters = new VwH264EncParams();

                // The source size is not passed in, so the encoder's current parameters are read
                // to find the device that feeds it (hSrcID).
                resultFile = VwLib.VwH264Enc_GetParams(encoderID, ref encoderParameters);
                if (resultFile != VwStatus.VW_STAT_OK)
                {
                    return VideoWallResult.Failed;
                }

                VwLib.VwDeviceType type = VwLib.VwDeviceType.VW_DEVICE_UNKNOWN;
                resultFile = VwLib.VwDevice_GetType(encoderParameters.hSrcID, ref type);
                // Only a video-input source is accepted here; if the encoder is fed by any other
                // device type, the method fails without changing the region.
                if (resultFile != VwStatus.VW_STAT_OK || type != VwLib.VwDeviceType.VW_DEVICE_VIDEO_IN)
                {
                    return VideoWallResult.Failed;
                }

                VwVideoMode vwVideoMode = new VwVideoMode();
                // The video mode gives the source's current width and height in pixels, and the
                // right and bottom margins are measured from them.
                resultFile = VwLib.VwVideoStream_GetVideoMode(encoderParameters.hSrcID, ref vwVideoMode);
                if (resultFile != VwStatus.VW_STAT_OK)
                {
                    return VideoWallResult.Failed;
                }
                srcWidth = vwVideoMode.uiWidth;
                srcHeight = vwVideoMode.uiHeight;

                // The hardware region is given in exclude mode, so each field is a margin cut from
                // that edge of the source, not a coordinate. If the region passes the
                // right or bottom edge, that axis's margins stay zero and nothing is cut on it.
                // For example, with a 1920-wide source and Left 100, Right 1820, the margins are
                // fLeft 100 and fRight 100.
                if (region.Right > srcWidth)
                    srcWidth = 0;
                if (region.Bottom > srcHeight)
                    srcHeight = 0;

                if (srcWidth != 0)
                {
                    // Left and Top can be used directly as margins because they are already
                    // distances from the left and top edges of the source.
                    srcRegion.fLeft = (int)region.Left;
                    // srcWidth here is not less than region.Right, because larger values
                    // were cleared above. So the subtraction cannot wrap around the unsigned
                    // range.
                    srcRegion.fRight = (int)(srcWidth - region.Right);
                }
                if (srcHeight != 0)
                {
                    srcRegion.fTop = (int)region.Top;
                    // For example, a 1080-high source with Top 40 and Bottom 1040 gives fTop 40
                    // and fBottom 40.
                    srcRegion.fBottom = (int)(srcHeight - region.Bottom);
                }
            }
            // This call also runs when the region was empty, so an empty region resets the encoder
            // to the full source rather than leaving the old region.
            resultFile = VwLib.VwH264Enc_SetSrcRegion(encoderID, VwRegionMode.VW_REGION_MODE_EXCLUDE, ref srcRegion);
            if (resultFile != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the frame size of an encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="frameSize">Size to set a size for a frame.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetFrameSize(uint encoderID, Size frameSize)
        {
            // A zero ID or null size fails before the native call.
            if (encoderID == 0 || frameSize == null)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            VwSize resolution = new VwSize();
            // The size is sent as the encoder's output resolution with no range check in this
            // method; GetEncoderSettings reads the same values back from oResolution as FrameSize.
            resolution.uWidth = (uint)frameSize.Width;
            resolution.uHeight = (uint)frameSize.Height;

            result = VwLib.VwH264Enc_SetResolution(encoderID, ref resolution);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the rate control mode of an encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="rateControlMode">Specifies the encoding rate control mode.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetRateControlMode(uint encoderID, RateControlMode rateControlMode)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            // controlMode starts at an out-of-range value, but every case below either assigns a
            // real mode or returns Failed, so that value never reaches the native call.
            VwH264RateControlMode controlMode = (VwH264RateControlMode)Int32.MaxValue;

            switch (rateControlMode)
            {
                case RateControlMode.Constant:
                    controlMode = VwH264RateControlMode.VW_H264_RC_MODE_CBR;
                    break;
                case RateControlMode.Variable:
                    controlMode = VwH264RateControlMode.VW_H264_RC_MODE_VBR;
                    break;
                // Null maps to constant-QP mode. GetEncoderSettings maps every mode other than VBR
                // and CBR back to Null, so this setting reads back as Null.
                case RateControlMode.Null:
                    controlMode = VwH264RateControlMode.VW_H264_RC_MODE_QP;
                    break;
                default:
                    // Any other enum value fails before the native call.
                    return VideoWallResult.Failed;
            }

            result = VwLib.VwH264Enc_SetRateControlMode(encoderID, controlMode);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the target bit rate of an encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="targetBitRate">Sets the target bit rate in bits per second.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetTargetBitRate(uint encoderID, uint targetBitRate)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            // The rate in bits per second is passed unchanged, with no range check in this method;
            // GetEncoderSettings reads it back as TargetBitRate.
            result = VwLib.VwH264Enc_SetTargetBitRate(encoderID, targetBitRate);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the maximum bit rate of an encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="maxBitRate">Sets the maximum bit rate in bits per second.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetMaxBitRate(uint encoderID, uint maxBitRate)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            // Same units as the target rate; the value is passed unchanged and read back by
            // GetEncoderSettings as MaxBitRate.
            result = VwLib.VwH264Enc_SetMaxBitRate(encoderID, maxBitRate);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the quantization parameter of an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="qp">Sets the quantization parameter used in variable rate mode.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetQP(uint encoderID, MinMax qp)
        {
            if (encoderID == 0 || qp == null)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            // A missing bound is replaced by Int32.MaxValue and sent as is. For example, a MinMax
            // with Minimum 20 and no Maximum sends (20, Int32.MaxValue).
            Int32 minQP = qp.Minimum ?? Int32.MaxValue;
            Int32 maxQP = qp.Maximum ?? Int32.MaxValue;

            result = VwLib.VwH264Enc_SetQP(encoderID, minQP, maxQP);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the h.264 profile of an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="profile">Specifies the H.264 profile used.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetProfile(uint encoderID, H264Profile profile)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            // encProfile starts at an out-of-range value; each case either sets a real profile or
            // returns Failed, so that value is never sent.
            VwH264Profile encProfile = (VwH264Profile)Int32.MaxValue;

            switch (profile)
            {
                case H264Profile.CQP:
                    encProfile = VwH264Profile.VW_H264_PROFILE_CQP;
                    break;
                case H264Profile.Constrained_Baseline:
                    // Constrained_Baseline is sent as the native BASELINE profile, and
                    // GetEncoderSettings maps BASELINE back to Constrained_Baseline.
                    encProfile = VwH264Profile.VW_H264_PROFILE_BASELINE;
                    break;
                case H264Profile.Main:
                    encProfile = VwH264Profile.VW_H264_PROFILE_MAIN;
                    break;
                case H264Profile.High:
                    encProfile = VwH264Profile.VW_H264_PROFILE_HIGH;
                    break;
                case H264Profile.High10:
                    encProfile = VwH264Profile.VW_H264_PROFILE_HIGH10;
                    break;
                case H264Profile.High422:
                    encProfile = VwH264Profile.VW_H264_PROFILE_HIGH422;
                    break;
                case H264Profile.High444:
                    encProfile = VwH264Profile.VW_H264_PROFILE_HIGH444;
                    break;
                case H264Profile.High_CAVLC_444_Intra:
                    encProfile = VwH264Profile.VW_H264_PROFILE_CAVLC444;
                    break;
                default:
                    // Unlisted profiles fail before the native call.
                    return VideoWallResult.Failed;
            }
            result = VwLib.VwH264Enc_SetProfile(encoderID, encProfile);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the GOP period of an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="gop">Represent the exact or minimal distance between 2 consecutive GOPs (Group of Pictures).</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetGOP(uint encoderID, Gop gop)
        {
            if (encoderID == 0 || gop == null)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            // A missing period becomes 0. For example, a Gop with IPeriod 30 and no PPeriod sends
            // (30, 0).
            uint iPeriod = (uint)(gop.IPeriod ?? 0);
            uint pPeriod = (uint)(gop.PPeriod ?? 0);

            result = VwLib.VwH264Enc_SetGopStructure(encoderID, iPeriod, pPeriod);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the bit depth of an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="bitDepth">Specifies the bit depth which the encoder supports.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetBitDepth(uint encoderID, uint bitDepth)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            VwBitDepth eEncDepth = (VwBitDepth)0;

            // The number is compared with the numeric values of the two VwBitDepth members; any
            // other value fails before a native call. GetEncoderSettings reports 8 or 10.
            switch (bitDepth)
            {
                case (uint)VwBitDepth.VW_BITDEPTH_8:
                    eEncDepth = VwBitDepth.VW_BITDEPTH_8;
                    break;
                case (uint)VwBitDepth.VW_BITDEPTH_10:
                    eEncDepth = VwBitDepth.VW_BITDEPTH_10;
                    break;
                default:
                    return VideoWallResult.Failed;
            }

            result = VwLib.VwH264Enc_SetBitDepth(encoderID, eEncDepth);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the chroma sampling format of an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="chroma">Specifies the input pixel chroma subsampling format.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetChroma(uint encoderID, ColorDecimationFormat chroma)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            VwChromaSubsampling encChroma = (VwChromaSubsampling)0;

            switch (chroma)
            {
                case ColorDecimationFormat.YCbCr444:
                    encChroma = VwChromaSubsampling.VW_CHROMASS_444;
                    break;
                case ColorDecimationFormat.YCbCr420:
                // YCbCr420 and RGB420 both become native 4:2:0, so the choice between them is not
                // kept; GetEncoderSettings reads native 4:2:0 back as YCbCr420.
                case ColorDecimationFormat.RGB420:
                    encChroma = VwChromaSubsampling.VW_CHROMASS_420;
                    break;
                case ColorDecimationFormat.YCbCr422:
                    encChroma = VwChromaSubsampling.VW_CHROMASS_422;
                    break;
                default:
                    // Any other format fails before the native call, including Yuv411, which
                    // GetEncoderSettings can report for native 4:1:1.
                    return VideoWallResult.Failed;
            }

            result = VwLib.VwH264Enc_SetChromaSubsampling(encoderID, encChroma);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the embedded frame rate for an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="frameRate">Specify the embedded frame rate in frames per second.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetFrameRate(uint encoderID, float frameRate)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            VwRatio frameRateRatio = new VwRatio();
            // The rate is first rounded to two decimal places, so any finer digits are dropped
            // before conversion.
            float value = (float)(Math.Round((float)frameRate * 100) / 100);
            // The rate is stored as a fixed-point ratio with denominator 2^20. For example, 25.004
            // rounds to 25.00 and gives 26214400 / 1048576; GetEncoderSettings divides these two
            // numbers to get the rate back.
            frameRateRatio.uiNum = (uint)Math.Round(value * 1024 * 1024);
            frameRateRatio.uiDenum = 1024 * 1024;

            result = VwLib.VwH264Enc_SetFrameRate(encoderID, ref frameRateRatio);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the encoding mode of an encoder.
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="encodingMode">Specify the embedded encoding mode.</param>
        /// <returns></returns>
        public override VideoWallResult EncoderSetEncodingMode(uint encoderID, EncodingMode encodingMode)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            // Each case below overwrites this initial value, and unlisted modes return before the
            // native call.
            VwH264EncodeMode encMode = (VwH264EncodeMode)0;

            switch (encodingMode)
            {
                case EncodingMode.Normal:
                    encMode = VwH264EncodeMode.VW_H264_ENCODE_NORMAL;
                    break;
                case EncodingMode.Fast:
                    encMode = VwH264EncodeMode.VW_H264_ENCODE_FAST;
                    break;
                case EncodingMode.VeryFast:
                    encMode = VwH264EncodeMode.VW_H264_ENCODE_VERY_FAST;
                    break;
                case EncodingMode.Longterm:
                    encMode = VwH264EncodeMode.VW_H264_ENCODE_LONG_TERM;
                    break;
                default:
                    return VideoWallResult.Failed;
            }
            // The four controller modes map one-to-one onto the native encode modes, and
            // GetEncoderSettings maps them back the same way.
            result = VwLib.VwH264Enc_SetEncodeMode(encoderID, encMode);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Gets the a specific encoder settings.
        /// </summary>
        /// <param name="encoderInfo">Reference to encoder settings.</param>
        /// <returns></returns>
        public override VideoWallResult GetEncoderSettings (ref EncoderInfo encoderInfo)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            // encoderInfo is both input and output: EncoderID and DeskCapID are read from it, and
            // the fields below are overwritten with the encoder's current settings.
            if (encoderInfo == null || encoderInfo.EncoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwH264EncParams encodeParams = new VwH264EncParams();

            // A single call reads the full native parameter block. Every field set below comes
            // from encodeParams, except the region of a desktop-capture encoder.
            result = VwLib.VwH264Enc_GetParams(encoderInfo.EncoderID, ref encodeParams);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }

            //Region
            if (encoderInfo.DeskCapID != 0)
            {
                // A non-zero DeskCapID means the encoder is fed by desktop capture, so the region
                // comes from the capture rectangle and not from the encoder's margins.
                VwRect desktopCaptureRegion = new VwRect();
                result = VwLib.VwDeskCap_GetRect(encoderInfo.DeskCapID, ref desktopCaptureRegion);
                if (result != VwStatus.VW_STAT_OK)
                {
                    return VideoWallResult.Failed;
                }

                // For desktop capture sources, the desktop offset is subtracted from all four edges
                // to give coordinates relative to the desktop.
                NorreTra.Common.Rectangle encoderSourceRegion = new NorreTra.Common.Rectangle(
                    desktopCaptureRegion.iLeft - desktopOffSet.X, desktopCaptureRegion.iTop - desktopOffSet.Y,
                    desktopCaptureRegion.iRight - desktopOffSet.X, desktopCaptureRegion.iBottom - desktopOffSet.Y);
                // For example, a capture left edge of 2000 with desktopOffSet.X of 80 gives a Left
                // of 1920. This branch does not use the video mode and does not check the source
                // type.
                encoderInfo.Region = encoderSourceRegion;
            }
            else
            {
                // For any other source, the stored margins are turned back into edges using the
                // source's current resolution. This is the reverse of EncoderSetSourceRegion.
                Rectangle sourceRegion = new Rectangle();
                uint sourceHeight = 0;
                uint sourceWidth = 0;
                VwVideoMode vwVideoMode = new VwVideoMode();
                result = VwLib.VwVideoStream_GetVideoMode(encodeParams.hSrcID, ref vwVideoMode);
                if (result != VwStatus.VW_STAT_OK)
                {
                    return VideoWallResult.Failed;
                }
                sourceWidth = vwVideoMode.uiWidth;
                sourceHeight = vwVideoMode.uiHeight;

                // oSrcRegion holds the exclude-mode margins last set on the encoder.
                VwRectF rc = encodeParams.oSrcRegion;
                sourceRegion.Left = (int)rc.fLeft;
                sourceRegion.Top = (int)rc.fTop;
                // With all four margins zero, Right and Bottom change only if the new Rectangle's
                // own Right or Bottom is non-zero and differs from the source size, and then they
                // take the zero margins. Otherwise the rectangle is returned as constructed, with
                // Left and Top 0.
                if (rc.fLeft == 0 && rc.fTop == 0 && rc.fRight == 0 && rc.fBottom == 0)
                {
                    if ((sourceRegion.Right != 0 && sourceRegion.Right != sourceWidth) ||
                       (sourceRegion.Bottom != 0 && sourceRegion.Bottom != sourceHeight))
                    {
                        sourceRegion.Right = (int)rc.fRight;
                        sourceRegion.Bottom = (int)rc.fBottom;
                    }
                }
                else
                {
                    // Each edge is the source size minus the margin; for example, width 1920 and
                    // fRight 100 give Right 1820. Both operands are cast to int, so the result
                    // stays signed.
                    sourceRegion.Right = ((int)sourceWidth - (int)rc.fRight);
                    sourceRegion.Bottom = ((int)sourceHeight - (int)rc.fBottom);
                }
                encoderInfo.Region = sourceRegion;
            }
            //FrameSize
            encoderInfo.FrameSize = new Size(encodeParams.oResolution.uWidth, encodeParams.oResolution.uHeight);

            //RateControlMode
            encoderInfo.RateControlMode = encodeParams.eRateControlMode == VwH264RateControlMode.VW_H264_RC_MODE_VBR ?
                RateControlMode.Variable : encodeParams.eRateControlMode == VwH264RateControlMode.VW_H264_RC_MODE_CBR ?
                RateControlMode.Constant : RateControlMode.Null;

            //H264Profile
            switch (encodeParams.eProfile)
            {
                // This is the reverse of EncoderSetProfile. Native CQP and any unrecognised
                // profile both read back as CQP.
                case VwH264Profile.VW_H264_PROFILE_BASELINE:
                    encoderInfo.Profile = H264Profile.Constrained_Baseline;
                    break;
                case VwH264Profile.VW_H264_PROFILE_MAIN:
                    encoderInfo.Profile = H264Profile.Main;
                    break;
                case VwH264Profile.VW_H264_PROFILE_HIGH:
                    encoderInfo.Profile = H264Profile.High;
                    break;
                case VwH264Profile.VW_H264_PROFILE_HIGH10:
                    encoderInfo.Profile = H264Profile.High10;
                    break;
                case VwH264Profile.VW_H264_PROFILE_HIGH422:
                    encoderInfo.Profile = H264Profile.High422;
                    break;
                case VwH264Profile.VW_H264_PROFILE_HIGH444:
                    encoderInfo.Profile = H264Profile.High444;
                    break;
                case VwH264Profile.VW_H264_PROFILE_CAVLC444:
                    encoderInfo.Profile = H264Profile.High_CAVLC_444_Intra;
                    break;
                case VwH264Profile.VW_H264_PROFILE_CQP:
                default:
                    encoderInfo.Profile = H264Profile.CQP;
                    break;
            }

            //Chroma
            switch (encodeParams.eChromaSubSampling)
            {
                // Native 4:1:1 reads as Yuv411, which EncoderSetChroma does not accept. 420_A and
                // any unrecognised value read as RGB420.
                case VwChromaSubsampling.VW_CHROMASS_411:
                    encoderInfo.Chroma = ColorDecimationFormat.Yuv411;
                    break;
                case VwChromaSubsampling.VW_CHROMASS_420:
                    encoderInfo.Chroma = ColorDecimationFormat.YCbCr420;
                    break;
                case VwChromaSubsampling.VW_CHROMASS_422:
                    encoderInfo.Chroma = ColorDecimationFormat.YCbCr422;
                    break;
                case VwChromaSubsampling.VW_CHROMASS_444:
                    encoderInfo.Chroma = ColorDecimationFormat.YCbCr444;
                    break;
                case VwChromaSubsampling.VW_CHROMASS_420_A:
                default:
                    encoderInfo.Chroma = ColorDecimationFormat.RGB420;
                    break;
            }

            //EncodeMode
            switch (encodeParams.eEncodeMode)
            {
                // An unrecognised native mode reads back as Normal, the same as
                // VW_H264_ENCODE_NORMAL.
                case VwH264EncodeMode.VW_H264_ENCODE_NORMAL:
                    encoderInfo.EncodeMode = EncodingMode.Normal;
                    break;
                case VwH264EncodeMode.VW_H264_ENCODE_FAST:
                    encoderInfo.EncodeMode = EncodingMode.Fast;
                    break;
                case VwH264EncodeMode.VW_H264_ENCODE_VERY_FAST:
                    encoderInfo.EncodeMode = EncodingMode.VeryFast;
                    break;
                case VwH264EncodeMode.VW_H264_ENCODE_LONG_TERM:
                    encoderInfo.EncodeMode = EncodingMode.Longterm;
                    break;
                default:
                    encoderInfo.EncodeMode = EncodingMode.Normal;
                    break;
            }

            encoderInfo.TargetBitRate = encodeParams.uiTargetBitRate;
            encoderInfo.MaxBitRate = encodeParams.uiMaxBitRate;
            // The ratio is divided in double and then narrowed to float; for example, 26214400 /
            // 1048576 gives 25.0.
            encoderInfo.FrameRate = (float)((double)encodeParams.oFrameRate.uiNum / encodeParams.oFrameRate.uiDenum);
            // Any native depth other than 8 is reported as 10.
            encoderInfo.BitDepth = encodeParams.eBitDepth==VwBitDepth.VW_BITDEPTH_8 ? 8 : (uint)10;
            // The native fields are wrapped in the controller's types in the order I-period,
            // P-period, and then minimum QP, maximum QP.
            encoderInfo.GOP = new Gop(encodeParams.uiIPeriod, encodeParams.uiPPeriod);
            encoderInfo.Quantization = new MinMax(encodeParams.iMinQP, encodeParams.iMaxQP);

            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the source of an encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <param name="sourceID">ID of the source device.</param>
        /// <returns></returns>
        public override VideoWallResult SetEncoderSource(uint encoderID, uint sourceID)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            // Only the encoder ID is checked; sourceID is passed to the native call as given.
            result = VwLib.VwH264Enc_SetSource(encoderID, sourceID);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Starts encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <returns></returns>
        public override VideoWallResult StartEncoder(uint encoderID)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwH264EncStatus encStatus = VwH264EncStatus.VW_H264_UNKNOWN;

            // The status is read first so that an encoder that is already running is not started a
            // second time.
            result = VwLib.VwH264Enc_GetStatus(encoderID, ref encStatus);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }

            // An encoder waiting for a new buffer counts as already running, so Success is
            // returned without calling Start.
            if (encStatus == VwH264EncStatus.VW_H264_ENCODING ||
                encStatus == VwH264EncStatus.VW_H264_WAIT_NEW_BUFFER)
            {
                return VideoWallResult.Success;
            }
            else if (encStatus == VwH264EncStatus.VW_H264_STOPPED)
            {
                // Start is called only from the stopped state.
                result = VwLib.VwH264Enc_Start(encoderID);
                if (result != VwStatus.VW_STAT_OK)
                {
                    return VideoWallResult.Failed;
                }
                // The status is polled up to 10 times with 500 ms pauses. When encoding never
                // begins, all ten checks sleep, so the calling thread is blocked for about 5
                // seconds.
                uint count = 10;
                bool isEncoding = false;
                for (uint i = 0; !isEncoding && i < count; i++)
                {
                    result = VwLib.VwH264Enc_GetStatus(encoderID, ref encStatus);
                    if (result != VwStatus.VW_STAT_OK)
                    {
                        return VideoWallResult.Failed;
                    }
                    if (encStatus == VwH264EncStatus.VW_H264_ENCODING)
                    {
                        isEncoding = true;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
                // If no check saw the ENCODING state, the method returns Failed and makes no
                // further native call.
                if (!isEncoding)
                {
                    return VideoWallResult.Failed;
                }
                return VideoWallResult.Success;
            }
            // Any other status, such as VW_H264_UNKNOWN, fails without calling Start.
            return VideoWallResult.Failed;
        }

        /// <summary>
        /// Stop encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <returns></returns>
        public override VideoWallResult StopEncoder(uint encoderID)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            // Stop is called without reading the status first, unlike StartEncoder, so the result
            // is whatever the native call reports for the encoder's current state.
            result = VwLib.VwH264Enc_Stop(encoderID);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Destroys encoder
        /// </summary>
        /// <param name="encoderID">The unique id of encoder.</param>
        /// <returns></returns>
        public override VideoWallResult DestroyEncoder(uint encoderID)
        {
            if (encoderID == 0)
            {
                return VideoWallResult.Failed;
            }
            VwStatus result = VwStatus.VW_STAT_OK;
            // Only Destroy is called here; this method does not stop the encoder first.
            result = VwLib.VwH264Enc_Destroy(encoderID);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Creates new output file-stream for a recording.
        /// </summary>
        /// <param name="recordingInfo">Reference to recording settings.</param>
        /// <returns></returns>
        public override VideoWallResult CreateRecording(RecordingInfo recordingInfo)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            
            // A file name with no extension is used as given.
            string fileName = recordingInfo.FileName;
            if(System.IO.Path.HasExtension(recordingInfo.FileName))
            {
                string extention = System.IO.Path.GetExtension(recordingInfo.FileName);
                // Only an .mp4 extension is accepted, compared without regard to case. For
                // example, "clip.MP4" is accepted and "clip.avi" fails before any native call.
                if (!extention.Equals("." + RecordingExtension.mp4, StringComparison.InvariantCultureIgnoreCase))
                {
                    return VideoWallResult.Failed;
                }
                // The extension is removed because the format is passed separately as MP4. Any
                // directory part in FileName is also dropped, so "sub\clip.mp4" becomes "clip".
                fileName = System.IO.Path.GetFileNameWithoutExtension(recordingInfo.FileName);
            }

            // RecordingID is passed by ref, so the native call writes the new recording's ID into
            // recordingInfo, where the caller can read it and later pass it to RecordingSetSource.
            result = VwLib.VwFileOut_Create(ref recordingInfo.RecordingID, VwFileFormat.VW_FILE_FORMAT_MP4, recordingInfo.FilePath,
                fileName, 0);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Gets the settings for a recording.
        /// </summary>
        /// <param name="recordingInfo">Reference to recording settings.</param>
        /// <returns></returns>
        public override VideoWallResult GetRecordingSettings(ref RecordingInfo recordingInfo)
        {
            if (recordingInfo == null || recordingInfo.RecordingID == 0)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }

        /// <summary>
        /// Sets the source of a recording
        /// </summary>
        /// <param name="recordingID">The unique id of recording.</param>
        /// <param name="sourceID">ID of the source device.</param>
        /// <returns></returns>
        public override VideoWallResult RecordingSetSource(uint recordingID, uint sourceID)
        {
            VwStatus result = VwStatus.VW_STAT_OK;
            // Neither ID is checked in this method; both are passed to the native call as given,
            // and recordingID is the value that CreateRecording wrote into RecordingInfo.
            result = VwLib.VwFileOut_SetVideoSource(recordingID, sourceID);
            if (result != VwStatus.VW_STAT_OK)
            {
                return VideoWallResult.Failed;
            }
            return VideoWallResult.Success;
        }
    }
}
