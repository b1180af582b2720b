/*
 * Matches text against a glob-style pattern: '*' takes any run of characters, '?' takes one
 * character, '[...]' takes one character from a set of literals or ranges, and a backslash makes
 * the next character literal. MatchWildcard passes both strings through
 * BlowfishDecryptor.ConvertToCharArray and starts MatchAt at index 0 of each; MatchAt walks both
 * arrays in a loop and recurses only to try the possible ends of a '*'.
 */
namespace SmtpOpsu
{
    internal sealed class WildcardMatcher
    {
        public static bool MatchWildcard(string text, string pattern, bool ignoreCase)
        {
            bool result = MatchAt(BlowfishDecryptor.ConvertToCharArray<string>(text, 953, 943), 0, BlowfishDecryptor.ConvertToCharArray<string>(pattern, 698, 684), 0, ignoreCase);
            return result;
        }

        public static bool MatchAt(char[] text, int textIndex, char[] pattern, int patternIndex, bool ignoreCase)
        {
            while (true)
            {
                // Pattern used up: the match holds only if the text is used up too.
                if (pattern.Length == patternIndex)
                {
                    return text.Length == textIndex;
                }

                // Text used up: only a '*' can still match nothing, so any other pattern character
                // fails.
                if (text.Length == textIndex && pattern[patternIndex] != '*')
                {
                    return false;
                }

                // A trailing '*' accepts the rest at once; otherwise each text position up to and
                // including the end is tried. Example: "a*c" on "abbc" tries "bbc", "bc", then
                // "c", which matches.
                if (pattern[patternIndex] == '*')
                {
                    patternIndex++;
                    if (pattern.Length == patternIndex)
                    {
                        return true;
                    }

                    while (true)
                    {
                        if (MatchAt(text, textIndex, pattern, patternIndex, ignoreCase))
                        {
                            return true;
                        }

                        if (text.Length == textIndex)
                        {
                            return false;
                        }

                        textIndex++;
                    }
                }

                if (pattern[patternIndex] == '?')
                {
                    patternIndex++;
                    textIndex++;
                }
                else if (pattern[patternIndex] == '[')
                {
                    // Set members are scanned until one matches; reaching ']' or the pattern end
                    // first means no match. There is no negation syntax.
                    patternIndex++;
                    while (true)
                    {
                        if (pattern.Length == patternIndex || pattern[patternIndex] == ']')
                        {
                            return false;
                        }

                        if (pattern[patternIndex] == text[textIndex])
                        {
                            break;
                        }

                        // A range a-c matches 'b'; reversed bounds such as c-a also match through
                        // the second test. A failed range skips both bound characters.
                        if (patternIndex + 1 < pattern.Length && pattern[patternIndex + 1] == '-')
                        {
                            if (pattern.Length <= patternIndex + 2)
                            {
                                return false;
                            }

                            char rangeEnd = pattern[patternIndex + 2];
                            if (pattern[patternIndex] <= text[textIndex] && rangeEnd >= text[textIndex])
                            {
                                break;
                            }

                            if (pattern[patternIndex] >= text[textIndex] && rangeEnd <= text[textIndex])
                            {
                                break;
                            }

                            patternIndex += 2;
                        }

                        patternIndex++;
                    }

                    // After a match the rest of the set is skipped; with no closing ']', the step
                    // back and forward leave patternIndex at the pattern end, so an unclosed set
                    // that matched still counts.
                    while (patternIndex < pattern.Length && pattern[patternIndex] != ']')
                    {
                        patternIndex++;
                    }

                    if (pattern.Length == patternIndex)
                    {
                        patternIndex--;
                    }

                    patternIndex++;
                    textIndex++;
                }
                else
                {
                    // A backslash makes even '*', '?' or '[' literal; one at the pattern end fails
                    // the match.
                    if (pattern[patternIndex] == '\\')
                    {
                        patternIndex++;
                        if (pattern.Length == patternIndex)
                        {
                            return false;
                        }
                    }

                    char patternChar = pattern[patternIndex];
                    char textChar = text[textIndex];
                    if (ignoreCase)
                    {
                        patternChar = DsaKeyFactory.NormalizeChar(patternChar, 'ρ', 998);
                        textChar = DsaKeyFactory.NormalizeChar(textChar, 'Ȳ', 533);
                    }

                    if (patternChar != textChar)
                    {
                        return false;
                    }

                    patternIndex++;
                    textIndex++;
                }
            }
        }
    }
}
