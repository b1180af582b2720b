/*
 * Steps through a ListWrapper by position, starting before the first item and checking the live
 * count on each MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace FenreNix
{
	internal class ListWrapperEnumerator<T> : IEnumerator<T>, IDisposable, IEnumerator
	{
		public ListWrapperEnumerator(ListWrapper<T> list)
		{
			this.list = list;
			index = -1;
			current = default(T);
		}
		public bool MoveNext()
		{
			bool result;
			int next;
			// Advances first and then tests, so the first call reads index 0; with 3 items, the
			// fourth call fails the 3 < 3 test and returns false.
			this.index = next = this.index + 1;
			bool hasNext = next < list.GetCount();
			if (!hasNext)
			{
				result = false;
			}
			else
			{
				current = list[this.index];
				result = true;
			}
			return result;
		}
		public void Reset()
		{
			index = -1;
		}
		void IDisposable.Dispose()
		{
		}
		public T Current
		{
			get
			{
				T value = current;
				return value;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				object value = Current;
				return value;
			}
		}
		private ListWrapper<T> list;
		private int index;
		private T current;
	}
}
