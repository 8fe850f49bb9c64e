/*
 * Wraps one video-wall encoder and keeps its EncoderInfo configuration in step with the native
 * VideoWall interface reached through SourceFactory. Construction builds a change mask from
 * whichever optional settings are present and applies it. Applying a mask also creates the native
 * encoder when EncoderID is still 0. SetEncoder merges a partial configuration into CurrentInfo
 * and applies the mask of fields it touched; on failure it restores a snapshot and reapplies with
 * ALL. Source lookups go through the EncodingManager's SourceManager, and the handler registers
 * with or unregisters from those sources as its source name changes. Start also records the board
 * serial number, which is then saved to disk.
 */
namespace NorreTra.VideowallController
{
    using System;
    using System.Linq;
    using NorreTra.Common;

    /// <summary>
    /// Starts, stops and releases one native encoder, and owns the native encoder and
    /// desktop-capture IDs stored in CurrentInfo.
    /// </summary>
    public class EncoderHandler
    {
        /// <summary>
        /// Used only to reach SourceManager when GetSource resolves a source name.
        /// </summary>
        private EncodingManager encodingManager;
        /// <summary>
        /// The live configuration, edited in place by SetEncoder and the apply steps. SetEncoder's
        /// revert assigns a different object here, so a caller holding an earlier reference keeps
        /// the object that was replaced.
        /// </summary>
        public EncoderInfo CurrentInfo;

        /// <summary>
        /// Applies the stored settings at once, so the native encoder exists after construction.
        /// The outcome comes back through netAPIresult rather than an exception, so the handler is
        /// created even when applying fails.
        /// </summary>
        public EncoderHandler(EncoderInfo info, EncodingManager encodingMgr, out NorreTraResult netAPIresult)
        {
            // Both null checks below throw, so this value never reaches a caller; every normal
            // return assigns the result of ApplyEncoderSettings.
            netAPIresult = NorreTraResult.WrongCommand;

            if (info == null) 
            {
                throw new Exception("EncoderInfo cannot be null");
            }

            if (encodingMgr == null)
            {
                throw new Exception("EncodingManager cannot be null");
            }

            this.CurrentInfo = info;
            this.encodingManager = encodingMgr;

            // When we start we do not sure if the currently running configuration matches this CurrentInfo.
            // We reset configuration by applying all settings we have in Xml
            netAPIresult = NorreTraResult.Success;

            // SOURCE_NAME_CHANGED is always set, so the source step runs even when no other
            // setting is stored. Example: an info with only TargetBitRate set yields
            // SOURCE_NAME_CHANGED | TARGET_BIT_RATE_CHANGED.
            EncoderChangesFlags opt = EncoderChangesFlags.SOURCE_NAME_CHANGED;

            // Each optional setting that is present adds its flag. Absent settings add nothing,
            // which leaves the native side at whatever it already holds for them.
            if (this.CurrentInfo.Region != null)
            {
                opt |= EncoderChangesFlags.REGION_CHANGED;
            }

            if (this.CurrentInfo.FrameSize != null)
            {
                opt |= EncoderChangesFlags.FRAME_SIZE_CHANGED;
            }

            if (this.CurrentInfo.RateControlMode.HasValue)
            {
                opt |= EncoderChangesFlags.RATE_CONTROL_MODE_CHANGED;
            }

            if (this.CurrentInfo.TargetBitRate.HasValue)
            {
                opt |= EncoderChangesFlags.TARGET_BIT_RATE_CHANGED;
            }

            if (this.CurrentInfo.MaxBitRate.HasValue)
            {
                opt |= EncoderChangesFlags.MAX_BIT_RATE_CHANGED;
            }

            if (this.CurrentInfo.Quantization != null)
            {
                opt |= EncoderChangesFlags.QUANTIZATION_PARAMETER_CHANGED;
            }

            if (this.CurrentInfo.Profile.HasValue)
            {
                opt |= EncoderChangesFlags.PROFILE_CHANGED;
            }

            if (this.CurrentInfo.GOP != null)
            {
                opt |= EncoderChangesFlags.GOP_CHANGED;
            }

            if (this.CurrentInfo.BitDepth.HasValue)
            {
                opt |= EncoderChangesFlags.BIT_DEPTH_CHANGED;
            }

            if (this.CurrentInfo.Chroma.HasValue)
            {
                opt |= EncoderChangesFlags.CHROMA_CHANGED;
            }

            if (this.CurrentInfo.FrameRate.HasValue)
            {
                opt |= EncoderChangesFlags.FRAME_RATE_CHANGED;
            }

            if (this.CurrentInfo.EncodeMode.HasValue)
            {
                opt |= EncoderChangesFlags.ENCODING_MODE_CHANGED;
            }

            // ApplyEncoderSettings returns on its first failure, so a failing result can leave
            // later settings unapplied on the native side.
            netAPIresult = this.ApplyEncoderSettings(opt);
        }

