/*
 * Finds which note of a looping pattern an event time falls nearest to. Evaluate turns the tick
 * time into a fraction of a whole note, folds it into one pattern cycle, then walks the notes'
 * onsets in order. It returns the closest note, the signed gap from the event to that note's
 * onset, and the time at which that note ends.
 */
using System;
using TORVOTEC.Common;

namespace TORVOTEC.Patterns
{
    public class AccuracyEvaluator
    {
        public long QuarternotePeriod { get; set; }

        public AccuracyEvaluator(long quarternotePeriod) {
            QuarternotePeriod = quarternotePeriod;
        }

        public Tuple<Note, Rational, Rational> Evaluate(long eventTime, Pattern pattern) {
            // Both times are cast to int, so values past int.MaxValue overflow. A quarter note is
            // 1/4, as in the note durations, so one quarter-note period is a quarter of a whole.
            var rationalTime = new Rational((int)eventTime, 4 * (int)QuarternotePeriod);

            // Folds a time past the cycle back into it: with period 480 and event 2000 the time is
            // 25/24, a 1/2 pattern fits 2 whole times, and 1/24 is left.
            if (rationalTime.CompareTo(pattern.Duration) >= 0) {
                var repetition = rationalTime / pattern.Duration;
                var integerRepetition = repetition.Floor();
                rationalTime -= new Rational(pattern.Duration.Numerator * integerRepetition, pattern.Duration.Denominator);
            }

            var minDifference = pattern.Duration;
            var diff = Rational.Zero;
            var minDistance = Rational.Abs(pattern.Duration);
            Note closestNote = null;
            // Onsets only grow, so once the distance grows the closest note is behind; a tie keeps
            // the later note, and diff is advanced after storing it, so it ends at that note's
            // end.
            foreach (var note in pattern) {
                var nextDiff = diff - rationalTime;
                if (minDistance.CompareTo(Rational.Abs(nextDiff)) < 0) {
                    break;
                }
                closestNote = note;
                minDifference = nextDiff;
                minDistance = Rational.Abs(nextDiff);
                diff += note.Duration;
            }

            return new Tuple<Note, Rational, Rational>(closestNote, minDifference, diff);
        }
    }
}
