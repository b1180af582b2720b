using System.Collections;
using System.Globalization;

namespace EltaFen
{
	internal sealed class HeaderCollection
	{
		private ObjectList items;

		private Utf8StringValue.ContentHolder raw;

		private static bool IsWhitespace(char c)
		{
			return c == ' ' || c == '\t';
		}

		// Constructors

		internal HeaderCollection()
		{
			this.raw = new Utf8StringValue.ContentHolder();
			this.raw.Content = "";
			items = new ObjectList();
		}

		internal HeaderCollection(string text)
			: this()
		{
			SetRaw(text);
			ParseInto();
		}

		public void SetRaw(string text)
		{
			this.raw.Content = text;
		}

		// Returns the number of fields in the object
		public int Count()
		{
			return items.t();
		}

		public string GetName(int index)
		{
			return ((ResourceLocator)items.v(index)).GetSource();
		}

		// Returns the data based on the index
		public string GetValue(int index)
		{
			return ((ResourceLocator)items.v(index)).GetPath();
		}

		// Populates the mime into a keyValueList
		public void ParseInto()
		{
			ParseHeaders(items, this.raw.Content);
		}

		// Returns the name from a string (name: value)
		internal static string ExtractName(string line)
		{
			if (line != null && ConnectionBase.MeasureLength<string>(line, 941, 'ι') != 0 && !IsWhitespace(CharAccessor.V<string>(line, 0, 'y', 50)))
			{
				int index = ItemFilter.IndexOfChar<string>(line, ':', 907, 897);
				if (index == -1)
				{
					// With no colon, the whole line is the name.
					index = ConnectionBase.MeasureLength<string>(line, 885, '͡');
				}

				return ByteConverter.SubstringRange(line, 0, index);
			}

			return "";
		}

		// Returns the value from a string (name: value)
		internal static string ExtractValue(string line)
		{
			// Null, empty or indented lines are not split. They are returned from index 0 as they
			// stand.
			if (!(line != null && ConnectionBase.MeasureLength<string>(line, 162, '¶') != 0 && !IsWhitespace(CharAccessor.V<string>(line, 0, 'ˋ', 640))))
			{
				return ByteConverter.SubstringFrom(line, 0);
			}

			// A ": " separator is tried before a bare ':', so "a: b" gives "b" rather than " b".
			int index = ConnectionOptions.IndexOfText<string, string>(line, ": ", 959, 950);
			if (index != -1)
			{
				return ByteConverter.SubstringFrom(line, index + 2);
			}

			index = ItemFilter.IndexOfChar<string>(line, ':', 161, 171);
			return index == -1 ? "" : ByteConverter.SubstringFrom(line, index + 1);
		}

		// Populates an ArrayList with key-value pairs based on a String
		public static void ParseHeaders(ObjectList list, string text)
		{
			// The list is always cleared first, so null or empty text leaves it empty.
			PropertyBag.ClearItems<ArrayList>(list, 29, 62);
			if (text == null || ConnectionBase.MeasureLength<string>(text, 906, 'Ξ') == 0)
			{
				return;
			}

			int position = 0;
			while (position < text.Length)
			{
				string header = "";
				while (position < ConnectionBase.MeasureLength<string>(text, 842, '͞'))
				{
					int lineEnd = CacheAccess.T<string, string>(text, "\r\n", position, 901, 935);
					if (lineEnd == -1)
					{
						int start = position;
						position = ConnectionBase.MeasureLength<string>(text, 728, 'ˌ');
						header = EventDispatcher.JoinPair<string, string>(header, ByteConverter.SubstringFrom(text, start), 387, 455);
						break;
					}

					header = EventDispatcher.JoinPair<string, string>(header, ByteConverter.SubstringRange(text, position, lineEnd), 641, 709);
					position = lineEnd + 2;
					// A line that begins with a space or tab continues the previous header. The
					// CRLF is kept, and a later Trim drops only the ends.
					if (!(position != ConnectionBase.MeasureLength<string>(text, 623, 'ɻ') && IsWhitespace(CharAccessor.V<string>(text, position, '\u0380', 971))))
					{
						break;
					}

					header = EventDispatcher.JoinPair<string, string>(header, "\r\n", 947, 1015);
				}

				if (ConnectionBase.MeasureLength<string>(header, 540, 'Ȉ') == 0)
				{
					continue;
				}

				int colon = ItemFilter.IndexOfChar<string>(header, ':', 897, 907);
				if (colon < 0)
				{
					continue;
				}

				// colon++ moves past the ':' so the loop below skips the whitespace after it.
				string name = AssemblyNames.M<string>(ByteConverter.SubstringRange(header, 0, colon++), 562, 585);
				while (colon < ConnectionBase.MeasureLength<string>(header, 525, 'ș') && IsWhitespace(CharAccessor.V<string>(header, colon, 'Ǽ', 439)))
				{
					colon++;
				}

				string value = ByteConverter.SubstringFrom(header, colon).Trim();
				// A field with an empty name is appended to the last entry in the list. If the
				// list is empty at that point, the field is stored as its own entry.
				if (name.Length == 0 && list.t() > 0)
				{
					((ResourceLocator)list.Q()).AppendPath(value);
				}
				else
				{
					list.c(new ResourceLocator(name, value));
				}
			}
		}

		// Returns a formatted String for POST/PUT operations
		public static string JoinHeaders(ObjectList list)
		{
			string result = "";
			for (int index = 0; index < list.t(); index++)
			{
				ResourceLocator item = (ResourceLocator)list.v(index);
				if (ConnectionBase.MeasureLength<string>(item.GetSource(), 714, '˞') > 0)
				{
					// Entries with an empty name are written without "name:", only " value\r\n".
					result = AttributeEncoder.JoinText<string, string, string>(result, item.GetSource(), ":", 'ɸ', 558);
				}

				result = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(result, " ", item.GetPath(), "\r\n", 15, '\0');
			}

			return result;
		}

		// Checks for the existence of a Key in keyValueList
		public static bool ContainsName(ObjectList list, string name)
		{
			for (int index = 0; index < list.t(); index++)
			{
				if (((ResourceLocator)list.v(index)).MatchesSource(name))
				{
					return true;
				}
			}

			return false;
		}

		// Gets the Key-Value from keyValueList based on key
		public static ResourceLocator FindByName(ObjectList list, string name)
		{
			if (list == null)
			{
				return null;
			}

			for (int index = 0; index < list.t(); index++)
			{
				ResourceLocator item = (ResourceLocator)list.v(index);
				if (item.MatchesSource(name))
				{
					return item;
				}
			}

			return null;
		}

		// Gets the Value from keyValueList based on key
		public static string GetValueByName(ObjectList list, string name)
		{
			ResourceLocator item = FindByName(list, name);
			if (item != null)
			{
				return item.GetPath();
			}

			return "";
		}

		internal static bool TryParseNumber<T0, T1>(T1 text, NumberStyles styles, T0 provider, ref long result, short j, char l) where T0 : System.IFormatProvider where T1 : class
		{
			return long.TryParse((string)(object)text, styles, provider, out result);
		}
	}
}
