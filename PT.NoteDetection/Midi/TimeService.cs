using System;

namespace PT.NoteDetection.Midi
{

    public class TimeService
    {
        public const int TicksPerQuarterNote = 480;
        private const int DefaultTempo = 90;
        /// <summary>
        /// TimeSpan ticks of 100 ns, not MIDI ticks.
        /// </summary>
        public const long TicksPerSecond = TimeSpan.TicksPerSecond;


        public int Tempo
        {
            get;
            set;
        }

        public TimeService()
        {
            Tempo = DefaultTempo;
        }

        /// <summary>
        /// Calculates MIDI timing in ticks-per-quarter-note format from a stream time code.
        /// </summary>
        /// <param name="time">Time stamp of the current stream position.</param>
        /// <returns>MIDI time in ticks-per-quarter-note</returns>
        public long CalculateMidiTime(TimeSpan time)
        {
            return CalculateMidiTime(time.Ticks);
        }
        /// <summary>
        /// Calculates MIDI timing in ticks-per-quarter-note format from a stream time code.
        /// </summary>
        /// <param name="timeTicks">Time of the stream in ticks.</param>
        /// <returns>MIDI time in ticks-per-quarter-note</returns>
        public long CalculateMidiTime(long timeTicks)
        {
            long ticksPerMinute = checked (TicksPerQuarterNote*Tempo);
            // 480 × Tempo / 60 is exactly 8 × Tempo MIDI ticks per second, with no rounding. At 90
            // bpm that is 720.
            long ticksPerSecond = ticksPerMinute/60;
            // For example, 1 s (10,000,000 TimeSpan ticks) at 90 bpm gives 720 MIDI ticks. The
            // result is truncated, and a tempo of zero returns 0.
            return (ticksPerSecond*timeTicks)/TimeService.TicksPerSecond;
        }

        /// <summary>
        /// Calculates absolute time from a MIDI time in ticks-per-quarter-note format. 
        /// </summary>
        /// <param name="midiTime">MIDI time in ticks-per-quarter-node</param>
        /// <returns>Absolute time stamp</returns>
        public TimeSpan CalculateTime(long midiTime)
        {
            long ticksPerMinute = checked(TicksPerQuarterNote * Tempo);
            long ticksPerSecond = ticksPerMinute / 60;
            // Inverse of CalculateMidiTime, so 720 MIDI ticks at 90 bpm gives 1 s. A tempo of zero
            // throws DivideByZeroException.
            return new TimeSpan((midiTime * TicksPerSecond) / ticksPerSecond);
        }
        
        /// <summary>
        /// Gets duration of a 16th note in terms of midi ticks.
        /// </summary>
        public int Duration16Th
        {
            get { return CalculateNoteDuration(1, 16); }
        }

        public int CalculateNoteDuration(int numerator, int denominator)
        {
            // A whole note is 4 quarters, or 1920 ticks. So 1/16 gives 120 and 3/8 gives 720.
            return (4*TicksPerQuarterNote*numerator)/denominator;
        }
    }
}
