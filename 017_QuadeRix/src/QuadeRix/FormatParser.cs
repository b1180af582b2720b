/*
 * Parses format strings that mix static text with bracketed formatters such as [item.attr |
 * name(arg, 'quoted')] into a buffer of static strings and FormatItem objects, then evaluates that
 * buffer against a ScriptContext. The FormatParser constructor runs Parse, a
 * character-by-character state machine whose current state lives in m_state.Depth, and then
 * unformat, which checks the final state and flushes leftover text. Item names, attribute texts
 * and formatter arguments are each parsed by a nested FormatParser, so they may contain formatters
 * themselves. At evaluation each FormatItem renders its first FormatExpression against a data item
 * or a static function and passes the result through its later expressions.
 */
#pragma warning disable
using System;

namespace QuadeRix
{
  /// <summary>
  /// Holds one parsed format; unless built with reuse set, the parse is finalised in the
  /// constructor and the tokenizer is released.
  /// </summary>
  internal sealed class FormatParser
  {
		#region Constants
    
		// STATEs 
		private const int S_READINGTEXT = 1;// static text outside of any formatter 
		private const int S_ESCAPE = 2;// '\' escape in static text 
		private const int S_READINGATTRIBUTE = 3;// '.' reading the attribute of an item eg. [item.attr] 
		private const int S_QUOTEDPARAMDONE = 4;// closing quote of a quoted parameter was read 
		private const int S_READINGPARAMETER = 5;// reading normal text parameter eg. Date(M-dd-yyy) 
		private const int S_READINGSINGLEQUOTEDPARAM = 6;// '\'' reading a single quoted parameter 
		private const int S_READINGFORMATTERNAME = 7;// '|' reading formatter name 
		private const int S_READINGITEM = 8;// '[' reading item or attribute name 
		private const int S_READINGDOUBLEQUOTEDPARAM = 9;// '"' reading a double quoted parameter 
		private const int S_QUOTEDESCAPE = 10;// '\' escape within a quoted parameter 
        
		#endregion Constants
		#region Private  Fields
        
		/// <summary>
		/// Formatter or function name captured at '(' and used when the matching ')' builds the
		/// FormatExpression; set to FUNC for [class(...)] expressions and cleared after each call.
		/// </summary>
		private string m_functionName;
		/// <summary>
		/// Argument parsers for the formatter currently being read; replaced with a new list each
		/// time a FormatExpression takes it, so no two expressions share a list.
		/// </summary>
		private UntypedList m_args;
		/// <summary>
		/// Set at the first unescaped '[' in static text; decides whether evaluation walks the
		/// buffer or returns m_constItem.
		/// </summary>
		private bool m_hasFormat;
		/// <summary>
		/// Whole text of a format that has no formatters, filled by unformat.
		/// </summary>
		private string m_constItem;
		/// <summary>
		/// State to return to after an escape: S_READINGTEXT for a plain escape, or the
		/// quoted-parameter state for a quoted escape.
		/// </summary>
		private int m_previousState;
		/// <summary>
		/// Shared character buffer for whatever token the current state is reading; cleared with
		/// SetLength(0) whenever a token is consumed, and set to null by unformat.
		/// </summary>
		private TextBuilder m_multiPurposeTokenizer;
		/// <summary>
		/// Holds the current state in Depth, the bracket nesting inside an item in Position, the
		/// FormatItem being built in Source, the output list in Buffer, the accumulated raw text in
		/// Text, and the owner node reported in errors.
		/// </summary>
		private MelmeTro.help.mft.pg_op_fileread_rst.ParseState m_state;

        #endregion Private  Fields
		#region Public  Constructors

        /// <summary>
        /// Parses and finalises in one step, the same as passing reuse false.
        /// </summary>
        public FormatParser(string format, XPathNode owner)
            : this(format, owner, false)
        {
        }

