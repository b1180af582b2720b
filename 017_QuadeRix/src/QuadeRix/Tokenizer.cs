/*
 * Splits an expression string into tokens, one per Translate call, resuming each time from a
 * cursor kept between calls. Each call returns a run of digits and letters, a one- or
 * two-character operator, or, when quote handling is switched on, the contents of a quoted string.
 * The kind of the last token is kept in tokenType and read through State, and Reset rewinds the
 * cursor. IsAt and AppendIfNext look ahead from the cursor and move it forward on a match. Run
 * prints each token in turn until Translate yields nothing more.
 */
using System;
using MelmeTro.ScpportOps;

namespace QuadeRix
{
    sealed class Tokenizer
    {
        /// <summary>
        /// Token kinds reported by State; NoState means the current call has not yet classified a
        /// character.
        /// </summary>
        public const int NoState = -1;
        public const int StateOperator = 1;
        public const int StateOperand = 2;
        public const int StateGroup = 3;

        /// <summary>
        /// States of the quoted-string machine; the two escape states mean a backslash was just
        /// read inside that kind of quote.
        /// </summary>
        const int QuoteNone = 0;
        const int QuoteSingle = 1;
        const int QuoteDouble = 2;
        const int EscapeSingle = 3;
        const int EscapeDouble = 4;

        string expression;
        /// <summary>
        /// Bit 1 turns on quoted-string handling; the one-argument constructor leaves it off.
        /// </summary>
        int options = 0;
        /// <summary>
        /// Only Count is used, as the zero-based index of the next character to read, kept across
        /// Translate calls.
        /// </summary>
        MacData.MacState position = new MacData.MacState();
        int tokenType = -1;

        public Tokenizer(string text)
            : this(text, 0) { }

        /// <summary>
        /// Starts the cursor at the beginning of the text.
        /// </summary>
        public Tokenizer(string text, int flags)
        {
            expression = text;
            position.Count = 0;
            options = flags;
        }

        /// <summary>
        /// Returns null if there is no expression and an empty string once no more tokens are available.
        /// </summary>
        public string Translate()
        {
            if (FileUtils.IsNullOrEmpty(expression)) { return null; }

            // Each call starts a new token, so State afterwards describes only the token this call
            // returned.
            tokenType = NoState;
            TextBuilder builder = new TextBuilder();

            int quoteState = QuoteNone;

            while (position.Count < expression.Length)
            {
                char c = DotStuffedReader.CharAt<string>(expression, position.Count, 'ɀ', 592);

                // Quote handling runs before classification, so an opening quote starts string
                // mode even if characters were already collected in this call.
                if ((options & 1) != 0)
                {
                    // If quoted string processing is enabled, then we use a simple
                    // state machine to tokenize the string.

                    if (quoteState == QuoteNone)
                    {
                        // The opening quote itself is skipped and never stored.
                        if (c == '\'') { quoteState = QuoteSingle; }
                        else if (c == '"') { quoteState = QuoteDouble; }

                        if (quoteState != QuoteNone)
                        {
                            position.Count++;
                            continue;
                        }
                    }
                    else
                    {
                        // The backslash is dropped and the next character is stored as is, so
                        // 'a\'b' gives a'b.
                        if (c == '\\' && quoteState != EscapeSingle && quoteState != EscapeDouble) { quoteState = quoteState == QuoteSingle ? EscapeSingle : EscapeDouble; }
                        else if ((quoteState == QuoteSingle && c == '\'') || (quoteState == QuoteDouble && c == '"'))
                        {
                            position.Count++;
                            // A quoted string is reported as StateGroup only when nothing earlier
                            // in this call set the kind.
                            if (tokenType == NoState) { tokenType = StateGroup; }
                            quoteState = QuoteNone;
                            return EdiHelpers.FormatAsString<object>(builder, 'Ȋ', 588) as string;
                        }
                        else
                        {
                            if (quoteState == EscapeSingle) { quoteState = QuoteSingle; }
                            if (quoteState == EscapeDouble) { quoteState = QuoteDouble; }

                            builder.Append(c);
                        }

                        position.Count++;
                        continue;
                    }
                }
                // Characters the delimiter check accepts take none of the branches below and are
                // just stepped over at the end of the loop.
                if (!SignerInfoParser.IsDelimiter(c, 1001, 900))
                    if (MelmeTro.ScpportOps.WebStart.IsDigitCheck(c, 741, 688) || c == '.' || c == '@')
                    {
                        // number
                        if (tokenType == NoState) { tokenType = StateOperand; }

                        if (tokenType == StateOperand)
                        {
                            // A leading dot gets a zero in front, so ".5" becomes "0.5".
                            if (c == '.' && builder.Length == 0)
                                builder.Append('0');
                            builder.Append(c);
                        }
                        else if (tokenType == StateOperator)
                        {
                            // The character is not consumed, so it will start the next call's
                            // token.
                            return EdiHelpers.FormatAsString<object>(builder, '¹', 255) as string;
                        }
                    }
                    else if (char.IsLetter(c))
                    {
                        // identifier
                        if (tokenType == NoState) { tokenType = StateOperand; }

                        // Once a token has begun, letters simply extend it, so "2x" and "a1" are
                        // each a single token.
                        if (builder.Length > 0) { builder.Append(c); }
                        else if (IsAt("true"))
                        {
                            // A token starting with "true" or "false" becomes "1" or "0"; IsAt has
                            // already moved the cursor past the word.
                            return "1";
                        }
                        else if (IsAt("false"))
                        {
                            return "0";
                        }
                        else { builder.Append(c); }
                    }
                    else
                    {
                        // operator
                        if (tokenType == NoState) { tokenType = StateOperator; }

                        // An operator returns as soon as it is read; if an operand is already
                        // being built, the operator character is left unread and the operand is
                        // returned instead.
                        if (tokenType == StateOperator)
                        {
                            builder.Append(c);

                            // AppendIfNext consumes a matching second character, and the increment
                            // after the switch then moves past the last one: for "<=" the cursor
                            // goes from the '<' to just after the '='.
                            switch (c)
                            {
                                case '*':
                                    AppendIfNext(builder, '*');
                                    break;

                                case '<':
                                    AppendIfNext(builder, '=');
                                    break;

                                case '>':
                                    AppendIfNext(builder, '=');
                                    break;

                                case '=':
                                    // could be ==, =~ or =#
                                    if (!(AppendIfNext(builder, '=') || AppendIfNext(builder, '~') || AppendIfNext(builder, '#')))
                                    {
                                        // The position reported is one more than the zero-based
                                        // index of the '='.
                                        throw new ConnectorException(position.Count + 1, "Unknown operator.");
                                    }
                                    break;

                                case '!':
                                    // could be !=
                                    AppendIfNext(builder, '=');
                                    break;

                                case '&':
                                    AppendIfNext(builder, '&');
                                    break;

                                case '|':
                                    AppendIfNext(builder, '|');
                                    break;
                            }
                            position.Count++;
                            return EdiHelpers.FormatAsString<object>(builder, '\u0094', 210) as string;
                        }
                        else if (tokenType == StateOperand) { return EdiHelpers.FormatAsString<object>(builder, 'ϩ', 943) as string; }
                    }

                position.Count++;
            }
            // End of input: returns whatever was collected, an empty string if nothing was, and
            // also the contents of a quote that never closed.
            return builder.ToString();
        }


