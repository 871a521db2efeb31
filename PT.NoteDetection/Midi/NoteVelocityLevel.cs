/*
 * Named MIDI velocities on the 0-127 scale for soft, normal and accented strokes.
 */
namespace PT.NoteDetection.Midi
{
    public enum NoteVelocityLevel
    {
        Ghost = 40, 
        Normal = 80,
        Accent = 100, 
    }
}
