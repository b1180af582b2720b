/*
 * A generic last-in, first-out stack over an ArrayList that casts items back to Dr on Pop and
 * Peek.
 */
using System.Collections;

namespace FormulaEngine
{
	public class TypedStack<Dr>
	{

		public TypedStack()
		{
			this.items = new ArrayList();
			this.count = 0;
		}

		private ArrayList items;

		private int count;

		public void Push(Dr item)
		{
			this.items.Add(item);
			this.count++;
		}

		public Dr Pop()
		{
			// An empty stack gives index -1, which makes the ArrayList throw
			// ArgumentOutOfRangeException.
			Dr result = (Dr) this.items[this.count - 1];
			this.items.RemoveAt(this.count - 1);
			this.count--;
			return result;
		}

		public int GetCount()
		{
			int result = this.count;
			return result;
		}

		public Dr Peek()
		{
			Dr result = (Dr) this.items[this.count - 1];
			return result;
		}
	}
}
