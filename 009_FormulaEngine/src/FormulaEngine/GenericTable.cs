/*
 * Adds typed accessors to a Hashtable, casting stored objects to Dt when read and keys to Dg when
 * listed.
 */
using System.Collections;
using System.Collections.Generic;

namespace FormulaEngine
{
	public class GenericTable<Dg, Dt> : Hashtable
	{

		public GenericTable() { }

		public Dt Lookup(Dg key)
		{
			Dt result = (Dt) base[key];
			return result;
		}

		public Dt Exchange(Dg key, Dt value)
		{
			object obj = base[key];
			base[key] = value;
			// A missing key yields null from the Hashtable, which becomes default(Dt); with Dt as
			// int, exchanging into an empty slot returns 0.
			Dt result = (obj != null) ? ((Dt) obj) : default(Dt);
			return result;
		}

		public Dt TakeValue(Dg key)
		{
			Dt result = (Dt) base[key];
			base.Remove(key);
			return result;
		}

		public int CountEntries()
		{
			int result = base.Count;
			return result;
		}

		public ArrayListCursor KeyList()
		{
			// Copies the keys, so the cursor is unaffected by later changes to the table.
			ArrayListCursor cursor = new ArrayListCursor(new ArrayList(base.Keys));
			ArrayListCursor result = cursor;
			return result;
		}

		public ICollection<Dg> GetKeys()
		{
			List<Dg> list = new List<Dg>();
			foreach (object obj in base.Keys)
			{
				Dg item = (Dg) obj;
				list.Add(item);
			}
			ICollection<Dg> result = list;
			return result;
		}
	}
}
