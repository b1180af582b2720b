/*
 * Splits a SQL string into Token objects on demand by moving an index through the text. NextToken
 * skips whitespace, picks a reader from the next character, and stores the result as the current
 * token. PeekToken runs NextToken and then restores the index and current token, which gives the
 * parsers one token of lookahead. When MatchKeywords is set, entries of the Operators list are
 * tried before any other reader and also end identifiers and numbers. Errors are raised through
 * CreateError, which throws.
 */
namespace App.Data.Sql
{
    using System;
    using System.Linq;
    using System.Text;

    internal class Tokenizer
    {
        private string sql;

        /// <summary>
        /// Position of the next character to read. Every reader advances it, and Unread steps it
        /// back one.
        /// </summary>
        private int index;

        /// <summary>
        /// The token most recently returned by NextToken, or Token.Empty at the start and at the
        /// end of input.
        /// </summary>
        private Token currentToken;

        private bool lastWasQuoted;

        /// <summary>
        /// Start of the span returned by GetRawText, set by MarkStart.
        /// </summary>
        private int startIndex;

        /// <summary>
        /// When true, the Operators list is tried first for each token, and an operator also ends
        /// identifiers and numbers.
        /// </summary>
        internal bool MatchKeywords;

        /// <summary>
        /// Nesting depth of parenthesized table lists, kept by the select parser.
        /// </summary>
        internal int ParenDepth = 0;

        public Tokenizer(string sql)
        {
            this.sql = sql;
            this.index = 0;
            this.startIndex = 0;
            this.currentToken = Token.Empty;
        }

        public string NextText()
        {
            string text = this.NextToken().Text;
            return text;
        }

        public Token Current()
        {
            Token token = this.currentToken;
            return token;
        }

        /// <summary>
        /// Returns the text between MarkStart and the current index, trimmed of whitespace and
        /// semicolons at both ends. An index past the end of the text is pulled back by one before
        /// the cut.
        /// </summary>
        public string GetRawText()
        {
            int end = this.index;
            if (end > this.sql.Length)
            {
                end--;
            }

            string raw = EncodingHelper.SubstringRange(this.sql, this.startIndex, end);
            string trimmed = raw.Trim(new char[]
            {
 ' ', '\t', '\r', '\n', ';'
            });
            return trimmed;
        }

        /// <summary>
        /// Skips whitespace first so the span begins at the next token.
        /// </summary>
        public void MarkStart()
        {
            this.SkipWhitespace();
            this.startIndex = this.index;
        }

        public int Position()
        {
            int position = this.index;
            return position;
        }

        /// <summary>
        /// Accepts the end of input as well as any NONE token, quoted or not; only a token of
        /// another kind throws.
        /// </summary>
        public Token ExpectIdentifier()
        {
            Token token = this.NextToken();
            Token result;
            if (!token.IsEmpty() && token.Kind != SqlValueKind.NONE)
            {
                throw this.CreateError("Expecting identifier but found " + token.Kind + " with value \"" + token.Text + "\" instead.");
            }
            else
            {
                result = token;
            }

            return result;
        }

        /// <summary>
        /// Matching uses Token.IsKeyword, so a quoted word or a token of another kind is rejected.
        /// </summary>
        public void ExpectWord(string word)
        {
            Token token = this.NextToken();
            if (token.IsEmpty())
            {
                throw this.CreateError("Expected \"" + word + "\" but found end of statement instead.");
            }

            if (!token.IsKeyword(word))
            {
                throw this.CreateError(string.Concat(new object[]
                {
 "Expecting identifier \"",
 word,
 "\" but found ",
 token.Kind,
 " with value \"",
 token.Text,
 "\" instead."
                }));
            }
        }

