namespace FormulaEngine
{
    /// <summary>
    /// Remembers when a table was cached and for how long it stays valid.
    /// </summary>
    internal class CacheEntry
    {
        /// <summary>
        /// Creation time in Unix milliseconds; the timeout is in seconds.
        /// </summary>
        private long created;
        private int timeout;

        public CacheEntry(int timeout)
        {
            this.created = TimeUtility.CurrentUnixMillis();
            this.timeout = timeout;
        }

        public bool IsExpired()
        {
            long now = TimeUtility.CurrentUnixMillis();
            // Expired only strictly after the timeout; for example, 30 seconds expires once more
            // than 30000 ms have passed.
            return now - this.created > timeout * 1000;
        }

        public bool IsExpiredAfter(int seconds)
        {
            long now = TimeUtility.CurrentUnixMillis();
            return now - this.created > seconds * 1000;
        }
    }
}
