using System.Collections.Generic;

namespace QuadeRix
{
	/// <summary>
	/// A bounded map shared between threads: when it is full, the entry used least recently is
	/// dropped to make room.
	/// </summary>
	internal sealed class LruCache<TKey, TValue>
	{
		private const int Capacity = 1000;

		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();

		private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();

		public bool ContainsKey(TKey key)
		{
			lock (entries)
			{
				return key != null && entries.ContainsKey(key);
			}
		}

		public TValue Get(TKey key)
		{
			lock (entries)
			{
				LinkedListNode<KeyValuePair<TKey, TValue>> node;
				if (key == null || !entries.TryGetValue(key, out node))
				{
					return default(TValue);
				}
				order.Remove(node);
				order.AddFirst(node);
				return node.Value.Value;
			}
		}

		public void Put(TKey key, TValue value)
		{
			lock (entries)
			{
				LinkedListNode<KeyValuePair<TKey, TValue>> node;
				if (entries.TryGetValue(key, out node))
				{
					order.Remove(node);
				}
				else if (entries.Count >= Capacity)
				{
					entries.Remove(order.Last.Value.Key);
					order.RemoveLast();
				}
				entries[key] = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
			}
		}
	}
}
