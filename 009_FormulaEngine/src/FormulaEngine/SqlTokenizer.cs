/*
 * Splits a SQL statement into ColumnSpec tokens on demand for the statement parsers. NextToken
 * skips whitespace, picks a reader from the first character and advances one shared position.
 * PeekToken runs NextToken and then restores the position and the last token. With expressionMode
 * set, arithmetic and comparison operators are matched before other token kinds and also end
 * identifiers and numbers. MarkPosition and ReadTrimmedSpan let a caller take raw text between two
 * points, and every syntax error goes through CreateError.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FormulaEngine
{
	public class SqlTokenizer
	{
		public SqlTokenizer(string inputString)
		{
			this.input = inputString;
			this.position = 0;
			this.markStart = 0;
			this.currentToken = ColumnSpec.Empty;
		}

		public string PeekText()
		{
			string result = this.NextToken().Value;
			return result;
		}

		public ColumnSpec LastToken()
		{
			ColumnSpec result = this.currentToken;
			return result;
		}

		/// <summary>
		/// Takes the input slice bounded by markStart and the current position and trims whitespace
		/// and semicolons from both ends.
		/// </summary>
		public string ReadTrimmedSpan()
		{
			int num = this.position;
			if (num > this.input.Length)
			{
				num--;
			}
			string text = TextHelper.Slice(this.input, this.markStart, num);
			string text2 = text;
			char[] trimChars = new char[]
			{
				' ',
				'\t',
				'\r',
				'\n',
				';'
			};
			string trimmed = text2.Trim(trimChars);
			text = trimmed;
			return text;
		}

		/// <summary>
		/// Skips whitespace first, so the mark lands on the next token's first character rather
		/// than on the spaces before it.
		/// </summary>
		public void MarkPosition()
		{
			this.SkipWhitespace();
			this.markStart = this.position;
		}

		public int GetPosition()
		{
			int result = this.position;
			return result;
		}

		/// <summary>
		/// End of input returns the empty token without error; only a non-empty token of another
		/// kind throws.
		/// </summary>
		public ColumnSpec ExpectIdentifier()
		{
			ColumnSpec token = this.NextToken();
			if (!token.IsEmpty() && token.Kind != ValueKind.Identifier)
			{
				throw this.CreateError(string.Concat(new object[]
				{
					"Expecting identifier but found ",
					token.Kind,
					" with value \"",
					token.Value,
					"\" instead."
				}));
			}
			return token;
		}

		/// <summary>
		/// Unlike ExpectIdentifier, end of input is an error here; the comparison itself is left to
		/// ColumnSpec.Matches.
		/// </summary>
		public void ExpectKeyword(string keyword)
		{
			ColumnSpec token = this.NextToken();
			if (token.IsEmpty())
			{
				throw this.CreateError("Expected \"" + keyword + "\" but found end of statement instead.");
			}
			if (!token.Matches(keyword))
			{
				throw this.CreateError(string.Concat(new object[]
				{
					"Expecting identifier \"",
					keyword,
					"\" but found ",
					token.Kind,
					" with value \"",
					token.Value,
					"\" instead."
				}));
			}
		}

		public void ExpectToken(string expected)
		{
			ColumnSpec token = this.NextToken();
			if (token.IsEmpty())
			{
				throw this.CreateError("Expected \"" + expected + "\" but found end of statement instead.");
			}
			if (!token.Equals(expected))
			{
				throw this.CreateError(string.Concat(new object[]
				{
					"Expecting token \"",
					expected,
					"\" but found ",
					token.Kind,
					" with value \"",
					token.Value,
					"\" instead."
				}));
			}
		}

		public ColumnSpec NextToken()
		{
			this.SkipWhitespace();
			ColumnSpec result;
			if (this.IsAtEnd())
			{
				this.currentToken = ColumnSpec.Empty;
				this.lastWasQuoted = false;
				result = ColumnSpec.Empty;
			}
			else
			{
				char c = this.CurrentChar();
				this.currentToken = ColumnSpec.Empty;
				this.lastWasQuoted = false;
				if (c == '?')
				{
					this.ReadChar();
					this.currentToken = ColumnSpec.Parameter;
				}
				else if (this.expressionMode && !(c == '/' && this.position + 1 < this.input.Length && this.input[this.position + 1] == '*') && (this.currentToken = this.TryReadOperator()) != ColumnSpec.Empty)
				{
					result = this.currentToken;
					return result;
				}
				else if (this.IsIdentifierStart(c))
				{
					this.currentToken = this.ReadIdentifier();
				}
				else if (this.IsStringStart(c))
				{
					this.currentToken = this.ReadString();
				}
				else if (char.IsDigit(c) || c == '-')
				{
					this.currentToken = this.ReadNumber();
				}
				else if (this.IsOperatorChar(c))
				{
					this.currentToken = this.ReadOperator();
				}
				else if (c == ';')
				{
					this.ReadChar();
					this.currentToken = ColumnSpec.Empty;
				}
				else if (c == '/' && this.PeekNextChar() == '*')
				{
					// The two reads step over "/" and "*", so ReadComment starts at the comment
					// body.
					char c2 = this.ReadChar();
					c2 = this.ReadChar();
					this.currentToken = this.ReadComment();
				}
				else
				{
					object[] array = new object[4];
					array[0] = "Unknown token ";
					array[1] = c;
					array[2] = " encountered during parsing at position ";
					array[3] = this.position;
					throw this.CreateError(string.Concat(array));
				}
				result = this.currentToken;
			}
			return result;
		}

		/// <summary>
		/// The position and token are restored afterwards, so the next NextToken reads the same
		/// token again.
		/// </summary>
		public ColumnSpec PeekToken()
		{
			int num = this.position;
			ColumnSpec previous = this.currentToken;
			ColumnSpec result = this.NextToken();
			this.position = num;
			this.currentToken = previous;
			return result;
		}

		/// <summary>
		/// Position moves past the matched text only on a match; otherwise it is untouched, so the
		/// later branches of NextToken can read the character.
		/// </summary>
		private ColumnSpec TryReadOperator()
		{
			ColumnSpec token = this.MatchOperatorAt(this.position);
			ColumnSpec result;
			if (token != ColumnSpec.Empty)
			{
				this.currentToken = token;
				this.position += token.Value.Length;
				result = this.currentToken;
			}
			else
			{
				result = ColumnSpec.Empty;
			}
			return result;
		}

		/// <summary>
		/// First match wins in Operators order, so two-character operators such as "&gt;=" are
		/// listed before their one-character prefixes and are returned whole.
		/// </summary>
		private ColumnSpec MatchOperatorAt(int index)
		{
			string[] operators = SqlTokenizer.Operators;
			ColumnSpec result;
			for (int i = 0; i < operators.Length; i++)
			{
				string text = operators[i];
				if (index < this.input.Length && TextHelper.Tail(this.input, index).StartsWith(text))
				{
					result = new ColumnSpec(text, ValueKind.Operator);
					return result;
				}
			}
			result = ColumnSpec.Empty;
			return result;
		}

		internal static string ToSql(ColumnSpec token)
		{
			string result = SqlTokenizer.FormatToken(token, SqlNameFormatter.Default);
			return result;
		}

		/// <summary>
		/// Identifiers go through the formatter. List, Number, Boolean and Expression values are
		/// written as they stand. Every other kind becomes a single-quoted literal in which each
		/// backslash and single quote gets a backslash before it, so O'Brien becomes 'O\'Brien'.
		/// </summary>
		internal static string FormatToken(ColumnSpec token, SqlNameFormatter formatter)
		{
			string result;
			switch (token.Kind)
			{
			case ValueKind.Identifier:
				result = SqlTokenizer.FormatText(token.Value, formatter);
				return result;
			case ValueKind.List:
			case ValueKind.Number:
			case ValueKind.Boolean:
			case ValueKind.Expression:
				result = token.Value;
				return result;
			}
			string text = token.Value;
			StringBuilder stringBuilder = new StringBuilder("'");
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' || c == '\'')
				{
					stringBuilder.Append('\\');
				}
				stringBuilder.Append(c);
			}
			stringBuilder.Append("'");
			result = stringBuilder.ToString();
			return result;
		}

		/// <summary>
		/// A bare "*" is returned as is, so it never reaches FormatName.
		/// </summary>
		internal static string FormatText(string value, SqlNameFormatter formatter)
		{
			string text = value.Trim();
			string result;
			if (text != "*")
			{
				result = formatter.FormatName(text);
			}
			else
			{
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Reads one character at a time and steps back onto the first non-whitespace one.
		/// </summary>
		private void SkipWhitespace()
		{
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				if (!char.IsWhiteSpace(c))
				{
					this.Rewind();
					break;
				}
			}
		}

		/// <summary>
		/// Quoted forms ([x], "x", `x`) lose their delimiters. An unquoted name stops at whitespace
		/// or a terminator, and a '.' reads the rest recursively and joins it, so dbo.Orders is one
		/// token. Bare null, true and false become Null and Boolean tokens. After a quoted part, a
		/// directly following identifier is appended: [dbo].[T] reads "dbo", then ".T", giving
		/// "dbo.T".
		/// </summary>
		private ColumnSpec ReadIdentifier()
		{
			char c = this.CurrentChar();
			bool quoted = false;
			ColumnSpec token = null;
			if (c == '[')
			{
				token = new ColumnSpec(this.ReadBracketQuoted(), true, ValueKind.Identifier);
				quoted = true;
			}
			else if (c == '"')
			{
				token = new ColumnSpec(this.ReadDoubleQuoted(), true, ValueKind.Identifier);
				quoted = true;
			}
			else if (c == '`')
			{
				token = new ColumnSpec(this.ReadBacktickQuoted(), true, ValueKind.Identifier);
				quoted = true;
			}
			else if (c == '*')
			{
				token = new ColumnSpec(string.Concat(this.ReadChar()), ValueKind.Identifier);
				quoted = true;
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				string text = "";
				while (!this.IsAtEnd())
				{
					c = this.ReadChar();
					if (char.IsWhiteSpace(c))
					{
						this.Rewind();
						break;
					}
					if (c == '.')
					{
						ColumnSpec rest = this.ReadIdentifier();
						text = rest.Value;
						stringBuilder.Append(c);
						if (text.Length > 0)
						{
							stringBuilder.Append(text);
						}
						break;
					}
					if (this.IsIdentifierTerminator(c))
					{
						this.Rewind();
						break;
					}
					stringBuilder.Append(c);
				}
				string text2 = stringBuilder.ToString();
				if (TextHelper.EqualsIgnoreCase(text2, "null"))
				{
					token = ColumnSpec.Null;
				}
				else if (TextHelper.EqualsIgnoreCase(text2, "true") || TextHelper.EqualsIgnoreCase(text2, "false"))
				{
					token = new ColumnSpec(text2.ToLower(), ValueKind.Boolean);
				}
				else
				{
					token = new ColumnSpec(text2, ValueKind.Identifier);
				}
			}
			while (quoted && !this.IsAtEnd() && this.IsIdentifierStart(this.CurrentChar()) && token.Kind == ValueKind.Identifier)
			{
				ColumnSpec next = this.ReadIdentifier();
				token = new ColumnSpec(token.Value + next.Value, ValueKind.Identifier);
			}
			return token;
		}

		/// <summary>
		/// Quoted forms go to ReadBracketQuoted, which takes the closing quote from the opening
		/// one. Unquoted text such as #abc runs until whitespace, which is consumed, or a
		/// terminator, which is left for the next token. If nothing is read, the result is the
		/// empty token.
		/// </summary>
		private ColumnSpec ReadString()
		{
			char c = this.CurrentChar();
			ColumnSpec result;
			if (c == '\'' || c == '"')
			{
				result = new ColumnSpec(this.ReadBracketQuoted(), true, ValueKind.String);
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				while (!this.IsAtEnd())
				{
					c = this.ReadChar();
					if (char.IsWhiteSpace(c))
					{
						break;
					}
					if (this.IsStringTerminator(c))
					{
						this.Rewind();
						break;
					}
					stringBuilder.Append(c);
				}
				result = ((stringBuilder.Length > 0) ? new ColumnSpec(stringBuilder.ToString(), ValueKind.String) : ColumnSpec.Empty);
			}
			return result;
		}

		/// <summary>
		/// Collects characters until ',', ')', '=', ';' or whitespace; text that the number parser
		/// rejects is kept as a String token.
		/// </summary>
		private ColumnSpec ReadNumber()
		{
			ColumnSpec token = ColumnSpec.Empty;
			StringBuilder stringBuilder = new StringBuilder();
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				// Delimiters are pushed back for the next token, while a whitespace character is
				// simply consumed.
				if (c == ',' || c == ')' || c == '=' || c == ';')
				{
					this.Rewind();
					break;
				}
				if (char.IsWhiteSpace(c))
				{
					break;
				}
				stringBuilder.Append(c);
				// In expression mode the number ends as soon as an operator follows, so "3+4"
				// yields "3" and leaves "+" for the next call.
				if (this.expressionMode && this.PeekToken().Kind == ValueKind.Operator)
				{
					break;
				}
			}
			if (stringBuilder.Length > 0)
			{
				try
				{
					double num = NumberParser.ToDouble(stringBuilder.ToString(), 0.0);
					token = new ColumnSpec(stringBuilder.ToString(), ValueKind.Number);
				}
				catch (Exception)
				{
					token = new ColumnSpec(stringBuilder.ToString(), ValueKind.String);
				}
			}
			ColumnSpec result = token;
			return result;
		}

		private ColumnSpec ReadComment()
		{
			ColumnSpec token = ColumnSpec.Empty;
			StringBuilder stringBuilder = new StringBuilder();
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				if (c == '*' && this.CurrentChar() == '/')
				{
					char c2 = this.ReadChar();
					break;
				}
				stringBuilder.Append(c);
			}
			if (stringBuilder.Length > 0)
			{
				token = new ColumnSpec(stringBuilder.ToString(), ValueKind.Comment);
			}
			ColumnSpec result = token;
			return result;
		}

		/// <summary>
		/// Reads one character and, for ! &lt; &gt; =, a second one. The pairs !=, &lt;&gt;, &lt;=,
		/// &gt;= and == are returned whole; otherwise the second character is pushed back, so
		/// "&lt;5" gives "&lt;".
		/// </summary>
		private ColumnSpec ReadOperator()
		{
			ColumnSpec result;
			if (this.IsAtEnd())
			{
				result = ColumnSpec.Empty;
			}
			else
			{
				char c = this.ReadChar();
				if ((c == '!' || c == '<' || c == '>' || c == '=') && !this.IsAtEnd())
				{
					char c2 = this.ReadChar();
					if (c == '!' && c2 == '=')
					{
						result = new ColumnSpec(c.ToString() + c2, ValueKind.Operator);
						return result;
					}
					if (c == '<' && c2 == '>')
					{
						result = new ColumnSpec(c.ToString() + c2, ValueKind.Operator);
						return result;
					}
					if (c == '<' && c2 == '=')
					{
						result = new ColumnSpec(c.ToString() + c2, ValueKind.Operator);
						return result;
					}
					if (c == '>' && c2 == '=')
					{
						result = new ColumnSpec(c.ToString() + c2, ValueKind.Operator);
						return result;
					}
					if (c == '=' && c2 == '=')
					{
						result = new ColumnSpec(c.ToString() + c2, ValueKind.Operator);
						return result;
					}
					this.Rewind();
				}
				result = new ColumnSpec(c.ToString(), ValueKind.Operator);
			}
			return result;
		}

		private string ReadDoubleQuoted()
		{
			this.ReadChar();
			char quote = '"';
			this.lastWasQuoted = true;
			string result = this.ReadQuoted(quote);
			return result;
		}

		private string ReadBacktickQuoted()
		{
			this.ReadChar();
			char quote = '`';
			this.lastWasQuoted = true;
			string result = this.ReadQuoted(quote);
			return result;
		}

		/// <summary>
		/// Reads the opening character itself. A single or double quote closes with the same
		/// character; anything else closes with ']'.
		/// </summary>
		private string ReadBracketQuoted()
		{
			char c = this.ReadChar();
			char quote = ']';
			if (c == '"' || c == '\'')
			{
				quote = c;
			}
			this.lastWasQuoted = true;
			return this.ReadQuoted(quote);
		}

		/// <summary>
		/// num is the opening quote's position, kept for the error message. A backslash makes the
		/// next character literal. Inside single quotes a doubled quote stands for one: in 'it''s'
		/// the first quote of the pair is appended and sets pendingQuote, the second is skipped and
		/// clears it, giving it's. Reaching the end without a closing quote throws.
		/// </summary>
		private string ReadQuoted(char quote)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int num = this.position - 1;
			bool found = false;
			bool escaped = false;
			bool pendingQuote = false;
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				if (escaped)
				{
					stringBuilder.Append(c);
					escaped = false;
				}
				else if (c == quote)
				{
					if (quote == '\'' && !this.IsAtEnd() && (this.CurrentChar() == '\'' || pendingQuote))
					{
						if (!pendingQuote)
						{
							stringBuilder.Append(c);
						}
						pendingQuote = !pendingQuote;
					}
					else
					{
						found = true;
						break;
					}
				}
				else if (c == '\\')
				{
					escaped = true;
				}
				else
				{
					stringBuilder.Append(c);
				}
			}
			if (!found)
			{
				object[] array = new object[4];
				array[0] = "Could not find expected closing quote character ";
				array[1] = quote;
				array[2] = " matching the one found at position ";
				array[3] = num;
				throw this.CreateError(string.Concat(array));
			}
			string result = stringBuilder.ToString();
			return result;
		}

		private char CurrentChar()
		{
			char result = this.input[this.position];
			return result;
		}

		private bool IsStringTerminator(char value)
		{
			bool result;
			if (char.IsLetterOrDigit(value))
			{
				result = false;
			}
			else if (this.IsStringStart(value))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// In expression mode a character that begins an operator ends the name, so a-b splits into
		/// a, -, b. Otherwise only characters other than letters, digits and $@:_-#.* end it, so
		/// a-b stays one identifier.
		/// </summary>
		private bool IsIdentifierTerminator(char value)
		{
			bool result;
			if (char.IsLetterOrDigit(value))
			{
				result = false;
			}
			else if (this.expressionMode && this.MatchOperatorAt(this.position - 1).Kind == ValueKind.Operator)
			{
				result = true;
			}
			else
			{
				result = ("$@:_-#.*".IndexOf(value) < 0);
			}
			return result;
		}

		private bool IsIdentifierStart(char value)
		{
			bool result;
			if (char.IsLetter(value))
			{
				result = true;
			}
			else if (value == '"')
			{
				result = true;
			}
			else
			{
				result = ("$@:_[*`.".IndexOf(value) >= 0);
			}
			return result;
		}

		private bool IsStringStart(char value)
		{
			bool result;
			if (char.IsLetter(value))
			{
				result = true;
			}
			else if (value == '#')
			{
				result = true;
			}
			else
			{
				result = (value == '\'' || value == '"');
			}
			return result;
		}

		/// <summary>
		/// '*' and '.' are also identifier starts, and NextToken tests IsIdentifierStart first, so
		/// through this check only ! &lt; = &gt; ( ) and comma reach ReadOperator.
		/// </summary>
		private bool IsOperatorChar(char value)
		{
			bool result = "!<=>()*,.".IndexOf(value) >= 0;
			return result;
		}

		public bool IsAtEnd()
		{
			bool result = this.position >= this.input.Length;
			return result;
		}

		/// <summary>
		/// Steps forward one character, reads the one after it, then steps back, leaving position
		/// unchanged.
		/// </summary>
		private char PeekNextChar()
		{
			this.ReadChar();
			char result = this.CurrentChar();
			this.Rewind();
			return result;
		}

		/// <summary>
		/// Reading past the end raises the Malformed SQL error instead of returning a character.
		/// </summary>
		private char ReadChar()
		{
			if (this.IsAtEnd())
			{
				throw this.CreateError("Tried to read from input text when it was ended.");
			}
			char result = this.input[this.position++];
			return result;
		}

		/// <summary>
		/// Within this class it is always called right after a ReadChar, to un-read that character.
		/// </summary>
		internal void Rewind()
		{
			this.position--;
		}

		internal void SeekTo(int index)
		{
			this.position = index;
		}

		/// <summary>
		/// Throws the exception itself instead of returning it, so a caller's throw statement is
		/// never reached. The message includes the whole input statement.
		/// </summary>
		public Exception CreateError(string message)
		{
			string text = "Malformed SQL Statement: " + message + "\r\nStatement: " + this.input;
			throw new Exception(text);
		}

		private string input;

		private int position;

		private ColumnSpec currentToken;

		private bool lastWasQuoted;

		private int markStart;

		/// <summary>
		/// Switches NextToken, ReadNumber and IsIdentifierTerminator to operator-aware rules.
		/// </summary>
		internal bool expressionMode;

		internal int unusedCounter = 0;

		private static string[] Operators = new string[]
		{
			"+",
			"-",
			"*",
			"/",
			">=",
			"<=",
			">",
			"<",
			"==",
			"!="
		};
	}
}
