using System;

namespace QuadeRix
{
	/// <summary>Array copies and the current time in milliseconds since 1970 (UTC).</summary>
	internal static class ArrayUtil
	{
		internal static void A(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		internal static void Copy(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
		{
			Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		internal static long A()
		{
			return UtilityHelpers.CurrentUnixMillis();
		}

		internal static long CurrentMilliseconds()
		{
			return UtilityHelpers.CurrentUnixMillis();
		}

		internal static long CurrentTimeMillis()
		{
			return UtilityHelpers.CurrentUnixMillis();
		}
	}
}
