using System;
using System.Diagnostics;
using System.IO;
using NAudio.Wave;

namespace MovingAverageFilter
{
    /// <summary>
    /// Parses the command line, fills in defaults and derived output names, then runs both
    /// moving-average filters over one input file.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string inputPath = null;
            string outputPathLocalAvg = null;
            string outputPathInstantAvg = null;
            int tempo = -1;
            double wndInstantAverage = -1;
            double wndLocalAverage = -1;

            // The loop stops one short of the end so every args[i + 1] exists; a flag given as the
            // last argument is ignored, and unrecognised arguments fall through the switch.
            for (int i = 0; i < args.Length - 1; i++) {
                string argument = args[i];
                switch (argument)
                {
                    case "-i":
                        inputPath = args[i + 1];
                        i++;
                        break;
                    case "-ol":
                        outputPathLocalAvg = args[i + 1];
                        i++;
                        break;
                    case "-oi":
                        outputPathInstantAvg = args[i + 1];
                        i++;
                        break;
                    case "-t":
                        if (!int.TryParse(args[i + 1], out tempo))
                        {
                            tempo = -1;
                        }
                        break;
                    case "-wl":
                        if (!double.TryParse(args[i + 1], out wndLocalAverage))
                        {
                            wndLocalAverage = -1;
                        }
                        break;
                    case "-wi":
                        if (!double.TryParse(args[i + 1], out wndInstantAverage))
                        {
                            wndInstantAverage = -1;
                        }
                        break;
                }
            }

            // Set defaults.
            if (tempo < 0) tempo = 120;
            // A negative value marks "not given", so any negative number the user passes is
            // replaced by the default as well.
            if (wndInstantAverage < 0) wndInstantAverage = 0.05;
            // The local window defaults to one beat: at the default tempo of 120 that is 60 / 120
            // = 0.5 seconds.
            if (wndLocalAverage < 0) wndLocalAverage = 60f / tempo;

            if (string.IsNullOrEmpty(inputPath))
            {
                // Argument {1} is the running process name and {0} is the newline, so the usage
                // text spans three lines.
                Console.WriteLine("Usage: {1} -i <inputFilePath> {0}" +
                                  "          [-wl <LocalEnergyWindow>] [-wi <InstantEnergyWindow>] | [-t <Tempo>]{0}" +
                                  "          [-ol <OutputPathLocalAvg>] [-oi <OutputPathInstantAvg>]", Environment.NewLine, Process.GetCurrentProcess().ProcessName);
                return;
            }

            if (string.IsNullOrEmpty(outputPathLocalAvg))
            {
                // Only the file name is kept, so the output lands in the current directory; for
                // example "music/song.wav" gives "song.l.wav".
                outputPathLocalAvg = Path.GetFileNameWithoutExtension(inputPath) + ".l" + Path.GetExtension(inputPath);
            }

            if (string.IsNullOrEmpty(outputPathInstantAvg))
            {
                outputPathInstantAvg = Path.GetFileNameWithoutExtension(inputPath) + ".i" + Path.GetExtension(inputPath);
            }

            Console.WriteLine("Processing input: '{1}'{0}Instant average energy output: '{2}'{0}Local avarage energy output: '{3}'", Environment.NewLine,
                              inputPath, outputPathInstantAvg, outputPathLocalAvg);

            FilterLocalAndInstantEnergy(inputPath, outputPathLocalAvg, outputPathInstantAvg, tempo, wndInstantAverage, wndLocalAverage);

