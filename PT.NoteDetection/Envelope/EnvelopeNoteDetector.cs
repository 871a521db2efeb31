/*
 * Turns a mono 32-bit float stream into snare note-on and note-off MIDI events by comparing two
 * mean-square envelopes. Each Read pulls up to one second of samples and, for every sample,
 * advances a short local window, a long global window and a 30 ms absolute-amplitude window. A
 * note starts when local energy rises above scaled global energy. It ends once energy drops back
 * and a fixed release time has passed since onset. Event times are taken from the stream's
 * CurrentTime and converted to MIDI ticks through TimeService. Onset and release state carry
 * across Read calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NAudio.Midi;
using NAudio.Wave;
using PT.NoteDetection.Midi;
using PT.NoteDetection.Util;

namespace PT.NoteDetection.Envelope
{
    public class EnvelopeNoteDetector
    {
        private const int Channels = 1;
        /// <summary>
        /// Absolute floor added to the scaled global energy, so near-silence, where both envelopes
        /// are tiny, does not trigger a note.
        /// </summary>
        private const float MinimumLevel = 0.005f;

        /// <summary>
        /// Factor by which local energy must exceed global energy; the constructor sets it to 1.4.
        /// </summary>
        private float SensitivityThreshold { get; set; }
        private readonly float InstantWindowWidth;
        private readonly float LocalWindowWidth;
        private readonly float GlobalWindowWidth;
        private readonly WaveStream source;
        private readonly WaveBuffer buffer;
        private readonly int bufferSizeBytes;
        private readonly WaveFormat format;
        private readonly MovingAverage local;
        private readonly MovingAverage global;
        private readonly MovingAverage instant;
        private readonly MovingAverage variance;

        /// <summary>
        /// MIDI times of the open note and of its pending release. -1 means none, because 0 is a
        /// valid time.
        /// </summary>
        private long noteOnTime;
        private long noteOffTime;
        private TimeService timeService;

        public TimeService TimeService
        {
            get { return timeService = timeService ?? new TimeService(); }
            set { timeService = value; }
        }

        /// <summary>
        /// Minimum MIDI ticks from note-on before a note-off is emitted. At 90 BPM (720 ticks per
        /// second), 30 ticks is about 42 ms.
        /// </summary>
        private int ReleaseTime
        {
            get { return 30; }
        }

        public EnvelopeNoteDetector(WaveStream sourceStream, TimeService timeService)
        {
            this.source = sourceStream;
            format = WaveFormat.CreateIeeeFloatWaveFormat(sourceStream.WaveFormat.SampleRate, Channels);
            // The source must already be mono IEEE float at its own sample rate; any other format
            // is rejected here instead of being read as floats later.
            if (!format.Equals(sourceStream.WaveFormat))
                throw new ArgumentException(
                    "Format of source stream does not match expected format. Expected: " + format);
            // One second of audio: at 44100 Hz and 32 bits this is 176400 bytes, so each Read
            // handles up to 44100 samples.
            this.bufferSizeBytes = format.SampleRate*format.BitsPerSample/8;
            this.buffer = new WaveBuffer(bufferSizeBytes);

            TimeService = timeService;
            InstantWindowWidth = 0.03f;
            // Window widths are fixed here from the tempo at construction. At 90 BPM the local
            // window is a 32nd of a beat, 60/90/32 s or 918 samples at 44100 Hz. The global window
            // is four beats, about 2.67 s or roughly 117600 samples.
            LocalWindowWidth = (60.0f/TimeService.Tempo)/32.0f;
            GlobalWindowWidth = (60.0f/TimeService.Tempo)*4.0f;
            // instant averages absolute amplitude for the velocity. local and global average
            // squared samples, which is energy. variance averages the squared gap between global
            // and local energy and only feeds the trace output.
            instant = new MovingAverage(new RectangularWindowFunction<float>(CalculateWindowWidthSamples(InstantWindowWidth)), Math.Abs);
            local = new MovingAverage(new RectangularWindowFunction<float>(CalculateWindowWidthSamples(LocalWindowWidth)), SampleOperation.Power2);
            global = new MovingAverage(new RectangularWindowFunction<float>(CalculateWindowWidthSamples(GlobalWindowWidth)), SampleOperation.Power2);
            variance = new MovingAverage(new RectangularWindowFunction<float>(CalculateWindowWidthSamples(GlobalWindowWidth)), SampleOperation.Identity);

            this.SensitivityThreshold = 1.4f;
            this.noteOnTime = noteOffTime = -1;
        }

        public IList<NoteEvent> Read()
        {
            var events = new List<NoteEvent>();
            int releaseTime = ReleaseTime;

            // Read may return fewer bytes than requested; only the bytes read are processed, four
            // bytes per float sample.
            int bytesRead = this.source.Read(buffer.ByteBuffer, 0, bufferSizeBytes);
            int floatCount = bytesRead / 4;

            for (int i = 0; i < floatCount; ++i)
            {
                float sample = buffer.FloatBuffer[i];

                this.local.Advance(sample);
                this.global.Advance(sample);
                this.instant.Advance(sample);

                float localMean = local.Average();
                float globalMean = global.Average();
                float diff = globalMean - localMean;
                this.variance.Advance(diff*diff);
                float varianceMean = variance.Average();

                // Onset test. For example, with global energy 0.01 the local energy must exceed
                // 0.01*1.4+0.005 = 0.019.
                if (globalMean * SensitivityThreshold + MinimumLevel < localMean)
                {
                    if( this.noteOnTime < 0)
                    {
                        this.noteOnTime = CalculateMidiTime(i*4, bytesRead);
                        // Velocity is the mean absolute amplitude over 30 ms scaled to 0-127,
                        // truncated; an average of 0.5 gives 63.
                        events.Add(EventHelper.CreateNoteOnEvent(noteOnTime, (sbyte)(instant.Average() * 127)));
                        Trace.WriteLine(String.Format("NoteOn :{0} l:{1:F4} g:{2:F4} t:{3}, v:{4}", noteOnTime, localMean, globalMean, SensitivityThreshold, varianceMean), "Internal.Data");
                    }
                    else if( 0 < this.noteOffTime)
                    {
                        // cancel note off
                        this.noteOffTime = -1;
                    }
                }                    
                else if( 0 <= noteOnTime && noteOffTime < 0 )
                {
                    // Energy fell back while a note is open. The first drop is recorded as the
                    // note-off time, but the note stays open until the release check below passes.
                    this.noteOffTime = CalculateMidiTime(i * 4, bytesRead);
                }

                if ( 0 <= noteOffTime)
                {
                    // The duration is measured from onset, not from the drop, so a short hit stays
                    // open for at least ReleaseTime ticks. The emitted event still carries the
                    // recorded drop time.
                    long releaseDuration = CalculateMidiTime(i * 4, bytesRead) - noteOnTime;
                    if(releaseTime < releaseDuration)
                    {
                        events.Add(EventHelper.CreateNoteOffEvent(noteOffTime));
                        this.noteOnTime = noteOffTime = -1;
                    }
                }
            }

            // A short read means the stream had no more data, so an open note gets a note-off
            // stamped at the end of this chunk.
            if (bytesRead < bufferSizeBytes && 0 <= noteOnTime )
            {
                events.Add(EventHelper.CreateNoteOffEvent(this.CalculateMidiTime(bytesRead, bytesRead)));
            }


            return events;
        }

        private long CalculateMidiTime(int processedByteOffset, int chunkSizeBytes)
        {
            TimeSpan timeSinceProcessedChunkStart = this.CalculateTimespanFromStreamStart(processedByteOffset, chunkSizeBytes);
            return TimeService.CalculateMidiTime(timeSinceProcessedChunkStart);
        }

        /// <summary>
        /// Timestamps a byte offset inside the chunk just read. source.CurrentTime points past the
        /// chunk's end, so the duration of the bytes after the offset is subtracted. For example, a
        /// 176400-byte chunk at offset 88200 leaves 88200 bytes, which is 0.5 s at 176400 bytes per
        /// second, giving CurrentTime minus 5,000,000 ticks.
        /// </summary>
        private TimeSpan CalculateTimespanFromStreamStart(int byteOffset, int chunkSizeBytes)
        {
            if (byteOffset < 0 || chunkSizeBytes < 0 || chunkSizeBytes < byteOffset)
                throw new ArgumentOutOfRangeException();

            int sampleSizeBytes = this.source.WaveFormat.BitsPerSample / 8;
            int bytesPerSecond = this.source.WaveFormat.SampleRate * sampleSizeBytes;
            int remainingBytes = chunkSizeBytes - byteOffset;

            long timeElapsedSinceChunkStartTicks = (TimeService.TicksPerSecond * remainingBytes)/bytesPerSecond;
            return new TimeSpan(this.source.CurrentTime.Ticks - timeElapsedSinceChunkStartTicks);
        }

        /// <summary>
        /// Converts seconds to whole samples by truncating. A width under one sample is refused,
        /// because a zero-capacity queue cannot accept samples.
        /// </summary>
        private int CalculateWindowWidthSamples(float seconds)
        {
            var samples = (int) (format.SampleRate*seconds);
            if(samples < 1)
                throw new ArgumentException(string.Format("A window width of {0} s would result in a window width of 0 samples", seconds));
            return samples;
        }

        public override string ToString()
        {
            return string.Format(
                "Type: {0}. Threshold: {1}, Minimum Level: {2}, Release time: {3}, ",
                GetType().Name, SensitivityThreshold, MinimumLevel,
                ReleaseTime);
        }
    }
}