        /// <summary>
        /// With reuse false, unformat completes the parse and throws if the text ends inside a
        /// formatter. With reuse true the parser is left open: m_constItem stays empty and any
        /// unflushed text stays in the tokenizer.
        /// </summary>
        public FormatParser(string format, XPathNode owner, bool reuse)
        {
            m_state.Text = "";
            m_state.Source = null;
            m_functionName = "";
            m_args = new UntypedList();
            m_constItem = "";
            m_state.Position = 0;
            // Both states start in S_READINGTEXT, so plain text is collected until an unescaped
            // '['.
            m_previousState = S_READINGTEXT;
            m_state.Depth = S_READINGTEXT;
            m_multiPurposeTokenizer = null;
            m_state.Buffer = new UntypedList();

            m_hasFormat = false;

            m_state.Owner = owner;
            m_constItem = "";

            // The initial tokenizer capacity is the value GetStringLength returns for the format,
            // plus 32 spare characters.
            m_multiPurposeTokenizer = new TextBuilder(EncodeStream.GetStringLength<string>(format, 105, 94) + 32);

            Parse(format);

            if (!reuse)
            {
                this.unformat();
            }
        }
		#endregion Public  Constructors
		#region Public  Methods

        /// <summary>
        /// Feeds characters one at a time through the state machine. Each case checks the current
        /// state, and a character with no special meaning in that state goes to appendChar, which
        /// also resolves a pending escape. Example: "Hi [name.attr | upper]" pushes "Hi " to the
        /// buffer at '[', sets ItemName from "name" at '.', sets FormatText from "attr" at '|', and
        /// at ']' adds an "upper" expression and pushes the item.
        /// </summary>
        public void Parse(string aformat)
        {
            // The raw text is recorded before the empty check, so ToString and the error messages
            // show every chunk passed in.
            m_state.Text = PathAndCryptoSupport.JoinPaths<string, string>(m_state.Text, aformat, 824, 799);
            if (EncodeStream.GetStringLength<string>(aformat, 368, 327) == 0)
            {
                return;
            }
            for (int idx = 0; idx < aformat.Length; idx++)
            {
                char ch = DotStuffedReader.CharAt<string>(aformat, idx, 'đ', 257);
                string text;

                switch (ch)
                {
                    case '|':
                        // A '|' ends the item or attribute text and starts a formatter name only
                        // at bracket depth 0. After a nested '[' raises Position, '|' falls
                        // through to appendChar as ordinary text.
                        if (m_state.Depth == S_READINGATTRIBUTE || m_state.Depth == S_READINGITEM)
                        {
                            if (m_state.Position == 0)
                            {
                                if (m_multiPurposeTokenizer.Length == 0)
                                {
                                    throw new RsbScriptException("rsb:format", "Invalid formatter, attribute name must be specified.", m_state.Owner);
                                }

                                text = EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, ';', 824), 620, 614);
                                // The attribute text gets its own finalised FormatParser, so it
                                // may contain formatters.
                                m_state.Source.FormatText = new FormatParser(text, m_state.Owner, false);

                                m_multiPurposeTokenizer.SetLength(0);
                                m_state.Depth = S_READINGFORMATTERNAME;
                                break;
                            }
                        }
                        else if (m_state.Depth == S_READINGFORMATTERNAME)
                        {
                            // A '|' after a formatter name closes it, and the name is pushed only
                            // if it is non-empty. After ')' has already pushed a function
                            // expression the tokenizer is empty and nothing is added twice:
                            // [x|f(1)|g] yields f then g.
                            text = EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'ɽ', 571), 602, 592);
                            if (EncodeStream.GetStringLength<string>(text, 885, 834) > 0)
                            {
                                m_state.Source.Parts.Push(new FormatExpression(text, m_args, aformat, m_state.Owner));
                            }
                            m_args = new UntypedList();
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGFORMATTERNAME;
                            break;
                        }
                        appendChar(ch);
                        break;
                    // Inside an escape, n, r and t become newline, carriage return and tab; in
                    // every other state they are ordinary characters.
                    case 'n':
                        if (m_state.Depth == S_ESCAPE)
                        {
                            m_multiPurposeTokenizer.Append('\n');
                            m_state.Depth = m_previousState;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case 'r':
                        if (m_state.Depth == S_ESCAPE)
                        {
                            m_multiPurposeTokenizer.Append('\r');
                            m_state.Depth = m_previousState;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case 't':
                        if (m_state.Depth == S_ESCAPE)
                        {
                            m_multiPurposeTokenizer.Append('\t');
                            m_state.Depth = m_previousState;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case '[':
                        // An unescaped '[' in static text starts an item. Pending static text is
                        // flushed to the buffer first, so the buffer keeps text and items in
                        // source order.
                        if (m_state.Depth == S_READINGTEXT)
                        {
                            m_hasFormat = true;
                            if (m_multiPurposeTokenizer.Length > 0)
                            {
                                m_state.Buffer.Push(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, '\u0323', 869));
                            }
                            m_state.Source = new FormatItem();
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGITEM;
                            break;
                        }
                        else if (m_state.Depth == S_ESCAPE && m_previousState == S_READINGTEXT)
                        {
                            m_multiPurposeTokenizer.Append('[');
                            m_state.Depth = m_previousState;
                            break;
                        }
                        else if (m_state.Depth == S_READINGATTRIBUTE || m_state.Depth == S_READINGITEM)
                        {
                            m_multiPurposeTokenizer.Append('[');
                            m_state.Position++;
                            break;
                        }
                        else if (m_state.Depth == S_READINGFORMATTERNAME)
                        {
                            // A '[' while a formatter name is being read is rejected.
                            throw new RsbScriptException("rsb:format", PathAndCryptoSupport.JoinPaths<string, string>("Malformed formatter, formatter name must be specified. Evaluating ", m_state.Text, 440, 415), m_state.Owner);
                        }
                        appendChar(ch);
                        break;
                    case ']':
                        // A ']' after a formatter name ends the whole item. The last expression is
                        // added if its name is non-empty, the item goes to the buffer, and the
                        // state returns to static text.
                        if (m_state.Depth == S_READINGFORMATTERNAME)
                        {
                            text = EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'ʽ', 763), 119, 125);
                            if (EncodeStream.GetStringLength<string>(text, 669, 682) > 0)
                            {
                                m_state.Source.Parts.Push(new FormatExpression(text, m_args, aformat, m_state.Owner));
                            }
                            m_state.Buffer.Push(m_state.Source);
                            m_state.Source = new FormatItem();
                            m_args = new UntypedList();
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGTEXT;
                            break;
                        }
                        else if (m_state.Depth == S_READINGATTRIBUTE || m_state.Depth == S_READINGITEM)
                        {
                            // At depth 0 the item ends without any formatter, so a default
                            // FormatExpression becomes its only part. At deeper levels ']' just
                            // closes a nested bracket and lowers Position.
                            if (m_state.Position == 0)
                            {
                                if (m_multiPurposeTokenizer.Length == 0)
                                {
                                    throw new RsbScriptException("rsb:format", "Invalid formatter, attribute name must be specified.", m_state.Owner);
                                }

                                m_state.Source.FormatText = new FormatParser(EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'Ń', 261), 101, 111), m_state.Owner, false);

