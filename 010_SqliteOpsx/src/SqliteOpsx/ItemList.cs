using System.Collections;
using System.Collections.Generic;

namespace SqliteOpsx
{
    /// <summary>
    /// An ordered list of statement parts (columns, tables, tokens, joins). The statements count it
    /// with Count, Size or GetCount, read an item with Get, GetItem or ItemAt, and walk it with
    /// CreateEnumerator.
    /// </summary>
    public class ItemList<T> : IEnumerable<T>
    {
        private List<T> items = new List<T>();

        public void Add(T item)
        {
            items.Add(item);
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int Count()
        {
            return items.Count;
        }

        public int Size()
        {
            return items.Count;
        }

        public int GetCount()
        {
            return items.Count;
        }

        public T Get(int index)
        {
            return items[index];
        }

        public T GetItem(int index)
        {
            return items[index];
        }

        public T ItemAt(int index)
        {
            return items[index];
        }

        public ItemEnumerator<T> CreateEnumerator()
        {
            return new ItemEnumerator<T>(items.GetEnumerator());
        }
    
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
