/*
 * Holds raw header text and, after Parse, a list of NameValue entries split from it. SetRaw comes
 * before Parse, and Count, GetName and GetValue read that list by index. The static helpers work
 * on any SegmentArrayList of NameValue: ParseInto fills it from CRLF-separated text, ToHeaderText
 * writes it back, and the lookups match names through NameValue.MatchesName.
 */
using System;


namespace AS2Connector34y
{
	internal sealed class MimeHeaders
	{
		private CredentialEntry.EntryData m_entry;

		private static bool IsWhitespace(char c)
		{
			return c == ' ' || c == '\t';
		}

		internal MimeHeaders()
		{
			m_entry = new CredentialEntry.EntryData();
			m_entry.w = "";
			m_entry.c = new SegmentArrayList();
		}

		public void SetRaw(string aValue)
		{
			m_entry.w = aValue;
		}

		public int Count()
		{
			return m_entry.c.CountItems();
		}

		public string GetName(int index)
		{
			return ((NameValue)m_entry.c.GetAt(index)).GetName();
		}

		public string GetValue(int index)
		{
			return ((NameValue)m_entry.c.GetAt(index)).GetCharsetName();
		}

		public void Parse()
		{
			ParseInto(m_entry.c, m_entry.w);
		}

		/// <summary>
		/// Returns the text before the first ':', or the whole line if it has none; an empty line,
		/// or a continuation line starting with a space or tab, gives "".
		/// </summary>
		internal static string GetHeaderName(string line)
		{
			if (line == null || line.Length == 0 || IsWhitespace(line[0]))
				return "";

			int pos = line.IndexOf(':');
			if (pos == -1)
				pos = line.Length;
			return CertificateCodec.SliceString(line, 0, pos);
		}

		/// <summary>
		/// A continuation line returns all of its text; otherwise the value starts after ": " if
		/// present, else after the first ':', and a line with no colon gives "".
		/// </summary>
		internal static string GetHeaderValue(string line)
		{
			if (line == null || line.Length == 0 || IsWhitespace(line[0]))
				return CertificateCodec.SkipChars(line, 0);

			int pos = line.IndexOf(": ");
			if (pos != -1)
				return CertificateCodec.SkipChars(line, pos + 2);

			pos = line.IndexOf(':');
			return pos == -1 ? "" : CertificateCodec.SkipChars(line, pos + 1);
		}

		// Splits the header text into name/value pairs, joining folded lines
		public static void ParseInto(SegmentArrayList headers, string text)
		{
			headers.Clear();
			if (text == null || text.Length == 0)
				return;

			int pos = 0;
			while (pos < text.Length)
			{
				string line = "";
				// Builds one logical header. A CRLF followed by a space or tab continues it and
				// stays in the text, so "A: x\r\n y\r\nB: z" yields "A: x\r\n y" and then "B: z".
				while (pos < text.Length)
				{
					int eol = text.IndexOf("\r\n", pos);
					if (eol == -1)
					{
						int start = pos;
						pos = text.Length;
						line = line + CertificateCodec.SkipChars(text, start);
						break;
					}
					line = line + CertificateCodec.SliceString(text, pos, eol);
					pos = eol + 2;
					if (!(pos != text.Length && IsWhitespace(text[pos])))
						break;
					line = line + "\r\n";
				}

				// Blank lines are skipped.
				if (line.Length == 0)
					continue;

				int i = 0;
				bool quoted = false;
				// Finds the first colon outside double quotes; a line without one is dropped.
				while (i < line.Length)
				{
					char c = line[i];
					if (c == '"')
						quoted = !quoted;
					if (c == ':' && !quoted)
						break;
					i++;
				}

				if (i >= line.Length)
					continue;

				string name = (string)EdiElementNode2.NormalizeDirectory(CertificateCodec.SliceString(line, 0, i++), 46, 59);
				while (i < line.Length && IsWhitespace(line[i]))
					i++;
				string value = CertificateCodec.SkipChars(line, i).Trim();

				// An empty name (line starting with ':') adds its value to the previous header when
				// one exists.
				if (name.Length == 0 && headers.CountItems() > 0)
					((NameValue)headers.PeekLast()).AppendValue(value);
				else
					headers.AddItem(new NameValue(name, value));
			}
		}

		/// <summary>
		/// Each entry becomes "name: value\r\n"; an entry with an empty name is written as "
		/// value\r\n" with no colon.
		/// </summary>
		public static string ToHeaderText(SegmentArrayList headers)
		{
			string result = "";
			for (int i = 0; i < headers.CountItems(); i++)
			{
				NameValue header = (NameValue)headers.GetAt(i);
				if (header.GetName().Length > 0)
					result = result + header.GetName() + ":";
				result = result + " " + header.GetCharsetName() + "\r\n";
			}
			return result;
		}

		public static bool ContainsName(SegmentArrayList headers, string name)
		{
			for (int i = 0; i < headers.CountItems(); i++)
			{
				if (((NameValue)headers.GetAt(i)).MatchesName(name))
					return true;
			}
			return false;
		}

		// Finds a named header within the header group
		public static NameValue FindByName(SegmentArrayList headers, string name)
		{
			if (headers == null)
				return null;

			for (int i = 0; i < headers.CountItems(); i++)
			{
				NameValue header = (NameValue)headers.GetAt(i);
				if (header.MatchesName(name))
					return header;
			}
			return null;
		}

		public static string GetValueByName(SegmentArrayList headers, string name)
		{
			NameValue header = FindByName(headers, name);
			return header != null ? header.GetCharsetName() : "";
		}

		/// <summary>
		/// Removes a CRLF that comes at the end of the text or before a space or tab, and keeps the
		/// whitespace itself; other CRLFs stay. For example, "a\r\n b\r\nc" becomes "a b\r\nc".
		/// </summary>
		public static string Unfold(string text)
		{
			string result = "";
			int pos = 0;
			while (pos < text.Length)
			{
				int eol = text.IndexOf("\r\n", pos);
				if (eol < 0)
				{
					result = result + CertificateCodec.SkipChars(text, pos);
					pos = text.Length;
				}
				else
				{
					result = result + CertificateCodec.SliceString(text, pos, eol);
					pos = eol + 2;
					if (!(pos >= text.Length || IsWhitespace(text[pos])))
						result = result + "\r\n";
				}
			}
			return result;
		}
	}
}
