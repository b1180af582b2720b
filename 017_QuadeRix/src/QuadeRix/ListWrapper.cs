using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	/// <summary>
	/// Adapter that exposes one List&lt;T&gt; through both the generic and non-generic list
	/// interfaces. Every member forwards to that inner list.
	/// </summary>
	public class ListWrapper<T> : IList<T>, ICollection<T>, IEnumerable<T>, IList, ICollection, IEnumerable
	{
		public ListWrapper()
		{
		}

		/// <summary>
		/// The wrapper shares the given list and does not copy it, so changes through either one
		/// are visible in the other.
		/// </summary>
		public static implicit operator ListWrapper<T>(List<T> list)
		{
			ListWrapper<T> wrapper = new ListWrapper<T>();
			wrapper.SetInnerList(list);
			return wrapper;
		}

		public static implicit operator List<T>(ListWrapper<T> wrapper)
		{
			return wrapper.GetInnerList();
		}

		public void Add(T item)
		{
			this.inner.Add(item);
		}

		public void InsertAt(int index, T item)
		{
			this.inner.Insert(index, item);
		}

		public void AddRange(ICollection<T> items)
		{
			this.inner.AddRange(items);
		}

		public T GetAt(int index)
		{
			return this[index];
		}

		public void SetAt(int index, T item)
		{
			this[index] = item;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// The typed enumerator implements both enumerator interfaces, so these casts never
			// yield null.
			return this.GetTypedEnumerator() as IEnumerator;
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return this.GetTypedEnumerator() as IEnumerator<T>;
		}

		public ListWrapperEnumerator<T> GetTypedEnumerator()
		{
			return new ListWrapperEnumerator<T>(this);
		}

		/// <summary>
		/// Assigning null here makes every later member that touches the inner list throw.
		/// </summary>
		public void SetInnerList(List<T> list)
		{
			this.inner = list;
		}

		public List<T> GetInnerList()
		{
			return this.inner as List<T>;
		}

		[IndexerName("i")]
		public T this[int index]
		{
			get
			{
				return this.inner[index];
			}
			set
			{
				this.inner[index] = value;
			}
		}

		public int GetItemCount()
		{
			return this.inner.Count;
		}

		public T[] ToArray()
		{
			return this.ToArrayOfType(typeof(T)) as T[];
		}

		/// <summary>
		/// The type argument is ignored and the result is always a T[] of the current count.
		/// </summary>
		public T[] ToArrayOfType(Type type)
		{
			T[] array = new T[this.GetItemCount()];
			for (int i = 0; i < this.GetItemCount(); i++)
			{
				array[i] = this.GetAt(i);
			}
			return array;
		}

		public bool Contains(T item)
		{
			return this.inner.Contains(item);
		}

		public virtual void Clear()
		{
			this.inner.Clear();
		}

		public int IndexOf(T item)
		{
			return this.inner.IndexOf(item);
		}

		public int Count
		{
			get
			{
				return this.GetItemCount();
			}
		}

		public void RemoveAt(int index)
		{
			this.inner.RemoveAt(index);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			this.inner.CopyTo(array, arrayIndex);
		}

		bool IList.IsReadOnly
		{
			get
			{
				// The non-generic members go through the IList cast on the inner list, so its type
				// checks apply, such as rejecting a value that is not a T.
				return ((IList)this.inner).IsReadOnly;
			}
		}

		bool IList.IsFixedSize
		{
			get
			{
				return ((IList)this.inner).IsFixedSize;
			}
		}

		object IList.this[int index]
		{
			get
			{
				return ((IList)this.inner)[index];
			}
			set
			{
				((IList)this.inner)[index] = value;
			}
		}

		void IList.Remove(object value)
		{
			((IList)this.inner).Remove(value);
		}

		void IList.Insert(int index, object value)
		{
			((IList)this.inner).Insert(index, value);
		}

		int IList.IndexOf(object value)
		{
			return ((IList)this.inner).IndexOf(value);
		}

		bool IList.Contains(object value)
		{
			return ((IList)this.inner).Contains(value);
		}

		int IList.Add(object value)
		{
			return ((IList)this.inner).Add(value);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)this.inner).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return ((ICollection)this.inner).IsSynchronized;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return ((ICollection)this.inner).SyncRoot;
			}
		}

		bool ICollection<T>.IsReadOnly
		{
			get
			{
				return ((ICollection<T>)this.inner).IsReadOnly;
			}
		}

		public void Insert(int index, T item)
		{
			this.inner.Insert(index, item);
		}

		public bool Remove(T item)
		{
			return this.inner.Remove(item);
		}

		public void Sort(Comparison<T> comparison)
		{
			this.inner.Sort(comparison);
		}

		private List<T> inner = new List<T>();
	}
}
