using System;

namespace QuadeRix
{
	/// <summary>
	/// Converts between local .NET ticks and the milliseconds since 1970-01-01 UTC that file,
	/// archive and key timestamps hold.
	/// </summary>
	internal static class UnixTime
	{
		private static readonly long EpochTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

		internal static long ToUnixMillis(long ticks)
		{
			return (new DateTime(ticks, DateTimeKind.Local).ToUniversalTime().Ticks - EpochTicks) / TimeSpan.TicksPerMillisecond;
		}

		internal static long FromUnixMillis(long millis)
		{
			return new DateTime(millis * TimeSpan.TicksPerMillisecond + EpochTicks, DateTimeKind.Utc).ToLocalTime().Ticks;
		}
	}
}
