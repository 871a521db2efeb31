/*
 * Converts a tempo in beats per minute into the TimeSpan of one beat.
 */
using System;

namespace PT.Timing.Util
{
    public class TempoMath
    {
        public static TimeSpan CalculatePeriod(int tempo)
        {
            // At 120 bpm: 10,000,000 * 60 / 120 = 5,000,000 ticks, half a second.
            return new TimeSpan(Consts.TicksPerSecond * 60 / tempo);
        }
    }
}
