/*
 * Wraps a regular-expression pattern and its options for matching and replacing text. The
 * constructor turns integer flags into RegexOptions once. IsMatch and Match then pass the stored
 * pattern and options to PatternMatcher and CallbackSinkBase, and the static ReplaceWith builds a
 * parser with no flags for a single replacement.
 */
using System.Text.RegularExpressions;

namespace QuadeRix {
  internal sealed class ListingPatternParser {
    /// <summary>
    /// The option values are bit flags, combined with bitwise OR.
    /// </summary>
    public const int NoOptions = 0;
    public const int SingleLineOption = 1;
    public const int MultiLineOption = 2;
    public const int IgnoreCaseOption = 4;

    private AndFunction.PatternOptions patternOptions;

    public ListingPatternParser(string pattern) : this(pattern, NoOptions) {
    }

    public ListingPatternParser(string pattern, int flags) {
      patternOptions = new AndFunction.PatternOptions();
      patternOptions.Options = RegexOptions.None;
      patternOptions.Pattern = "";
      patternOptions.Options = RegexOptions.None;
      // SingleLineOption wins over MultiLineOption: flags 3 yield Singleline only, while flags 6
      // yield Multiline and IgnoreCase.
      if ((flags & SingleLineOption) == SingleLineOption) {
        patternOptions.Options |= RegexOptions.Singleline;
      } else if ((flags & MultiLineOption) == MultiLineOption) {
        patternOptions.Options |= RegexOptions.Multiline;
      }
      if ((flags & IgnoreCaseOption) == IgnoreCaseOption) {
        patternOptions.Options |= RegexOptions.IgnoreCase;
      }
      // CultureInvariant is added whatever the flags, so NoOptions still yields CultureInvariant.
      patternOptions.Options |= RegexOptions.CultureInvariant;
      patternOptions.Pattern = pattern;
    }

    public string GetPattern() {
      return patternOptions.Pattern;
    }

    public bool IsMatch(string input) {
      return PatternMatcher.IsMatch<string, string>(input, patternOptions.Pattern, patternOptions.Options, 'ǳ', 408);
    }

    public MatchEnumerator Match(string input) {
      return new MatchEnumerator(input, CallbackSinkBase.MatchRegex<string, string>(input, patternOptions.Pattern, patternOptions.Options, 193, '\u0084'));
    }

    // The other names its callers use for Match and ReplaceWith.
    public MatchEnumerator b(string input) {
      return Match(input);
    }

    public static string b(string input, string pattern, string replacement) {
      return ReplaceWith(input, pattern, replacement);
    }

    public static string ReplaceWith(string input, string pattern, string replacement) {
      ListingPatternParser parser = new ListingPatternParser(pattern, NoOptions);
      MatchEnumerator matches = parser.Match(input);
      // When the enumerator reports not finished, the input comes back unchanged; otherwise
      // ExpandAllGroups forms the result from the replacement.
      if (!matches.IsFinished()) {
        return input;
      }
      return matches.ExpandAllGroups(replacement);
    }
  }
}
