/*
 * Splits a SQL statement into tokens on demand and turns tokens back into SQL text. SqlParser
 * walks the string with a cursor kept in a RecordCursor.CursorState: position is the next unread
 * character, length holds the spot saved by MarkPosition, and source is the last token returned.
 * NextToken skips whitespace and picks a reader by the first character, and the readers move the
 * cursor with ReadChar and Backtrack. The Expect methods and PeekToken are built on NextToken.
 * Token carries text, kind and a quoted flag, and compares text without regard to case, while
 * malformed input ends in the exception thrown by CreateError.
 */
using System;

namespace DbOperations
{
    /// <summary>
    /// Holds one lexical token. Equality ignores the letter case of the text, and NextToken hands
    /// back the shared static instances below for end of input, NULL, placeholders and braces.
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Returned by NextToken at end of input, for ';', and by readers that collect no
        /// characters, so callers treat it as the end of the statement.
        /// </summary>
        public static Token Empty = new Token("", TokenKind.Identifier);
        public static Token Null = new Token("NULL", TokenKind.Null);
        public static Token Placeholder = new Token("?", TokenKind.Identifier);
        public static Token OpenBrace = new Token("{", TokenKind.Identifier);
        public static Token CloseBrace = new Token("}", TokenKind.Identifier);

        public TokenKind Kind;
        public string Text;
        /// <summary>
        /// Set only by the quoted readers (bracket, double-quote, backtick and quoted strings);
        /// IsKeyword and IsOperator refuse quoted tokens.
        /// </summary>
        public bool IsQuoted;

        public Token(string text, TokenKind kind) : this(text, false, kind)
        {
        }

        public Token(string text, bool isQuoted, TokenKind kind)
        {
            this.Kind = kind;
            this.Text = text;
            this.IsQuoted = isQuoted;
        }

        /// <summary>
        /// True only for a token equal to Empty, that is empty text with Identifier kind, which
        /// NextToken yields at end of input, at ';' or when a reader collects nothing.
        /// </summary>
        public bool IsWord()
        {
            return Equals(Empty);
        }

        public override string ToString()
        {
            return Text;
        }

        public bool IsKeyword(string keyword)
        {
            // Quoted identifiers never count, so [select] is a name and not a keyword; the
            // comparison ignores case, so Select matches SELECT.
            return Kind == TokenKind.Identifier && !IsQuoted && NameMatcher.IsEqualNoCase(Text, keyword);
        }

        public bool IsOperator(string op)
        {
            return Kind == TokenKind.Operator && !IsQuoted && NameMatcher.IsEqualNoCase(Text, op);
        }

