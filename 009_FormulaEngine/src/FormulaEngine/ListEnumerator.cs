using System;
namespace FormulaEngine
{
	
	/// <summary> An Enumeration of data.
	/// 
	/// </summary> 
	internal class ListEnumerator
	{
		private int position;
		private System.Collections.ArrayList items;
		
		/// <summary> Constructor for creating an empty Enumeration.  This is appropriate
		/// for when you have an empty list of values to enumerate.
		/// </summary>
		internal ListEnumerator()
		{
			this.position = 0;
			// With a null list, HasNext is always false and Next always throws.
			items = null;
		}
		
		
		/// <summary> Return the next element.
		/// 
		/// </summary>
		/// <returns> The next element in the Enumeration.
		/// 
		/// </returns>
		/// <exception cref="NoMoreElementsException"> when there are no more Objects to
		/// return.
		/// </exception>
		public virtual System.Object Next()
		{
			// Only a null list throws NoMoreElementsException here; a position equal to Count
			// passes this check and the indexer then throws instead.
			if (!(items != null && position <= items.Count))
			{
				throw new NoMoreElementsException();
			}
			return items[position++];
		}
		
		
		/// <summary> Check to see if this Enumeration has more data.
		/// 
		/// </summary>
		/// <returns> True if more data remains in the Enumeration.  False otherwise.
		/// 
		/// </returns>
		public virtual bool HasNext()
		{
			if ((items != null) && (position < items.Count))
			{
				return true;
			}
			else { return false; };
		}
	}
}
