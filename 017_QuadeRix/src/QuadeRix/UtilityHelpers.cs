using System;

namespace QuadeRix
{
	/// <summary>Array copies and the current time in milliseconds since 1970 (UTC).</summary>
	internal static class UtilityHelpers
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		internal static long CurrentUnixMillis()
		{
			return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
		}
	}
}
