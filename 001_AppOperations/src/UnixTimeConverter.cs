/*
 * Converts local-time tick counts to UTC milliseconds since the Unix epoch, subtracting an offset
 * that the static constructor computes once.
 */
using System;

namespace App.Operations
{
	/// <summary>
	/// Converts ticks to milliseconds since the Unix epoch.
	/// </summary>
	internal sealed class UnixTimeConverter
	{
		private static long epochMillis;
		static UnixTimeConverter()
		{
			System.DateTime epoch = new System.DateTime(1970, 1, 1);
			System.DateTime start = new System.DateTime(1, 1, 1);
			epochMillis = (epoch - start).Ticks/10000;
		}
		
		public static long ToUtcUnixMillis(long ticks)
		{
			long millis;
			System.DateTime time = new System.DateTime(ticks);
			// Ticks of unspecified kind are treated as local time here.
			time = time.ToUniversalTime();
			millis = time.Ticks/10000 - UnixTimeConverter.epochMillis;
			return millis;
		}
	}
}
