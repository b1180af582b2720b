namespace App.Metadata
{
    /// <summary>
    /// Helper class for .NET DateTime to Unix epoch milliseconds conversion
    /// </summary>
    internal sealed class UnixTime
    {
        private static long epochOffset;
        static UnixTime()
        {
            System.DateTime javaData = new System.DateTime(1970, 1, 1);
            System.DateTime dotNetData = new System.DateTime(1, 1, 1);

            epochOffset = (javaData.Ticks - dotNetData.Ticks) / System.TimeSpan.TicksPerMillisecond;

            // 621355968000000000 tick difference
        }

        /// <summary>
        /// Get Milliseconds since 1970 epoch
        /// </summary>
        /// <param name="ticks">Local time in .NET ticks.</param>
        /// <returns>milliseconds since 1970 in UTC.</returns>
        public static long ToUnixMilliseconds(long ticks)
        {
            System.DateTime date = new System.DateTime(ticks);
            date = date.ToUniversalTime();
            long result = (date.Ticks / System.TimeSpan.TicksPerMillisecond) - epochOffset;
            return result;
        }
    }
}
