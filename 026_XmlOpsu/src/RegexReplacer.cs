/*
 * Walks a precomputed MatchCollection over an input string and rebuilds that string with each
 * match replaced, writing the output into a CharBuffer. MoveNext is the only code that advances
 * the shared position state. segmentStart holds the end of the previous match, while matchStart
 * and matchEnd hold the span of the current one. Reset rewinds that state and preloads the first
 * match, and the constructor calls it. Replace drives a full pass through AppendAll.
 */
using System;

namespace XmlOpsu
{
    internal sealed class RegexReplacer
    {
        private System.Text.RegularExpressions.MatchCollection matches = null;
        private int matchIndex = 0;
        private System.Text.RegularExpressions.Match currentMatch = null;
        private int matchStart = 0;
        private int matchEnd = 0;
        private int segmentStart = 0;
        private bool hasMatch = false;
        private string input = "";

        public RegexReplacer(string input, System.Text.RegularExpressions.MatchCollection matches)
        { this.input = input;
            this.matches = matches;
            this.Reset();
        }
        public bool HasMatch()
        { bool result = hasMatch;
            return result;
        }
        public bool MoveNext()
        { bool available = false;

            bool result;
        // A null collection returns false and leaves every position unchanged. At the end of the
        // collection only currentMatch is cleared, so matchEnd still marks the end of the last
        // match for GetRemainder.
        bool noMatches = this.matches == null;

            if (!noMatches)
            {
                available = matchIndex < WebPacketBuffer.CountMatches(this.matches, 694, 686);

                noMatches = !available;
                if (!noMatches)
                {
                    currentMatch = dy.P(this.matches, matchIndex++, 278, 279);
                    // Example: for input "a1b22c" with matches "1" at 1 and "22" at 3, the first
                    // call sets segmentStart 0, matchStart 1 and matchEnd 2. The second call sets
                    // segmentStart 2, matchStart 3 and matchEnd 5, and the remainder then starts
                    // at 5.
                    segmentStart = matchEnd;
                    matchStart = HelperMethods.GetCaptureIndex(currentMatch, 813, 892);
                    matchEnd = matchStart + SequenceBlock.GetCaptureLength(currentMatch, 307, 310);
                }
                else
                {
                    currentMatch = null;
                }
            }        result = available;

            return result;
        }
        public string GetGroupValue(int index)
        { string value = StreamResizer.P(HmacSha1.GetGroups(currentMatch, 459, 487), index, 617, 634).Value;
            return value;
        }
        public void Reset()
        { matchIndex = 0;
            currentMatch = null;
            matchStart = 0;
            matchEnd = 0;
            segmentStart = 0;
            // hasMatch records whether a first match exists; AppendAll relies on it.
            hasMatch = MoveNext();
        }
        public string GetSegmentText()
        { string text = ArrayHelper.A(input, segmentStart, matchStart);
            return text;
        }
        public void AppendMatch(CharBuffer buffer, string replacement)
        {         buffer.hR(DigestAlgorithmIdentifierSet.ReadMatchResult(currentMatch, replacement, 174, 161));
        }
        public string GetRemainder()
        { string text = ArrayHelper.wP(input, matchEnd);
            return text;
        }
        /// <summary>
        /// The loop runs only when Reset found a match, and appends the current match before
        /// checking MoveNext. The closing Reset leaves the replacer reusable for another pass.
        /// </summary>
        public void AppendAll(CharBuffer buffer, string replacement)
        {         Reset();

            // With no matches, every position is 0, so only a zero-length segment and then the
            // remainder starting at position 0 are appended.
            buffer.hR(GetSegmentText());

            bool more = hasMatch;
            while (more)
            {
                AppendMatch(buffer, replacement);
                more = MoveNext();
                if (more)
                {
                    buffer.hR(GetSegmentText());
                }
            }
            buffer.hR(GetRemainder());

            Reset();
        }
        public string Replace(string replacement)
        { CharBuffer buffer = new CharBuffer();

            AppendAll(buffer, replacement);
            string result = buffer.hS();

            return result;
        }
        /// <summary>
        /// context is passed by reference so that CertLib.AddEncodedCertToStore can set it.
        /// </summary>
        internal static void AddEncodedCertificate(nint store, byte[] encoded, int length, ref nint context, int check, int salt)
        {
            nsoftware.Sys.Internal.Public.CertLib.AddEncodedCertToStore(store, encoded, length, ref context);
        }
    }
}
