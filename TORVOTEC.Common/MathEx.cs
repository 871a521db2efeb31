/*
 * Euclid's greatest common divisor and the least common multiple derived from it, which Rational
 * uses to align and reduce fractions.
 */
using System;

namespace TORVOTEC.Common
{
    public class MathEx
    {
        public static int GreatestCommonDivisor(int a, int b)
        {
            while (b != 0)
            {
                var t = b;
                b = a % b;
                a = t;
            }
            return Math.Abs(a);
        }

        public static int LeastCommonMultiple(int a, int b)
        {
            return a * b / GreatestCommonDivisor(a, b);
        }

    }
}
