/*
 * Tokenizes one SQL statement held in a string, using a single read position that every reader
 * method advances one character at a time. NextToken skips leading characters, picks a reader from
 * the first remaining character and records the result as the current token. PeekToken runs the
 * same path and then restores the position and the current token. The Expect methods wrap
 * NextToken and throw a formatted syntax error on a mismatch or on a premature end. MarkPosition
 * and ReadTrimmedSegment work as a pair to recover raw statement text, and the static Render
 * methods turn tokens back into SQL through an SqlParameterFormatter.
 */
using System;
using System.Data.SQLite;
using System.Data.Common;

namespace SqliteOpsx
{
	public class SqlParser
	{
		/// <summary>
		/// Full statement text; only the constructor assigns it, and every syntax error message
		/// includes it.
		/// </summary>
		private string sql;
		/// <summary>
		/// Index of the next character to read; sql.Length means end of input. StepBack and
		/// SetPosition move it without any bounds check.
		/// </summary>
		private int position;
		private Token currentToken;
		/// <summary>
		/// Set true by the quoted readers; NextToken resets it to false before each read.
		/// </summary>
		private bool lastQuoted;
		/// <summary>
		/// Start index recorded by MarkPosition and used by ReadTrimmedSegment.
		/// </summary>
		private int segmentStart;
		internal int ParseDepth = 0;
		private static string[] operators = new string[]
		{
			"+",
			"-",
			"*",
			"/",
			">",
			"<",
			"==",
			">=",
			"<=",
			"!="
		};

		public SqlParser(string text)
		{
			sql = text;
			position = 0;
			segmentStart = 0;
			// Until the first NextToken call, GetCurrentToken returns Token.Empty.
			currentToken = Token.Empty;
		}

		public string NextTokenText()
		{
			string text = NextToken().Text;
			return text;
		}

		public Token GetCurrentToken()
		{
			return this.currentToken;
		}

		public string ReadTrimmedSegment()
		{
			int num = position;
			// A position beyond the text end, which SetPosition can produce, is pulled back by one
			// before slicing.
			if (num > sql.Length)
			{
				num--;
			}
			string text = KeywordComparer.Substring(sql, segmentStart, num);
			// Leading and trailing spaces, tabs, CR, LF and semicolons are stripped, so a segment
			// ending in ';' comes back without it.
			text = text.Trim(new char[]
			{
				' ',
				'\t',
				'\r',
				'\n',
				';'
			});
			return text;
		}

		public void MarkPosition()
		{
			// Skipping first makes the segment begin where the next token begins, not on the
			// characters SkipWhitespace passes over.
			this.SkipWhitespace();
			segmentStart = position;
		}

		public int GetPosition()
		{
			return position;
		}

		public Token ExpectIdentifier()
		{
			Token token = NextToken();
			Token result;
			// End of input is accepted and returned as Token.Empty, so callers must test IsEmpty
			// themselves; any other non-identifier kind throws.
			if (token.IsEmpty() || token.Kind == TokenKind.Identifier)
			{
				result = token;
			}
			else
			{
				throw CreateSyntaxError(ErrorFactory.Format("Expected identifier but found {0} with value {1} instead.", new object[]
				{
					token.Kind,
					token.Text
				}));
			}
			return result;
		}

		public void ExpectKeyword(string keyword)
		{
			Token token = NextToken();
			// End of input gets its own message, which names the keyword that was expected.
			if (token.IsEmpty())
			{
				throw CreateSyntaxError(ErrorFactory.Format("Expected {0} but statement ended prematurely.", new object[]
				{
					keyword
				}));
			}
			if (!token.IsKeyword(keyword))
			{
				throw CreateSyntaxError(ErrorFactory.Format("Expected identifier but found {0} with value {1} instead.", new object[]
				{
					token.Kind,
					token.Text
				}));
			}
		}

		public void ExpectToken(string expected)
		{
			Token token = NextToken();
			if (token.IsEmpty())
			{
				throw CreateSyntaxError(ErrorFactory.Format("Expected {0} but statement ended prematurely.", new object[]
				{
					expected
				}));
			}
			// The comparison is delegated to DriverDescriptor.EqualsWithMask; a rejected token
			// throws with the expected text, the kind that was found and its text.
			if (!DriverDescriptor.EqualsWithMask(token, expected, 474, 476))
			{
				throw CreateSyntaxError(ErrorFactory.Format("Expected token {0} but found {1} with value {2} instead.", new object[]
				{
					expected,
					token.Kind,
					token.Text
				}));
			}
		}

