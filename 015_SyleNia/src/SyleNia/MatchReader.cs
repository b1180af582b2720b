/*
 * Walks a regex MatchCollection over a stored input string and rebuilds that string with each
 * match replaced. The constructor stores the text and matches and calls Reset, which loads the
 * first match, so a new reader already sits on its first match. MoveNextMatch advances and records
 * where the current match starts and ends and where the previous one ended. GetTextBeforeMatch,
 * AppendReplacement and GetTextAfterMatches use those offsets to emit gaps and replacements, and
 * AppendAllMatches calls them in order.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SyleNia
{
    sealed class MatchReader
    {
        /// <summary>
        /// Position of the next match to read; after a successful MoveNextMatch it is one past the
        /// current match.
        /// </summary>
        private int index = 0;

        private Match current = null;

        private int matchStart = 0;

        private int matchEnd = 0;

        /// <summary>
        /// End offset of the match before the current one, 0 for the first match, so the gap text
        /// runs from here to matchStart.
        /// </summary>
        private int previousEnd = 0;

        private string text = "";

        private AesKeyMaterial.MatchCache cache = new AesKeyMaterial.MatchCache();

        public MatchReader(string input, MatchCollection matches)
        {
            cache.Matches = null;
            index = 0;
            current = null;
            matchStart = 0;
            matchEnd = 0;
            previousEnd = 0;
            cache.Found = false;
            text = "";
            text = input;
            cache.Matches = matches;
            Reset();
        }

        static MatchReader()
        {
            AsnResolverElement.RegisterResolver();
        }

        public bool HasMatch()
        {
            return cache.Found;
        }

        public bool MoveNextMatch()
        {
            bool flag = false;
            if (cache.Matches != null)
            {
                // When Matches is null nothing changes, not even current, and false is returned.
                flag = (index < cache.Matches.Count);
                if (flag)
                {
                    MatchCollection matches = cache.Matches;
                    int num;
                    // Reads the match at the old index, then advances. previousEnd is saved before
                    // matchEnd changes; the two helper results serve as start offset and length,
                    // e.g. start 3 and length 2 give matchEnd 5.
                    index = (num = index) + 1;
                    current = matches[num];
                    previousEnd = matchEnd;
                    matchStart = ZipTargetStream.GetCaptureIndex<Capture>(current, 470, 490);
                    matchEnd = matchStart + AppConstants.CaptureLength<Capture>(current, 453, 462);
                }
                else
                {
                    // Offsets keep their last values here, so GetTextAfterMatches still starts
                    // right after the last match.
                    current = null;
                }
            }
            return flag;
        }

        public bool HasCurrentMatch()
        {
            return current != null;
        }

        public bool IsGroupEmpty(int group)
        {
            string value = GetGroupValue(group);
            return value == null || CharReader.GetStringLength<string>(value, 139, 'Ê') == 0;
        }

        public string GetGroupValue(int group)
        {
            return current.Groups[group].Value;
        }

        public void Reset()
        {
            index = 0;
            current = null;
            matchStart = 0;
            matchEnd = 0;
            previousEnd = 0;
            // Reset also loads the first match, so HasMatch tells whether the collection had any
            // match at all.
            cache.Found = MoveNextMatch();
        }

        public string GetTextBeforeMatch()
        {
            return TextCodec.Slice(text, previousEnd, matchStart);
        }

        public void AppendReplacement(StringBuilderWrapper builder, string replacement)
        {
            builder.AppendString(BufferPosition.GetMatchResult<string, Match>(current, replacement, 482, 446));
        }

        public string ReplaceNext(string replacement)
        {
            StringBuilderWrapper builder = new StringBuilderWrapper();
            AppendReplacement(builder, replacement);
            return OtherPrimeInfo.ToText<object>(builder, '̽', 845) as string;
        }

        public string GetTextAfterMatches()
        {
            return text.Substring(matchEnd);
        }

        public void AppendAllMatches(StringBuilderWrapper builder, string replacement)
        {
            // Starting from Reset means earlier MoveNextMatch calls don't matter. For "a1b2c" with
            // matches at 1 and 3, the gaps are "a" (0 to 1) and "b" (2 to 3), each followed by its
            // replacement, then the tail "c" from offset 4; with no match matchEnd is 0 and the
            // whole text is appended.
            Reset();
            if (HasMatch())
            {
                do
                {
                    builder.AppendString(GetTextBeforeMatch());
                    AppendReplacement(builder, replacement);
                }
                while (MoveNextMatch());
            }
            builder.AppendString(GetTextAfterMatches());
            // Leaves the reader back on its first match for later calls.
            Reset();
        }

        public string ReplaceAll(string replacement)
        {
            StringBuilderWrapper builder = new StringBuilderWrapper();
            AppendAllMatches(builder, replacement);
            return OtherPrimeInfo.ToText<object>(builder, 'ǖ', 422) as string;
        }

        /// <summary>
        /// The calling thread must hold the lock on lockObject, otherwise Monitor.Exit throws
        /// SynchronizationLockException.
        /// </summary>
        internal static void ExitLock<T0>(T0 lockObject, short key1, short key2)
        {
            Monitor.Exit(lockObject);
        }

        /// <summary>
        /// Both arguments must be strings or the casts throw; string.StartsWith(string) compares
        /// using the current culture.
        /// </summary>
        internal static bool StartsWithValue<T0, T1>(T0 value, T1 prefix, char key1, char key2) where T0 : class where T1 : class
        {
            return ((string)(object)value).StartsWith((string)(object)prefix);
        }

        internal static DateTimeFormatInfo GetInvariantFormatInfo(short key1, int key2)
        {
            return DateTimeFormatInfo.InvariantInfo;
        }

        /// <summary>
        /// DateTime is immutable, so value is left unchanged and the shifted time is only returned.
        /// </summary>
        internal static DateTime AddMinutesTo(ref DateTime value, double minutes, int key1, short key2)
        {
            return value.AddMinutes(minutes);
        }

        internal static void SetConfigValue<T0, T1, T2>(T0 config, T2 name, T1 value, char key1, int key2) where T0 : ZalroRex.XmlConfig where T1 : class
            where T2 : class
        {
            config.SetValue((string)(object)name, (string)(object)value);
        }
    }
}
