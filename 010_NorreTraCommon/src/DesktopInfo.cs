using System;
using System.Collections.Generic;

namespace NorreTra.Common
{
    /// <summary>
    /// The desktop the wall draws on: its displays, each made of one or more physical outputs.
    /// </summary>
    [Serializable]
    public class DesktopInfo
    {
        public DesktopInfo()
        {
            Displays = new List<DisplayInfo>();
        }

        public List<DisplayInfo> Displays { get; set; }

        [Serializable]
        public class DisplayInfo
        {
            public DisplayInfo()
            {
                Outputs = new List<OutputInfo>();
            }

            public int X { get; set; }
            public int Y { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public int RefreshRate { get; set; }
            public int HorizontalBezel { get; set; }
            public int VerticalBezel { get; set; }
            // Columns x rows of outputs, e.g. "2x1".
            public string OutputLayout { get; set; }
            public List<OutputInfo> Outputs { get; set; }
        }

        [Serializable]
        public class OutputInfo
        {
            public int Left { get; set; }
            public int Top { get; set; }
            public int Right { get; set; }
            public int Bottom { get; set; }
            public int VRate_Hz { get; set; }
            // Index into the output's list of video modes; negative when VidParams holds a forced mode.
            public int VidParamIndex { get; set; }
            public VideoParams VidParams { get; set; }
            public ColorDecimationFormat ColorDecimation { get; set; }
            // 1 when the output runs ten bits per component.
            public int TenBitMode { get; set; }
        }
    }
}
