/*
 * Builds a .NET regular expression from a pattern and bit flags, then offers matching and a
 * one-call replace that returns the input untouched when nothing matches.
 */
namespace SmtpOpsu {

internal sealed class RegexPattern {
    private SafeContentsSet.SafeBagAttributes settings;
    
    public RegexPattern(string pattern): this(pattern, 0) {

    }
    
    public RegexPattern(string pattern, int flags) {
        settings = new SafeContentsSet.SafeBagAttributes();
        settings.Options = System.Text.RegularExpressions.RegexOptions.None;
        settings.Label = "";
        // Bit 1 adds Singleline; bit 2 adds Multiline only when bit 1 is clear, so flags 3 gives
        // Singleline alone.
        if ((flags & 1) == 1) {
            settings.Options = settings.Options | System.Text.RegularExpressions.RegexOptions.Singleline;
        } else {
            if ((flags & 2) == 2) {
                settings.Options = settings.Options | System.Text.RegularExpressions.RegexOptions.Multiline;
            }
        }
        if ((flags & 4) == 4) {
            settings.Options = settings.Options | System.Text.RegularExpressions.RegexOptions.IgnoreCase;
        }
        // CultureInvariant is always added, so flags 0 yields CultureInvariant only.
        settings.Options = settings.Options | System.Text.RegularExpressions.RegexOptions.CultureInvariant;
        settings.Label = (pattern as string);
    }
    
    public MatchEnumerator Match(string input) {
        return new MatchEnumerator(input, SignedData.MatchAll<string, string>(input, settings.Label, settings.Options, 546, 614));
    }
    
    public static string Replace(string input, string pattern, string replacement) {
        MatchEnumerator matches = new RegexPattern(pattern, 0).Match(input);
        // With no match the original input is returned as is.
        return (matches.HasMatch() ? matches.Replace(replacement) : input);
    }
}
}
