/*
 * Plain container for render, capture and transfer rates, four dropped-frame counters split by
 * cause, and two dropped percentages. The constructor sets every value to zero.
 */
namespace NorreTra.Common
{
    public class FrameRates
    {
        public uint RenderRate { get; set; }
        public uint CaptureRate { get; set; }
        public uint TransferRate { get; set; }
        /// <summary>
        /// These counters are unsigned, so they cannot go negative.
        /// </summary>
        public uint DroppedFrameCountNoBuffer { get; set; }
        public uint DroppedFrameCountInput { get; set; }
        public uint DroppedFrameCountNetwork { get; set; }
        public uint DroppedFrameCountRepeated { get; set; }
        /// <summary>
        /// Nothing here computes or bounds the percentages; they hold whatever value is assigned.
        /// </summary>
        public float DroppedPercentage { get; set; }
        public float IntervalDroppedPercentage { get; set; }

        public FrameRates()
        {
            RenderRate = 0;
            CaptureRate = 0;
            TransferRate = 0;
            DroppedFrameCountNoBuffer = 0;
            DroppedFrameCountInput = 0;
            DroppedFrameCountNetwork = 0;
            DroppedFrameCountRepeated = 0;
            DroppedPercentage = 0.0f;
            IntervalDroppedPercentage = 0.0f;
        }
    }
}
