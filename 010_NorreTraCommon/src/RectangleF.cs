/*
 * Float counterpart of Rectangle with the same edges, derived size and value equality, but without
 * intersection, union or containment helpers.
 */
namespace NorreTra.Common
{
    using System;

    [Serializable]
    public class RectangleF
    {
        public RectangleF() { }

        public RectangleF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public RectangleF(RectangleF r)
        {
            Left = r.Left;
            Right = r.Right;
            Top = r.Top;
            Bottom = r.Bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Width
        {
            get
            {
                // Not normalised: Left 2.5 with Right 1.0 gives a Width of -1.5.
                return (Right - Left);
            }
        }

        public float Height
        {
            get
            {
                return (Bottom - Top);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is RectangleF)
            {
                RectangleF r = (RectangleF)obj;
                // float.Equals treats NaN as equal to NaN, so two rectangles with NaN in the same
                // edges compare equal, unlike with ==.
                if (r.Bottom.Equals(this.Bottom) && r.Right.Equals(this.Right) && r.Left.Equals(this.Left) && r.Top.Equals(this.Top))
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
