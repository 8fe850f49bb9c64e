/*
 * Holds one H.264 encoder's settings and run state. The copy constructor gives the copy new
 * region, frame size, quantization and GOP objects, so editing the copy's nested values leaves the
 * source alone. Nullable members tell "unset" apart from zero or false.
 */
using System;

namespace NorreTra.Common
{
    /// <summary>
    /// Settings and state of one H.264 encoder. The nullable members stay null until set, so a
    /// partial update carries only what the caller gave.
    /// </summary>
    [Serializable]
    public class EncoderInfo
    {
        public EncoderInfo()
        {
        }

        /// <summary>
        /// Only the name is set; every other member stays null, zero or false.
        /// </summary>
        public EncoderInfo(string encoderName)
        {
            EncoderName = encoderName;
        }

        /// <summary>
        /// A null region, frame size, quantization or GOP stays null in the copy rather than
        /// becoming an empty object. Every other member is copied as it stands, including IsStarted
        /// and the board handles.
        /// </summary>
        public EncoderInfo(EncoderInfo info)
        {
            EncoderName = info.EncoderName;
            SourceName = info.SourceName;
            RegionType = info.RegionType;
            Region = info.Region != null ? new Rectangle(info.Region) : null;
            FrameSize = info.FrameSize != null ? new Size(info.FrameSize) : null;
            FrameRate = info.FrameRate;
            TargetBitRate = info.TargetBitRate;
            MaxBitRate = info.MaxBitRate;
            RateControlMode = info.RateControlMode;
            Quantization = info.Quantization != null ? new MinMax(info.Quantization) : null;
            Profile = info.Profile;
            GOP = info.GOP != null ? new Gop(info.GOP) : null;
            BitDepth = info.BitDepth;
            Chroma = info.Chroma;
            EncodeMode = info.EncodeMode;
            ShowCursor = info.ShowCursor;
            IsStarted = info.IsStarted;
            EncoderID = info.EncoderID;
            DeskCapID = info.DeskCapID;
            DeviceID = info.DeviceID;
            SerialNumber = info.SerialNumber;
        }

        public string EncoderName { get; set; }
        public string SourceName { get; set; }
        public EncodingRegionType RegionType { get; set; }
        public Rectangle Region { get; set; }
        public Size FrameSize { get; set; }
        public float? FrameRate { get; set; }
        public uint? TargetBitRate { get; set; }
        public uint? MaxBitRate { get; set; }
        public RateControlMode? RateControlMode { get; set; }
        public MinMax Quantization { get; set; }
        public H264Profile? Profile { get; set; }
        public Gop GOP { get; set; }
        public uint? BitDepth { get; set; }
        public ColorDecimationFormat? Chroma { get; set; }
        public EncodingMode? EncodeMode { get; set; }
        public bool? ShowCursor { get; set; }
        /// <summary>
        /// A plain bool, unlike the nullable settings above, so it has no unset state and a new
        /// instance reads false.
        /// </summary>
        public bool IsStarted { get; set; }

        public string SerialNumber { get; set; }

        // Handles of the running encoder on the board, filled in through out/ref arguments; not
        // part of the saved settings.
        public uint EncoderID;
        public uint DeskCapID;
        public uint DeviceID;
    }
}
