using System.Text.RegularExpressions;

namespace AS2Connector34y
{
    /// <summary>
    /// Applies a regular expression to input text.
    /// </summary>
    internal sealed class AttributeMatcher
    {
        /// <summary>
        /// Creates a matcher with default options.
        /// </summary>
        /// <param name="pattern"></param>
        public AttributeMatcher(string pattern)
          : this(pattern, 0)
        {
        }

        /// <summary>
        /// Options used for matching.
        /// </summary>
        private RegexOptions regexOptions = RegexOptions.None;

        /// <summary>
        /// The regular expression pattern.
        /// </summary>
        private string pattern = "";

        /// <summary>
        /// Creates a matcher; bit 1 selects single-line, bit 2 multi-line, bit 4 ignores case.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="options"></param>
        public AttributeMatcher(string pattern, int options)
        {
            this.regexOptions = RegexOptions.None;
            if ((options & 1) == 1)
                this.regexOptions |= RegexOptions.Singleline;
            else if ((options & 2) == 2)
                this.regexOptions |= RegexOptions.Multiline;
            if ((options & 4) == 4)
                this.regexOptions |= RegexOptions.IgnoreCase;
            this.regexOptions |= RegexOptions.CultureInvariant;
            this.pattern = pattern;
        }

        /// <summary>
        /// Creates a reader over the matches in the input.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public MatchReader CreateMatcher(string input)
        {
            return new MatchReader(input, FileBackedStream.FindMatches<string, string>(input, this.pattern, this.regexOptions, 4, 'X'));
        }

        public static string Replace(string _query_string, string _pattern, string _group)
        {
            AttributeMatcher matcher = new AttributeMatcher(_pattern, 0);
            MatchReader m = matcher.CreateMatcher(_query_string);
            return (m.AtEnd()) ? m.Render(_group) : _query_string;
        }
    }
}