        public void Reset()
        {
            // Only the cursor is rewound; State still reports the last token's kind until the next
            // Translate call.
            position.Count = 0;
        }

        public int Position()
        {
            return position.Count;
        }

        public int State()
        {
            return tokenType;
        }

        /// <summary>
        /// Determines whether the supplied parameter is
        /// at the current position within the expression being evaluated.
        /// </summary>
        private bool IsAt(string value)
        {
            int length = EncodeStream.GetStringLength<string>(value, 77, 122);
            // Compares the text starting at the cursor with value after both go through
            // EncodeValue, and only when enough characters remain.
            if ((EncodeStream.GetStringLength<string>(expression, 829, 778) >= position.Count + length) &&
                TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(TextCodec.Substring(expression, position.Count, position.Count + length), 'ʬ', 695), TransferEventsBase.EncodeValue<string>(value, 'Ď', 277), 633, 590))
            {
                position.Count += length;
                return true;
            }
            return false;
        }

        private bool AppendIfNext(TextBuilder builder, char c)
        {
            // Peeks at the character after the cursor without moving past the end of the text.
            if (position.Count + 1 < EncodeStream.GetStringLength<string>(expression, 864, 855) && DotStuffedReader.CharAt<string>(expression, position.Count + 1, 'Ʊ', 417) == c)
            {
                builder.Append(c);
                position.Count++;
                return true;
            }

            return false;
        }

        public static void Run(string text)
        {
            // Uses the default flags, so quotes are treated as ordinary operator characters here.
            Tokenizer tokenizer = new Tokenizer(text);
            string token;

            try
            {
                while (FileUtils.IsNullOrEmpty(token = tokenizer.Translate()) == false)
                {
                    System.Console.WriteLine(token);
                }
            }
            catch (ConnectorException ex)
            {
                // A parse error stops the loop, and its message is printed instead of the
                // remaining tokens.
                System.Console.WriteLine(FileUtils.ExceptionMessage(ex));
            }
        }
    }
}
