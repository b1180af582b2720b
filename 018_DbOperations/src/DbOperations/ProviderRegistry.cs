using System.Collections.Generic;

namespace DbOperations
{
	/// <summary>
	/// Values by name, kept in the order they were first set (aliases, dialects). L and Set store,
	/// K and Get read (null or default when absent), p counts, GetKeys and k walk the names.
	/// </summary>
	public class ProviderRegistry<TKey, TValue>
	{
		private List<TKey> keys = new List<TKey>();
		private Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

		public void L(TKey key, TValue value)
		{
			if (!values.ContainsKey(key))
			{
				keys.Add(key);
			}
			values[key] = value;
		}

		public void Set(TKey key, TValue value)
		{
			L(key, value);
		}

		public TValue K(TKey key)
		{
			TValue value;
			values.TryGetValue(key, out value);
			return value;
		}

		public TValue Get(TKey key)
		{
			return K(key);
		}

		public int p()
		{
			return keys.Count;
		}

		public ParamCursor GetKeys()
		{
			return new ParamCursor(new List<TKey>(keys).GetEnumerator());
		}

		public object k()
		{
			return new RowEnumerator(new List<TKey>(keys).GetEnumerator());
		}
	}
}
