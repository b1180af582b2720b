namespace QuadeRix
{
	/// <summary>
	/// The tokens of one SEF line, as CodeSetParser reads them: each punctuation character is a
	/// token of its own, and every other run of non-blank characters is one token. At the end of
	/// the line the next token is "".
	/// </summary>
	internal partial class LineInfo
	{
		private const string Punctuation = "[]{}()=,;:@*+-/|#^%>!$&.~";

		private readonly string text;
		private readonly int lineNumber;
		private int position;

		internal LineInfo(string text, int lineNumber)
		{
			this.text = text ?? "";
			this.lineNumber = lineNumber;
		}

		internal static bool IsPunctuation(string token)
		{
			return token.Length == 1 && Punctuation.IndexOf(token[0]) >= 0;
		}

		/// <summary>A token that is neither empty nor punctuation.</summary>
		internal static bool IsValue(string token)
		{
			return token.Length > 0 && !IsPunctuation(token);
		}

		private int SkipBlanks()
		{
			while (position < text.Length && char.IsWhiteSpace(text[position]))
			{
				position++;
			}
			return position;
		}

		private int TokenEnd(int start)
		{
			if (start >= text.Length)
			{
				return start;
			}
			if (Punctuation.IndexOf(text[start]) >= 0)
			{
				return start + 1;
			}
			int end = start;
			while (end < text.Length && !char.IsWhiteSpace(text[end]) && Punctuation.IndexOf(text[end]) < 0)
			{
				end++;
			}
			return end;
		}

		internal string Peek()
		{
			int start = SkipBlanks();
			return text.Substring(start, TokenEnd(start) - start);
		}

		internal string Next()
		{
			int start = SkipBlanks();
			position = TokenEnd(start);
			return text.Substring(start, position - start);
		}

		/// <summary>The next non-blank character without taking it; '\0' at the end.</summary>
		internal char PeekChar()
		{
			int start = SkipBlanks();
			return start < text.Length ? text[start] : '\0';
		}

		internal char NextChar()
		{
			char c = PeekChar();
			if (c != '\0')
			{
				position++;
			}
			return c;
		}

		/// <summary>The text up to the stop character (taken, not returned), trimmed; '\0' reads to the end.</summary>
		internal string ReadTo(char stop)
		{
			int end = stop == '\0' ? -1 : text.IndexOf(stop, position);
			string part = end < 0 ? text.Substring(position) : text.Substring(position, end - position);
			position = end < 0 ? text.Length : end + 1;
			return part.Trim();
		}

		/// <summary>The text up to the next '+' or ',' (left for the caller), trimmed.</summary>
		internal string ReadTerm()
		{
			int end = text.IndexOfAny(new char[] { '+', ',' }, position);
			string part = end < 0 ? text.Substring(position) : text.Substring(position, end - position);
			position = end < 0 ? text.Length : end;
			return part.Trim();
		}

		internal bool AtEnd()
		{
			return SkipBlanks() >= text.Length;
		}

		internal void Expect(string token, string expected)
		{
			if (token != expected)
			{
				Fail("'" + expected + "' expected but '" + token + "' found.");
			}
		}

		internal void Require(string value, string name)
		{
			if (value == null || value.Length == 0)
			{
				Fail(name + " is missing.");
			}
		}

		internal void Fail(string message)
		{
			throw new ConnectionException(1000, "Error while parsing SEF file at line " + lineNumber + ": " + message);
		}
	}
}
