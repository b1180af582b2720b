/*
 * Holds a regex pattern and translates integer bit flags into RegexOptions at construction.
 * Matching goes through helper methods, and the static Replace builds a default-flag instance to
 * produce a MatchReader.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Principal;

namespace EltaFen
{
    internal sealed class AttributeRegexBuilder
    {
        public const int None = 0;
        public const int SingleLine = 1;
        public const int Multiline = 2;
        public const int IgnoreCase = 4;
        private RegexOptions options;
        internal sealed class Slot
        {
            internal int Position;
            internal string Label;
        }
        /// <summary>
        /// The pattern is stored as the holder's Content and cast back to string on every read.
        /// </summary>
        private Utf8StringValue.ContentHolder patternHolder;
        public AttributeRegexBuilder(string pattern) : this(pattern, 0)
        {
        }
        public AttributeRegexBuilder(string pattern, int flags)
        {
            this.patternHolder = new Utf8StringValue.ContentHolder();
            this.options = RegexOptions.None;
            this.patternHolder.Content = "";
            this.options = RegexOptions.None;
            // Singleline takes precedence over Multiline, so flags 3 yields Singleline only, while
            // flags 6 yields Multiline plus IgnoreCase.
            if ((flags & 1) == 1)
            {
                this.options |= RegexOptions.Singleline;
            }
            else if ((flags & 2) == 2)
            {
                this.options |= RegexOptions.Multiline;
            }
            if ((flags & 4) == 4)
            {
                this.options |= RegexOptions.IgnoreCase;
            }
            // CultureInvariant is added for every flag value, including 0.
            this.options |= RegexOptions.CultureInvariant;
            this.patternHolder.Content = pattern;
        }
        public string GetPattern()
        {
            return (string)this.patternHolder.Content;
        }
        public bool IsMatch(string input)
        {
            return KeyImportBase.IsPatternMatch<string, string>(input, (string)this.patternHolder.Content, this.options, 'Ĳ', 302);
        }
        public MatchReader Match(string input)
        {
            return new MatchReader(input, ListNode.FindMatches<string, string>(input, (string)this.patternHolder.Content, this.options, 214, 148));
        }
        public static string Replace(string input, string pattern, string replacement)
        {
            // Flags 0 means the pattern runs with CultureInvariant alone, with no case folding or
            // line-mode options.
            MatchReader reader = new AttributeRegexBuilder(pattern, 0).Match(input);
            if (!reader.HasMatch())
            {
                // When nothing matches, the original input is returned unchanged rather than
                // passing through the replacement step.
                return input;
            }
            return reader.AppendAllText(replacement);
        }
        internal static bool IsAbsolute<T0>(T0 uri, char d, char f) where T0 : System.Uri
        {
            return uri.IsAbsoluteUri;
        }
        internal static WindowsIdentity GetCurrentIdentity(char b, short d)
        {
            return WindowsIdentity.GetCurrent();
        }
    }
}
