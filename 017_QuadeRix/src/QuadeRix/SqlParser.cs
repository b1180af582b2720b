/*
 * Tokenizes SQL text one token at a time from a single cursor over the string, for callers that
 * parse statements by pulling, peeking at and expecting tokens. ReadNextToken skips delimiters,
 * picks a reader by the first character (placeholder, identifier, literal, number, operator, block
 * comment or brace) and records the result as the current token, along with whether it was quoted.
 * The readers advance the cursor through ReadChar and give back an over-read character with
 * StepBack, which keeps the cursor on the first unconsumed character. Commit marks where the next
 * statement begins, and ReadStatement cuts the text from that mark up to the cursor. Static
 * helpers turn tokens back into SQL text, quoting names through an IdentifierQuoter and quoting
 * other values with doubled quotes and backslashes.
 */
namespace QuadeRix
{
    using System;

    public class SqlParser
    {
        /// <summary>
        /// MatchOperatorAt tries these in array order and returns the first that matches.
        /// Two-character forms such as "&gt;=" come before "&gt;" so the longer operator wins.
        /// </summary>
        private static string[] operators = { "==", ">=", "<=", "!=", "+", "-", "*", "/", ">", "<" };
        private string text;
        /// <summary>
        /// Index of the next unread character in text. AtEnd treats any value at or past the text's
        /// length as the end.
        /// </summary>
        private int position;
        /// <summary>
        /// Last token produced by ReadNextToken. It is reset to Token.Empty before each read, so a
        /// failed read does not leave the previous token behind.
        /// </summary>
        private Token currentToken;
        /// <summary>
        /// True only when the last token came through one of the quote readers. ReadNextToken
        /// clears it at the start of every read.
        /// </summary>
        private bool quoted;
        internal bool ExtraFlag;

        public SqlParser(string sql) : this(sql, false)
        {
        }

        internal int BaseOffset = 0;
        /// <summary>
        /// RetryCount holds the index where the current statement starts: Commit sets it and
        /// ReadStatement cuts from it. IsActive holds the no-backslash-escapes switch that
        /// ReadUntilQuote checks.
        /// </summary>
        private MelmeTro.src.executeTemplate_rsb.TemplateState state = new MelmeTro.src.executeTemplate_rsb.TemplateState();

        /// <summary>
        /// With noBackslashEscapes set, a backslash inside a quoted string is kept as an ordinary
        /// character instead of escaping the next one.
        /// </summary>
        public SqlParser(string sql, bool noBackslashEscapes)
        {
            text = sql;
            position = 0;
            state.RetryCount = 0;
            currentToken = Token.Empty;
            state.IsActive = noBackslashEscapes;
        }

        public string NextValue()
        {
            return ReadNextToken().Text;
        }

        public string CurrentValue()
        {
            return CurrentToken().Text;
        }

        public Token CurrentToken()
        {
            return currentToken;
        }

        public bool IsQuoted()
        {
            return quoted;
        }

        public string SqlText()
        {
            return text;
        }

        public string ReadStatement()
        {
            int end = position;
            // end is pulled back by one only when the cursor lies past the text's length, which
            // SetPosition allows.
            if (end > EncodeStream.GetStringLength<string>(text, 579, 628))
            {
                end--;
            }
            // The committed start from Commit and the cursor end are passed to
            // TextCodec.Substring.
            string statement = TextCodec.Substring(text, state.RetryCount, end);
            // Surrounding spaces, tabs, line breaks and ';' are the characters passed for
            // trimming, so "SELECT 1;" comes back without its terminator.
            return TextBuffer3.TrimChars<string>(statement, new char[] { ' ', '\t', '\r', '\n', ';' }, 936, 'ϐ');
        }

        public void Commit()
        {
            // Whitespace is skipped first so the next statement's start mark lands on its first
            // real character, not on the blanks after the previous one.
            SkipWhitespace();
            state.RetryCount = position;
        }

        public int GetPosition()
        {
            return position;
        }

        public Token ReadIdentifier()
        {
            Token token = ReadNextToken();
            // An empty token at end of input passes without error. Only a non-empty token of
            // another kind is rejected.
            if (!token.IsEmpty() && token.Kind != ConnectionState2.State0)
            {
                throw CreateError(ExceptionFactory.o("Expected identifier but found {0} with value {1} instead.", new object[] { token.Kind, token.Text }));
            }
            return token;
        }

