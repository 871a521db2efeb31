/*
 * Keeps a running sum of a per-sample transform over a fixed-width window, so each Advance and
 * each Average take constant time.
 */
using System;
using PT.NoteDetection.Util;

namespace PT.NoteDetection.Envelope
{
    public class MovingAverage
    {
        private readonly WindowFunction<float> window;
        private readonly Func<float, float> operation;
        private float sum;

        public MovingAverage(WindowFunction<float> window, Func<float, float> sampleOperation)
        {
            this.window = window;
            this.operation = sampleOperation;
        }

        public void Advance(float newData)
        {
            // When the window is full, its oldest sample (index 0) is about to be evicted, so that
            // sample's transformed value is removed from the sum first.
            if (window.Count > 0 && window.Count == window.Width)
                sum -= operation(window[0]);

            this.window.Advance(newData);
            sum += operation(newData);
        }

        public float Average()
        {
            // Divides by the number of samples held so far, so while the window is filling the
            // mean covers only those samples.
            return sum/window.Count;
        }

        public static float Power(float sample)
        {
            return sample * sample;
        }
    }
}
