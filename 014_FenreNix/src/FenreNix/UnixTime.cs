using System;

namespace FenreNix
{
	/// <summary>
	/// Converts between .NET ticks and the seconds since 1970-01-01 that archive headers hold.
	/// </summary>
	internal static class UnixTime
	{
		private static readonly long EpochTicks = new DateTime(1970, 1, 1).Ticks;

		internal static long ToUnixTime(long ticks) {
			return (ticks - EpochTicks) / TimeSpan.TicksPerSecond;
		}

		internal static long FromUnixTime(long seconds) {
			return seconds * TimeSpan.TicksPerSecond + EpochTicks;
		}
	}
}
