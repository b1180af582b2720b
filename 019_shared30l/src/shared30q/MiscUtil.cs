/*
 * Small static helpers: the current UTC time as milliseconds since 1970, and a direct pass-through
 * to Array.Copy.
 */
using System;

namespace shared30q
{
    /// <summary>
    /// 杂色方法类
    /// </summary>
    internal sealed class MiscUtil
    {
        /// <summary>
        /// 当前时间
        /// </summary>
        /// <returns>long</returns>
        internal static long CurrentTimeMillis()
        {
            long num;
            // 621355968000000000 is the tick count of 1970-01-01, the same offset that DateUtil
            // keeps in milliseconds.
            num = (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
            return num;
        }

        internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
        {
            Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }
    }
}
