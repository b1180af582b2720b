using System;
using System.Collections.Generic;

namespace DbOperations
{
	/// <summary>
	/// Walks a ColumnList.
	/// </summary>
	public class ColumnEnumerator<T> : IDisposable
	{
		private IEnumerator<T> items;

		public ColumnEnumerator(IEnumerator<T> items)
		{
			this.items = items;
		}

		public T Current
		{
			get { return items.Current; }
		}

		public bool MoveNext()
		{
			return items.MoveNext();
		}

		public void Dispose()
		{
			items.Dispose();
		}
	}
}