        public void ExpectWord(string word)
        {
            Token token = ReadNextToken();
            if (token.IsEmpty())
            {
                throw CreateError(ExceptionFactory.o("Expected {0} but statement ended prematurely.", new object[] { word }));
            }
            // MatchesIdentifier does the comparison, so a keyword is checked against the token
            // rather than by raw text here.
            if (!token.MatchesIdentifier(word))
            {
                throw CreateError(ExceptionFactory.o("Expected identifier but found {0} with value {1} instead.", new object[] { token.Kind, token.Text }));
            }
        }

        public void ExpectToken(string expected)
        {
            Token token = ReadNextToken();
            if (token.IsEmpty())
            {
                throw CreateError(ExceptionFactory.o("Expected {0} but statement ended prematurely.", new object[] { expected }));
            }
            // ValuesEqual compares the token object itself with the expected string.
            if (!ConnectionFacade5.ValuesEqual<object, object>(token, expected, 522, 595))
            {
                throw CreateError(ExceptionFactory.o("Expected token {0} but found {1} with value {2} instead.", new object[] { expected, token.Kind, token.Text }));
            }
        }

        public Token ReadNextToken()
        {
            SkipWhitespace();
            // At end of input the result is Token.Empty and the quoted flag is cleared, the same
            // result a ';' gives further down.
            if (AtEnd())
            {
                currentToken = Token.Empty;
                quoted = false;
                return Token.Empty;
            }
            char character = PeekChar();
            currentToken = Token.Empty;
            quoted = false;
            // An N prefix before a quote is consumed and dropped, so N'abc' is read as the literal
            // abc. Any other N is stepped back and read as an identifier.
            if (character == 'N')
            {
                ReadChar();
                char next = PeekChar();
                if (next == '\'')
                {
                    character = next;
                }
                else
                {
                    StepBack();
                }
            }
            if (character == '?')
            {
                ReadChar();
                currentToken = Token.Placeholder;
            }
            else if (IsIdentifierStart(character))
            {
                currentToken = ReadIdentifierToken();
            }
            else if (IsLiteralStart(character))
            {
                currentToken = ReadLiteral();
            }
            else if (MelmeTro.ScpportOps.WebStart.IsDigitCheck(character, 81, 4) || character == '-')
            {
                currentToken = ReadNumber();
            }
            else if (IsOperatorChar(character))
            {
                currentToken = ReadOperator();
            }
            else if (character == ';')
            {
                ReadChar();
                currentToken = Token.Empty;
            }
            else if (character == '/' && PeekNextChar() == '*')
            {
                ReadChar();
                ReadChar();
                currentToken = ReadComment();
            }
            else if (character == '{')
            {
                ReadChar();
                currentToken = Token.OpenBrace;
            }
            else if (character == '}')
            {
                ReadChar();
                currentToken = Token.CloseBrace;
            }
            else
            {
                throw CreateError(ExceptionFactory.o("Unknown token {0} encountered during parsing at position {1}", new object[] { character, position }));
            }
            return currentToken;
        }

        public Token PeekToken()
        {
            // The cursor and current token are saved and restored, so the next ReadNextToken
            // produces the same token again, including any whitespace skipped before it.
            int savedPosition = position;
            Token savedToken = currentToken;
            Token next = ReadNextToken();
            position = savedPosition;
            currentToken = savedToken;
            return next;
        }

        private Token MatchOperatorToken()
        {
            Token token = MatchOperatorAt(position);
            if (!ReferenceEquals(token, Token.Empty))
            {
                currentToken = token;
                // Unlike the readers, this advances position directly by the operator's length
                // instead of calling ReadChar.
                position += EncodeStream.GetStringLength<string>(token.Text, 45, 26);
                return currentToken;
            }
            return Token.Empty;
        }

        private Token MatchOperatorAt(int start)
        {
            foreach (string op in operators)
            {
                if (start < EncodeStream.GetStringLength<string>(text, 125, 74) && TextHelper2.Matches<string, string>(TextCodec.TailOfString(text, start), op, 407, 431))
                {
                    return new Token(op, ConnectionState2.State5);
                }
            }
            return Token.Empty;
        }

        /// <summary>
        /// Returns true as soon as any character is a delimiter. An empty string returns false.
        /// </summary>
        internal static bool HasSpecialChar(string value)
        {
            for (int i = 0; i < EncodeStream.GetStringLength<string>(value, 493, 474); i++)
            {
                if (SignerInfoParser.IsDelimiter(DotStuffedReader.CharAt<string>(value, i, 'ł', 338), 335, 290))
                {
                    return true;
                }
            }
            return false;
        }

