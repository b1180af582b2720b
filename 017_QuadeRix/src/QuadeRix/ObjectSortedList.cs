using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// Non-generic sorted list where adding an existing key replaces its value instead of throwing.
	/// </summary>
	internal class ObjectSortedList : SortedList
	{
		public void AddUnique(object key, object value)
		{
			// Removing the key first lets Add succeed, since SortedList.Add throws on a duplicate
			// key.
			if (CombinFunction.FindKeyIndex<object, SortedList>(this, key, 683, 691) >= 0)
			{
				ServiceDocumentWriter.RemoveEntryFromList<object, SortedList>(this, key, 411, 'ƣ');
			}
			this.Add(key, value);
		}

		public object GetByKey(object key)
		{
			object result = RssOperationIterator.LookupValue<object, SortedList>(this, key, '\u0004', 71);
			return result;
		}

		public int KeyCount()
		{
			return this.Keys.Count;
		}
	}
}
