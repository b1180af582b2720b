/*
 * Splits a line of text into space-separated tokens. A token can be a bare word, a double-quoted
 * string with backslash escapes, a parenthesised group kept whole with its parentheses, or a {N}
 * prefix followed by CRLF and then N characters. The constructor sets a read position and an end
 * limit, optionally trimming one outer pair of parentheses. Each ReadToken call advances the
 * position until HasMoreTokens turns false. Static helpers unescape and quote strings.
 */
using System;

namespace QuadeRix
{
	internal sealed class TokenReader2
	{
		/// <summary>
		/// Removes at most one leading '(' and one trailing ')'. The stop &gt; start check keeps
		/// "(" from being trimmed twice, so it yields an empty string.
		/// </summary>
		private static string StripParentheses(string a)
		{
			int start = 0;
			bool flag = start < a.Length && a[start] == OpenParen;
			if (flag)
			{
				start++;
			}
			int stop = a.Length;
			flag = stop > start && a[stop - 1] == CloseParen;
			if (flag)
			{
				stop--;
			}
			return EncodingHelper.Substring(a, start, stop);
		}

		internal TokenReader2(string a) : this(a, false)
		{
		}

		/// <summary>
		/// With stripParentheses, a leading '(' moves the start position and a trailing ')' lowers
		/// end, so "(a b)" reads as the tokens a and b.
		/// </summary>
		internal TokenReader2(string a, bool stripParentheses)
		{
			this.cursor = new EncryptedContentInfo.OidContext();
			int k = 0;
			this.cursor.length = k;
			this.cursor.oid = a;
			this.end = a.Length;
			bool flag = stripParentheses && this.end > 0;
			if (flag)
			{
				bool flag2 = a[0] == OpenParen;
				if (flag2)
				{
					this.cursor.length++;
				}
				flag2 = a[this.end - 1] == CloseParen;
				if (flag2)
				{
					this.end--;
				}
			}
		}

		internal string ReadNextToken()
		{
			return this.ReadToken(true);
		}

		internal string ReadToken(bool option)
		{
			bool flag = !this.HasMoreTokens();
			string result;
			if (flag)
			{
				result = "";
			}
			else
			{
				try
				{
					int start = this.cursor.length;
					char c = this.cursor.oid[this.cursor.length++];
					while (c == Space)
					{
						c = this.cursor.oid[this.cursor.length++];
					}
					string token;
					// Literal example: for "{5}\r\nhello x", close is 2 and size is 5. The
					// position becomes 2+1+2+5 = 10, the token is characters 5 to 9 ("hello"), and
					// the space at 10 is skipped.
					if (c == OpenBrace)
					{
						int close = this.cursor.oid.IndexOf(CloseBrace, this.cursor.length);
						int size = EncodingHelper.ParseIntOrThrow(EncodingHelper.Substring(this.cursor.oid, start + 1, close));
						this.cursor.length = close + 1 + NewLine.Length + size;
						int stop = this.cursor.length;
						bool flag3 = this.cursor.length < this.end && this.cursor.oid[this.cursor.length] == Space;
						if (flag3)
						{
							this.cursor.length++;
						}
						token = EncodingHelper.Substring(this.cursor.oid, close + 1 + NewLine.Length, stop);
					}
					else if (c == Quote)
					{
						TextBuffer3 buffer = new TextBuffer3();
						// AppendUnescaped stops at the closing quote, and adding 2 steps over that
						// quote and the separating space.
						this.cursor.length = TokenReader2.AppendUnescaped(this.cursor.oid, this.cursor.length, buffer) + 2;
						token = buffer.ToText();
					}
					else if (c == OpenParen)
					{
						// Scans to the matching ')' by counting nesting depth. Quoted strings and
						// brace literals are skipped whole, so parentheses inside them are not
						// counted.
						int depth = 1;
						while (this.cursor.length < this.end)
						{
							switch (this.cursor.oid[this.cursor.length++])
							{
							case Quote:
								this.cursor.length = this.cursor.oid.IndexOf(Quote, this.cursor.length);
								// A quote preceded by a backslash is escaped, so the search moves
								// on to the next quote.
								while (this.cursor.oid[this.cursor.length - 1] == Backslash)
								{
									this.cursor.length = this.cursor.oid.IndexOf(Quote, this.cursor.length + 1);
								}
								this.cursor.length++;
								break;
							case OpenBrace:
							{
								int close = this.cursor.oid.IndexOf(CloseBrace, this.cursor.length);
								int size = EncodingHelper.ParseIntOrThrow(EncodingHelper.Substring(this.cursor.oid, this.cursor.length, close));
								this.cursor.length = close + 1 + NewLine.Length + size;
								break;
							}
							case OpenParen:
								depth++;
								break;
							case CloseParen:
								depth--;
								break;
							}
							bool flag6 = depth == 0;
							if (flag6)
							{
								break;
							}
						}
						int stop = this.cursor.length;
						bool flag7 = this.cursor.length < this.end && this.cursor.oid[this.cursor.length] == Space;
						if (flag7)
						{
							this.cursor.length++;
						}
						token = EncodingHelper.Substring(this.cursor.oid, start, stop);
					}
					else
					{
						// A bare word ends at the next space. If there is none, IndexOf gives -1,
						// the position becomes 0 and is then set to end+1, so the token runs to
						// end and HasMoreTokens turns false.
						this.cursor.length = this.cursor.oid.IndexOf(Space, this.cursor.length) + 1;
						bool flag8 = this.cursor.length == 0;
						if (flag8)
						{
							this.cursor.length = this.end + 1;
						}
						token = EncodingHelper.Substring(this.cursor.oid, start, this.cursor.length - 1);
					}
					result = token;
				}
				catch (Exception)
				{
					// Any failure, such as an unparsable literal size or an index past the string,
					// consumes the rest of the input.
					this.cursor.length = this.end;
					result = "";
				}
			}
			return result;
		}

