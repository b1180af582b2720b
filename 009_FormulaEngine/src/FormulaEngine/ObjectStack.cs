/*
 * A last-in, first-out stack of objects over an ArrayList, with a separate count that Push and Pop
 * keep in step.
 */
using System.Collections;

namespace FormulaEngine
{
	internal sealed class ObjectStack
	{

		private ArrayList items = new ArrayList();

		private int count = 0;

		public void Push(object item)
		{
			this.items.Add(item);
			this.count++;
		}

		/// <summary>
		/// On an empty stack the index is -1 and the ArrayList throws ArgumentOutOfRangeException;
		/// Peek behaves the same way.
		/// </summary>
		public object Pop()
		{
			object result = this.items[this.count - 1];
			this.items.RemoveAt(this.count - 1);
			this.count--;
			return result;
		}

		public int GetCount()
		{
			int result = this.count;
			return result;
		}

		public object Peek()
		{
			object result = this.items[this.count - 1];
			return result;
		}

		/// <summary>
		/// Indexes from the bottom: 0 is the earliest pushed item still present.
		/// </summary>
		public object GetAt(int index)
		{
			object result = this.items[index];
			return result;
		}

		public void SetAt(object item, int index)
		{
			this.items[index] = item;
		}

		public object ItemAt(int index)
		{
			object result = this.items[index];
			return result;
		}
	}
}
