using System.Collections.Generic;

namespace SqliteOpsx
{
    /// <summary>
    /// The aliases and types a statement gives its columns, by name; Get reads (null when absent)
    /// and Set writes, Count counts and EnumerateKeys walks the names.
    /// </summary>
    public class NameMap<K, V>
    {
        private Dictionary<K, V> items = new Dictionary<K, V>();

        public V Get(K key)
        {
            V value;
            items.TryGetValue(key, out value);
            return value;
        }

        public void Set(K key, V value)
        {
            items[key] = value;
        }

        public int Count()
        {
            return items.Count;
        }

        public ReaderCursor EnumerateKeys()
        {
            return new ReaderCursor(new List<K>(items.Keys).GetEnumerator());
        }
    }
}
