/*
 * ArrayList subclass that adds named list operations, each routed through small static helpers,
 * plus a bracketed ToString and a Clone that returns a new list of the same elements.
 */
namespace SmtpOpsu
{
	using System;
	using System.Collections;
	using System.Text;

	internal sealed class ExtendedArrayList : ArrayList
	{
		public ExtendedArrayList()
		{
		}

		public ExtendedArrayList(ICollection items) : base(items)
		{
		}

		public ExtendedArrayList(int capacity) : base(capacity)
		{
		}

		internal int GetSize()
		{
			int size = Rc4Unsupported.CountItems<ArrayList>(
				this, 828, 841);
			return size;
		}

		// Shrinks the list to the given size, or pads it with nulls.
		internal void Truncate(int size)
		{
			// E.g. with 5 items, Truncate(3) removes the 2 items from index 3 on and Truncate(7)
			// appends 2 nulls; an equal size changes nothing.
			if (size < Rc4Unsupported.CountItems<ArrayList>(this, 805, 848))
			{
				StreamWrapper2.RemoveSpan<ArrayList>(this, size,
					Rc4Unsupported.CountItems<ArrayList>(this,
					619, 542) - size, 738, 738);
			}
			else
			{
				while (size > Count)
				{
					ListHelper.AddItem<ArrayList, object>(this,
						null, '̩', '́');
				}
			}
		}

		internal void InsertAt(object item, int index)
		{
			BagEntry.InsertItem<object, ArrayList>(this, index, item, 44, 41);
		}

		internal void AddItem(object item)
		{
			ListHelper.AddItem<ArrayList, object>(this, item, '̇', 'ͯ');
		}

		internal void AppendAll(ICollection items)
		{
			BlowfishDecryptor.AddAllItems<ArrayList, ICollection>(this, items, '¨', 178);
		}

		internal void InsertItem(int index, object item)
		{
			// Same as InsertAt with the arguments in the other order.
			InsertAt(item, index);
		}

		internal void PlaceAt(object item, int index)
		{
			EcKeyBase.SetListItem<object, ArrayList>(this, index, item, 'D', 'n');
		}

		internal object GetLast()
		{
			// An empty list raises a plain Exception rather than returning null.
			if (Rc4Unsupported.CountItems<ArrayList>(this, 812, 857) == 0)
			{
				throw new Exception();
			}
			object last = this[Rc4Unsupported.CountItems<ArrayList>(this, 84, 33) - 1];
			return last;
		}

		internal bool IsEmpty()
		{
			bool empty = Rc4Unsupported.CountItems<ArrayList>(
				this, 830, 843) == 0;
			return empty;
		}

		internal object GetAt(int index)
		{
			object item = BlowfishEncryptor.GetArrayListItem<ArrayList>(this, index, 939, 1019);
			return item;
		}

		internal object ItemAt(int index)
		{
			// Same lookup as GetAt.
			object item = BlowfishEncryptor.GetArrayListItem<ArrayList>(this, index, 795, 843);
			return item;
		}

		// Removes the item if present and tells whether it was found.
		internal bool ContainsItem(object item)
		{
			// The index is looked up twice; only the first match is removed, and -1 means the item
			// is absent, so nothing changes.
			int index = SocketNativeHelper.IndexOfItem<ArrayList, object>(this, item, 1004, 902);
			bool found = index != -1;
			if (found)
			{
				MessageData.RemoveItemAt<ArrayList>(this,
					SocketNativeHelper.IndexOfItem<ArrayList, object>(this, item, 160, 202),
					724, 'ʝ');
			}

			return found;
		}

		internal void RemoveAtIndex(int index)
		{
			MessageData.RemoveItemAt<ArrayList>(this, index, 236, '¥');
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			// Produces "[a, b]" with each item formatted by FormatValue, and "[]" for an empty
			// list.
			CbcDecryptor.AppendChar<StringBuilder>(builder, '[', 510, 'ǉ');
			for (int i = 0; i < Count; i++)
			{
				if (i > 0)
				{
					RandomKeyDecryptor.AppendText<string, StringBuilder>(builder, ", ", 993, 950);
				}
				RandomKeyDecryptor.AppendText<string, StringBuilder>(builder,
					BagEntry.FormatValue<object>(
					BlowfishEncryptor.GetArrayListItem<ArrayList>(this, i, 109, 61), 613, 608), 508, 427);
			}
			builder.Append(']');
			return builder.ToString();
		}

		public override object Clone()
		{
			// The ArrayList(ICollection) constructor copies the element references into a new
			// list, so later adds or removes don't touch this one, while the items themselves are
			// shared.
			object copy = new ExtendedArrayList((ICollection)this);
			return copy;
		}
	}
}
