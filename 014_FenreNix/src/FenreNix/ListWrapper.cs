/*
 * Wraps a List<T> and exposes it through both the generic and non-generic list interfaces,
 * forwarding each operation to the wrapped list. Implicit conversions turn a List<T> into a
 * wrapper and back, sharing the same list object rather than copying it, so changes made through
 * either side show in the other. Enumeration goes through ListWrapperEnumerator, which reads items
 * by position via the indexer and GetCount. Non-generic members cast the list to IList or
 * ICollection, so List<T>'s own element-type checks still apply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace FenreNix
{
	internal class ListWrapper<T> : IList<T>, System.Collections.Generic.ICollection<T>, IEnumerable<T>, IList, ICollection, IEnumerable
	{
		/// <summary>
		/// The given list becomes the wrapper's storage without being copied.
		/// </summary>
		public static implicit operator ListWrapper<T>(List<T> list)
		{
			object wrapper = new ListWrapper<T>();
			(wrapper as ListWrapper<T>).SetList(list);
			object result = (ListWrapper<T>)wrapper;
			return result as ListWrapper<T>;
		}
		/// <summary>
		/// Hands back the wrapped list itself, not a copy.
		/// </summary>
		public static implicit operator List<T>(ListWrapper<T> wrapper)
		{
			object list = wrapper.GetList();
			return list as List<T>;
		}
		public void Add(T item)
		{
			items.Add(item);
		}
		public void InsertAt(int index, T item)
		{
			items.Insert(index, item);
		}
		public void AddRange(System.Collections.Generic.ICollection<T> collection)
		{
			items.AddRange((IEnumerable<T>)collection);
		}
		public T GetAt(int index)
		{
			T item = this[index];
			return item;
		}
		public void SetAt(int index, T item)
		{
			this[index] = item;
		}
		#pragma warning disable 108
		/// <summary>
		/// Both GetEnumerator forms return the same index-based enumerator, which makes no version
		/// check, so changes made during a loop change what later steps see.
		/// </summary>
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		#pragma warning restore 108
		{
			object enumerator = GetItemEnumerator();
			return (IEnumerator)enumerator;
		}
		System.Collections.Generic.IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			object enumerator = GetItemEnumerator();
			return enumerator as IEnumerator<T>;
		}
		public ListWrapperEnumerator<T> GetItemEnumerator()
		{
			object enumerator = new ListWrapperEnumerator<T>(this);
			return enumerator as ListWrapperEnumerator<T>;
		}
		/// <summary>
		/// Replaces the storage; anyone still holding the previous list no longer shares data with
		/// this wrapper.
		/// </summary>
		public void SetList(List<T> list)
		{
			items = list;
		}
		public List<T> GetList()
		{
			object list = items;
			return (List<T>)list;
		}
		[System.Runtime.CompilerServices.IndexerName("Item")]

		public T this[int index]
		{
			#pragma warning disable 108
			get
			{
				T item = items[index];
				return item;
			}
			#pragma warning restore 108
			set
			{
				items[index] = value;
			}
		}
		public int GetCount()
		{
			int count = items.Count;
			return count;
		}
		/// <summary>
		/// Builds a new array copied element by element through GetAt, so later changes to the list
		/// don't affect it.
		/// </summary>
		public T[] ToArray()
		{
			Array array = CreateArray(typeof(T));
			return (T[])(object)array;
		}
		public T[] CreateArray(System.Type elementType)
		{
			object array = new T[GetCount()];
			int index = 0;
			while (index < GetCount())
			{
				(array as T[])[index] = GetAt(index);
				index++;
			}
			return (T[])array;
		}
		public bool Contains(T item)
		{
			bool found = items.Contains(item);
			return found;
		}
		public virtual void Clear()
		{
			items.Clear();
		}
		public int IndexOf(T item)
		{
			int index = items.IndexOf(item);
			return index;
		}
		public int Count
		{
			get
			{
				int count = GetCount();
				return count;
			}
		}
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}
		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}
		bool IList.IsReadOnly
		{
			get
			{
				bool readOnly = ((IList)items).IsReadOnly;
				return readOnly;
			}
		}
		bool IList.IsFixedSize
		{
			#pragma warning disable 108
			get
			#pragma warning restore 108
			{
				bool fixedSize = ((IList)items).IsFixedSize;
				return fixedSize;
			}
		}
		/// <summary>
		/// Going through IList makes List&lt;T&gt; check the object's type, so setting a value that
		/// isn't a T throws ArgumentException.
		/// </summary>
		object IList.this[int index]
		{
			get
			{
				object item = ((IList)items)[index];
				return item;
			}
			set
			{
				((IList)items)[index] = value;
			}
		}
		void IList.Remove(object item)
		{
			((IList)items).Remove(item);
		}
		void IList.Insert(int index, object item)
		{
			((IList)items).Insert(index, item);
		}
		int IList.IndexOf(object item)
		{
			int index = ((IList)items).IndexOf(item);
			return index;
		}
		bool IList.Contains(object item)
		{
			bool found = ((IList)items).Contains(item);
			return found;
		}
		int IList.Add(object item)
		{
			int index = ((IList)items).Add(item);
			return index;
		}
		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}
		bool ICollection.IsSynchronized
		{
			#pragma warning disable 108
			get
			#pragma warning restore 108
			{
				bool synchronized = ((ICollection)items).IsSynchronized;
				return synchronized;
			}
		}
		object ICollection.SyncRoot
		{
			get
			{
				object syncRoot = ((ICollection)items).SyncRoot;
				return syncRoot;
			}
		}
		bool System.Collections.Generic.ICollection<T>.IsReadOnly
		{
			#pragma warning disable 108
			get
			#pragma warning restore 108
			{
				bool readOnly = ((System.Collections.Generic.ICollection<T>)items).IsReadOnly;
				return readOnly;
			}
		}
		public void Insert(int index, T item)
		{
			items.Insert(index, item);
		}
		public bool Remove(T item)
		{
			bool removed = items.Remove(item);
			return removed;
		}
		public void Sort(Comparison<T> comparison)
		{
			items.Sort(comparison);
		}
		/// <summary>
		/// Starts as an empty list, so a wrapper made with new works before SetList is called;
		/// SetList or the implicit conversion replaces it.
		/// </summary>
		private List<T> items = new List<T>();
	}
}
