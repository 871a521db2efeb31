using System;
using NAudio.Wave;

namespace PT.UI.Windows.Audio
{
    /// <summary>
    /// The metronome's click sound: silence, except for a sine tone for the length asked of
    /// GenerateTone. Read always fills the whole buffer, so playback never ends on its own.
    /// </summary>
    public class ToneGenerator : WaveProvider32
    {
        private const int SampleRate = 44100;
        private const double QuarterNoteFrequency = 880;

        private readonly object sync = new object();
        private readonly double frequency;
        private int toneSamplesLeft;
        private int toneSamplesPlayed;

        private ToneGenerator(double frequency) : base(SampleRate, 1)
        {
            this.frequency = frequency;
        }

        public static ToneGenerator CreateQuarterNoteToneGenerator()
        {
            return new ToneGenerator(QuarterNoteFrequency);
        }

        /// <summary>
        /// Makes the next milliseconds of output a tone. Called from the metronome's timer thread.
        /// </summary>
        public void GenerateTone(int milliseconds)
        {
            lock (sync)
            {
                toneSamplesLeft = SampleRate * milliseconds / 1000;
                toneSamplesPlayed = 0;
            }
        }

        public override int Read(float[] buffer, int offset, int sampleCount)
        {
            int toneStart, toneCount;
            lock (sync)
            {
                toneStart = toneSamplesPlayed;
                toneCount = Math.Min(sampleCount, toneSamplesLeft);
                toneSamplesLeft -= toneCount;
                toneSamplesPlayed += toneCount;
            }

            for (var i = 0; i < sampleCount; i++)
            {
                buffer[offset + i] = i < toneCount
                    ? (float)Math.Sin(2 * Math.PI * frequency * (toneStart + i) / SampleRate)
                    : 0f;
            }
            return sampleCount;
        }
    }
}
