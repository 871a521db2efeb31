/*
 * Feeds a synthetic 16-bit recording through the MovingAverageFilter console program and checks
 * both energy files it writes. Each file must have the same format and about the input's length,
 * stay near zero over silence and hold steady over the tone, and the long window must rise later
 * than the short one.
 */
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using Xunit;

namespace PT.Tests
{
    public class MovingAverageFilterTests
    {
        private const int SampleRate = 8000;

        /// <summary>
        /// The output's WaveFormat is asserted first, then each pair of bytes becomes one 16-bit
        /// sample.
        /// </summary>
        private static short[] ReadSamples(string path, WaveFormat expectedFormat)
        {
            using (var reader = new WaveFileReader(path))
            {
                Assert.Equal(expectedFormat, reader.WaveFormat);
                var bytes = new byte[reader.Length];
                reader.ReadExactly(bytes);
                return Enumerable.Range(0, bytes.Length / 2).Select(i => BitConverter.ToInt16(bytes, 2 * i)).ToArray();
            }
        }

        [Fact]
        public void WritesLocalAndInstantEnergyOfTheInput()
        {
            var folder = TestFiles.NewFolder();
            var input = Path.Combine(folder, "rec16.wav");
            var local = Path.Combine(folder, "local.wav");
            var instant = Path.Combine(folder, "instant.wav");
            var format = new WaveFormat(SampleRate, 16, 1);
            // One second of silence, then two seconds of a tone.
            var samples = Enumerable.Range(0, 3 * SampleRate)
                .Select(i => i < SampleRate ? 0f : (float)(0.5 * Math.Sin(2 * Math.PI * 440 * i / SampleRate))).ToArray();
            TestFiles.WriteWav(input, format, samples);

            TestFiles.RunMain("MovingAverageFilter.Program, MovingAverageFilter", "-i", input, "-ol", local, "-oi", instant);

            var localEnergy = ReadSamples(local, format);
            var instantEnergy = ReadSamples(instant, format);
            foreach (var energy in new[] {localEnergy, instantEnergy})
            {
                // Up to two samples beyond the input's 24000 are tolerated.
                Assert.InRange(energy.Length, samples.Length, samples.Length + 2);
                Assert.All(energy.Take(SampleRate / 2), e => Assert.InRange(e, (short)0, (short)10));
                // Skipping 16000 samples starts one second into the tone, past even the
                // half-second window; the band 3000 to 5000 holds 4096, an eighth of 16-bit full
                // scale, which is the mean square of a sine of amplitude 0.5.
                Assert.All(energy.Skip(2 * SampleRate).Take(SampleRate / 2), e => Assert.InRange(e, (short)3000, (short)5000));
            }
            // The local window is one beat at 120 bpm, half a second; the instant one 0.05 s.
            Func<short[], int> risen = energy => Array.FindIndex(energy, e => e > 3000);
            // The tone starts at sample 8000, so the instant energy must pass 3000 within 800
            // samples, and the local energy more than 800 samples after that.
            Assert.InRange(risen(instantEnergy), SampleRate, 1.1 * SampleRate);
            Assert.True(risen(localEnergy) > risen(instantEnergy) + SampleRate / 10);
        }
    }
}
