/*
 * Wraps a private List<T> and exposes it through both the generic and non-generic IList
 * interfaces, forwarding each member to that list. Enumeration goes through WrappedEnumerator,
 * which reads items by index rather than through List<T>'s own enumerator. Count, GetCount and
 * both indexers read the same inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SFTPConnector10U
{
	public class WrappedList<T> : System.Collections.Generic.IList<T>, System.Collections.Generic.ICollection<T>, System.Collections.Generic.IEnumerable<T>, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable
	{
		public void Add(T item)
		{
			items.Add(item);
		}
		/// <summary>
		/// Same as the indexer, including its range check.
		/// </summary>
		public T ItemAt(int index)
		{
			T item = this[index];
			
			return item;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			object enumerator = this.GetItemEnumerator();
			
			return enumerator as System.Collections.IEnumerator;
		}
		/// <summary>
		/// Both GetEnumerator forms return a fresh WrappedEnumerator, so each foreach starts at the
		/// beginning.
		/// </summary>
		System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
		{
			object enumerator = this.GetItemEnumerator();
			
			return enumerator as System.Collections.Generic.IEnumerator<T>;
		}
		public WrappedEnumerator<T> GetItemEnumerator()
		{
			object enumerator = new WrappedEnumerator<T>(this);
			
			return (WrappedEnumerator<T>)enumerator;
		}
		public T this[int index]
		{
			get
			{
				// Out-of-range indices throw ArgumentOutOfRangeException from List<T>.
				T item = items[index];
				
				return item;
			}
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
		public T[] ToTypedArray(System.Type type)
		{
			// Sized from GetCount before the loop, so the array holds the element references
			// present at call time.
			T[] result = new T[this.GetCount()];
			
			for (int index = 0; index < this.GetCount(); index++)
			{
				result[index] = this.ItemAt(index);
			}
			
			return result;
		}
		public bool Contains(T item)
		{
			// Contains and IndexOf use EqualityComparer<T>.Default, so T's Equals decides what
			// matches.
			bool contains = items.Contains(item);
			
			return contains;
		}
		public void Clear()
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
				int count = this.GetCount();
				
				return count;
			}
		}
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}
		public void CopyTo(T[] array, int arrayIndex)
		{
			// Throws ArgumentException when array has too little room from arrayIndex onward.
			items.CopyTo(array, arrayIndex);
		}
		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				// List<T> reports false for IsReadOnly and IsFixedSize, so callers may add and
				// remove through IList.
				bool readOnly = ((System.Collections.IList)items).IsReadOnly;
				
				return readOnly;
			}
		}
		bool System.Collections.IList.IsFixedSize
		{
			get
			{
				bool fixedSize = ((System.Collections.IList)items).IsFixedSize;
				
				return fixedSize;
			}
		}
		object System.Collections.IList.this[int index]
		{
			get
			{
				object item = ((System.Collections.IList)items)[index];
				
				return item;
			}
			// The non-generic setter, Add and Insert throw ArgumentException for a value that
			// isn't a T.
			set
			{
				((System.Collections.IList)items)[index] = value;
			}
		}
		void System.Collections.IList.Remove(object item)
		{
			((System.Collections.IList)items).Remove(item);
		}
		void System.Collections.IList.Insert(int index, object item)
		{
			((System.Collections.IList)items).Insert(index, item);
		}
		int System.Collections.IList.IndexOf(object item)
		{
			int index = ((System.Collections.IList)items).IndexOf(item);
			
			return index;
		}
		bool System.Collections.IList.Contains(object item)
		{
			bool contains = ((System.Collections.IList)items).Contains(item);
			
			return contains;
		}
		int System.Collections.IList.Add(object item)
		{
			// Returns the new item's index, which equals the count before the add.
			int index = ((System.Collections.IList)items).Add(item);
			
			return index;
		}
		void System.Collections.ICollection.CopyTo(System.Array array, int index)
		{
			((System.Collections.ICollection)items).CopyTo(array, index);
		}
		bool System.Collections.ICollection.IsSynchronized
		{
			get
			{
				// List<T> is not synchronized; SyncRoot gives callers an object to lock on
				// themselves.
				bool synchronized = ((System.Collections.ICollection)items).IsSynchronized;
				
				return synchronized;
			}
		}
		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				object syncRoot = ((System.Collections.ICollection)items).SyncRoot;
				
				return syncRoot;
			}
		}
		bool System.Collections.Generic.ICollection<T>.IsReadOnly
		{
			get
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
			// Removes only the first match, and returns false when there is none.
			bool removed = items.Remove(item);
			
			return removed;
		}

		/// <summary>
		/// Created with the wrapper and never reassigned, so every member can use it without a null
		/// check.
		/// </summary>
		private System.Collections.Generic.List<T> items = new System.Collections.Generic.List<T>();


		public WrappedList()
		{
		}
	}
}
