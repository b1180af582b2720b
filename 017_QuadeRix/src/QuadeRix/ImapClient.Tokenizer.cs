namespace QuadeRix {

internal partial class ImapClient {

    /// <summary>
    /// Splits an IMAP response, or the inside of one of its parenthesized lists, into its items:
    /// atoms, quoted strings, literals ({n} followed by n characters) and whole parenthesized
    /// lists. A() gives the next item with its quotes taken off, T(false) the item as written.
    /// The static A forms quote a value for a command and take the quotes off an item.
    /// </summary>
    internal sealed class Tokenizer {
        private readonly string text;

        private int position;

        public Tokenizer(string text) : this(text, false) {
        }

        /// <summary>
        /// With inner set, the text is a parenthesized list and its items are read.
        /// </summary>
        public Tokenizer(string text, bool inner) {
            text = text ?? "";
            if (inner) {
                text = text.Trim();
                if (text.StartsWith("(") && text.EndsWith(")")) {
                    text = text.Substring(1, text.Length - 2);
                }
            }
            this.text = text;
            this.position = 0;
        }

        /// <summary>
        /// True while an item is left.
        /// </summary>
        public bool H() {
            this.SkipSpaces();
            return this.position < this.text.Length;
        }

        public string A() {
            return this.T(true);
        }

        /// <summary>
        /// The next item ("" when none is left); a quoted string loses its quotes and escapes
        /// when unquote is set.
        /// </summary>
        public string T(bool unquote) {
            this.SkipSpaces();
            if (this.position >= this.text.Length) {
                return "";
            }
            int start = this.position;
            char c = this.text[this.position];
            if (c == '"') {
                this.position = EndOfQuoted(this.text, this.position);
            }
            else if (c == '(' || c == '[') {
                this.position = EndOfList(this.text, this.position);
            }
            else if (c == '{') {
                int close = this.text.IndexOf('}', this.position);
                int length;
                if (close > 0 && int.TryParse(this.text.Substring(this.position + 1, close - this.position - 1), out length)) {
                    int dataStart = close + 1;
                    while (dataStart < this.text.Length && (this.text[dataStart] == '\r' || this.text[dataStart] == '\n')) {
                        dataStart++;
                    }
                    int dataEnd = System.Math.Min(this.text.Length, dataStart + length);
                    this.position = dataEnd;
                    return this.text.Substring(dataStart, dataEnd - dataStart);
                }
                this.position = EndOfAtom(this.text, this.position);
            }
            else {
                this.position = EndOfAtom(this.text, this.position);
            }
            string item = this.text.Substring(start, this.position - start);
            if (unquote && item.StartsWith("\"")) {
                TextBuffer3 result = new TextBuffer3();
                A(item, 0, result);
                return result.ToText();
            }
            return item;
        }

        /// <summary>
        /// Copies the quoted string that starts at start into result without its quotes and
        /// escapes, or the plain item there as it is; returns the position after it.
        /// </summary>
        public static int A(string item, int start, TextBuffer3 result) {
            if (start >= item.Length || item[start] != '"') {
                int end = EndOfAtom(item, start);
                result.AppendString(item.Substring(start, end - start));
                return end;
            }
            int i = start + 1;
            while (i < item.Length && item[i] != '"') {
                if (item[i] == '\\' && i + 1 < item.Length) {
                    i++;
                }
                result.AppendString(item[i].ToString());
                i++;
            }
            return i + 1;
        }

        /// <summary>
        /// A value as a command argument: quoted, with backslash and quote escaped. With
        /// whenNeeded set, a value that is a plain atom is left as it is.
        /// </summary>
        public static string A(string value, bool whenNeeded) {
            value = value ?? "";
            if (whenNeeded && value.Length > 0 && EndOfAtom(value, 0) == value.Length && value.IndexOf('"') < 0) {
                return value;
            }
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private void SkipSpaces() {
            while (this.position < this.text.Length && char.IsWhiteSpace(this.text[this.position])) {
                this.position++;
            }
        }

        private static int EndOfQuoted(string text, int start) {
            int i = start + 1;
            while (i < text.Length && text[i] != '"') {
                if (text[i] == '\\') {
                    i++;
                }
                i++;
            }
            return System.Math.Min(text.Length, i + 1);
        }

        /// <summary>
        /// The end of the parenthesized (or bracketed) list at start, quoted strings inside
        /// included; an atom glued to the list's end, as in BODY[TEXT]&lt;0&gt;, goes with it.
        /// </summary>
        private static int EndOfList(string text, int start) {
            int depth = 0;
            int i = start;
            while (i < text.Length) {
                char c = text[i];
                if (c == '"') {
                    i = EndOfQuoted(text, i);
                    continue;
                }
                if (c == '(' || c == '[') {
                    depth++;
                }
                else if (c == ')' || c == ']') {
                    depth--;
                    if (depth == 0) {
                        return i + 1;
                    }
                }
                i++;
            }
            return text.Length;
        }

        /// <summary>
        /// An atom runs to the next space or parenthesis; a bracketed section inside it, as in
        /// BODY[HEADER.FIELDS (FROM)], belongs to it.
        /// </summary>
        private static int EndOfAtom(string text, int start) {
            int i = start;
            while (i < text.Length) {
                char c = text[i];
                if (c == '[') {
                    i = EndOfList(text, i);
                    continue;
                }
                if (char.IsWhiteSpace(c) || c == '(' || c == ')' || c == '"') {
                    break;
                }
                i++;
            }
            return i;
        }
    }
}
}
