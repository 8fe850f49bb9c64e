/*
 * Serializable, mutable width and height pair held as doubles; the copy constructor takes both
 * values from another Size.
 */
using System;

namespace NorreTra.Common
{
    [Serializable]
    public class Size
    {
        public Size()
        { }
        public Size(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public Size(Size s)
        {
            this.Width = s.Width;
            this.Height = s.Height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}