		public Token NextToken()
		{
			this.SkipWhitespace();
			Token result;
			if (this.IsAtEnd())
			{
				// End of input yields Token.Empty, the same value a ';' produces, so callers
				// reading the current token cannot tell the two apart.
				this.currentToken = Token.Empty;
				this.lastQuoted = false;
				result = Token.Empty;
			}
			else
			{
				char valueChar = this.PeekChar();
				this.currentToken = Token.Empty;
				this.lastQuoted = false;
				// An N directly before a single quote is consumed and the quote's branch is used,
				// so N'abc' reads as the literal abc; any other N is stepped back and read as an
				// identifier start.
				if (valueChar == 'N')
				{
					this.ReadChar();
					char c = this.PeekChar();
					if (c == '\'')
					{
						valueChar = c;
					}
					else
					{
						this.StepBack();
					}
				}
				if (valueChar == '?')
				{
					this.ReadChar();
					this.currentToken = Token.Placeholder;
				}
				else
				{
					// '*' and '.' are in IsIdentifierStart's list, so they are read here and never
					// reach ReadOperator.
					if (this.IsIdentifierStart(valueChar))
					{
						this.currentToken = this.ReadIdentifier();
					}
					else
					{
						// Single-quoted strings reach this branch because the single quote is not
						// in IsIdentifierStart's list, while double-quoted text was already read
						// as an identifier above.
						if (this.IsLiteralStart(valueChar))
						{
							this.currentToken = this.ReadLiteral();
						}
						else
						{
							// A leading '-' always goes to ReadNumber; if the collected text does
							// not parse as a number, the token comes back as a Literal.
							if (MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.IsDigitChar(valueChar, 944, 901) || valueChar == '-')
							{
								this.currentToken = this.ReadNumber();
							}
							else
							{
								// Of the operator characters, only '!', '<', '=', '>', '(', ')'
								// and ',' can reach this test, since '*' and '.' were taken as
								// identifier starts.
								if (this.IsOperatorChar(valueChar))
								{
									this.currentToken = this.ReadOperator();
								}
								else
								{
									// A ';' is consumed and yields Token.Empty, so callers see the
									// statement as ended; later calls continue with any text after
									// it.
									if (valueChar == ';')
									{
										this.ReadChar();
										this.currentToken = Token.Empty;
									}
									else
									{
										if (valueChar == '/' && this.PeekNextChar() == '*')
										{
											char c = this.ReadChar();
											c = this.ReadChar();
											this.currentToken = this.ReadComment();
										}
										else
										{
											if (valueChar == '{')
											{
												this.ReadChar();
												this.currentToken = Token.OpenBrace;
											}
											else
											{
												if (valueChar == '}')
												{
													this.ReadChar();
													this.currentToken = Token.CloseBrace;
												}
												else
												{
													// Any other character, including a '/' not followed
													// by '*', stops tokenizing with an error naming the
													// character and its position.
													throw CreateSyntaxError(ErrorFactory.Format("Unknown token {0} encountered during parsing at position {1}", new object[]
													{
														valueChar,
														position
													}));
												}
											}
										}
									}
								}
							}
						}
					}
				}
				result = this.currentToken;
			}
			return result;
		}

		public Token PeekToken()
		{
			int num = position;
			Token token = currentToken;
			Token result = NextToken();
			// Position and current token are restored, so the next NextToken reads the same token
			// again.
			position = num;
			currentToken = token;
			return result;
		}

		internal static string RenderToken(Token token, SqlParameterFormatter formatter)
		{
			string result;
			switch (token.Kind)
			{
			case TokenKind.Identifier:
				result = SqlParser.RenderIdentifier(token.Text, formatter);
				break;
			case TokenKind.Group:
			case TokenKind.Number:
			case TokenKind.Boolean:
			case TokenKind.Null:
				// These kinds are written back as their raw text, without quoting.
				result = token.Text;
				break;
			// Every other kind, such as Literal, is written as a single-quoted string in which
			// each backslash and each single quote is written twice: O'Neil becomes 'O''Neil' and
			// a\b becomes 'a\\b'.
			default:
				string text = token.Text;
				SqlBuilder builder = new SqlBuilder("'");
				for (int index = 0; index < text.Length; index++)
				{
					char c = text[index];
					if (c == '\\')
					{
						builder.Append('\\');
					}
					else
					{
						if (c == '\'')
						{
							builder.Append('\'');
						}
					}
					builder.Append(c);
				}
				builder.Append("'");
				result = builder.ToString();
				break;
			}
			return result;
		}

