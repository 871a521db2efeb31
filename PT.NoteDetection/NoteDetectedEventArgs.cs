/*
 * Carries one detected note event to NoteDetected handlers.
 */
using System;
using NAudio.Midi;

namespace PT.NoteDetection
{
    public class NoteDetectedEventArgs : EventArgs
    {
        public NoteDetectedEventArgs(NoteEvent noteData)
        {
            Note = noteData;
        }

        /// <summary>
        ///     Note data
        /// </summary>
        public NoteEvent Note { get; private set; }
    }
}
