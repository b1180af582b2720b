/*
 * Implements a list that forwards every operation to an inner List<T> while implementing both the
 * generic IList<T> and the non-generic IList. The generic members are public, while the
 * non-generic members and IsReadOnly are explicit, so they can be reached only through an
 * interface reference. Enumeration goes through ListEnumerator, which reads items back through the
 * indexer and GetItemCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Formattersu
{
    public class ItemList<T> : IList<T>, IList {
        /// <summary>
        /// Sole storage for the list; every member, including Count, reads it directly or through
        /// GetItemCount.
        /// </summary>
        List<T> items = new List<T>();

        public void Add(T item) { items.Add(item); }

        public T GetAt(int index) {
            T p = this[index];
            return p;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            object q = CreateEnumerator();
            return (q as IEnumerator);
        }

        /// <summary>
        /// Both GetEnumerator forms return the same kind of ListEnumerator, so generic and
        /// non-generic foreach loops see identical items.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            object q = CreateEnumerator();
            return (q as IEnumerator<T>);
        }

        public ListEnumerator<T> CreateEnumerator() {
            object q = new ListEnumerator<T>(this);
            return (q as ListEnumerator<T>);
        }

        public T this[int index] {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public int GetItemCount() {
            int x = items.Count;
            return x;
        }

        /// <summary>
        /// Copies the items in index order into a new T[] whose length is GetItemCount(); later
        /// changes to the array do not affect the list.
        /// </summary>
        public T[] ToArray(Type type) {
            T[] result = new T[GetItemCount()];
            for (int i = 0; i < GetItemCount(); i++) {
                result[i] = GetAt(i);
            }
            return result;
        }

        public bool Contains(T item) {
            bool x = items.Contains(item);
            return x;
        }

        public virtual void Clear() { items.Clear(); }

        public int IndexOf(T item) {
            int x = items.IndexOf(item);
            return x;
        }

        public int Count {
            get {
                int x = GetItemCount();
                return x;
            }
        }

        public void RemoveAt(int index) { items.RemoveAt(index); }

        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }

        /// <summary>
        /// Forwarded from List&lt;T&gt;, so these properties report a writable, growable list.
        /// </summary>
        bool IList.IsReadOnly {
            get {
                bool x = ((IList)items).IsReadOnly;
                return x;
            }
        }

        bool IList.IsFixedSize {
            get {
                bool x = ((IList)items).IsFixedSize;
                return x;
            }
        }

        /// <summary>
        /// The non-generic setter and Add hand values to List&lt;T&gt;'s IList implementation,
        /// which throws ArgumentException when the value is not a T.
        /// </summary>
        object IList.this[int index] {
            get {
                object x = ((IList)items)[index];
                return x;
            }
            set { ((IList)items)[index] = value; }
        }

        void IList.Remove(object value) { ((IList)items).Remove(value); }

        void IList.Insert(int index, object value) { ((IList)items).Insert(index, value); }

        int IList.IndexOf(object value) {
            int x = ((IList)items).IndexOf(value);
            return x;
        }

        bool IList.Contains(object value) {
            bool x = ((IList)items).Contains(value);
            return x;
        }

        int IList.Add(object value) {
            int x = ((IList)items).Add(value);
            return x;
        }

        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }

        /// <summary>
        /// The synchronization values come from the inner list; the wrapper adds no locking of its
        /// own.
        /// </summary>
        bool ICollection.IsSynchronized {
            get {
                bool x = ((ICollection)items).IsSynchronized;
                return x;
            }
        }

        object ICollection.SyncRoot {
            get {
                object x = ((ICollection)items).SyncRoot;
                return x;
            }
        }

        bool ICollection<T>.IsReadOnly {
            get {
                bool x = ((ICollection<T>)items).IsReadOnly;
                return x;
            }
        }

        public void Insert(int index, T item) { items.Insert(index, item); }

        public bool Remove(T item) {
            bool x = items.Remove(item);
            return x;
        }
    }
}
