/*
 * Converts between DateTime tick counts in local time and Unix epoch milliseconds in UTC, using
 * one offset that both directions share and that is computed once in the static constructor.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class EpochConverter
	{
		private static long epochOffset;

		static EpochConverter()
		{
			DateTime epoch = new DateTime(1970, 1, 1);
			DateTime start = new DateTime(1, 1, 1);
			TimeSpan elapsed = epoch - start;
			// Ticks are 100 ns, so dividing by 10000 gives milliseconds: the offset from year 1 to
			// 1970 is 62135596800000 ms.
			epochOffset = elapsed.Ticks / 10000L;
		}

		public static long ToEpochMillis(long ticks)
		{
			DateTime time = new DateTime(ticks);
			// The new DateTime has unspecified kind, so ToUniversalTime treats the ticks as local
			// time, and the division drops any sub-millisecond part.
			time = time.ToUniversalTime();
			return time.Ticks / 10000L - epochOffset;
		}

		public static long FromEpochMillis(long millis)
		{
			DateTime time = new DateTime((millis + epochOffset) * 10000L);
			// Here the unspecified kind makes ToLocalTime treat the value as UTC, so millis 0
			// becomes 1970-01-01 shifted to the local offset.
			time = time.ToLocalTime();
			return time.Ticks;
		}
	}
}
