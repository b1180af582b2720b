/*
 * Converts between DateTime ticks and milliseconds relative to 1970-01-01, using a millisecond
 * offset computed once when the class is first used.
 */
using System;

namespace SFTPConnector10U
{
	internal sealed class FileTimeConverter
	{
		private static long epochOffset;
		static FileTimeConverter()
		{
			System.DateTime epoch = new DateTime(1970, 1, 1);
			
			System.DateTime origin = new DateTime(1, 1, 1);
			
			System.TimeSpan difference = epoch - origin;
			
			// The gap between the two dates is 621355968000000000 ticks. With 10000 ticks per
			// millisecond, epochOffset is 62135596800000.
			epochOffset = difference.Ticks / 10000L;
		}
		public static long ToUnixTime(long ticks)
		{
			System.DateTime time = new DateTime(ticks);
			
			// ToUniversalTime treats the Unspecified-kind value as local time, so the input ticks
			// are read as local. Integer division drops sub-millisecond ticks.
			System.DateTime utc = time.ToUniversalTime();
			
			long milliseconds = utc.Ticks / 10000L;
			
			return milliseconds - epochOffset;
		}
		public static long FromUnixTime(long milliseconds)
		{
			// For example, 0 ms becomes 621355968000000000 ticks before the adjustment. Values
			// outside DateTime's range throw ArgumentOutOfRangeException.
			System.DateTime time = new DateTime((milliseconds + epochOffset) * 10000L);
			
			time = TokenParser.ToLocalTimeAdjusted(ref time, 425, 411);
			
			return time.Ticks;
		}
	}
}
