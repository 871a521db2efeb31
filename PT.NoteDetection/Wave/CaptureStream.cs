using System;
using NAudio.Utils;
using NAudio.Wave;

namespace PT.NoteDetection.Wave
{
    /// <summary>
    ///     Contains captured audio signal. Can be used as a circular buffer (<see cref="Reset"/> and <see cref="Write"/> methods).
    /// </summary>
    public class CaptureStream : WaveStream
    {
        // mono 32bit IEEE floating point
        private const int SampleRate = 44100;
        private const int Channels = 1;
        
        private static readonly WaveFormat Format;
        private readonly CircularBuffer buf;
        private long totalBytes;

        static CaptureStream()
        {
            Format = WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, Channels);
        }

        /// <summary>
        /// Initializes new instance of the <see cref="CaptureStream"/> class.
        /// </summary>
        /// <param name="bufferLengthMilliseconds">Length of the capture circular buffer in milliseconds.</param>
        public CaptureStream(int bufferLengthMilliseconds)
        {
            // 44,100 samples times 4 bytes gives 176,400 bytes per second. Channels are left out
            // because the format is mono.
            long bytesPerSecond = Format.SampleRate * Format.BitsPerSample/8;
            // The product is computed as long, so it does not overflow. 10,000 ms gives 1,764,000
            // bytes.
            int bufferSize = (int)(bufferLengthMilliseconds*bytesPerSecond/1000);

            buf = new CircularBuffer(bufferSize);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanSeek { get { return false; } }

        public override WaveFormat WaveFormat { get { return Format; } }
        public override long Length { get { return this.totalBytes; } }
        public override long Position
        {
            // Bytes written minus bytes still buffered equals bytes already read. Position
            // therefore stays below Length exactly while unread bytes remain, which is what
            // HasData tests.
            get { return this.totalBytes - this.buf.Count; }
            set { throw new NotImplementedException("Seeking not implemented."); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Length counts every byte the buffer accepted since the last Reset, not the bytes
            // currently held; bytes that do not fit in a full buffer are dropped and not counted.
            this.totalBytes += this.buf.Write(buffer, offset, count);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.buf.Read(buffer, offset, count);
        }

        /// <summary>
        /// Clears all contents of the buffer and resets the internal read/write counters.
        /// </summary>
        public void Reset()
        {
            // Both counters must be cleared together, or Position and Length stop agreeing with
            // the buffer's contents.
            this.totalBytes = 0;
            buf.Reset();
        }
    }
}
