/*
 * Per-sample transforms for MovingAverage: squaring for energy, and identity for values that are
 * already squared.
 */
namespace PT.NoteDetection.Envelope
{
    public static class SampleOperation
    {
        public static float Power2(float sample)
        {
            return sample*sample;
        }

        public static float Identity(float sample)
        {
            return sample;
        }
    }
}
