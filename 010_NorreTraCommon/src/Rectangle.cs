/*
 * Integer rectangle stored by its four edges. Width and Height are derived from the edges, and the
 * class provides overlap, bounding-union and containment tests plus value equality over the edges.
 */
namespace NorreTra.Common
{
    using System;

    [Serializable]
    public class Rectangle
    {
        public Rectangle() { }

        public Rectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Rectangle(Rectangle r)
        {
            Left = r.Left;
            Right = r.Right;
            Top = r.Top;
            Bottom = r.Bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width
        {
            get
            {
                // Edges are not normalised, so Left 10 with Right 4 gives a Width of -6.
                return (Right - Left);
            }
        }

        public int Height
        {
            get
            {
                return (Bottom - Top);
            }
        }

        public bool IntersectsWith(Rectangle otherRect)
        {
            // The comparisons are strict, so rectangles that only share an edge do not intersect:
            // (0,0,10,10) and (10,0,20,10) fail on 10 > 10.
            return this.Right > otherRect.Left
                && this.Left < otherRect.Right
                && this.Bottom > otherRect.Top
                && this.Top < otherRect.Bottom;
        }

        public Rectangle Union(Rectangle otherRect)
        {
            // Returns a new bounding box and leaves both inputs unchanged; any gap is included, so
            // (0,0,5,5) with (10,10,20,20) gives (0,0,20,20).
            int left = Math.Min(this.Left, otherRect.Left);
            int right = Math.Max(this.Right, otherRect.Right);
            int top = Math.Min(this.Top, otherRect.Top);
            int bottom = Math.Max(this.Bottom, otherRect.Bottom);

            return new Rectangle(left, top, right, bottom);
        }

        public bool Contains(Rectangle otherRectangle)
        {
            // Inclusive comparisons, so a rectangle contains itself and any rectangle sharing its
            // edges from inside.
            return  this.Left <= otherRectangle.Left
                 && this.Right >= otherRectangle.Right
                 && this.Top <=  otherRectangle.Top
                 && this.Bottom >= otherRectangle.Bottom;
        }

        public override bool Equals(object obj)
        {
            // A null or non-Rectangle argument yields false; otherwise all four edges must match.
            if (obj is Rectangle)
            {
                Rectangle r = (Rectangle)obj;
                if (r.Bottom == this.Bottom && r.Right == this.Right && r.Left == this.Left && r.Top == this.Top)
                {
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
