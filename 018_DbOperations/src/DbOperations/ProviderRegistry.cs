using System.Collections.Generic;

namespace DbOperations
{
	/// <summary>
	/// Values by name, kept in the order they were first set (aliases, dialects). Store and Set
	/// store, Lookup and Get read (null or default when absent), Count counts, GetKeys and
	/// EnumerateKeys walk the names.
	/// </summary>
	public class ProviderRegistry<TKey, TValue>
	{
		private List<TKey> keys = new List<TKey>();
		private Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

		public void Store(TKey key, TValue value)
		{
			if (!values.ContainsKey(key))
			{
				keys.Add(key);
			}
			values[key] = value;
		}

		public void Set(TKey key, TValue value)
		{
			Store(key, value);
		}

		public TValue Lookup(TKey key)
		{
			TValue value;
			values.TryGetValue(key, out value);
			return value;
		}

		public TValue Get(TKey key)
		{
			return Lookup(key);
		}

		public int Count()
		{
			return keys.Count;
		}

		public ParamCursor GetKeys()
		{
			return new ParamCursor(new List<TKey>(keys).GetEnumerator());
		}

		public object EnumerateKeys()
		{
			return new RowEnumerator(new List<TKey>(keys).GetEnumerator());
		}
	}
}
