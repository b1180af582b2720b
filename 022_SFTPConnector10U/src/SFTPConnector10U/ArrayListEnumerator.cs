using System;

namespace SFTPConnector10U
{
	/// <summary>
	/// Used for iteration through a collection.
	/// </summary>
	internal class ArrayListEnumerator
	{
		protected int position;

		protected System.Collections.ArrayList items;

		internal ArrayListEnumerator()
		{
			position = 0;
			items = null;
		}

		/// <summary>
		/// returns true if the enumerator has another element to return (it is still enumerating).
		/// If so, you should call the "NextElement" method to return the next object.
		/// </summary>
		public virtual bool HasMoreElements()
		{
			// Enumeration needs a non-null list and a position short of its count.
			return this.items != null && this.position < this.items.Count;
		}

		/// <summary>
		/// returns the next element to be enumerated.
		/// In this method, you return the element and point to the next element in the collection.
		/// </summary>
		public virtual object NextElement()
		{
			// The bound check uses '>', so when position equals Count the indexer throws rather
			// than EndOfElementsException.
			if (this.items == null || this.position > this.items.Count)
			{
				throw new EndOfElementsException();
			}
			return this.items[this.position++];
		}

        /// <summary>
        /// These fields live on the base class but only StringTokenizer sets them.
        /// </summary>
        internal string delimiters;
        internal bool returnDelimiters;
        internal bool hasLookahead;
    }
}
