/*
 * Splits a string into tokens separated by any character of a delimiter set, optionally returning
 * each delimiter as a one-character token. Tokens are available directly or through the
 * ListEnumerator HasNext/NextItem pair. The current index and the end of the delimiter run found
 * by HasMoreTokens are kept between calls, so NextToken can skip rescanning. ReadFrom swaps the
 * delimiter set mid-stream and discards that cached end.
 */
using System;
namespace SyleNia
{
    internal sealed partial class StringTokenizer : ListEnumerator
    {
        internal sealed class Cursor
        {
            internal BigNumber lookup;
            internal IChainSet marker;
        }
        private int length;
        private string text;
        /// <summary>
        /// Highest character in the delimiter set; any character above it is known not to be a
        /// delimiter without searching the set.
        /// </summary>
        private char maxDelimiter;
        private string delimiters;
        static StringTokenizer()
        {
            AsnResolverElement.RegisterResolver();
        }
        private void UpdateMaxDelimiter()
        {
            if (delimiters == null)
            {
                maxDelimiter = '\0';
            }
            else
            {
                char c = '\0';
                for (int i = 0; i < delimiters.Length; i++)
                {
                    char c2 = delimiters[i];
                    if (c < c2)
                    {
                        c = c2;
                    }
                }
                maxDelimiter = c;
            }
        }
        /// <summary>
        /// A null text becomes empty. The returnDelimiters flag is held in the base IsReset
        /// property and decides whether delimiters are skipped or returned as tokens.
        /// </summary>
        internal StringTokenizer(string text, string delimiters, bool returnDelimiters)
        {
            this.position = 0;
            this.peekEnd = -1;
            this.isPeeking = false;
            if (text == null)
            {
                text = "";
            }
            this.text = text;
            length = this.text.Length;
            this.delimiters = delimiters;
            base.IsReset = returnDelimiters;
            UpdateMaxDelimiter();
        }
        internal StringTokenizer(string text, string delimiters) : this(text, delimiters, false)
        {
        }
        internal StringTokenizer(string text) : this(text, " \t\n\r\f", false)
        {
        }
        /// <summary>
        /// Throws when the delimiter set is null. When delimiters are returned as tokens nothing is
        /// skipped and start comes back unchanged.
        /// </summary>
        private int SkipDelimiters(int start)
        {
            if (delimiters == null)
            {
                throw new NullReferenceException();
            }
            int i;
            for (i = start; !base.IsReset && i < length; i++)
            {
                char c = text[i];
                if (c > maxDelimiter || delimiters.IndexOf(c) < 0)
                {
                    break;
                }
            }
            return i;
        }
        /// <summary>
        /// Advances to the next delimiter or the end. If delimiters are returned and start already
        /// sits on one, that single delimiter becomes the token: with comma as delimiter, a,,b
        /// yields a, comma, comma, b, while without returning delimiters it yields a and b.
        /// </summary>
        private int ScanToken(int start)
        {
            int num = start;
            while (num < length)
            {
                char c = text[num];
                if (c <= maxDelimiter && delimiters.IndexOf(c) >= 0)
                {
                    break;
                }
                num++;
            }
            if (base.IsReset && start == num)
            {
                char c = text[num];
                if (c <= maxDelimiter && delimiters.IndexOf(c) >= 0)
                {
                    num++;
                }
            }
            return num;
        }
        internal bool HasMoreTokens()
        {
            // The stored skip result lets the following NextToken start there without rescanning.
            this.peekEnd = this.SkipDelimiters(this.position);
            return this.peekEnd < length;
        }
        internal string NextToken()
        {
            // The cached end is used only when set and no ReadFrom is pending, because a pending
            // one means it was found with the old delimiter set.
            this.position = ((this.peekEnd >= 0 && !this.isPeeking) ? this.peekEnd : this.SkipDelimiters(this.position));
            this.isPeeking = false;
            this.peekEnd = -1;
            if (this.position >= length)
            {
                // No token remains after the delimiters are skipped.
                throw new Exception();
            }
            int start = this.position;
            this.position = this.ScanToken(this.position);
            return text.Substring(start, this.position - start);
        }
        internal string ReadFrom(string delimiters)
        {
            this.delimiters = delimiters;
            // Marks the cached peek end as stale because it was computed with the previous
            // delimiters.
            this.isPeeking = true;
            UpdateMaxDelimiter();
            string result = NextToken();
            return result;
        }
        public override bool HasNext()
        {
            bool result = HasMoreTokens();
            return result;
        }
        public override object NextItem()
        {
            object result = NextToken();
            return result;
        }
        /// <summary>
        /// Scans from the current position with a local index, so position and the cached peek end
        /// are left unchanged.
        /// </summary>
        internal int CountTokens()
        {
            int num = 0;
            int num2 = position;
            while (num2 < length)
            {
                num2 = SkipDelimiters(num2);
                if (num2 >= length)
                {
                    break;
                }
                num2 = ScanToken(num2);
                num++;
            }
            return num;
        }
    }
}
