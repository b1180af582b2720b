/*
 * Stores a record whose names map, through the attributes table, to slot numbers in the values
 * list. Each slot holds null, a string, or an UntypedList once a name has received several values.
 * SetAttribute replaces a slot's value, while AddAttribute collects repeated values into a list;
 * both take new slots from NextSlot. When a name has no colon, FindAttribute also tries keys built
 * from each prefix in the settings list. The case-sensitivity flag and that prefix list share the
 * state field, and Indexes tracks slots whose first added value was null.
 */
using System;
using System.Collections;
using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	internal sealed class RssItem2
	{
		/// <summary>
		/// Maps each name to its boxed int slot number in values.
		/// </summary>
		private ObjectTable attributes;
		private UntypedList values;
		/// <summary>
		/// Slot numbers whose first value from AddAttribute was null. The next AddAttribute on such
		/// a slot turns it into a list that starts with null instead of overwriting it.
		/// </summary>
		internal TypedList<int> Indexes;

		/// <summary>
		/// IsDone holds the case-sensitivity flag, and Buffer holds the prefix list that
		/// FindAttribute walks.
		/// </summary>
		private ConnectionEventsBase4.PendingState state;
		private const int MaxIndex = 4096;

		/// <summary>
		/// Returns null for a null source. Otherwise it copies every name-to-slot entry and every
		/// value at its same slot into a new item with the same case flag. The prefix list and
		/// Indexes are not carried over, so the copy has the empty ones made by its constructor.
		/// </summary>
		public static RssItem2 CloneItem(RssItem2 source)
		{
			RssItem2 result;
			if (source == null)
			{
				result = null;
			}
			else
			{
				RssItem2 copy = new RssItem2(source.IsCaseSensitive());
				ObjectTable indexes = copy.GetAttributes();
				ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(source.attributes);
				while (keys.HasNext())
				{
					string key = (string)keys.Next();
					int index = (int)source.attributes.Get(key);
					indexes.Set(key, index);
				}
				UntypedList copyValues = copy.GetValueList();
				// Sizes the list to the source's count before the slots are filled, as PlaceValue
				// does when it grows the list.
				copyValues.TruncateAt(source.values.CountItems());
				for (int i = 0; i < source.values.CountItems(); i++)
				{
					object value = source.values.GetAt(i);
					copyValues.InsertItem(value, i);
				}
				result = copy;
			}
			return result;
		}

		/// <summary>
		/// For each source name, reads the value through the source's own slot and stores it with
		/// SetAttribute. Slots here are found or assigned independently, same-named values are
		/// replaced, and names the source lacks are kept. A null source does nothing.
		/// </summary>
		public void CopyFrom(RssItem2 source)
		{
			if (source != null)
			{
				ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(source.attributes);
				while (keys.HasNext())
				{
					string key = (string)keys.Next();
					int index = (int)source.attributes.Get(key);
					object value = source.GetValueAt(index);
					SetAttribute(key, value);
				}
			}
		}

		public RssItem2(bool caseSensitive)
		{
			attributes = new ObjectTable();
			values = new UntypedList();
			UntypedList settings = new UntypedList();
			state.Buffer = settings;
			state.IsDone = false;
			Indexes = new TypedList<int>();
			// The flag is set to false above and then overwritten here with the requested value.
			state.IsDone = caseSensitive;
		}

		public bool IsCaseSensitive()
		{
			bool caseSensitive = state.IsDone;
			return caseSensitive;
		}

		/// <summary>
		/// Switching to case-sensitive is always allowed. Switching to case-insensitive throws once
		/// any attribute exists.
		/// </summary>
		public void SetCaseSensitive(bool caseSensitive)
		{
			if (!(caseSensitive || attributes.CountEntries() <= 0))
			{
				throw new RSBException("RSBItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
			}
			state.IsDone = caseSensitive;
		}

		public ObjectTable GetAttributes()
		{
			return attributes;
		}

		public void SetAttributes(ObjectTable table)
		{
			attributes = table;
		}

		/// <summary>
		/// Exact key lookup only, without FindAttribute's prefix fallback; returns -1 when the name
		/// is absent.
		/// </summary>
		public int GetAttributeIndex(string name)
		{
			int result;
			if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(attributes, name, 107, '0'))
			{
				result = (int)attributes.Get(name);
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public UntypedList GetValueList()
		{
			return values;
		}

		/// <summary>
		/// Accepts slots 0 through 4096 inclusive and throws outside that range, whereas PlaceValue
		/// silently ignores an out-of-range slot.
		/// </summary>
		public void SetValueAt(string value, int index)
		{
			if (index < 0 || index > 4096)
			{
				throw new RSBException("rsb:item", Profile.ToStringOf<object, object>("Invalid index ", index, 407, 410));
			}
			PlaceValue(value, index);
		}

		/// <summary>
		/// Grows the list when it is too short before storing. For example, with a count of 2 and
		/// index 5 it calls TruncateAt(6) and then stores at 5.
		/// </summary>
		public void PlaceValue(object value, int index)
		{
			if (index < 0 || index > 4096)
			{
				return;
			}
			if (values.CountItems() < index + 1)
			{
				values.TruncateAt(index + 1);
			}
			values.InsertItem(value, index);
		}

		public object GetValue(string name)
		{
			int index = FindAttribute(name);
			object value = GetValueAt(index);
			return value;
		}

		/// <summary>
		/// Returns null for a negative slot or one past the end. For example, with a count of 3,
		/// index 3 gives 3+1 &gt; 3, so the result is null.
		/// </summary>
		public object GetValueAt(int index)
		{
			object result;
			if (index < 0 || index + 1 > values.CountItems())
			{
				result = null;
			}
			else
			{
				result = values.PeekAt(index);
			}
			return result;
		}

		/// <summary>
		/// The position argument picks an entry inside a multi-value slot. A plain string answers
		/// only position 0. A list with two entries gives null for position 2, and any other slot
		/// content gives null.
		/// </summary>
		public string GetStringAt(int index, int position)
		{
			string text = null;
			string result;
			if (index < 0 || index + 1 > values.CountItems())
			{
				result = null;
			}
			else
			{
				object value = values.PeekAt(index);
				if (value is string && position == 0)
				{
					text = (string)value;
				}
				else if (value is UntypedList && ((UntypedList)value).CountItems() > position)
				{
					text = (string)((UntypedList)value).PeekAt(position);
				}
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Wraps a single string in a new one-element list, and returns a stored list as that same
		/// instance. Any other value, including null, gives null.
		/// </summary>
		public UntypedList GetList(string name)
		{
			UntypedList list = null;
			object value = GetValue(name);
			if (value is string)
			{
				list = new UntypedList();
				SessionHandler.CollectState<ArrayList, object>(list, value, 124, 25);
			}
			else if (value is UntypedList)
			{
				list = (UntypedList)value;
			}
			return list;
		}

		public void SetValues(UntypedList list)
		{
			values = list;
		}

		public UntypedList GetSettingsList()
		{
			object settings = state.Buffer;
			return settings as UntypedList;
		}

		public void SetSettingsList(UntypedList list)
		{
			state.Buffer = list;
		}

		/// <summary>
		/// Adds to matches, with an empty value, every attribute key whose prefix and local name
		/// both match the reader, unless the reader is an attribute.
		/// </summary>
		public void CollectMatches(ColumnReader reader, ObjectTable matches, bool option)
		{
			ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(attributes);
			bool prefixMatched;
			bool nameMatched;
			while (keys.HasNext())
			{
				int colon = 0;
				prefixMatched = false;
				nameMatched = false;
				string key = (string)keys.Next();
				string prefix = "";
				string localName = "";
				colon = SocketSupport.IndexOfChar<string>(key, ':', 855, 785);
				// The key splits at its first colon only when no '@' comes before it. For "a@b:c",
				// at=1 and colon=3, so the whole key becomes the local name.
				if (colon != -1)
				{
					int at = SocketSupport.IndexOfChar<string>(key, '@', 466, 404);
					if (at >= 0 && colon > at)
					{
						colon = -1;
					}
				}
				if (colon != -1)
				{
					prefix = TextCodec.Substring(key, 0, colon);
					localName = TextCodec.TailOfString(key, colon + 1);
				}
				else
				{
					localName = key;
				}
				// The reader's LocalName serves as the wildcard pattern for the prefix, and its
				// NamespaceUri is matched against the local name. IsEmpty chooses the wildcard
				// match over TextHelper2.Matches.
				if (reader.LocalName != null)
				{
					if (WildcardMatcher2.MatchPattern(prefix, reader.LocalName))
					{
						prefixMatched = true;
					}
				}
				else if (TextHelper2.Matches<string, string>(prefix, "", 1015, 960) || (ServerKind.IsSupported(5) && TextHelper2.Matches<string, string>(reader.NamespaceUri, "*", 663, 672)))
				{
					prefixMatched = true;
				}
				if (reader.NamespaceUri != null)
				{
					if (reader.IsEmpty)
					{
						if (WildcardMatcher2.MatchPattern(localName, reader.NamespaceUri))
						{
							nameMatched = true;
						}
					}
					else if (TextHelper2.Matches<string, string>(reader.NamespaceUri, localName, 240, 199))
					{
						nameMatched = true;
					}
				}
				if (prefixMatched && nameMatched && !reader.IsAttribute)
				{
					matches.Set(key, "");
				}
			}
		}

		/// <summary>
		/// Tries the exact key first. If it is absent and the name has no colon, it tries a key
		/// built by TransferPump.ReplaceText from each settings prefix in list order and stops at
		/// the first hit. Returns -1 when nothing is found.
		/// </summary>
		public int FindAttribute(string name)
		{
			object index = attributes.Get(name);
			if (index == null && SocketSupport.IndexOfChar<string>(name, ':', 604, 538) == -1)
			{
				for (int i = 0; i < state.Buffer.CountItems(); i++)
				{
					string prefix = (string)state.Buffer.GetAt(i);
					index = attributes.Get(TransferPump.ReplaceText<string, string, string>(prefix, ":", name, 'ƌ', 'Ƈ'));
					if (index != null)
					{
						break;
					}
				}
			}
			int result;
			if (index == null)
			{
				result = -1;
			}
			else
			{
				result = (int)index;
			}
			return result;
		}

		/// <summary>
		/// Always returns true and stores through SetAttribute, so it replaces rather than
		/// accumulates.
		/// </summary>
		public bool AddEntry(string name, string value, bool option)
		{
			AppendValue(name, value);
			bool result = true;
			return result;
		}

		/// <summary>
		/// For an existing slot, a null value that is pending in Indexes becomes [null, value] and
		/// leaves Indexes. A null value that is not pending takes the value directly. A string
		/// becomes [current, value], and a list gets value appended. For example, adding "x"=null
		/// and then "x"="a" gives [null, "a"].
		/// </summary>
		public void AddAttribute(string name, string value)
		{
			int index = FindAttribute(name);
			if (index == -1)
			{
				// A new slot number is one past the highest slot in use, so gaps left by
				// RemoveAttributes never lead to a live slot being reused.
				index = NextSlot();
				attributes.Set(name, index);
				PlaceValue(value, index);
				if (value == null)
				{
					SessionHandler.CollectState<ArrayList, object>(Indexes, index, 686, 715);
				}
			}
			else
			{
				object current = null;
				if (values.CountItems() > index)
				{
					current = values.PeekAt(index);
				}
				if (current == null)
				{
					int pending = ListIndexer.IndexOf<object, ArrayList>(Indexes, index, 203, '\u0095');
					if (pending >= 0)
					{
						UntypedList list = new UntypedList();
						SessionHandler.CollectState<ArrayList, object>(list, null, 679, 706);
						SessionHandler.CollectState<ArrayList, object>(list, value, 635, 542);
						PlaceValue(list, index);
						Indexes.TakeAt(pending);
					}
					else
					{
						PlaceValue(value, index);
						if (value == null)
						{
							SessionHandler.CollectState<ArrayList, object>(Indexes, index, 597, 560);
						}
					}
				}
				else if (current is string)
				{
					UntypedList list = new UntypedList();
					SessionHandler.CollectState<ArrayList, object>(list, current, 746, 655);
					SessionHandler.CollectState<ArrayList, object>(list, value, 369, 276);
					PlaceValue(list, index);
				}
				else if (current is UntypedList)
				{
					((UntypedList)current).Add(value);
				}
			}
		}

		public void AppendValue(string name, string value)
		{
			SetAttribute(name, value);
		}

		/// <summary>
		/// Replaces whatever the slot held, including a list built by AddAttribute.
		/// </summary>
		public void SetAttribute(string name, object value)
		{
			int index = FindAttribute(name);
			if (index == -1)
			{
				index = NextSlot();
				attributes.Set(name, index);
			}
			PlaceValue(value, index);
		}

		/// <summary>
		/// Scans every name on each call. An empty table gives 0, and slots {0, 3} give 4.
		/// </summary>
		private int NextSlot()
		{
			int next = 0;
			ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(attributes);
			while (keys.HasNext())
			{
				int slot = (int)attributes.Get((string)keys.Next());
				if (slot + 1 > next)
				{
					next = slot + 1;
				}
			}
			return next;
		}

		/// <summary>
		/// A null list clears every value but keeps the name table. Otherwise each found name loses
		/// its key, and its slot is set to null if that slot lies within the list.
		/// </summary>
		public void RemoveAttributes(UntypedList names)
		{
			if (names == null)
			{
				values = new UntypedList();
				return;
			}
			for (int i = 0; i < names.CountItems(); i++)
			{
				string name = (string)names.GetAt(i);
				int index = FindAttribute(name);
				if (index != -1)
				{
					attributes.RemoveKey(name);
					if (values.CountItems() > index)
					{
						values.InsertItem(null, index);
					}
				}
			}
		}

		/// <summary>
		/// Writes one "[i]=value" line per slot. Convert.ToString renders a null slot as an empty
		/// string.
		/// </summary>
		public override string ToString()
		{
			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < values.CountItems(); i++)
			{
				// Every stored value is converted to text here, whether a string or a list.
				string value = Convert.ToString(values.GetAt(i));
				builder.Append("[").Append(i).Append("]").Append("=");
				builder.Append(value);
				builder.Append("\r\n");
			}
			string text = EdiHelpers.FormatAsString<object>(builder, 'ʝ', 731);
			return text;
		}
	}
}
