using System;
using System.Diagnostics;
using TORVOTEC.Common;

namespace PT.Timing
{
    public class ClickEventArgs : EventArgs
    {
        /// <summary>
        /// Data for a specific metronome click.
        /// </summary>
        internal Click Click { get; private set; }

        /// <summary>
        /// Passes through to the wrapped Click, so it throws if that Click is null.
        /// </summary>
        public Rational NoteDuration
        {
            get { return Click.NoteDuration; }
        }

        /// <summary>
        /// The time of the click in ticks, calculated by the timing device.
        /// </summary>
        public long ClickTimeTicks { get; private set; }

        /// <summary>
        /// The time of the click, calculated using System.Diagnostic.Stopwatch.
        /// </summary>
        public DateTime ClickTime
        {
            get
            {
                long timerTicks = Stopwatch.GetTimestamp();
                // Converts the elapsed Stopwatch ticks to seconds, keeping the fraction.
                double ticksDifference = (double)(timerTicks - ClickTimeTicks) / Stopwatch.Frequency;
                // Subtracting the elapsed seconds from the current wall-clock time maps the
                // Stopwatch timestamp onto a DateTime, so the value changes each time the property
                // is read.
                return DateTime.Now.Subtract(TimeSpan.FromSeconds(ticksDifference));
            }
        }

        /// <summary>
        /// The time the event was raised, in ticks.
        /// </summary>
        public long EventRaisedTime { get; private set; }

        /// <summary>
        /// ClickEventArgs constructor.
        /// </summary>
        /// <param name="clickEventData">The Click with constant information about this click.</param>
        /// <param name="clickTime">Time of the click.</param>
        /// <param name="eventRaisedTime">The time the event was raised.</param>
        internal ClickEventArgs(Click clickEventData, long clickTime, long eventRaisedTime)
        {
            Click = clickEventData;
            ClickTimeTicks = clickTime;
            EventRaisedTime = eventRaisedTime;
        }
    }
}
