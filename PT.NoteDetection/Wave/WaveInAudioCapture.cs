using System;
using NAudio.Wave;

namespace PT.NoteDetection.Wave
{
    /// <summary>
    ///     Captures the audio signal from the WaveIn API interface.
    /// </summary>
    public class WaveInAudioCapture : AudioCapture
    {
        /// <summary>
        /// Created on the first Start and then reused, so the two event handlers are attached only
        /// once however often capture restarts.
        /// </summary>
        private IWaveIn device;

        /// <summary>
        ///     Starts recording the audio signal from the audio input device.
        /// </summary>
        public override void Start()
        {
            if (IsCapturing) return;
            if (Output == null) return;

            if (device == null)
            {
                device = new WaveIn(WaveCallbackInfo.FunctionCallback());
                device.RecordingStopped += OnRecordingStopped;
                device.DataAvailable += OnDataAvailable;
            }

            // Set again on every start from Output, so the recorded bytes always have the layout
            // Output expects.
            device.WaveFormat = Output.WaveFormat;
            device.StartRecording();

            IsCapturing = true;
        }

        /// <summary>
        ///     Stops recording the audio signal from the audio input device.
        /// </summary>
        public override void Stop()
        {
            // IsCapturing becomes false only when the device raises RecordingStopped, not when
            // this method returns.
            if (!IsCapturing) return;

            if (device != null)
                device.StopRecording();
        }

        private void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            if (!IsCapturing) return;

            // Only the first BytesRecorded bytes of the device buffer hold new audio.
            Output.Write(e.Buffer, 0, e.BytesRecorded);
            OnNewData();
        }

        private void OnRecordingStopped(object sender, EventArgs e)
        {
            IsCapturing = false;
        }
    }
}
