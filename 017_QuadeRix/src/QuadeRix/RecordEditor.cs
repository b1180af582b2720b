/*
 * Holds one record's key, value, tag and label text, together with an item list, a
 * SelectionOption, a position, a locked flag and a count. The list, the SelectionOption and the
 * position live in a ListNode.NodeState. The constructor creates every buffer, the list and the
 * option before Reset clears them and sets the position, count and flag to zero and false.
 */
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.src;
namespace QuadeRix
{
	internal sealed class RecordEditor : EdiNodeBase
	{
		public const int KindAlpha = 0;

		public const int KindBeta = 1;

		public const int KindGamma = 2;

		public const int KindDelta = 3;

		public const int LevelZero = 0;

		public const int LevelOne = 1;

		public const int LevelTwo = 2;

		public const int LevelThree = 3;

		public const int LevelFour = 4;

		private TextBuffer2 keyText;

		private TextBuffer2 valueText;

		private TextBuffer2 tagText;

		private TextBuffer2 labelText;

		private bool locked;

		private int count;

		/// <summary>
		/// Holds the item list, the SelectionOption and the position behind GetItems,
		/// GetOsMajorVersion and GetIndex.
		/// </summary>
		private ListNode.NodeState nodeState;

		public RecordEditor()
		{
			keyText = new TextBuffer2();
			valueText = new TextBuffer2();
			nodeState.Data = new ElementList();
			tagText = new TextBuffer2();
			labelText = new TextBuffer2();
			nodeState.Source = new SelectionOption();
			Reset();
		}

		private void Reset()
		{
			keyText.Reset();
			valueText.Reset();
			ListClearer.ClearList(nodeState.Data, 'à', '³');
			tagText.Reset();
			labelText.Reset();
			nodeState.Source.Reset();
			nodeState.Position = 0;
			locked = false;
			count = 0;
		}

		public string GetKey()
		{
			string result = keyText.GetText();
			return result;
		}

		public void SetKey(string value)
		{
			keyText.Set(value);
		}

		public string GetValue()
		{
			string result = valueText.GetText();
			return result;
		}

		public void SetValue(string value)
		{
			valueText.Set(value);
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public ElementList GetItems()
		{
			ElementList result = nodeState.Data;
			return result;
		}

		public string GetTag()
		{
			string result = tagText.GetText();
			return result;
		}

		public void SetTag(string value)
		{
			tagText.Set(value);
		}

		public string GetLabel()
		{
			string result = labelText.GetText();
			return result;
		}

		public void SetLabel(string value)
		{
			labelText.Set(value);
		}

		/// <summary>
		/// Returns the SelectionOption held in nodeState.
		/// </summary>
		public SelectionOption GetOsMajorVersion()
		{
			SelectionOption result = nodeState.Source;
			return result;
		}

		/// <summary>
		/// Replaces the SelectionOption object itself, so the one the constructor made is no longer
		/// referenced from here.
		/// </summary>
		public void SetResource(SelectionOption value)
		{
			nodeState.Source = value;
		}

		public int GetIndex()
		{
			int result = nodeState.Position;
			return result;
		}

		public void SetIndex(int value)
		{
			nodeState.Position = value;
		}

		/// <summary>
		/// Returns the locked flag stored by SetLocked.
		/// </summary>
		public bool GetLookupText()
		{
			bool result = locked;
			return result;
		}

		public void SetLocked(bool value)
		{
			locked = value;
		}

		public int GetCount()
		{
			int result = count;
			return result;
		}

		public void SetCount(int value)
		{
			count = value;
		}
	}
}
