using System;
using NAudio.Wave;

namespace PT.NoteDetection.Wave
{
    /// <summary>
    ///     Base class for audio capture implementations.
    /// </summary>
    public abstract class AudioCapture
    {
        /// <summary>
        ///     Gets a value indicating whether the audio is being captured right now.
        /// </summary>
        public bool IsCapturing { get; protected set; }

        /// <summary>
        ///     Gets or sets an output stream where the samples of the captured audio signal are written to.
        /// </summary>
        public WaveStream Output { get; set; }

        /// <summary>
        ///     Occurs when new audio signal data is available for processing.
        /// </summary>
        public event EventHandler NewData;

        /// <summary>
        ///     Starts capturing the audio signal.
        /// </summary>
        public abstract void Start();

        /// <summary>
        ///     Stops capturing the audio signal.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        ///     Raises the <see cref="NewData" /> event.
        /// </summary>
        protected void OnNewData()
        {
            // Copied to a local first so that a handler removed on another thread between the
            // check and the call cannot leave a null delegate to invoke.
            EventHandler handler = NewData;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
