/*
 * Represents one schema node, either a segment or a group, with a key, a name, a description,
 * minimum and maximum occurrence, level, repeat count, ordinal, summary, note and an ordered list
 * of child nodes. MessageParser fills nodes from attributes and links them into a tree. The
 * display helpers choose readable text by falling back through whichever fields are set.
 */
using static MelmeTro.FeedOps.Diff;

namespace QuadeRix
{
	internal sealed class MessageNode : EdiNodeBase
	{
		public const int NoIndex = -1;

		private int repeatCount;

		private TextBuffer2 summary;

		private TextBuffer2 note;

		/// <summary>
		/// Stores the key in First, the name in Second, the description in Third, and the minimum
		/// and maximum occurrence in Start and End.
		/// </summary>
		private ItemGroup.RangeBounds bounds;

		public MessageNode()
		{
			bounds = new ItemGroup.RangeBounds();
			bounds.First = new TextBuffer2();
			bounds.Second = new TextBuffer2();
			bounds.Third = new TextBuffer2();
			summary = new TextBuffer2();
			note = new TextBuffer2();
			// A fresh node defaults to occurring exactly once (minimum 1, maximum 1), with ordinal
			// 1 and repeat count 1.
			bounds.Start = 1;
			bounds.End = 1;
			Level = 0;
			repeatCount = 1;
			Ordinal = 1;
		}

		public void Reset()
		{
			bounds.Start = 1;
			bounds.End = 1;
			Level = 0;
			repeatCount = 1;
			Ordinal = 1;
			// Puts back the same defaults as the constructor and empties the child list in place
			// instead of replacing it.
			ListClearer.ClearList<System.Collections.ArrayList>(Children, 'Ɍ', 'ȟ');
			bounds.First.Reset();
			bounds.Second.Reset();
			bounds.Third.Reset();
			summary.Reset();
			note.Reset();
		}

		public string GetKey()
		{
			return bounds.First.GetText();
		}

		public void SetKey(string value)
		{
			bounds.First.Set(value);
		}

		public string GetName()
		{
			return bounds.Second.GetText();
		}

		public void SetName(string value)
		{
			bounds.Second.Set(value);
		}

		public string GetDescription()
		{
			return bounds.Third.GetText();
		}

		public void SetDescription(string value)
		{
			bounds.Third.Set(value);
		}

		public int GetMinOccurs()
		{
			return bounds.Start;
		}

		public void SetMinOccurs(int value)
		{
			bounds.Start = value;
		}

		public int GetMaxOccurs()
		{
			return bounds.End;
		}

		public void SetMaxOccurs(int value)
		{
			// MessageParser stores -1 here for maxOccurs="unbounded", so callers must not treat
			// the maximum as a plain count.
			bounds.End = value;
		}

		public int GetLevel()
		{
			return Level;
		}

		public void SetLevel(int value)
		{
			Level = value;
		}

		public int GetRepeatCount()
		{
			return repeatCount;
		}

		public void SetRepeatCount(int value)
		{
			repeatCount = value;
		}

		public string GetSummary()
		{
			return summary.GetText();
		}

		public void SetSummary(string value)
		{
			summary.Set(value);
		}

		public int GetOrdinal()
		{
			return Ordinal;
		}

		public void SetOrdinal(int value)
		{
			Ordinal = value;
		}

		public ElementList GetChildren()
		{
			return Children;
		}

		public MessageNode GetChildAt(int index)
		{
			// Returns null when the node has no children or when the index is at or past the child
			// count.
			if (Children != null && index < Children.GetCount())
			{
				return (MessageNode)Children.GetItem(index);
			}
			return null;
		}

		public int GetChildCount()
		{
			return Children == null ? 0 : Children.GetCount();
		}

		public string GetNote()
		{
			return note.GetText();
		}

		public void SetNote(string value)
		{
			note.Set(value);
		}

		public void AddChild(MessageNode child)
		{
			// The child list is created only when the first child is added, so leaf nodes keep
			// Children null.
			if (Children == null)
			{
				Children = new ElementList();
			}
			SessionHandler.CollectState<System.Collections.ArrayList, object>(Children, child, 331, 302);
		}

		public bool HasChildNodes()
		{
			return Children != null && Children.GetCount() > 0;
		}

		/// <summary>
		/// Follows the first child down to the bottom: for a group whose first child is a segment
		/// with key "NM1", the result is "NM1". A leaf uses its key, or its name when the key is
		/// empty.
		/// </summary>
		public string GetDisplayKey()
		{
			if (HasChildNodes())
			{
				return ((MessageNode)Children.GetItem(0)).GetDisplayKey();
			}
			if (bounds.First.GetLength() > 0)
			{
				return GetKey();
			}
			return GetName();
		}

		/// <summary>
		/// Fallback order is description, then name, then key; only a non-empty buffer is chosen,
		/// and the key is returned even if it is empty.
		/// </summary>
		public string GetDisplayName()
		{
			if (bounds.Third.GetLength() > 0)
			{
				return GetDescription();
			}
			if (bounds.Second.GetLength() > 0)
			{
				return GetName();
			}
			return GetKey();
		}
	}
}
