/*
 * Defines serializable complex-number classes with float and double parts, where the float one
 * also gives a magnitude and value equality.
 */
using System;

namespace MISADEX.SM.Marshallers
{
    [Serializable]
    public class FloatComplex
    {
        public float re;
        public float im;

        /// <summary>
        /// The products are computed in float before Math.Sqrt widens them, so (3, 4) gives 5.
        /// JsonIgnore keeps this derived value out of JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public double Magnitude => Math.Sqrt(re * re + im * im);

        public static bool operator ==(FloatComplex obj1, FloatComplex obj2)
        {
            // Two null operands are equal and a single null is unequal, so the part-by-part
            // comparison runs only when both exist.
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
                return ReferenceEquals(obj1, obj2);
            return obj1.re == obj2.re && obj1.im == obj2.im;
        }

        public static bool operator !=(FloatComplex obj1, FloatComplex obj2)
        {
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
                return !ReferenceEquals(obj1, obj2);
            return obj1.re != obj2.re || obj1.im != obj2.im;
        }

        /// <summary>
        /// Returns false when obj is null or not a FloatComplex; GetHashCode is not overridden
        /// to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            FloatComplex c = obj as FloatComplex;
            return !ReferenceEquals(c, null) && re == c.re && im == c.im;
        }

        public override string ToString()
        {
            return string.Format("re:{0} im:{1}", re, im);
        }
    }

    [Serializable]
    public class DoubleComplex
    {
        public double re;
        public double im;
    }
}
