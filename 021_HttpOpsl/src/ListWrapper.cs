using System;
using System.Collections.Generic;
using System.Collections;

namespace	HttpOpsl
{
	public class ListWrapper<T> : IList<T>, ICollection<T>, IEnumerable<T>, IList, ICollection, IEnumerable
	{
		private List<T> items = new List<T>();
		#region IList<T> Members
		
		public void Add(T item)
		{
			items.Add(item);
		}
		
		public void AddRange(ICollection<T> values)
		{
			items.AddRange(values);
		}
		#endregion
		
		public T GetAt(int index)
		{
			T item = this[index];
			return item;
		}
		#region IEnumerable Members
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			object enumerator = CreateEnumerator();
			return enumerator as System.Collections.IEnumerator;
		}
		#endregion
		#region IEnumerable<T> Members
		
		System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
		{
			object enumerator = CreateEnumerator();
			return enumerator as System.Collections.Generic.IEnumerator<T>;
		}
		#endregion
		
		public ListWrapperEnumerator<T> CreateEnumerator()
		{
			object enumerator = new ListWrapperEnumerator<T>(this);
			return (ListWrapperEnumerator<T>)enumerator;
		}
		
		public T this[int index]
		{
			get
			{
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
		
		public T[] ToArray(Type type)
		{
			T[] result = new T[GetCount()];
			for(int i = 0; i < GetCount(); i++)
			result[i] = GetAt(i);
			return result;
		}
		#region ICollection<T> Members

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
		#endregion
		#region IList Members

		bool System.Collections.IList.IsReadOnly
		{
			get
			{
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
			bool found = ((System.Collections.IList)items).Contains(item);
			return found;
		}
		
		int System.Collections.IList.Add(object item)
		{
			int index = ((System.Collections.IList)items).Add(item);
			return index;
		}
		#endregion
		#region ICollection Members

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			((System.Collections.ICollection)items).CopyTo(array, index);
		}
		
		bool System.Collections.ICollection.IsSynchronized
		{
			get
			{
				bool synchronized = ((System.Collections.ICollection)items).IsSynchronized;
				return synchronized;
			}
		}
		
		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				object root = ((System.Collections.ICollection)items).SyncRoot;
				return root;
			}
		}
		#endregion
		
		bool System.Collections.Generic.ICollection<T>.IsReadOnly
		{
			get
			{
				bool readOnly = ((System.Collections.Generic.ICollection<T>)items).IsReadOnly;
				return readOnly;
			}
		}
		#region IList<T> Members

		public void Insert(int index, T item)
		{
			((IList<T>)items).Insert(index, item);
		}
		
		public bool Remove(T item)
		{
			bool removed = items.Remove(item);
			return removed;
		}
		#endregion
	}
	
	public class ListWrapperEnumerator<T> : IEnumerator<T>
	{
		private ListWrapper<T> list;
		private int position;
		private T current;
		
		public ListWrapperEnumerator(ListWrapper<T> source)
		{
			list = source;
			position = -1;
			current = default(T);
		}
		
		public bool MoveNext()
		{
			bool result;
			int next;
			position = next = position + 1;
			bool inRange = next < list.GetCount();
			if(!inRange)
			result = false;
			else
			{
				current = list[position];
				result = true;
			}
			
			return result;
		}
		
		public void Reset()
		{
			position = -1;
		}
		#region IDisposable Members

		void IDisposable.Dispose()
		{
		}
		#endregion
		#region IEnumerator<T> Members
		
		public T Current
		{
			get
			{
				T item = current;
				return item;
			}
		}
		#endregion
		#region IEnumerator Members
		
		object System.Collections.IEnumerator.Current
		{
			get
			{
				object item = Current;
				return item;
			}
		}
		#endregion
	}
}
