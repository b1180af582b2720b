/*
 * Reports progress as a percentage of a stored total and wraps two SortedList operations. The
 * percent field starts at -1 and returns to -1 after Reset.
 */
using System.Collections;
using System.Collections.Generic;
namespace shared30l
{
	internal sealed class ProgressTracker
	{
		private int percent = -1;
		internal long Total = 0L;
		public void SetTotal(long total)
		{
			this.Total = total;
		}
		public void Reset()
		{
			this.Total = 0L;
			this.percent = -1;
		}
		/// <summary>
		/// Recomputes only when both values are positive and otherwise returns the last result. For
		/// example, Total 200 and current 50 give 100*50/200 = 25. Multiplying before dividing
		/// keeps small fractions from truncating to 0.
		/// </summary>
		internal int GetPercent(long current)
		{
			if (this.Total > 0L && current > 0L)
			{
				this.percent = (int)(100L * current / this.Total);
			}
			return this.percent;
		}
		internal static void AddOrUpdate(SortedList list, object key, object value, int tokenA, int tokenB)
		{
			// The indexer replaces any existing value, while SortedList.Add throws
			// ArgumentException on a duplicate key.
			if ((tokenB ^ tokenA) == 127)
			{
				list[key] = value;
			}
			else
			{
				list.Add(key, value);
			}
		}
		internal static int CountItems(SortedList list, int tokenA, int tokenB)
		{
			return list.Count;
		}
	}
}
