/*
 * Extends ArrayList with wrapper methods that the rest of the code calls by name, plus a forward
 * cursor. ObjectList3 and TypedList add counting, insert, replace, remove and copy helpers over
 * the inherited storage. TypedList casts items to T when reading them but stores them untyped.
 * ArrayListCursor walks any ArrayList by index and is handed out by ObjectList3.CreateCursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace FormulaEngine
{
	public class ObjectList3 : ArrayList
	{
		public ObjectList3()
		{
		}

		public ObjectList3(ICollection c)
			: base(c)
		{
		}

		public ObjectList3(int capacity)
			: base(capacity)
		{
		}

		 internal int CountItems()
		{
			int i = this.Count;
			return i;
		}

		 internal void SetCount(int i)
		{
			// SetCount(2) on five items removes the last three, SetCount(7) on five items appends
			// two nulls, and an equal count changes nothing.
			bool b = i >= this.Count;

			if(!b)
			{
				this.RemoveRange(i,this.Count-i);
			}
			else
			{
				while(i > this.Count)
				{
					this.Add(null);
				}
			}
		}
		
		 internal virtual void InsertObject(Object o, int i)
		{
			this.Insert(i, o);
		}

		 internal virtual void AppendItem(Object o)
		{
			this.Add(o);
		}

		 internal virtual void AppendRange(ICollection o)
		{
			this.AddRange(o);
		}

		 internal virtual void InsertAtPosition(int i, Object o)
		{
			InsertObject(o, i);
		}
		 
		 internal virtual void ReplaceAt(int i, Object o)
		{
			SetItem(o, i);
		}

		 internal virtual void SetItem(Object o, int i)
		{
			this[i] = o;
		}

		 internal Object PeekLast()
		{
			bool b = this.Count == 0;

			if(b)
			{
				// An empty list raises a plain Exception with no message.
				throw new Exception();
			}

			Object o = this[this.Count - 1];
			return o;
		}

		 internal bool IsEmpty()
		{
			bool b = this.Count == 0;
			return b;
		}

		 internal Object GetObject(int i)
		{
			Object o = this[i];
			return o;
		}

		 internal Object GetItem(int i)
		{
			Object o = this[i];
			return o;
		}

		 internal virtual bool RemoveItem(Object o)
		{
			// Only the first equal element, found through IndexOf and Equals, is removed; the
			// result says whether one was found.
			int i = this.IndexOf(o);

			bool i2 = i != -1;

			if(i2)
			{
				this.RemoveAt(this.IndexOf(o));
			}

			return i2;
		}

		internal virtual void RemoveAtIndex(int i)
		{
			this.RemoveAt(i);
		}

		public ArrayListCursor CreateCursor()
		{
			ArrayListCursor e = new ArrayListCursor(this);
			return e;
		}
		
		///<summary>
		///<c>toString</c> returns a string representation for this object
		///</summary>     
		///<returns> Returns a string representing this list </returns>    	
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append('[');

			for (int i = 0; i < this.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}

				// StringBuilder.Append(object) writes nothing for null, so a null element shows as
				// an empty slot, e.g. "[a, , b]", whereas TypedList writes "null".
				sb.Append(this[i]);
			}

			sb.Append(']');

			String s = sb.ToString();
			return s;
		}


		///<summary>
		///<c>clone</c> Creates a copy of this object
		///</summary>     
		///<returns> Returns a new list with a copy of all the elements </returns>    
		public override Object Clone()
		{
			// The copy is a new list holding the same element references.
			Object o = new ObjectList3(this);
			return o;
		}
	}

	internal class TypedList<T> : ArrayList
	{
		public TypedList()
		{
		}

		public TypedList(ICollection o) : base(o)
		{
		}

		internal int CountItems()
		{
			int i = this.Count;
			return i;
		}


		internal virtual void InsertAt(T o, int i)
		{
			Insert(i, o);
		}
	
		internal virtual void AppendItem(T o)
		{
			this.Add(o);
		}

		internal virtual void AppendRange(ICollection o)
		{
			this.AddRange(o);
		}

		internal virtual void InsertAtPosition(int i, T o)
		{
			InsertAt(o, i);
		}
		 
		internal virtual void ReplaceAt(T o, int i)
		{
			this[i] = o;
		}

		internal T GetItem(int i)
		{
			// The ArrayList base accepts any object, so this cast throws InvalidCastException when
			// the stored element is not a T.
			T o = (T)this[i];
			return o;
		}

		internal virtual bool RemoveItem(T o)
		{
			int i = this.IndexOf(o);

			bool i2 = i != -1;

			if(i2)
			{
				this.RemoveAt(this.IndexOf(o));
			}

			return i2;
		}

		internal virtual void RemoveAtIndex(int i)
		{
			this.RemoveAt(i);
		}

		
		///<summary>
		///<c>toString</c> returns a string representation for this object
		///</summary>     
		///<returns> Returns a string representing this list </returns>    	
		public override string  ToString()
		{
			StringBuilder s = new StringBuilder();
		
			s.Append('[');
		
			for (int i = 0; i < this.Count; i++)
			{
				if (i > 0)
				{
					s.Append(", ");
				}
				
				s.Append(this[i] == null ? "null" : this[i].ToString());
			}
		
			s.Append(']');

			string str = s.ToString();
				
			return str;
		}

		
		///<summary>
		///<c>clone</c> Creates a copy of this object
		///</summary>     
		///<returns> Returns a new list with a copy of all the elements </returns>    
		public override object Clone()
		{
			Object o = new TypedList<T>(this);
			return o;
		}


		/// <summary>
		/// Returns the element at i and removes it, shifting the later elements down by one.
		/// </summary>
		public T PopAt(int i)
		{
			T o = GetItem(i);
			RemoveAtIndex(i);

			return o;
		}
	}

	internal sealed class EndOfSequenceException : Exception
	{
		internal EndOfSequenceException():base("No more elements.")
		{
		}
	}

	public class ArrayListCursor
	{
		/// <summary>
		/// Index of the element the next NextItem call returns; it only moves forward.
		/// </summary>
		private int m_index;
		/// <summary>
		/// The list itself is referenced rather than copied, so changes made to it during iteration
		/// are seen by the cursor.
		/// </summary>
		private ArrayList m_vector;

		internal ArrayListCursor()
		{
			m_index = 0;
			m_vector = null;
		}
		
		internal ArrayListCursor(ArrayList v)
		{
			m_index = 0;
			m_vector = v;
		}

		public virtual Object NextItem()
		{
			// When past the end or when there is no list, NextItem throws EndOfSequenceException
			// instead of returning null.
			bool b = m_vector != null && this.m_index < m_vector.Count;
			
			if (!b)
			{
				throw new EndOfSequenceException();
			}
			
			return m_vector[this.m_index++];
		}
		
		/// <summary>
		/// Returns true while elements remain, and false once they are used up or when there is no
		/// list, so loops are written as while (cursor.IsAtEnd()).
		/// </summary>
		public virtual bool IsAtEnd()
		{
			if (m_vector == null || this.m_index >= m_vector.Count)
			{
				return (false);
			}
			else
			{
				return (true);
			}
		}
	}
}
