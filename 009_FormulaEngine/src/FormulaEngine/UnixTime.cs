using System;

namespace FormulaEngine
{
	
	internal sealed class UnixTime
	{
		/// <summary>
		/// Milliseconds from 0001-01-01 to 1970-01-01, computed once from DateTime ticks.
		/// </summary>
		private static long epochOffsetMillis;
		static UnixTime()
		{
			// setup reference date
			System.DateTime epoch = new System.DateTime(1970, 1, 1);
			System.DateTime start = new System.DateTime(1, 1, 1);
			epochOffsetMillis = (epoch.Ticks - start.Ticks) / 10000;
		}
		
		/// <summary>* converts date ticks to UTC time in milliseconds since 1970.
		/// </summary>
		public static long ToUnixMillis(long ticks)
		{
			/* UTC time */
			System.DateTime date = new System.DateTime(ticks);
			// The ticks are read as local time and shifted to UTC before subtracting the epoch.
			date = date.ToUniversalTime();
			long millis = date.Ticks / 10000 - UnixTime.epochOffsetMillis;
			return millis;
		}
		
		/// <summary>* converts UTC time in milliseconds since 1970 to local date ticks.
		/// </summary>
		public static long FromUnixMillis(long millis)
		{
			System.DateTime date = new System.DateTime((millis + UnixTime.epochOffsetMillis) * 10000);
			// Inverse of ToUnixMillis: the UTC result is shifted back to local time.
			date = date.ToLocalTime();
			long ticks = date.Ticks;
			return ticks;
		}
	}
}
