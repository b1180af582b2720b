/*
 * Matches text against a wildcard pattern character by character. '*' matches any run, including
 * an empty one, and '?' matches any single character. '[...]' matches one character from a set of
 * literals and ranges, and a backslash makes the next character literal. The string and
 * plain-array entry points all reach MatchCharsCore, and only MatchPatternWithCase can turn on
 * case folding. MatchCharsCore walks both arrays in one loop and recurses only for '*', trying
 * each remaining text position.
 */
namespace shared30l {
  using System;
  using System.Net;
  using System.Windows.Forms;
  using MelmeTro;
  internal sealed class PatternMatcher {
    public static bool MatchPattern(String text, String pattern) {
      bool matches = MatchCharsAt(FeedOptions.ToChars(text, 9, 106), 0, FeedOptions.ToChars(pattern, 463, 428), 0);
      return matches;
    }
    public static bool MatchPatternWithCase(String text, String pattern, bool ignoreCase) {
      bool matches = MatchCharsCore(FeedOptions.ToChars(text, 35, 64), 0, FeedOptions.ToChars(pattern, 133, 230), 0, ignoreCase);
      return matches;
    }
    public static bool MatchChars(char[] text, char[] pattern) {
      bool matches = MatchCharsAt(text, 0, pattern, 0);
      return matches;
    }
    public static bool MatchCharsAt(char[] text, int textIndex, char[] pattern, int patternIndex) {
      bool matches = MatchCharsCore(text, textIndex, pattern, patternIndex, false);
      return matches;
    }
    public static bool MatchCharsCore(char[] text, int textIndex, char[] pattern, int patternIndex, bool ignoreCase) {
      while (true) {
        // A match requires both arrays to end together; leftover text fails, e.g. "ab" against
        // pattern "a".
        if (pattern.Length == patternIndex)
          return text.Length == textIndex;
        // Once the text is used up, only a '*' can still match (it takes nothing); this also
        // guards the text reads in the branches below.
        if (text.Length == textIndex && pattern[patternIndex] != '*')
          return false;
        if (pattern[patternIndex] == '*') {
          patternIndex++;
          // A trailing '*' accepts whatever text remains, including none.
          if (pattern.Length == patternIndex)
            return true;
          while (true) {
            // Backtracks by trying the rest of the pattern at each text position: "a*c" against
            // "abbc" fails at both 'b' positions and succeeds when "c" meets the final 'c'.
            if (MatchCharsCore(text, textIndex, pattern, patternIndex, ignoreCase))
              return true;
            if (text.Length == textIndex)
              return false;
            textIndex++;
          }
        }
        // '?' consumes exactly one text character; the check above already ensured one is left.
        if (pattern[patternIndex] == '?') {
          patternIndex++;
          textIndex++;
        } else if (pattern[patternIndex] == '[') {
          char rangeEnd;
          patternIndex++;
          while (true) {
            // Reaching ']' or the pattern end before any member matched means no match, so an
            // empty set "[]" never matches.
            if (pattern.Length == patternIndex || pattern[patternIndex] == ']')
              return false;
            if (pattern[patternIndex] == text[textIndex])
              break;
            // A member followed by '-' and one more character forms an inclusive range: for
            // "[a-c]" and 'b', 'a' <= 'b' <= 'c' matches.
            if (patternIndex + 1 < pattern.Length && pattern[patternIndex + 1] == '-') {
              if (pattern.Length <= patternIndex + 2)
                return false;
              rangeEnd = pattern[patternIndex + 2];
              if (pattern[patternIndex] <= text[textIndex] && rangeEnd >= text[textIndex])
                break;
              // Reversed bounds also work, so "[z-a]" matches 'm' through this second test.
              if (pattern[patternIndex] >= text[textIndex] && rangeEnd <= text[textIndex])
                break;
              // Skips the '-' and the upper bound so the loop resumes at the next member.
              patternIndex += 2;
            }
            patternIndex++;
          }
          // After a match, the rest of the set is skipped up to its ']'. If the pattern ends
          // first, the index steps back, so the increment below lands exactly at the pattern end.
          while (true) {
            if (pattern.Length == patternIndex) { patternIndex--; break; }
            if (pattern[patternIndex] == ']')
              break;
            patternIndex++;
          }
          patternIndex++; textIndex++;
        } else {
          // A backslash makes the next character literal, so "\*" matches only '*'; a trailing
          // backslash matches nothing.
          if (pattern[patternIndex] == '\\') {
            patternIndex++;
            if (pattern.Length == patternIndex)
              return false;
          }
          char patternChar = pattern[patternIndex];
          char textChar = text[textIndex];
          // Case folding applies only to literal characters; set members and ranges are compared
          // as they are.
          if (ignoreCase) {
            patternChar = ConfigurationSection2.ToUpperChar(patternChar, 146, 201);
            textChar = ConfigurationSection2.ToUpperChar(textChar, 1000, 947);
          }
          if (patternChar != textChar)
            return false;
          patternIndex++;
          textIndex++;
        }
      }
    }
    public PatternMatcher() { }
    #region Misc Utilities
    internal static bool TryParseIpAddress(string text, ref System.Net.IPAddress address, int key1, int key2) {
      bool parsed = IPAddress.TryParse(text, out address);
      return parsed;
    }
    #endregion
  }
}
