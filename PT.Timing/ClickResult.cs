namespace PT.Timing
{
    /// <summary>
    /// Internal class, used as a quick data structure to receive results of click calculations.
    /// </summary>
    internal class ClickResult
    {
        private static ClickResult noClick;

        /// <summary>
        /// The actual time of the click.
        /// </summary>
        public long ActualTime { get; set; }

        /// <summary>
        /// Return an object that indicates that there is no click.
        /// </summary>
        public static ClickResult NoClick
        {
            get
            {
                // Lazily creates one shared instance; callers detect "no click" by comparing
                // against this instance.
                if (noClick == null)
                {
                    // ActualTime is never meant to be read from this instance.
                    noClick = new ClickResult {ActualTime = 0};
                }
                return noClick;
            }
        }
    }
}
