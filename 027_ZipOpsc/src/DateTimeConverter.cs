/*
 * Converts between local DateTime tick counts and milliseconds since the Unix epoch, using a
 * cached offset of the epoch from DateTime.MinValue in milliseconds.
 */
using System;

namespace ZipOpsc
{
    internal sealed class DateTimeConverter
    {
        private static long epochOffset;

        static DateTimeConverter()
        {
            DateTime a = new DateTime(1970, 1, 1);
            DateTime t = DateTime.MinValue;
            epochOffset = (a - t).Ticks / 10000L;
        }

        public static long ToUnixMilliseconds(long ticks)
        {
            // ToUniversalTime treats ticks of unspecified kind as local, so the input is read as
            // local time before the epoch offset is removed.
            DateTime time = new DateTime(ticks).ToUniversalTime();
            return time.Ticks / 10000L - epochOffset;
        }

        public static long FromUnixMilliseconds(long milliseconds)
        {
            DateTime time = new DateTime((milliseconds + epochOffset) * 10000L).ToLocalTime();
            return time.Ticks;
        }

        public DateTimeConverter()
        {
        }
    }
}
