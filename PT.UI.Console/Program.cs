/*
 * Reads command-line options, runs a recorded audio file through a note detector and writes one
 * line per detected note-on event, giving its time in milliseconds and its velocity, to a text
 * file. Main parses -i, -o, -t and -a, derives a default output path beside the input, and prints
 * usage when either path is missing. AnalyzeFile hands the input stream to a DetectionController,
 * writes a header, subscribes to NoteDetected and then starts detection. Exceptions from analysis
 * are printed to the console.
 */
using System;
using System.IO;
using System.Linq;

using PT.NoteDetection;

using NAudio.Midi;

namespace PT.UI.Console
{
    public class Program
    {
        static void Main(string[] args)
        {
            string inputPath = string.Empty;
            string outputPath = string.Empty;
            int tempo = 90;

            // The loop stops one short of the end so that args[i + 1] always exists; a
            // value-taking flag in last position is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                string arg = args[i];

                if (arg == "-i")
                {
                    inputPath = args[i + 1];
                    i++;
                }
                else if (arg == "-o")
                {
                    outputPath = args[i + 1];
                    i++;
                }
                else if (arg == "-t")
                {
                    // A tempo that is not a whole number leaves no input, so the usage text is shown.
                    if (!Int32.TryParse(args[i + 1], out tempo))
                    {
                        inputPath = string.Empty;
                        break;
                    }
                    i++;
                }
            }

            // For example, input "rec/song.wav" gives output "rec/song.out.txt".
            if (string.IsNullOrEmpty(outputPath) && !string.IsNullOrEmpty(inputPath))
                outputPath = Path.Combine(Path.GetDirectoryName(inputPath) ?? string.Empty, Path.GetFileNameWithoutExtension(inputPath) + ".out.txt");

            // -a takes no value, so it is looked up across all arguments rather than in the loop
            // above.
            bool appendToOutput = args.Contains("-a");

            if (string.IsNullOrEmpty(inputPath) || string.IsNullOrEmpty(outputPath))
            {
                System.Console.WriteLine("Usage: {0} -t <tempo> -i <inputFilePath> -o <outputFilePath> [-a]", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                return;
            }

            try
            {
                System.Console.WriteLine("Analyzing file: " + inputPath);
                System.Console.WriteLine("Writing output to: " + outputPath);
                AnalyzeFile(inputPath, outputPath, appendToOutput, tempo);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        static void AnalyzeFile(string inputPath, string outputPath, bool appendToOutput, int tempo)
        {
            using (FileStream fs = new FileStream(inputPath, FileMode.Open, FileAccess.Read))
            using (StreamWriter writer = new StreamWriter(outputPath, appendToOutput))
            {
                DetectionController dc = new DetectionController();
                dc.Capture = new PT.NoteDetection.Wave.WaveStreamAudioCapture(fs);
                dc.InitializeComponents();
                dc.Tempo = tempo;

                writer.WriteLine("Analyzing file: \"{0}\"", inputPath);
                writer.WriteLine("Detector: {0}", dc.Detector);
                writer.WriteLine("Tempo: {0}", dc.Tempo);
                writer.WriteLine("t - Time (ms), v - Velocity (0..127)");

                dc.NoteDetected += delegate(object s, NoteDetectedEventArgs e)
                {
                    NoteEvent note = e.Note;
					// Only NoteOn events are written; other command codes are dropped.
					if (note.CommandCode == MidiCommandCode.NoteOn)
					{
						TimeSpan time = dc.TimeService.CalculateTime(e.Note.AbsoluteTime);
	
						int vel = e.Note.Velocity;

						// Milliseconds are truncated to a whole number and right-aligned in 13
						// columns, and velocity is right-aligned in 3.
						writer.WriteLine("{0, 13}, {1, 3}", (long)time.TotalMilliseconds, vel);
					}
                };

                // The handler is attached before Start so detected notes reach the writer, which
                // is disposed once Start returns.
                dc.Start();
            }
        }
    }
}
