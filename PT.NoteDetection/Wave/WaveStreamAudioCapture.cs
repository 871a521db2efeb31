using System.IO;
using NAudio.Wave;

namespace PT.NoteDetection.Wave
{
    /// <summary>
    ///     Provides audio signal from a WAV stream.
    /// </summary>
    public class WaveStreamAudioCapture : AudioCapture
    {
        private const int ReadBufferSize = 1024;
        private readonly WaveFileReader reader;

        public WaveStreamAudioCapture(Stream waveFile)
        {
            reader = new WaveFileReader(waveFile);
            // Any sample rate is accepted, but the stream must be mono 32-bit float, the only
            // layout the detector reads.
            var requiredFormat = WaveFormat.CreateIeeeFloatWaveFormat(reader.WaveFormat.SampleRate, 1);
            if (!reader.WaveFormat.Equals(requiredFormat))
                throw new System.ArgumentException("Input WAV stream must be a mono (single channel) 32-bit IEEE float encoded stream.");
        }

        /// <summary>
        /// Runs synchronously and returns only after the whole stream has gone to Output in
        /// 1024-byte (256-sample) chunks, raising NewData per chunk, or after a NewData handler
        /// calls Stop. Output must be set beforehand.
        /// </summary>
        public override void Start()
        {
            IsCapturing = true;
            var buffer = new byte[ReadBufferSize];

            int byteCount;
            while (IsCapturing && (byteCount = reader.Read(buffer, 0, ReadBufferSize)) > 0)
            {
                Output.Write(buffer, 0, byteCount);
                OnNewData();
            }

            IsCapturing = false;
        }

        public override void Stop()
        {
            if (!IsCapturing) return;
            IsCapturing = false;
        }
    }
}
