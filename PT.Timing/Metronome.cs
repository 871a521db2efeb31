using System;
using System.Diagnostics;
using TORVOTEC.Common;
using PT.Timing.Timing;

namespace PT.Timing
{
    /// <summary>
    /// Timer that encapsulates a periodic Timer and provides timing calculations.
    /// Raises at most one click event per timer tick.
    /// This allows a variety of clicks to be schedule on a per-click basis, with clicks of different
    /// lengths that polyrhythm with each other.
    /// </summary>
    public class Metronome
    {
        /// <summary>
        /// Shared timestamps read by each Click during a tick, all in Stopwatch ticks.
        /// </summary>
        internal class TimingState
        {
            public long Time { get; set; }
            public long LastCalcTime { get; set; }
            public long LastBarStartTime { get; set; }
        }

        private readonly Timer timer;
        private readonly TimingState state;
        private readonly ClickList clicks;

        public int Tempo { get; set; }
        public Rational TimeSignature { get; set; }

        internal TimingState State
        {
            get
            {
                return state;
            }
        }

        public ClickList Clicks
        {
            get
            {
                return clicks;
            }
        }

        public bool IsRunning { get; private set; }

        #region Event Wrapper

        /// <summary>
        /// Event raised when a click was triggered.
        /// </summary>
        public event EventHandler<ClickEventArgs> Click;

        #endregion Event Wrapper

        #region Constructors

        public Metronome()
        {
            Tempo = 60;
            TimeSignature = new Rational(4, 4);

            clicks = ClickList.BuildDefaultClickList();

            state = new TimingState();
            // Period 1 makes the tick fire about once per unit, so clicks are checked far more
            // often than they fall due.
            timer = new Timer {Mode = TimerMode.Periodic, Resolution = 1, Period = 1};
            timer.Tick += TimerOnTick;
        }

        #endregion Constructors

        #region Properties

        internal long BarDuration
        {
            get
            {
                if (Tempo <= 0)
                {
                    return 0;
                }

                // This is one beat in Stopwatch ticks. For example, at 120 bpm and a frequency of
                // 10,000,000 it is 5,000,000.
                long ticksPerBeat = 60 * Stopwatch.Frequency / Tempo;

                // We need to normalize the time-signature to quarter notes (x/4).
                Rational normalized = Rational.Divide(TimeSignature, Rational.Quarter);
                normalized.Reduce();

                // For example, 3/4 divided by 1/4 gives 3, so a bar is three beats. 6/8 gives 3/2,
                // or one and a half beats.
                return ticksPerBeat*normalized.Numerator/normalized.Denominator;
            }
        }

        #endregion Properties

        #region Process Management

        /// <summary>
        /// Start the timer.
        /// </summary>
        public void Start()
        {
            // Both timestamps start at the same instant, so the first tick measures from Start.
            state.Time = state.LastCalcTime = Stopwatch.GetTimestamp();

            foreach (Click c in clicks)
            {
                // Sets each click one tick before now. This is non-negative, so CalcClick takes
                // the interval path rather than the LastClickTime < 0 path.
                c.LastClickTime = state.Time - 1;
            }

            timer.Start();
            IsRunning = true;
        }

        /// <summary>
        /// Stop the timer.
        /// </summary>
        public void Stop()
        {
            timer.Stop();
            IsRunning = false;
        }

        private void TimerOnTick(object sender, EventArgs e)
        {
            state.Time = Stopwatch.GetTimestamp();

            // Scan list for first Click that has run.
            // if more than 1 is found, its a dupe, and we don't care.
            Click duplicateClick = null;
            ClickResult duplicateResult = null;

            // Scans in reverse, so after the loop the lowest-index click that fired is the one
            // reported. Every firing click still updates its LastClickTime.
            for (int i = clicks.Count - 1; 0 <= i; i--)
            {
                Click c = clicks[i];
                ClickResult r = c.CalcClick(this);
                // Compares against the shared NoClick instance, since CalcClick returns either it
                // or its own result object.
                if (!r.Equals(ClickResult.NoClick))
                {
                    c.LastClickTime = r.ActualTime;
                    duplicateClick = c;
                    duplicateResult = r;
                }
            }

            // Updated before the event is raised, so handlers see this tick as processed.
            state.LastCalcTime = state.Time;

            if (duplicateClick != null)
            {
                OnClick(duplicateClick, duplicateResult, state.Time);
            }
        }

        private void OnClick(Click data, ClickResult result, long eventTimestamp)
        {
            // Copies the delegate so a concurrent unsubscribe cannot make it null between the
            // check and the call.
            EventHandler<ClickEventArgs> handler = Click;
            if (handler != null)
            {
                var e = new ClickEventArgs(data, result.ActualTime, eventTimestamp);
                handler(this, e);
            }
        }

        #endregion Process Management
    }
}
