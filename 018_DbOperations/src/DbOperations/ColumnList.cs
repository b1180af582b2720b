using System.Collections;
using System.Collections.Generic;

namespace DbOperations
{
	/// <summary>
	/// An ordered list of statement parts (columns, joins, sort entries). The statements count it
	/// with Count() or GetCount(), read an item with GetAt(i), and walk it with CreateEnumerator().
	/// </summary>
	public class ColumnList<T> : IEnumerable<T>
	{
		private List<T> items = new List<T>();

		public void Add(T item)
		{
			items.Add(item);
		}

		public int Count()
		{
			return items.Count;
		}

		public int GetCount()
		{
			return items.Count;
		}

		public T GetAt(int index)
		{
			return items[index];
		}

		public object CreateEnumerator()
		{
			return new ColumnEnumerator<T>(items.GetEnumerator());
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
