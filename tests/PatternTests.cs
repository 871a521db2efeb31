/*
 * Checks the rudiment patterns: their names and lengths, how Duration follows adds and removes,
 * and how Split cuts repeats of a pattern into quarter-note parts. It also checks how
 * AccuracyEvaluator, at 480 ticks a quarter, finds the stroke nearest a hit.
 */
using System.Linq;
using TORVOTEC.Common;
using TORVOTEC.Patterns;
using Xunit;

namespace PT.Tests
{
    public class PatternTests
    {
        /// <summary>
        /// Strokes built from the same name and duration compare equal, which the Remove assertions
        /// below depend on.
        /// </summary>
        private static Note Stroke(string name, Rational duration)
        {
            return new Note {Name = name, Duration = duration, Velocity = 0.6f};
        }

        [Fact]
        public void RudimentsSplitIntoQuartersAndEvaluateAHit()
        {
            Assert.Equal(new[] {"<None>", "Single Stroke Roll", "Single Stroke Four", "Single Stroke Seven", "Single paradiddle"},
                Rudiments.List.Select(p => p.ToString()));
            Assert.Equal(Rational.Zero, Rudiments.List[0].Duration);
            var seven = Rudiments.SingleStrokeSeven;
            Assert.Equal(new Rational(1, 1), seven.Duration);

            var parts = seven.Split(Rational.Quarter);

            // The fourteen strokes of the seven fill a whole note in four quarter parts of 6, 1, 6
            // and 1 strokes, and stroke 6 opens the second part.
            Assert.Equal(new[] {6, 1, 6, 1}, parts.Select(p => p.Count));
            Assert.Same(seven[6], parts[1][0]);

            // Ten ticks of 480 a quarter after the quarter stroke that closes the first group.
            var result = new AccuracyEvaluator(480).Evaluate(480 + 10, seven);
            Assert.Same(seven[6], result.Item1);
            // The offset is in whole notes, 10 / (4 × 480) = 1/192, and negative for a hit after
            // the stroke.
            Assert.Equal(new Rational(-1, 192), result.Item2);
            Assert.Equal(new Rational(1, 2), result.Item3);
        }

        [Fact]
        public void PatternKeepsItsDuration()
        {
            var pattern = new Pattern {Stroke("R", Rational.Quarter), Stroke("L", Rational.Eighth)};
            Assert.Equal(new Rational(3, 8), pattern.Duration);

            // Remove matches an equal new Note; a sixteenth that isn't held returns false and
            // leaves the duration at the remaining eighth.
            Assert.True(pattern.Remove(Stroke("R", Rational.Quarter)));
            Assert.False(pattern.Remove(Stroke("R", Rational.Sixteenth)));
            Assert.Equal(Rational.Eighth, pattern.Duration);

            pattern.Clear();
            Assert.Empty(pattern);
            Assert.Equal(Rational.Zero, pattern.Duration);
        }

        [Fact]
        public void PatternPartsCoverWholeRepeats()
        {
            Assert.Equal(1, Rudiments.SingleStrokeRoll.PatternParts(Rational.Quarter));
            Assert.Equal(2, Rudiments.SingleParadiddle.PatternParts(Rational.Quarter));
            Assert.Equal(4, Rudiments.SingleStrokeSeven.PatternParts(Rational.Quarter));
            Assert.Equal(new[] {4}, Rudiments.SingleStrokeFour.Split(Rational.Quarter).Select(p => p.Count));
            Assert.Equal(new[] {4, 4}, Rudiments.SingleParadiddle.Split(Rational.Quarter).Select(p => p.Count));

            // Three eighths need two repeats to fill three quarter-note parts.
            var dotted = new Pattern {Stroke("R", Rational.Quarter), Stroke("L", Rational.Eighth)};
            // 3/8 and 1/4 first meet at 3/4, so PatternParts is 3.
            Assert.Equal(3, dotted.PatternParts(Rational.Quarter));
            // Strokes start at 0, 1/4, 3/8 and 5/8, so one starts in the first quarter, two in the
            // second and one in the third.
            Assert.Equal(new[] {1, 2, 1}, dotted.Split(Rational.Quarter).Select(p => p.Count));
        }

        [Fact]
        public void EvaluatorWrapsRepeatsAndPicksTheNearerStroke()
        {
            var roll = Rudiments.SingleStrokeRoll;
            var evaluator = new AccuracyEvaluator(480);

            // Two repeats and 100 ticks in: nearer the second stroke at 120, hit 20 ticks early.
            var wrapped = evaluator.Evaluate(2 * 480 + 100, roll);
            Assert.Same(roll[1], wrapped.Item1);
            Assert.Equal(new Rational(1, 96), wrapped.Item2);
            Assert.Equal(new Rational(1, 8), wrapped.Item3);

            // 50 ticks in is nearer the first stroke: 50 ticks late.
            var late = evaluator.Evaluate(50, roll);
            Assert.Same(roll[0], late.Item1);
            // Fifty ticks late gives -50 / 1920 = -5/192.
            Assert.Equal(new Rational(-5, 192), late.Item2);
        }
    }
}
