/*
 * Walks a regex MatchCollection over its input string, keeping the current match's start and end
 * and where the previous match ended. From these it gives the unmatched text before the current
 * match, a replacement pattern expanded by Match.Result, and the text after the last match.
 * AppendAll puts these together as a replace-all into a TextBuffer. The constructor ends with
 * Reset, which moves to the first match.
 */
namespace EltaFen
{   
    internal sealed class MatchReader
    {
        private System.Text.RegularExpressions.MatchCollection matches;
        private System.Text.RegularExpressions.Match match;
        private int index;
        private int matchStart;
        private int matchEnd;
        private int previousEnd;
        /// <summary>
        /// Only Reset sets this, so it still says whether a first match exists after MoveNext has
        /// run past the end.
        /// </summary>
        private bool hasMatch;
        private string input;

        public MatchReader(string s, System.Text.RegularExpressions.MatchCollection ms)
        {
            this.matches = null;
            this.index = 0;
            this.match = null;
            this.matchStart = 0;
            this.matchEnd = 0;
            previousEnd = 0;
            this.hasMatch = false;
            input = "";
            input = s;
            this.matches = ms;
            Reset();
        }

        public bool HasMatch()
        {
            return hasMatch;
        }

        public bool MoveNext()
        {
            bool r = false;

            if (matches != null)
            {
                r = (index < matches.Count);

                if (r)
                {
                    match = matches[index++];
                    // This must be saved before matchEnd is overwritten: for matches at [2,4) and
                    // [7,9), the second MoveNext leaves previousEnd 4 and matchStart 7.
                    previousEnd = matchEnd;
                    matchStart = match.Groups[0].Index;
                    matchEnd = matchStart + match.Groups[0].Length;
                }
                else
                {
                    // With no current match, GetGroupValue and AppendMatch have no Match to read.
                    match = null;
                }
            }

            return r;
        }

        public bool HasCapture()
        {
            return hasMatch;
        }

        public bool IsGroupMissing(int group)
        {
            // A group that did not take part reads as an empty Value, so it counts as missing just
            // like an empty capture.
            return string.IsNullOrEmpty(GetGroupValue(group));
        }

        public string GetGroupValue(int group)
        {
            return match.Groups[group].Value;
        }

        public void Reset()
        {
            index = 0;
            match = null;
            matchStart = 0;
            matchEnd = 0;
            previousEnd = 0;
            hasMatch = MoveNext();
        }

        public string GetCurrentSegment()
        {
            return ByteConverter.SubstringRange(input, previousEnd, matchStart);
        }

        public void AppendMatch(TextBuffer s, string q)
        {
            // Match.Result expands substitutions such as $1 or $0 against the current match.
            s.Append(match.Result(q));
        }

        public string AppendMatchText(string X)
        {
            TextBuffer s = new TextBuffer();
            AppendMatch(s, X);
            return s.ToString();
        }

        public string GetRemainder()
        {
            // The end-of-list branch of MoveNext leaves matchEnd alone, so this is the text after
            // the last match, or the whole input when there is none.
            return input.Substring(matchEnd);
        }

        public void AppendAll(TextBuffer U, string U_0)
        {
            Reset();
            // Input "a1b2c" with pattern \d and replacement "[$0]" gives "a[1]b[2]c".
            if (hasMatch)
            do
            {
                U.Append(GetCurrentSegment());
                AppendMatch(U, U_0);
            }
            while (MoveNext());
            U.Append(GetRemainder());
            // Resetting again puts the reader back on the first match, so it can be used again.
            Reset();
        }

        public string AppendAllText(string F)
        {
            TextBuffer s = new TextBuffer();
            AppendAll(s, F);
            return s.ToString();
        }

        internal static string[] GetAllKeys<T0>(T0 collection, char marker, short seed) where T0 : System.Collections.Specialized.NameValueCollection
        {
            // AllKeys includes a null entry for any value added under a null key.
            return collection.AllKeys;
        }
    }
}
