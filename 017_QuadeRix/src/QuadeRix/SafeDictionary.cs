using System.Collections.Generic;

namespace QuadeRix
{
	/// <summary>A dictionary whose lookups of an absent key give the value type's default instead of throwing.</summary>
	internal class SafeDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

		public TValue GetItem(TKey key)
		{
			TValue value;
			items.TryGetValue(key, out value);
			return value;
		}

		public void SetItem(TKey key, TValue value)
		{
			items[key] = value;
		}

		public bool ContainsKey(TKey key)
		{
			return items.ContainsKey(key);
		}

		public bool ContainsValue(TValue value)
		{
			return items.ContainsValue(value);
		}

		public ICollection<TKey> GetKeys()
		{
			return items.Keys;
		}

		public bool Remove(TKey key)
		{
			return items.Remove(key);
		}

		public int GetCount()
		{
			return items.Count;
		}

		public ICollection<TValue> GetValues()
		{
			return items.Values;
		}

		public void Clear()
		{
			items.Clear();
		}
	}
}
