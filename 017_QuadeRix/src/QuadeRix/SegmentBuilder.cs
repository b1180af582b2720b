/*
 * Holds the schema model that MessageParser and its helpers build: a segment index, element-name
 * text, message-type text, key-based tables of messages, groups and code lists, and an ordered
 * list of root nodes. The constructor creates every table and buffer, so registration and lookup
 * methods depend on it having run.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class SegmentBuilder : EdiNodeBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct SegmentState
		{
			internal int Depth;

			internal byte[] Buffer;

			internal DigestAuthenticator Writer;

			internal int Position;

			internal int Length;

			internal ElementList Children;

			internal ElementList Parents;

			internal bool IsEmpty;

			internal string Name;

			internal bool IsNested;

			internal string Prefix;

			internal string Suffix;

			internal string Alias;

			internal string Code;

			internal bool IsClosed;

			internal string Title;

			internal byte[] Payload;

			internal BerCodec Reader;

			internal byte[] Checksum;

			internal bool IsRoot;

			internal ElementList Items;

			internal ElementList Siblings;

			internal ElementList Ancestors;

			internal bool IsLocked;

			internal IEventDispatcher Formatter;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct MessageState
		{
			internal TextBuffer3 Primary;

			internal TextBuffer3 Secondary;

			internal TextBuffer3 Tertiary;

			internal TextBuffer3 Quaternary;

			internal DavConnection Options;

			internal int Flags;

			internal TextBuffer3 Extra;

			internal TextBuffer3 Extended;

			internal ElementList Extras;

			internal ElementList Overflow;
		}

		/// <summary>
		/// Groups are looked up by key in this table, which is kept apart from ItemsById so a group
		/// and a message with the same key do not collide.
		/// </summary>
		private System.Collections.Hashtable groups;

		private ElementList roots;

		private BusMessageBase.ConnectionHolder connection;

		public int SegmentIndex()
		{
			return Position;
		}

		/// <summary>
		/// MessageParser sets this to 0 for X12 schemas and to 1 for other agencies.
		/// </summary>
		public void SegmentIndex(int value)
		{
			Position = value;
		}

		public string ElementName()
		{
			return connection.d.GetText();
		}

		public void ElementName(string value)
		{
			connection.d.Set(value);
		}

		/// <summary>
		/// This instance method shares its name with the static EdiConstants2.GetLookupText; calls
		/// made through a SegmentBuilder reference reach this method and return the message-type
		/// text.
		/// </summary>
		public string GetLookupText()
		{
			return Current.GetText();
		}

		public void ValueText(string value)
		{
			Current.Set(value);
		}

		/// <summary>
		/// Messages are registered under their key, so a message must have its key set before this
		/// call.
		/// </summary>
		public void RegisterMessage(MessageNode message)
		{
			NetworkHelper.SetDictionaryValue(ItemsById, message.GetKey(), message);
		}

		public MessageNode FindMessage(string key)
		{
			return (MessageNode)NetworkHelper.GetDictionaryValue(ItemsById, key);
		}

		public void RegisterGroup(MessageNode group)
		{
			NetworkHelper.SetDictionaryValue(groups, group.GetKey(), group);
		}

		public MessageNode FindGroup(string key)
		{
			return (MessageNode)NetworkHelper.GetDictionaryValue(groups, key);
		}

		/// <summary>
		/// ElementHandler registers each code list here under its field Name.
		/// </summary>
		public void RegisterList(string name, ElementList list)
		{
			NetworkHelper.SetDictionaryValue(ItemsByName, name, list);
		}

		public ElementList FindList(string name)
		{
			return (ElementList)NetworkHelper.GetDictionaryValue(ItemsByName, name);
		}

		public ElementList GetRootList()
		{
			return roots;
		}

		/// <summary>
		/// Roots are kept in the order they are added, which follows the order in which
		/// MessageParser attaches them.
		/// </summary>
		public void AddRoot(MessageNode node)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(roots, node, 75, 46);
		}

		public MessageNode GetRootAt(int index)
		{
			// Returns null when the index is at or past the number of roots.
			if (index < roots.GetCount())
			{
				return (MessageNode)roots.GetItem(index);
			}
			return null;
		}

		public int GetRootCount()
		{
			return roots.GetCount();
		}

		public SegmentBuilder()
		{
			connection = new BusMessageBase.ConnectionHolder();
			connection.d = new TextBuffer2();
			Current = new TextBuffer2();
			ItemsById = new System.Collections.Hashtable();
			groups = new System.Collections.Hashtable();
			ItemsByName = new System.Collections.Hashtable();
			roots = new ElementList();
		}
	}
}
