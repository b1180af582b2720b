using System;
using System.Collections;
using System.Text;
namespace SyleNia 
{
	//Has no synchronization.
	//Also has helper methods for easier to understand code.
	internal class ObjectList : ArrayList
	{
		public ObjectList():base()
		{
		}

		public ObjectList(ICollection col):base(col)
		{
		}

		public ObjectList(int initialSize):base(initialSize)
		{
		}

		internal int GetCount()
		{
			int stringValue = Count;
			return stringValue;
		}

		/// <summary>
		/// Shrinks by dropping the tail, or grows by padding with null until Count equals the
		/// value; equal leaves the list unchanged.
		/// </summary>
		internal void SetCount(int index)
		{
			if (index < Count)
			{
				base.RemoveRange(index, Count - index);
				return;
			}
			while (index > Count)
			{
				base.Add(null);
			}
		}

		internal virtual void InsertAt(object value, int index)
		{
			base.Insert(index, value);
		}

		internal virtual void AddItem(object value)
		{
			base.Add(value);
		}

		internal virtual void AddAll(ICollection range)
		{
			base.AddRange(range);
		}

		internal virtual void InsertItem(int index, object value)
		{
			this.InsertAt(value, index);
		}

		internal virtual void InsertObject(int index, object value)
		{
			this.InsertItemAt(value, index);
		}

		internal virtual void InsertItemAt(object value, int index)
		{
			base.Insert(index, value);
		}

		internal object PeekLast()
		{
			object lastElem;
			// An empty list throws a bare Exception rather than returning null.
			if (Count == 0)
			{
				throw new Exception();
			}
			lastElem = this[Count - 1];
			return lastElem;
		}

		internal bool IsEmpty()
		{
			bool z;
			z = Count == 0;
			return z;
		}

		internal object GetItem(int index)
		{
			return this[index];
		}

		internal object GetValue(int index)
		{
			return this[index];
		}

		internal virtual bool RemoveItem(object obj)
		{
			int index = IndexOf(obj);
			bool found = index != -1;
			if (found)
			{
				// Only the first match is removed.
				RemoveAt(IndexOf(obj));
			}
			return found;
		}

		internal virtual void RemoveAtIndex(int index)
		{
			RemoveAt(index);
		}

		public ListEnumerator CreateEnumerator()
		{
			ListEnumerator myEnumerator = new ListEnumerator(this);
			return myEnumerator;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('[');
			for (int i = 0; i < Count; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.Append(Convert.ToString(this[i]));
			}
			sb.Append(']');
			return sb.ToString();
		}

		public override object Clone()
		{
			// The copy is shallow; both lists share the same element objects.
			return new ObjectList(this);
		}

		static ObjectList()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static Exception ExtractInner<T>(T ex, char ex_8e, char ex_67e) where T : Exception
		{
			return ex.InnerException;
		}
	}

	internal class TypedList<T> : ArrayList
	{
		public TypedList():base()
		{
		}

		public TypedList(ICollection col):base(col)
		{
		}

		public TypedList(int initialSize):base(initialSize)
		{
		}

		internal int GetCount()
		{
			int count = Count;
			return count;
		}

		/// <summary>
		/// Padding adds null, so for a value type T a later GetItem on a padded slot throws when
		/// unboxing.
		/// </summary>
		internal void SetCount(int index)
		{
			if (index < Count)
			{
				RemoveRange(index, Count - index);
				return;
			}
			while (index > Count)
			{
				Add(null);
			}
		}

		internal virtual void InsertAt(T value, int index)
		{
			base.Insert(index, value);
		}

		internal virtual void AddItem(T value)
		{
			Add(value);
		}

		internal virtual void AddAll(ICollection range)
		{
			AddRange(range);
		}

		internal virtual void InsertItem(int index, T value)
		{
			InsertAt(value, index);
		}

		internal virtual void InsertItemAt(T value, int index)
		{
			Insert(index, value);
		}

		/// <summary>
		/// Despite the name, the last element is returned without being removed.
		/// </summary>
		internal T PopLast()
		{
			if (Count == 0)
			{
				throw new Exception();
			}
			return (T)this[Count - 1];
		}

		internal bool IsEmpty()
		{
			bool empty = Count == 0;
			return empty;
		}

		internal T GetItem(int index)
		{
			return (T)this[index];
		}

		internal T PeekAt(int index)
		{
			return (T)this[index];
		}

		internal virtual bool RemoveItem(T value)
		{
			// The search runs twice when found; only the first equal element is removed.
			bool found = IndexOf(value) != -1;
			if (found)
			{
				RemoveAt(IndexOf(value));
			}
			return found;
		}

		internal virtual void RemoveAtIndex(int index)
		{
			RemoveAt(index);
		}

		public ListEnumerator CreateEnumerator()
		{
			ListEnumerator myEnumerator = new ListEnumerator(this);
			return myEnumerator;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('[');
			for (int i = 0; i < Count; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.Append(Convert.ToString(this[i]));
			}
			sb.Append(']');
			return sb.ToString();
		}

		public override object Clone()
		{
			return new TypedList<T>(this);
		}

		/// <summary>
		/// Reads before removing, because the removal shifts later elements down by one.
		/// </summary>
		public T TakeAt(int index)
		{
			T byIndex = PeekAt(index);
			RemoveAtIndex(index);
			return byIndex;
		}

		static TypedList()
		{
			AsnResolverElement.RegisterResolver();
		}
	}

	internal sealed class NoMoreElementsException : Exception
	{
		internal NoMoreElementsException():base("No more elements.")
		{
		}

		static NoMoreElementsException()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void FillRandomBytes<T>(T generator, byte[] buffer, short pGvf, int buffer_9c3) where T : System.Security.Cryptography.RandomNumberGenerator
		{
			generator.GetBytes(buffer);
		}

		internal static nint GetCertificateInfo(nint handle, short _, short _2ODnT) 
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetCertInfo(handle);
		}
	}
}
