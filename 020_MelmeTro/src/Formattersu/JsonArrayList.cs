/*
 * Extends ArrayList with renamed add, insert, read and remove methods. Its ToString renders the
 * items as a bracketed, comma-separated list. Several methods pass the list to shared helper calls
 * with fixed key pairs instead of calling ArrayList directly. The trailing static helpers run a
 * string, drawing or character test only when the XOR of two keys equals 89 or 15, and otherwise
 * return a fallback.
 */
namespace Formattersu
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Text;

	public class JsonArrayList : ArrayList
	{
		public JsonArrayList()
		{}

		public JsonArrayList(System.Collections.ICollection c) : base (c)
		{}

		public int CountItems()
		{
			int num;
			num = this.Count;
			return num;
		}

		public virtual void InsertItem(object arg, int ind)
		{
			this.Insert(ind, arg);
		}

		public virtual void AddItem(object arg)
		{
			MelmeTro.FeedFormatters.glinechart.AddItem<System.Collections.ArrayList, object>(this, arg, 537, 578);
		}

        public virtual void AppendRange(System.Collections.ICollection c)
		{
			this.AddRange(c);
		}

		/// <summary>
		/// The argument order flips here: this method takes the index first and InsertItem takes
		/// the value first, and both end in ArrayList.Insert.
		/// </summary>
		public virtual void InsertAtIndex(int ind, object arg)
		{
			this.InsertItem(arg, ind);
		}

		/// <summary>
		/// Unlike InsertAtIndex, this path ends in a SetListItem helper call rather than
		/// ArrayList.Insert.
		/// </summary>
		public virtual void InsertAt(int ind, object arg)
		{
			this.InsertValue(arg, ind);
		}

		public virtual void InsertValue(object arg, int ind)
		{
			MelmeTro.Formatters.modulus.SetListItem<System.Collections.ArrayList, object>(this, ind, arg, 716, 664);
		}

		public object GetJsonItem(int ind)
		{
			object obj;
			obj = MelmeTro.ItemFormatters.tojsonlist.GetListItem<System.Collections.ArrayList>(this, ind, 537, 563);
			return obj;
		}

		public object ReadItem(int ind)
		{
			object obj;
			obj = MelmeTro.ItemFormatters.tojsonlist.GetListItem<System.Collections.ArrayList>(this, ind, 222, 244);
			return obj;
		}

		/// <summary>
		/// Besides reporting whether o was found, a match also removes it. A second FindIndex call
		/// supplies the index that is passed to the removal helper.
		/// </summary>
		public virtual bool HasItem(object o)
		{
			bool local;
			local = MelmeTro.Formatters.guid.FindIndex<System.Collections.ArrayList, object>(this, o, 'Ɇ', 'Ȯ') != -1;
			if (local)
			{
				MelmeTro.Formatters.split.RemoveItemAt<System.Collections.ArrayList>(this, MelmeTro.Formatters.guid.FindIndex<System.Collections.ArrayList, object>(this, o, 'ȏ', 'ɧ'), 611, 512);
			}
			return local;
		}

		internal virtual void RemoveIndex(int ind)
		{
			this.RemoveAt(ind);
		}

		/// <summary>
		/// For example, items whose ToString gives 1 and a produce "[1, a]", and an empty list
		/// produces "[]".
		/// </summary>
		public override System.String ToString()
		{
			StringBuilder stringBuilder;
			stringBuilder = new StringBuilder();
			stringBuilder.Append('[');
            for (int i = 0; i < this.Count; ++i)
			{
				// The separator is written before every item except the first, so the output has
				// no trailing comma.
				if (i > 0)
					stringBuilder.Append(", ");
				stringBuilder.Append(this.GetJsonItem(i).ToString());
			}
			stringBuilder.Append(']');
			return stringBuilder.ToString();
		}

		public override object Clone()
		{
			// The ICollection constructor copies the element references into a new JsonArrayList,
			// keeping the derived type.
			return new Formattersu.JsonArrayList (this);
		}

		internal static bool EndsWithText<T0, T1>(T1 text, T0 suffix, StringComparison comparison, short key1, short key2) where T0 : class where T1 : class
		{
			bool b;
			// A key pair whose XOR is not 89 returns true without reading text or suffix.
			switch ((key1 ^ key2) - 89)
			{
			case 0:
				b = ((string)(object)text).EndsWith((string)(object)suffix, comparison);
				break;
			default:
				b = true;
				break;
			}
			return b;
		}

		internal static Graphics CreateGraphics<T0>(T0 oImg, char key1, char key2) where T0 : Image
		{
			Graphics graph;
			// Graphics.FromImage is called only when key2 XOR key1 equals 15; otherwise the result
			// is null.
			switch ((key2 ^ key1) - 15)
			{
			case 0:
				graph = Graphics.FromImage(oImg);
				break;
			default:
				graph = null;
				break;
			}
			return graph;
		}

		internal static bool IsAlphanumeric(char c, short key1, short key2)
		{
			bool b ;
			// Char.IsLetterOrDigit is tested only when the key XOR equals 89; otherwise the result
			// is false for every character.
			switch ((key1 ^ key2) - 89)
			{
			case 0:
				b = System.Char.IsLetterOrDigit(c);
				break;
			default:
				b = false;
				break;
			}
			return b;
		}
	}
}
