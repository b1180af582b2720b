/*
 * Small factory and holder types for the EDI model. NodeFactory makes property entries with empty
 * middle fields and parentless XmlNode elements. TextAccumulator keeps two text buffers, a group
 * list, a position, a level and a separator, and GetFrameworkLabel puts all of these back to their
 * constructor values. ElementInfo pairs name and tag text with a count and owner kept in a
 * RuntimeStore, and it resolves other ElementInfo entries through a table supplied by SetTable.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class NodeFactory
	{
		public static PropertyEntry CreateField(string name, string value)
		{
			PropertyEntry entry = new PropertyEntry(name, "", "", value);
			return entry;
		}

		public static PropertyEntry CreateIntField(string name, int value)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.v(value);
			// The integer reaches the entry as the buffer's text after v, not as a number.
			PropertyEntry entry = new PropertyEntry(name, "", "", buffer.GetText());
			return entry;
		}

		public static XmlNode CreateNode(string name, ElementList attributeList, string text)
		{
			// The node has no parent, its name is passed in two positions, and the list after the
			// attributes starts empty.
			XmlNode node = new XmlNode((XmlNode)null, "", name, "", name, attributeList, new ElementList(), 0, 0);
			node.text.lJ(text);
			return node;
		}
		/// <summary>
		/// Both key arguments are ignored; the result is always the system temp path.
		/// </summary>
		internal static string ResolveTempFolder(char key1, char key2) { return System.IO.Path.GetTempPath(); }
	}

	internal sealed class TextAccumulator : EdiNodeBase
	{
		private BusMessageBase.ConnectionHolder holder;

		public TextAccumulator()
		{
			holder = new BusMessageBase.ConnectionHolder();
			holder.d = new TextBuffer2();
			this.Data = new TextBuffer2();
			Groups = new ElementList();
			// Position and level start at 1 and the separator at '\0'; GetFrameworkLabel restores
			// exactly these values.
			Index = 1;
			Repeat = 1;
			Delimiter = '\0';
		}

		public void GetFrameworkLabel()
		{
			Index = 1;
			Repeat = 1;
			Delimiter = '\0';
			holder.d.Reset();
			this.Data.Reset();
			ListClearer.ClearList<ArrayList>(Groups, '˶', 'ʥ');
		}

		public string GetText()
		{
			return holder.d.GetText();
		}

		public void SetText(string text)
		{
			holder.d.Set(text);
		}

		public char GetSeparator()
		{
			return Delimiter;
		}

		public void SetSeparator(char separator)
		{
			Delimiter = separator;
		}

		public int GetPosition()
		{
			return Index;
		}

		public void SetPosition(int position)
		{
			Index = position;
		}

		public int GetLevel()
		{
			return Repeat;
		}

		public void SetLevel(int level)
		{
			Repeat = level;
		}

		public string GetBuffer()
		{
			return this.Data.GetText();
		}

		/// <summary>
		/// The text goes to Data.Set, the same call SetText makes on the holder's buffer, and
		/// GetBuffer reads it back.
		/// </summary>
		public void AppendText(string text)
		{
			this.Data.Set(text);
		}

		public bool HasItems()
		{
			return Groups.GetCount() > 0;
		}

		public ElementList GetItems()
		{
			return Groups;
		}

		/// <summary>
		/// Groups takes its content from the other accumulator through CollectState, and then this
		/// instance's Data buffer is reset while its holder text is kept.
		/// </summary>
		public void CopyFrom(TextAccumulator other)
		{
			SessionHandler.CollectState<ArrayList, object>(Groups, other, 790, 883);
			this.Data.Reset();
		}
	}

	internal sealed class ElementInfo : EdiNodeBase
	{
		private TextBuffer2 name;
		private Hashtable table;
		private RoundUpImplementation.RuntimeStore store;

		public ElementInfo()
		{
			store = new RoundUpImplementation.RuntimeStore();
			this.name = new TextBuffer2();
			this.Tag = new TextBuffer2();
		}

		public string GetName()
		{
			return this.name.GetText();
		}

		public void SetName(string value)
		{
			this.name.Set(value);
		}

		/// <summary>
		/// Returns the text stored by SetTitle, not a system value.
		/// </summary>
		public string GetOsMajorVersion()
		{
			return this.Tag.GetText();
		}

		public void SetTitle(string title)
		{
			this.Tag.Set(title);
		}

		public int GetCount()
		{
			return store.count;
		}

		public void SetCount(int count)
		{
			store.count = count;
		}

		public OwnerType GetOwner()
		{
			return (OwnerType)store.owner;
		}

		public void SetOwner(OwnerType owner)
		{
			store.owner = owner;
		}

		public void SetTable(Hashtable value)
		{
			table = value;
		}

		/// <summary>
		/// The lookup uses whichever table SetTable last supplied, and the result is cast to
		/// ElementInfo.
		/// </summary>
		public ElementInfo FindEntry(string key)
		{
			return (ElementInfo)NetworkHelper.GetDictionaryValue(table, key);
		}
	}
}