                                m_state.Source.Parts.Push(new FormatExpression(m_state.Owner, aformat));
                                m_state.Buffer.Push(m_state.Source);
                                m_state.Source = new FormatItem();

                                m_multiPurposeTokenizer.SetLength(0);
                                m_state.Depth = S_READINGTEXT;
                            }
                            else
                            {
                                m_state.Position--;
                                m_multiPurposeTokenizer.Append(']');
                            }
                            break;
                        }
                        else if (m_state.Depth == S_ESCAPE && m_previousState == S_READINGTEXT)
                        {
                            m_multiPurposeTokenizer.Append(']');
                            m_state.Depth = m_previousState;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case '\\':
                        // A backslash escapes the next character in static text or inside quotes;
                        // in any other state it is kept as text.
                        if (m_state.Depth == S_READINGTEXT)
                        {
                            m_previousState = m_state.Depth;
                            m_state.Depth = S_ESCAPE;
                            break;
                        }
                        else if (m_state.Depth == S_READINGSINGLEQUOTEDPARAM || m_state.Depth == S_READINGDOUBLEQUOTEDPARAM)
                        {
                            m_previousState = m_state.Depth;
                            m_state.Depth = S_QUOTEDESCAPE;
                            break;
                        }
                        else if (m_state.Depth == S_ESCAPE)
                        {
                            // A doubled backslash in static text yields one backslash.
                            m_state.Depth = m_previousState;
                            m_multiPurposeTokenizer.Append('\\');
                            break;
                        }
                        appendChar(ch);
                        break;
                    case '(':
                        // A '(' after a formatter name starts its argument list, and the name is
                        // held in m_functionName until ')'.
                        if (m_state.Depth == S_READINGFORMATTERNAME)
                        {
                            m_functionName = EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, ')', 111), 664, 658);
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGPARAMETER;
                            break;
                        }
                        else if ((m_state.Depth == S_READINGATTRIBUTE || m_state.Depth == S_READINGITEM) && m_state.Position == 0)
                        {
                            if (m_multiPurposeTokenizer.Length == 0)
                            {
                                throw new RsbScriptException("rsb:format", "Invalid formatter, class and function name must be specified.", m_state.Owner);
                            }

                            text = EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'ϙ', 927), 375, 381);
                            m_state.Source.Mode = FormatItem.ExpressionKind;

                            m_state.Source.FormatText = new FormatParser(text, m_state.Owner, false);

                            m_multiPurposeTokenizer.SetLength(0);
                            m_functionName = "FUNC";
                            m_state.Depth = S_READINGPARAMETER;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case '.':
                        // A '.' splits the item name from the attribute only in S_READINGITEM at
                        // depth 0. Later dots are in S_READINGATTRIBUTE and are kept, so [a.b.c]
                        // has attribute b.c.
                        if (m_state.Depth == S_READINGITEM)
                        {
                            if (m_state.Position == 0)
                            {
                                if (m_multiPurposeTokenizer.Length == 0)
                                {
                                    throw new RsbScriptException("rsb:format", "Invalid formatter, the item name is empty.", m_state.Owner);
                                }

                                if (m_state.Source.ItemName != null)
                                {
                                    throw new RsbScriptException("rsb:format", "Invalid formatter", m_state.Owner);
                                }

                                m_state.Source.ItemName = new FormatParser(EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'ɭ', 555), 85, 95), m_state.Owner, false);

                                m_multiPurposeTokenizer.SetLength(0);
                                m_state.Depth = S_READINGATTRIBUTE;
                                break;
                            }
                        }
                        appendChar(ch);
                        break;
                    case ',':
                        // A comma ends an unquoted argument, which is pushed even when it is
                        // empty: f(,a) gets an empty first argument.
                        if (m_state.Depth == S_READINGPARAMETER)
                        {
                            m_args.Push(new FormatParser(EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, '\x0013', 85), 565, 575), m_state.Owner, false));
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGPARAMETER;
                            break;
                        }
                        else if (m_state.Depth == S_QUOTEDPARAMDONE)
                        {
                            text = EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'ț', 605), 212, 222);
                            if (EncodeStream.GetStringLength<string>(text, 1023, 968) > 0)
                            {
                                throw new RsbScriptException("rsb:format", PathAndCryptoSupport.JoinPaths<string, string>("Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating ", m_state.Text, 274, 309), m_state.Owner);
                            }
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGPARAMETER;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case ')':
                        // A ')' pushes the last unquoted argument only if it is non-empty, so f()
                        // gets no arguments and f(a,) gets just a. The state then returns to
                        // reading a formatter name, so another '|' or ']' can follow.
                        if (m_state.Depth == S_READINGPARAMETER)
                        {
                            text = EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, '\u0307', 833), 235, 225);
                            if (EncodeStream.GetStringLength<string>(EnumParser.TrimText<string>(text, 955, 945), 776, 831) > 0)
                            {
                                m_args.Push(new FormatParser(text, m_state.Owner, false));
                            }
                            m_state.Source.Parts.Push(new FormatExpression(m_functionName, m_args, aformat, m_state.Owner));

                            m_functionName = "";
                            m_args = new UntypedList();
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGFORMATTERNAME;
                            break;
                        }
                        else if (m_state.Depth == S_QUOTEDPARAMDONE)
                        {
                            // For a quoted last argument, the expression is built before the
                            // trailing-text check, because the argument was already pushed at the
                            // closing quote.
                            m_state.Source.Parts.Push(new FormatExpression(m_functionName, m_args, aformat, m_state.Owner));
                            m_functionName = "";
                            m_args = new UntypedList();

                            if (EncodeStream.GetStringLength<string>(EnumParser.TrimText<string>(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'ƣ', 485), 361, 355), 561, 518) > 0)
                            {
                                throw new RsbScriptException("rsb:format", PathAndCryptoSupport.JoinPaths<string, string>("Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating ", m_state.Text, 907, 940), m_state.Owner);
                            }

                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGFORMATTERNAME;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case '\'':
                        // An opening quote discards any unquoted text read so far for this
                        // argument, so f(x'y') passes y.
                        if (m_state.Depth == S_READINGPARAMETER)
                        {
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGSINGLEQUOTEDPARAM;
                            break;
                        }
                        else if (m_state.Depth == S_QUOTEDESCAPE)
                        {
                            m_multiPurposeTokenizer.Append('\'');
                            m_state.Depth = m_previousState;
                            break;
                        }
                        else if (m_state.Depth == S_READINGSINGLEQUOTEDPARAM)
                        {
                            // Quoted arguments skip TrimText, so spaces inside the quotes are
                            // kept.
                            m_args.Push(new FormatParser(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, '\u0305', 835), m_state.Owner, false));
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_QUOTEDPARAMDONE;
                            break;
                        }
                        appendChar(ch);
                        break;
                    case '"':
                        // Double quotes follow the same rules, and each kind closes only its own
                        // quote, so f("it's") keeps the apostrophe.
                        if (m_state.Depth == S_READINGPARAMETER)
                        {
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_READINGDOUBLEQUOTEDPARAM;
                            break;
                        }
                        else if (m_state.Depth == S_QUOTEDESCAPE)
                        {
                            m_multiPurposeTokenizer.Append('"');
                            m_state.Depth = m_previousState;
                            break;
                        }
                        else if (m_state.Depth == S_READINGDOUBLEQUOTEDPARAM)
                        {
                            m_args.Push(new FormatParser(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'ƥ', 483), m_state.Owner, false));
                            m_multiPurposeTokenizer.SetLength(0);
                            m_state.Depth = S_QUOTEDPARAMDONE;
                            break;
                        }
                        appendChar(ch);
                        break;
                    default:
                        appendChar(ch);
                        break;
                }

            }
        }

        /// <summary>
        /// Returns an empty string when the format has no formatters, even if it has static text.
        /// Static strings before the first item are skipped, because first turns true only after an
        /// item renders. Later strings and every item's rendering are combined in buffer order: a
        /// buffer of "A", item, "B" gives the rendering followed by "B".
        /// </summary>
        public string Evaluate(ScriptContext op)
        {
            string value = "";
            bool first = false;

            if (!m_hasFormat)
            {
                return "";
            }

            for (int idx = 0; idx < m_state.Buffer.CountItems(); idx++)
            {
                object arg = m_state.Buffer.GetAt(idx);
                if (arg is string)
                {
                    if (first)
                    {
                        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(value, arg, 276, 281);
                    }
                }
                else
                {
                    value = PathAndCryptoSupport.JoinPaths<string, string>(value, ((FormatItem)arg).Render(op, m_state.Owner), 171, 140);
                    first = true;
                }
            }
            
            return value;
        }

        /// <summary>
        /// Returns the static prefix. With formatters this is the buffer strings up to the first
        /// item, so "Hi [x] there" gives "Hi "; without formatters it is the whole constant text.
        /// </summary>
        public string GetStaticText()
        {
            if (m_hasFormat)
            {
                string value = "";
                for (int idx = 0; idx < m_state.Buffer.CountItems(); idx++)
                {
                    object item = m_state.Buffer.GetAt(idx);
                    if (!(item is string))
                    {
                        break;
                    }
                    value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(value, item, 932, 937);
                }
                return value;
            }
            return m_constItem;
        }

        /// <summary>
        /// Unlike Evaluate, this keeps every static string and returns the constant text when the
        /// format has no formatters. A null context is accepted only in that case.
        /// </summary>
        public string EvaluateRequired(ScriptContext op)
        {
            string value = "";

            if (op == null && m_hasFormat)
            {
                throw new RsbScriptException("rsb:format", "Strings with formatters can only be evaluated at runtime.", m_state.Owner);
            }

            if (!m_hasFormat)
            {
                return m_constItem;
            }

            for (int idx = 0; idx < m_state.Buffer.CountItems(); idx++)
            {
                object arg = m_state.Buffer.GetAt(idx);
                if (arg is string)
                {
                    value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(value, arg, 901, 904);
                }
                else
                {
                    value = PathAndCryptoSupport.JoinPaths<string, string>(value, ((FormatItem)arg).Render(op, m_state.Owner), 671, 696);
                }
            }

            return value;
        }

        public bool HasFormatters()
        {
            return m_hasFormat;
        }

        public override string ToString()
        {
            return m_state.Text;
        }

        #endregion Public  Methods
		#region Private  Methods

        /// <summary>
        /// A pending escape that no case handled keeps both the backslash and the character, so \q
        /// stays \q, and the escape ends.
        /// </summary>
        private void appendChar(char ch)
        {
            if (m_state.Depth == S_ESCAPE || m_state.Depth == S_QUOTEDESCAPE)
            {
                m_multiPurposeTokenizer.Append("\\" + ch);
                m_state.Depth = m_previousState;
            }
            else
            {
                m_multiPurposeTokenizer.Append(ch);
            }
        }

        /// <summary>
        /// Finalises the parse. The text must end in static text or right after a backslash, and a
        /// trailing backslash is kept as a literal one. Without formatters the whole text becomes
        /// m_constItem; in both cases leftover text is flushed to the buffer. The tokenizer is then
        /// set to null, so this must run after all parsing.
        /// </summary>
        private void unformat()
        {

            if (m_state.Depth != S_READINGTEXT && m_state.Depth != S_ESCAPE)
            {
                throw new RsbScriptException("rsb:format", PathAndCryptoSupport.JoinPaths<string, string>("Malformed formatter. Evaluating ", m_state.Text, 477, 506), m_state.Owner);
            }

            if (m_state.Depth == S_ESCAPE)
            {
                m_multiPurposeTokenizer.Append('\\');
            }

            if (!m_hasFormat)
            {
                m_constItem = EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, 'Ȝ', 602);
            }

            if (m_multiPurposeTokenizer.Length > 0)
            {
                m_state.Buffer.Push(EdiHelpers.FormatAsString<object>(m_multiPurposeTokenizer, '\r', 75));
            }
            m_multiPurposeTokenizer = null;
        }
		#endregion Private  Methods
        /// <summary>
        /// Returns the subject public key info that CertLib.GetSubjectPublicKeyInfo reads from the
        /// given context handle.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO ReadPublicKeyInfo(nint context, int key, char check) { return nsoftware.Sys.Internal.Public.CertLib.GetSubjectPublicKeyInfo(context); }
    }
    internal sealed class FormatItem
    {
        #region Public Constants
        /// <summary>
        /// an item evaluator, the parts are formatted against an item's value.
        /// </summary>
        internal const int LiteralKind = 0;
        /// <summary>
        /// a function evaluator.
        /// </summary>
        internal const int ExpressionKind = 1;
        #endregion Public Constants
        #region Public Fields

        /// <summary>
        /// Holds the attribute text for literal items, or the function name for expression items.
        /// </summary>
        internal FormatParser FormatText;

        /// <summary>
        /// Parses the part before the '.'; null when the item names no data item.
        /// </summary>
        internal FormatParser ItemName;

        /// <summary>
        /// Starts as LiteralKind and is set to ExpressionKind when a '(' follows the item text.
        /// </summary>
        internal int Mode = 0;

        /// <summary>
        /// Holds the FormatExpression objects in source order: the first produces the value and
        /// each later one transforms it.
        /// </summary>
        internal UntypedList Parts = new UntypedList();
        #endregion Public Fields

        /// <summary>
        /// Renders the parts of this item against the given context.
        /// </summary>
        /// <param name="opr">Current context</param>
        /// <param name="loc">Location information</param>
        /// <returns>Rendered text</returns>
        public string Render(ScriptContext opr, XPathNode loc)
        {
            string value = "";
            // An item with no parts renders as an empty string.
            for (int idx = 0; idx < Parts.CountItems(); idx++)
            {
                FormatExpression arg = (FormatExpression)Parts.GetAt(idx);
                // Only the first part reads the data item or calls the function; each later part
                // receives the running value through ValueOf.
                if (idx == 0)
                {

                    if (Mode == LiteralKind)
                    {

                        object dataItem = null;
                        bool constItem = false;
                        int tailCount = 2;

                        // With no item name, the context's primary item is used. If FormatText
                        // evaluates to text starting with '@', the _feeds item is used instead:
                        // [@title] sets tailCount to 4 and passes the attribute from index 1.
                        if (ItemName == null)
                        {
                            constItem = true;
                            dataItem = opr.PeekPrimaryItem();
                            if (FormatText != null && EncodeStream.GetStringLength<string>(FormatText.EvaluateRequired(opr), 191, 136) > 0 && DotStuffedReader.CharAt<string>(FormatText.EvaluateRequired(opr), 0, '\u0080', 144) == '@')
                            {
                                tailCount = 4;
                                dataItem = opr.GetOrCreateItem("_feeds");
                            }
                        }
                        else
                        {
                            string itemName = ItemName.EvaluateRequired(opr);

                            // Item names matching "_" are treated as constant items, like the
                            // primary item.
                            if (TextHelper2.Matches<string, string>(itemName, "_", 860, 868))
                            {
                                constItem = true;
                            }

                            dataItem = opr.FindItem(ItemName.EvaluateRequired(opr));

                            // A missing item is an error rather than an empty result.
                            if ((ChannelInfo)dataItem == null)
                            {
                                throw new RsbScriptException("rsb:format", TransferPump.ReplaceText<string, string, string>("Item ", ItemName.EvaluateRequired(opr), " specified in the formatter, does not exist.", 'p', '{'), loc);
                            }
                        }

                        // tailCount is 4 only in the '@' case, which has already checked that
                        // FormatText is non-null.
                        if (tailCount == 4)
                        {
                            value = arg.Format2(opr, dataItem as ChannelInfo, constItem, OpmlReader.SliceFrom<string>(FormatText.EvaluateRequired(opr), 1, 459, 453), tailCount);
                        }
                        else
                        {
                            value = arg.Format2(opr, (ChannelInfo)dataItem, constItem, FormatText.EvaluateRequired(opr), tailCount);
                        }
                    }
                    else if (Mode == ExpressionKind)
                    {
                        object itemName = null;

                        if (ItemName != null)
                        {
                            itemName = ItemName.EvaluateRequired(opr);
                        }

                        // The item name is passed as null when the expression has no '.' part.
                        value = arg.CallStaticFunction(opr, itemName as string, FormatText.EvaluateRequired(opr));

                    }

                }
                else
                {

                    // A null result from an earlier part is replaced by an empty string before it
                    // is passed on.
                    if (value == null)
                    {
                        value = "";
                    }
                    value = arg.ValueOf(opr, value);
                }
            }
            return value;
        }

        #region Public Constructors

        public FormatItem()
        {
        }

        #endregion Public Constructors

        /// <summary>
        /// Fills a SYSTEMTIME from the current UTC clock, narrowing each field to short; wDayOfWeek
        /// takes the DayOfWeek value, with Sunday as 0.
        /// </summary>
        internal static void FetchSystemTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME systemTime, int key1, int key2)
        {
            System.DateTime now = System.DateTime.UtcNow;
            systemTime.wYear = (short)now.Year;
            systemTime.wMonth = (short)now.Month;
            systemTime.wDayOfWeek = (short)now.DayOfWeek;
            systemTime.wDay = (short)now.Day;
            systemTime.wHour = (short)now.Hour;
            systemTime.wMinute = (short)now.Minute;
            systemTime.wSecond = (short)now.Second;
            systemTime.wMilliseconds = (short)now.Millisecond;
        }
    }
}
