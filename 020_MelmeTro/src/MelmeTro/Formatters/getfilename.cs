/*
 * Returns the file-name part of a path held in an attribute value and describes itself through
 * Info markup. Format returns an empty string for empty input or a trailing separator, and
 * otherwise hands extraction to islower.ExtractPathPart.
 */
using Formattersu;
namespace MelmeTro.Formatters
{
    public class getfilename : SingleValueNotNullFormatter, RSBFormatter
    {
        public string Info()
        {
            // The title embeds this formatter's type name from FormatterUtil.
            return
                "<rsb:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this) +
                "()]' desc='Returns the file name from the path represented by the attribute value.'>" +
                "<ns prefix='Path'           name='http://formatters.example/formatters/path' />" +
                "<output desc='The name of the file including the file extension.'/>" +
                "</rsb:info>";
        }

        public override string Format(string aval, string[] param)
        {
                // A path ending in a separator names no file, so it yields an empty string before
                // any extraction.
                return FormatterUtil.IsNullOrEmpty(aval) || FormatterUtil.EndsWithSeparator(aval) ? "" : islower.ExtractPathPart(aval, 633, 566);
            
        }

        /// <summary>
        /// Builder must be a StringBuilder at runtime, or the cast throws InvalidCastException.
        /// </summary>
        internal static void R<T0>(T0 builder, int start, int length, int key, char check)
        {
            ((System.Text.StringBuilder)(object)builder).Remove(start, length);
        }
    }
}
