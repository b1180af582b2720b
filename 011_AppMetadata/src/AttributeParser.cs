/*
 * Parses text as an int; int.Parse throws on malformed or out-of-range input.
 */
namespace App.Metadata
{
    internal sealed class AttributeParser
    {
        public static int ParseInt(string text)
        {
            int value = int.Parse(text);
            return value;
        }
    }
}
