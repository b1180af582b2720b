using System;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix
{
	/// <summary>
	/// Reads by index on every step and has no version check, so changing the list while
	/// enumerating skips or repeats items instead of throwing.
	/// </summary>
	public class ListWrapperEnumerator<T> : IEnumerator<T>, IDisposable, IEnumerator
	{
		public ListWrapperEnumerator(ListWrapper<T> list)
		{
			this.list = list;
			this.index = -1;
			this.current = default(T);
		}

		public bool MoveNext()
		{
			bool result;
			this.index = this.index + 1;
			// After the end, Current keeps the last item read. Reset does not clear it either.
			if (this.index >= this.list.GetItemCount())
			{
				result = false;
			}
			else
			{
				this.current = this.list[this.index];
				result = true;
			}
			return result;
		}

		public void Reset()
		{
			this.index = -1;
		}

		void IDisposable.Dispose()
		{
		}

		public T Current
		{
			get
			{
				return this.current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.Current;
			}
		}

		private ListWrapper<T> list;

		private int index;

		private T current;
	}
}
