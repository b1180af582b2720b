/*
 * Provides two static pass-throughs to MelmeTro.Formatters helpers; Normalize casts the result and
 * throws on a non-string, while ToStringValue returns null instead.
 */
namespace Formattersu
{
    internal sealed class StringConverter {
        public static string Normalize(string a) {
            object x = MelmeTro.Formatters.iftrue.NormalizeText<string>(a, '\u032A', 836);
            return (string)x;
        }

        public static string ToStringValue(string a) {
            object x = MelmeTro.Formatters.filesize.UrlDecodeValue<string>(a, 430, '\u018F');
            return x as string;
        }
    }
}
