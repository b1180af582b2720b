using System;
using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// ArrayList with an in-place insertion sort that shifts items through the list's own indexer
	/// rather than a temporary buffer.
	/// </summary>
	internal sealed class InsertionSortList : ArrayList
	{
		public InsertionSortList()
		{
		}

		public InsertionSortList(int capacity) : base(capacity)
		{
		}

		public int GetCount()
		{
			return Pop3Connection.CountItems<ArrayList>(this, 339, 'ğ');
		}

		public object GetItem(int index)
		{
			object obj = ListItemGetter.x<ArrayList>(this, index, 'ǻ', 458);
			return obj;
		}

		public void SetItem(int index, object value)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this, index, value, 'ǔ', 'Ʒ');
		}

		/// <summary>
		/// An empty list returns before the comparer is checked, so a null comparer only throws
		/// when there is something to sort.
		/// </summary>
		public void InsertionSort(IComparer comparer)
		{
			if (Pop3Connection.CountItems<ArrayList>(this, 359, 'ī') <= 0)
			{
				return;
			}
			if (comparer == null)
			{
				throw new ArgumentNullException("comparer");
			}
			int count = Pop3Connection.CountItems<ArrayList>(this, 755, 'ʿ');
			int i = 1;
			while (i < count)
			{
				object current = ListItemGetter.x<ArrayList>(this, i, 'ή', 927);
				int j = i - 1;
				// Strictly greater keeps equal items in their original order, so the sort is
				// stable. Example: [3,1,2] becomes [1,3,2] and then [1,2,3].
				while (j >= 0 && comparer.Compare(ListItemGetter.x<ArrayList>(this, j, 'Ǿ', 463), current) > 0)
				{
					OutputStreamBase.InsertAt<ArrayList, object>(this, j + 1, ListItemGetter.x<ArrayList>(this, j, '̢', 787), 'ˏ', 'ʫ');
					j--;
				}
				// The held item goes into the slot left after the larger items were shifted right
				// by one.
				this[j + 1] = current;
				i++;
			}
		}
	}
}
