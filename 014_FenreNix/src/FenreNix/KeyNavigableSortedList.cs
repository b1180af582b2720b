/*
 * Extends the generic sorted list with neighbour lookups: given a probe key, it finds the next
 * larger key, the smallest key not below the probe, or the next smaller key. All three share one
 * binary search over Keys using the list's own Comparer. They then move the index by one when the
 * key found fails their strict or non-strict test. An empty list, or a probe with no neighbour on
 * that side, yields default(TKey).
 */
using System.Collections.Generic;
namespace FenreNix
{
	internal class KeyNavigableSortedList<TKey, TValue> : SortedList<TKey, TValue>
	{
		public KeyNavigableSortedList(IComparer<TKey> comparer) : base(comparer)
		{
		}
		/// <summary>
		/// Returns the first index whose key compares &gt;= the probe, or Count-1 when every key is
		/// smaller; e.g. keys 10,20,30 with probe 20 narrow to index 1, and probe 35 ends at 2.
		/// Callers must check the key at that index, and they guard against an empty list before
		/// reading Keys[index].
		/// </summary>
		private int FindIndex(TKey key)
		{
			System.Collections.Generic.IList<TKey> keys = Keys;
			IComparer<TKey> comparer = Comparer;
			int low = 0;
			int high = keys.Count - 1;
			while (low < high)
			{
				int middle = (high + low) / 2;
				bool isAtOrAbove = comparer.Compare(keys[middle], key) >= 0;
				if (!isAtOrAbove)
				{
					low = middle + 1;
				}
				else
				{
					high = middle;
				}
			}
			int index = low;
			return index;
		}
		public TKey GetHigherKey(TKey key)
		{
			int index;
			TKey result;
			bool hasItems = !(Count == 0);
			TKey none;
			if (!hasItems)
			{
				none = default(TKey);
				result = none;
			}
			else
			{
				index = FindIndex(key);
				// Steps past an equal key, or past the last key when every key is smaller; probe
				// 20 over 10,20,30 moves from 20 to 30, and probe 35 moves to index 3, which gives
				// default.
				hasItems = Comparer.Compare(Keys[index], key) > 0;
				if (!hasItems)
				{
					index++;
				}
				TKey found;
				if (index < Count)
				{
					found = Keys[index];
				}
				else
				{
					none = default(TKey);
					found = none;
				}
				result = found;
			}
			return result;
		}
		public TKey GetCeilingKey(TKey key)
		{
			int index;
			TKey result;
			bool hasItems = !(Count == 0);
			TKey none;
			if (!hasItems)
			{
				none = default(TKey);
				result = none;
			}
			else
			{
				index = FindIndex(key);
				// A key equal to the probe is kept, so probe 20 over 10,20,30 returns 20 itself.
				hasItems = Comparer.Compare(Keys[index], key) >= 0;
				if (!hasItems)
				{
					index++;
				}
				TKey found;
				if (index < Count)
				{
					found = Keys[index];
				}
				else
				{
					none = default(TKey);
					found = none;
				}
				result = found;
			}
			return result;
		}
		public TKey GetLowerKey(TKey key)
		{
			int index;
			TKey result;
			bool hasItems = !(Count == 0);
			TKey none;
			if (!hasItems)
			{
				none = default(TKey);
				result = none;
			}
			else
			{
				index = FindIndex(key);
				// If the found key isn't strictly smaller, the answer is one slot back; probe 20
				// over 10,20,30 gives 10, and probe 5 gives index -1 and so default.
				hasItems = Comparer.Compare(Keys[index], key) < 0;
				if (!hasItems)
				{
					index--;
				}
				TKey found;
				if (index >= 0 && index < Count)
				{
					found = Keys[index];
				}
				else
				{
					none = default(TKey);
					found = none;
				}
				result = found;
			}
			return result;
		}
	}
}
