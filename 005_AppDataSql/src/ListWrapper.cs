/*
 * Adapts a List<T> to both IList<T> and the non-generic IList by forwarding every call to one
 * inner list. The implicit conversions share that inner list in both directions instead of copying
 * it, so a change made through the wrapper shows in the original List<T>, and the reverse.
 * Enumeration goes through WrapperEnumerator, which reads items by index from this wrapper.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace App.Data.Sql {
    internal class ListWrapper<T> : IList<T>, IList {
        /// <summary>
        /// Starts as an empty list, but SetList and the conversion from List&lt;T&gt; replace it
        /// with the caller's own list.
        /// </summary>
        private List<T> items = new List<T>();
        /// <summary>
        /// Wraps the given list without copying, so afterwards the wrapper and the List&lt;T&gt;
        /// see the same items.
        /// </summary>
        public static implicit operator ListWrapper<T>(List<T> list) {
            ListWrapper<T> wrapper = new ListWrapper<T>();
            wrapper.SetList(list);
            ListWrapper<T> result = wrapper;
            return result;
        }
        /// <summary>
        /// Returns the inner list itself, so converting back yields the very list the wrapper
        /// edits.
        /// </summary>
        public static implicit operator List<T>(ListWrapper<T> wrapper) {
            List<T> list = wrapper.GetList();
            return list;
        }
        public void Add(T item) { this.items.Add(item); }
        public T GetAt(int index) {
            T item = this[index];
            return item;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            System.Collections.IEnumerator enumerator = this.CreateEnumerator();
            return enumerator;
        }
        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator() {
            System.Collections.Generic.IEnumerator<T> enumerator = this.CreateEnumerator();
            return enumerator;
        }
        /// <summary>
        /// Each call makes a new enumerator positioned before the first item; both GetEnumerator
        /// forms use it.
        /// </summary>
        public WrapperEnumerator<T> CreateEnumerator() {
            WrapperEnumerator<T> enumerator = new WrapperEnumerator<T>(this);
            return enumerator;
        }
        public void SetList(List<T> list) { this.items = list; }
        public List<T> GetList() {
            List<T> list = this.items;
            return list;
        }
        public T this[int index] {
            get {
                T item = this.items[index];
                return item;
            }
            set { this.items[index] = value; }
        }
        public int CountItems() {
            int count = this.items.Count;
            return count;
        }
        public bool Contains(T item) {
            bool found = this.items.Contains(item);
            return found;
        }
        public void Clear() { this.items.Clear(); }
        public int IndexOf(T item) {
            int index = this.items.IndexOf(item);
            return index;
        }
        /// <summary>
        /// Reads the inner list's count on every call, so it follows additions and removals made
        /// through the shared List&lt;T&gt;.
        /// </summary>
        public int Count { get { int count = this.CountItems(); return count; } }
        public void RemoveAt(int index) { this.items.RemoveAt(index); }
        public void CopyTo(T[] array, int arrayIndex) { this.items.CopyTo(array, arrayIndex); }
        bool IList.IsReadOnly { get { bool readOnly = ((IList)this.items).IsReadOnly; return readOnly; } }
        bool IList.IsFixedSize { get { bool fixedSize = ((IList)this.items).IsFixedSize; return fixedSize; } }
        /// <summary>
        /// The non-generic members cast the inner list to IList or ICollection, so List&lt;T&gt;
        /// rules apply: adding or setting an object of the wrong type throws ArgumentException.
        /// </summary>
        object IList.this[int index] { get { object item = ((IList)this.items)[index]; return item; } set { ((IList)this.items)[index] = value; } }
        void IList.Remove(object item) { ((IList)this.items).Remove(item); }
        void IList.Insert(int index, object item) { ((IList)this.items).Insert(index, item); }
        int IList.IndexOf(object item) {
            int index = ((IList)this.items).IndexOf(item);
            return index;
        }
        bool IList.Contains(object item) {
            bool found = ((IList)this.items).Contains(item);
            return found;
        }
        int IList.Add(object item) {
            int index = ((IList)this.items).Add(item);
            return index;
        }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)this.items).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { bool synchronized = ((System.Collections.ICollection)this.items).IsSynchronized; return synchronized; } }
        object ICollection.SyncRoot { get { object syncRoot = ((System.Collections.ICollection)this.items).SyncRoot; return syncRoot; } }
        bool ICollection<T>.IsReadOnly { get { bool readOnly = ((System.Collections.Generic.ICollection<T>)this.items).IsReadOnly; return readOnly; } }
        public void Insert(int index, T item) { this.items.Insert(index, item); }
        public bool Remove(T item) {
            bool removed = this.items.Remove(item);
            return removed;
        }
    }
}
