/*
 * Supplies non-generic collection wrappers. ListCursor walks an ArrayList forward using a position
 * held in a PathState object. KeyedTable extends Hashtable with get, set and count calls, a key
 * cursor and an entry-by-entry Clone, while GenericTable and ItemList2 add thin accessors. Element
 * reads and bounds go through shared helper calls that carry fixed key pairs. The static helpers
 * run their real operation only when the XOR of two keys equals 118 or 7, and return a fallback
 * otherwise.
 */
namespace Formattersu
{
	using System;
    using System.Collections;

	/// <summary>
	/// ListCursor.NextItem throws this when there is no list or the position has passed the bound.
	/// </summary>
	sealed class NoMoreElementsException : Exception
	{
		internal NoMoreElementsException()
			: base("No more elements.")
		{}

		/// <summary>
		/// The arguments are cast to string only when sho XOR fio equals 118; any other pair
		/// returns 6 without touching them.
		/// </summary>
		internal static int LastIndexOfText<T0, T1>(T1 Data, T0 ls, short fio, short sho) where T0 : class where T1 : class
		{
			int z;
			switch ((sho ^ fio) - 118)
			{
				case 0:
					z = ((String)(object)Data).LastIndexOf((String)(object)ls);
					break;
				default:
					z = 6;
					break;
			}
			return z;
		}

		internal static System.Xml.XmlElement GetDocumentElement<T0>(T0 doc, short so, short somesho) where T0 : System.Xml.XmlDocument
		{
			System.Xml.XmlElement element;
			// The document element is returned only when so XOR somesho equals 118; otherwise the
			// result is null.
			switch ((so ^ somesho) - 118)
			{
				case 0:
					element = doc.DocumentElement;
					break;
				default:
					element = null;
					break;
			}
			return element;
		}
	}

	public class ListCursor
	{
		/// <summary>
		/// Stays null when the parameterless constructor is used, which makes HasMore return false
		/// and NextItem throw.
		/// </summary>
		private System.Collections.ArrayList im_sort;
        private MelmeTro.Formatters.pathcombine.PathState iunt = new MelmeTro.Formatters.pathcombine.PathState();
		
		internal ListCursor()
		{
			ListCursor y = this;
			int ish_it = 0;
			y.iunt.Position = ish_it;
			im_sort = null;
		}

		internal ListCursor(System.Collections.ArrayList a)
		{
			ListCursor a1 = this;
			int af = 0;
			a1.iunt.Position = af;
			im_sort = a;
		}

		/// <summary>
		/// Reads the current position, advances the stored position by one, then fetches the item
		/// at the old position.
		/// </summary>
		public virtual object NextItem()
		{
			object obj1;

			if (im_sort == null || iunt.Position > MelmeTro.Formatters.xmlencode.E<System.Collections.ArrayList>(im_sort, 541, 537))
			{
				throw new NoMoreElementsException();
			}

			int l = iunt.Position;
			iunt.Position = l + 1;

			// l holds the position before the increment, so a fresh cursor's first call reads
			// index 0.
			obj1 = MelmeTro.ItemFormatters.tojsonlist.GetListItem<System.Collections.ArrayList>(im_sort, l, 702, 660);
			return obj1;
		}

		public virtual bool HasMore()
		{
			bool u33;
			if (im_sort == null || iunt.Position >= MelmeTro.Formatters.xmlencode.E<System.Collections.ArrayList>(im_sort, 16, 20))
			{
				u33 = false;
			}
			else
			{
				u33 = true;
			}
			return u33;
		}
	}

	public class KeyedTable : Hashtable
	{
		public object GetValue(Object name)
		{
			object obj = base[name];
			return obj;
		}

		/// <summary>
		/// The old value is read before the overwrite and then returned. Because the Hashtable
		/// indexer yields null for a missing key, a new key returns null.
		/// </summary>
		public object SetValue(Object Adz, Object valj_in_my)
		{
			var fuim = this[Adz];

			this[Adz] = valj_in_my;
			object d = fuim;
			object logo_Shmogo_HOT_shmot = d;
			return logo_Shmogo_HOT_shmot;
		}

		public int GetCount()
		{
			int r = this.Count;
			return r;
		}

		public ListCursor GetKeyCursor()
		{
			// The keys are snapshotted into a new ArrayList, so later adds or removes on the table
			// do not change what this cursor walks.
			object obj1 = new ListCursor(new System.Collections.ArrayList(this.Keys));
			object h = (ListCursor)obj1;
			return (ListCursor)h;
		}

		public override object Clone()
		{
			Hashtable hashtable2;
			System.Collections.IDictionaryEnumerator e;
			hashtable2 = new KeyedTable();
			// Each key/value pair from the enumerator is added to a fresh KeyedTable, so the copy
			// keeps the derived type.
			e = (System.Collections.IDictionaryEnumerator)MelmeTro.FeedFormatters.yuitable.GetHashtableEnumerator<System.Collections.Hashtable>(this, 644, 'ʐ');
			while (e.MoveNext())
			{
				MelmeTro.Formatters.mathround.AddEntry<object, object, System.Collections.Hashtable>(hashtable2, e.Key, e.Value, '\u0083', 247);
			}
			return (KeyedTable)hashtable2;
		}

		internal static bool TryParseDate<T0>(T0 o_O, ref DateTime dt, char cr, int ir) where T0 : class
		{
			bool b;
			// When ir XOR cr equals 7, o_O is parsed as a string into dt. Otherwise the method
			// returns true and leaves dt unchanged.
			switch ((ir ^ cr) - 7)
			{
				case 0:
					b = DateTime.TryParse((string)(object)o_O, out dt);
					break;
				default:
					b = true;
					break;
			}
			return b;
		}
	}

	public class GenericTable<TKey, TValue> : Hashtable
	{
        /// <summary>
        /// The copy is built as a KeyedTable, not a GenericTable, and the TKey and TValue
        /// parameters play no part in it.
        /// </summary>
        public override object Clone()
		{
			Hashtable hashtable2;
			System.Collections.IDictionaryEnumerator e;
			hashtable2 = new KeyedTable();
			e = (System.Collections.IDictionaryEnumerator)MelmeTro.FeedFormatters.yuitable.GetHashtableEnumerator<System.Collections.Hashtable>(this, 988, 'ψ');
			while (e.MoveNext())
			{
				MelmeTro.Formatters.mathround.AddEntry<object, object, System.Collections.Hashtable>(hashtable2, e.Key, e.Value, '˄', 688);
			}
			return (KeyedTable)hashtable2;
		}
	}

	public class ItemList2 : ArrayList
	{	
		public ItemList2()
		{}

		public int ItemCount()
		{
			int y = MelmeTro.Formatters.xmlencode.E<System.Collections.ArrayList>(this, 225, 229);
			return y;
		}

		public object GetItem(int index)
		{
			object g;
			g = MelmeTro.ItemFormatters.tojsonlist.GetListItem<System.Collections.ArrayList>(this, index, 1007, 965);
			return g;
		}
	}
}
