/*
 * Gives tempo math a shared tick rate, equal to TimeSpan ticks per second.
 */
using System;

namespace PT.Timing.Util
{
    public static class Consts
    {
        public const long TicksPerSecond = TimeSpan.TicksPerSecond;
    }
}
