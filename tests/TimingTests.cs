/*
 * Runs a Metronome in real time at 240 bpm and times its clicks with Stopwatch, then checks which
 * note values Click accepts and the beat period from TempoMath.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PT.Timing;
using PT.Timing.Util;
using TORVOTEC.Common;
using Xunit;

namespace PT.Tests
{
    public class TimingTests
    {
        [Fact]
        public void MetronomeClicksOnEveryBeatUntilStopped()
        {
            var metronome = new Metronome {Tempo = 240, TimeSignature = new Rational(4, 4)};
            var clicks = new List<long>();
            var durations = new List<Rational>();
            // The handler runs on the metronome's timer thread, so the lists are touched only
            // under a lock.
            metronome.Click += (s, e) =>
            {
                lock (clicks)
                {
                    clicks.Add(Stopwatch.GetTimestamp());
                    durations.Add(e.NoteDuration);
                }
            };

            metronome.Start();
            Thread.Sleep(1100);
            metronome.Stop();
            int stoppedAt;
            lock (clicks) stoppedAt = clicks.Count;
            // Half a second more, two beats at 240, must add no clicks once Stop has returned.
            Thread.Sleep(500);

            Assert.Equal(stoppedAt, clicks.Count);
            // A beat is 0.25 s, so 1.1 s gives about four clicks, with one either way allowed.
            Assert.InRange(clicks.Count, 3, 5);
            Assert.All(durations, d => Assert.Equal(Rational.Quarter, d));
            var beat = Stopwatch.Frequency / 4.0;
            var intervals = clicks.Zip(clicks.Skip(1), (a, b) => b - a).ToList();
            Assert.All(intervals, i => Assert.InRange(i, 0.9 * beat, 1.1 * beat));
            // Intervals in Stopwatch ticks must each fall within 10% of a beat and also differ
            // from one another by at most 10% of a beat.
            Assert.InRange(intervals.Max() - intervals.Min(), 0, 0.1 * beat);
        }

        [Fact]
        public void ClickTakesUnitNoteValuesOnly()
        {
            Assert.Equal(new Rational(1, 8), new Click(Rational.Eighth).NoteDuration);
            // 3/8 has a numerator other than 1 and is refused.
            Assert.Throws<NotSupportedException>(() => new Click(new Rational(3, 8)));
        }

        [Fact]
        public void TempoMathGivesTheBeatPeriod()
        {
            // 60 / 120 = 0.5 s and 60 / 150 = 0.4 s.
            Assert.Equal(TimeSpan.FromSeconds(0.5), TempoMath.CalculatePeriod(120));
            Assert.Equal(TimeSpan.FromSeconds(0.4), TempoMath.CalculatePeriod(150));
        }
    }
}
