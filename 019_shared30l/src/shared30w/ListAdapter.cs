using System;
using System.Collections;
using System.Collections.Generic;

namespace shared30w
{
	///////////////////////////////////////////////////////////////////////////////////
    internal class ListAdapter<T> : System.Collections.Generic.IList<T>, IList
    {
        #region Conversions & Insertion

        /// Wraps the given list.
        public static implicit operator ListAdapter<T>(List<T> l)
        {
            var retVal = new ListAdapter<T>();
            retVal.SetList(l);
            return retVal as ListAdapter<T>;
        }

        /// Gets the inner List value.
        public static implicit operator List<T>(ListAdapter<T> l)
        {
            return l.GetList();
        }

        /// This method adds an object at the end of the list.
        public void Add(T item)
        {
            _el.Add(item);
        }

        /// This method inserts an object at the given index.
        public void InsertAt(int index, T item)
        {
            _el.Insert(index, item);
        }

        /// This method appends the given collection to this list at the end.
        public void AddRange(ICollection<T> c)
        {
            _el.AddRange(c);
        }
        #endregion Conversions & Insertion

        #region Collection - Wrapper methods

        /// This method returns the element at the given index in this list.
        public T GetItem(int index)
        {
            return _el[index];
        }
        /// This method sets the element at the given index in this list.
        public void SetItem(int index, T item)
        {
            _el[index] = item;
        }
    
		IEnumerator IEnumerable.GetEnumerator()
		{
			return CreateEnumerator();
		}

        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            return CreateEnumerator();
        }

        public WrappedListEnumerator<T> CreateEnumerator()
        {
            return new WrappedListEnumerator<T>(this);
        }

        #endregion Collection - Wrapper methods

        #region Internal

        /// Initializes a new, empty instance.
        public ListAdapter()
        {
        }

        /// Sets the internal list.
        public void SetList(List<T> l)
        {
            _el = l;
        }

        /// Gets the internal list.
        public List<T> GetList()
        {
            return _el;
        }

        #endregion Internal

        #region Element getters/setters
        public T this[int index]
        {
            get
            {
                return _el[index];
            }
            set
            {
                _el[index] = value;
            }
        }

        public int GetCount()
        {
            return _el.Count;
        }

        public T[] ToArray(Type t)
        {
            var tmp = new T[GetCount()];
            for (int i = 0; i < GetCount(); i++)
            {
                tmp[i] = this.GetItem(i);
            }

            return (T[]) tmp;
        }

        public bool Contains(T item)
        {
            return _el.Contains(item);
            
        }

        public void Clear()
        {
            _el.Clear();
        }

        public int IndexOf(T item)
        {
            return _el.IndexOf(item);
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        public void RemoveAt(int index)
        {
            _el.RemoveAt(index);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _el.CopyTo(array, arrayIndex);
        }

        bool IList.IsReadOnly
        {
            get
            {
                return ((IList)this._el).IsReadOnly;
            }
        }

        bool IList.IsFixedSize
        {
            get
            {
                return ((IList)this._el).IsFixedSize;
            }
        }

        object IList.this[int index]
        {
            get
            {
                return ((IList)this._el)[index];
            }
            set
            {
                ((IList)this._el)[index] = value;
            }
        }

        void IList.Remove(object value)
        {
             ((IList)this._el).Remove(value);
        }

        void IList.Insert(int index, object value)
        {
            ((IList)this._el).Insert(index, value);
        }

        int IList.IndexOf(object value)
        {
           return ((IList)this._el).IndexOf(value);
        }

        bool IList.Contains(object value)
        {
            return ((IList)this._el).Contains(value);

        }

        int IList.Add(object value)
        {
            return ((IList)this._el).Add(value);

        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((IList)this._el).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return ((IList)this._el).IsSynchronized;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return ((IList)this._el).SyncRoot;
            }
        }

        bool System.Collections.Generic.ICollection<T>.IsReadOnly
        {
            get
            {
                return ((System.Collections.Generic.IList<T>)this._el).IsReadOnly;
            }
        }

        public void Insert(int index, T item)
        {
            _el.Insert(index, item);
        }

        public bool Remove(T value)
        {
            return _el.Remove(value);
        }

        #endregion Element getters/setters

        #region Attributes

        private List<T> _el = new List<T>();

        #endregion Attributes

        public void Sort(Comparison<T> comparison)
        {
            _el.Sort(comparison);
        }
    }

    internal class WrappedListEnumerator<T>
        : System.Collections.Generic.IEnumerator<T>
	{
        private ListAdapter<T> _list;
        private int _count;
        private T _current;
	
		public WrappedListEnumerator(ListAdapter<T> l)
		{
			_list = l;
			_count = -1;
            _current = default(T);
		}

        #region IEnumerator Members
        public bool MoveNext()
        {
            if (++_count >= _list.GetCount())
                return false;

            _current = _list[_count];
            return true;
        }

        public void Reset()
        {
            _count = -1;
        }

        void IDisposable.Dispose()
        {
        }

        public T Current
        {
            get
            {
                return _current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }
        #endregion
    }
}
