/*
 * Splits a text into tokens, one per call to ScanExpression, with a read position and a mode kept
 * in a ControlFontAssigner.ScanState between calls. Each call resets the mode, reads from the
 * current position, and returns a run of characters from the GroupBoxTabStopSetter.n branch, a
 * one- or two-character operator, the content of a quoted string, or "1" or "0" for the words true
 * and false. Process drives it, handing each token to UserChangeDialogShower.AQ.w until
 * ValueUtils.Wk accepts a token.
 */
namespace shared30E {
    internal sealed class ExpressionScanner {
        public const int StateUnset = -1;
        public const int StateOperand = 1;
        public const int StateString = 2;
        public const int StateEscape = 3;
        private const int QuoteNone = 0;
        private const int QuoteSingle = 1;
        private const int QuoteDouble = 2;
        private const int QuoteSingleEscape = 3;
        private const int QuoteDoubleEscape = 4;
        private string text;
        /// <summary>
        /// Shared between calls: g is the read position, o is the mode of the current token (-1 at
        /// the start of a call, then 1, 2 or 3) and L holds the option bits.
        /// </summary>
        private ControlFontAssigner.ScanState state;

        public ExpressionScanner(string text) : this(text, 0) {

        }
        /// <summary>
        /// Bit 1 of options turns on quoted-string handling in ScanExpression.
        /// </summary>
        public ExpressionScanner(string text, int options) {
            this.state = new ControlFontAssigner.ScanState();
            this.state.L = 0;
            this.text = text;
            this.state.g = 0;
            this.state.o = -1;
            this.state.L = options;
        }
        /// <summary>
        /// Returns without consuming the character that ends a run, so the next call starts on it;
        /// an operator or closing quote is consumed before returning.
        /// </summary>
        public string ScanExpression() {
            if (ValueUtils.Wk(this.text)) {
                return this.text;
            }
            this.state.o = -1;
            TextBuilder builder = new TextBuilder();
            // 0 is outside quotes, 1 and 2 are inside single and double quotes, and 3 and 4 mean a
            // backslash was just seen inside single or double quotes.
            int quote = 0;
            while (this.state.g < this.text.Length) {
                char c = StringIndexer.G<string>(this.text, this.state.g, '1', 115);
                // Only with option bit 1 set are quote characters treated specially.
                if ((this.state.L & 1) != 0) {
                    if (quote == 0) {
                        if (c == '\'') {
                            quote = 1;
                        } else {
                            if (c == '"') {
                                quote = 2;
                            }
                        }
                        if (quote != 0) {
                            this.state.g++;
                            continue;
                        }
                    } else {
                        // The backslash is dropped and the next character is added as it is, so in
                        // 'a\'b' the escaped quote does not close the string and the result is
                        // a'b.
                        if (c == '\\' && (quote == 1 || quote == 2)) {
                            quote = ((quote == 1) ? 3 : 4);
                        } else if ((quote == 1 && c == '\'') || (quote == 2 && c == '"')) {
                            this.state.g++;
                            if (this.state.o == -1) {
                                this.state.o = 3;
                            }
                            quote = 0;
                            return ObjectFormatter.y<object>(builder, 645, 'ˢ');
                        } else {
                            if (quote == 3) {
                                quote = 1;
                            }
                            if (quote == 4) {
                                quote = 2;
                            }
                            builder.dG(c);
                        }
                        this.state.g++;
                        continue;
                    }
                }
                // Characters for which CharTest.T is true add nothing to the builder and are
                // stepped over.
                if (!CharTest.T(c, 712, 'ʚ')) {
                    if (GroupBoxTabStopSetter.n(c, 'Ȓ', 579) || c == '.' || c == '@') {
                        if (this.state.o == -1) {
                            this.state.o = 2;
                        }
                        if (this.state.o == 2) {
                            // A leading dot gets a zero in front, so ".5" becomes "0.5".
                            if (c == '.' && builder.U == 0) {
                                builder.dG('0');
                            }
                            builder.dG(c);
                        } else if (this.state.o == 1) {
                            return ObjectFormatter.y<object>(builder, 835, '̤');
                        }
                    } else if (SymbolTest.S(c, 239, 'è')) {
                        if (this.state.o == -1) {
                            this.state.o = 2;
                        }
                        // true and false are only tried when builder.U is 0; MatchWord has already
                        // moved the position past the word, so the next call starts after it.
                        if (builder.U > 0) {
                            builder.dG(c);
                        } else {
                            if (this.MatchWord("true")) {
                                return "1";
                            }
                            if (this.MatchWord("false")) {
                                return "0";
                            }
                            builder.dG(c);
                        }
                    } else {
                        if (this.state.o == -1) {
                            this.state.o = 1;
                        }
                        if (this.state.o == 1) {
                            builder.dG(c);
                            // Each case joins the following character into a two-character
                            // operator when it matches, for example "<" and "=" at positions 0 and
                            // 1 give "<=" with the position left at 1.
                            switch (c) {
                                case '*':
                                    this.AppendIfNext(builder, '*');
                                    break;
                                case '<':
                                    this.AppendIfNext(builder, '=');
                                    break;
                                case '>':
                                    this.AppendIfNext(builder, '=');
                                    break;
                                case '=':
                                    // A bare '=' is rejected: only "==", "=~" and "=#" are
                                    // accepted, otherwise the error carries position g + 1.
                                    if (!this.AppendIfNext(builder, '=') && !this.AppendIfNext(builder, '~') && !this.AppendIfNext(builder, '#')) {
                                        throw (new CodedException(this.state.g + 1,
                                            "Unknown operator."));
                                    }
                                    break;
                                case '!':
                                    this.AppendIfNext(builder, '=');
                                    break;
                                case '&':
                                    this.AppendIfNext(builder, '&');
                                    break;
                                case '|':
                                    this.AppendIfNext(builder, '|');
                                    break;
                            }
                            // Moves past the operator's last character, so after "<=" the next
                            // call starts at 2.
                            this.state.g++;
                            return ObjectFormatter.y<object>(builder, 1000, 'Ώ');
                        }
                        // An operator character that follows a run of mode 2 ends that run and is
                        // left for the next call.
                        if (this.state.o == 2) {
                            return ObjectFormatter.y<object>(builder, 546, 'Ʌ');
                        }
                    }
                }
                this.state.g++;
            }
            return builder.ToString();
        }
        /// <summary>
        /// A CodedException stops the scan, and ValueUtils.lH of it goes to the same output instead
        /// of further tokens.
        /// </summary>
        public static void Process(string text) {
            ExpressionScanner scanner = new ExpressionScanner(text);
            try {
                string token = scanner.ScanExpression();
                while (!ValueUtils.Wk(token)) {
                    UserChangeDialogShower.AQ.w<string>(token, 'ơ', 'Ǳ');
                    token = scanner.ScanExpression();
                }
            } catch (CodedException ex) {
                UserChangeDialogShower.AQ.w<string>(ValueUtils.lH(ex), 'ǉ', 'ƙ');
            }
        }
        /// <summary>
        /// Only the position goes back to 0; the mode is reset by the next ScanExpression call.
        /// </summary>
        public void ResetPosition() {
            this.state.g = 0;
        }
        public int Position() {
            return this.state.g;
        }
        public int Mode() {
            return this.state.o;
        }
        /// <summary>
        /// On a match the position jumps past the word; on no match it stays put, and the caller
        /// adds the current character instead.
        /// </summary>
        private bool MatchWord(string word) {
            int num = TextMeasure.I<string>(word, 464, 394);
            bool flag;
            if (TextMeasure.I<string>(this.text, 365, 311) >= this.state.g + num &&
                ValueMatcher.y<string, string>(TextNormalizer.k<string>(StringSlicer.JL(this.text, this.state.g, this.state.g + num), 723, 703),
                    TextNormalizer.k<string>(word, 111, 3), 1022, 'ξ')) {
                this.state.g = this.state.g + num;
                flag = true;
            } else {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Looks only at the character after the position and, on a match, adds it and moves the
        /// position onto it, leaving the caller's final increment to step past it.
        /// </summary>
        private bool AppendIfNext(TextBuilder builder, char expected) {
            bool flag;
            if (this.state.g + 1 < TextMeasure.I<string>(this.text, 733, 647) && StringIndexer.G<string>(this.text, this.state.g + 1, 'ˆ', 644) == expected) {
                builder.dG(expected);
                this.state.g++;
                flag = true;
            } else {
                flag = false;
            }
            return flag;
        }
    }
}
