/*
 * Walks a WrappedList by index, reading the list's count and indexer on each MoveNext. Nothing
 * checks for changes made during the walk, so modifying the list while enumerating doesn't throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SFTPConnector10U
{
	public class WrappedEnumerator<T> : System.Collections.Generic.IEnumerator<T>, System.IDisposable, System.Collections.IEnumerator
	{
		public WrappedEnumerator(WrappedList<T> list)
		{
			this.list = list;
			// -1 places the cursor before the first item, so the first MoveNext reads index 0.
			index = -1;
			current = default(T);
		}
		public bool MoveNext()
		{
			bool moved;
			
			// index keeps rising after the end, and Current still holds the last item read.
			index = index + 1;
			
			if (index < this.list.GetCount())
			{
				current = this.list[index];
				
				moved = true;
			}
			else
			{
				moved = false;
			}
			
			return moved;
		}
		public void Reset()
		{
			// Only the index is reset; Current keeps its old value until the next successful
			// MoveNext.
			this.index = -1;
		}
		void System.IDisposable.Dispose()
		{
		}
		public T Current
		{
			get
			{
				T value = this.current;
				
				return value;
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				object value = this.Current;
				
				return value;
			}
		}
		private WrappedList<T> list;
		private int index;
		private T current;
	}
}
