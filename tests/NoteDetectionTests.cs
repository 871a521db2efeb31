/*
 * Tests note detection end to end on generated drum recordings. The console tests write a float
 * WAV into a fresh folder, run the program's Main through TestFiles.RunMain and read the report
 * back. The remaining tests cover DetectionController events, TimeService, EnvelopeNoteDetector,
 * CaptureStream and CircularArrayQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;
using NAudio.Wave;
using PT.NoteDetection;
using PT.NoteDetection.Envelope;
using PT.NoteDetection.Midi;
using PT.NoteDetection.Util;
using PT.NoteDetection.Wave;
using Xunit;

namespace PT.Tests
{
    public class NoteDetectionTests
    {
        private const string ConsoleProgram = "PT.UI.Console.Program, PT.UI.Console";
        private const int SampleRate = 44100;
        /// <summary>
        /// Hit starts in seconds; each hit lasts 0.1 s, so the last one ends at 2.7 s, inside the
        /// three-second recording.
        /// </summary>
        private static readonly double[] Hits = {0.5, 1.25, 2.0, 2.6};

        /// <summary>
        /// Low noise with a sharp, quickly decaying drum hit starting at each of the given seconds.
        /// </summary>
        private static float[] Recording(double seconds, double[] hitTimes)
        {
            // A fixed seed makes the background noise, within ±0.001, identical on every run.
            var random = new Random(1);
            var samples = new float[(int)(seconds * SampleRate)];
            for (var i = 0; i < samples.Length; i++)
                samples[i] = (float)(random.NextDouble() - 0.5) * 0.002f;
            foreach (var hit in hitTimes)
                for (var i = 0; i < SampleRate / 10; i++)
                {
                    var t = (double)i / SampleRate;
                    // Each hit is a 200 Hz sine of peak 0.8 decaying with a 10 ms time constant,
                    // added over the noise for 4410 samples; the hit at 2.6 s starts at index
                    // 114660.
                    samples[(int)(hit * SampleRate) + i] += (float)(0.8 * Math.Exp(-t / 0.01) * Math.Sin(2 * Math.PI * 200 * t));
                }
            return samples;
        }

        private static string WriteRecording(string folder)
        {
            var input = Path.Combine(folder, "rec.wav");
            TestFiles.WriteWav(input, WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, 1), Recording(3.0, Hits));
            return input;
        }

        [Fact]
        public void ConsoleReportsEachHitAtItsTime()
        {
            var folder = TestFiles.NewFolder();
            var input = WriteRecording(folder);
            var report = Path.Combine(folder, "report.txt");

            TestFiles.RunMain(ConsoleProgram, "-t", "120", "-i", input, "-o", report);

            var lines = File.ReadAllLines(report);
            Assert.Equal($"Analyzing file: \"{input}\"", lines[0]);
            Assert.StartsWith("Detector: Type: EnvelopeNoteDetector", lines[1]);
            Assert.Equal("Tempo: 120", lines[2]);
            // The first three lines name the input, detector and tempo, and the fourth is skipped;
            // each later line is a comma-separated list of integers.
            var notes = lines.Skip(4).Select(l => l.Split(',').Select(int.Parse).ToArray()).ToArray();
            Assert.Equal(Hits.Length, notes.Length);
            for (var i = 0; i < Hits.Length; i++)
            {
                // The first field is in milliseconds: the hit at 1.25 s must be reported between
                // 1249 and 1255.
                Assert.InRange(notes[i][0], Hits[i] * 1000 - 1, Hits[i] * 1000 + 5);
                Assert.InRange(notes[i][1], 0, 127);
            }
        }

        [Fact]
        public void ConsolePrintsTheErrorForAnotherWavFormat()
        {
            var folder = TestFiles.NewFolder();
            var input = Path.Combine(folder, "rec16.wav");
            var report = Path.Combine(folder, "rec16.txt");
            // The same kind of signal is written as 16-bit PCM, a format the detector refuses.
            TestFiles.WriteWav(input, new WaveFormat(SampleRate, 16, 1), Recording(1.0, new[] {0.5}));

            var printed = TestFiles.RunMain(ConsoleProgram, "-t", "120", "-i", input, "-o", report);

            Assert.Contains("mono (single channel) 32-bit IEEE float", printed);
            // ReadAllLines throws on a missing file, so the report must have been created even
            // though nothing was written to it.
            Assert.Empty(File.ReadAllLines(report));
        }

        [Fact]
        public void ConsoleWritesBesideTheInputAppendsAndShowsUsage()
        {
            var input = WriteRecording(TestFiles.NewFolder());
            // With no -o the report goes beside the input as rec.out.txt.
            var report = Path.ChangeExtension(input, ".out.txt");

            TestFiles.RunMain(ConsoleProgram, "-t", "120", "-i", input);
            var once = File.ReadAllLines(report).Length;
            TestFiles.RunMain(ConsoleProgram, "-t", "120", "-i", input, "-a");

            // One run writes four header lines plus one line a hit, 8 in all; with -a the second
            // run adds another 8 instead of replacing them.
            Assert.Equal(4 + Hits.Length, once);
            Assert.Equal(2 * once, File.ReadAllLines(report).Length);
            Assert.Contains("Usage:", TestFiles.RunMain(ConsoleProgram, "-t", "120"));
        }

        [Fact]
        public void ControllerRaisesNoteOnsOnly()
        {
            var folder = TestFiles.NewFolder();
            var notes = new List<NoteEvent>();
            using (var input = File.OpenRead(WriteRecording(folder)))
            {
                var controller = new DetectionController {Capture = new WaveStreamAudioCapture(input)};
                controller.NoteDetected += (s, e) => notes.Add(e.Note);
                controller.Start();
                // The notes are checked only after Stop and after the input stream is closed, so
                // every detection for the file must have been raised by then.
                controller.Stop();
            }

            Assert.Equal(Hits.Length, notes.Count);
            Assert.All(notes, n => Assert.Equal(MidiCommandCode.NoteOn, n.CommandCode));
        }

        [Fact]
        public void TimeServiceConvertsBothWaysAtItsTempo()
        {
            var service = new TimeService {Tempo = 120};

            // At 120 bpm, 960 ticks a second means 480 ticks a quarter, so 1440 ticks are 1.5 s
            // and a sixteenth is 480 / 4 = 120.
            Assert.Equal(960, service.CalculateMidiTime(TimeSpan.FromSeconds(1)));
            Assert.Equal(TimeSpan.FromSeconds(1.5), service.CalculateTime(1440));
            Assert.Equal(120, service.Duration16Th);
        }

        [Fact]
        public void DetectorRefusesASourceThatIsNotMonoFloat()
        {
            var stereo = new RawSourceWaveStream(new MemoryStream(), WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, 2));
            var pcm = new RawSourceWaveStream(new MemoryStream(), new WaveFormat(SampleRate, 16, 1));

            // Both streams are empty, so the refusal must come from the format alone.
            Assert.Throws<ArgumentException>(() => new EnvelopeNoteDetector(stereo, new TimeService()));
            Assert.Throws<ArgumentException>(() => new EnvelopeNoteDetector(pcm, new TimeService()));
        }

        [Fact]
        public void CaptureStreamCountsWritesAndReadsUntilReset()
        {
            var stream = new CaptureStream(1000);
            stream.Write(new byte[400], 0, 400);
            // Only 200 of the 400 bytes are written, so Length is 600; reading 500 leaves Position
            // at 500.
            stream.Write(new byte[400], 0, 200);
            var read = stream.Read(new byte[500], 0, 500);

            Assert.Equal(500, read);
            Assert.Equal(600, stream.Length);
            Assert.Equal(500, stream.Position);
            Assert.True(stream.HasData(0));

            // Reset zeroes both counters, after which HasData(0) turns false.
            stream.Reset();
            Assert.Equal(0, stream.Length);
            Assert.Equal(0, stream.Position);
            Assert.False(stream.HasData(0));
        }

        [Fact]
        public void CircularArrayQueueDropsItsOldestItemWhenFull()
        {
            var queue = new CircularArrayQueue<int>(3);
            foreach (var i in new[] {1, 2, 3, 4, 5}) queue.Add(i);

            // With capacity 3 the three newest items remain, oldest first, and index 0 is the
            // oldest.
            Assert.Equal(new[] {3, 4, 5}, queue);
            Assert.Equal(3, queue[0]);
            queue.Remove();
            Assert.Equal(new[] {4, 5}, queue);
            // The index is checked against the two items held, not against the capacity of three.
            Assert.Throws<ArgumentOutOfRangeException>(() => queue[2]);
        }
    }
}
