using System.Collections.Generic;

namespace DbOperations
{
	/// <summary>
	/// The operand and connector stacks of the WHERE parser: B pushes, P pops, L peeks and j counts.
	/// </summary>
	public class CriterionStack<T>
	{
		private Stack<T> items = new Stack<T>();

		public void B(T item)
		{
			items.Push(item);
		}

		public T P()
		{
			return items.Pop();
		}

		public T L()
		{
			return items.Peek();
		}

		public int j()
		{
			return items.Count;
		}
	}
}
