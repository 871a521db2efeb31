/*
 * MIDI channel numbers counted from 1; channel 10 is the General MIDI percussion channel.
 */
namespace PT.NoteDetection.Midi
{
    internal enum Channel
    {
        PercussionChannel1 = 10,
        PercussionChannel2 = 16
    }
}
