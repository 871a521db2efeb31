using System;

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
    } ;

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
}
