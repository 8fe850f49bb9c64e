using System;

namespace NorreTra.HTML
{
    /// <summary>
    /// One rendered frame of a page: a BGRA buffer of Width x Height pixels, valid only during the event.
    /// </summary>
    public class ImageReadyEventArgs : EventArgs
    {
        public ImageReadyEventArgs(IntPtr buffer, int width, int height)
        {
            Buffer = buffer;
            Width = width;
            Height = height;
        }

        public IntPtr Buffer { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get { return Width * 4; } }
    }
}