        /// <summary>
        /// Merges newInfo into CurrentInfo and applies it. Only non-null fields of newInfo count as
        /// requested changes, so a caller sends just the fields to change. Fails early when the
        /// encoder name differs or encoding is running.
        /// </summary>
        public NorreTraResult SetEncoder(EncoderInfo newInfo)
        {
            NorreTraResult retVal = NorreTraResult.CommandFailed;

            EncoderChangesFlags options = EncoderChangesFlags.None;
            // The snapshot must be taken before any field below is overwritten, because the revert
            // path restores it.
            var oldInfo = new EncoderInfo(this.CurrentInfo); // store current config in case we need to revert

            // The encoder name is matched case-insensitively; a different name means the request
            // targets another encoder.
            if (!this.CurrentInfo.EncoderName.Equals(newInfo.EncoderName, StringComparison.InvariantCultureIgnoreCase))
            {
                return NorreTraResult.WrongCommand;
            }

            // Settings are never changed while encoding; the caller must Stop first.
            if (this.CurrentInfo.IsStarted)
            {
                return NorreTraResult.StreamAlreadyEncoding;
            }
                      
            // Only Input encoders take a source name from the request. Other region types capture
            // the desktop, and for them only ShowCursor is read here.
            if (this.CurrentInfo.RegionType == EncodingRegionType.Input)
            {
                // An empty name, or the same name in different case, leaves the source as it is
                // and adds no flag.
                if (!string.IsNullOrEmpty(newInfo.SourceName) && !newInfo.SourceName.Equals(this.CurrentInfo.SourceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // An unknown name, or a source that is not a SourceVideoStream, rejects the
                    // request before anything has been changed.
                    var source = this.GetSource(newInfo.SourceName);
                    if (source == null)
                    {
                        // Invalid source
                        return NorreTraResult.DeviceContextInvalid;
                    }

                    // Unregister from the oldsource
                    var oldSource = this.GetSource(this.CurrentInfo.SourceName);
                    if (oldSource != null)
                    {
                        // The old source is released here. The new source is registered later, by
                        // the source step of ApplyEncoderSettings.
                        oldSource.UnregisterEncoder(this);
                    }
                    
                    this.CurrentInfo.SourceName = newInfo.SourceName;
                    options |= EncoderChangesFlags.SOURCE_NAME_CHANGED;
                }
            }
            else
            {
                // This is a desktop capture
                // show cursor info must be handled here
                if (newInfo.ShowCursor != null)
                {
                    this.CurrentInfo.ShowCursor = newInfo.ShowCursor;
                    options |= EncoderChangesFlags.SHOW_CURSOR_FLAG_CHANGED;
                }
            }

            // Only the Left field is checked for the sentinel, so a rectangle whose Left carries
            // it clears the region whatever its other fields hold.
            if (newInfo.Region != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the regions should be removed from the encoderinfo
                // and we will use full region.
                if (newInfo.Region.Left == 268435455)
                {
                    // A null Region is sent by ApplyEncoderSettings as a 0,0,0,0 rectangle.
                    this.CurrentInfo.Region = null;
                }
                else
                {
                    this.CurrentInfo.Region = newInfo.Region;
                }
                
                options |= EncoderChangesFlags.REGION_CHANGED;
            }

            if (newInfo.FrameSize != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the value should be removed from the encoderinfo;
                if (newInfo.FrameSize.Width == 268435455)
                {
                    // A null FrameSize is sent as a default Size.
                    this.CurrentInfo.FrameSize = null;
                }
                else
                {
                    this.CurrentInfo.FrameSize = newInfo.FrameSize;
                }
                
                options |= EncoderChangesFlags.FRAME_SIZE_CHANGED;
            }

            // RateControlMode, Profile, Chroma and EncodeMode have no clearing sentinel; once set
            // they can only be replaced with another value.
            if (newInfo.RateControlMode != null)
            {
                this.CurrentInfo.RateControlMode = newInfo.RateControlMode;
                options |= EncoderChangesFlags.RATE_CONTROL_MODE_CHANGED;
            }

            if (newInfo.TargetBitRate != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the value should be removed from the encoderinfo;
                if (newInfo.TargetBitRate == 268435455)
                {
                    // A null TargetBitRate, like a null MaxBitRate, is sent as 0.
                    this.CurrentInfo.TargetBitRate = null;
                }
                else
                {
                    this.CurrentInfo.TargetBitRate = newInfo.TargetBitRate;
                }

                options |= EncoderChangesFlags.TARGET_BIT_RATE_CHANGED;
            }

            if (newInfo.MaxBitRate != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the value should be removed from the encoderinfo;
                if (newInfo.MaxBitRate == 268435455)
                {
                    this.CurrentInfo.MaxBitRate = null;
                }
                else
                {
                    this.CurrentInfo.MaxBitRate = newInfo.MaxBitRate;
                }

                options |= EncoderChangesFlags.MAX_BIT_RATE_CHANGED;
            }

            if (newInfo.Quantization != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the value should be removed from the encoderinfo;
                if (newInfo.Quantization.Minimum == 268435455)
                {
                    // The sentinel is read from Minimum only. A null Quantization is sent as a
                    // MinMax with both ends int.MaxValue.
                    this.CurrentInfo.Quantization = null;
                }
                else
                {
                    this.CurrentInfo.Quantization = newInfo.Quantization;
                }

                options |= EncoderChangesFlags.QUANTIZATION_PARAMETER_CHANGED;
            }

            if (newInfo.Profile != null)
            {
                this.CurrentInfo.Profile = newInfo.Profile;
                options |= EncoderChangesFlags.PROFILE_CHANGED;
            }

            if (newInfo.GOP != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the value should be removed from the encoderinfo;
                if (newInfo.GOP.IPeriod == 268435455)
                {
                    // The sentinel is read from IPeriod only. A null GOP is sent as Gop(0, 0).
                    this.CurrentInfo.GOP = null;
                }
                else
                {
                    this.CurrentInfo.GOP = newInfo.GOP;
                }

                options |= EncoderChangesFlags.GOP_CHANGED;
            }

            if (newInfo.BitDepth != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the value should be removed from the encoderinfo;
                if (newInfo.BitDepth == 268435455)
                {
                    // A null BitDepth is sent as 8.
                    this.CurrentInfo.BitDepth = null;
                }
                else
                {
                    this.CurrentInfo.BitDepth = newInfo.BitDepth;
                }

                options |= EncoderChangesFlags.BIT_DEPTH_CHANGED;
            }

            if (newInfo.Chroma != null)
            {
                this.CurrentInfo.Chroma = newInfo.Chroma;
                options |= EncoderChangesFlags.CHROMA_CHANGED;
            }

            if (newInfo.FrameRate != null)
            {
                // NOTE: 268435455 (0x0FFFFFFF) is a sentinel value.
                // This will mean that the value should be removed from the encoderinfo;
                if (newInfo.FrameRate == 268435455)
                {
                    // A null FrameRate is sent as 0.
                    this.CurrentInfo.FrameRate = null;
                }
                else
                {
                    this.CurrentInfo.FrameRate = newInfo.FrameRate;
                }
                
                options |= EncoderChangesFlags.FRAME_RATE_CHANGED;
            }

            if (newInfo.EncodeMode != null)
            {
                this.CurrentInfo.EncodeMode = newInfo.EncodeMode;
                options |= EncoderChangesFlags.ENCODING_MODE_CHANGED;
            }

            // When newInfo carries no changes, options is None and only the encoder-creation step
            // can run.
            retVal = this.ApplyEncoderSettings(options);
            
            // Revert back to old settings
            if (retVal != NorreTraResult.Success)
            {
                // Undoes the registration that the source step may already have made with the
                // newly requested source.
                if (!string.IsNullOrEmpty(newInfo.SourceName) && !newInfo.SourceName.Equals(
                                                                                                oldInfo.SourceName,
                                                                                                StringComparison.
                                                                                                    InvariantCultureIgnoreCase))
                {
                    var source = this.GetSource(newInfo.SourceName);
                    if (source != null)
                    {
                        source.UnregisterEncoder(this);
                    }
                }

                // The apply step may have created a native encoder or desktop capture after the
                // snapshot was taken. Carrying their IDs over keeps the reapply from creating new
                // ones, since it creates them only when the ID is 0.
                oldInfo.EncoderID = this.CurrentInfo.EncoderID;
                oldInfo.DeskCapID = this.CurrentInfo.DeskCapID;
                this.CurrentInfo = oldInfo;
                // The outcome of the reapply is ignored; the caller always receives the original
                // failure code.
                this.ApplyEncoderSettings(EncoderChangesFlags.ALL);

                return retVal;
            }

            return NorreTraResult.Success;
        }
   
        /// <summary>
        /// Calling Start again while started returns Success and does nothing.
        /// </summary>
        public NorreTraResult Start()
        {
            if (this.CurrentInfo.IsStarted)
            {
                return NorreTraResult.Success; // Already started, not an error
            }

            // Check the source
            if (!string.IsNullOrEmpty(this.CurrentInfo.SourceName))
            {
                // A named source must exist and be Active before encoding starts. An empty source
                // name skips this check, as for desktop capture.
                var source = this.GetSource(this.CurrentInfo.SourceName);

                if (source == null || !source.CurrentInfo.Active)
                {
                    return NorreTraResult.ErrorSetVideoSource;
                }
            }

            // Start the encoding
            VideoWallResult res = SourceFactory.VideoWall.StartEncoder(this.CurrentInfo.EncoderID);
            // A failed native start is followed by Stop, so IsStarted is false and the native side
            // gets a stop request before the error is returned.
            if (res != 0)
            {
                this.Stop();
                return NorreTraResult.ErrorStartStopEncoding;
            }

            // IsStarted is set only after the native start succeeds. The board serial number is
            // read after this, while the encoder is running.
            this.CurrentInfo.IsStarted = true;

            // Update serial number of the board we are encoding
            this.UpdateBoardInfo();

            return NorreTraResult.Success;
        }

        /// <summary>
        /// IsStarted is cleared even when the native stop fails, so the handler counts as stopped
        /// and SetEncoder will accept changes again.
        /// </summary>
        public NorreTraResult Stop()
        {
            VideoWallResult res = SourceFactory.VideoWall.StopEncoder(this.CurrentInfo.EncoderID);
            this.CurrentInfo.IsStarted = false;

            // We might not be able to stop the encoder due to its state. 
            // If that is the case throw notification for it.
            if (res != VideoWallResult.Success)
            {
                return NorreTraResult.ErrorStartStopEncoding;
            }

            return NorreTraResult.Success;
        }

        /// <summary>
        /// Tears down the native objects in a fixed order: stop, destroy the encoder, then the
        /// desktop capture, then unregister from the source. Every path returns Success.
        /// </summary>
        public NorreTraResult Release()
        {
            this.Stop();

            // Release this destination from the source
            SourceFactory.VideoWall.DestroyEncoder(this.CurrentInfo.EncoderID);
            // Zeroing the ID means any later ApplyEncoderSettings on this handler creates a new
            // native encoder.
            this.CurrentInfo.EncoderID = 0;

            if (this.CurrentInfo.DeskCapID != 0)
            {
                SourceFactory.VideoWall.DestroyDeskCap(this.CurrentInfo.DeskCapID);
                this.CurrentInfo.DeskCapID = 0;
            }

            // "None", in any case, counts as no source here.
            if (!string.IsNullOrEmpty(this.CurrentInfo.SourceName) && !this.CurrentInfo.SourceName.Equals(
                                                                   "None",
                                                                   StringComparison.InvariantCultureIgnoreCase))
            {
                var source = this.GetSource(this.CurrentInfo.SourceName);
                if (source != null)
                {
                    source.UnregisterEncoder(this);

                    // SourceName is cleared only when the source was found, so an unknown name
                    // stays in CurrentInfo.
                    this.CurrentInfo.SourceName = null;
                }
            }

            return NorreTraResult.Success;
        }

        /// <summary>
        /// Asks the native side directly, so the answer can differ from IsStarted. The call's
        /// result code is not checked; the flag starts as false and is returned as the call leaves
        /// it.
        /// </summary>
        public bool IsEncoding()
        {
            bool isEncoding = false;

            SourceFactory.VideoWall.IsEncoderEncoding(this.CurrentInfo.EncoderID, ref isEncoding);

            return isEncoding;
        }

        /// <summary>
        /// Pulls the settings from the native side. Note that common EncoderInfo class
        /// cannot hold all the values Encoder currently can. Namely PCR interval, PTS interval,
        /// control mode, QP mode, Aux FIFO related settings.
        /// </summary>
        public EncoderInfo GetEncoderSettings()
        {
            // If we are not encoding, then return the info we have, since
            // we might not have the encoder allocated.
            if (!this.CurrentInfo.IsStarted)
            {
                // Returns CurrentInfo itself rather than a copy, so callers edit the handler's
                // live configuration if they change it.
                return this.CurrentInfo;
            }

            // The native query fills a copy, so CurrentInfo keeps the stored values; if the query
            // fails, the stored configuration is returned instead.
            EncoderInfo temp = new EncoderInfo(this.CurrentInfo);
            var result = SourceFactory.VideoWall.GetEncoderSettings(ref temp);
            if (result != VideoWallResult.Success)
            {
                return this.CurrentInfo;
            }

            return temp;
        }

        /// <summary>
        /// Returns null for an empty name, an unknown name, or a source that is not a
        /// SourceVideoStream.
        /// </summary>
        private SourceVideoStream GetSource(string SourceName)
        {
            if (string.IsNullOrEmpty(SourceName))
            {
                return null;
            }

            var res = this.encodingManager.SourceManager.GetSource(SourceName) as SourceVideoStream;

            return res;
        }

        /// <summary>
        /// Pushes each flagged setting to the native encoder in a fixed order and stops at the
        /// first failure, mapping each step to its own error code. Null settings are replaced by
        /// fixed fallback values before they are sent.
        /// </summary>
        private NorreTraResult ApplyEncoderSettings(EncoderChangesFlags encoderChangesFlags)
        {
            VideoWallResult res = VideoWallResult.Success;

            try
            {
                // Create the encoder if needed
                if (this.CurrentInfo.EncoderID == 0)
                {
                    // Source may have multiple devices that are not configured by default! 
                    // That is why we should only do this once.
                    if (!string.IsNullOrEmpty(this.CurrentInfo.SerialNumber))
                    {
                        // DeviceID is looked up from the serial number only for Display encoders
                        // or Input encoders whose source is a SourceInput. Otherwise CreateEncoder
                        // receives whatever DeviceID already holds.
                        SourceInput input = null;
                        if (this.CurrentInfo.RegionType == EncodingRegionType.Input)
                        {
                            input = this.GetSource(this.CurrentInfo.SourceName) as SourceInput;
                        }

                        if (this.CurrentInfo.RegionType == EncodingRegionType.Display || input != null)
                        {
                            res = SourceFactory.VideoWall.GetDeviceID(this.CurrentInfo.SerialNumber, ref this.CurrentInfo.DeviceID);
                        }
                    }
                    
                    // Once EncoderID is nonzero this block is skipped on every later call, so the
                    // encoder is created only once per handler until Release.
                    res = SourceFactory.VideoWall.CreateEncoder(this.CurrentInfo.DeviceID, ref this.CurrentInfo.EncoderID);

                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.CommandFailed;
                    }
                }

                // Set video source
                if ((encoderChangesFlags & EncoderChangesFlags.SOURCE_NAME_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    // "None" is matched exactly here, with case-sensitive comparison.
                    if (!string.IsNullOrEmpty(this.CurrentInfo.SourceName) && !this.CurrentInfo.SourceName.Equals("None"))
                    {
                        var source = this.GetSource(this.CurrentInfo.SourceName);

                        if (source == null)
                        {
                            // Invalid source provided
                            return NorreTraResult.ErrorSetVideoSource;
                        }

                        // Registration happens before the native source is set, so the source
                        // lists this handler even if the next call fails.
                        source.RegisterEncoder(this);

                        res = SourceFactory.VideoWall.SetEncoderSource(this.CurrentInfo.EncoderID, source.StreamID);
                        if (res != VideoWallResult.Success)
                        {
                            return NorreTraResult.ErrorSetVideoSource;
                        }
                    }
                }

                // Create deskcapture object if needed
                if ((encoderChangesFlags & EncoderChangesFlags.REGION_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    // Input encoders crop the region on the encoder itself. Desktop capture sets
                    // the region on a separate capture object, which then becomes the encoder's
                    // source.
                    if (this.CurrentInfo.RegionType == EncodingRegionType.Input)
                    {
                        var region = this.CurrentInfo.Region ?? new Rectangle(0, 0, 0, 0);

                        res = SourceFactory.VideoWall.EncoderSetSourceRegion(this.CurrentInfo.EncoderID, region);
                        if (res != VideoWallResult.Success)
                        {
                            return NorreTraResult.ErrorSetVideoSource;
                        }
                    }
                    else
                    {
                        // Create the desk capture device if needed.
                        if (this.CurrentInfo.DeskCapID == 0)
                        {
                            // Creation failure is detected by the ID still being 0 afterwards.
                            SourceFactory.VideoWall.CreateDeskCap(ref this.CurrentInfo.DeskCapID);
                            if (this.CurrentInfo.DeskCapID == 0)
                            {
                                return NorreTraResult.CommandFailed;
                            }
                        }

                        var region = this.CurrentInfo.Region ?? new Rectangle(0, 0, 0, 0);

                        res = SourceFactory.VideoWall.SetDeskCapRegion(this.CurrentInfo.DeskCapID, region);
                        if (res != VideoWallResult.Success)
                        {
                            return NorreTraResult.NotEnoughMemoryForVideoSource;
                        }

                        // A ShowCursor that was never set hides the cursor.
                        var showCursor = this.CurrentInfo.ShowCursor ?? false;
                        SourceFactory.VideoWall.SetDeskCapCursorVisibility(this.CurrentInfo.DeskCapID, showCursor);
                        if (res != VideoWallResult.Success)
                        {
                            return NorreTraResult.ErrorSetShowCursor;
                        }

                        // Set desktop capture as video source for the encoder
                        res = SourceFactory.VideoWall.SetEncoderSource(this.CurrentInfo.EncoderID, this.CurrentInfo.DeskCapID);
                        if (res != VideoWallResult.Success)
                        {
                            return NorreTraResult.ErrorSetVideoSource;
                        }
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.FRAME_SIZE_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    // A missing frame size is sent as a default Size.
                    var frameSize = this.CurrentInfo.FrameSize ?? new Size();
                    res = SourceFactory.VideoWall.EncoderSetFrameSize(this.CurrentInfo.EncoderID, frameSize);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetOutputRegion;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.RATE_CONTROL_MODE_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    var rateControlMode = this.CurrentInfo.RateControlMode ?? default(RateControlMode);
                    res = SourceFactory.VideoWall.EncoderSetRateControlMode(this.CurrentInfo.EncoderID, rateControlMode);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetRateControlMode;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.TARGET_BIT_RATE_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    var targetBitRate = this.CurrentInfo.TargetBitRate ?? 0;
                    res = SourceFactory.VideoWall.EncoderSetTargetBitRate(this.CurrentInfo.EncoderID, targetBitRate);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetTargetBitRate;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.MAX_BIT_RATE_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    var maxBitRate = this.CurrentInfo.MaxBitRate ?? 0;
                    res = SourceFactory.VideoWall.EncoderSetMaxBitRate(this.CurrentInfo.EncoderID, maxBitRate);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetMaxBitRate;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.QUANTIZATION_PARAMETER_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    // Both quantization bounds fall back to int.MaxValue when none is stored.
                    var quantization = this.CurrentInfo.Quantization ?? new MinMax(int.MaxValue, int.MaxValue);
                    res = SourceFactory.VideoWall.EncoderSetQP(this.CurrentInfo.EncoderID, quantization);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetQp;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.PROFILE_CHANGED) > 0 ||
                   (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    var profile = this.CurrentInfo.Profile ?? default(H264Profile);
                    res = SourceFactory.VideoWall.EncoderSetProfile(this.CurrentInfo.EncoderID, profile);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetProfile;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.GOP_CHANGED) > 0 ||
                   (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    var gop = this.CurrentInfo.GOP ?? new Gop(0, 0);
                    res = SourceFactory.VideoWall.EncoderSetGOP(this.CurrentInfo.EncoderID, gop);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetGop;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.BIT_DEPTH_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    // Example: a BitDepth that was never set or was cleared goes to the encoder as
                    // 8.
                    var bitDepth = this.CurrentInfo.BitDepth ?? 8u;
                    res = SourceFactory.VideoWall.EncoderSetBitDepth(this.CurrentInfo.EncoderID, bitDepth);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetBitDepth;
                    }
                }

                if ((encoderChangesFlags & EncoderChangesFlags.CHROMA_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    var chroma = this.CurrentInfo.Chroma ?? default(ColorDecimationFormat);
                    res = SourceFactory.VideoWall.EncoderSetChroma(this.CurrentInfo.EncoderID, chroma);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetChroma;
                    }
                }
                
                if ((encoderChangesFlags & EncoderChangesFlags.FRAME_RATE_CHANGED) > 0 ||
                    (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    var frameRate = this.CurrentInfo.FrameRate ?? 0f;
                    res = SourceFactory.VideoWall.EncoderSetFrameRate(this.CurrentInfo.EncoderID, frameRate);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.ErrorSetFrameRate;
                    }
                }

                // NOTE: This should be the last thing set by results of all the idividual set encoderchanges flags commands
                if ((encoderChangesFlags & EncoderChangesFlags.ENCODING_MODE_CHANGED) > 0 ||
   (encoderChangesFlags & EncoderChangesFlags.ALL) > 0)
                {
                    // A missing mode is sent as the enum's default value.
                    var encodeMode = this.CurrentInfo.EncodeMode ?? default(NorreTra.Common.EncodingMode);
                    res = SourceFactory.VideoWall.EncoderSetEncodingMode(this.CurrentInfo.EncoderID, encodeMode);
                    if (res != VideoWallResult.Success)
                    {
                        return NorreTraResult.EncoderSetEncodingModeFailed;
                    }
                }
            }
            catch
            {
                // Any exception from a native call becomes CommandFailed. Settings applied before
                // the exception stay in effect on the native side.
                return NorreTraResult.CommandFailed;
            }

            return NorreTraResult.Success;
        }

        /// <summary>
        /// Reads the serial number of the board doing the encoding and saves the configuration to
        /// disk. ApplyEncoderSettings uses that serial number to resolve DeviceID when it next
        /// creates an encoder.
        /// </summary>
        private void UpdateBoardInfo()
        {
            // Set the serialNumber to empty
            this.CurrentInfo.SerialNumber = string.Empty;

            // Only Displays can, on creation have info about the board we are encoding, sources get set later in the process
            VideoWallResult res;
            // Like the device lookup in ApplyEncoderSettings, only Display encoders or Input
            // encoders with a SourceInput source have a board to query. For any other source the
            // serial number stays empty.
            SourceInput input = null;
            if (this.CurrentInfo.RegionType == EncodingRegionType.Input)
            {
                input = this.GetSource(this.CurrentInfo.SourceName) as SourceInput;
            }

            if (input != null || this.CurrentInfo.RegionType == EncodingRegionType.Display)
            {
                string sn = string.Empty;
                res = SourceFactory.VideoWall.EncoderGetDeviceSerialNumber(this.CurrentInfo.EncoderID, ref sn);

                if (res == VideoWallResult.Success)
                {
                    // The configuration is saved only when the serial number was read; on failure
                    // SerialNumber stays empty in memory and nothing is written.
                    this.CurrentInfo.SerialNumber = sn;

                    // Save the encoder settings
                    Database.SaveEncoderInfoToDisk(this.CurrentInfo);
                }
            }
        }
    }
}
