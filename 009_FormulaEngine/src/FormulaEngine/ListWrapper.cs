/*
 * Exposes a List<DD> through both the generic and the non-generic list interfaces by forwarding
 * members to the held list. The wrapper stores a reference, not a copy: the implicit conversions
 * and Wrap/Unwrap share one list instance, so changes made through either side are seen by the
 * other. Enumeration goes through ListWrapperEnumerator, which reads elements by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FormulaEngine
{
	public class ListWrapper<DD> : IList<DD>, ICollection<DD>, IEnumerable<DD>, IList, ICollection, IEnumerable
	{
		/// <summary>
		/// Wraps the given list itself. Converting a null List yields a wrapper around null, and
		/// its forwarded calls then throw NullReferenceException.
		/// </summary>
		public static implicit operator ListWrapper<DD>(List<DD> list)
		{
			ListWrapper<DD> wrapper = new ListWrapper<DD>();
			wrapper.Wrap(list);
			ListWrapper<DD> result = wrapper;
			return result;
		}

		/// <summary>
		/// Returns the wrapped instance; converting a null wrapper throws NullReferenceException
		/// here.
		/// </summary>
		public static implicit operator List<DD>(ListWrapper<DD> wrapper)
		{
			List<DD> result = wrapper.Unwrap();
			return result;
		}

		public void Add(DD item)
		{
			this.items.Add(item);
		}

		public DD ElementAt(int index)
		{
			DD result = this[index];
			return result;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			IEnumerator result = this.CreateEnumerator();
			return result;
		}

		IEnumerator<DD> IEnumerable<DD>.GetEnumerator()
		{
			IEnumerator<DD> result = this.CreateEnumerator();
			return result;
		}

		/// <summary>
		/// The returned enumerator reads by index and checks the count on each step, so unlike
		/// List's own enumerator it does not throw when the list changes mid-loop.
		/// </summary>
		public ListWrapperEnumerator<DD> CreateEnumerator()
		{
			ListWrapperEnumerator<DD> enumerator = new ListWrapperEnumerator<DD>(this);
			ListWrapperEnumerator<DD> result = enumerator;
			return result;
		}

		/// <summary>
		/// Replaces the held list reference; the previous list is left unchanged and can no longer
		/// be reached through this wrapper.
		/// </summary>
		public void Wrap(List<DD> list)
		{
			this.items = list;
		}

		public List<DD> Unwrap()
		{
			List<DD> result = this.items;
			return result;
		}

		public DD this[int index]
		{
			get
			{
				DD result = this.items[index];
				return result;
			}
			set
			{
				this.items[index] = value;
			}
		}

		public int GetCount()
		{
			int result = this.items.Count;
			return result;
		}

		/// <summary>
		/// Copies elements in index order into a new array sized to the current count; an empty
		/// list gives a zero-length array.
		/// </summary>
		public DD[] ToArray(Type type)
		{
			DD[] array = new DD[this.GetCount()];
			int i = 0;
			while (i < this.GetCount())
			{
				array[i] = this.ElementAt(i);
				i++;
			}
			DD[] result = array;
			return result;
		}

		public bool Contains(DD item)
		{
			bool result = this.items.Contains(item);
			return result;
		}

		public void Clear()
		{
			this.items.Clear();
		}

		public int IndexOf(DD item)
		{
			int result = this.items.IndexOf(item);
			return result;
		}

		public int Count
		{
			get
			{
				int result = this.GetCount();
				return result;
			}
		}

		public void RemoveAt(int index)
		{
			this.items.RemoveAt(index);
		}

		public void CopyTo(DD[] array, int arrayIndex)
		{
			this.items.CopyTo(array, arrayIndex);
		}

		bool ICollection<DD>.IsReadOnly
		{
			get
			{
				bool isReadOnly = ((ICollection<DD>) this.items).IsReadOnly;
				return isReadOnly;
			}
		}

		bool IList.IsReadOnly
		{
			get
			{
				bool isReadOnly = ((IList) this.items).IsReadOnly;
				return isReadOnly;
			}
		}

		bool IList.IsFixedSize
		{
			get
			{
				bool isFixedSize = ((IList) this.items).IsFixedSize;
				return isFixedSize;
			}
		}

		/// <summary>
		/// The non-generic members cast to IList and so use List's type checks: setting, adding or
		/// inserting a value that is not a DD throws ArgumentException.
		/// </summary>
		object IList.this[int index]
		{
			get
			{
				object result = ((IList) this.items)[index];
				return result;
			}
			set
			{
				((IList) this.items)[index] = value;
			}
		}

		void IList.Remove(object value)
		{
			((IList) this.items).Remove(value);
		}

		void IList.Insert(int index, object value)
		{
			((IList) this.items).Insert(index, value);
		}

		int IList.IndexOf(object value)
		{
			int result = ((IList) this.items).IndexOf(value);
			return result;
		}

		bool IList.Contains(object value)
		{
			bool result = ((IList) this.items).Contains(value);
			return result;
		}

		int IList.Add(object value)
		{
			int result = ((IList) this.items).Add(value);
			return result;
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection) this.items).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				bool isSynchronized = ((ICollection) this.items).IsSynchronized;
				return isSynchronized;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				object syncRoot = ((ICollection) this.items).SyncRoot;
				return syncRoot;
			}
		}

		public void Insert(int index, DD item)
		{
			this.items.Insert(index, item);
		}

		public bool Remove(DD item)
		{
			bool result = this.items.Remove(item);
			return result;
		}

		/// <summary>
		/// Starts as an empty list, so a default-constructed wrapper works before Wrap is called.
		/// </summary>
		private List<DD> items = new List<DD>();
	}
}