        internal static string TokenToText(Token token)
        {
            return FormatToken(token, IdentifierQuoter.BracketQuoter);
        }

        /// <summary>
        /// Names (State0) go through ResolveName. States 2, 3, 4 and 7 are emitted as their text.
        /// Every other kind is wrapped in single quotes.
        /// </summary>
        internal static string FormatToken(Token token, IdentifierQuoter quoter)
        {
            switch (token.Kind)
            {
                case ConnectionState2.State0:
                    return ResolveName(token.Text, quoter);
                case ConnectionState2.State2:
                case ConnectionState2.State3:
                case ConnectionState2.State4:
                case ConnectionState2.State7:
                    return token.Text;
                default:
                    {
                        string value = token.Text;
                        var builder = new TextBuilder("'");
                        // Each backslash and single quote is written twice. For example, O'Brien
                        // becomes 'O''Brien', and a\b becomes 'a\\b'.
                        for (int i = 0; i < EncodeStream.GetStringLength<string>(value, 85, 98); i++)
                        {
                            char c = DotStuffedReader.CharAt<string>(value, i, 'ʗ', 647);
                            if (c == '\\')
                            {
                                builder.Append('\\');
                            }
                            else if (c == '\'')
                            {
                                builder.Append('\'');
                            }
                            builder.Append(c);
                        }
                        builder.Append("'");
                        return builder.ToString();
                    }
            }
        }

        internal static string UnquoteName(string name)
        {
            return ResolveName(name, IdentifierQuoter.BracketQuoter);
        }

        /// <summary>
        /// The name is trimmed. A bare "*" is returned unquoted so that "SELECT *" stays valid, and
        /// everything else is quoted by the given quoter.
        /// </summary>
        internal static string ResolveName(string name, IdentifierQuoter quoter)
        {
            string trimmed = EnumParser.TrimText<string>(name, 512, 522);
            if (!Extensions.MatchesValue<string, string>(trimmed, "*", 664, 654))
            {
                return quoter.QuoteIdentifier(trimmed);
            }
            return trimmed;
        }

        private void SkipWhitespace()
        {
            // Reads while characters are delimiters and steps back on the first non-delimiter so
            // it stays unread. On all-delimiter input the cursor ends at the end.
            while (!AtEnd())
            {
                char c = ReadChar();
                if (!SignerInfoParser.IsDelimiter(c, 114, 31))
                {
                    StepBack();
                    break;
                }
            }
        }

