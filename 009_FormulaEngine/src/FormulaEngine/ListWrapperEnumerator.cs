/*
 * Walks a ListWrapper by index, starting from -1 and counting upward. Each element is read through
 * the wrapper's indexer and cached as Current. Dispose does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FormulaEngine
{
	public class ListWrapperEnumerator<DV> : IEnumerator<DV>, IDisposable, IEnumerator
	{

		void IDisposable.Dispose()
		{
		}

		public ListWrapperEnumerator(ListWrapper<DV> list)
		{
			this.list = list;
			this.index = -1;
			this.current = default(DV);
		}

		public bool MoveNext()
		{
			bool result;
			int next;
			// Increments before comparing, so the first call reads index 0. Past the end the index
			// keeps rising and each further call returns false; with two items the calls return
			// true, true, false.
			this.index = (next = this.index + 1);
			if (next >= this.list.GetCount())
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

		private ListWrapper<DV> list;

		private int index;

		private DV current;

		public DV Current
		{
			get
			{
				DV result = this.current;
				return result;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				object result = (object) this.Current;
				return result;
			}
		}
	}
}
