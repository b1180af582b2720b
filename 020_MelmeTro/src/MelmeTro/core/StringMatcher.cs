/*
 * Tests whether a whole string fits a wildcard pattern: '*' takes any run, '?' takes one
 * character, and a '<'...'>' group takes one listed or ranged character. Any other character must
 * match literally. Match walks both strings with two cursors and recurses on each suffix after
 * '*'. MatchIgnoreCase lowercases both strings first.
 */
using System;

namespace MelmeTro.core {
    public class StringMatcher
    {
        internal static char WC = '^';
        internal static char NWC = '<';
        internal static char DWC = '>';

        public static bool MatchIgnoreCase(String str, String pattern) {
            return Match(str.ToLower(), pattern.ToLower());
        }

        public static bool Match(String str, String pattern)
        {
            int pos = 0;

            int index = 0;

            while (true)
            {
                if (pattern.Length == pos)
                {
                    // The pattern is used up, so the match succeeds only if the string is used up
                    // too; this anchors the match at both ends.
                    return index == str.Length;
                }

                // The string is used up, so only '*' can still match; '?', a group or a literal
                // each needs one more character.
                if ((index == str.Length) && (pattern[pos] != 42))
                {
                    return false;
                }

                if (pattern[pos] == 42)
                {
                    pos++;

                    if (pattern.Length == pos)
                        return true;

                    while (true)
                    {
                        // Tries every split point, including the empty remainder; e.g. "abc"
                        // against "a*c" fails on "bc", then succeeds on "c".
                        if (Match(str.Substring(index), pattern.Substring(pos)))
                            return true;

                        if (index == str.Length)
                            return false;

                        index++;
                    }
                }
                if (pattern[pos] == 63)
                {
                    pos++;

                    index++;

                    continue;
                }

                if (pattern[pos] == NWC) {
                    pos++;

                    while (true)
                    {
                        // A group that ends with no member matched, or that is never closed, fails
                        // the whole match.
                        if ((pattern.Length == pos) || (pattern[pos] == DWC))
                            return false;

                        if (pattern[pos] == str[index])
                            break;

                        if (((pattern.Length - pos) > 1) && (('-') == pattern[pos + 1]))
                        {
                            if ((pattern.Length - pos) < 3)
                                return false;

                            char chr1 = pattern[pos];

                            char chr2 = pattern[pos + 2];

                            // Either bound order counts, so both "<a-c>" and "<c-a>" accept 'b'.
                            if (((chr1 <= str[index]) && (chr2 >= str[index])) || ((chr1 >= str[index]) && (chr2 <= str[index])))
                                break;

                            pos += 2;
                        }

                        pos++;
                    }

                    // Once a member matches, the rest of the group is skipped, along with its
                    // closing '>' if there is one.
                    while ((pattern.Length != pos) && (pattern[pos] != DWC))
                        pos++;

                    if (pattern.Length != pos)
                        pos++;

                    index++;
                    continue;
                }

                if (pattern[pos] != str[index])
                {
                    return false;
                }

                pos++;
                index++;
            }
        }
    }
}