        private Token ReadIdentifierToken()
        {
            char c = PeekChar();
            bool joinParts = false;
            Token token = null;
            // The quoted forms and '*' set joinParts. This lets the loop at the end glue on
            // following parts, as in [dbo].[t].
            if (c == '[')
            {
                token = new Token(ReadBracketQuoted(), true, ConnectionState2.State0);
                joinParts = true;
            }
            else if (c == '"')
            {
                token = new Token(ReadDoubleQuoted(), true, ConnectionState2.State0);
                joinParts = true;
            }
            else if (c == '`')
            {
                token = new Token(ReadBacktickQuoted(), true, ConnectionState2.State0);
                joinParts = true;
            }
            else if (c == '*')
            {
                token = new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ReadChar(), 826, 823), ConnectionState2.State0);
                joinParts = true;
            }
            else
            {
                var builder = new TextBuilder();
                string suffix = "";
                // A bare name stops at a delimiter or a terminator character, both stepped back,
                // or at a '.', after which the next part is read recursively and appended as "."
                // plus its text.
                while (!AtEnd())
                {
                    c = ReadChar();
                    if (SignerInfoParser.IsDelimiter(c, 618, 519))
                    {
                        StepBack();
                        break;
                    }
                    if (c == '.')
                    {
                        Token next = ReadIdentifierToken();
                        suffix = next.Text;
                        builder.Append(c);
                        if (EncodeStream.GetStringLength<string>(suffix, 767, 712) > 0)
                        {
                            builder.Append(suffix);
                        }
                        break;
                    }
                    if (IsIdentifierTerminator(c))
                    {
                        StepBack();
                        break;
                    }
                    builder.Append(c);
                }
                string value = EdiHelpers.FormatAsString<object>(builder, '϶', 944);
                // null, true and false are matched ignoring case. null becomes Token.Null, and the
                // two booleans become State4 tokens whose text comes from EncodeValue.
                if (TextCodec.EqualsIgnoreCase(value, "null"))
                {
                    token = Token.Null;
                }
                else if (TextCodec.EqualsIgnoreCase(value, "true") || TextCodec.EqualsIgnoreCase(value, "false"))
                {
                    token = new Token(TransferEventsBase.EncodeValue<string>(value, 'Ĩ', 307), ConnectionState2.State4);
                }
                else
                {
                    token = new Token(value, ConnectionState2.State0);
                }
            }
            // Each following part that starts like an identifier is read and combined with the
            // text so far by JoinPaths. For [dbo].[t], the '.' branch reads ".t", which is then
            // joined to "dbo".
            while (joinParts && !AtEnd() && IsIdentifierStart(PeekChar()) && token.Kind.Equals(ConnectionState2.State0))
            {
                Token next = ReadIdentifierToken();
                token = new Token(PathAndCryptoSupport.JoinPaths<string, string>(token.Text, next.Text, 932, 899), ConnectionState2.State0);
            }
            return token;
        }

        private Token ReadLiteral()
        {
            char c = PeekChar();
            // Quoted literals reuse ReadBracketQuoted, which closes on the same quote character
            // that opened them.
            if (c == '\'' || c == '"')
            {
                return new Token(ReadBracketQuoted(), true, ConnectionState2.State1);
            }
            var builder = new TextBuilder();
            while (!AtEnd())
            {
                c = ReadChar();
                // A delimiter ends the literal and is consumed. A terminator character is stepped
                // back so that the next token can start with it.
                if (SignerInfoParser.IsDelimiter(c, 319, 338))
                {
                    break;
                }
                if (IsLiteralTerminator(c))
                {
                    StepBack();
                    break;
                }
                builder.Append(c);
            }
            // An empty builder gives Token.Empty instead of an empty literal.
            return builder.Length > 0 ? new Token(EdiHelpers.FormatAsString<object>(builder, '̽', 891), ConnectionState2.State1) : Token.Empty;
        }

        private Token ReadNumber()
        {
            Token token = Token.Empty;
            var builder = new TextBuilder();
            while (!AtEnd())
            {
                char c = ReadChar();
                // These four characters end the number and stay unread. A delimiter ends it and is
                // consumed. Anything else, letters included, becomes part of the value.
                if (c == ',' || c == ')' || c == '=' || c == ';')
                {
                    StepBack();
                    break;
                }
                if (SignerInfoParser.IsDelimiter(c, 688, 733))
                {
                    break;
                }
                builder.Append(c);
            }
            if (builder.Length > 0)
            {
                string value = EdiHelpers.FormatAsString<object>(builder, '¥', 227);
                // The parsed value is thrown away; parsing only decides the kind. "12" stays a
                // State3 number, while "12ab" fails and becomes a State1 literal with the same
                // text.
                try
                {
                    // A 0x prefix is parsed as hex from the remainder. Other values are parsed as
                    // doubles with the culture GetCurrentCulture returns.
                    if (TextHelper2.Matches<string, string>(value, "0x", 654, 694))
                    {
                        FileUtils.ParseHexLong(TextCodec.TailOfString(value, 2));
                    }
                    else
                    {
                        FileUtils.ParseDouble(value, 0d, SheetReaderBase.GetCurrentCulture(850, 795));
                    }
                    token = new Token(value, ConnectionState2.State3);
                }
                catch (Exception)
                {
                    token = new Token(EdiHelpers.FormatAsString<object>(builder, 'Ȳ', 628), ConnectionState2.State1);
                }
            }
            return token;
        }

        private Token ReadComment()
        {
            Token token = Token.Empty;
            var builder = new TextBuilder();
            while (!AtEnd())
            {
                char c = ReadChar();
                if (c == '*' && PeekChar() == '/')
                {
                    ReadChar();
                    break;
                }
                builder.Append(c);
            }
            if (builder.Length > 0)
            {
                token = new Token(EdiHelpers.FormatAsString<object>(builder, 'Ɗ', 460), ConnectionState2.State6);
            }
            return token;
        }

        private Token ReadNumeric()
        {
            var builder = new TextBuilder();
            while (!AtEnd())
            {
                char c = ReadChar();
                if (SignerInfoParser.IsDelimiter(c, 170, 199))
                {
                    break;
                }
                if (MelmeTro.ScpportOps.WebStart.IsDigitCheck(c, 606, 523) || c == '.' || c == '-')
                {
                    builder.Append(c);
                }
                else
                {
                    StepBack();
                    break;
                }
            }
            return builder.Length > 0 ? new Token(EdiHelpers.FormatAsString<object>(builder, '·', 241), ConnectionState2.State3) : Token.Empty;
        }

        /// <summary>
        /// Recognized pairs are !=, &lt;&gt;, &lt;=, &gt;= and ==. Otherwise the second character
        /// is stepped back and the first stands alone, so "&lt;5" yields "&lt;" and leaves "5"
        /// unread.
        /// </summary>
        private Token ReadOperator()
        {
            if (AtEnd())
            {
                return Token.Empty;
            }
            char first = ReadChar();
            bool mayPair;
            switch (first)
            {
                case '!':
                case '<':
                case '>':
                    mayPair = true;
                    break;
                default:
                    mayPair = first == '=';
                    break;
            }
            if (mayPair && !AtEnd())
            {
                char second = ReadChar();
                if (first == '!' && second == '=')
                {
                    return new Token(Asn1BitString.JoinValues<object, object, object>("", first, second, 595, 563), ConnectionState2.State5);
                }
                if (first == '<' && second == '>')
                {
                    return new Token(Asn1BitString.JoinValues<object, object, object>("", first, second, 805, 837), ConnectionState2.State5);
                }
                if (first == '<' && second == '=')
                {
                    return new Token(Asn1BitString.JoinValues<object, object, object>("", first, second, 958, 990), ConnectionState2.State5);
                }
                if (first == '>' && second == '=')
                {
                    return new Token(Asn1BitString.JoinValues<object, object, object>("", first, second, 539, 635), ConnectionState2.State5);
                }
                if (first == '=' && second == '=')
                {
                    return new Token(Asn1BitString.JoinValues<object, object, object>("", first, second, 317, 349), ConnectionState2.State5);
                }
                StepBack();
            }
            return new Token(string.Concat("", first), ConnectionState2.State5);
        }

        /// <summary>
        /// The opening quote is skipped. quoted is set before reading so that IsQuoted reports it
        /// for this token.
        /// </summary>
        private string ReadDoubleQuoted()
        {
            ReadChar();
            char closing = '"';
            quoted = true;
            return ReadUntilQuote(closing);
        }

        private string ReadBacktickQuoted()
        {
            ReadChar();
            char closing = '`';
            quoted = true;
            return ReadUntilQuote(closing);
        }

        /// <summary>
        /// '[' closes with ']', while '"' and '\'' close with themselves. This one reader therefore
        /// serves bracketed names and quoted literals.
        /// </summary>
        private string ReadBracketQuoted()
        {
            char opening = ReadChar();
            char closing = ']';
            if (opening == '"' || opening == '\'')
            {
                closing = opening;
            }
            quoted = true;
            return ReadUntilQuote(closing);
        }

        private string ReadUntilQuote(char closing)
        {
            var builder = new TextBuilder();
            // start points at the opening quote, which the cursor has already passed. It is used
            // only in the error message.
            int start = position - 1;
            bool closed = false;
            bool escaped = false;
            bool pairedQuote = false;
            while (!AtEnd())
            {
                char c = ReadChar();
                if (escaped)
                {
                    builder.Append(c);
                    escaped = false;
                }
                else if (c == closing)
                {
                    // A doubled single quote stands for one quote. The first of the pair appends a
                    // quote and sets pairedQuote; the second is skipped and clears it. For
                    // example, 'it''s' reads as it's.
                    if (closing == '\'' && !AtEnd() && (PeekChar() == '\'' || pairedQuote))
                    {
                        if (!pairedQuote)
                        {
                            builder.Append(c);
                        }
                        pairedQuote = !pairedQuote;
                        continue;
                    }
                    closed = true;
                    break;
                }
                else if (c == '\\' && !state.IsActive)
                {
                    escaped = true;
                }
                else
                {
                    builder.Append(c);
                }
            }
            // Running off the end without the closing character raises an error naming that
            // character and where the quote opened.
            if (!closed)
            {
                throw CreateError(ExceptionFactory.o("Could not find expected closing quote character {0} matching the one found at position {1}", new object[] { closing, start }));
            }
            return EdiHelpers.FormatAsString<object>(builder, '̪', 876);
        }

        private char PeekChar()
        {
            return DotStuffedReader.CharAt<string>(text, position, '̝', 781);
        }

        /// <summary>
        /// Letters, digits, '#' and quote characters continue a literal. Everything else ends it.
        /// </summary>
        private bool IsLiteralTerminator(char c)
        {
            if (char.IsLetterOrDigit(c))
            {
                return false;
            }
            if (IsLiteralStart(c))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Letters, digits and any of $ @ : _ - # . * continue a bare name. Anything else, such as
        /// ',' or ')', ends it.
        /// </summary>
        private bool IsIdentifierTerminator(char c)
        {
            if (char.IsLetterOrDigit(c))
            {
                return false;
            }
            return SocketSupport.IndexOfChar<string>("$@:_-#.*", c, 1011, 949) < 0;
        }

        /// <summary>
        /// Letters, '"' and any of $ @ : _ [ * ` . can begin a name. This check runs before the
        /// literal and number checks in ReadNextToken.
        /// </summary>
        private bool IsIdentifierStart(char c)
        {
            if (char.IsLetter(c))
            {
                return true;
            }
            if (c == '"')
            {
                return true;
            }
            return SocketSupport.IndexOfChar<string>("$@:_[*`.", c, 899, 965) >= 0;
        }

        private bool IsLiteralStart(char c)
        {
            if (char.IsLetter(c))
            {
                return true;
            }
            if (c == '#')
            {
                return true;
            }
            return c == '\'' || c == '"';
        }

        private bool IsOperatorChar(char c)
        {
            return SocketSupport.IndexOfChar<string>("!<=>()*,.", c, 898, 964) >= 0;
        }

        public bool AtEnd()
        {
            return position >= EncodeStream.GetStringLength<string>(text, 1007, 984);
        }

        /// <summary>
        /// Looks one past the cursor by reading and stepping back. The caller must not be at the
        /// end, because ReadChar raises an error there.
        /// </summary>
        private char PeekNextChar()
        {
            ReadChar();
            char next = PeekChar();
            StepBack();
            return next;
        }

        private char ReadChar()
        {
            if (AtEnd())
            {
                throw CreateError(ExceptionFactory.o("End of input text was reached.", new object[0]));
            }
            // Returns the character at the cursor and then advances it by one.
            return DotStuffedReader.CharAt<string>(text, position++, '¾', 174);
        }

        /// <summary>
        /// Has no bound check. Inside the class each call follows a ReadChar, so it undoes exactly
        /// one read.
        /// </summary>
        internal void StepBack()
        {
            position--;
        }

        internal void SetPosition(int newPosition)
        {
            position = newPosition;
        }

        /// <summary>
        /// This method throws the exception itself, built by ExceptionFactory.j with the message
        /// and the full statement text. The throw at each call site is therefore never reached.
        /// </summary>
        public Exception CreateError(string message)
        {
            throw ExceptionFactory.j("SqlException", "Malformed SQL Statement: {0}\r\nStatement:{1}", new object[] { message, text });
        }

        // The other names its callers use for the members above.

        public void T() { Commit(); }
        public Token H() { return ReadNextToken(); }
        public string o() { return ReadStatement(); }
        public Token D() { return PeekToken(); }
        public Token Peek() { return PeekToken(); }
        public Token v() { return ReadNextToken(); }
        public Token Next() { return ReadNextToken(); }
        public Token NextToken() { return ReadNextToken(); }
        public Token A() { return CurrentToken(); }
        public Token Current() { return CurrentToken(); }
        public void P(string word) { ExpectWord(word); }
        /// <summary>
        /// Returns the next token's text, the same as NextValue.
        /// </summary>
        public string P() { return ReadNextToken().Text; }
        public static string P(Token token, IdentifierQuoter quoter) { return FormatToken(token, quoter); }
        public void Expect(string word) { ExpectToken(word); }
        public void ExpectKeyword(string word) { ExpectWord(word); }
        /// <summary>
        /// Like Error, this reaches CreateError, which throws before any value is returned.
        /// </summary>
        public Exception j(string message) { return CreateError(message); }
        public Exception Error(string message) { return CreateError(message); }
        public string GetStatement() { return SqlText(); }
        public bool IsAtEnd() { return AtEnd(); }
        public void E(string expected) { ExpectToken(expected); }
        public void ExpectNext(string expected) { ExpectToken(expected); }
        public Token Previous() { return CurrentToken(); }
        public Token ReadOperand() { return ReadNextToken(); }
        public int Position() { return GetPosition(); }
        public void MoveBack() { StepBack(); }
        // True when nothing but blanks or a ';' is left, so the statement ends here.
        public bool IsAtStatementEnd() { return PeekToken().IsEmpty(); }
        // The count of open parentheses of the nested sources the query is parsing.
        internal int Depth;
        /// <summary>
        /// Read-only view of Depth.
        /// </summary>
        internal int F { get { return Depth; } }
    }
}
