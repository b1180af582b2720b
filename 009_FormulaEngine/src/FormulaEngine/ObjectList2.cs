using System;
using System.Collections;
using System.Text;

namespace FormulaEngine
{
	/// <summary> A list with the semantics of a vector.
	/// </summary>
	internal sealed class ObjectList2:System.Collections.ArrayList
	{
		/// <summary>
		/// Thin wrapper over ArrayList that gives its methods vector-style names.
		/// </summary>
		public ObjectList2()
		{}
		
		/// <summary> Constructs a Vector from an existing Collection
		/// 
		/// </summary>
		public ObjectList2(System.Collections.ICollection c):base(c)
		{}
		
		/// <summary> Returns the number of elements of this vector.
		/// 
		/// </summary>
		/// <returns> the number of elements of this vector.
		/// </returns>
		internal int ItemCount()
		{
			return Count;
		}
		
		/// <summary> Sets the size of this vector</summary>
		internal void SetSize(int size)
		{
			// Shrinking drops trailing items; growing pads with null until Count equals size.
			if (size < Count)
			{
				RemoveRange(size, Count - size);
			}
			else
			{
				while (size > Count)
					Add(null);
			}
		}
		
		/// <summary> Inserts the specified object at the specified index of this vector.
		/// 
		/// </summary>
		/// <param name="index">the position to insert at.
		/// </param>
		internal void InsertAt(System.Object item, int index)
		{
			Insert(index, item);
		}
		
		/// <summary> Adds an element to the end of this vector.
		/// 
		/// </summary>
		internal void Append(System.Object item)
		{
			Add(item);
		}
		
		/// <summary> Adds the elements a collection to the end of this vector
		/// 
		/// </summary>
		internal void AppendAll(System.Collections.ICollection items)
		{
			AddRange(items);
		}
		
		/// <summary> Inserts an element at a specific index 
		/// 
		/// </summary>
		internal void PlaceAt(int index, System.Object item)
		{
			// Same as InsertAt with the arguments swapped.
			this.InsertAt(item, index);
		}
		
		/// <summary> Sets an element at a given index
		/// 
		/// </summary>
		internal void SetAt(System.Object item, int index)
		{
			this[index] = item;
		}
		
		/// <summary> Returns the last element of this vector, or throws an exception  
		/// if there are no elements.
		/// 
		/// </summary>
		/// <returns> the last element in this vector.
		/// </returns>
		internal System.Object PeekLast()
		{
			if (Count == 0)
				throw new System.Exception();
			return this[Count - 1];
		}
		
		/// <summary> Returns <tt>true</tt> if this vector contains no elements.
		/// 
		/// </summary>
		/// <returns> <tt>true</tt> if this vector contains no elements.
		/// </returns>
		internal bool IsEmpty()
		{
			return Count == 0;
		}
		
		internal System.Object GetAt(int index)
		{
			return this[index];
		}
		
		internal System.Object ItemAt(int index)
		{
			return this[index];
		}
		
		/// <summary> Removes the first (lowest-indexed) occurrence of the argument from this
		/// vector
		/// 
		/// </summary>
		internal bool RemoveItem(System.Object item)
		{
			int index = IndexOf(item);
			bool found = (index != -1);
			if (found)
			{
				// Looks the index up a second time; the first occurrence is the one removed.
				RemoveAt(IndexOf(item));
			}
			return found;
		}
		
		/// <summary> Remove the object at <tt>index</tt>
		/// 
		/// </summary>
		internal void DropAt(int index)
		{
			RemoveAt(index);
		}
		
		/// <summary> Returns a String that represents the value of this Object.</summary>
		public override System.String ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append('[');
			for (int i = 0; i < Count; i++)
			{
				if (i > 0)
					builder.Append(", ");
				// A null element contributes no text.
				builder.Append(this[i]);
			}
			builder.Append(']');
			return builder.ToString();
		}
		
		/// <summary> Clone this vector
		/// 
		/// </summary>
		/// <returns> A new (equal) copy of this vector.
		/// </returns>
		public override System.Object Clone()
		{
			// Shallow copy: the new list holds the same element references.
			System.Object copy = new ObjectList2(this);
			return copy;
		}
	}
}
