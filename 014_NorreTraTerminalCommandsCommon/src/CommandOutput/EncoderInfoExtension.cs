/*
 * Turns an EncoderInfo into the multi-line key/value text used as command output, one entry per
 * setting added through CommandOutputUtil.AddKeyValuePair and each followed by CRLF. A setting
 * that is null, or equal to 268435455, prints as "Default", while a missing rate control mode or
 * profile falls back to Cbr or High. Whether the region type is Desktop decides both the source
 * text and whether a ShowCursor entry appears. The trailing CRLF after the last entry is removed
 * before the text is returned.
 */
using NorreTra.Common;
using System.Text;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class EncoderInfoExtension
    {
        /// <summary>
        /// Entries are added in a fixed order from Source to EncoderState, so desktop encoders get
        /// one more line than others: the ShowCursor line.
        /// </summary>
        public static string ToResult(this EncoderInfo encoderInfo)
        {
            StringBuilder result = new StringBuilder();
            // For desktop encoding the stored source name is replaced by the literal "Desktop".
            var source = encoderInfo.SourceName;
            if (encoderInfo.RegionType == EncodingRegionType.Desktop)
            {
                source = "Desktop";
            }

            AddKeyValuePair(result, Messages.Labels.Source, source);

            if (encoderInfo.RegionType == EncodingRegionType.Desktop)
            {
                // A null ShowCursor is reported as Off, the same as false.
                var showCurser = State.Off.ToString();
                if (encoderInfo.ShowCursor != null && encoderInfo.ShowCursor.Value)
                {
                    showCurser = State.On.ToString();
                }

                AddKeyValuePair(result, Messages.Labels.ShowCursor, showCurser);
            }

            string region = "Default";
            // Prints Left,Top,Right,Bottom, e.g. 0,0,1920,1080; only Left is compared with
            // 268435455, so that value there makes the whole region print as Default.
            if (encoderInfo.Region != null && encoderInfo.Region.Left != 268435455)
            {
                region = string.Format("{0},{1},{2},{3}", encoderInfo.Region.Left.ToString(), encoderInfo.Region.Top.ToString(), encoderInfo.Region.Right.ToString(), encoderInfo.Region.Bottom.ToString());
            }

            AddKeyValuePair(result, Messages.Labels.Region, region);

            string frameSize = "Default";
            // Only Width decides whether the frame size prints as Width,Height or as Default.
            if (encoderInfo.FrameSize != null && encoderInfo.FrameSize.Width != 268435455)
            {
                frameSize = string.Format("{0},{1}", encoderInfo.FrameSize.Width.ToString(), encoderInfo.FrameSize.Height.ToString());
            }

            AddKeyValuePair(result, Messages.Labels.FrameSize, frameSize);

            // A missing mode is shown as Cbr rather than Default.
            var rateControlMode = encoderInfo.RateControlMode ?? RateControlMode.Cbr;
            AddKeyValuePair(result, Messages.Labels.RateControlMode, rateControlMode.ToString());

            var targetBitRate = (encoderInfo.TargetBitRate == null || encoderInfo.TargetBitRate.Value == 268435455u) ? "Default" : encoderInfo.TargetBitRate.Value.ToString();
            AddKeyValuePair(result, Messages.Labels.TargetBitRate, targetBitRate);

            var maxBitRate = (encoderInfo.MaxBitRate == null || encoderInfo.MaxBitRate.Value == 268435455u) ? "Default" : encoderInfo.MaxBitRate.Value.ToString();
            AddKeyValuePair(result, Messages.Labels.MaxBitRate, maxBitRate);

            string quantization = "Default";
            if (encoderInfo.Quantization != null && (encoderInfo.Quantization.Minimum != 268435455 || encoderInfo.Quantization.Minimum == null))
            {
                quantization = string.Format("{0},{1}", encoderInfo.Quantization.Minimum.ToString(), encoderInfo.Quantization.Maximum.ToString());
            }

            AddKeyValuePair(result, Messages.Labels.Quantization, quantization);

            // A missing profile is shown as High rather than Default.
            var profile = encoderInfo.Profile ?? H264Profile.High;
            AddKeyValuePair(result, Messages.Labels.Profile, profile.ToString());

            string gOP = "Default";
            if (encoderInfo.GOP != null && (encoderInfo.GOP.IPeriod != 268435455u || encoderInfo.GOP.IPeriod == null))
            {
                gOP = string.Format("{0},{1}", encoderInfo.GOP.IPeriod.ToString(), encoderInfo.GOP.PPeriod.ToString());
            }

            AddKeyValuePair(result, Messages.Labels.GOP, gOP);

            var bitDepth = (encoderInfo.BitDepth == null || encoderInfo.BitDepth.Value == 268435455u) ? "Default" : encoderInfo.BitDepth.Value.ToString();
            AddKeyValuePair(result, Messages.Labels.BitDepth, bitDepth);

            var chroma = "Default";
            // Any chroma value outside the four cases below keeps the text "Default".
            if (encoderInfo.Chroma != null)
            {
                switch (encoderInfo.Chroma.GetValueOrDefault())
                {
                    case ColorDecimationFormat._411:
                        chroma = "411";
                        break;
                    case ColorDecimationFormat._420:
                        chroma = "420";
                        break;
                    case ColorDecimationFormat._422:
                        chroma = "422";
                        break;
                    case ColorDecimationFormat._444:
                        chroma = "444";
                        break;
                }
            }

            AddKeyValuePair(result, Messages.Labels.Chroma, chroma);

            // "F" uses the culture's default number of decimals, and the comma replace forces a
            // dot, so 29.97 under a comma-decimal culture prints 29.97 instead of 29,97.
            var frameRate = (encoderInfo.FrameRate == null || encoderInfo.FrameRate.Value == 268435455f) ? "Default" : encoderInfo.FrameRate.Value.ToString("F").Replace(",", ".");
            AddKeyValuePair(result, Messages.Labels.FrameRate, frameRate);

            var encodingMode = "Default";
            if (encoderInfo.EncodeMode != null)
            {
                switch (encoderInfo.EncodeMode.GetValueOrDefault())
                {
                    case NorreTra.Common.EncodingMode.Desktop:
                        encodingMode = "Desktop";
                        break;
                    case NorreTra.Common.EncodingMode.HighQuality:
                        encodingMode = "HighQuality";
                        break;
                    // HighFrameRate is reported under the text "LowLatency"; any unmatched mode
                    // stays "Default".
                    case NorreTra.Common.EncodingMode.HighFrameRate:
                        encodingMode = "LowLatency";
                        break;
                }
            }

            AddKeyValuePair(result, Messages.Labels.EncodingMode, encodingMode);

            var isStarted = (encoderInfo.IsStarted) ? Messages.Labels.Active : Messages.Labels.Inactive;
            AddKeyValuePair(result, Messages.Labels.EncoderState, isStarted);

            // Every entry ends in CRLF, so cutting the last two characters drops only the final
            // line break; Length is at least 2 because entries are always added.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            // Appending CRLF after every entry is what the fixed-length Remove at the end of
            // ToResult depends on.
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
