/*
 * Cuts an expression string into tokens one call at a time, keeping a read position between calls.
 * NextToken groups digits, dots, '@' and letters into data tokens, turns a leading true or false
 * into "1" or "0", reads one- or two-character operators, and, when the target's low bit is set,
 * reads quoted strings with backslash escapes. GetTokenType reports the last token's kind: -1
 * none, 1 operator, 2 data, 3 string. An empty result means the input is used up.
 */
using System;
using System.Text;

namespace shared30f
{
	/// <summary>
	/// Splits an expression into operand, string and operator tokens.
	/// </summary>
	internal sealed class ExpressionTokenizer
	{
		public const int TARGET_ALL = -1;
		public const int TARGET_NUMERIC = 1;
		public const int TARGET_STRING = 2;
		public const int TARGET_BOOLEAN = 3;
		private const int PARSE_NONE = 0;
		private const int PARSE_STRINGS = 1;
		private const int PARSE_QUOTE = 2;
		private const int PARSE_CONSTANT = 3;
		private const int PARSE_DATA = 4;

		/// <summary>
		/// Index of the next character to read; it persists across NextToken calls.
		/// </summary>
		private int position;
		private int tokenType;

		public ExpressionTokenizer(string expression) : this(expression, 0) { }

		private int target = 0;
		private string expression;

		public ExpressionTokenizer(string expression, int target)
		{
			this.expression = expression;
			position = 0;
			tokenType = -1;
			this.target = target;
		}

		public string NextToken()
		{
			if (string.IsNullOrEmpty(expression))
				return expression; // nothing to do

			tokenType = -1;

			StringBuilder token = new StringBuilder();

			// 0 is outside quotes, 1 and 2 are inside single and double quotes, and 3 and 4 mean a
			// backslash was just seen there.
			int state = 0;
			while (position < expression.Length)
			{
				char c = expression[position];

				// Targets -1, 1 and 3 set this bit; with the default 0, quote characters fall
				// through to the operator branch.
				if ((target & PARSE_STRINGS) != 0)
				{
					if (state == 0)
					{
						if (c == '\'')
							state = 1;
						else if (c == '"')
							state = 2;
						if (state != 0)
						{
							++position;
							continue;
						}
					}
					else
					{
						// The character after a backslash is appended as is and the state drops
						// back, so \' does not close a single-quoted string.
						if (c == '\\' && state != 3 && state != 4)
							state = state == 1 ? 3 : 4;
						else if (state == 1 && c == '\'' || state == 2 && c == '"')
						{
							++position;
							if (tokenType == -1)
								tokenType = 3; // string
							return token.ToString();
						}
						else
						{
							if (state == 3)
								state = 1;
							if (state == 4)
								state = 2;
							token.Append(c);
						}
						++position;
						continue;
					}
				}

				// Skipping whitespace does not end the current token, so "1 2" comes out as "12".
				if (char.IsWhiteSpace(c))
				{
					// ignore whitespace
				}
				else if (char.IsDigit(c) || c == '.' || c == '@')
				{
					if (tokenType == -1)
						tokenType = 2; // data
					if (tokenType == 2)
					{
						// ".5" becomes "0.5".
						if (c == '.' && token.Length == 0)
							token.Append('0'); // precede '.' with '0'
						token.Append(c);
					}
					else if (tokenType == 1)
						return token.ToString(); // data begins after operator
				}
				else if (char.IsLetter(c))
				{
					if (tokenType == -1)
						tokenType = 2; // data
					if (token.Length > 0)
						token.Append(c);
					else if (Match("true"))
						return "1";
					else if (Match("false"))
						return "0";
					else
						token.Append(c);
				}
				else
				{
					if (tokenType == -1)
						tokenType = 1; // operator
					if (tokenType == 1)
					{
						token.Append(c);
						// For "a<=b", the first call returns "a" at '<' without consuming it; the
						// next call reads '<' and '=' and returns "<=".
						switch (c)
						{
							case '*': // '*' or '**'
								AppendIfNext(token, '*');
								break;
							case '<':
								AppendIfNext(token, '=');
								break;
							case '>':
								AppendIfNext(token, '=');
								break;
							case '=':
								// A lone '=' must be followed by '=', '~' or '#', or this throws.
								if (!(AppendIfNext(token, '=') || AppendIfNext(token, '~') || AppendIfNext(token, '#')))
									throw new IIj(position + 1, "Unknown operator.");
								break;
							case '!':
								AppendIfNext(token, '=');
								break;
							case '&':
								AppendIfNext(token, '&');
								break;
							case '|':
								AppendIfNext(token, '|');
								break;
						}
						// AppendIfNext already stepped onto a second character, so this moves past
						// the whole operator.
						++position;
						return token.ToString();
					}
					else if (tokenType == 2)
						return token.ToString(); // data ends
				}
				++position;
			}

			return token.ToString();
		}

		/// <summary>
		/// Only the position is rewound; GetTokenType still reports the last token until NextToken
		/// runs again.
		/// </summary>
		public void Reset()
		{
			position = 0;
		}

		public int GetPosition()
		{
			return position;
		}

		public int GetTokenType()
		{
			return tokenType;
		}

		private bool Match(string word)
		{
			int length = word.Length;
			// Compares case-insensitively, so "TRUE" also matches, and on a match it consumes the
			// word.
			if (expression.Length >= position + length &&
				expression.Substring(position, length).ToLower() == word.ToLower())
			{
				position += length;
				return true;
			}
			return false;
		}

		private bool AppendIfNext(StringBuilder token, char next)
		{
			if (position + 1 < expression.Length && expression[position + 1] == next)
			{
				token.Append(next);
				++position;
				return true;
			}
			return false;
		}

		public static void Dump(string s) // for debugging
		{
			try
			{
				ExpressionTokenizer tokenizer = new ExpressionTokenizer(s);
				string token;
				while (!string.IsNullOrEmpty(token = tokenizer.NextToken()))
					Console.WriteLine(token);
			}
			catch (IIj ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		internal sealed class TokenInfo
		{
			internal bool IsString;
			internal string Text;
			internal Gu Kind;

			internal TokenInfo()
			{
			}
		}
	}
}
