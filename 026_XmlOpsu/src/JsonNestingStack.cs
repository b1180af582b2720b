/*
 * Last-in-first-out stack of container kinds kept in an ObjectList; JsonDomBuilder pushes 2 for
 * objects and 3 for arrays and compares each Pop with the closing bracket.
 */
namespace XmlOpsu
{
	#pragma warning disable 1591

	sealed class JsonNestingStack
	{
		ObjectList items = null;

		public JsonNestingStack()
		{
			items = new ObjectList();
		}

		new public void Clear()
		{
			Asn1EnvelopedDecoder.ClearList(items, 740, 759);
		}

		new public void Push(int value)
		{
			SetOfAttributeValues.AddItem(this.items, value, 610, 536);
		}

		new public int Pop()
		{
			int top = Peek();
			items.RemoveItemAt(items.ItemCount() - 1);
			return top;
		}

		new public int Peek()
		{
			return ((int) items.LastItem());
		}

		new public int Depth()
		{
			return items.ItemCount();
		}

		/// <summary>
		/// The key arguments are ignored.
		/// </summary>
		internal static string FormatUInt(ref uint value, string format, int key1, int key2)
		{
			return value.ToString(format);
		}
	}
}
