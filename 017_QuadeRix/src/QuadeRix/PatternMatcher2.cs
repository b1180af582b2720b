/*
 * Holds a regular-expression pattern with options built from integer bit flags and hands both to
 * helper calls that test for a match or return a MatchReader. The static Replace method builds a
 * matcher with default flags, runs Match, and uses the reader's result.
 */
using System.Text.RegularExpressions;

namespace QuadeRix
{
    internal sealed class PatternMatcher2
    {
        /// <summary>
        /// These flag values can be combined with bitwise OR and passed as the constructor's opt
        /// argument.
        /// </summary>
        public const int Default = 0;
        public const int SingleLine = 1;
        public const int Multiline = 2;
        public const int IgnoreCase = 4;

        private AndFunction.PatternOptions patternOptions;

        /// <summary>
        /// The argument is used as the pattern, with Default flags.
        /// </summary>
        public PatternMatcher2(string replace)
            : this(replace, 0)
        {
        }

        public PatternMatcher2(string pattern, int opt)
        {
            this.patternOptions = new AndFunction.PatternOptions();
            this.patternOptions.Options = RegexOptions.None;

            this.patternOptions.Pattern = "";
            this.patternOptions.Options = RegexOptions.None;

            // Because of the else-if, Singleline wins when both bits are set. For opt 3 only
            // Singleline applies, and for opt 6 Multiline and IgnoreCase apply.
            if ((opt & 0x1) == 0x1)
            {
                this.patternOptions.Options |= RegexOptions.Singleline;
            }
            else if ((opt & 0x2) == 0x2)
            {
                this.patternOptions.Options |= RegexOptions.Multiline;
            }
            if ((opt & 0x4) == 0x4)
                this.patternOptions.Options |= RegexOptions.IgnoreCase;

            // CultureInvariant is added whatever opt holds.
            this.patternOptions.Options |= RegexOptions.CultureInvariant;
            this.patternOptions.Pattern = pattern;
        }

        public string GetText()
        {
            return this.patternOptions.Pattern;
        }

        public bool IsMatch(string subject)
        {
            return PatternMatcher.IsMatch<string, string>(subject, this.patternOptions.Pattern, this.patternOptions.Options, 'ɸ', 531);
        }

        public MatchReader Match(string subject)
        {
            return new MatchReader(subject, CallbackSinkBase.MatchRegex<string, string>(subject, this.patternOptions.Pattern, this.patternOptions.Options, 241, '´'));
        }

        public static string Replace(string subject, string pattern, string replace)
        {
            PatternMatcher2 matcher = new PatternMatcher2(pattern, 0);
            MatchReader reader = matcher.Match(subject);
            // When the reader has no rows, the subject comes back unchanged.
            return reader.HasRows() ? reader.ReadAllGroups(replace) : subject;
        }
    }
}
