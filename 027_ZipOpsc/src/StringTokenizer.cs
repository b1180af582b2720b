/*
 * Splits a string into tokens separated by any character from a separator set, and can optionally
 * return each separator as a one-character token. HasMoreTokens finds where the next token starts
 * and stores that index in the inherited cachedIndex. NextToken reuses that index instead of
 * scanning again, and clears the cache after each call. The base enumeration methods are
 * overridden to route to the token methods.
 */
using System;
using System.IO;

namespace ZipOpsc
{
    internal sealed class StringTokenizer : BaseEnumerator
    {
        private int currentPosition;
        private bool returnDelimiters;

        /// <summary>
        /// Records the highest separator character so scans can reject any larger character without
        /// searching the separator string. A null set gives '\0'.
        /// </summary>
        private void ComputeMaxSeparator()
        {
            if (this.separators == null)
            {
                this.maxSeparator = '\0';
            }
            else
            {
                char max = '\0';
                for (int i = 0; i < this.separators.Length; i++)
                {
                    char c = this.separators[i];
                    if (max < c)
                    {
                        max = c;
                    }
                }
                this.maxSeparator = max;
            }
        }

        /// <summary>
        /// A null text is treated as empty, so count is 0 and HasMoreTokens returns false at once.
        /// </summary>
        internal StringTokenizer(string text, string symbols, bool acceptOnLetter)
        {
            this.currentPosition = 0;
            this.cachedIndex = -1;
            this.isCached = false;
            bool flag = text == null;
            if (flag)
            {
                text = "";
            }
            this.text = text;
            this.count = text.Length;
            this.separators = symbols;
            this.returnDelimiters = acceptOnLetter;
            this.ComputeMaxSeparator();
        }

        internal StringTokenizer(string p0, string p1)
            : this(p0, p1, false)
        {
        }

        /// <summary>
        /// Returns the index of the first non-separator at or after start; when delimiters are
        /// returned as tokens, nothing is skipped. For example, "a,,b" with separators "," scanned
        /// from index 1 gives 3.
        /// </summary>
        private int SkipDelimiters(int start)
        {
            bool flag = this.separators == null;
            if (flag)
            {
                throw new NullReferenceException();
            }
            int i = start;
            while (!this.returnDelimiters && i < this.count)
            {
                char c = this.text[i];
                flag = (c <= this.maxSeparator && this.separators.IndexOf(c) >= 0);
                if (!flag)
                {
                    break;
                }
                i++;
            }
            return i;
        }

        /// <summary>
        /// Advances over non-separators. If delimiters are tokens and start itself is a separator,
        /// that single character is taken as the token, so "a,,b" yields "a", ",", ",", "b".
        /// </summary>
        private int ScanToken(int start)
        {
            int i;
            for (i = start; i < this.count; i++)
            {
                char c = this.text[i];
                bool flag = c > this.maxSeparator || this.separators.IndexOf(c) < 0;
                if (!flag)
                {
                    break;
                }
            }
            bool flag2 = !this.returnDelimiters;
            int result;
            if (flag2)
            {
                result = i;
            }
            else
            {
                bool flag = start == i;
                if (flag)
                {
                    char c = this.text[i];
                    bool flag3 = c > this.maxSeparator || this.separators.IndexOf(c) < 0;
                    if (!flag3)
                    {
                        i++;
                    }
                }
                result = i;
            }
            return result;
        }

        internal bool HasMoreTokens()
        {
            this.cachedIndex = this.SkipDelimiters(this.currentPosition);
            return this.cachedIndex < this.count;
        }

        /// <summary>
        /// Throws a plain Exception when no token remains. Otherwise it returns the substring from
        /// the token start to the index ScanToken reports.
        /// </summary>
        internal string NextToken()
        {
            this.currentPosition = ((this.cachedIndex >= 0 && !this.isCached) ? this.cachedIndex : this.SkipDelimiters(this.currentPosition));
            this.isCached = false;
            this.cachedIndex = -1;
            bool flag = this.currentPosition >= this.count;
            if (flag)
            {
                throw new Exception();
            }
            int i = this.currentPosition;
            this.currentPosition = this.ScanToken(i);
            return this.text.Substring(i, this.currentPosition - i);
        }

        public override bool HasNextElement()
        {
            return this.HasMoreTokens();
        }

        public override object NextElement()
        {
            return this.NextToken();
        }

        internal static FileAttributes GetAttributes<T>(T fileInfo, int listAttributes, short pos) where T : FileSystemInfo
        {
            return fileInfo.Attributes;
        }
    }
}
