using System;
using System.Collections;
using System.Collections.Generic;

namespace SmtpOpsu
{
	public class WrappedList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IList, ICollection, IEnumerable
	{
		private List<T> _xl = new List<T>();

		public void Add(T value)
		{
			((ICollection<T>)_xl).Add(value);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return GetEnumerator();
		}

		public WrappedListEnumerator<T> GetEnumerator()
		{
			return new WrappedListEnumerator<T>(this);
		}

		public T this[int index]
		{
			get
			{
				return ((IList<T>)_xl)[index];
			}
			set
			{
				((IList<T>)_xl)[index] = value;
			}
		}

		public int GetCount()
		{
			return _xl.Count;
		}

		public bool Contains(T value)
		{
			return ((ICollection<T>)_xl).Contains(value);
		}

		public virtual void Clear()
		{
			((ICollection<T>)_xl).Clear();
		}

		public int IndexOf(T value)
		{
			return ((IList<T>)_xl).IndexOf(value);
		}

		public int Count => GetCount();

		public void RemoveAt(int index)
		{
			((IList<T>)_xl).RemoveAt(index);
		}

		public void CopyTo(T[] array, int index)
		{
			((ICollection<T>)_xl).CopyTo(array, index);
		}

		bool IList.IsReadOnly => ((IList)_xl).IsReadOnly;

		bool IList.IsFixedSize => ((IList)_xl).IsFixedSize;

		object IList.this[int index]
		{
			get
			{
				return ((IList)_xl)[index];
			}
			set
			{
				((IList)_xl)[index] = value;
			}
		}

		void IList.Remove(object value)
		{
			((IList)_xl).Remove(value);
		}

		void IList.Insert(int index, object value)
		{
			((IList)_xl).Insert(index, value);
		}

		int IList.IndexOf(object value)
		{
			return ((IList)_xl).IndexOf(value);
		}

		bool IList.Contains(object value)
		{
			return ((IList)_xl).Contains(value);
		}

		int IList.Add(object value)
		{
			return ((IList)_xl).Add(value);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)_xl).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized => ((ICollection)_xl).IsSynchronized;

		object ICollection.SyncRoot => ((ICollection)_xl).SyncRoot;

		bool ICollection<T>.IsReadOnly => ((ICollection<T>)_xl).IsReadOnly;

		public void Insert(int index, T value)
		{
			((IList<T>)_xl).Insert(index, value);
		}

		public bool Remove(T value)
		{
			return ((ICollection<T>)_xl).Remove(value);
		}
	}
}