        /// <summary>
        /// Compares with Token.Equals against a string, so only the text matters, ignoring case and
        /// kind.
        /// </summary>
        public void ExpectToken(string expected)
        {
            Token token = this.NextToken();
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
 token.Text,
 "\" instead."
                }));
            }
        }

        /// <summary>
        /// At the end of input the current token becomes Token.Empty. Otherwise the checks run in a
        /// fixed order. Without MatchKeywords, "-5" reaches the number reader and "*" the
        /// identifier reader; with it, both come back as operators.
        /// </summary>
        public Token NextToken()
        {
            this.SkipWhitespace();
            if (this.IsAtEnd())
            {
                this.currentToken = Token.Empty;
                this.lastWasQuoted = false;
                return Token.Empty;
            }

            char c = this.PeekChar();
            this.currentToken = Token.Empty;
            this.lastWasQuoted = false;
            // '?' always becomes the shared Placeholder token.
            if (c == '?')
            {
                this.ReadChar();
                this.currentToken = Token.Placeholder;
            }
            else
            {
                if (this.MatchKeywords && !(c == '/' && this.index + 1 < this.sql.Length && this.sql[this.index + 1] == '*') && (this.currentToken = this.MatchOperator()) != Token.Empty)
                {
                    Token matched = this.currentToken;
                    return matched;
                }

                // Letters and '"' are taken here, so the value branch below is reached only for a
                // single quote or '#'.
                if (this.IsIdentifierStart(c))
                {
                    this.currentToken = this.ReadIdentifier();
                }
                else if (this.IsValueStart(c))
                {
                    this.currentToken = this.ReadValue();
                }
                else if (char.IsDigit(c) || c == '-')
                {
                    this.currentToken = this.ReadNumber();
                }
                else if (this.IsSymbolChar(c))
                {
                    this.currentToken = this.ReadSymbol();
                }
                else if (c == ';')
                {
                    this.ReadChar();
                    this.currentToken = Token.Empty;
                }
                else
                {
                    if (c != '/' || this.PeekNextChar() != '*')
                    {
                        throw this.CreateError("Unknown token " + c + " encountered during parsing at position " + this.index);
                    }

                    char skipped = this.ReadChar();
                    skipped = this.ReadChar();
                    this.currentToken = this.ReadComment();
                }
            }

            return this.currentToken;
        }

        /// <summary>
        /// Restores only the index and current token, so a peek leaves the parsers' view unchanged.
        /// </summary>
        public Token PeekToken()
        {
            int savedIndex = this.index;
            Token savedToken = this.currentToken;
            Token next = this.NextToken();
            this.index = savedIndex;
            this.currentToken = savedToken;
            Token result = next;
            return result;
        }

        /// <summary>
        /// On a match, the index moves past the operator text.
        /// </summary>
        private Token MatchOperator()
        {
            Token match = this.OperatorAt(this.index);
            Token result;
            if (match != Token.Empty)
            {
                this.currentToken = match;
                this.index += match.Text.Length;
                result = this.currentToken;
            }
            else
            {
                result = Token.Empty;
            }

            return result;
        }

        /// <summary>
        /// Operators are tried in list order and the first prefix match wins. Two-character
        /// operators come first, so "&gt;=5" yields "&gt;=" rather than "&gt;".
        /// </summary>
        private Token OperatorAt(int position)
        {
            string[] operators = Tokenizer.Operators;
            for (int i = 0; i < operators.Length; i++)
            {
                string op = operators[i];
                if (position < this.sql.Length && EncodingHelper.SubstringFrom(this.sql, position).StartsWith(op))
                {
                    Token token = new Token(op, SqlValueKind.OPERATOR);
                    return token;
                }
            }

            return Token.Empty;
        }

        /// <summary>
        /// NONE tokens are formatted as names. CONSTANT, NUMBER, BOOLEAN and NULL tokens are
        /// written as their text. Every other kind is wrapped in single quotes, with each backslash
        /// and single quote preceded by a backslash, so O'Brien becomes 'O\'Brien'.
        /// </summary>
        internal static string FormatValue(Token token, NameFormatter formatter)
        {
            string result;
            switch (token.Kind)
            {
                case SqlValueKind.NONE:
                    result = Tokenizer.FormatName(token.Text, formatter);
                    break;
                case SqlValueKind.CONSTANT:
                case SqlValueKind.NUMBER:
                case SqlValueKind.BOOLEAN:
                case SqlValueKind.NULL:
                    result = token.Text;
                    break;
                default:
                    {
                        string text = token.Text;
                        StringBuilder quoted = new StringBuilder("'");
                        for (int i = 0; i < text.Length; i++)
                        {
                            char ch = text[i];
                            if (ch == '\\' || ch == '\'')
                            {
                                quoted.Append('\\');
                            }

                            quoted.Append(ch);
                        }

                        quoted.Append("'");
                        result = quoted.ToString();
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// "*" is passed through unchanged so the formatter never receives the wildcard.
        /// </summary>
        internal static string FormatName(string name, NameFormatter formatter)
        {
            string trimmed = name.Trim();
            string result;
            if (trimmed != "*")
            {
                result = formatter.FormatName(trimmed);
            }
            else
            {
                result = trimmed;
            }

            return result;
        }

        /// <summary>
        /// The first non-whitespace character is read and then unread, leaving the index on it.
        /// </summary>
        private void SkipWhitespace()
        {
            while (!this.IsAtEnd())
            {
                char c = this.ReadChar();
                if (!char.IsWhiteSpace(c))
                {
                    this.Unread();
                    break;
                }
            }
        }

        /// <summary>
        /// Bracketed, double-quoted and backquoted names come back without their delimiters as
        /// quoted NONE tokens, and "*" is a one-character token. Unquoted names run until
        /// whitespace or an identifier end. On '.', the next part is read recursively and joined,
        /// so "a.b" is one token. The words null, true and false become NullToken and lowercase
        /// BOOLEAN tokens.
        /// </summary>
        private Token ReadIdentifier()
        {
            char c = this.PeekChar();
            bool quoted = false;
            Token token = null;
            if (c == '[')
            {
                token = new Token(this.ReadBracketed(), true, SqlValueKind.NONE);
                quoted = true;
            }
            else if (c == '"')
            {
                token = new Token(this.ReadDoubleQuoted(), true, SqlValueKind.NONE);
                quoted = true;
            }
            else if (c == '`')
            {
                token = new Token(this.ReadBackQuoted(), true, SqlValueKind.NONE);
                quoted = true;
            }
            else if (c == '*')
            {
                token = new Token(string.Concat(new object[]
                {
 this.ReadChar()
                }), SqlValueKind.NONE);
                quoted = true;
            }
            else
            {
                StringBuilder name = new StringBuilder();
                string rest = "";
                while (!this.IsAtEnd())
                {
                    c = this.ReadChar();
                    if (char.IsWhiteSpace(c))
                    {
                        this.Unread();
                        break;
                    }

                    if (c == '.')
                    {
                        Token part = this.ReadIdentifier();
                        rest = part.Text;
                        name.Append(c);
                        if (rest.Length > 0)
                        {
                            name.Append(rest);
                        }

                        break;
                    }

                    if (this.IsIdentifierEnd(c))
                    {
                        this.Unread();
                        break;
                    }

                    name.Append(c);
                }

                string text = name.ToString();
                if (EncodingHelper.EqualsIgnoreCase(text, "null"))
                {
                    token = Token.NullToken;
                }
                else if (EncodingHelper.EqualsIgnoreCase(text, "true") || EncodingHelper.EqualsIgnoreCase(text, "false"))
                {
                    token = new Token(text.ToLower(), SqlValueKind.BOOLEAN);
                }
                else
                {
                    token = new Token(text, SqlValueKind.NONE);
                }
            }

            // After a quoted part, directly adjacent name parts are joined into one unquoted NONE
            // token. "[dbo].[t]" reads "dbo", then ".t" through the '.' branch, giving "dbo.t".
            while (quoted && !this.IsAtEnd() && this.IsIdentifierStart(this.PeekChar()) && token.Kind == SqlValueKind.NONE)
            {
                Token next = this.ReadIdentifier();
                token = new Token(token.Text + next.Text, SqlValueKind.NONE);
            }

            Token result = token;
            return result;
        }

        /// <summary>
        /// Text quoted with ' or " gives the inner text as a quoted VALUE token. Otherwise,
        /// letters, digits, '#' and quotes are gathered up to a value end. Trailing whitespace is
        /// consumed, while any other end character is unread. Gathering no characters gives
        /// Token.Empty.
        /// </summary>
        private Token ReadValue()
        {
            char c = this.PeekChar();
            Token token;
            if (c == '\'' || c == '"')
            {
                token = new Token(this.ReadBracketed(), true, SqlValueKind.VALUE);
            }
            else
            {
                StringBuilder value = new StringBuilder();
                while (!this.IsAtEnd())
                {
                    c = this.ReadChar();
                    if (char.IsWhiteSpace(c))
                    {
                        break;
                    }

                    if (this.IsValueEnd(c))
                    {
                        this.Unread();
                        break;
                    }

                    value.Append(c);
                }

                if (value.Length > 0)
                {
                    token = new Token(value.ToString(), SqlValueKind.VALUE);
                }
                else
                {
                    token = Token.Empty;
                }
            }

            return token;
        }

        /// <summary>
        /// Gathers characters up to whitespace, which is consumed. With MatchKeywords, reading
        /// stops after any character that an operator follows, so "5+3" yields "5". The text
        /// becomes a NUMBER unless the double conversion throws, in which case it becomes a VALUE.
        /// </summary>
        private Token ReadNumber()
        {
            Token token = Token.Empty;
            StringBuilder number = new StringBuilder();
            while (!this.IsAtEnd())
            {
                char c = this.ReadChar();
                // ',', ')', '=' and ';' end a number and are left in place for the next token.
                if (c == ',' || c == ')' || c == '=' || c == ';')
                {
                    this.Unread();
                    break;
                }

                if (char.IsWhiteSpace(c))
                {
                    break;
                }

                number.Append(c);
                if (this.MatchKeywords && this.PeekToken().Kind == SqlValueKind.OPERATOR)
                {
                    break;
                }
            }

            if (number.Length > 0)
            {
                try
                {
                    Conversions.ParseDoubleOrDefault(number.ToString(), 0d);
                    token = new Token(number.ToString(), SqlValueKind.NUMBER);
                }
                catch (Exception)
                {
                    token = new Token(number.ToString(), SqlValueKind.VALUE);
                }
            }

            Token result = token;
            return result;
        }
        private Token ReadComment()
        {
            Token token = Token.Empty;
            StringBuilder comment = new StringBuilder();
            while (!this.IsAtEnd())
            {
                char c = this.ReadChar();
                if (c == '*' && this.PeekChar() == '/')
                {
                    this.ReadChar();
                    break;
                }

                comment.Append(c);
            }

            if (comment.Length > 0)
            {
                token = new Token(comment.ToString(), SqlValueKind.COMMENT);
            }

            Token result = token;
            return result;
        }

        /// <summary>
        /// Two-character forms are !=, &lt;&gt;, &lt;=, &gt;= and ==. For any other pair, the
        /// second character is unread. Every symbol, including '(' and ',', becomes an OPERATOR
        /// token.
        /// </summary>
        private Token ReadSymbol()
        {
            if (this.IsAtEnd())
            {
                return Token.Empty;
            }

            char first = this.ReadChar();
            switch (first)
            {
                case '!':
                case '<':
                case '>':
                case '=':
                    if (!this.IsAtEnd())
                    {
                        char second = this.ReadChar();
                        if (first == '!' && second == '=')
                        {
                            return new Token((first + second.ToString()), SqlValueKind.OPERATOR);
                        }
                        if (first == '<' && second == '>')
                        {
                            return new Token((first + second.ToString()), SqlValueKind.OPERATOR);
                        }
                        if (first == '<' && second == '=')
                        {
                            return new Token((first + second.ToString()), SqlValueKind.OPERATOR);
                        }
                        if (first == '>' && second == '=')
                        {
                            return new Token((first + second.ToString()), SqlValueKind.OPERATOR);
                        }
                        if (first == '=' && second == '=')
                        {
                            return new Token((first + second.ToString()), SqlValueKind.OPERATOR);
                        }

                        this.Unread();
                    }
                    break;
            }

            return new Token(first.ToString(), SqlValueKind.OPERATOR);

        }

        /// <summary>
        /// Consumes the opening quote before reading up to the matching one.
        /// </summary>
        private string ReadDoubleQuoted()
        {
            char opening = this.ReadChar();
            char closing = '"';
            this.lastWasQuoted = true;
            string text = this.ReadQuoted(closing);
            return text;
        }

        private string ReadBackQuoted()
        {
            char opening = this.ReadChar();
            char closing = '`';
            this.lastWasQuoted = true;
            string text = this.ReadQuoted(closing);
            return text;
        }

        /// <summary>
        /// Serves '[' and also the single and double quotes from ReadValue: '[' closes with ']',
        /// and a quote closes with itself.
        /// </summary>
        private string ReadBracketed()
        {
            char opening = this.ReadChar();
            char closing = ']';
            if (opening == '"' || opening == '\'')
            {
                closing = opening;
            }

            this.lastWasQuoted = true;
            string text = this.ReadQuoted(closing);
            return text;
        }

        /// <summary>
        /// A backslash copies the next character literally. Inside single quotes a doubled quote
        /// stands for one, so 'it''s' yields it's; doubled records that the first quote of a pair
        /// was kept. Reaching the end without the closing character throws, reporting the position
        /// of the opening character.
        /// </summary>
        private string ReadQuoted(char closing)
        {
            StringBuilder text = new StringBuilder();
            int start = this.index - 1;
            bool closed = false;
            bool escaped = false;
            bool doubled = false;
            while (!this.IsAtEnd())
            {
                char c = this.ReadChar();
                if (escaped)
                {
                    text.Append(c);
                    escaped = false;
                }
                else
                {
                    if (c != closing)
                    {
                        if (c == '\\')
                        {
                            escaped = true;
                        }
                        else
                        {
                            text.Append(c);
                        }

                        continue;
                    }

                    if (closing == '\'' && !this.IsAtEnd() && (this.PeekChar() == '\'' || doubled))
                    {
                        if (!doubled)
                        {
                            text.Append(c);
                        }

                        doubled = !doubled;
                        continue;
                    }

                    closed = true;
                    break;
                }
            }

            if (!closed)
            {
                throw this.CreateError(string.Concat(new object[]
                {
 "Could not find expected closing quote character ",
 closing,
 " matching the one found at position ",
 start
                }));
            }

            string result = text.ToString();
            return result;
        }

        /// <summary>
        /// No bounds check; callers must make sure the index is inside the text.
        /// </summary>
        private char PeekChar()
        {
            char c = this.sql[this.index];
            return c;
        }

        private bool IsValueEnd(char c)
        {
            bool result;
            if (char.IsLetterOrDigit(c))
            {
                result = false;
            }
            else if (this.IsValueStart(c))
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
        /// Letters and digits continue a name. With MatchKeywords, a character that starts an
        /// operator ends it, so "a-b" splits. Otherwise only the characters in "$@:_-#.*" continue
        /// it, so "a-b" stays one name.
        /// </summary>
        private bool IsIdentifierEnd(char c)
        {
            bool result;
            if (char.IsLetterOrDigit(c))
            {
                result = false;
            }
            else if (this.MatchKeywords && this.OperatorAt(this.index - 1).Kind == SqlValueKind.OPERATOR)
            {
                result = true;
            }
            else
            {
                result = ("$@:_-#.*".IndexOf(c) < 0);
            }

            return result;
        }

        private bool IsIdentifierStart(char c)
        {
            bool result;
            if (char.IsLetter(c))
            {
                result = true;
            }
            else if (c == '"')
            {
                result = true;
            }
            else
            {
                result = "$@:_[*`.".IndexOf(c) >= 0;
            }

            return result;
        }

        private bool IsValueStart(char c)
        {
            bool result;
            if (char.IsLetter(c))
            {
                result = true;
            }
            else if (c == '#')
            {
                result = true;
            }
            else
            {
                result = (c == '\'' || c == '"');
            }

            return result;
        }

        private bool IsSymbolChar(char c)
        {
            bool result = "!<=>()*,.".IndexOf(c) >= 0;
            return result;
        }

        public bool IsAtEnd()
        {
            bool result = this.index >= this.sql.Length;
            return result;
        }

        /// <summary>
        /// Looks one character past the current one and restores the index, so that character must
        /// exist.
        /// </summary>
        private char PeekNextChar()
        {
            char c = this.ReadChar();
            c = this.PeekChar();
            this.Unread();
            char result = c;
            return result;
        }

        /// <summary>
        /// Reading past the end throws a parse error rather than an index error.
        /// </summary>
        private char ReadChar()
        {
            if (this.IsAtEnd())
            {
                throw this.CreateError("Tried to read from input text when it was ended.");
            }
            char c = this.sql[this.index++];
            return c;
        }

        /// <summary>
        /// Steps back without a bounds check; only valid right after a ReadChar.
        /// </summary>
        internal void Unread()
        {
            this.index--;
        }

        /// <summary>
        /// Moves the index without changing the current token.
        /// </summary>
        internal void SetPosition(int position)
        {
            this.index = position;
        }

        /// <summary>
        /// Throws the exception it builds instead of returning it, so both "throw CreateError(...)"
        /// and a bare call end parsing. The message includes the whole statement.
        /// </summary>
        public Exception CreateError(string message)
        {
            string text = "Malformed SQL Statement: " + message + "\r\nStatement: " + this.sql;
            throw new Exception(text);
        }

        /// <summary>
        /// Order matters for OperatorAt: longer operators come before their one-character prefixes.
        /// </summary>
        private static string[] Operators = new string[]
        {
"==", ">=", "<=", "!=", "+", "-", "*", "/", ">", "<"
        };
    }
}
