/*
 * Wires together audio capture, a ten-second capture buffer and the envelope detector, and passes
 * detected note-on events on to NoteDetected handlers. Start prepares the components and then
 * starts the capture. Each NewData callback from the capture drains the buffer through the
 * detector and raises NoteDetected for each NoteOn; note-offs are dropped. The buffer, capture and
 * detector are created once and reused across Start/Stop cycles, while the buffer is cleared on
 * every Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NAudio.Midi;
using PT.NoteDetection.Envelope;
using PT.NoteDetection.Midi;
using PT.NoteDetection.Wave;

namespace PT.NoteDetection
{
    public class DetectionController
    {
        private CaptureStream buffer;
        public AudioCapture Capture { get; set; }
        public EnvelopeNoteDetector Detector { get; private set; }
        /// <summary>
        /// Shared with the detector, which reads the tempo only in its constructor to size its
        /// windows.
        /// </summary>
        public TimeService TimeService { get; private set; }

        /// <summary>
        /// Changing the tempo after the first Start does not resize the detector's windows, because
        /// the detector is created only once.
        /// </summary>
        public int Tempo
        {
            get { return TimeService.Tempo; }
            set { TimeService.Tempo = value; }
        }

        public long? StartCaptureTimestamp { get; private set; }
        public bool IsRunning { get; private set; }

        public DetectionController()
        {
            TimeService = new TimeService();
        }

        public void Start()
        {
            // If the capture's Start runs synchronously, as a WAV stream source does, all
            // detection finishes before the timestamp and flag below are set.
            InitializeComponents();
            Capture.Start();
            StartCaptureTimestamp = Stopwatch.GetTimestamp();
            IsRunning = true;
        }

        public void InitializeComponents()
        {
            if (buffer == null)
            {
                // Holds 10000 ms of mono float audio: 441000 samples, or 1764000 bytes.
                buffer = new CaptureStream(10000);                        
            }
            buffer.Reset();    

            if (Capture == null)
                Capture = new WaveInAudioCapture();
            Capture.Output = buffer;
            // The handler is added here and removed in Stop, so each Start should be paired with a
            // Stop to keep one subscription.
            Capture.NewData += this.OnNewData;

            if (Detector == null)
                Detector = new EnvelopeNoteDetector(buffer, TimeService);
        }

        public void Stop()
        {
            if (!IsRunning) return;

            Capture.Stop();
            Capture.NewData -= this.OnNewData;

            StartCaptureTimestamp = null;
            IsRunning = false;
        }

        public event EventHandler<NoteDetectedEventArgs> NoteDetected;

        private void OnNewData(object sender, EventArgs args)
        {
            // Each pass reads up to one second of audio. Looping until HasData reports nothing
            // unread keeps unread data from filling the circular buffer, which drops bytes once
            // full.
            while (buffer.HasData(0))
            {
                IList<NoteEvent> notes = Detector.Read();
                if (notes != null && notes.Count > 0)
                    foreach (var note in notes)
                    {
                        if (note.CommandCode == MidiCommandCode.NoteOn)
                            OnNoteDetected(note);
                    }
            }
        }

        private void OnNoteDetected(NoteEvent noteData)
        {
            EventHandler<NoteDetectedEventArgs> handler = NoteDetected;
            if (handler != null) handler(this, new NoteDetectedEventArgs(noteData));
        }
    }
}
