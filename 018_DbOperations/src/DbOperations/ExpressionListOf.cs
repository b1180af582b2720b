using System.Collections.Generic;

namespace DbOperations
{
	/// <summary>
	/// The table names a statement refers to, as they are collected while it is qualified.
	/// </summary>
	public class ExpressionList<T>
	{
		private List<T> items = new List<T>();

		public void Add(T item)
		{
			items.Add(item);
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}
	}
}
