using System.Collections.Generic;

namespace DbOperations
{
	/// <summary>
	/// The operand and connector stacks of the WHERE parser: Push, Pop, Peek and Count.
	/// </summary>
	public class CriterionStack<T>
	{
		private Stack<T> items = new Stack<T>();

		public void Push(T item)
		{
			items.Push(item);
		}

		public T Pop()
		{
			return items.Pop();
		}

		public T Peek()
		{
			return items.Peek();
		}

		public int Count()
		{
			return items.Count;
		}
	}
}
