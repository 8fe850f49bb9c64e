/*
 * Describes an output's video mode as a serializable tree: a mode holding resolution, refresh rate
 * as a Fraction and scan order; raw timings; and colour depth, chroma subsampling and colour
 * space. The constructors build the nested objects, so a new instance can be filled in through its
 * properties without null checks. Timing values are nullable, so an unset timing stays apart from
 * zero.
 */
using System;

namespace NorreTra.Common
{
    /// <summary>
    /// An output's video mode: resolution, refresh, scan order and timings, plus colour format.
    /// </summary>
    [Serializable]
    public class VideoParams
    {
        /// <summary>
        /// Mode also builds its own Resolution and Refresh; the colour values keep their zero
        /// defaults.
        /// </summary>
        public VideoParams()
        {
            Mode = new VideoMode();
            Timings = new VideoTimings();
        }

        public VideoMode Mode { get; set; }
        public VideoTimings Timings { get; set; }
        public uint ColorDepth { get; set; }
        public uint ChromaSubSampling { get; set; }
        public ColorSpace ColorSpace { get; set; }

        [Serializable]
        public class VideoMode
        {
            public VideoMode()
            {
                Resolution = new Resolution();
                // Refresh starts as 0/0, so a mode counts as having no rate until one is set.
                Refresh = new Fraction();
            }

            public Resolution Resolution { get; set; }
            public Fraction Refresh { get; set; }
            public InterlacedScanOrder ScanOrder { get; set; }
        }

        [Serializable]
        public class Resolution
        {
            public uint Width { get; set; }
            public uint Height { get; set; }
        }

        [Serializable]
        public class VideoTimings
        {
            /// <summary>
            /// Every timing starts as null; the two polarities are plain enums and take their zero
            /// value.
            /// </summary>
            public uint? PixelClock { get; set; }
            public uint? HActive { get; set; }
            public uint? HFPorch { get; set; }
            public uint? HSync { get; set; }
            public uint? HBPorch { get; set; }
            public Polarity HSyncPolarity { get; set; }
            public uint? VActive { get; set; }
            public uint? VFPorch { get; set; }
            public uint? VSync { get; set; }
            public uint? VBPorch { get; set; }
            public Polarity VSyncPolarity { get; set; }
        }
    }
}
