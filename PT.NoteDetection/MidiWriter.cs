/*
 * Writes note-on events to a single-track MIDI file at 480 ticks per quarter note. At time 0 the
 * track gets a name, an instrument name, a 4/4 time signature and a fixed 90 BPM tempo. Each
 * note-on is followed by its paired off event, and the track closes with an end-of-track event at
 * the time of the last added event. Main builds a sample sequence of twelve snare notes.
 */
using System.Collections.Generic;
using NAudio.Midi;

namespace PT.NoteDetection
{
    public static class MidiWriter
    {
        private const int TicksPerQuarterNote = 480;

        public static void CreateMidiFile(string fileName, IList<NoteOnEvent> notes)
        {
            var events = new MidiEventCollection((int)MidiFormatType.Type0, TicksPerQuarterNote);
            IList<MidiEvent> track = events.AddTrack();

            track.Add(new TextEvent("PercussionToolkit", MetaEventType.SequenceTrackName, 0));

            track.Add(new TextEvent("Pad", MetaEventType.TrackInstrumentName, 0));
            // Arguments: 4 beats per bar, a denominator given as a power of two (2^2 means a
            // quarter note), 24 MIDI clocks per click, and 8 thirty-second notes per quarter.
            track.Add(new TimeSignatureEvent(0, 4, 2, 24, 8));
            track.Add(new TempoEvent(GetMicrosecondsPerQuarterNoteFromTempo(90), 0));

            foreach (NoteOnEvent note in notes)
            {
                track.Add(note);
                track.Add(note.OffEvent);
            }

            // The last added event is the final note's off event, so the track ends when that note
            // stops; an empty list ends at 0.
            long endTime = notes.Count == 0 ? 0 : track[track.Count - 1].AbsoluteTime;

            track.Add(new MetaEvent(MetaEventType.EndTrack, 0, endTime));

            MidiFile.Export(fileName, events);
        }


        public static int GetMicrosecondsPerQuarterNoteFromTempo(int tempo)
        {
            // Integer division: 90 BPM gives 666666 microseconds per quarter note, and a tempo of
            // 0 throws.
            return 60000000/tempo;
        }

        public static void Main(string[] args)
        {
            // Two groups of six using the accent, normal and ghost values of NoteVelocityLevel.
            var velocities = new int[] {100, 80, 80, 80, 40, 40, 100, 80, 80, 80, 40, 40};
            IList<NoteOnEvent> notes = new List<NoteOnEvent>();
            int i = 0;
            foreach (int velocity in velocities)
            {
                // Channel 16, note 38, length 120 ticks. 120 ticks is a sixteenth note at 480 per
                // quarter, so each note ends exactly where the next one starts.
                var note = new NoteOnEvent(i, 16, 38, velocity, 120);
                notes.Add(note);

                i += 120;
            }

            CreateMidiFile(@"C:\Users\jdoe\Desktop\test.mid", notes);

        }

        public enum MidiFormatType
        {
            /// <summary>Type 0 - Single track file</summary>
            Type0 = 0,
            /// <summary>Type 1 - Multi-track in sync file</summary>
            Type1 = 1,
            /// <summary>Type 2 - Multi-track serial file</summary>
            Type2 = 2,
        }
    }
}
