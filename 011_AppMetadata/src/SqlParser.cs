using System;
using System.Collections.Generic;
using System.Text;

namespace App.Metadata
{
    /// <summary>
    /// Parses a SQL statement. The provided SQL string is broken up into tokens, and the methods on this
    /// class progressively consume those tokens as the statement is built up into query objects.
    /// </summary>
    public class SqlParser
    {
        private static string[] operators = new string[] { "==", ">=", "<=", "!=", "+", "-", "*", "/", ">", "<" };
        private string sqlText;
        private int position;
        private ColumnValueSpec currentToken;
        private bool quoted;
        private int lastPosition;
        internal bool AllowOperators = false;
        internal int ParameterCount = 0;

        /// <summary>
        /// Creates a new SQL parser. The statement to be parsed is provided.
        /// </summary>
        /// <param name="sql">The SQL to be parsed.</param>
        public SqlParser(string sql)
        {
            this.sqlText = sql;
            this.position = 0;
            this.lastPosition = 0;
            this.currentToken = ColumnValueSpec.Empty;
        }

        /// <summary>
        /// Reads the next token, advancing the position, and returns its value.
        /// </summary>
        public string NextValue()
        {
            String s = this.ReadToken().Value;
            return s;
        }

        /// <summary>
        /// Returns the token that was read last.
        /// </summary>
        /// <returns>The current token.</returns>
        public ColumnValueSpec CurrentToken()
        {
            ColumnValueSpec t = this.currentToken;
            return t;
        }

        /// <summary>
        /// Returns the statement text from the marked start position up to the current position.
        /// </summary>
        /// <returns></returns>
        public string ReadStatementText()
        {
            int val1 = this.position;

            // When the position has run past the end of the text, pull it back by one so the slice
            // end stays within the string.
            if (!(val1 <= (sqlText.Length)))
                val1--;

            string nextText = StringHelper.Slice(this.sqlText, this.lastPosition, val1);
            // Trailing semicolons and line breaks are trimmed so the returned text holds only the
            // statement itself.
            string retValue = nextText.Trim(new char[] { ' ', '\t', '\r', '\n', ';' });
            return retValue;
        }

        /// <summary>
        /// Skips any whitespace and marks the current position as the start of the statement text.
        /// </summary>
        public void MarkTokenStart()
        {
            this.SkipWhitespace();
            this.lastPosition = this.position;
        }

        /// <summary>
        /// Returns the current position.
        /// </summary>
        public int GetPosition()
        {
            int val1 = this.position;
            return val1;
        }

        /// <summary>
        /// Reads the next token and advances the position in the SQL.
        /// Throws an Exception if a token other than an identifier is found.
        /// </summary>
        /// <returns>The next token providing it's an identifer, otherwise throws an Exception.</returns>
        public ColumnValueSpec ExpectIdentifier()
        {
            ColumnValueSpec s = this.ReadToken();
            ColumnValueSpec retValue;
            // Passes when the token is an identifier or the end token; every other kind throws, so
            // callers must check IsEnd themselves.
            if (!(!s.IsEnd() && !(s.Kind == TokenKind.Identifier)))
                retValue = s;
            else
                throw this.CreateParseError("Expecting identifier but found " + s.Kind + " with value \"" + s.Value + "\" instead.");

            return retValue;
        }

        /// <summary>
        /// Reads the next token and advances the position in the SQL.
        /// Throws an Exception if the statement has ended or the token doesn't match the expected value.
        /// </summary>
        public void ExpectKeyword(String expected)
        {
            ColumnValueSpec t = this.ReadToken();
            if (t.IsEnd())
                throw this.CreateParseError("Expected \"" + expected + "\" but found end of statement instead.");

            if (!(t.Matches(expected)))
                throw this.CreateParseError("Expecting identifier \"" + expected + "\" but found " +
                    t.Kind + " with value \"" + t.Value + "\" instead.");
        }

