/*
 * Holds a numerator and denominator with public setters; a default instance is 0/0, which nothing
 * here rejects.
 */
using System;

namespace NorreTra.Common
{
    [Serializable]
    public class Fraction
    {
        public Fraction()
        {
        }

        public Fraction(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Numerator { get; set; }
        public int Denominator { get; set; }
    }
}
