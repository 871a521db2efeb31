/*
 * Checks Rational and MathEx arithmetic: results come back in lowest terms, ordering and equality
 * go by value wherever the sign sits, and the divisor functions accept negative arguments.
 */
using TORVOTEC.Common;
using Xunit;

namespace PT.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Numerator and denominator are compared separately, so an equal but unreduced result such
        /// as 2/8 for a quarter would fail.
        /// </summary>
        private static void AssertTerms(int numerator, int denominator, Rational actual)
        {
            Assert.Equal(numerator, actual.Numerator);
            Assert.Equal(denominator, actual.Denominator);
        }

        [Fact]
        public void ArithmeticGivesLowestTerms()
        {
            // 1/4 + 1/6 = 3/12 + 2/12 = 5/12; likewise 1/4 - 1/6 = 1/12, 2/16 reduces to 1/8, and
            // (3/4)/(2/4) reduces to 3/2.
            AssertTerms(5, 12, Rational.Quarter + new Rational(1, 6));
            AssertTerms(1, 12, Rational.Quarter - new Rational(1, 6));
            AssertTerms(1, 8, new Rational(2, 4) * new Rational(1, 4));
            AssertTerms(3, 2, new Rational(3, 4) / new Rational(2, 4));
            // A zero result must come back as 0/1, not 0/8.
            AssertTerms(0, 1, Rational.Quarter - new Rational(2, 8));
        }

        [Fact]
        public void CompareToEqualsAndHashAgreeOnValue()
        {
            Assert.True(Rational.Quarter.CompareTo(new Rational(1, 6)) > 0);
            Assert.True(new Rational(2, 6).CompareTo(new Rational(3, 8)) < 0);
            Assert.True(Rational.Quarter.CompareTo(Rational.Eighth) > 0);
            Assert.True(new Rational(-1, 4).CompareTo(new Rational(-1, 8)) < 0);
            // Division by a negative value leaves the sign in the denominator.
            Assert.True((new Rational(3, 1) / new Rational(-2, 1)).CompareTo(Rational.Zero) < 0);
            // 1/-4 is -0.25, below 1/6, and 1/-2 at -0.5 is above 3/-2 at -1.5, so a minus sign in
            // the denominator must count as negative.
            Assert.True(new Rational(1, -4).CompareTo(new Rational(1, 6)) < 0);
            Assert.True(new Rational(1, -2).CompareTo(new Rational(3, -2)) > 0);
            Assert.Equal(new Rational(1, 2), new Rational(2, 4));
            Assert.Equal(new Rational(1, 2).GetHashCode(), new Rational(2, 4).GetHashCode());
            Assert.NotEqual(new Rational(1, 2), new Rational(2, 3));
        }

        [Fact]
        public void MathExTakesNegativeArguments()
        {
            Assert.Equal(2, MathEx.GreatestCommonDivisor(-4, 6));
            Assert.Equal(2, MathEx.GreatestCommonDivisor(4, -6));
            // Only the magnitude of the multiple is pinned, so its sign is left open when an
            // argument is negative.
            Assert.Equal(12, System.Math.Abs(MathEx.LeastCommonMultiple(-4, 6)));
            Assert.Equal(new Rational(-1, 4), new Rational(1, -2) + Rational.Quarter);
        }
    }
}
