/*
 * A Hashtable with alias accessors that return the previous value on replace and remove, plus a
 * Clone that keeps the subclass type.
 */
using System.Collections;

namespace FormulaEngine
{
	public class ObjectTable : Hashtable
	{

		/// <summary>
		/// Copies every entry into a new ObjectTable; keys and values are shared with the source,
		/// not cloned.
		/// </summary>
		public override object Clone()
		{
			ObjectTable table = new ObjectTable();
			IDictionaryEnumerator enumerator = base.GetEnumerator();
			while (enumerator.MoveNext())
			{
				table.Add(enumerator.Key, enumerator.Value);
			}
			object result = table;
			return result;
		}

		public ObjectTable()
		{
		}

		public object Lookup(object key)
		{
			object result = base[key];
			return result;
		}

		public object Exchange(object key, object value)
		{
			object obj = base[key];
			base[key] = value;
			object result = obj;
			return result;
		}

		/// <summary>
		/// Returns null for a missing key; removing an absent key does nothing in a Hashtable.
		/// </summary>
		public object TakeValue(object key)
		{
			object obj = base[key];
			base.Remove(key);
			object result = obj;
			return result;
		}

		public int CountEntries()
		{
			int result = base.Count;
			return result;
		}

		public ArrayListCursor KeyList()
		{
			ArrayListCursor cursor = new ArrayListCursor(new ArrayList(base.Keys));
			ArrayListCursor result = cursor;
			return result;
		}
	}
}