		internal static string RenderIdentifier(string value, SqlParameterFormatter formatter)
		{
			string text = value.Trim();
			string result;
			// SqliteSyntaxException.r decides, from the trimmed text and "*", whether the name
			// goes through formatter.FormatParameter or is returned trimmed as it is.
			if (Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.r(text, "*", 742, 674))
			{
				result = formatter.FormatParameter(text);
			}
			else
			{
				result = text;
			}
			return result;
		}

		private void SkipWhitespace()
		{
			// Consumes characters while SqliteDataAdapter.G accepts them, then steps back onto the
			// first rejected one, leaving position on it or at the end.
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				if (!Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.G(c, 310, 351))
				{
					this.StepBack();
					break;
				}
			}
		}

		private Token ReadIdentifier()
		{
			char c = this.PeekChar();
			bool flag = false;
			Token token = null;
			// The quoted forms [..], ".." and `..` and a lone '*' set flag, which later lets
			// directly following identifier text be joined on.
			if (c == '[')
			{
				token = new Token(this.ReadBracketQuoted(), true, TokenKind.Identifier);
				flag = true;
			}
			else
			{
				if (c == '"')
				{
					token = new Token(this.ReadDoubleQuoted(), true, TokenKind.Identifier);
					flag = true;
				}
				else
				{
					if (c == '`')
					{
						token = new Token(this.ReadBacktickQuoted(), true, TokenKind.Identifier);
						flag = true;
					}
					else
					{
						if (c == '*')
						{
							token = new Token("" + this.ReadChar(), TokenKind.Identifier);
							flag = true;
						}
						else
						{
							SqlBuilder builder = new SqlBuilder();
							string suffix = "";
							// Unquoted names run until G accepts a character, a terminator
							// appears, or a '.' hands the rest to a recursive read.
							while (!this.IsAtEnd())
							{
								c = this.ReadChar();
								if (Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.G(c, 35, 74))
								{
									this.StepBack();
									break;
								}
								// For main.users, "main" is collected, the '.' triggers a
								// recursive read of "users", and the loop stops with "main.users".
								if (c == '.')
								{
									Token part = this.ReadIdentifier();
									suffix = part.Text;
									builder.Append(c);
									if (suffix.Length > 0)
									{
										builder.Append(suffix);
									}
									break;
								}
								if (this.IsIdentifierTerminator(c))
								{
									this.StepBack();
									break;
								}
								builder.Append(c);
							}
							if (builder.GetLength() <= 0)
							{
								token = Token.Empty;
							}
							string text = builder.ToString();
							// null, true and false match in any letter case; null yields the
							// shared Token.Null, and true or false a Boolean token whose text
							// comes from SqliteCommand.f.
							if (KeywordComparer.EqualsIgnoreCase(text, "null"))
							{
								token = Token.Null;
							}
							else
							{
								if (KeywordComparer.EqualsIgnoreCase(text, "true") || KeywordComparer.EqualsIgnoreCase(text, "false"))
								{
									token = new Token(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(text, 931, 907), TokenKind.Boolean);
								}
								else
								{
									token = new Token(text, TokenKind.Identifier);
								}
							}
						}
					}
				}
			}
			// For [schema].[table], "schema" is read bracket-quoted, the following '.' starts
			// another read that returns ".table", and the two are joined into schema.table without
			// brackets.
			while (flag && !this.IsAtEnd() && this.IsIdentifierStart(this.PeekChar()) && token.Kind == TokenKind.Identifier)
			{
				Token next = this.ReadIdentifier();
				string combined = token.Text + next.Text;
				token = new Token(combined, TokenKind.Identifier);
			}
			return token;
		}

