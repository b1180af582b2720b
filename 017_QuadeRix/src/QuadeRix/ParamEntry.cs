namespace QuadeRix
{
	/// <summary>
	/// One name=value pair from a header parameter list, with charset, language and
	/// percent-encoding support for names ending in '*'.
	/// </summary>
	internal sealed class ParamEntry
	{
		private const int StateName = 0;
		private const int StateValue = 1;
		private string value;
		private string language;
		private string name;
		private bool encoded;
		private string charset;

		/// <summary>
		/// Trims delimiters from both ends, then drops at most one leading and one trailing quote.
		/// </summary>
		private static string ExtractToken(char[] chars, int start, int end, bool trim, bool unquote)
		{
			if (trim)
			{
				while (start < chars.Length && SignerInfoParser.IsDelimiter(chars[start], 831, 850))
					start++;
				while (end > start && SignerInfoParser.IsDelimiter(chars[end - 1], 328, 293))
					end--;
			}
			if (unquote)
			{
				if (start < end && chars[start] == '"')
					start++;
				if (start < end && chars[end - 1] == '"')
					end--;
			}
			return new string(chars, start, end - start);
		}

		public static ElementList ParseList(string text)
		{
			return ParseParams(text, ';');
		}

		private static string DecodeValue(string text, string charset, string language)
		{
			byte[] bytes = EncodingHelper.EncodePlatformText(text) as byte[];
			ByteBuffer5 buffer = new ByteBuffer5();
			buffer.SetEncoding(charset);
			int i = 0;
			while (i < bytes.Length)
			{
				// A '%' takes the next two bytes as one byte, so "%41" takes up three input bytes.
				byte current = bytes[i++];
				if (current == 37)
				{
					current = MultiFormatCodec.DecodeHexByte(bytes, i);
					i += 2;
				}
				buffer.AppendInt32(current);
			}
			return buffer.DecodeAll() as string;
		}

		/// <summary>
		/// Separators inside double quotes do not end a value; a name with no '=' is dropped.
		/// </summary>
		public static ElementList ParseParams(string text, char separator)
		{
			ElementList list = new ElementList();
			int state = StateName;
			int start = 0;
			int i = 0;
			string name = "";
			string value = "";
			bool quoted = false;
			char[] chars = new char[0];
			if (text != null && EncodeStream.GetStringLength<string>(text, 313, 270) > 0)
				chars = ConfigKeys5.ConvertToChars<string>(text, 261, 360) as char[];
			start = (i = 0);
			while (i < chars.Length)
			{
				char current = chars[i];
				switch (state)
				{
					case StateName:
					{
						// A ';' before any '=' restarts the name, so a bare flag is skipped.
						if (current == ';')
						{
							start = i + 1;
						}
						else if (current == '=')
						{
							name = ExtractToken(chars, start, i, true, false);
							start = i + 1;
							state = StateValue;
						}
						break;
					}
					case StateValue:
					{
						if (current == '"')
						{
							quoted = !quoted;
						}
						else if (current == separator && !quoted)
						{
							value = ExtractToken(chars, start, i, true, true);
							list.AddItem(new ParamEntry(name, value));
							start = i + 1;
							state = StateName;
						}
						break;
					}
				}
				i++;
			}
			// The last pair needs no trailing separator.
			if (state == StateValue)
			{
				value = ExtractToken(chars, start, i, true, true);
				list.AddItem(new ParamEntry(name, value));
			}
			string prefix = "";
			string entryCharset = "";
			string entryLanguage = "";
			ParamEntry continued = null;
			int index = 0;
			ParamEntry entry;
			int marker, firstQuote, secondQuote;
			while (index < list.GetCount())
			{
				entry = (ParamEntry)list.GetAt(index);
				name = entry.GetName();
				value = entry.GetValue();
				// A name with "*0" starts a continuation; the entry takes the base name, and later
				// entries whose names match the prefix are appended to it.
				marker = ConnectionHandlerBase2.FindTextIndex<string, string>(name, "*0", 954, 978);
				if (marker > 0)
				{
					prefix = EncodingHelper.Substring(name, 0, marker + 1);
					continued = entry;
					entry.SetName(EncodingHelper.Substring(name, 0, marker));
				}
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(name, "*", 228, 'ù'))
				{
					if (marker < 0)
					{
						entry.SetName(EncodingHelper.Substring(name, 0, EncodeStream.GetStringLength<string>(name, 687, 664) - 1));
					}
					firstQuote = SearchHelper.FindIndex<string>(value, '\'', 0, 912, 968);
					secondQuote = SearchHelper.FindIndex<string>(value, '\'', firstQuote + 1, 187, 227);
					// Charset and language are taken only when a charset comes before the first
					// quote; otherwise the whole value stays as is and is still decoded.
					if (firstQuote > 0 && secondQuote > firstQuote)
					{
						entryCharset = EncodingHelper.Substring(value, 0, firstQuote);
						entryLanguage = EncodingHelper.Substring(value, firstQuote + 1, secondQuote);
						value = EncodingHelper.SubstringFrom(value, secondQuote + 1);
						entry.charset = entryCharset;
						entry.language = entryLanguage;
					}
					entry.encoded = true;
					entry.SetValue(value);
				}
				if (continued != null && marker < 0)
				{
					if (TextHelper2.Matches<string, string>(name, prefix, 106, 82))
					{
						continued.SetValue(PathAndCryptoSupport.JoinPaths<string, string>(continued.GetValue(), value, 598, 625));
						list.RemoveAtIndex(index);
					}
					else
					{
						continued = null;
						prefix = "";
					}
					// Offsets the index++ so the same index is checked again after a removal or
					// after continuation ends.
					index--;
				}
				index++;
			}
			// Decoding waits until all pieces are joined, so an escape split across two pieces
			// still decodes.
			index = 0;
			while (index < list.GetCount())
			{
				entry = (ParamEntry)list.GetAt(index);
				if (entry.encoded)
				{
					entry.DecodeEncodedValue();
				}
				index++;
			}
			return list;
		}

		public static bool ContainsName(ElementList list, string name)
		{
			int index = 0;
			while (index < list.GetCount())
			{
				ParamEntry entry = (ParamEntry)list.GetAt(index);
				if (entry.MatchesName(name))
					return true;
				index++;
			}
			return false;
		}

		public static string FindValue(ElementList list, string name)
		{
			int index = 0;
			while (index < list.GetCount())
			{
				ParamEntry entry = (ParamEntry)list.GetAt(index);
				if (entry.MatchesName(name))
					return entry.GetValue();
				index++;
			}
			// An empty string is returned both for a missing name and for an empty value.
			return "";
		}

		public ParamEntry(string name, string value)
		{
			this.name = "";
			this.value = "";
			encoded = false;
			this.name = name;
			this.value = value;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public string GetName()
		{
			return name;
		}

		public void SetValue(string value)
		{
			this.value = value;
		}

		public string GetValue()
		{
			return value;
		}

		public bool MatchesName(string name)
		{
			return EncodingHelper.EqualsIgnoreCaseText(name, this.name);
		}

		public override string ToString()
		{
			return MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(name, "=\"", value, "\"", 'À', 228) as string;
		}

		/// <summary>The code list being collected and the field name it is registered under.</summary>
		internal sealed class PairNodes
		{
			internal ElementList Name;
			internal TextBuffer2 Value = new TextBuffer2();
		}

		private void DecodeEncodedValue()
		{
			if (!encoded) return;
			value = DecodeValue(value, charset, language);
		}
	}
}
