/*
 * Provides a key-sorted map with replace-on-put semantics.
 */
using System.Collections;

namespace MelmeTro.core.j2cs
{
	internal class JavaTreeMap: SortedList
	{
		public void Put(object key, object value)
		{
			// SortedList.Add throws on a duplicate key, so an existing entry is removed first.
			if(this.IndexOfKey(key) != -1) Remove(key);
			Add(key, value);
		}

		public object Get(object key)
		{
			// A missing key returns null rather than throwing.
			return this[key];
		}

		public int Size()
		{
			return this.Keys.Count;
		}
	}
}