		private Token ReadLiteral()
		{
			char c = this.PeekChar();
			Token result;
			if (c == '\'' || c == '"')
			{
				// Both quote kinds go through ReadBracketQuoted, which closes on the same
				// character that opened the literal.
				result = new Token(this.ReadBracketQuoted(), true, TokenKind.Literal);
			}
			else
			{
				SqlBuilder builder = new SqlBuilder();
				while (!this.IsAtEnd())
				{
					c = this.ReadChar();
					// Unlike the terminator case below, a character accepted here is consumed and
					// not stepped back.
					if (Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.G(c, 50, 91))
					{
						break;
					}
					if (this.IsLiteralTerminator(c))
					{
						this.StepBack();
						break;
					}
					builder.Append(c);
				}
				if (builder.GetLength() <= 0)
				{
					// Empty text yields Token.Empty rather than an empty Literal.
					result = Token.Empty;
				}
				else
				{
					result = new Token(builder.ToString(), TokenKind.Literal);
				}
			}
			return result;
		}

		private Token ReadNumber()
		{
			Token token = Token.Empty;
			SqlBuilder builder = new SqlBuilder();
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				// These four delimiters end the number and stay unread for the next token; for
				// 12.5, the text 12.5 is collected and the comma stays.
				if (c == ',' || c == ')' || c == '=' || c == ';')
				{
					this.StepBack();
					break;
				}
				if (Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.G(c, 527, 614))
				{
					break;
				}
				builder.Append(c);
			}
			if (builder.GetLength() > 0)
			{
				try
				{
					// Only whether the parse succeeds matters; its value is discarded, and a throw
					// keeps the text as a Literal token.
					InputHelper.ParseDouble(builder.ToString(), 0d, Community.CsharpSqlite.SQLiteClient.SqliteParameterCollection.x(509, 384));
					token = new Token(builder.ToString(), TokenKind.Number);
				}
				catch (Exception)
				{
					token = new Token(builder.ToString(), TokenKind.Literal);
				}
			}
			return token;
		}

		private Token ReadComment()
		{
			Token token = Token.Empty;
			SqlBuilder builder = new SqlBuilder();
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				if (c == '*' && this.PeekChar() == '/')
				{
					this.ReadChar();
					break;
				}
				builder.Append(c);
			}
			if (builder.GetLength() > 0)
			{
				token = new Token(builder.ToString(), TokenKind.Comment);
			}
			return token;
		}

		private Token ReadOperator()
		{
			Token result;
			if (this.IsAtEnd())
			{
				result = Token.Empty;
			}
			else
			{
				char c = this.ReadChar();
				// The two-character operators !=, <>, <=, >= and == are tried first; for <5 the
				// '5' does not pair, so it is stepped back and '<' alone is returned.
				if ((c == '!' || c == '<' || c == '>' || c == '=') && !this.IsAtEnd())
				{
					char c2 = this.ReadChar();
					if (c == '!' && c2 == '=')
					{
						result = new Token("" + c + c2, TokenKind.Operator);
						return result;
					}
					if (c == '<' && c2 == '>')
					{
						result = new Token("" + c + c2, TokenKind.Operator);
						return result;
					}
					if (c == '<' && c2 == '=')
					{
						result = new Token("" + c + c2, TokenKind.Operator);
						return result;
					}
					if (c == '>' && c2 == '=')
					{
						result = new Token("" + c + c2, TokenKind.Operator);
						return result;
					}
					if (c == '=' && c2 == '=')
					{
						result = new Token("" + c + c2, TokenKind.Operator);
						return result;
					}
					this.StepBack();
				}
				result = new Token("" + c, TokenKind.Operator);
			}
			return result;
		}

		private string ReadDoubleQuoted()
		{
			this.ReadChar();
			char quote = '"';
			this.lastQuoted = true;
			return this.ReadQuoted(quote);
		}

		private string ReadBacktickQuoted()
		{
			this.ReadChar();
			char quote = '`';
			this.lastQuoted = true;
			return this.ReadQuoted(quote);
		}

		private string ReadBracketQuoted()
		{
			char c = this.ReadChar();
			char quote = ']';
			// A '[' opener closes on ']', while a single or double quote closes on itself.
			if (c == '"' || c == '\'')
			{
				quote = c;
			}
			this.lastQuoted = true;
			return this.ReadQuoted(quote);
		}

		private string ReadQuoted(char quote)
		{
			SqlBuilder builder = new SqlBuilder();
			// start is the index of the opening quote, reported if no closing quote is found.
			int start = position - 1;
			bool escaped = false;
			bool closed = false;
			bool doubled = false;
			while (!this.IsAtEnd())
			{
				char c = this.ReadChar();
				if (escaped)
				{
					builder.Append(c);
					escaped = false;
				}
				else
				{
					if (c == quote)
					{
						// Inside single quotes a doubled quote stands for one: in it''s the first
						// quote of the pair is appended and sets doubled, and the second clears it
						// without appending, giving it's.
						if (quote == '\'' && !this.IsAtEnd() && (this.PeekChar() == '\'' || doubled))
						{
							if (!doubled)
							{
								builder.Append(c);
							}
							doubled = !doubled;
						}
						else
						{
							closed = true;
							break;
						}
					}
					else
					{
						// A backslash makes the next character part of the text whatever it is,
						// and the backslash itself is dropped.
						if (c == '\\')
						{
							escaped = true;
						}
						else
						{
							builder.Append(c);
						}
					}
				}
			}
			// Reaching the end without a closing quote throws, naming the quote character and the
			// start position.
			if (!closed)
			{
				throw CreateSyntaxError(ErrorFactory.Format("Could not find expected closing quote character {0} matching the one found at position {1}", new object[]
				{
					quote,
					start
				}));
			}
			return builder.ToString();
		}

		private char PeekChar()
		{
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.j(this.sql, this.position, 891, 831);
		}

		private bool IsLiteralTerminator(char value)
		{
			bool result;
			// A literal continues over characters ReaderSequence.IsLetterOrDigitChar accepts and
			// over any literal start character; anything else ends it.
			if (ReaderSequence.IsLetterOrDigitChar(value, 877, 836))
			{
				result = false;
			}
			else
			{
				if (this.IsLiteralStart(value))
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		private bool IsIdentifierTerminator(char value)
		{
			bool result;
			// Besides characters IsLetterOrDigitChar accepts, the characters $ @ : _ - # . *
			// continue an identifier, so my-col reads as one name.
			if (ReaderSequence.IsLetterOrDigitChar(value, 910, 935))
			{
				result = false;
			}
			else
			{
				result = (IdentifierQuoter.IndexOfChar("$@:_-#.*", value, 931, 951) < 0);
			}
			return result;
		}

		private bool IsIdentifierStart(char value)
		{
			bool result;
			if (IdentifierQuoter.IsLetterChar(value, 150, 196))
			{
				result = true;
			}
			else
			{
				if (value == '"')
				{
					result = true;
				}
				else
				{
					result = (IdentifierQuoter.IndexOfChar("$@:_[*`.", value, 565, 545) >= 0);
				}
			}
			return result;
		}

		private bool IsLiteralStart(char value)
		{
			bool result;
			if (IdentifierQuoter.IsLetterChar(value, 773, 855))
			{
				result = true;
			}
			else
			{
				if (value == '#')
				{
					result = true;
				}
				else
				{
					result = (value == '\'' || value == '"');
				}
			}
			return result;
		}

		private bool IsOperatorChar(char value)
		{
			return IdentifierQuoter.IndexOfChar("!<=>()*,.", value, 11, 31) >= 0;
		}

		public bool IsAtEnd()
		{
			return this.position >= this.sql.Length;
		}

		private char PeekNextChar()
		{
			// Returns the character after the current one without moving position; because it
			// reads one character first, it throws when already at end.
			char valueChar = this.ReadChar();
			valueChar = this.PeekChar();
			this.StepBack();
			return valueChar;
		}

		private char ReadChar()
		{
			// Throwing here bounds every reader loop at the end of the text.
			if (this.IsAtEnd())
			{
				throw CreateSyntaxError(ErrorFactory.Format("End of input text was reached.", new object[0]));
			}
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.j(this.sql, this.position++, 726, 658);
		}

		internal void StepBack()
		{
			// Within this class it always follows a ReadChar, so position never drops below zero
			// from these calls.
			this.position--;
		}

		internal void SetPosition(int value)
		{
			this.position = value;
		}

		public Exception CreateSyntaxError(string message)
		{
			// Builds the SqlException through ErrorFactory.Create and throws it here, so the throw
			// statements at the call sites are never reached; the message carries both the detail
			// and the full statement.
			throw ErrorFactory.Create("SqlException", "Malformed SQL Statement: {0}\r\nStatement:{1}", new object[]
			{
				message,
				this.sql
			});
		}
	}
}