        /// <summary>
        /// Reads the next token and advances the position in the SQL.
        /// Throws an Exception if the statement has ended or the token doesn't equal the expected value.
        /// </summary>
        public void ExpectToken(string b)
        {
            ColumnValueSpec t = this.ReadToken();
            if (t.IsEnd())
                throw this.CreateParseError("Expected \"" + b + "\" but found end of statement instead.");

            if (!(t.Equals(b)))
                throw this.CreateParseError("Expecting token \"" + b + "\" but found " +
                    t.Kind + " with value \"" + t.Value + "\" instead.");
        }

        /// <summary>
        /// Reads in the next token in the SQL and returns it, moving the current position forward in the
        /// process.
        /// </summary>
        /// <returns>The next token.</returns>
        public ColumnValueSpec ReadToken()
        {
            this.SkipWhitespace();
            ColumnValueSpec retT;

            if (this.IsAtEnd())
            {
                this.currentToken = ColumnValueSpec.Empty;
                this.quoted = false;
                retT = ColumnValueSpec.Empty;
            }
            else
            {
                char ch = this.CurrentChar();
                this.currentToken = ColumnValueSpec.Empty;
                this.quoted = false;
                // A '?' placeholder is checked before anything else, so it becomes the Parameter
                // token whatever follows it.
                if (ch == '?')
                {
                    this.ReadChar();
                    this.currentToken = ColumnValueSpec.Parameter;
                }
                else if (this.AllowOperators && !(ch == '/' && this.position + 1 < this.sqlText.Length && this.sqlText[this.position + 1] == '*') && ((this.currentToken = ReadStandardOperator()) != ColumnValueSpec.Empty))
                {
                    return this.currentToken;
                }
                else if (IsWordStart(ch))
                {
                    this.currentToken = this.ReadWord();
                }
                else if (IsValueStart(ch))
                {
                    this.currentToken = this.ReadValue();
                }
                else if (char.IsDigit(ch) || ch == '-')
                {
                    this.currentToken = this.ReadNumber();
                }
                else if (IsOperatorStart(ch))
                {
                    this.currentToken = this.ReadOperator();
                }
                else if (ch == ';')
                {
                    this.ReadChar();
                    this.currentToken = ColumnValueSpec.Empty;
                }
                else if (ch == '/' && this.PeekNextChar() == '*')
                {
                    /* Skip the opening comment marker */
                    this.ReadChar();
                    this.ReadChar();
                    this.currentToken = this.ReadComment();
                }
                else
                    throw this.CreateParseError("Unknown token " + ch + " encountered during parsing at position " + this.position);
                retT = this.currentToken;
            }
            return retT;
        }

        /// <summary>
        /// Reads the next token in the SQL, but does not advance the current position (i.e. "Peek" at the next
        /// token).
        /// Returns this token.
        /// </summary>
        /// <returns>The next token.</returns>
        public ColumnValueSpec PeekToken()
        {
            // Both the position and the current token are restored, so peeking never changes what
            // CurrentToken returns; the quoted flag is left as the read set it.
            int p = this.position;
            ColumnValueSpec t = this.currentToken;
            ColumnValueSpec retTok = this.ReadToken();
            this.position = p;
            this.currentToken = t;
            return retTok;
        }

        /// <summary>
        /// This attempts to parse a standard operator e.g. '>=', '==', '+', ...
        /// </summary>
        /// <returns>The empty token if no 'standard' operator is found, else the operator token.</returns>
        private ColumnValueSpec ReadStandardOperator()
        {
            ColumnValueSpec nextTok = this.FindOperatorAt(this.position);

            // On a match the position moves past the whole symbol, e.g. 2 characters for ">=" and
            // 1 for "+".
            if (!(nextTok == ColumnValueSpec.Empty))
            {
                this.currentToken = nextTok;
                this.position += nextTok.Value.Length;
                return this.currentToken;
            }
            else
                return ColumnValueSpec.Empty;
        }

