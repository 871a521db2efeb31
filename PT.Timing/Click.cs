using System;
using TORVOTEC.Common;

namespace PT.Timing
{
    /// <summary>
    /// A click that triggers on a regular beat (note value), with its individual state.
    /// </summary>
    public class Click : IComparable<Click>, IEquatable<Click>
    {
        #region Variables

        private readonly Rational noteDuration;
        /// <summary>
        /// A reused result object; each CalcClick overwrites it, so callers must read ActualTime
        /// before the next call.
        /// </summary>
        private readonly ClickResult clickResult;

        #endregion

        #region Properties

        /// <summary>
        /// The note duration. This is how often the click will be triggered.
        /// e.g., Half note: 2/4; Quarter: 1/4; etc.
        /// </summary>
        public Rational NoteDuration
        {
            get
            {
                return noteDuration;
            }
        }

        /// <summary>
        /// The tick count of the last time this Click occured.
        /// </summary>
        internal long LastClickTime { get; set; }

        #endregion Properties

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="noteDuration">The note duration this Click occurs at.</param>
        /// <exception cref="NotSupportedException">Thrown if the numerator of <c>noteDuration</c> is not 1.</exception>
        public Click(Rational noteDuration)
        {
            // Only unit fractions such as 1/4 or 1/8 are accepted.
            if (noteDuration.Numerator != 1)
            {
                // numerator != 1 is not yet supported.
                throw new NotSupportedException("Numerator != 1 is not yet supported.");
            }

            this.noteDuration = noteDuration;
            this.clickResult = new ClickResult();
        }

        /// <summary>
        /// Determine if this click occurred and calculate the time at which it occured.
        /// </summary>
        /// <param name="metronome">The metronome providing the timing state.</param>
        /// <returns>ClickResult.NoClick if no click.</returns>
        internal ClickResult CalcClick(Metronome metronome)
        {
            // A negative LastClickTime fires immediately at the current tick time.
            if (LastClickTime < 0)
            {
                // LastClickTime < 0 indicates that this click has yet to occur.
                // Thus, this is a click.
                clickResult.ActualTime = metronome.State.Time;
                return clickResult;
            }

            // A fraction of the bar. For example, at 60 bpm in 4/4 with 1/4, this is 4 beats × 1/4
            // = 1 beat.
            long noteDurationTicks =
                metronome.BarDuration*noteDuration.Numerator/noteDuration.Denominator;

            // The next click is scheduled from the previous scheduled time, not from the tick
            // time, so timer jitter does not accumulate.
            long nextClickTime = LastClickTime + noteDurationTicks;

            if (metronome.State.Time < nextClickTime)
            {
                // No click yet.
                return ClickResult.NoClick;
            }
            else
            {
                // A click has occurred.
                clickResult.ActualTime = nextClickTime;

                // The code should never skip a click, even if it has overhead.
                // If we did skip clicks we'd have to count the number of clicks that occurred
                // and return them all.
                if ((nextClickTime + noteDurationTicks) < metronome.State.Time)
                {
                    // Thrown when more than one full interval has passed since the due time. It
                    // propagates out of the timer tick.
                    throw new Exception("Skipped click. Timer cannot keep up.");
                }

                return clickResult;
            }
        }

        #region IEquatable<Click> Members

        public bool Equals(Click other)
        {
            // Equality compares only NoteDuration, consistent with GetHashCode. Two Click objects
            // with the same note value are equal regardless of their timing state.
            return CompareTo(other) == 0;
        }

        #endregion

        #region Base Members Overrides

        public override int GetHashCode()
        {
            return NoteDuration.GetHashCode();
        }

        #endregion Base Members Overrides

        #region IComparable<Click> Members

        public int CompareTo(Click other)
        {
            // Throws NullReferenceException if other is null.
            return NoteDuration.CompareTo(other.NoteDuration);
        }

        #endregion
    }
}
