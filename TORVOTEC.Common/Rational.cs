/*
 * Holds a fraction of two ints whose arithmetic aligns denominators with MathEx's least common
 * multiple and reduces results by the greatest common divisor. Values are not reduced on
 * construction, so equality goes through CompareTo's cross-scaling rather than field comparison,
 * and hashing reduces first so 1/2 and 2/4 hash alike.
 */
using System;

namespace TORVOTEC.Common
{
    /// <summary>
    /// Mutable struct: the setters and instance Reduce change only the copy they are called on, so
    /// a changed value must be stored back to persist.
    /// </summary>
    public struct Rational : IEquatable<Rational>, IComparable<Rational>
    {
        public Rational(int numerator, int denominator)
            : this()
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public int Numerator { get; set; }

        public int Denominator { get; set; }

        /// <summary>
        /// Scales both numerators to the common denominator: 1/4 + 1/6 uses lcm 12 with factors 3
        /// and 2, giving 5/12.
        /// </summary>
        public static Rational Add(Rational a, Rational b)
        {
            var lcm = MathEx.LeastCommonMultiple(a.Denominator, b.Denominator);
            var aFactor = lcm / a.Denominator;    
            var bFactor = lcm / b.Denominator;
            return new Rational(a.Numerator * aFactor + b.Numerator * bFactor, lcm).Reduce();
        }

        public static Rational Subtract(Rational a, Rational b)
        {
            var lcm = MathEx.LeastCommonMultiple(a.Denominator, b.Denominator);
            var aFactor = lcm / a.Denominator;
            var bFactor = lcm / b.Denominator;
            return new Rational(a.Numerator * aFactor - b.Numerator * bFactor, lcm).Reduce();
        }

        /// <summary>
        /// Multiplies straight across and lets Reduce cancel factors: 2/3 * 3/4 is 6/12, reduced to
        /// 1/2.
        /// </summary>
        public static Rational Multiply(Rational a, Rational b)
        {
            return new Rational(a.Numerator * b.Numerator, a.Denominator * b.Denominator).Reduce();
        }

        public static Rational Divide(Rational a, Rational b)
        {
            return new Rational(a.Numerator * b.Denominator, a.Denominator * b.Numerator).Reduce();
        }

        /// <summary>
        /// Flips each sign independently, so -3/-4 and 3/-4 both become 3/4.
        /// </summary>
        public static Rational Abs(Rational x)
        {
            var rational = new Rational(x.Numerator, x.Denominator);
            if (rational.Numerator < 0)
            {
                rational.Numerator *= -1;
            }
            if (rational.Denominator < 0)
            {
                rational.Denominator *= -1;
            }
            return rational;
        }

        /// <summary>
        /// The gcd is non-negative, so a negative denominator keeps its sign: 2/-4 becomes 1/-2.
        /// </summary>
        public Rational Reduce()
        {
            var gcd = MathEx.GreatestCommonDivisor(Numerator, Denominator);
            Numerator /= gcd;
            Denominator /= gcd;
            return this;
        }

        /// <summary>
        /// Integer division truncates toward zero: 7/2 gives 3 and -7/2 gives -3.
        /// </summary>
        public int Floor()
        {
            return Numerator / Denominator;
        }

        /// <summary>
        /// Builds a new value and leaves a unchanged.
        /// </summary>
        public static Rational Reduce(Rational a)
        {
            var gcd = MathEx.GreatestCommonDivisor(a.Numerator, a.Denominator);
            return new Rational(a.Numerator / gcd, a.Denominator / gcd).Reduce();
        }

        public static Rational operator +(Rational a, Rational b)
        {
            return Add(a, b);
        }

        public static Rational operator -(Rational a, Rational b)
        {
            return Subtract(a, b);
        }

        public static Rational operator *(Rational a, Rational b)
        {
            return Multiply(a, b);
        }

        public static Rational operator /(Rational a, Rational b)
        {
            return Divide(a, b);
        }

        #region IComparable<Rational> Members

        public int CompareTo(Rational other)
        {
            // The branches below assume positive denominators, so a negative denominator moves its
            // sign to the numerator first: 3/-2 is compared as -3/2.
            if (this.Denominator < 0) return new Rational(-Numerator, -Denominator).CompareTo(other);
            if (other.Denominator < 0) return CompareTo(new Rational(-other.Numerator, -other.Denominator));
            // With equal numerators a larger denominator means a smaller positive value but a
            // larger negative one: 1/3 < 1/2, yet -1/3 > -1/2.
            if (this.Numerator == other.Numerator) return -Math.Sign(this.Numerator) * this.Denominator.CompareTo(other.Denominator);
            if (this.Denominator == other.Denominator) return this.Numerator.CompareTo(other.Numerator);
            // Cross-scales to the common denominator: 1/4 vs 1/6 uses lcm 12 and compares 3 with
            // 2.
            var lcm = MathEx.LeastCommonMultiple(Denominator, other.Denominator);
            var aFactor = lcm / Denominator;
            var bFactor = lcm / other.Denominator;
            return (aFactor * Numerator).CompareTo(bFactor * other.Numerator);
        }

        #endregion

        #region IEquatable<Rational> Members

        public bool Equals(Rational other)
        {
            return CompareTo(other) == 0;
        }

        #endregion

        #region Overriding inherited methods
        public override bool Equals(Object obj)
        {
            if (obj is Rational) return Equals((Rational)obj);
            return false;
        }

        /// <summary>
        /// Normalizes to lowest terms with a positive denominator, so 2/4 and -1/-2 both become 1/2
        /// and hash to (2)(1)/2 + 2 = 3.
        /// </summary>
        public override int GetHashCode()
        {
            var gcd = MathEx.GreatestCommonDivisor(Numerator, Denominator);
            // The gcd is 0 only when both parts are 0; that pair is kept as is rather than
            // divided.
            var a = gcd == 0 ? Numerator : Numerator / gcd;
            var b = gcd == 0 ? Denominator : Denominator / gcd;
            if (b < 0)
            {
                a = -a;
                b = -b;
            }
            return (a + b - 1) * (a + b - 2) / 2 + b;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}", Numerator, Denominator);
        }
        #endregion 

        #region Pre-Defined Rationals

        /// <summary>
        /// Each getter returns a new value, so mutating one result leaves later reads unaffected.
        /// </summary>
        public static Rational Quarter
        {
            get { return new Rational(1, 4); }
        }
        public static Rational Eighth
        {
            get { return new Rational(1, 8); }
        }

        public static Rational Sixteenth
        {
            get { return new Rational(1, 16); }
        }

        public static Rational Thirtysecond
        {
            get { return new Rational(1, 32); }
        }

        public static Rational EighthTriplet
        {
            get { return new Rational(1, 12); }
        }

        public static Rational SixteenthTriplet
        {
            get { return new Rational(1, 24); }
        }

        public static Rational ThirtysecondTriplet
        {
            get { return new Rational(1, 48); }
        }

        public static Rational Zero
        {
            get { return new Rational(0, 1); }
        }
        #endregion
    }
}