        /// <summary>
        /// Finds the standard operator at the passed in location.
        /// e.g. '>=', '==', '+', ...
        /// </summary>
        private ColumnValueSpec FindOperatorAt(int position)
        {
            // The list is tried in order and the first prefix match wins; two-character operators
            // come first, so ">=" in the text comes back as ">=".
            foreach (string op_symbol in operators)
            {
                if (position < sqlText.Length && StringHelper.Tail(sqlText, position).StartsWith(op_symbol))
                    return new ColumnValueSpec(op_symbol, TokenKind.Operator);
            }
            return ColumnValueSpec.Empty;
        }

        /// <summary>
        /// Formats a token for SQL using the default identifier quoting.
        /// </summary>
        internal static string FormatToken(ColumnValueSpec tok)
        {
            string s = FormatTokenFor(tok, IdentifierQuoter.Default);
            return s;
        }

        internal static string FormatTokenFor(ColumnValueSpec okToken, IdentifierQuoter firstTable)
        {
            /* Identifiers are quoted, lists, numbers, booleans and methods are written as they are */
            if (okToken.Kind == TokenKind.Identifier)
                return FormatIdentifier(okToken.Value, firstTable);
            else if (okToken.Kind == TokenKind.List || okToken.Kind == TokenKind.Number || okToken.Kind == TokenKind.Boolean || okToken.Kind == TokenKind.Method)
                return okToken.Value;
            else
            {
                string strToken = okToken.Value;

                /* Escape all quotes */
                System.Text.StringBuilder sb = new System.Text.StringBuilder("'");
                for (int i = 0; i < strToken.Length; i++)
                {
                    char chr = strToken[i];
                    // Backslashes and single quotes are escaped with a backslash, so it's ->
                    // 'it\'s', the same escaping ReadDelimited reads back.
                    if (chr == '\\' || chr == '\'')
                        sb.Append('\\');
                    sb.Append(chr);
                }
                sb.Append("'");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Quotes an identifier, but doesn't quote '*'.
        /// </summary>
        internal static string FormatIdentifier(string tok, IdentifierQuoter defaultTable)
        {
            string upperCaseEscapedToken = tok.Trim();

            // '*' is left as it is so that "SELECT *" isn't turned into a quoted column name.
            if (!upperCaseEscapedToken.Equals("*"))
                upperCaseEscapedToken = defaultTable.Format(upperCaseEscapedToken);

            return upperCaseEscapedToken;
        }

        /// <summary>
        /// This skips any whitespace, moving the current position up to the first non whitespace
        /// character.
        /// </summary>
        private void SkipWhitespace()
        {
            while (!this.IsAtEnd())
            {
                char ch = this.ReadChar();

                /* Whitespace check */
                if (!char.IsWhiteSpace(ch))
                {
                    // The first non-whitespace character is handed back so the next read starts on
                    // it.
                    this.StepBack();
                    break;
                }
            }
        }

        /// <summary>
        /// Reads a token that began with a 'word'.
        /// Quoted names are read up to their closing character. Other words are read until whitespace
        /// or a character that ends a word; a period continues the word with a nested name.
        /// </summary>
        private ColumnValueSpec ReadWord()
        {
            char ch = this.CurrentChar();
            bool bracketsOrQuotes = false;
            ColumnValueSpec retTok = null;
            if (ch == '[')
            {
                retTok = new ColumnValueSpec(this.ReadBracketOrQuoted(), true, TokenKind.Identifier);
                bracketsOrQuotes = true;
            }
            else if (ch == '"')
            {
                retTok = new ColumnValueSpec(this.ReadDoubleQuoted(), true, TokenKind.Identifier);
                bracketsOrQuotes = true;
            }
            else if (ch == '`')
            {
                retTok = new ColumnValueSpec(this.ReadBacktickQuoted(), true, TokenKind.Identifier);
                bracketsOrQuotes = true;
            }
            else if (ch == '*')
            {
                retTok = new ColumnValueSpec(this.ReadChar().ToString(), TokenKind.Identifier);
                bracketsOrQuotes = true;
            }
            else
            {
                StringBuilder token = new StringBuilder();
                string directNestedColumn = "";

                while (this.IsAtEnd() == false)
                {
                    ch = this.ReadChar();

                    /* Whitespace check - escape from this  */
                    if (char.IsWhiteSpace(ch))
                    {
                        this.StepBack();
                        break;
                    }

                    /* Period, nested column! */
                    if (ch == '.')
                    {
                        // The part after the period is read by a recursive call, so "a.b.c"
                        // becomes one identifier token.
                        ColumnValueSpec columnAfterPeriod = this.ReadWord();
                        directNestedColumn = columnAfterPeriod.Value;
                        token.Append(ch);

                        // A trailing period with nothing after it is kept on the token.
                        if (directNestedColumn.Length > 0)
                            token.Append(directNestedColumn);

                        break;
                    }

                    /* Check for characters that end a word */
                    if (IsWordTerminator(ch))
                    {
                        /* Just backtrack, letting ReadToken handle these */
                        this.StepBack();
                        break;
                    }

                    /* Ok, it must be just a normal letter, carry on appending to token */
                    token.Append(ch);
                }

                string word = token.ToString();

                /* Check for 'null' */
                if (StringHelper.EqualsIgnoreCase(word, "null"))
                    retTok = ColumnValueSpec.Null;
                else
                {
                    /* Check for true or false */
                    if (StringHelper.EqualsIgnoreCase(word, "true") ||
                        StringHelper.EqualsIgnoreCase(word, "false"))
                    {
                        // Booleans are stored in lower case, so TRUE and True both come out as
                        // "true".
                        retTok = new ColumnValueSpec(word.ToLower(), TokenKind.Boolean);
                    }
                    else
                    {
                        retTok = new ColumnValueSpec(word, TokenKind.Identifier);
                    }
                }
            }

            /* A quoted name may be directly followed by further parts of the name; keep reading
                while identifiers follow. */
            while (bracketsOrQuotes && !this.IsAtEnd() && IsWordStart(this.CurrentChar()) && retTok.Kind.Equals(TokenKind.Identifier))
            {
                ColumnValueSpec columnAfterPeriod = this.ReadWord();
                retTok = new ColumnValueSpec(retTok.Value + columnAfterPeriod.Value, TokenKind.Identifier);
            }

            return retTok;
        }

        /// <summary>
        /// Reads a value. A value starting with a quote is read up to its closing quote, any other value
        /// is read until whitespace or a character that ends a value.
        /// </summary>
        private ColumnValueSpec ReadValue()
        {
            char ch = this.CurrentChar();
            ColumnValueSpec retTok;
            // Quoted values go through ReadBracketOrQuoted, which here closes on the same quote
            // character that opened them.
            if (ch == '\'' || ch == '"')
            {
                retTok = new ColumnValueSpec(this.ReadBracketOrQuoted(), true, TokenKind.String);
            }
            else
            {
                System.Text.StringBuilder token = new System.Text.StringBuilder();
                while (this.IsAtEnd() == false)
                {
                    ch = this.ReadChar();

                    /* Whitespace check - escape from this  */
                    if (char.IsWhiteSpace(ch))
                        break;

                    /* Characters that end a value */
                    if (this.IsValueTerminator(ch))
                    {
                        /* Just backtrack, letting ReadToken handle these */
                        this.StepBack();
                        break;
                    }

                    /* Ok, it must be just a normal letter, carry on appending to token */
                    token.Append(ch);
                }

                // An empty value gives the empty token, which callers read as the end of the
                // statement.
                if (token.Length > 0)
                    retTok = new ColumnValueSpec(token.ToString(), TokenKind.String);
                else
                    retTok = ColumnValueSpec.Empty;
            }

            return retTok;
        }

        private ColumnValueSpec ReadNumber()
        {
            ColumnValueSpec numTok = ColumnValueSpec.Empty;
            System.Text.StringBuilder token = new System.Text.StringBuilder();

            while (!this.IsAtEnd())
            {
                char ch = this.ReadChar();
                // ',', ')', '=' and ';' end a number and are left in place for the next read.
                if ((ch == ',' || ch == ')' || ch == '=' || ch == ';'))
                {
                    this.StepBack();
                    break;
                }
                /* Whitespace check - escape from this  */
                if (char.IsWhiteSpace(ch))
                    break;

                token.Append(ch);

                /* Stop before an operator */
                if (this.AllowOperators && (this.PeekToken().Kind == TokenKind.Operator))
                    break;
            }
            if (token.Length > 0)
            {
                try
                {
                    // The parse only tests whether the text is numeric; text that fails, such as
                    // "12abc", is kept as a String token.
                    NumberParser.Parse(token.ToString(), 0d);
                    numTok = new ColumnValueSpec(token.ToString(), TokenKind.Number);
                }
                catch (System.Exception)
                {
                    numTok = new ColumnValueSpec(token.ToString(), TokenKind.String);
                }
            }
            ColumnValueSpec returnTok = numTok;
            return returnTok;
        }

        private ColumnValueSpec ReadComment()
        {
            ColumnValueSpec comment = ColumnValueSpec.Empty;
            System.Text.StringBuilder token = new System.Text.StringBuilder();
            while (!this.IsAtEnd())
            {
                char ch = this.ReadChar();
                /* End of comment */
                if (ch == '*' && this.CurrentChar() == '/')
                {
                    this.ReadChar();
                    break;
                }
                token.Append(ch);
            }
            if (token.Length > 0)
            {
                comment = new ColumnValueSpec(token.ToString(), TokenKind.Comment);
            }
            ColumnValueSpec returnTok = comment;
            return returnTok;
        }

        /// <summary>
        /// Read in an operator of one or two characters.
        /// </summary>
        private ColumnValueSpec ReadOperator()
        {
            if (this.IsAtEnd())
                return ColumnValueSpec.Empty;

            /* operators can only be up to at most 2 chars long, advance past as many possible. */
            char cOne = this.ReadChar();

            // Only '!', '<', '>' and '=' can begin a two-character operator; the second character
            // is taken back if the pair isn't recognised.
            if ((cOne == '!' || cOne == '<' || cOne == '>' || cOne == '=') && (!this.IsAtEnd()))
            {
                char cTwo = this.ReadChar();
                if (cOne == '!' & cTwo == '=')
                {
                    return new ColumnValueSpec(cOne.ToString() + cTwo, TokenKind.Operator);
                }
                else if (cOne == '<' & cTwo == '>')
                {
                    return new ColumnValueSpec(cOne.ToString() + cTwo, TokenKind.Operator);
                }
                else if (cOne == '<' & cTwo == '=')
                {
                    return new ColumnValueSpec(cOne.ToString() + cTwo, TokenKind.Operator);
                }
                else if (cOne == '>' & cTwo == '=')
                {
                    return new ColumnValueSpec(cOne.ToString() + cTwo, TokenKind.Operator);
                }
                else if (cOne == '=' & cTwo == '=')
                {
                    return new ColumnValueSpec(cOne.ToString() + cTwo, TokenKind.Operator);
                }
                else
                    this.StepBack();/* backtrack, cTwo is an extra char. */
            }

            return new ColumnValueSpec(cOne.ToString(), TokenKind.Operator);
        }

        /// <summary>
        /// Reads a string enclosed in double quotes, complete with whitespace and escaped quotes.
        /// </summary>
        private string ReadDoubleQuoted()
        {
            this.ReadChar();
            char cEndScopeChar = '"';
            this.quoted = true;
            return this.ReadDelimited(cEndScopeChar);
        }

        /// <summary>
        /// Reads a string enclosed in backticks, complete with whitespace and escaped quotes.
        /// </summary>
        private string ReadBacktickQuoted()
        {
            this.ReadChar();
            char cEndScopeChar = '`';
            this.quoted = true;
            return this.ReadDelimited(cEndScopeChar);
        }

        /// <summary>
        /// Reads a string complete with whitespace and escaped quotes. For example:
        /// ["some Text"] or  ["some \"qouted Text\""] are both valid strings.
        /// </summary>
        private string ReadBracketOrQuoted()
        {
            char c = this.ReadChar();
            char cEndScopeChar = ']';
            // A bracket closes on ']', while a quote closes on the same quote character.
            if (c == '"' || c == '\'')
                cEndScopeChar = c;
            this.quoted = true;
            return this.ReadDelimited(cEndScopeChar);
        }

        private string ReadDelimited(char endingScopeChar)
        {
            System.Text.StringBuilder tokenString = new System.Text.StringBuilder();
            // The position of the opening character, used only in the error message.
            int startTokenPosition = this.position - 1;
            bool endScopeFound = false;
            bool esc = false;
            bool quoteFollowedByQuote = false;
            while (!this.IsAtEnd())
            {
                char ch = this.ReadChar();
                // A backslash takes the next character literally, so \" or \] can appear inside
                // the delimited text.
                if (esc)
                {
                    tokenString.Append(ch);
                    esc = false;
                }
                else if (ch == endingScopeChar)
                {
                    // Within single quotes a doubled '' stands for one quote: the first quote is
                    // kept, the second is skipped by toggling the flag, e.g. 'it''s' -> it's.
                    if (endingScopeChar == '\'' && (!(this.IsAtEnd())) && ((this.CurrentChar() == '\'') || quoteFollowedByQuote))
                    {
                        if (!quoteFollowedByQuote)
                            tokenString.Append(ch);

                        quoteFollowedByQuote = !quoteFollowedByQuote;
                    }
                    else
                    {
                        /* done */
                        endScopeFound = true;
                        break;
                    }
                }
                else if (ch == '\\')
                {
                    esc = true;
                }
                /* Add all other characters within the scope to our string buffer. */
                else
                {
                    tokenString.Append(ch);
                }
            }
            // Reaching the end of the text before the closing character is a parse error.
            if (!endScopeFound)
                throw this.CreateParseError("Could not find expected closing quote character " + endingScopeChar + " matching the one found at position " + startTokenPosition);

            string returnString = tokenString.ToString();
            return returnString;
        }

        /// <summary>
        /// Returns the character at the current position.
        /// </summary>
        private char CurrentChar()
        {
            // No bounds check; callers must make sure the position is not at the end first.
            char tok = this.sqlText[this.position];
            return tok;
        }

        /// <summary>
        /// Checks if a character ends a value, that is it's neither a letter or digit nor a character
        /// that can start a value.
        /// </summary>
        private bool IsValueTerminator(char ch)
        {
            return (char.IsLetterOrDigit(ch)) == false && (IsValueStart(ch) == false);
        }

        private bool IsWordTerminator(char ch)
        {
            // Word-ending characters are those that are neither letters nor digits and not in
            // "$@:_-#.*"; with operators on, a character that starts an operator also ends the
            // word.
            return !char.IsLetterOrDigit(ch) && ((this.AllowOperators && (FindOperatorAt(this.position - 1).Kind == TokenKind.Operator)) || ("$@:_-#.*".IndexOf(ch) < 0));
        }

        private bool IsWordStart(char ch)
        {
            return (char.IsLetter(ch) || (ch == '"') || ("$@:_[*`.".IndexOf(ch) >= 0));
        }

        /// <summary>
        /// Checks if a character can start a value.
        /// </summary>
        private bool IsValueStart(char ch)
        {
            return char.IsLetter(ch) || (ch == '#') || (ch == '\'' || ch == '"');
        }

        private bool IsOperatorStart(char ch)
        {
            return ("!<=>()*,.".IndexOf(ch) >= 0);
        }

        /// <summary>
        /// Returns true if we are at the end of our SQL String.
        /// </summary>
        public bool IsAtEnd()
        {
            return (position >= sqlText.Length);
        }

        private char PeekNextChar()
        {
            // Throws if the current or next position is at the end of the text.
            this.ReadChar();
            char next = this.CurrentChar();
            this.StepBack();

            /* Return back to current position */
            return next;
        }

        /// <summary>
        /// This consumes a character at the current position in the SQL text. It throws an exception if the
        /// SQL text has ended.
        /// </summary>
        private char ReadChar()
        {
            if (this.IsAtEnd())
                throw this.CreateParseError("Tried to read from input text when it was ended.");

            return sqlText[position++];
        }

        internal void StepBack()
        {
            position--;
        }

        internal void SetPosition(int position)
        {
            this.position = position;
        }

        public Exception CreateParseError(String message)
        {
            String fullMessage = "Malformed SQL Statement: " + message + "\r\nStatement: " + this.sqlText;
            // Always throws, so "throw CreateParseError(...)" at call sites never reaches its own
            // throw.
            throw new Exception(fullMessage);
        }
    }
    /// <summary>
    /// A token that holds a list of values, e.g. a, b, 'c', 'd', 'e'.
    /// </summary>
    internal class ValueList : ColumnValueSpec
    {
        private ItemList<ColumnValueSpec> items = new ItemList<ColumnValueSpec>();

        public ValueList() : base("", TokenKind.List)
        {
        }

        public void AddValue(ColumnValueSpec tok)
        {
            this.items.Add(tok);
        }

        public override string ToString()
        {
            StringBuilder val = new StringBuilder();
            val.Append("(");
            int i = 0;
            for (; i < this.items.Size(); i++)
            {
                ColumnValueSpec val2 = this.items.ItemAt(i);

                if (i > 0)
                {
                    val.Append(",");
                }

                // Quoted items are written back through the token formatting, so strings are
                // escaped in single quotes and identifiers are quoted as identifiers.
                if (val2.Quoted)
                {
                    val.Append(SqlParser.FormatToken(val2));
                }
                else
                {
                    val.Append(val2.Value);
                }
            }

            val.Append(")");
            string s = val.ToString();
            return s;
        }
    }
    /// <summary>
    /// A SQL 'UPDATE' statement, either with a SET list or with a column list filled from a SELECT.
    /// </summary>
    public class UpdateStatement : QueryBase
    {
        private SelectStatement selectSource;
        /// <summary>
        /// Constructs an empty Update.
        /// </summary>
        public UpdateStatement()
        {
        }

        /// <summary>
        /// Builds an 'UPDATE' from the parser.
        /// </summary>
        /// <param name="parser"></param>
        public UpdateStatement(SqlParser parser)
        {
            this.ParseTableName(parser);
            ColumnValueSpec s = parser.PeekToken();
            // "UPDATE t (a, b) SELECT ..." form: the column list in parentheses must be followed
            // by a SELECT.
            if (s.Equals("("))
            {
                parser.ReadToken();
                this.ParseColumnList(parser, ")");
                parser.ExpectKeyword("SELECT");
                this.selectSource = new SelectStatement(parser);
                // Columns are paired by position, so the SELECT must give exactly as many columns
                // as the list, e.g. 2 and 2.
                if (this.selectSource.Columns.Size() != this.Columns.Size())
                    throw parser.CreateParseError("SQL column count does not match.");

                for (int i = 0; i < this.Columns.Size(); i++)
                {
                    if ((this.Columns.ItemAt(i).Name.Equals("*")) || (this.selectSource.Columns.ItemAt(i).Name.Equals("*")))
                        throw new Exception("Column name '*' cannot be used for UPDATE-SELECT query.");
                    // Each selected column is aliased to its target column, so the SELECT's output
                    // names match the update list.
                    this.selectSource.Columns.ItemAt(i).Alias = this.Columns.ItemAt(i).Name;
                }

            }
            else
            {
                this.ParseAssignments(parser);
                this.ParseWhere(parser, true);
                // The SET form is the only one that reads a WHERE clause and the remaining
                // clauses.
                base.ParseRemainder(parser);
            }
        }
        /// <summary>
        /// Makes a new empty Update.
        /// </summary>
        protected internal override QueryBase CreateEmptyStatement()
        {
            QueryBase returnUpdate = new UpdateStatement();
            return returnUpdate;
        }

        /// <summary>
        /// Outputs a properly formed SQL 'UPDATE' statement.
        /// </summary>
        /// <returns>An 'UPDATE' statement as a string.</returns>
        public override String ToSql(IdentifierQuoter firstTable)
        {
            StringBuilder query = new StringBuilder();
            query.Append("UPDATE ").Append(firstTable.Format(this.TableName)).Append(" ");

            if (this.selectSource != null)
            {
                query.Append("(");
                for (int i = 0; i < Columns.Size(); i++)
                {
                    if (i > 0)
                    {
                        query.Append(",");
                    }
                    query.Append(firstTable.Format(Columns.ItemAt(i).Name));
                }
                // The SELECT form writes no WHERE clause; any filtering goes in the SELECT itself.
                query.Append(") ").Append(this.selectSource.ToSql(firstTable));
            }
            else
            {
                // A second space is added here after the one following the table name, giving
                // "UPDATE t  SET ...".
                query.Append(" SET ");
                for (int i = 0; i < Columns.Size(); i++)
                {
                    if (i > 0)
                    {
                        query.Append(", ");
                    }
                    query.Append(firstTable.Format(Columns.ItemAt(i).Name)).
                            Append(" = ");

                    if (Columns.ItemAt(i).Value.IsExpression())
                    {
                        query.Append(Columns.ItemAt(i).Value.ToSql(firstTable));
                    }
                    else
                    {
                        query.Append(SqlParser.FormatTokenFor(Columns.ItemAt(i).Value, firstTable));
                    }
                }

                if (WhereClause != null)
                {
                    query.Append(" WHERE ");
                    this.AppendWhereClause(query, firstTable);
                }
            }

            String retString = query.ToString();
            return retString;
        }

        public void ParseTableName(SqlParser parser)
        {
            ColumnValueSpec tok = parser.ReadToken();
            if (tok.IsEnd())
                throw parser.CreateParseError("Expected table name but statement ended prematurely.");

            this.TableName = tok.Value;
        }

        public void ParseAssignments(SqlParser parser)
        {
            parser.ExpectKeyword("SET");
            while (true)
            {
                ColumnValueSpec name = parser.ReadToken();
                // Each assignment is read as exactly three tokens, so the operator token is not
                // checked to be '='.
                ColumnValueSpec op = parser.ReadToken();
                ColumnValueSpec value = parser.ReadToken();
                if (name.IsEnd() || op.IsEnd() || value.IsEnd())
                    throw parser.CreateParseError("Expected column=value expression but statement ended prematurely.");

                // Each '?' is given the next number in sequence as an @-named parameter, in the
                // order the values appear.
                if (value.Equals(ColumnValueSpec.Parameter))
                    value = new ColumnValueSpec("@" + this.ParameterIndex++, TokenKind.Identifier);
                this.Columns.Add(new ColumnAssignment(name.Value, "", value));

                /* Expect 'WHERE' or ',' for the next spec. */
                ColumnValueSpec next = parser.PeekToken();
                // The loop ends at the end of the statement or at WHERE, which is left unread for
                // ParseWhere.
                if (next.IsEnd() || next.Equals("WHERE"))
                    break;
                else if (!next.Equals(","))
                    throw parser.CreateParseError("Expected ',' but found: " + next);
                else
                    /* Consume the ',' since we've seen it. */
                    parser.ReadToken();
            }

        }

        public SelectStatement GetSelectSource()
        {
            SelectStatement returnSelect = this.selectSource;
            return returnSelect;
        }
    }
    /// <summary>
    /// Holds a piece of SQL text that is written out unchanged.
    /// </summary>
    public class RawSqlFragment : QueryBase
    {
        internal String SqlText;
        /// <summary>
        /// Creates a fragment holding the given SQL text.
        /// </summary>
        public RawSqlFragment(String value)
        {
            this.SqlText = value;
        }

        public String GetText()
        {
            string retValue = this.SqlText;
            return retValue;
        }

        /// <summary>
        /// Returns the text the fragment was created with.
        /// </summary>
        public override String ToSql(IdentifierQuoter firstTable)
        {
            string returnString = this.SqlText;
            return returnString;
        }
    }
}
