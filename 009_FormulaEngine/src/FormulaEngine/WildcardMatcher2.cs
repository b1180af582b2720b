/*
 * Tests whether a whole string matches a wildcard pattern by walking both with one index each. A
 * '*' matches any run, including an empty one, by recursing on the rest of the pattern against
 * each remaining suffix. A '?' matches exactly one character, and a group between '<' and '>'
 * matches one character that is listed in it or lies inside a dash range. Any other pattern
 * character must equal the string character exactly, case included.
 */
namespace FormulaEngine
{
    internal class WildcardMatcher2
    {
        // Fields
        internal static char NegationChar = '^';
        internal static char RangeOpenChar = '<';
        internal static char RangeCloseChar = '>';

        // Methods
        public static bool IsMatch(string s, string p)
        {
            int charLocP = 0;
            int charLocS = 0;
            while (true)
            {
                // The pattern is used up, so the match holds only if the string is too.
                if (p.Length == charLocP)
                {
                    return (s.Length == charLocS);
                }
                // An exhausted string can still match trailing stars, but nothing else.
                if ((s.Length == charLocS) && (p[charLocP] != '*'))
                {
                    return false;
                }
                if (p[charLocP] == '*')
                {
                    charLocP++;
                    // A star at the end of the pattern accepts whatever is left.
                    if (p.Length != charLocP)
                    {
                        // Tries the rest of the pattern against each suffix, starting with the
                        // shortest skip and including the empty suffix: for "a*c" against "abc",
                        // "bc" fails against "c" and then "c" succeeds.
                        do
                        {
                            if (IsMatch(s.Substring(charLocS), p.Substring(charLocP)))
                            {
                                return true;
                            }
                            if (s.Length == charLocS)
                            {
                                return false;
                            }
                            charLocS++;
                        }
                        while (true);
                    }
                    return true;
                }
                if (p[charLocP] == '?')
                {
                    charLocP++;
                    charLocS++;
                }
                else if (p[charLocP] == WildcardMatcher2.RangeOpenChar)
                {
                    char cpe;
                    charLocP++;
                    // Scans the group's members until one equals the current character or a range
                    // covers it; reaching '>' or the pattern end first means the character is
                    // outside the group.
                    while (true)
                    {
                        if ((p.Length == charLocP) || (p[charLocP] == WildcardMatcher2.RangeCloseChar))
                        {
                            return false;
                        }
                        if (p[charLocP] == s[charLocS])
                        {
                            break;
                        }
                        if ((p.Length > (charLocP + 1)) && (p[charLocP + 1] == '-'))
                        {
                            // A dash with nothing after it fails the whole match.
                            if (p.Length <= (charLocP + 2))
                            {
                                return false;
                            }
                            cpe = p[charLocP + 2];
                            // Either end may come first, so <z-a> covers the same characters as
                            // <a-z>.
                            if (((p[charLocP] <= s[charLocS]) && (cpe >= s[charLocS])) || ((p[charLocP] >= s[charLocS]) && (cpe <= s[charLocS])))
                            {
                                break;
                            }
                            charLocP += 2;
                        }
                        charLocP++;
                    }
                    // Skips the group's remaining members; without a closing '>' the group runs to
                    // the pattern end, and the increment below then moves past it.
                    while (p[charLocP] != WildcardMatcher2.RangeCloseChar)
                    {
                        charLocP++;
                        if (p.Length == charLocP)
                        {
                            charLocP--;
                            break;
                        }
                    }
                    charLocP++;
                    charLocS++;
                }
                else
                {
                    if (p[charLocP] != s[charLocS])
                    {
                        return false;
                    }
                    charLocP++;
                    charLocS++;
                }
            }
        }
    }
}
