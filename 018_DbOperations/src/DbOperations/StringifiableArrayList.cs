/*
 * Extends ArrayList with internal wrappers over the indexer, Add, Insert, AddRange and RemoveAt,
 * most of them virtual. ToString renders the contents as a bracketed, comma-separated list.
 * InsertItem and InsertAt overwrite an existing slot through the indexer, while InsertAtIndex and
 * InsertValueAt shift later items. Clone builds a new instance from the same element references,
 * which gives a shallow copy.
 */
using System.Data.Common;
using System.Reflection;
using System.Text;

namespace DbOperations
{
	public class StringifiableArrayList : System.Collections.ArrayList
	{
		public StringifiableArrayList()
		{
		}

		public StringifiableArrayList(System.Collections.ICollection items) : base(items)
		{
		}

		internal int Size()
		{
			return Count;
		}

		internal virtual void InsertItem(object value, int index)
		{
			// This overwrites rather than inserts, so the index must be below Count or
			// ArgumentOutOfRangeException is thrown; it cannot append.
			this[index] = value;
		}

		internal virtual void AddItem(object value)
		{
			Add(value);
		}

		internal new virtual void AddRange(System.Collections.ICollection items)
		{
			base.AddRange(items);
		}

		internal virtual void InsertAt(int index, object value)
		{
			InsertItem(value, index);
		}

		internal virtual void InsertAtIndex(int index, object value)
		{
			this.InsertValueAt(value, index);
		}

		internal virtual void InsertValueAt(object value, int index)
		{
			Insert(index, value);
		}

		internal object GetItemAt(int index)
		{
			return base[index];
		}

		internal virtual bool RemoveItem(object value)
		{
			// Removes only the first element equal to value and returns false, leaving the list
			// unchanged, when no element matches. For example, removing a from [a, b, a] leaves
			// [b, a] and returns true.
			int index = IndexOf(value);
			bool found = index != -1;
			if (found)
			{
				base.RemoveAt(IndexOf(value));
			}
			return found;
		}

		internal new virtual void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append('[');
			for (int i = 0; i < Count; i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(", ");
				}
				// Each element goes through StringBuilder.Append(object), which uses ToString, and
				// a null element adds nothing. For example, [1, null, x] renders as "[1, , x]".
				stringBuilder.Append(base[i]);
			}
			stringBuilder.Append(']');
			return stringBuilder.ToString();
		}

		public override object Clone()
		{
			// The ArrayList(ICollection) constructor copies the element references, so both lists
			// share the same items.
			return new StringifiableArrayList(this);
		}

		internal static DbParameter GetDbParameter<T0>(T0 parameters, int index, int check, short seed) where T0 : DbParameterCollection
		{
			return parameters[index];
		}

		internal static Assembly GetCurrentAssembly(short check, short seed)
		{
			return Assembly.GetExecutingAssembly();
		}

		internal static void AssignCommand<T0, T1>(T0 args, T1 command, short check, int seed) where T0 : System.Data.Common.RowUpdatingEventArgs where T1 : System.Data.IDbCommand
		{
			args.Command = command;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ParameterSpec
		{
			internal string ColumnName;

			internal bool IsNullable;

			internal string SourceName;

			internal System.Data.ParameterDirection Direction;

			internal byte Precision;

			internal byte Scale;

			internal bool IsValueSet;
		}

		internal object GetItem(int index)
		{
			return this[index];
		}

		internal int GetCount()
		{
			return Count;
		}

		internal int q()
		{
			return Count;
		}

		internal void r(int index, object value)
		{
			Insert(index, value);
		}
	}
}
