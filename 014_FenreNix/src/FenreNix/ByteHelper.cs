using System;

namespace FenreNix
{
	internal static class ByteHelper
	{
		/// <summary>
		/// Copies count elements, as Array.Copy does, overlapping ranges included.
		/// </summary>
		internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int count) {
			Array.Copy(source, sourceIndex, destination, destinationIndex, count);
		}

		/// <summary>
		/// Milliseconds since 1970-01-01 UTC.
		/// </summary>
		internal static long UnixTimeMillis() {
			return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
		}
	}
}
