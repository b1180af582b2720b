using System;
using System.Collections;

namespace App.Operations
{
	/// <summary>
	/// Variable length array of references.
	/// Equlvalent to java.util.Vector
	/// </summary>
	/// <remarks>
	/// Vector now inherits System.Collections.ArrayList which means this class has 
	/// access to nearly every method that List has. By strategically adding fake methods 
	/// we can ensure consistency of the codebase (which is vital) between platforms.
	/// </remarks>
	public class ObjectList : System.Collections.ArrayList
	{
		/// <summary>
		/// Constructs a new vector containing the elements of the specified collection.
		/// </summary>
		/// <param name="collection">The collection to copy the elements of.</param>
		public ObjectList(System.Collections.ICollection collection) : base(collection){}

		/// <summary>
		/// Constructs an empty vector with the default capacity.
		/// </summary>
		public ObjectList() : base() {}
				
		/// <summary>
		/// Constructs a new empty vector with the specified initial capacity.
		/// </summary>
		/// <param name="capacity">Initial capacity of the vector.</param>
		public ObjectList(int capacity) : base(capacity){}
			
		/// <summary>
		/// Returns the number of elements contained in this vector.
		/// </summary>
		/// <returns>int: The number of elements in this vector.</returns>
		internal int ItemCount()
		{
			int count = Count;
			return count;
		}	
		
		/// <summary>
		/// Sets the size of this vector.
		/// </summary>
		/// <param name="size">The new size of this vector.</param>
		internal void TrimTo(int size)
		{
			if (size < Count)
				RemoveRange(size, Count - size);
			else
			{
				while (size > Count)
					Add(null);
			}
		}

		/// <summary>
		/// Inserts the specified element at the specified position in this vector.
		/// </summary>
		/// <param name="item">The object to add.</param>
		/// <param name="index">The index at which the object is to be inserted.</param>
		internal virtual void InsertAt(object item, int index)
		{
			Insert(index, item);
		}

		/// <summary>
		/// Appends the specified element to the end of this vector.
		/// </summary>
		/// <param name="item">The object to add.</param>
		internal virtual void AppendItem(object item)
		{
			Add(item);
		}

		/// <summary>
		/// Appends all of the objects in the specified Collection to the end of this ArrayList, 
		/// in the order that they are returned by the specified collection's Iterator.
		/// </summary>
		/// <param name="collection">The collection to append objects from.</param>
		internal virtual void AppendAll(System.Collections.ICollection collection)
		{
			AddRange(collection);
		}

		/// <summary>
		/// Inserts the specified element at the specified position in this vector.
		/// </summary>
		/// <param name="index">The index at which the object is to be inserted.</param>
		/// <param name="item">The object to add.</param>
		internal virtual void InsertAtIndex(int index, object item)
		{
			this.InsertAt(item, index);
		}
		
		/// <summary>
		/// Sets the component at the specified index of this vector to be the specified object. 
		/// </summary>
		/// <param name="index">The index of the object to update.</param>
		/// <param name="item">The object to add.</param>
		internal virtual void ReplaceAt(int index, object item)
		{
			this.SetAt(item, index);
		}
		
		/// <summary>
		/// Sets the component at the specified index of this vector to be the specified object. 
		/// </summary>
		/// <param name="item">The object to add.</param>
		/// <param name="index">The index of the object to update.</param>
		internal virtual void SetAt(object item, int index)
		{
			this[index] = item;
		}
		
		/// <summary>
		/// Returns the last component of the vector (highest index).
		/// </summary>
		/// <returns>The last component of the vector i.e. the component at index size.</returns>
		/// <throws>Exception</throws>
		internal object Last()
		{
			object last;
			if (Count == 0)
			{
				throw new System.Exception();
			}					
			last = this[Count - 1];
			return last;
		}

		/// <summary>
		/// Tests if vector has no components.
		/// </summary>
		/// <returns>True if vector has no components.</returns>
		internal bool IsEmpty()
		{
			bool empty = Count == 0;
			return empty;
		}
		
		/// <summary>
		/// Returns the component at the specified index.
		/// </summary>
		/// <param name="index">An index into this vector.</param>
		/// <returns> object: object at specified index.</returns>
		internal object GetAt(int index)
		{
			object item = this[index];
			return item;
		}

		/// <summary>
		/// Returns the component at the specified index.
		/// </summary>
		/// <param name="index">An index to into this vector.</param>
		/// <returns>object: object at specified index.</returns>
		internal object ItemAt(int index)
		{
			object item = this[index];
			return item;
		}
		
		/// <summary>
		/// Removes the first (lowest-indexed) occurrence of the argument from this vector.
		/// </summary>
		/// <param name="item">The component to be removed.</param>
		/// <returns>bool: True if the argument was a component of this vector; False otherwise </returns>
		internal new virtual bool Remove(object item)
		{
			int index = IndexOf(item);
			bool found = index != -1;			
			if (found)
				RemoveAt(IndexOf(item));

			return found;
		}