        /// <summary>
        /// Uses the lower-cased text so tokens that Equals treats as equal (same kind, text
        /// differing only in case) get the same hash: hash = 97 * (97 * 7 + kind hash) +
        /// lower-cased text hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 7;
            hash = 97 * hash + Kind.GetHashCode();
            hash = 97 * hash + Text.ToLower().GetHashCode();
            return hash;
        }

        /// <summary>
        /// Token against Token compares text ignoring case, plus kind; Token against string
        /// compares text alone, so Token.Null.Equals("null") is true and ExpectToken can match by
        /// text. Any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Token other = obj as Token;
            if (other != null)
            {
                return NameMatcher.IsEqualNoCase(Text, other.Text) && other.Kind == Kind;
            }
            string text = obj as string;
            if (text != null)
            {
                return NameMatcher.IsEqualNoCase(Text, text);
            }
            return false;
        }

        public bool IsVariable()
        {
            return Equals(Placeholder) || (Kind == TokenKind.Identifier && Text.StartsWith("@"));
        }

        /// <summary>
        /// Non-variables come back as their text. Variables get the quote style's prefix in front
        /// of either the text unchanged or a value derived from it, chosen by a static check on the
        /// text.
        /// </summary>
        public string Resolve(QuoteStyle style)
        {
            if (!IsVariable())
            {
                return Text;
            }
            return style.GetPrefix() + (Community.CsharpSqlite.SQLiteClient.SqliteExecutionException.s<string>(Text, 750, '˫')
                ? Text
                : MelmeTro.DbOps.Query.ExtractSuffix<string>(Text, 1, 'Ǘ', 390));
        }
    }

    public class SqlParser
    {
        private static string[] Operators;

        private string sql;
        /// <summary>
        /// Set by the quote readers and cleared at the start of each NextToken, so it describes the
        /// token being read.
        /// </summary>
        private bool isQuoted;
        internal int Offset = 0;
        /// <summary>
        /// position is the index of the next unread character, length stores the index saved by
        /// MarkPosition, and source is the token last returned by NextToken.
        /// </summary>
        private RecordCursor.CursorState state = new RecordCursor.CursorState();

        /// <summary>
        /// Starts with the cursor at the first character and Token.Empty as the current token; no
        /// text is read until NextToken is called.
        /// </summary>
        public SqlParser(string statement)
        {
            this.sql = statement;
            this.state.position = 0;
            this.state.length = 0;
            this.state.source = Token.Empty;
        }

        public string NextText()
        {
            return NextToken().Text;
        }

        public Token CurrentToken()
        {
            return state.source;
        }

        public string SqlText()
        {
            return this.sql;
        }

        /// <summary>
        /// Skips whitespace first so the saved index points at the next token's first character,
        /// not at spaces before it.
        /// </summary>
        public void MarkPosition()
        {
            SkipWhitespace();
            state.length = state.position;
        }

        public int Position()
        {
            return state.position;
        }

        /// <summary>
        /// Accepts any Identifier-kind token, including quoted names, '*' and '?', and also
        /// Token.Empty through IsWord, so end of input passes this check.
        /// </summary>
        public Token ExpectIdentifier()
        {
            Token token = NextToken();
            if (token.IsWord() || token.Kind == TokenKind.Identifier)
            {
                return token;
            }
            throw CreateError(Messages.Format("Expected identifier but found {0} with value {1} instead.", new object[] { token.Kind, token.Text }));
        }

        /// <summary>
        /// Consumes one token and compares it case-insensitively with the keyword; an unquoted
        /// Identifier is required, so a quoted or string token with the same text fails.
        /// </summary>
        public void ExpectKeyword(string keyword)
        {
            Token token = NextToken();
            if (token.IsWord())
            {
                throw CreateError(Messages.Format("Expected {0} but statement ended prematurely.", new object[] { keyword }));
            }
            if (!token.IsKeyword(keyword))
            {
                throw CreateError(Messages.Format("Expected identifier but found {0} with value {1} instead.", new object[] { token.Kind, token.Text }));
            }
        }

        /// <summary>
        /// Matches text only, ignoring case and kind, so ExpectToken("(") accepts the operator
        /// token "(". End of input or ';' is reported as a premature end.
        /// </summary>
        public void ExpectToken(string expected)
        {
            Token token = NextToken();
            if (token.IsWord())
            {
                throw CreateError(Messages.Format("Expected {0} but statement ended prematurely.", new object[] { expected }));
            }
            if (!token.Equals(expected))
            {
                throw CreateError(Messages.Format("Expected token {0} but found {1} with value {2} instead.", new object[] { expected, token.Kind, token.Text }));
            }
        }

        /// <summary>
        /// Dispatch order matters: characters accepted by IsIdentifierStart are tried before
        /// strings, numbers and operators, so '"', '*' and '.' always begin identifiers, and '-' is
        /// read as the start of a number. A character matching no branch raises an error naming it
        /// and its index.
        /// </summary>
        public Token NextToken()
        {
            SkipWhitespace();
            if (AtEnd())
            {
                state.source = Token.Empty;
                isQuoted = false;
                return Token.Empty;
            }

            char ch = PeekChar();
            state.source = Token.Empty;
            isQuoted = false;

            // An N directly before a quote is consumed and the quote is dispatched instead, so
            // N'abc' is read from the quote and the N is dropped. Otherwise the N is put back and
            // read as an ordinary character.
            if (ch == 'N')
            {
                ReadChar();
                if (!AtEnd() && PeekChar() == '\'')
                {
                    ch = '\'';
                }
                else
                {
                    Backtrack();
                }
            }

            if (ch == '?')
            {
                ReadChar();
                state.source = Token.Placeholder;
            }
            else if (IsIdentifierStart(ch))
            {
                state.source = ReadIdentifier();
            }
            else if (IsStringStart(ch))
            {
                state.source = ReadString();
            }
            else if (char.IsDigit(ch) || ch == '-')
            {
                state.source = ReadNumber();
            }
            else if (IsOperatorChar(ch))
            {
                state.source = ReadOperator();
            }
            else if (ch == ';')
            {
                // A semicolon gives Token.Empty, so a statement separator looks the same to
                // callers as end of input.
                ReadChar();
                state.source = Token.Empty;
            }
            else if (ch == '/' && PeekSecondChar() == '*')
            {
                ReadChar();
                ReadChar();
                state.source = ReadComment();
            }
            else if (ch == '{')
            {
                ReadChar();
                state.source = Token.OpenBrace;
            }
            else if (ch == '}')
            {
                ReadChar();
                state.source = Token.CloseBrace;
            }
            else
            {
                throw CreateError(Messages.Format("Unknown token {0} encountered during parsing at position {1}", new object[] { ch, state.position }));
            }
            return state.source;
        }

        /// <summary>
        /// Reads the next token and then restores the cursor index and current token, so the
        /// following NextToken returns the same token again.
        /// </summary>
        public Token PeekToken()
        {
            int position = state.position;
            Token current = state.source;
            Token token = NextToken();
            state.position = position;
            state.source = current;
            return token;
        }

        /// <summary>
        /// Identifiers go through ResolveName, and literal, number, boolean and NULL text is
        /// emitted as is. Every other kind is wrapped in single quotes with each backslash and
        /// single quote doubled, so it's becomes 'it''s' and a\b becomes 'a\\b'.
        /// </summary>
        internal static string Render(Token token, QuoteStyle style)
        {
            switch (token.Kind)
            {
                case TokenKind.Identifier:
                    return ResolveName(token.Text, style);
                case TokenKind.Literal:
                case TokenKind.Number:
                case TokenKind.Boolean:
                case TokenKind.Null:
                    return token.Text;
                default:
                    string text = token.Text;
                    TextBuffer buffer = new TextBuffer("'");
                    for (int i = 0; i < text.Length; i++)
                    {
                        char ch = text[i];
                        if (ch == '\\')
                        {
                            buffer.Append('\\');
                        }
                        else if (ch == '\'')
                        {
                            buffer.Append('\'');
                        }
                        buffer.Append(ch);
                    }
                    buffer.Append("'");
                    return buffer.ToString();
            }
        }

        /// <summary>
        /// Trims and quotes the name with the given style, except a bare * which is returned
        /// untouched so SELECT * keeps a plain star.
        /// </summary>
        internal static string ResolveName(string text, QuoteStyle style)
        {
            string name = text.Trim();
            if (name != "*")
            {
                return style.QuoteIdentifier(name);
            }
            return name;
        }

        /// <summary>
        /// Reads one character at a time and steps back on the first non-whitespace one, leaving
        /// the cursor on it; at the end of input it simply stops.
        /// </summary>
        private void SkipWhitespace()
        {
            while (!AtEnd())
            {
                char ch = ReadChar();
                if (!char.IsWhiteSpace(ch))
                {
                    Backtrack();
                    break;
                }
            }
        }

        /// <summary>
        /// Quoted forms ([..], "..", `..`) return the text without the quote marks, and '*' is a
        /// one-character name. An unquoted name runs until whitespace or a character
        /// IsIdentifierEnd rejects; null, true and false become NULL and Boolean tokens.
        /// </summary>
        private Token ReadIdentifier()
        {
            char ch = PeekChar();
            bool quoted = false;
            Token token = null;

            if (ch == '[')
            {
                token = new Token(ReadBracketQuoted(), true, TokenKind.Identifier);
                quoted = true;
            }
            else if (ch == '"')
            {
                token = new Token(ReadDoubleQuoted(), true, TokenKind.Identifier);
                quoted = true;
            }
            else if (ch == '`')
            {
                token = new Token(ReadBacktickQuoted(), true, TokenKind.Identifier);
                quoted = true;
            }
            else if (ch == '*')
            {
                token = new Token(string.Concat("", ReadChar()), TokenKind.Identifier);
                quoted = true;
            }
            else
            {
                TextBuffer buffer = new TextBuffer();
                string rest = "";
                while (!AtEnd())
                {
                    ch = ReadChar();
                    if (char.IsWhiteSpace(ch))
                    {
                        Backtrack();
                        break;
                    }
                    // A dot reads the next part by recursion and ends this loop, so dotted names
                    // form one token: for a.b.c the innermost call returns c, the middle one
                    // builds b.c, and the outer one yields a.b.c.
                    if (ch == '.')
                    {
                        Token next = ReadIdentifier();
                        rest = next.Text;
                        buffer.Append(ch);
                        if (rest.Length > 0)
                        {
                            buffer.Append(rest);
                        }
                        break;
                    }
                    if (IsIdentifierEnd(ch))
                    {
                        Backtrack();
                        break;
                    }
                    buffer.Append(ch);
                }

                // Collecting nothing, as when the first character is already an identifier end,
                // gives Token.Empty rather than an empty identifier.
                if (buffer.Length() <= 0)
                {
                    token = Token.Empty;
                }
                else
                {
                    string text = buffer.ToString();
                    if (NameMatcher.IsEqualNoCase(text, "null"))
                    {
                        token = Token.Null;
                    }
                    else if (NameMatcher.IsEqualNoCase(text, "true") || NameMatcher.IsEqualNoCase(text, "false"))
                    {
                        // Booleans are lower-cased so TRUE and true render the same.
                        token = new Token(text.ToLower(), TokenKind.Boolean);
                    }
                    else
                    {
                        token = new Token(text, TokenKind.Identifier);
                    }
                }
            }

            // After a quoted name or '*', a directly following identifier is joined on without a
            // separator: [dbo].[t] reads dbo, then .t through the dot branch, giving dbo.t. The
            // joined token is built without the quoted flag.
            while (quoted && !AtEnd() && IsIdentifierStart(PeekChar()) && token.Kind == TokenKind.Identifier)
            {
                Token next = ReadIdentifier();
                token = new Token(token.Text + next.Text, TokenKind.Identifier);
            }
            return token;
        }

        /// <summary>
        /// Quoted text is read through ReadBracketQuoted, which closes on the same quote. Other
        /// starts, such as '#', collect characters until whitespace, which is consumed, or a
        /// character IsWordEnd accepts, which is left for the next token.
        /// </summary>
        private Token ReadString()
        {
            char ch = PeekChar();
            if (ch == '\'' || ch == '"')
            {
                return new Token(ReadBracketQuoted(), true, TokenKind.String);
            }

            TextBuffer buffer = new TextBuffer();
            while (!AtEnd())
            {
                ch = ReadChar();
                if (char.IsWhiteSpace(ch))
                {
                    break;
                }
                if (IsWordEnd(ch))
                {
                    Backtrack();
                    break;
                }
                buffer.Append(ch);
            }
            return buffer.Length() > 0 ? new Token(buffer.ToString(), TokenKind.String) : Token.Empty;
        }

        /// <summary>
        /// Collects characters until whitespace, which is consumed, or one of , ) = ; which is left
        /// for the next token. The text is only validated: a 0x value goes to ParseHex, anything
        /// else to ParseDouble, and the token keeps the original text. If validation throws, the
        /// same text becomes a String token instead. For 3.5) the token is Number 3.5 and ) is read
        /// next.
        /// </summary>
        private Token ReadNumber()
        {
            Token token = Token.Empty;
            TextBuffer buffer = new TextBuffer();
            while (!AtEnd())
            {
                char ch = ReadChar();
                if (ch == ',' || ch == ')' || ch == '=' || ch == ';')
                {
                    Backtrack();
                    break;
                }
                if (char.IsWhiteSpace(ch))
                {
                    break;
                }
                buffer.Append(ch);
            }

            if (buffer.Length() > 0)
            {
                string text = buffer.ToString();
                try
                {
                    if (text.StartsWith("0x"))
                    {
                        InputHelper.ParseHex(NameMatcher.A(text, 2));
                    }
                    else
                    {
                        InputHelper.ParseDouble(text, 0d, SqlParameterHelper.GetCulture(895, 821));
                    }
                    token = new Token(text, TokenKind.Number);
                }
                catch (Exception)
                {
                    token = new Token(buffer.ToString(), TokenKind.String);
                }
            }
            return token;
        }

        private Token ReadComment()
        {
            Token token = Token.Empty;
            TextBuffer buffer = new TextBuffer();
            while (!AtEnd())
            {
                char ch = ReadChar();
                if (ch == '*' && PeekChar() == '/')
                {
                    ReadChar();
                    break;
                }
                buffer.Append(ch);
            }
            if (buffer.Length() > 0)
            {
                token = new Token(buffer.ToString(), TokenKind.Comment);
            }
            return token;
        }

        /// <summary>
        /// Tries the two-character operators !=, &lt;&gt;, &lt;=, &gt;= and ==; if the second
        /// character does not complete one, it is put back and the first stands alone, so =&gt;
        /// gives = and leaves &gt; for the next token.
        /// </summary>
        private Token ReadOperator()
        {
            if (AtEnd())
            {
                return Token.Empty;
            }

            char first = ReadChar();
            bool twoChars = first == '!' || first == '<' || first == '>' || first == '=';
            if (twoChars && !AtEnd())
            {
                char second = ReadChar();
                if (first == '!' && second == '=')
                {
                    return new Token(string.Concat("", first, second), TokenKind.Operator);
                }
                if (first == '<' && second == '>')
                {
                    return new Token(string.Concat("", first, second), TokenKind.Operator);
                }
                if (first == '<' && second == '=')
                {
                    return new Token(string.Concat("", first, second), TokenKind.Operator);
                }
                if (first == '>' && second == '=')
                {
                    return new Token(string.Concat("", first, second), TokenKind.Operator);
                }
                if (first == '=' && second == '=')
                {
                    return new Token(string.Concat("", first, second), TokenKind.Operator);
                }
                Backtrack();
            }
            return new Token(string.Concat("", first), TokenKind.Operator);
        }

        private string ReadDoubleQuoted()
        {
            ReadChar();
            this.isQuoted = true;
            return ReadUntil('"');
        }

        private string ReadBacktickQuoted()
        {
            ReadChar();
            this.isQuoted = true;
            return ReadUntil('`');
        }

        /// <summary>
        /// The opening character picks the closer: ' or " close with themselves, anything else (the
        /// [ of a bracketed name) closes with ].
        /// </summary>
        private string ReadBracketQuoted()
        {
            char ch = ReadChar();
            char closing = ']';
            if (ch == '"' || ch == '\'')
            {
                closing = ch;
            }
            this.isQuoted = true;
            return ReadUntil(closing);
        }

        /// <summary>
        /// The opening quote was already read, so start is its index, used in the error message. A
        /// backslash makes the next character literal and is itself dropped. For single quotes a
        /// doubled '' stands for one quote: in 'it''s' the first ' of the pair sets doubled and is
        /// skipped, the second appends ' and clears it, and the last ' closes the text, giving
        /// it's.
        /// </summary>
        private string ReadUntil(char closing)
        {
            TextBuffer buffer = new TextBuffer();
            int start = state.position - 1;
            bool closed = false;
            bool escaped = false;
            bool doubled = false;

            while (!AtEnd())
            {
                char ch = ReadChar();
                if (escaped)
                {
                    buffer.Append(ch);
                    escaped = false;
                }
                else if (ch == closing)
                {
                    if (closing == '\'' && !AtEnd() && (PeekChar() == '\'' || doubled))
                    {
                        if (doubled)
                        {
                            buffer.Append(ch);
                        }
                        doubled = !doubled;
                        continue;
                    }
                    closed = true;
                    break;
                }
                else if (ch == '\\')
                {
                    escaped = true;
                }
                else
                {
                    buffer.Append(ch);
                }
            }

            // Reaching the end without the closer is an error naming the expected quote and the
            // index of the opening one.
            if (!closed)
            {
                throw CreateError(Messages.Format("Could not find expected closing quote character {0} matching the one found at position {1}", new object[] { closing, start }));
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Indexes the string directly, so callers check AtEnd first.
        /// </summary>
        private char PeekChar()
        {
            return this.sql[state.position];
        }

        /// <summary>
        /// A bare string word ends at any character that is neither accepted by the
        /// identifier-character check nor a string start.
        /// </summary>
        private bool IsWordEnd(char ch)
        {
            if (OracleDialect.IsIdentifierCharacter(ch, 769, 895))
            {
                return false;
            }
            if (IsStringStart(ch))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Characters accepted by the identifier-character check and any of $@:_-#.* continue a
        /// name, so a-b and t$1 each stay one token.
        /// </summary>
        private bool IsIdentifierEnd(char ch)
        {
            if (OracleDialect.IsIdentifierCharacter(ch, 551, 601))
            {
                return false;
            }
            return "$@:_-#.*".IndexOf(ch) < 0;
        }

        private bool IsIdentifierStart(char ch)
        {
            if (RowEnumerator.j(ch, 'ϼ', 902))
            {
                return true;
            }
            if (ch == '"')
            {
                return true;
            }
            return "$@:_[*`.".IndexOf(ch) >= 0;
        }

        /// <summary>
        /// '#' and both quote characters open a string.
        /// </summary>
        private bool IsStringStart(char ch)
        {
            if (RowEnumerator.j(ch, 'ʛ', 737))
            {
                return true;
            }
            if (ch == '#')
            {
                return true;
            }
            return ch == '\'' || ch == '"';
        }

        /// <summary>
        /// '*' and '.' are listed, but NextToken tests IsIdentifierStart first, so those two never
        /// reach ReadOperator from there.
        /// </summary>
        private bool IsOperatorChar(char ch)
        {
            return "!<=>()*,.".IndexOf(ch) >= 0;
        }

        public bool AtEnd()
        {
            return state.position >= this.sql.Length;
        }

        /// <summary>
        /// Reads one character, looks at the one after it, and steps back, leaving the cursor where
        /// it was.
        /// </summary>
        private char PeekSecondChar()
        {
            ReadChar();
            char ch = PeekChar();
            Backtrack();
            return ch;
        }

        /// <summary>
        /// At end of input it throws through CreateError rather than returning a sentinel
        /// character.
        /// </summary>
        private char ReadChar()
        {
            if (AtEnd())
            {
                throw CreateError(Messages.Format("End of input text was reached.", new object[0]));
            }
            return this.sql[state.position++];
        }

        /// <summary>
        /// Meant to follow a ReadChar; it steps back one index with no lower bound check.
        /// </summary>
        internal void Backtrack()
        {
            state.position = state.position - 1;
        }

        /// <summary>
        /// Moves the cursor to any index without touching the current token.
        /// </summary>
        internal void SetPosition(int position)
        {
            state.position = position;
        }

        /// <summary>
        /// Throws the exception built by Messages.Error itself, so the throw at each call site is
        /// never reached; the message holds the cause and the full statement.
        /// </summary>
        public Exception CreateError(string cause)
        {
            throw Messages.Error("SqlException", "Malformed SQL Statement: {0}\r\nStatement:{1}", new object[] { cause, this.sql });
        }

        /// <summary>
        /// Fills the Operators table once, before the type is first used.
        /// </summary>
        static SqlParser()
        {
            Operators = new string[] { "+", "-", "*", "/", ">", "<", "==", ">=", "<=", "!=" };
        }
    }
}
