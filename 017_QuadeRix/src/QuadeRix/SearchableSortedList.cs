using System;
using System.Collections.Generic;

namespace QuadeRix
{
	/// <summary>
	/// Sorted list that adds nearest-key lookups using the list's own comparer. Each lookup returns
	/// default(TKey) when there is no such key.
	/// </summary>
	internal class SearchableSortedList<TKey, TValue> : SortedList<TKey, TValue>
	{
		public SearchableSortedList(IComparer<TKey> comparer) : base(comparer)
		{
		}

		/// <summary>
		/// Lower-bound binary search that returns the first index whose key is &gt;= key, or the
		/// last index when every key is smaller. It assumes at least one key.
		/// </summary>
		private int FindIndex(TKey key)
		{
			IList<TKey> keys = this.Keys;
			IComparer<TKey> comparer = this.Comparer;
			int low = 0;
			int high = keys.Count - 1;
			while (low < high)
			{
				int mid = (high + low) / 2;
				if (comparer.Compare(keys[mid], key) >= 0)
				{
					high = mid;
				}
				else
				{
					low = mid + 1;
				}
			}
			return low;
		}

		public TKey NextKey(TKey key)
		{
			TKey result;
			if (this.Count == 0)
			{
				result = default(TKey);
			}
			else
			{
				int index = this.FindIndex(key);
				// On an exact or smaller match this steps past it, giving a strictly greater key.
				// Example: keys {2,4,6} and key 4 give 6.
				if (this.Comparer.Compare(this.Keys[index], key) <= 0)
				{
					index++;
				}
				result = ((index < this.Count) ? this.Keys[index] : default(TKey));
			}
			return result;
		}

		public TKey CeilingKey(TKey key)
		{
			TKey result;
			if (this.Count == 0)
			{
				result = default(TKey);
			}
			else
			{
				int index = this.FindIndex(key);
				// Steps forward only when the found key is smaller, so an equal key is returned
				// itself. Example: keys {2,4,6} and key 5 give 6.
				if (this.Comparer.Compare(this.Keys[index], key) < 0)
				{
					index++;
				}
				result = ((index < this.Count) ? this.Keys[index] : default(TKey));
			}
			return result;
		}

		public TKey PreviousKey(TKey key)
		{
			TKey result;
			if (this.Count == 0)
			{
				result = default(TKey);
			}
			else
			{
				int index = this.FindIndex(key);
				// Steps back from the lower bound to get a strictly smaller key. Example: keys
				// {2,4,6} and key 4 give 2, while key 1 gives default.
				if (this.Comparer.Compare(this.Keys[index], key) >= 0)
				{
					index--;
				}
				result = ((index >= 0 && index < this.Count) ? this.Keys[index] : default(TKey));
			}
			return result;
		}
	}
}