            Console.WriteLine("Done.");
        }

        /// <summary>
        /// Filters to files: local (slow) and instant (fast) energy average
        /// </summary>
        /// <param name="inputPath">Input path to a wav file</param>
        /// <param name="outputPathLocalAvg">Output pat where to store the local (slow) energy average</param>
        /// <param name="outputPathInstantAvg">Output pat where to store the instant (fast) energy average</param>
        /// <param name="wndInstantAverage">Window length in seconds for instant average filter</param>
        /// <param name="wndLocalAverage">Window length in seconds for local average filter</param>
        private static void FilterLocalAndInstantEnergy(string inputPath, string outputPathLocalAvg, string outputPathInstantAvg,
                                                        int tempo, double wndInstantAverage, double wndLocalAverage)
        {
            // WaveFileReader is not reentrant and it cannot be used for multiple
            // overlapping MovingAverageStreams. For this reason the file 
            // content is stored in a MemoryStream and used as the source for each filter.
            byte[] cachedBytes = File.ReadAllBytes(inputPath);

            // Instantiate two readers for the two different filters
            using (MovingAverageStream magLocalEnergy = new MovingAverageStream(new WaveFileReader(new MemoryStream(cachedBytes)), wndLocalAverage))
            using (MovingAverageStream magInstantEnergy = new MovingAverageStream(new WaveFileReader(new MemoryStream(cachedBytes)), wndInstantAverage))
            {
                // Both readers parse the same bytes, so the local stream's format also describes
                // the instant stream.
                WaveFormat format = magLocalEnergy.WaveFormat;

                // Create output writers for local and instant average filters
                using (WaveFileWriter wfwLocalEnergy = new WaveFileWriter(outputPathLocalAvg, format))
                using (WaveFileWriter wfwInstantEnergy = new WaveFileWriter(outputPathInstantAvg, format))
                {
                    // Create caches that can buffer up to 4 seconds of sounds

                    int bufLength = 4 * format.SampleRate * format.BitsPerSample / 8;

                    // Each buffer holds 4 * SampleRate * BitsPerSample / 8 bytes, so for 44100 Hz
                    // 16-bit mono that is 352800 bytes.
                    byte[] localBuffer = new byte[bufLength];
                    byte[] instantBuffer = new byte[bufLength];

                    // The non-short-circuit '|' below makes both Read calls run on every pass, so
                    // both streams advance together and instantRead is always assigned before use.
                    int localRead, instantRead;

                    // Read the input while one of the readers has data and process them
                    while ((localRead = magLocalEnergy.Read(localBuffer, 0, localBuffer.Length)) > 0 |
                           (instantRead = magInstantEnergy.Read(instantBuffer, 0, instantBuffer.Length)) > 0)
                    {
                        // Write data to outputs
                        if (localRead > 0) wfwLocalEnergy.WriteData(localBuffer, 0, localRead);
                        if (instantRead > 0) wfwInstantEnergy.WriteData(instantBuffer, 0, instantRead);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wave stream filter (wrapper) which applies moving average filter.
    /// </summary>
    internal class MovingAverageStream : WaveStream
    {
        /// <summary>
        /// The read-ahead buffer holds this many seconds of samples, using the same size formula as
        /// the caller's buffers.
        /// </summary>
        private const int BufLengthSeconds = 4;
        /// <summary>
        /// This is the wrapped source stream; Close closes it, so this filter owns it.
        /// </summary>
        private readonly WaveStream input;
        private readonly byte[] rBuffer;
        private readonly SampleWindow window;
        /// <summary>
        /// rBytes is the count of valid bytes in rBuffer and rPos is the next unread byte; starting
        /// both at -1 makes the first Read refill the buffer.
        /// </summary>
        private int rBytes;
        private int rPos;
        /// <summary>
        /// This counts the bytes handed out so far and is what Position reports.
        /// </summary>
        private int pos;

        /// <summary>
        /// Instantiates new MovingAverageStream filter.
        /// </summary>
        /// <param name="inputStream">Input stream which needs to be filtered.</param>
        /// <param name="widthSeconds">Moving average window width in seconds.</param>
        public MovingAverageStream(WaveStream inputStream, double widthSeconds)
        {
            input = inputStream;

            WaveFormat format = inputStream.WaveFormat;

            int bufLength = BufLengthSeconds * format.SampleRate * format.BitsPerSample / 8;

            rBuffer = new byte[bufLength];
            rPos = rBytes = -1;
            pos = 0;

            // The width is counted in samples, not bytes: 0.05 s at 44100 Hz truncates to 2205
            // samples.
            int windowWidth = (int) (format.SampleRate*widthSeconds);

            window = new SampleWindow(windowWidth);
        }

        /// <summary>
        /// Decodes 16-bit little-endian samples, keeps a running window of their energies and emits
        /// the window average, whose output lags the input by about half a window.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (offset + count > buffer.Length)
                throw new ArgumentException("buffer cannot hold requested data");

            int written = 0;
            int position = offset;

            while (written < count)
            {
                // Refill only after every byte of the previous chunk has been consumed; a return
                // of zero or less means the input is exhausted.
                if (rPos >= rBytes)
                {
                    rBytes = input.Read(rBuffer, 0, rBuffer.Length);
                    if (rBytes <= 0) break;
                    rPos = 0;
                }

                while (written < count && rPos < rBytes)
                {
                    // Dropping the oldest sample first keeps the window from throwing when full,
                    // so once full it slides by one sample per input sample.
                    if (window.IsFull) window.Remove();

                    // This assembles the low byte and high byte; for example, bytes 0xFE, 0xFF
                    // give 0xFFFE, which the unchecked cast turns into -2.
                    int pair = rBuffer[rPos + 1] << 8;
                    pair += rBuffer[rPos];
                    window.Add(unchecked((short) pair));

                    rPos += 2;

                    // With a width of 5 the half-width is 2, so the first average is written after
                    // the third sample.
                    if (window.IsAverageAvailable)
                        // Write average
                        PutSample(window.Average, buffer, ref position, ref written);
                }
            }

            // This is reached only once the input is exhausted, and it keeps removing the oldest
            // samples and emitting averages until no more than half a window remains; later calls
            // then return 0.
            while (written < count && window.IsAverageAvailable)
            {
                // Drain the remaining average values if any remaining
                window.Remove();
                PutSample(window.Average, buffer, ref position, ref written);
            }

            pos += written;
            return written;
        }

        /// <summary>
        /// Writes the value low byte first and then the high byte, which matches the input's 16-bit
        /// little-endian layout.
        /// </summary>
        private static void PutSample(short value, byte[] buffer, ref int position, ref int written)
        {
            buffer[position] = unchecked((byte) value);
            value >>= 8;
            buffer[position + 1] = unchecked((byte) value);
            position += 2;
            written += 2;
        }

        public override void Close()
        {
            base.Close();
            input.Close();
        }

        public override bool CanSeek => false;

        public override WaveFormat WaveFormat => input.WaveFormat;

        /// <summary>
        /// This reports the source length, not a count of filtered output bytes.
        /// </summary>
        public override long Length => input.Length;

        public override long Position
        {
            get { return pos; }
            set { throw new NotSupportedException("Seeking is not supported"); }
        }
    }

    /// <summary>
    /// This is a fixed-capacity circular buffer of squared, scaled samples that keeps a running
    /// sum, so that the average costs O(1) for each sample.
    /// </summary>
    internal class SampleWindow
    {
        #region Backing Fields

        private readonly short[] samples;
        /// <summary>
        /// This is the number of samples a centred window needs before it has enough data; it is 2
        /// for a width of 5 and also 2 for a width of 6.
        /// </summary>
        private readonly int half;
        /// <summary>
        /// Both indices wrap modulo the capacity, and SampleCount tells apart a full window from an
        /// empty one when the indices are equal.
        /// </summary>
        private int addIndex;
        private int removeIndex;

        #endregion

        #region Constructors

        public SampleWindow(int windowWidth)
        {
            samples = new short[windowWidth];
            Sum = addIndex = removeIndex = 0;
            SampleCount = 0;

            half = (windowWidth - 1)/2;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A long holds the running total, because a window of thousands of values near 32767 would
        /// overflow an int.
        /// </summary>
        public long Sum { get; private set; }

        public int SampleCount { get; private set; }

        /// <summary>
        /// This uses integer division, which truncates, and an empty window reports 0.
        /// </summary>
        public short Average => SampleCount != 0 ? (short) (Sum/SampleCount) : (short) 0;

        public bool IsFull => SampleCount == samples.Length;

        public bool IsEmpty => SampleCount == 0;

        public bool IsAverageAvailable => SampleCount > half;

        #endregion

        #region Public Methods

        public void Add(short sample)
        {
            if (IsFull)
                throw new InvalidOperationException("Collection is full");

            // The square is computed in int and scaled back into short range; for example, 16384
            // squared divided by 32767 gives 8192.
            Sum += samples[addIndex] = unchecked((short) ((sample*sample)/short.MaxValue));
            addIndex++;
            addIndex %= samples.Length;

            SampleCount++;
        }

        public void Remove()
        {
            if (IsEmpty)
                throw new InvalidOperationException("Collection is empty.");

            // Subtracting the stored scaled value, not a recomputed one, keeps Sum exactly equal
            // to the total of the values in the window.
            Sum -= samples[removeIndex];
            removeIndex++;
            removeIndex %= samples.Length;

            SampleCount--;
        }

        #endregion
    }
}