		/// <summary>
		/// Deletes the component at the specified index. 
		/// </summary>
		/// <param name="index">An index into this vector.</param>
		internal virtual void RemoveAtIndex(int index)
		{
			RemoveAt(index);
		}

		/// <summary>
		/// Returns an enumeration of the components of this vector. 
		/// </summary>
		/// <returns>Enumeration: An enumeration of the components of this vector.</returns>
		public ObjectEnumerator CreateReader()
		{
			ObjectEnumerator reader = new ObjectEnumerator(this);
			return reader;
		}

		/// <summary>
		/// Returns a String representation of this vector, containing the String representation of each element. 
		/// </summary>
		/// <returns>String: A representation of this vector in form ["x", "y", ...]</returns>
		public override string ToString()
		{	
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append('[');
			for( int index = 0; index < Count; index++)
			{			
				if (index > 0)
					builder.Append(", ");
				
				builder.Append(this[index]);			
			}
			builder.Append(']');
			string text = builder.ToString();
			return text;
		}

		/// <summary>
		/// Returns a clone of this Vector. Only shallow copy.
		/// </summary>
		/// <returns>The clone object.</returns>
		public override object Clone()
		{
			object clone = new ObjectList(this);
			return clone;
		}
	}

	/// <summary>
	/// A substitute for the Java variable length list.
	/// Provides variable lenght arrays and dynamic growth.
	/// </summary>
	internal class TypedList<T> : System.Collections.ArrayList
	{
		public TypedList(){}
				
		public TypedList(System.Collections.ICollection collection) : base(collection){}
			
		/// <summary>
		/// Returns the number of components in this list. 
		/// </summary>
		/// <returns>the number of components in this list.</returns>
		internal int ItemCount()
		{
			int count = Count;
			return count;
		}
		
		/// <summary>
		/// Inserts the specified element at the specified position in this list.
		/// </summary>
		/// <param name="item">the component to insert.</param>
		/// <param name="index">where to insert the new component.</param>
		internal virtual void InsertAt(T item, int index)
		{
			Insert(index, item);
		}
		
		/// <summary>
		/// Adds the specified component to the end of this list,
		/// </summary>
		/// <param name="item">the component to be added.</param>
		internal virtual void Append(T item)
		{
			Add(item);
		}
		
		/// <summary>
		/// Adds all of the elements in the specified ICollection implementation to the end 
		/// of this list.
		/// </summary>
		/// <param name="collection">An ICollection implementation to insert into this list.</param>
		internal virtual void AppendAll(System.Collections.ICollection collection)
		{
			AddRange(collection);
		}
				
		/// <summary>
		/// Adds an element at the specified index in this list.
		/// </summary>
		/// <param name="index">The index to insert into.</param>
		/// <param name="item">The element that is to be added.</param>
		internal virtual void InsertAtIndex(int index, T item)
		{
			this.InsertAt(item, index);
		}
		
		/// <summary>
		/// Changes the element at the specified index with the new element.
		/// </summary>
		/// <param name="item">The component to substitute for the original.</param>
		/// <param name="index">The position of the new component.</param>
		internal virtual void SetAt(T item, int index)
		{
			this[index] = item;
		}
		
		/// <summary>
		/// Returns the element at the specified index.
		/// </summary>
		/// <param name="index">The index of the element to return.</param>
		/// <returns> The element at the specified <code>index</code>.</returns>
		internal T GetAt(int index)
		{
			T item = (T)this[index];
			return item;
		}
		
		/// <summary>
		/// Removes the first occurrence of the specified element in this list.
		/// </summary>
		/// <param name="item">The element to be removed.</param>
		/// <returns>true if element was in the vector.</returns>
		internal virtual bool Remove(T item)
		{
			int index = IndexOf(item);
			bool found = index != -1;
			if (found)
				RemoveAt(IndexOf(item));

			return found;
		}

		/// <summary>
		/// Removes the element at the specified position in this list. 
		/// Shifts any subsequent elements to the left (subtracts one from their indices).
		/// </summary>
		/// <param name="index">The index of the entry to be removed.</param>
		internal virtual void RemoveAtIndex(int index)
		{
			RemoveAt(index);
		}

		/// <summary>
		/// Returns a string representation of this VariableList.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{			
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append('[');
			for( int index = 0; index < Count; index++)
			{			
				if (index > 0)
					builder.Append(", ");
				
				builder.Append(this[index]);			
			}
			builder.Append(']');
			string text = builder.ToString();
			return text;
		}

		/// <summary>
		/// Returns a clone of this VariableList. Only shallow copy.
		/// </summary>
		/// <returns>The clone object.</returns>
		public override object Clone()
		{
			object clone = new TypedList<T>(this);
			return clone;
		}

		/// <summary>
		/// Grabs and removes the element at the specified index.
		/// </summary>
		/// <param name="index">Index to grab in the vector and remove.</param>
		/// <returns>The object grabbed from the specified index.</returns>
		public T TakeAt(int index)
		{
			T item;
			item = this.GetAt(index);
			this.RemoveAtIndex(index);
			T result = item;
			return result;
		}
	}
}
