/*
 * Implements a last-in, first-out stack on an ArrayList whose end is the top. Index 0 is the
 * bottom element.
 */
using System;
using System.Collections;

using MelmeTro;

namespace MelmeTro.core.j2cs
{
	internal class JavaStack
	{
		private ArrayList arr = new ArrayList();
		/// <summary>
		/// Always equals arr.Count, because Push, Pop and Clear update both together.
		/// </summary>
		private int top = 0;

		public void Push(Object obj)
		{
			arr.Add(obj);
			top++;
		}

		public Object Pop()
		{
			// On an empty stack this reads index -1, so ArrayList throws
			// ArgumentOutOfRangeException.
			Object obj = arr[top-1];
			arr.RemoveAt(top-1);
			top--;
			return obj;
		}

		public int Size()
		{
			return top;
		}

		public Object Peek()
		{
			return arr[top-1];
		}

		public Object ElementAt(int idx)
		{
			return arr[idx];
		}

		public void SetElementAt(Object obj, int idx)
		{
			arr[idx] = obj;
		}

		public Object Get(int idx)
		{
			return arr[idx];
		}

		public void Set(int idx, object obj)
		{
			arr[idx] = obj;
		}

		public void Clear()
		{
			arr.Clear();
			top = 0;
		}

	}
}
