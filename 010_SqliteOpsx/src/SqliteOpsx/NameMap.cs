using System.Collections.Generic;

namespace SqliteOpsx
{
    /// <summary>
    /// The aliases and types a statement gives its columns, by name; v reads (null when absent)
    /// and writes, G counts and P walks the names.
    /// </summary>
    public class NameMap<K, V>
    {
        private Dictionary<K, V> items = new Dictionary<K, V>();

        public V v(K key)
        {
            V value;
            items.TryGetValue(key, out value);
            return value;
        }

        public void v(K key, V value)
        {
            items[key] = value;
        }

        public int G()
        {
            return items.Count;
        }

        public ReaderCursor P()
        {
            return new ReaderCursor(new List<K>(items.Keys).GetEnumerator());
        }
    }
}
