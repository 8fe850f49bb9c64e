/*
 * Mutable generic X/Y pair; the copy constructor builds an independent instance, which
 * ImageOverlayInfo.Clone uses.
 */
namespace NorreTra.Common
{
    using System;

    [Serializable]
    public class Point<T>
    {
        public Point()
        {
        }

        public Point(T x, T y)
        {
            X = x;
            Y = y;
        }

        public Point(Point<T> p)
        {
            X = p.X;
            Y = p.Y;
        }

        public T X { get; set; }

        public T Y { get; set; }
    }
}
