/*
 * Matches text against a glob-style pattern by walking both arrays with backtracking. A '*'
 * matches any run of characters, '?' matches one character, '[...]' matches a set that may contain
 * ranges, and '\' escapes the next character. The string and char[] entry points all lead to
 * MatchCharsCore, which recurses only at '*'.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SyleNia
{
  internal sealed class WildcardMatcher
  {
    public static bool IsWildcardMatch(string text, string pattern)
    {
      bool matched = MatchCharsAt(ZipOutputStream.ToCharArray2<string>(text, 'ƒ', 485), 0, ZipOutputStream.ToCharArray2<string>(pattern, 'ĺ', 333), 0);
      return matched;
    }

    public static bool IsWildcardMatchCase(string text, string pattern, bool ignoreCase)
    {
      bool matched = MatchCharsCore(ZipOutputStream.ToCharArray2<string>(text, '\u0010', 103), 0, ZipOutputStream.ToCharArray2<string>(pattern, 'Ȩ', 607), 0, ignoreCase);
      return matched;
    }

    public static bool MatchChars(char[] text, char[] pattern)
    {
      bool matched = MatchCharsAt(text, 0, pattern, 0);
      return matched;
    }

    public static bool MatchCharsAt(char[] text, int textIndex, char[] pattern, int patternIndex)
    {
      bool matched = MatchCharsCore(text, textIndex, pattern, patternIndex, false);
      return matched;
    }

    public static bool MatchCharsCore(char[] text, int textIndex, char[] pattern, int patternIndex, bool ignoreCase)
    {
      while (true)
      {
        // An exhausted pattern matches only an exhausted text. An exhausted text can still match
        // while the next pattern character is '*', and this check also keeps '?', '[' and literals
        // from indexing past the text.
        if (pattern.Length == patternIndex)
          return text.Length == textIndex;
        if (text.Length == textIndex && pattern[patternIndex] != '*')
          return false;
        if (pattern[patternIndex] == '*')
        {
          ++patternIndex;
          // A trailing '*' accepts the rest at once; otherwise the remainder of the pattern is
          // tried at each text position. For example, "abc" against "a*c" fails at "bc" and
          // succeeds at "c".
          if (pattern.Length == patternIndex)
            return true;
          while (true)
          {
            if (MatchCharsCore(text, textIndex, pattern, patternIndex, ignoreCase))
              return true;
            if (text.Length == textIndex)
              return false;
            ++textIndex;
          }
        }
        if (pattern[patternIndex] == '?')
        {
          ++patternIndex;
          ++textIndex;
        }
        else if (pattern[patternIndex] == '[')
        {
          ++patternIndex;
          while (true)
          {
            if (pattern.Length == patternIndex || pattern[patternIndex] == ']')
              return false;
            if (pattern[patternIndex] == text[textIndex])
              break;
            if (patternIndex + 1 < pattern.Length && pattern[patternIndex + 1] == '-')
            {
              if (pattern.Length <= patternIndex + 2)
                return false;
              char rangeEnd = pattern[patternIndex + 2];
              // Ranges may run either way, so both "[a-z]" and "[z-a]" accept 'm'. A '-' with
              // nothing after it fails the match.
              if (pattern[patternIndex] <= text[textIndex] && rangeEnd >= text[textIndex])
                break;
              if (pattern[patternIndex] >= text[textIndex] && rangeEnd <= text[textIndex])
                break;
              patternIndex += 2;
            }
            ++patternIndex;
          }
          // After a set member matches, the index skips to the closing ']'. If the pattern ends
          // first, stepping back one keeps the following increment at pattern.Length, so "[ab"
          // still matches "a".
          while (pattern.Length == patternIndex || pattern[patternIndex] != ']')
          {
            if (pattern.Length == patternIndex)
            {
              --patternIndex;
              break;
            }
            ++patternIndex;
          }
          ++patternIndex;
          ++textIndex;
        }
        else
        {
          if (pattern[patternIndex] == '\\')
          {
            ++patternIndex;
            // A trailing backslash makes the match fail.
            if (pattern.Length == patternIndex)
              return false;
          }
          char patternChar = pattern[patternIndex];
          char textChar = text[textIndex];
          // ignoreCase affects only this literal branch; set members inside '[...]' are compared
          // unchanged.
          if (ignoreCase)
          {
            patternChar = DeflateEncoder.TransformChar(patternChar, 22, '*');
            textChar = DeflateEncoder.TransformChar(textChar, 1004, (char) 976);
          }
          if (patternChar != textChar)
            return false;
          ++patternIndex;
          ++textIndex;
        }
      }
    }

    static WildcardMatcher()
    {
      AsnResolverElement.RegisterResolver();
    }

    internal static int GetKeySize<T0>(T0 algorithm, char check1, int check2) where T0 : AsymmetricAlgorithm
    {
      return algorithm.KeySize;
    }

    internal static int ReadChars<T0>(T0 reader, char[] buffer, int index, int count, char check1, char check2) where T0 : TextReader
    {
      return reader.Read(buffer, index, count);
    }

    internal static Encoding GetEncodingByCodePage(int codePage, char check1, int check2)
    {
      return Encoding.GetEncoding(codePage);
    }
  }
}
