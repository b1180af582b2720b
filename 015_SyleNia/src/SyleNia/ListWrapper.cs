/*
 * Exposes a List<T> through the generic and non-generic list interfaces. Every member forwards to
 * the single inner list, so indexing, bounds and type errors are those of List<T> itself. The
 * implicit conversions swap the inner reference in and out without copying it. Enumeration in both
 * interface forms goes through the public GetEnumerator, which builds a ListEnumerator2 over this
 * wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SyleNia
{
	internal class ListWrapper<T> : IList<T>, ICollection<T>, IEnumerable<T>, IList, ICollection, IEnumerable
	{
		public static implicit operator ListWrapper<T>(List<T> value)
		{
			// The wrapper first gets its own new list from the constructor, and SetList then
			// replaces it. Changes made through the wrapper therefore show up in the List<T> that
			// was converted.
			ListWrapper<T> wrapper = new ListWrapper<T>();
			wrapper.SetList(value);
			return wrapper;
		}

		public static implicit operator List<T>(ListWrapper<T> value)
		{
			// The value must not be null, because GetList is called on it directly. The list
			// returned is the same instance the wrapper uses.
			List<T> list = value.GetList();
			return list;
		}

		public void Add(T value)
		{
			this.any.Add(value);
		}

		public void InsertItem(int index, T value)
		{
			this.any.Insert(index, value);
		}

		public void AddRange(ICollection<T> collection)
		{
			this.any.AddRange(collection);
		}

		public T GetItemAt(int index)
		{
			return this[index];
		}

		public void SetItemAt(int index, T value)
		{
			this[index] = value;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Both explicit enumerators use the same public GetEnumerator, so they always iterate
			// through the same ListEnumerator2 logic.
			IEnumerator result = this.GetEnumerator() as IEnumerator;
			return result;
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			IEnumerator<T> result = this.GetEnumerator() as IEnumerator<T>;
			return result;
		}

		public ListEnumerator2<T> GetEnumerator()
		{
			ListEnumerator2<T> r = new ListEnumerator2<T>(this);
			return r;
		}

		public void SetList(List<T> list)
		{
			this.any = list;
		}

		public List<T> GetList()
		{
			List<T> result = this.any;
			return result;
		}

		public T this[int index]
		{
			get
			{
				T e = this.any[index];
				return e;
			}
			set
			{
				this.any[index] = value;
			}
		}

		public int GetCount()
		{
			int length = this.any.Count;
			return length;
		}

		public T[] ToArray()
		{
			T[] v = this.ToArrayOfType(typeof(T));
			return v;
		}

		public T[] ToArrayOfType(Type objType)
		{
			// GetCount is re-read on every pass of the loop. Elements are copied one at a time by
			// index, and an empty list yields a zero-length array.
			T[] array = new T[this.GetCount()];
			for (int i = 0; i < this.GetCount(); i++)
			{
				array[i] = this.GetItemAt(i);
			}
			return array;
		}

		public bool Contains(T value)
		{
			return this.any.Contains(value);
		}

		public virtual void Clear()
		{
			this.any.Clear();
		}

		public int IndexOf(T value)
		{
			return this.any.IndexOf(value);
		}

		public int Count
		{
			get
			{
				int count = this.GetCount();
				return count;
			}
		}

		public void RemoveAt(int index)
		{
			this.any.RemoveAt(index);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			this.any.CopyTo(array, arrayIndex);
		}

		bool IList.IsReadOnly
		{
			get
			{
				// The non-generic members cast the inner list to IList or ICollection. A value of
				// the wrong type is therefore rejected by List<T>'s own IList implementation with
				// an ArgumentException.
				bool a = ((IList)this.any).IsReadOnly;
				return a;
			}
		}

		bool IList.IsFixedSize
		{
			get
			{
				bool isFixedSize = ((IList)this.any).IsFixedSize;
				return isFixedSize;
			}
		}

		object IList.this[int index]
		{
			get
			{
				object e = ((IList)this.any)[index];
				return e;
			}
			set
			{
				((IList)this.any)[index] = value;
			}
		}

		void IList.Remove(object value)
		{
			((IList)this.any).Remove(value);
		}

		void IList.Insert(int index, object value)
		{
			((IList)this.any).Insert(index, value);
		}

		int IList.IndexOf(object value)
		{
			int fs = ((IList)this.any).IndexOf(value);
			return fs;
		}

		bool IList.Contains(object value)
		{
			bool flag = ((IList)this.any).Contains(value);
			return flag;
		}

		int IList.Add(object value)
		{
			int num = ((IList)this.any).Add(value);
			return num;
		}

		void ICollection.CopyTo(Array array, int arrayIndex)
		{
			((ICollection)this.any).CopyTo(array, arrayIndex);
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				bool isSynchronized = ((ICollection)this.any).IsSynchronized;
				return isSynchronized;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				object r = ((ICollection)this.any).SyncRoot;
				return r;
			}
		}

		bool ICollection<T>.IsReadOnly
		{
			get
			{
				bool isReadOnly = ((ICollection<T>)this.any).IsReadOnly;
				return isReadOnly;
			}
		}

		public void Insert(int index, T value)
		{
			this.any.Insert(index, value);
		}

		public bool Remove(T value)
		{
			bool remove = this.any.Remove(value);
			return remove;
		}

		public void Sort(Comparison<T> comparison)
		{
			this.any.Sort(comparison);
		}

		public ListWrapper()
		{
			this.any = new List<T>();
		}

		static ListWrapper()
		{
			// Because the class is generic, this static constructor runs once for each closed
			// type, such as ListWrapper<int> and ListWrapper<string>.
			AsnResolverElement.RegisterResolver();
		}

		private List<T> any;
	}
}
