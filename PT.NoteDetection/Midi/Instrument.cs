/*
 * General MIDI percussion note numbers; 0x26 is note 38, the acoustic snare.
 */
namespace PT.NoteDetection.Midi
{
    public enum Instrument
    {
        Snare = 0x26,
    }
}
