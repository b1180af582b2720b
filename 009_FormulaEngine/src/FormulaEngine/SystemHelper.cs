using System;

namespace FormulaEngine
{
	internal sealed class SystemHelper
	{
		/// <summary>* returns the current time in milliseconds.</summary>
		internal static long UnixMillisNow()
		{
			// 621355968000000000 is the tick count of 1970-01-01; dividing by 10000 turns
			// 100-nanosecond ticks into milliseconds.
			long millis = (System.DateTime.UtcNow.Ticks - 621355968000000000L) / 10000;
			return millis;
		}
		
		/// <summary> Copies part of one array into another if the count is positive.
		/// </summary>
		internal static void CopyIfAny(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int count)
		{
			// Zero or negative counts are skipped, so callers can pass computed lengths without
			// checking them first.
			if (count <= 0) return ;
			System.Array.Copy(source, sourceIndex, destination, destinationIndex, count);
		}
	}
}
