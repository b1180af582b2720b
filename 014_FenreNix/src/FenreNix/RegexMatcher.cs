/*
 * Wraps a pattern string and integer option bits so callers can test or collect .NET Regex
 * matches, with the bits turned into RegexOptions once at construction. IsMatch and Match pass the
 * stored pattern and options to static Regex calls, and ReplaceMatch builds a temporary matcher
 * and lets MatchIterator perform the replacement. Further static helpers return certificate or
 * encoding properties behind numeric checks.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace FenreNix
{
  internal sealed class RegexMatcher
  { 
    public const int OptionNone = 0;
    public const int SingleLineFlag = 1;
    public const int MultiLineFlag = 2;
    public const int IgnoreCaseFlag = 4;

    public RegexMatcher(string s)             // Construct with pattern string
                     : this(s, 0)       // Call overloaded constructor
    {}

    public RegexMatcher(string s, int i)      // Construct with pattern and options
    {
      _RegexOptions = RegexOptions.None;
        
      // Single-line wins over multi-line. With i = 3 only Singleline is set, because the else-if
      // skips the multi-line bit.
      if ((i & SingleLineFlag) == SingleLineFlag)
        _RegexOptions |= RegexOptions.Singleline;
      else if ((i & MultiLineFlag) == MultiLineFlag)
        _RegexOptions |= RegexOptions.Multiline;
        
      if ((i & IgnoreCaseFlag) == IgnoreCaseFlag)
        _RegexOptions |= RegexOptions.IgnoreCase;
        
      // Culture-invariant matching is added for every flag combination, so case-insensitive
      // comparisons do not depend on the current culture.
      _RegexOptions |= RegexOptions.CultureInvariant;
        
      _Pattern = s;
    }

    public string GetPattern()
    {
      return _Pattern;
    }

    public bool IsMatch(string input)
    {
      return Regex.IsMatch(input, _Pattern, _RegexOptions);
    }

    public MatchIterator Match(string input)
    {
      return new MatchIterator(input, Regex.Matches(input, _Pattern, _RegexOptions));
    }
            
    public static string ReplaceMatch(string input, string pattern, string replacement)
    {
      MatchIterator m = new RegexMatcher(pattern, 0).Match(input);
      
      // With no matches, the original input string is returned as is.
      if(!m.HasMatch())
        return input;

      return m.ReplaceMatches(replacement);
    }

    RegexOptions _RegexOptions = RegexOptions.None;
    string _Pattern = "";

    /// <summary>
    /// Returns cert.NotBefore only when i XOR c equals 57; otherwise it returns a default DateTime,
    /// which is DateTime.MinValue.
    /// </summary>
    internal static DateTime ReadNotBefore<T0>(T0 cert, char c, int i) where T0 : X509Certificate2
    {
      DateTime dt = new DateTime();
      
      if (((i ^ c) - 57) == 0)
        dt = cert.NotBefore;

      return dt;
    }

    /// <summary>
    /// Returns the encoding's WebName only when s XOR c equals 114, and null otherwise.
    /// </summary>
    internal static string GetEncodingWebName<T0>(T0 e, short s, char c) where T0 : Encoding
    {
      if (((s ^ c) - 114) == 0)
        return e.WebName;

      return null;
    }

      public MatchIterator p(string input)
      {
        return Match(input);
      }

      public static string K(string input, string pattern, string replacement)
      {
        return ReplaceMatch(input, pattern, replacement);
      }

      /// <summary>
      /// Unlike GetEncodingWebName, this returns WebName without checking i or c.
      /// </summary>
      internal static string R<T0>(T0 encoding, int i, char c) where T0 : Encoding
      {
        return encoding.WebName;
      }
  }
}
