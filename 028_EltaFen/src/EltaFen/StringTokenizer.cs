/*
 * Splits a string into tokens separated by any character from a delimiter set, optionally
 * returning each delimiter as a one-character token. HasMoreTokens records the start of the next
 * token in mark, and NextToken reuses it unless hasCachedValue says the delimiters have changed
 * since then. CountTokens scans ahead from the current position without moving it.
 */
using System;

using MelmeTro.FeedOps.Diff;

namespace EltaFen {
    internal sealed class StringTokenizer : ListCursor {
        private int position = 0;
        private int length = 0;
        private char maxDelimChar;

        /// <summary>
        /// The highest delimiter character lets scans reject any larger character without calling
        /// IndexOf.
        /// </summary>
        private void SetMaxDelimChar() {
            if (this.settings.Label != null) {
                char maxChar = '\0';
                for (int i = 0;i < this.settings.Label.Length;i++) {
                    char c = this.settings.Label[i];
                    if (maxChar < c) {
                        maxChar = c;
                    }
                }

                this.maxDelimChar = maxChar;
            }
            else
            {
                this.maxDelimChar = '\0';
            }
        }

        private LocalFlags settings = new LocalFlags();

        /// <summary>
        /// A null input becomes empty. The delimiters go in settings.Label, and the
        /// return-delimiters flag goes in settings.Enabled.
        /// </summary>
        internal StringTokenizer(string str, string delimiters, bool returnDelimiters) {
            this.mark = -1;
            this.hasCachedValue = false;

            if (str == null) {
                str = "";
            }

            this.text = str;
            this.length = str.Length;

            this.settings.Label = delimiters as string;
            this.settings.Enabled = returnDelimiters;
            this.SetMaxDelimChar();
        }

        internal StringTokenizer(string String, string Delim) : this(String, Delim, false) {
        }

        /// <summary>
        /// By default tokens are split on space, tab, newline, carriage return and form feed.
        /// </summary>
        internal StringTokenizer(string String) : this(String, " \t\n\r\f") {
        }

        /// <summary>
        /// When delimiters are returned, nothing is skipped, because each delimiter will become a
        /// token of its own. Null delimiters throw here, and every token read or count calls this
        /// first.
        /// </summary>
        private int SkipDelimiters(int Pos) {
            if (this.settings.Label == null) {
                throw new NullReferenceException();
            }

            int current;
            for (current = Pos; !this.settings.Enabled && current < this.length; current++) {
                char c = this.text[current];
                if (c > this.maxDelimChar || this.settings.Label.IndexOf(c) < 0) {
                    break;
                }
            }
            return current;
        }

        /// <summary>
        /// With ",", "a,,b" gives a and b. When delimiters are returned, it gives a, comma, comma,
        /// b, because a scan that stops at once consumes the single delimiter.
        /// </summary>
        private int ScanToken(int SIndex) {
            int current;
            for (current = SIndex; current < this.length; current++) {
                char c = this.text[current];
                if (c <= this.maxDelimChar && this.settings.Label.IndexOf(c) >= 0) {
                    break;
                }
            }

            if (this.settings.Enabled && (SIndex == current)) {
                char c = this.text[current];
                if (c <= this.maxDelimChar && this.settings.Label.IndexOf(c) >= 0)
                {
                    current++;
                }
            }

            return current;    
        }

        internal bool HasMoreTokens() {
            this.mark = this.SkipDelimiters(this.position);
            return this.mark < this.length;
        }

        internal string NextToken() {
            // The mark is cleared after use so that a later call without HasMoreTokens skips
            // delimiters afresh. Running out of tokens throws a plain Exception.
            this.position = ((this.mark >= 0) && !this.hasCachedValue) ? this.mark : this.SkipDelimiters(this.position);
            this.hasCachedValue = false;
            this.mark = -1;
            int start;
            if (this.position >= this.length) {
                throw new Exception();
            } else {
                start = this.position;
                this.position = this.ScanToken(this.position);
                var rv = this.text.Substring(start, this.position - start);
                return rv as string;
            }
        }

        /// <summary>
        /// The new delimiter set stays in place for all later calls. Setting hasCachedValue makes
        /// NextToken ignore a mark computed under the old set.
        /// </summary>
        internal string NextTokenUsing(string Delim) {
            this.settings.Label = Delim as string;
            this.hasCachedValue = true;
            this.SetMaxDelimChar();
            return this.NextToken();
        }

        public override bool HasNext() {
            return this.HasMoreTokens();
        }

        public override object Next() {
            return this.NextToken();
        }

        internal int CountTokens() {
            int Count = 0;
            int iPos = this.position;

            while (iPos < this.length) {
                iPos = this.SkipDelimiters(iPos);
                if (iPos >= this.length) {
                    break;
                }
                iPos = this.ScanToken(iPos);
                Count++;
            }

            return Count;
        }
    }
}