		internal string ReadQuotedString()
		{
			bool flag = !this.HasMoreTokens();
			string result;
			if (flag)
			{
				result = "";
			}
			else
			{
				try
				{
					// Ignores the read position. It finds the last quote in the whole text and the
					// nearest earlier quote not preceded by a backslash, then returns the text
					// between them still escaped.
					int last = this.cursor.oid.LastIndexOf(Quote);
					int first = this.cursor.oid.LastIndexOf(Quote, last - 1);
					while (this.cursor.oid[first - 1] == Backslash)
					{
						first = this.cursor.oid.LastIndexOf(Quote, first - 1);
					}
					result = EncodingHelper.Substring(this.cursor.oid, first + 1, last);
				}
				catch (Exception)
				{
					result = "";
				}
			}
			return result;
		}

		/// <summary>
		/// Copies characters from index b into buffer up to the first unescaped quote and returns
		/// that quote's index, or a.Length if there is none. \" and \\ keep only their second
		/// character; a backslash before any other character stays, so a\"b\\c\x gives a"b\c\x.
		/// </summary>
		internal static int AppendUnescaped(string a, int b, TextBuffer3 buffer)
		{
			while (b < a.Length)
			{
				char c = a[b];
				bool flag = c == Quote;
				if (flag)
				{
					break;
				}
				flag = (c == Backslash && b < a.Length - 1);
				if (flag)
				{
					b++;
					char c2 = a[b];
					bool flag2 = c2 != Quote && c2 != Backslash;
					if (flag2)
					{
						buffer.AppendChar(c);
					}
					c = c2;
				}
				buffer.AppendChar(c);
				b++;
			}
			return b;
		}

		internal static string QuoteString(string a, bool keepOuterQuotes)
		{
			TextBuffer3 buffer = new TextBuffer3();
			int i = 0;
			while (i < a.Length)
			{
				char c = a[i];
				bool flag = c == Backslash || c == Quote;
				if (flag)
				{
					// With keepOuterQuotes set, a quote or backslash in the first or last position
					// is dropped rather than escaped. So "x" comes back as "x", while inner quotes
					// still get backslashes.
					flag = (!keepOuterQuotes || (i != 0 && i + 1 != a.Length));
					if (flag)
					{
						buffer.AppendChar(Backslash);
						buffer.AppendChar(c);
					}
				}
				else
				{
					buffer.AppendChar(c);
				}
				i++;
			}
			return "\"" + buffer.ToText() + "\"";
		}

		internal bool HasMoreTokens()
		{
			return this.cursor.length < this.end;
		}

		public const string NewLine = "\r\n";

		private const char OpenParen = '(';

		private const char CloseParen = ')';

		private const char Space = ' ';

		private const char OpenBrace = '{';

		private const char CloseBrace = '}';

		private const char Quote = '"';

		private const char Backslash = '\\';

		/// <summary>
		/// Exclusive limit for the read position; it is one less than the text length when a
		/// trailing ')' was stripped.
		/// </summary>
		private int end;

		/// <summary>
		/// Holds the text being read in oid and the current read position in length.
		/// </summary>
		private EncryptedContentInfo.OidContext cursor;
	}
}
