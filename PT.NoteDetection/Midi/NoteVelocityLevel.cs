namespace PT.NoteDetection.Midi
{
    /// <summary>
    /// MIDI note velocities, which lie in the range 0 to 127.
    /// </summary>
    public enum NoteVelocityLevel
    {
        Ghost = (byte) (40), 
        Normal = (byte) (80),
        Accent = (byte) (100), 
    }
}
