/*
 * Extends ArrayList with named wrappers for insert, add, replace, lookup and removal, plus a
 * bracketed ToString, a Clone that keeps the RecordList type, and CreateReader for walking the
 * list through an ItemReader.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace AS2Connector34y
{
	/// <summary>
	/// Summary description for Vector.
	/// </summary>
	public class RecordList : ArrayList
	{
		public RecordList() : base()
		{

		}

		public RecordList(ICollection items) : base(items)
		{
		}

		internal Int32 GetSize()
		{
			return Count;
		}

		internal virtual void InsertObject(Object item, Int32 index)
		{
			base.Insert(index, item);
		}

		internal virtual void AddObject(Object item)
		{
			base.Add(item);
		}

		internal virtual void AppendCollection(ICollection items)
		{
			base.AddRange(items);
		}

		internal virtual void InsertAtIndex(Int32 index, Object item)
		{
			InsertObject(item, index);
		}

		internal virtual void InsertAtPosition(Int32 index, Object item)
		{
			InsertObjectAt(item, index);
		}

		/// <summary>
		/// Replaces the element at index rather than inserting, so InsertAtPosition overwrites
		/// while InsertAtIndex shifts later elements; index must lie in 0..Count-1.
		/// </summary>
		internal virtual void InsertObjectAt(Object item, Int32 index)
		{
			base[index] = item;
		}

		internal Object GetElement(Int32 index)
		{
			Object element = base[index];
			return element;
		}

		internal Object ReadElement(Int32 index)
		{
			Object element = base[index];
			return element;
		}

		/// <summary>
		/// Removes only the first element equal to item under ArrayList's Equals-based search, and
		/// returns whether one was found.
		/// </summary>
		internal virtual Boolean RemoveItem(Object item)
		{
			Int32 index = base.IndexOf(item);
			Boolean found = !(index == -1);
			Boolean removed;

			Boolean notFound = !found;

			if (!notFound)
			{
				RemoveAt(IndexOf(item));
			}

			removed = found;

			return removed;
		}

		internal virtual void RemoveAtIndex(Int32 index)
		{
			RemoveAt(index);
		}

		public ItemReader CreateReader()
		{
			// The reader keeps a reference to this list, not a copy, so it sees the list as it
			// stands at each ReadNext.
			Object reader = new ItemReader(this);
			return (ItemReader) reader;
		}

		public override System.String ToString()
		{
			// Builds text such as "[a, b]"; Convert.ToString turns a null element into an empty
			// string.
			Object builder = new System.Text.StringBuilder();
			((System.Text.StringBuilder) builder).Append('[');

			for (Int32 i = 0; i < Count; i++)
			{
				if (i > 0)
				{
					((System.Text.StringBuilder) builder).Append(", ");
				}

				((System.Text.StringBuilder) builder).Append(Convert.ToString(base[i]));
			}

			((System.Text.StringBuilder) builder).Append(']');
			Object text = ((System.Text.StringBuilder) builder).ToString();

			return text as String;
		}

		public override Object Clone()
		{
			// A shallow copy: the elements are shared with this list, and the copy is a
			// RecordList.
			Object copy = new RecordList(this);

			return copy;
		}

		/// <summary>
		/// Tests the regex against input only when key1 XOR key2 equals 13; other keys give false.
		/// </summary>
		internal static Boolean MatchesPattern<TPattern, TInput>(TPattern pattern, TInput input, short key1, short key2) where TPattern : Regex where TInput : class
		{
			Boolean matched = false;

			for (int pass = 0; pass < 1; pass++)
			{
				switch ((key1 ^ key2) - 13 ^ pass)
				{
					case 0:
						matched = pattern.IsMatch((System.String)(object) input);

						break;
					default:
						matched = false;
						break;
				}
			}

			return matched;
		}

		/// <summary>
		/// Returns end minus start only when key1 XOR key2 equals 93; other keys give a zero
		/// TimeSpan.
		/// </summary>
		internal static TimeSpan GetElapsed(DateTime end, DateTime start, char key1, int key2)
		{
			TimeSpan elapsed = new TimeSpan();

			for (Int32 pass = 0; pass < 1; pass++)
			{
				switch ((key2 ^ key1) - 93 ^ pass)
				{
					case 0:
						elapsed = end - start;
						break;
					default:
						elapsed = new TimeSpan();
						break;
				}
			}

			return elapsed;
		}
	}
}
