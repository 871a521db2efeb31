using System.Collections.Generic;
using TORVOTEC.Common;

namespace PT.Timing
{
    /// <summary>
    /// The clicks a Metronome schedules.
    /// </summary>
    public class ClickList : List<Click>
    {
        /// <summary>
        /// One click on every quarter note.
        /// </summary>
        public static ClickList BuildDefaultClickList()
        {
            return new ClickList {new Click(Rational.Quarter)};
        }
    }
}
