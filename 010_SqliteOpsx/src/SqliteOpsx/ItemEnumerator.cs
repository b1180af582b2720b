using System;
using System.Collections.Generic;

namespace SqliteOpsx
{
    /// <summary>
    /// Walks an ItemList.
    /// </summary>
    public class ItemEnumerator<T> : IDisposable
    {
        private IEnumerator<T> items;

        public ItemEnumerator(IEnumerator<T> items)
        {
            this.items = items;
        }

        public T Current
        {
            get { return items.Current; }
        }

        public bool MoveNext()
        {
            return items.MoveNext();
        }

        public void Dispose()
        {
            items.Dispose();
        }
    }
}
