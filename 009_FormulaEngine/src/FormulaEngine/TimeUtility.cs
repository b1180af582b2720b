/*
 * Converts .NET ticks and the current time into Unix-epoch milliseconds, and also provides a thin
 * wrapper over Array.Copy.
 */
using System;

namespace FormulaEngine
{
	internal sealed class TimeUtility
	{
		internal static long CurrentUnixMillis()
		{
			// 621355968000000000 is the tick count at the Unix epoch and 10000 ticks make one
			// millisecond, so this gives UTC milliseconds since the epoch.
			long millis = (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
			return millis;
		}

		internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}
	}

	internal sealed class UnixTime2
	{
		private static long epochMillis;

		static UnixTime2()
		{
			DateTime epoch = new DateTime(1970, 1, 1);
			DateTime start = new DateTime(1, 1, 1);
			// Computed once per process: the epoch's offset from DateTime's zero point, in
			// milliseconds.
			epochMillis = (epoch - start).Ticks / 10000L;
		}

		public static long ToUnixMillis(long ticks)
		{
			DateTime time = new DateTime(ticks);
			// The ticks form an unspecified-kind DateTime, which ToUniversalTime treats as local
			// time, so local write times come out as UTC.
			time = time.ToUniversalTime();
			long millis = time.Ticks / 10000L - epochMillis;
			return millis;
		}
	}
}
