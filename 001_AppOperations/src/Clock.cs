/*
 * Supplies the current UTC time as milliseconds since the Unix epoch, plus a thin wrapper over
 * Array.Copy.
 */
using System;

namespace App.Operations
{
	/// <summary>
	/// Time and array copy helpers.
	/// </summary>
	internal sealed class Clock
	{
		internal static long CurrentUnixMillis()
		{
			// Dividing by 10000 turns 100-nanosecond ticks into milliseconds.
			long millis = (System.DateTime.UtcNow.Ticks - 621355968000000000L)/10000L;
			return millis;
		}
		
		internal static void CopyBlock(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int length)
		{
			System.Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}
	}
}
