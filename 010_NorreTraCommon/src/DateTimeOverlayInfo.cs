using System;

namespace NorreTra.Common
{
    /// <summary>
    /// The date and time shown over a layout. The fields at the end belong to the running
    /// controller (its window, image and image size) and are not saved.
    /// </summary>
    [Serializable]
    public class DateTimeOverlayInfo : ICloneable
    {
        public DateTimeOverlayInfo()
        {
            Alignment = OverlayAlignment.MiddleCenter;
            BackGroundMode = BackgroundMode.Transparent;
            // Without /F: and /FS: ShowLayoutDateTime uses the default font at size 14.
            FaceName = System.Drawing.FontFamily.GenericSansSerif.Name;
            FontSize = 14;
        }

        public OverlayAlignment Alignment { get; set; }
        public BackgroundMode BackGroundMode { get; set; }
        public int BackgroundColor { get; set; }
        public int TextColor { get; set; }
        public string FaceName { get; set; }
        public int FontSize { get; set; }
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
        public float Padding { get; set; }

        [NonSerialized]
        public int windowID;
        [NonSerialized]
        public int imageID;
        [NonSerialized]
        public Size imageSize = new Size(0, 0);

        public object Clone()
        {
            DateTimeOverlayInfo copy = (DateTimeOverlayInfo)MemberwiseClone();
            if (this.imageSize != null)
            {
                copy.imageSize = new Size(this.imageSize);
            }
            return copy;
        }
    }
}
