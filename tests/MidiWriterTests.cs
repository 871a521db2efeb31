/*
 * Writes three note-ons with MidiWriter and reads the file back with NAudio's MidiFile. It then
 * checks the header meta events and the time signature, and checks that each note's time, channel,
 * key, velocity and length survive, with the track ending at the last note-off.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;
using PT.NoteDetection;
using Xunit;

namespace PT.Tests
{
    public class MidiWriterTests
    {
        [Fact]
        public void WritesATypeZeroFileWithHeaderEventsAndEachNote()
        {
            var path = Path.Combine(TestFiles.NewFolder(), "notes.mid");
            var notes = new List<NoteOnEvent>
            {
                new NoteOnEvent(0, 10, 38, 100, 120),
                new NoteOnEvent(240, 10, 38, 40, 60),
                new NoteOnEvent(480, 16, 36, 80, 480)
            };

            MidiWriter.CreateMidiFile(path, notes);

            var file = new MidiFile(path);
            // Format 0 keeps everything in one track, so Events[0] holds the whole file.
            Assert.Equal(0, file.FileFormat);
            Assert.Equal(1, file.Tracks);
            Assert.Equal(480, file.DeltaTicksPerQuarterNote);
            var track = file.Events[0];
            var header = track.Where(e => e.AbsoluteTime == 0 && e is MetaEvent).ToList();
            Assert.Contains(header, e => e is TextEvent t && t.MetaEventType == MetaEventType.SequenceTrackName && t.Text == "PercussionToolkit");
            Assert.Contains(header, e => e is TextEvent t && t.MetaEventType == MetaEventType.TrackInstrumentName && t.Text == "Pad");
            // 666666 microseconds a quarter is 60,000,000 / 666,666, about 90 quarter notes a
            // minute.
            Assert.Contains(header, e => e is TempoEvent t && t.MicrosecondsPerQuarterNote == 666666);
            var signature = Assert.Single(track.OfType<TimeSignatureEvent>());
            Assert.Equal(0, signature.AbsoluteTime);
            Assert.Equal("4/4", signature.TimeSignature);
            // 24 MIDI clocks a click gives one click a quarter note, and 8 thirty-second notes
            // make that quarter.
            Assert.Equal(24, signature.TicksInMetronomeClick);
            Assert.Equal(8, signature.No32ndNotesInQuarterNote);

            // Only NoteOn commands are kept, so the paired off events stay out of the count, and
            // the written order must match the input list.
            var written = track.OfType<NoteOnEvent>().Where(e => e.CommandCode == MidiCommandCode.NoteOn).ToList();
            Assert.Equal(notes.Count, written.Count);
            for (var i = 0; i < notes.Count; i++)
            {
                Assert.Equal(notes[i].AbsoluteTime, written[i].AbsoluteTime);
                Assert.Equal(notes[i].Channel, written[i].Channel);
                Assert.Equal(notes[i].NoteNumber, written[i].NoteNumber);
                Assert.Equal(notes[i].Velocity, written[i].Velocity);
                // Each off time is start plus length: 0+120, 240+60 and 480+480.
                Assert.Equal(notes[i].AbsoluteTime + notes[i].NoteLength, written[i].OffEvent.AbsoluteTime);
            }
            var end = track.Last();
            Assert.True(MidiEvent.IsEndTrack(end));
            // The end of track must sit exactly at the latest off event, 960, not after it.
            Assert.Equal(960, end.AbsoluteTime);
        }
    }
}
