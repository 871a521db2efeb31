using System;
using System.Diagnostics;
using System.Threading;

namespace PT.Timing.Timing
{
    /// <summary>
    /// Defines the timing mode of the Timer object.
    /// </summary>
    public enum TimerMode
    {
        ///<summary>One-shot</summary>
        OneShot = 0,

        ///<summary>Periodic</summary>
        Periodic = 1,
    }

    /// <summary>
    /// Minimum and maximum timer periods, as a pair of ints.
    /// </summary>
    public struct TimerCaps
    {
        public int PeriodMin, PeriodMax;
    }

    /// <summary>
    /// An exception that indicates that the timer could not be started for whatever reason.
    /// </summary>
    public class TimerStartException : ApplicationException
    {
        /// <summary>
        /// Only a message is kept; no inner exception is carried.
        /// </summary>
        public TimerStartException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raises Tick every Period milliseconds (Periodic) or once after Period milliseconds (OneShot)
    /// from a background thread of its own, until Stop. Resolution is kept for callers only.
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// Held while Tick runs, so a run started after Stop never raises Tick beside one that is
        /// still running.
        /// </summary>
        private readonly object tickLock = new object();
        private CancellationTokenSource run;

        public TimerMode Mode { get; set; }
        public int Period { get; set; }
        public int Resolution { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            if (run != null) return;

            run = new CancellationTokenSource();
            var token = run.Token;
            new Thread(() => Run(token)) { IsBackground = true, Priority = ThreadPriority.Highest }.Start();
        }

        /// <summary>
        /// Returns at once: a Tick handler that is running finishes, and no Tick follows it.
        /// </summary>
        public void Stop()
        {
            if (run == null) return;

            run.Cancel();
            run = null;
        }

        private void Run(CancellationToken token)
        {
            var clock = Stopwatch.StartNew();
            long due = Period;
            while (true)
            {
                var wait = due - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);

                lock (tickLock)
                {
                    if (token.IsCancellationRequested) return;
                    var handler = Tick;
                    if (handler != null) handler(this, EventArgs.Empty);
                }

                if (Mode == TimerMode.OneShot) return;
                due += Period;
            }
        }
    }
}
