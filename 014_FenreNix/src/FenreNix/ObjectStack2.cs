/*
 * Two stacks keep objects in an ArrayList and track their depth in a separate counter, which Push,
 * Pop and Clear update after handing the list to helper methods. The top is addressed as position
 * count-1, so the counter must stay in step with the list for Pop and Peek to reach the right
 * item. The file also holds small static helpers that do their work only when their two trailing
 * arguments XOR to a set value; otherwise they return a default.
 */
using System;
using System.Collections;
namespace FenreNix
{
	internal sealed class ObjectStack2
	{
		private ArrayList items;
		/// <summary>
		/// Depth of the stack, held in the Value of a box object rather than in a plain int; only
		/// Push, Pop, Clear and the constructor change it.
		/// </summary>
		private SequenceOptionalCodec.VersionBox count;
		public void Push(object item)
		{
			CollectionHelper.K<ArrayList, object>(items, item, 386, 497);
			ObjectStack2 stack = this;
			int newCount = stack.count.Value + 1;
			stack.count.Value = newCount;
		}
		public object Pop()
		{
			// The top position count-1 is read before that same position is passed on and the
			// count is lowered; on an empty stack this position is -1.
			object item = Ob.K<ArrayList>(items, count.Value - 1, 725, 707);
			YY.l<ArrayList>(items, count.Value - 1, 591, 550);
			ObjectStack2 stack = this;
			object result;
			int newCount = stack.count.Value - 1;
			stack.count.Value = newCount;
			result = item;
			return result;
		}
		public int Count()
		{
			int value = count.Value;
			return value;
		}
		public object Peek()
		{
			object item = Ob.K<ArrayList>(items, count.Value - 1, 150, 128);
			return item;
		}
		public object GetAt(int index)
		{
			object item = Ob.K<ArrayList>(items, index, 968, 990);
			return item;
		}
		/// <summary>
		/// Leaves count unchanged, so the depth stays what Push and Pop made it.
		/// </summary>
		public void SetValueAt(object item, int index)
		{
			Pkcs12AttributeSet.InsertAt<ArrayList, object>(items, index, item, 474, 'Ǚ');
		}
		public object GetValueAt(int index)
		{
			object item = Ob.K<ArrayList>(items, index, 977, 967);
			return item;
		}
		public void SetAt(int index, object item)
		{
			Pkcs12AttributeSet.InsertAt<ArrayList, object>(items, index, item, 508, 'ǿ');
		}
		public void Clear()
		{
			CommandDispatcher.ClearCollection<ArrayList>(items, '´', 'Ü');
			count.Value = 0;
		}
		public ObjectStack2()
		{
			count = new SequenceOptionalCodec.VersionBox();
			items = new ArrayList();
			int initial = 0;
			count.Value = initial;
		}
		/// <summary>
		/// Returns the current UTC time only when key XOR seed equals 76; any other pair yields
		/// default(DateTime).
		/// </summary>
		internal static DateTime NowOrDefault(short seed, int key)
		{
			DateTime result = default(DateTime);
			if ((key ^ seed) - 76 == 0)
			{
				result = DateTime.UtcNow;
			}
			return result;
		}
		/// <summary>
		/// Without the matching pair, the method returns charCount unchanged and writes nothing to
		/// bytes.
		/// </summary>
		internal static int EncodeBytes<TEncoding>(TEncoding encoding, char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex, int seed, char key) where TEncoding : System.Text.Encoding
		{
			int result = charCount;
			if ((seed ^ key) - 66 == 0)
			{
				result = encoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
			}
			return result;
		}
	}

	internal class TypedStack<T>
	{
		public void Push(T item)
		{
			CollectionHelper.K<ArrayList, object>(items, item, 450, 433);
			count++;
		}
		public T Pop()
		{
			T item = (T)Ob.K<ArrayList>(items, count - 1, 222, 200);
			YY.l<ArrayList>(items, count - 1, 476, 437);
			count--;
			T result = item;
			return result;
		}
		public int Count()
		{
			int value = count;
			return value;
		}
		public T Peek()
		{
			T item = (T)Ob.K<ArrayList>(items, count - 1, 410, 396);
			return item;
		}
		public T GetAt(int index)
		{
			T item = (T)Ob.K<ArrayList>(items, index, 576, 598);
			return item;
		}
		public void InsertAt(T item, int index)
		{
			Pkcs12AttributeSet.InsertAt<ArrayList, object>(items, index, item, 880, 'ͳ');
		}
		public void SetAt(int index, T item)
		{
			Pkcs12AttributeSet.InsertAt<ArrayList, object>(items, index, item, 8, '\u000b');
		}
		public void Clear()
		{
			CommandDispatcher.ClearCollection<ArrayList>(items, 'ş', 'ķ');
			count = 0;
		}
		public bool IsEmpty()
		{
			// Emptiness is taken from the items list through a helper, not from the count field.
			bool empty = NativeHelpers.CountList<ArrayList>(items, 802, '̜') == 0;
			return empty;
		}
		private ArrayList items = new ArrayList();
		private int count = 0;
	}
}
