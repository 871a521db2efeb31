using System;
using PT.NoteDetection.Util;

namespace PT.NoteDetection.Envelope
{
    public class MovingAverage
    {
        private readonly WindowFunction<float> w;
        private readonly Func<float, float> op;
        private float sum;

        public MovingAverage(WindowFunction<float> window, Func<float, float> sampleOperation)
        {
            w = window;
            this.op = sampleOperation;
        }

        public void Advance(float newData)
        {
            // Advance drops the oldest sample from a full window, so that sample's share leaves
            // the sum before the new one enters.
            if (w.Count > 0 && w.Count == w.Width)
                sum -= op(w[0]);

            this.w.Advance(newData);
            sum += op(newData);
        }

        public float Average()
        {
            // An empty window gives 0/0, which is NaN for float.
            return sum/w.Count;
        }

        public static float Power(float sample)
        {
            return sample * sample;
        }
    }
}
