/*
 * Builds the detector's NAudio note events. All of them use percussion channel 10 and snare note
 * 38, and note-offs carry velocity 0.
 */
using NAudio.Midi;

namespace PT.NoteDetection.Midi
{
    internal class EventHelper
    {
        public static NoteEvent CreateNoteOnEvent(long time, sbyte velocity)
        {
            return CreateNoteEvent(time, MidiCommandCode.NoteOn, velocity);
        }

        public static NoteEvent CreateNoteOffEvent(long time)
        {
            return CreateNoteEvent(time, MidiCommandCode.NoteOff, 0);
        }

        /// <summary>
        /// time is an absolute MIDI tick time as produced by TimeService.
        /// </summary>
        private static NoteEvent CreateNoteEvent(long time, MidiCommandCode commandCode, sbyte velocity)
        {
            return new NoteEvent(time, (int)Channel.PercussionChannel1, commandCode, (int)Instrument.Snare, velocity);
        }
    }
}
