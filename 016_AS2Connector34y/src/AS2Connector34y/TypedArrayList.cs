/*
 * Wraps an untyped ArrayList with methods that take and return T; elements are still stored as
 * objects, so GetValue casts on the way out.
 */
using System;
using System.Collections;
using System.Text;

namespace AS2Connector34y
{
	/// <summary>
	/// Summary description for TypedVectorOf.
	/// </summary>
	public class TypedArrayList<T> : ArrayList
	{
		public TypedArrayList() : base()
		{

		}

		public TypedArrayList(ICollection items) : base(items)
		{
		}

		internal Int32 GetSize()
		{
			return Count;
		}

		internal virtual void InsertValue(T item, Int32 index)
		{
			base.Insert(index, item);
		}

		internal virtual void AddValue(T item)
		{
			base.Add(item);
		}

		internal virtual void AppendCollection(ICollection items)
		{
			base.AddRange(items);
		}

		/// <summary>
		/// Inserts and shifts later elements, unlike InsertValueAt, which overwrites the element at
		/// index.
		/// </summary>
		internal virtual void InsertAtPosition(Int32 index, T item)
		{
			InsertValue(item, index);
		}

		internal virtual void InsertValueAt(T item, Int32 index)
		{
			base[index] = item;
		}

		internal T GetValue(Int32 index)
		{
			// Throws InvalidCastException if something other than a T was added through the
			// inherited ArrayList members.
			T value = (T) base[index];
			return value;
		}

		/// <summary>
		/// Removes the first equal element and returns whether it was found.
		/// </summary>
		internal virtual Boolean RemoveValue(T item)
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

		internal virtual void RemoveValueAt(Int32 index)
		{
			RemoveAt(index);
		}

		public override System.String ToString()
		{
			// Formats as "[a, b]", with null elements shown as empty text.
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
			// A shallow copy that keeps the TypedArrayList<T> type.
			Object copy = new TypedArrayList<T>(this);
			return copy;
		}
	}
}
