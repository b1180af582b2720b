using System.Collections.Generic;

namespace QuadeRix
{
	/// <summary>
	/// Generic sorted list with replace-on-add semantics.
	/// </summary>
	internal class KeyedSortedList<TKey, TValue> : SortedList<TKey, TValue>
	{
		public KeyedSortedList()
		{
		}

		public KeyedSortedList(IComparer<TKey> comparer) : base(comparer)
		{
		}

		public void Put(TKey key, TValue value)
		{
			if (base.IndexOfKey(key) >= 0)
			{
				base.Remove(key);
			}
			base.Add(key, value);
		}

		/// <summary>
		/// Throws KeyNotFoundException when the key is absent. There is no default fallback.
		/// </summary>
		public TValue Get(TKey key)
		{
			return base[key];
		}

		public int KeyCount()
		{
			return base.Keys.Count;
		}
	}
}
