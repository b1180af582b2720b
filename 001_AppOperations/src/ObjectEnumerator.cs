using System;
using System.Collections;

namespace App.Operations
{
	/// <summary>
	/// Class that defines forward-traversing element iterator.
	/// </summary>
	public class ObjectEnumerator
	{
		/// <summary>
		/// Keeps track of the next element to return.
		/// </summary>
		private int position;
		
		/// <summary>
		/// The collection that the Iterator is iterating over.
		/// </summary>
		private System.Collections.ArrayList list;
		
		/// <summary>
		/// Constructs an empty Iterator, with nothing to iterate across.
		/// </summary>
		internal ObjectEnumerator()
		{
			position = 0;
			list = null;
		}
		
		/// <summary>
		/// Creates an enumeration over the supplied list.
		/// </summary>
		/// <param name="list">The data structure to wrap.</param>
		internal ObjectEnumerator(System.Collections.ArrayList list)
		{
			this.position = 0;
			this.list = list;
		}

		/// <summary>
		/// Returns the next element in the collection. 
		/// </summary>
		/// <returns>A a reference to the next element in this Iterator.</returns>
		/// <exception cref="EndOfElementsException">If no more elements are left.</exception>
		public virtual object Next()
		{
			object item;
			if  (!(list != null && this.position <= list.Count-1))
			{
				throw new EndOfElementsException();
			}
			item = list[this.position++];
			return item;
		}


		/// <summary>
		/// Returns true if the enumeration contains 
		/// more elements; false if its empty.
		/// </summary>
		/// <returns>True if more elements remain,
		/// false otherwise.</returns>
		public virtual bool HasNext()
		{
			bool hasNext;
			if (list != null && position < list.Count)
			{
				hasNext = true;
			}
			else
			{
				hasNext = false;
			}
			return hasNext;
		}
	}
}
