/*
 * An ArrayList with alias methods for its element count and indexed read.
 */
using System.Collections;

namespace FormulaEngine
{
	internal sealed class ObjectList : ArrayList
	{

		public ObjectList()
		{
		}

		public int CountItems()
		{
			int result = base.Count;
			return result;
		}

		public object GetAt(int index)
		{
			object result = this[index];
			return result;
		}
	}
}
