using System;
using System.Text;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;

using App.Feeds;


namespace App.Feeds
{
	////////////////////////////////////////////////////////////////
	/// <summary>
	/// Utility class used to separate tokens from a given SQL statement.
	/// </summary>
	////////////////////////////////////////////////////////////////
	public class SqlParser
	{
		/// <summary>
		/// Only consulted when StrictMode is on. The list is scanned in order and the first prefix
		/// match wins, so the two-character operators come first.
		/// </summary>
		private static string[] operators = {"==", ">=", "<=", "!=", "+", "-", "*", "/", ">", "<"};

		private string	text;
		private int		position;

		private ParameterDefinition	lastToken;
		private bool	quoted;
		private int		start;

		/// <summary>
		/// When true, NextToken tries the operator list before any other token kind, and numbers
		/// and identifiers stop in front of an operator. For example, "a+1" then splits into "a",
		/// "+" and "1".
		/// </summary>
		internal bool StrictMode = false;
		/// <summary>
		/// Starts at zero. Nothing in this class changes it.
		/// </summary>
		internal int Ordinal = 0;

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Constructs a <see cref="SqlParser"/> object.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public SqlParser(string text)
		{
			this.text	= text;
			this.position = 0;
			this.start		= 0;
			// lastToken always holds a token and is never null, so callers can compare it against
			// ParameterDefinition.Empty without a null check.
			lastToken			= ParameterDefinition.Empty;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Reads the next token and returns its value as a string.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public string PeekText()
		{
			// Despite the name, this consumes the token and advances the position. Use PeekToken
			// to look ahead without moving.
			string value = this.NextToken().Value;
			return value;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// The last token read from the input.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public ParameterDefinition GetLastToken()
		{
			ParameterDefinition token = lastToken;
			return token;
		}
		
		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the SQL between the marked position and the current position, trimmed of whitespace and semicolons. By default the marked position is zero; MarkPosition() moves it to the current position.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public string ReadSegment()
		{
			int end		= position;
			string segment, result;

			// When the position has gone one past the end of the text, it is pulled back one so
			// the slice end stays within the text.
			if(end > text.Length)
				end--;

			segment = StringHelper.Slice(text, this.start, end);

			// Semicolons are trimmed as well, so "SET a=1;" yields "SET a=1".
			segment = segment.Trim(new char[] { ' ', '\t', '\r', '\n', ';'});
			result = segment;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Marks the current position - segments are read from this position.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public void MarkPosition()
		{
			// Leading whitespace is skipped first, so a segment read later never starts with
			// blanks.
			SkipWhitespace();
			this.start = position;
		}
		
		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the current index pointer into the string being evaluated.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public int GetPosition()
		{
			int current		= position;

			return current;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the next token in sequence but only if it is an identifier or the end of the statement. Otherwise it will throw an error.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public ParameterDefinition ExpectIdentifier()
		{
			ParameterDefinition token		= this.NextToken();
			ParameterDefinition result;

			// End of statement is accepted as well as an identifier, so callers must check IsEmpty
			// themselves.
			if((token.IsEmpty() == true) || (token.Kind == ColumnKind.Identifier))
				result = token;
			else
				throw this.CreateError("Expecting identifier but found " + token.Kind + " with value \"" + token.Value + "\" instead.");

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Validates the next token in sequence. If it does not match then it will throw and error.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public void ExpectKeyword(string keyword)
		{
			ParameterDefinition token	= this.NextToken();

			if(token.IsEmpty() == true)
				throw this.CreateError("Expected \"" + keyword + "\" but found end of statement instead.");

			if(token.Matches(keyword) == false)
				throw this.CreateError("Expecting identifier \"" + keyword + "\" but found " + token.Kind + " with value \"" + token.Value + "\" instead.");
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Validates the next token in sequence. If it does not match then it will throw and error.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public void ExpectToken(string expected)
		{
			ParameterDefinition token	= this.NextToken();

			if(token.IsEmpty() == true)
				throw this.CreateError("Expected \"" + expected + "\" but found end of statement instead.");

			// The token is compared with a plain string. This depends on
			// ParameterDefinition.Equals accepting a string.
			if(token.Equals((object) expected) == false)
				throw this.CreateError("Expecting token \"" + expected + "\" but found " + token.Kind + " with value \"" + token.Value + "\" instead.");
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the next token in sequence from the input string.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public ParameterDefinition NextToken()
		{
			SkipWhitespace();

			// At the end of the text, Empty is returned and lastToken is reset. An ended statement
			// therefore never throws here.
			if(IsAtEnd() == true)
			{
				lastToken			= ParameterDefinition.Empty;
				quoted		= false;
				return ParameterDefinition.Empty;
			}

			char	current				= Current();
			lastToken			= ParameterDefinition.Empty;
			quoted			= false;

			// A "?" is a positional parameter placeholder. It is returned as the shared Parameter
			// token, which UpdateStatement later numbers as @0, @1 and so on.
			if(current == '?')
			{
				Read();
				lastToken			= ParameterDefinition.Parameter;
			}

			else if((StrictMode == true) && !((current == '/') && (position + 1 < text.Length) && (text[position + 1] == '*')) && ((lastToken = this.ReadOperator()) != ParameterDefinition.Empty))
				return lastToken;

			else if(this.IsIdentifierStart(current) == true)
				lastToken			= ReadIdentifier();
			else if(this.IsStringStart(current) == true)
				lastToken			= ReadString();
			else if(char.IsDigit(current) || (current == '-'))
				lastToken			= ReadNumber();
			else if(this.IsSymbol(current) == true)
				lastToken			= ReadSymbol();
			else if(current == ';')
			{
				Read();
				lastToken			= ParameterDefinition.Empty;
			}
			else if((current == '/') && (this.PeekNext() == '*'))
			{
				char	skipped			= Read();
						skipped			= Read();
				lastToken			= ReadComment();
			}
			else
				throw this.CreateError("Unknown token " + current + " encountered during parsing at position " + position);

			return lastToken;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the next token but resets the place where the tokenizer currently is. This allows us to 'Peek' at the next token in sequence without modifying it.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public ParameterDefinition PeekToken()
		{
			int savedPosition	= position;
			ParameterDefinition savedToken	= lastToken;
			ParameterDefinition next	= this.NextToken();

			// Only the position and lastToken are restored. The quoted flag set by the peeked
			// token stays changed.
			position	= savedPosition;
			lastToken	= savedToken;

			return next;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// This tests that the given operator is found at the current position in the string.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private ParameterDefinition ReadOperator()
		{
			ParameterDefinition match	= this.MatchOperator(position);
			ParameterDefinition result;

			if(match != ParameterDefinition.Empty)
			{
				lastToken			= match;
				// The position advances by the length of the matched operator text, so a match of
				// "==" consumes two characters.
				position			+= match.Value.Length;
				result			= lastToken;
			}
			else
				result			= ParameterDefinition.Empty;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// This tests that the given operator is found at the given position in the string.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private ParameterDefinition MatchOperator(int index)
		{
			ParameterDefinition result;
			
			foreach(string op in SqlParser.operators)
			{
				// The index check comes first so that SubstringFrom is never asked for an index
				// past the end of the text.
				if((index < text.Length) && StringHelper.SubstringFrom(text, index).StartsWith(op))
				{
					result = new ParameterDefinition(op, ColumnKind.Operator);
					return result;
				}
			}
			
			return ParameterDefinition.Empty;
		}

		internal static string FormatValue(ParameterDefinition token)
		{
			string result = SqlParser.FormatValue(token, SqlDialect.Default);
			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Encodes the given token for insertion into a SQL statement (i.e. Strings will be given single quote body).
		/// </summary>
		////////////////////////////////////////////////////////////////
		internal static string FormatValue(ParameterDefinition token, SqlDialect dialect)
		{
			string value;
			StringBuilder builder;
			int index;
			char ch;
			string result;
	
			switch(token.Kind)
			{
				case ColumnKind.Identifier:
					// Identifiers are quoted for the dialect, while numbers, booleans, NULL and
					// groups are written unchanged.
					result					= SqlParser.ResolveName(token.Value, dialect);
					break;
				case ColumnKind.Group:
				case ColumnKind.Number:
				case ColumnKind.Boolean:
				case ColumnKind.Null:
					result					= token.Value;
					break;
				default:
					value				= token.Value;
					builder				= new StringBuilder("'");

					// Both backslashes and single quotes are doubled. For example, O'Brien\x
					// becomes 'O''Brien\\x'.
					for(index = 0; index < value.Length; index++)
					{
						ch				= value[index];

						if(ch == '\\')
							builder.Append('\\');
						else if(ch == '\'')
							builder.Append('\'');

						builder.Append(ch);			
					}

					builder.Append("'");

					result					= builder.ToString();
					break;
			}

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Encodes the given identifier using the quoting rules of the given dialect. The wildcard is left as it is.
		/// </summary>
		////////////////////////////////////////////////////////////////
		internal static string ResolveName(string name, SqlDialect dialect)
		{
			string trimmed		= name.Trim();
			string result;

			// The "*" wildcard is passed through unquoted so that SELECT * still works after
			// rendering.
			if(trimmed != "*")
				result = dialect.QuoteIdentifier(trimmed);
			else
				result = trimmed;

			return result;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Moves to the first non-whitespace character.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private void SkipWhitespace()
		{
			while(IsAtEnd() != true)
			{
				char	current		= Read();

				if(char.IsWhiteSpace(current) == false)
				{
					Unread();
					break;
				}
			}
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses an identifier at the current position.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private ParameterDefinition ReadIdentifier()
		{
			char	current			= Current();
			bool	wrapped		= false;
			ParameterDefinition	token		= null;

			// A bracketed, double-quoted or backtick-quoted name is returned without its quoting
			// characters and marked as quoted.
			if(current == '[')			// Wrapped identifier
			{
				token		= new ParameterDefinition(this.ReadBracketed(), true, ColumnKind.Identifier);
				wrapped	= true;
			}
			else if(current == '"')		// Wrapped identifier
			{
				token		= new ParameterDefinition(this.ReadDoubleQuoted(), true, ColumnKind.Identifier);
				wrapped	= true;
			}
			else if(current == '`')		// Wrapped identifier
			{
				token		= new ParameterDefinition(this.ReadBacktickQuoted(), true, ColumnKind.Identifier);
				wrapped	= true;
			}
			else if(current == '*')		// Wildcard selector
			{
				// Read() + "" turns the '*' character into a one-character string.
				token		= new ParameterDefinition(Read() + "", ColumnKind.Identifier);
				wrapped	= true;
			}
			else
			{
				StringBuilder	builder		= new StringBuilder();
				string		childName	=  "";

				while(IsAtEnd() != true)
				{
					current				= Read();

					if(char.IsWhiteSpace(current))
					{
						Unread();
						break;
					}
					else if(current == '.')	// We have a reference to a parent table so we need to record it.
					{
						ParameterDefinition	child		= ReadIdentifier();
						childName	= child.Value;
						
						builder.Append(current);

						if(childName.Length > 0)
							builder.Append(childName);

						break;
					}
					else if(this.IsIdentifierEnd(current))
					{
						Unread();
						break;
					}
					else
						builder.Append(current);
				}

				// This value is always overwritten below. An empty word still produces an
				// Identifier token with an empty value.
				if(builder.Length <= 0)
					token		= ParameterDefinition.Empty;

				string	word		= builder.ToString();

				// NULL and TRUE/FALSE are matched without regard to case. Booleans are lowered, so
				// "TRUE" becomes "true".
				if(StringHelper.EqualsIgnoreCase(word, "null"))
					token		= ParameterDefinition.Null;
				else if(StringHelper.EqualsIgnoreCase(word, "true") || StringHelper.EqualsIgnoreCase(word, "false"))
					token		= new ParameterDefinition(word.ToLower(), ColumnKind.Boolean);
				else
					token		= new ParameterDefinition(word, ColumnKind.Identifier);
			}

			// A quoted part followed directly by more identifier text is joined with it. For
			// example, [a].b becomes the single identifier "a.b".
			while((wrapped == true) && (IsAtEnd() != true) && (this.IsIdentifierStart(Current()) && token.Kind.Equals(ColumnKind.Identifier)))
			{
				ParameterDefinition	next		= ReadIdentifier();
				token		= new ParameterDefinition(token.Value + next.Value, ColumnKind.Identifier);
			}

			return token;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses a string starting at the current position of the statement.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private ParameterDefinition ReadString()
		{
			char	current			= Current();
			StringBuilder	builder		= new StringBuilder();

			// Quoted literals are read by ReadBracketed, which closes on the same quote character
			// that opened the literal.
			if((current == '\'') || current == '"')
				return new ParameterDefinition(this.ReadBracketed(), true, ColumnKind.String);
			else
			{
				while(IsAtEnd() != true)
				{
					current			= Read();

					// Whitespace ends the word and is consumed, unlike a terminator, which is
					// pushed back.
					if(char.IsWhiteSpace(current))
						break;
					else if(this.IsStringTerminator(current))
					{
						Unread();
						break;
					}
					else
						builder.Append(current);
				}

				if(builder.Length > 0)
					return new ParameterDefinition(builder.ToString(), ColumnKind.String);
				else
					return ParameterDefinition.Empty;
			}
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// This method is used to determine if we are looking at a number (positive or negative).
		/// </summary>
		////////////////////////////////////////////////////////////////
		private ParameterDefinition ReadNumber()
		{
			ParameterDefinition	token		= ParameterDefinition.Empty;
			StringBuilder	builder		= new StringBuilder();

			while(IsAtEnd() != true)
			{
				char current		= Read();

				// A comma, ")", "=" or ";" is pushed back so that the next token can read it.
				if((current == ',') || (current == ')') || (current == '=') || (current == ';'))
				{
					Unread();
					break;
				}

				if(char.IsWhiteSpace(current))
					break;

				builder.Append(current);

				// In strict mode, the number stops as soon as the next token would be an operator.
				// This keeps "1+2" from being read as one token.
				if((StrictMode == true) && (this.PeekToken().Kind == ColumnKind.Operator))
					break;
			}

			if(builder.Length > 0)
			{
				try
				{
					// This parse is used only to test the text. Anything that fails to parse is
					// kept as a String token with the same text.
					double	number					= NumberParser.Parse(builder.ToString(), 0);
						
					token						= new ParameterDefinition(builder.ToString(), ColumnKind.Number);
				}
				catch(Exception)
				{
					token						= new ParameterDefinition(builder.ToString(), ColumnKind.String);
				}
			}

			return token;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses a multi-line comment from the SQL statement.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private ParameterDefinition ReadComment()
		{
			ParameterDefinition	token		= ParameterDefinition.Empty;
			StringBuilder	builder		= new StringBuilder();

			while(IsAtEnd() != true)
			{
				char current		= Read();

				// Current() is evaluated after a '*' has been read. If "*" is the last character
				// of an unclosed comment, it reads past the end and the indexer throws.
				if((current == '*') && (Current() == '/'))
				{
					Read();
					break;
				}

				builder.Append(current);
			}

			if(builder.Length > 0)
				token						= new ParameterDefinition(builder.ToString(), ColumnKind.Comment);

			return token;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses an operator of this form: '!=', '<>', '<=', '>=', '=='
		/// </summary>
		////////////////////////////////////////////////////////////////
		private ParameterDefinition ReadSymbol()
		{
			char	first, second;

			if(IsAtEnd() == true)
				return ParameterDefinition.Empty;

			first			= Read();

			// Two-character forms are tried only for "!", "<", ">" and "=". If no pair matches,
			// the second character is pushed back.
			if(((first == '!') || (first == '<') || (first == '>') || (first == '=')) && (IsAtEnd() != true))
			{
				second			= Read();

				if((first == '!') && (second == '='))
				{
					return new ParameterDefinition(first.ToString() + second, ColumnKind.Operator);
				}
				else if((first == '<') && (second == '>'))
				{
					return new ParameterDefinition(first.ToString() + second, ColumnKind.Operator);
				}
				else if((first == '<') && (second == '='))
				{
					return new ParameterDefinition(first.ToString() + second, ColumnKind.Operator);
				}
				else if((first == '>') && (second == '='))
				{
					return new ParameterDefinition(first.ToString() + second, ColumnKind.Operator);
				}
				else if((first == '=') && (second == '='))
				{
					return new ParameterDefinition(first.ToString() + second, ColumnKind.Operator);
				}
				else
					Unread();
			}

			return new ParameterDefinition(first.ToString(), ColumnKind.Operator);
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses a double quoted sequence from the SQL statement.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private string ReadDoubleQuoted()
		{
			char	opening = Read();
			char    closing = '\"';

			this.quoted = true;

			string	value = this.ReadUntil(closing);

			return value;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses a backtick quoted sequence from the SQL statement.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private string ReadBacktickQuoted()
		{
			char	opening = Read();
			char    closing = '`';

			this.quoted = true;

			string	value = this.ReadUntil(closing);

			return value;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Parses a bracketed or quoted sequence from the SQL statement.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private string ReadBracketed()
		{
			char	opening		= Read();
			char    closing	= ']';

			if((opening == '"') || (opening == '\''))
				closing = opening;

			this.quoted = true;

			string	value	= this.ReadUntil(closing);

			return value;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Reads up to the given closing character from the SQL statement.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private string ReadUntil(char closing)
		{
			StringBuilder	builder		= new StringBuilder();
			// openedAt points at the opening quote, which has already been consumed. It is used
			// only in the error message.
			int		openedAt		= position - 1;
			bool	closed	= false;
			bool	escaped		= false;
			bool	doubled		= false;

			while(IsAtEnd() != true)
			{
				char	ch			= Read();

				if(escaped == true)
				{
					builder.Append(ch);
					escaped			= false;
				}
				else if(ch == closing)
				{
					// Inside single quotes, "''" stands for one quote character. The doubled flag
					// makes the second quote of the pair be skipped instead of closing the string.
					if(closing == '\'')
					{
						if(IsAtEnd() == false && (Current() == '\'' || doubled == true))
						{
							if(doubled == false)
								builder.Append(ch);

							doubled	= !doubled;
							continue;
						}
					}
					closed	= true;
					break;
				}
				else if(ch == '\\')
					escaped		= true;
				else
					builder.Append(ch);
			}

			// An unterminated quote always ends with an error and never returns partial text.
			if(closed == false)
				throw this.CreateError("Could not find expected closing quote character " + closing + " matching the one found at position " + openedAt);

			string		value		= builder.ToString();

			return		value;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the current character in sequence without progressing to the next character.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private char Current()
		{
			// There is no bounds check here, so callers must make sure IsAtEnd is false first.
			char current	= text[position];

			return current;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Evaluates if a character ends an unquoted string.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private bool IsStringTerminator(char ch)
		{
			if(char.IsLetterOrDigit(ch))
				return false;
			else if(this.IsStringStart(ch))
				return false;

			return true;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Evaluates if a character is an acceptable end to a column identifier.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private bool IsIdentifierEnd(char ch)
		{
			if(char.IsLetterOrDigit(ch))
				return false;
			else if(StrictMode == true)
			{
				// position - 1 is the character just read, so an operator starting there ends the
				// identifier.
				if(this.MatchOperator(position - 1).Kind == ColumnKind.Operator)
					return true;
			}

			// These characters may appear inside an unquoted identifier. Any other
			// non-alphanumeric character ends it.
			return ("$@:_-#.*".IndexOf(ch) < 0);
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Evaluates if a character corresponds to the start of an identifier.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private bool IsIdentifierStart(char ch)
		{
			if(char.IsLetter(ch))
				return true;
			else if(ch == '\"')
				return true;

			// '*' and '.' count as identifier starts, so a wildcard or a name beginning with a dot
			// goes through ReadIdentifier.
			return ("$@:_[*`.".IndexOf(ch) >= 0);
		}


		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Evaluates if a character corresponds to the start of a string.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private bool IsStringStart(char ch)
		{
			if(char.IsLetter(ch))
				return true;
			else if(ch == '#')
				return true;
			else if((ch == '\'') || (ch == '"'))
				return true;

			return false;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Evaluates if a character corresponds a given set of operators.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private bool IsSymbol(char ch)
		{
			return ("!<=>()*,.".IndexOf(ch) >= 0);
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Evaluates whether the end of the SQL statement has been reached.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public bool IsAtEnd()
		{
			return (position >= text.Length);
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns the character after the current one without changing the position.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private char PeekNext()
		{
			// This moves forward one character, reads, then moves back. The current character must
			// not be the last, or Current throws.
			char next	= Read();
			         next	= Current();

			Unread();

			return next;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the current character in sequence and then moves up one place in the input stream.
		/// </summary>
		////////////////////////////////////////////////////////////////
		private char Read()
		{
			if(IsAtEnd())
				throw this.CreateError("Tried to read from input text when it was ended.");

			char current	= text[position++];

			return current;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Moves back one place in the input stream.
		/// </summary>
		////////////////////////////////////////////////////////////////
		internal void Unread()
		{
			// There is no lower bound check. It must only follow a successful Read.
			position--;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Moves to the given place in the input stream.
		/// </summary>
		////////////////////////////////////////////////////////////////
		internal void Seek(int index)
		{
			position		= index;
		}

		////////////////////////////////////////////////////////////////
		/// <summary>
		/// Generates an exception.
		/// </summary>
		////////////////////////////////////////////////////////////////
		public Exception CreateError(string message)
		{
			string details	= "Malformed SQL Statement: " + message + "\r\nStatement: " + text;

			// The exception is thrown here, never returned. The Exception return type only lets
			// callers write "throw CreateError(...)".
			throw new Exception(details);
		}
	}
}
