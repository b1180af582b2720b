/*
 * Generic sorted list whose Set replaces an existing entry instead of throwing on a duplicate key,
 * as Add alone would.
 */
using System.Collections.Generic;
namespace FenreNix
{
	internal class ReplaceableSortedList<TKey, TValue> : SortedList<TKey, TValue>
	{
		public ReplaceableSortedList()
		{
		}
		public ReplaceableSortedList(IComparer<TKey> comparer) : base(comparer)
		{
		}
		public void Set(TKey key, TValue value)
		{
			bool missing = base.IndexOfKey(key) < 0;
			if (!missing)
			{
				base.Remove(key);
			}
			base.Add(key, value);
		}
		public TValue Get(TKey key)
		{
			// A missing key throws KeyNotFoundException from SortedList's indexer.
			TValue value = base[key];
			return value;
		}
		public int KeyCount()
		{
			int count = Keys.Count;
			return count;
		}
	}
}
