using System;
using System.IO;
using System.Reflection;
using NAudio.Wave;
using Xunit;

// The console programs' tests redirect Console.Out and the metronome's test measures time, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PT.Tests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "pt-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void WriteWav(string path, WaveFormat format, float[] samples)
        {
            using (var writer = new WaveFileWriter(path, format))
            {
                writer.WriteSamples(samples, 0, samples.Length);
            }
        }

        /// <summary>
        /// Runs a console program's Main as the command line would, and returns what it printed.
        /// </summary>
        public static string RunMain(string programType, params string[] args)
        {
            var main = Type.GetType(programType, true).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                main.Invoke(null, new object[] {args});
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
