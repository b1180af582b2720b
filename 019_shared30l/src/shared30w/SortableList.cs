using System;
using System.Collections;

namespace shared30w
{
	///////////////////////////////////////////////////////////////////////////////////
	internal sealed class SortableList : ArrayList
	{
		/// This constructor creates an empty list.
		public SortableList() : base() {}

		/// This constructor creates an empty list with the given
		/// capacity.
		public SortableList(int capacity) : base(capacity) {}
		
		#region Collection - Wrapper methods
		/// This method returns the count of the elements in the list.
		public int CountItems() { return base.Count; }

		/// This method returns the element at the given index in this list.
		public object ItemAt(int index)
		{
			return this[index];
		}

		/// This method sets the element at the given index in this list.
		public void SetItem(int index, object item)
		{
			this[index] = item;
		}

        public void InsertionSort(IComparer comparer)
        {
            if (base.Count <= 0)
            {
                return;
            }

            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            // insertion sort
            int n = base.Count;

            for (int i = 1; i < n; i++)
            {
                object key = base[i];
                int j = i - 1;

                while (j >= 0 && comparer.Compare(base[j], key) > 0)
                {
                    base[j + 1] = base[j];
                    j--;
                }

                base[j + 1] = key;
            }
        }
		#endregion //Collection - Wrapper methods

	}
}
