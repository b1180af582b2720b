/*
 * Generic list backed by a private List<TItem>, exposed through both the generic and the
 * non-generic IList and ICollection interfaces. Most members forward straight to the inner list,
 * so its bounds checks, exceptions and equality rules apply unchanged. Enumeration, generic or
 * not, goes through TypedListEnumerator, which reads this list by index through the indexer and
 * GetCount.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace AS2Connector34y
{
    public class TypedList<TItem> : System.Collections.Generic.IList<TItem>, System.Collections.Generic.ICollection<TItem>, System.Collections.Generic.IEnumerable<TItem>, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable
    {
        private List<TItem> items = new List<TItem>();
        /// <summary>
        /// Appends at the end. Duplicates, and null for reference types, are accepted just as
        /// List&lt;TItem&gt; accepts them.
        /// </summary>
        public void Add(TItem T)
        {
            items.Add(T);
        }
        public TItem GetAt(int i)
        {
            TItem T = this[i];
            return T;
        }
        #region C# IENumerable_Implementation
        /// <summary>
        /// Both enumerator forms return a fresh TypedListEnumerator, so each foreach starts before
        /// the first item.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            TypedListEnumerator<TItem> e = GetTypedEnumerator();
            return (System.Collections.IEnumerator)e;
        }
        #endregion
        #region C# IEnumerableT_Implementation
        System.Collections.Generic.IEnumerator<TItem> System.Collections.Generic.IEnumerable<TItem>.GetEnumerator()
        {
            TypedListEnumerator<TItem> e = GetTypedEnumerator();
            return (System.Collections.Generic.IEnumerator<TItem>)e;
        }
        #endregion
        public TypedListEnumerator<TItem> GetTypedEnumerator()
        {
            TypedListEnumerator<TItem> e = new TypedListEnumerator<TItem>(this);
            return (TypedListEnumerator<TItem>)e;
        }
        /// <summary>
        /// Reads and writes go to the inner list, which throws ArgumentOutOfRangeException when i
        /// is negative or not below Count.
        /// </summary>
        public TItem this[int i]
        {
            get
            {
                TItem T = items[i];
                return T;
            }
            set
            {
                items[i] = value;
            }
        }
        public int GetCount()
        {
            int i = items.Count;
            return i;
        }
        /// <summary>
        /// Copies item by item into a new array of Count elements. An empty list gives a
        /// zero-length array, and later changes to the list do not affect the copy.
        /// </summary>
        public TItem[] ToArray(System.Type type)
        {
            TItem[] array = new TItem[this.GetCount()];
            int i = 0;
            while (i < this.GetCount())
            {
                array[i] = this.GetAt(i);
                i += 1;
            }
            TItem[] ret = (TItem[])array;
            return ret;
        }
        #region C# ICollectionT_Implementation
        /// <summary>
        /// Contains, IndexOf and Remove compare with EqualityComparer&lt;TItem&gt;.Default through
        /// List&lt;TItem&gt;. Remove drops only the first match and returns false when there is
        /// none.
        /// </summary>
        public bool Contains(TItem T)
        {
            bool ret = this.items.Contains(T);
            return ret;
        }
        public virtual void Clear()
        {
            this.items.Clear();
        }
        #endregion
        #region C# IListT_Implementation
        public int IndexOf(TItem T)
        {
            int ret = this.items.IndexOf(T);
            return ret;
        }
        public int Count
        {
            get
            {
                int ret = this.GetCount();
                return ret;
            }
        }
        public void RemoveAt(int index)
        {
            this.items.RemoveAt(index);
        }
        public void CopyTo(TItem[] array, int index)
        {
            this.items.CopyTo(array, index);
        }
        #endregion
        #region C# IList_Implementation
        /// <summary>
        /// List&lt;TItem&gt; reports false here and for IsFixedSize, so the non-generic view allows
        /// adding and removing items.
        /// </summary>
        bool System.Collections.IList.IsReadOnly
        {
            get
            {
                bool ret = ((System.Collections.IList)this.items).IsReadOnly;
                return ret;
            }
        }
        bool System.Collections.IList.IsFixedSize
        {
            get
            {
                bool ret = ((System.Collections.IList)this.items).IsFixedSize;
                return ret;
            }
        }
        /// <summary>
        /// The non-generic setter, Add and Insert go through List&lt;TItem&gt;'s IList code, which
        /// throws ArgumentException when value is not a TItem.
        /// </summary>
        object System.Collections.IList.this[int index]
        {
            get
            {
                object ret = ((System.Collections.IList)this.items)[index];
                return ret;
            }
            set
            {
                ((System.Collections.IList)this.items)[index] = value;
            }
        }
        void System.Collections.IList.Remove(object value)
        {
            ((System.Collections.IList)this.items).Remove(value);
        }
        void System.Collections.IList.Insert(int index, object value)
        {
            ((System.Collections.IList)this.items).Insert(index, value);
        }
        int System.Collections.IList.IndexOf(object value)
        {
            int ret = ((System.Collections.IList)this.items).IndexOf(value);
            return ret;
        }
        bool System.Collections.IList.Contains(object value)
        {
            bool ret = ((System.Collections.IList)this.items).Contains(value);
            return ret;
        }
        int System.Collections.IList.Add(object value)
        {
            int ret = ((System.Collections.IList)this.items).Add(value);
            return ret;
        }
        #endregion
        #region C# ICollection_Implementation
        void System.Collections.ICollection.CopyTo(System.Array array, int index)
        {
            ((System.Collections.ICollection)this.items).CopyTo(array, index);
        }
        /// <summary>
        /// List&lt;TItem&gt; is not synchronized, so code sharing this list across threads must
        /// lock SyncRoot or another object itself.
        /// </summary>
        bool System.Collections.ICollection.IsSynchronized
        {
            get
            {
                bool ret = ((System.Collections.ICollection)this.items).IsSynchronized;
                return ret;
            }
        }
        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                object ret = ((System.Collections.ICollection)this.items).SyncRoot;
                return ret;
            }
        }
        bool System.Collections.Generic.ICollection<TItem>.IsReadOnly
        {
            get
            {
                bool ret = ((System.Collections.Generic.ICollection<TItem>)this.items).IsReadOnly;
                return ret;
            }
        }
        #endregion
        #region C# IListT_Implementation
        /// <summary>
        /// index may equal Count, which appends; any larger index makes List&lt;TItem&gt; throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, TItem T)
        {
            this.items.Insert(index, T);
        }
        public bool Remove(TItem T)
        {
            bool ret = this.items.Remove(T);
            return ret;
        }
        #endregion
    }
}
