/*
 * Converts between local DateTime ticks and milliseconds since 1970-01-01 UTC, using a precomputed
 * millisecond offset from year 1 to 1970.
 */
using System;

namespace shared30q
{
    /// <summary>
    /// 日期方法类
    /// </summary>
    internal sealed class DateUtil
    {
        private static long epochOffset;
        static DateUtil()
        {
            DateTime time = new DateTime(1970, 1, 1);
            DateTime time2 = new DateTime(1, 1, 1);
            // A tick is 100 ns, so dividing by 10000 gives milliseconds.
            epochOffset = new TimeSpan(time.Ticks - time2.Ticks).Ticks / 10000L;
        }

        /// <summary>
        /// 本地时间刻度转换为自1970年起的毫秒数
        /// </summary>
        /// <param name="ticks">ticks</param>
        /// <returns>long</returns>
        public static long ToEpochMillis(long ticks)
        {
            long num;
            DateTime time = new DateTime(ticks);
            // A DateTime built from raw ticks has unspecified kind, which ToUniversalTime treats
            // as local time.
            num = (time.ToUniversalTime().Ticks / 10000L) - epochOffset;
            return num;
        }

        /// <summary>
        /// 自1970年起的毫秒数转换为本地时间刻度
        /// </summary>
        /// <param name="millis">millis</param>
        /// <returns>long</returns>
        public static long FromEpochMillis(long millis)
        {
            long num;
            // The inverse: millis 0 becomes the ticks of 1970-01-01, and ToLocalTime then shifts
            // that into the local zone.
            DateTime time = new DateTime((millis + epochOffset) * 10000L);
            num = time.ToLocalTime().Ticks;
            return num;
        }
    }
}
