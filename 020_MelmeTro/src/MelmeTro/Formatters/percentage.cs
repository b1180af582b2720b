/*
 * Turns a single numeric attribute value into en-US percent text, with the number of decimal
 * places taken from an optional parameter. Format parses both the place count and the value with
 * FormatterUtil helpers that fall back to defaults, then formats with a per-call culture object.
 * Info returns a fixed descriptor string.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
    //Usage: [rss:attr|percentage(integer_count)]
    //Returns the numeric value formatted as a percentage.
    public class percentage :SingleValueNotNullFormatter, RSBFormatter
    {
        #region "RSBFormatter Members"

        public string Info()
        {
            string info = "<rsb:info title='[rss:attr | percentage([integer_count])]' desc='Returns the numeric value formatted as a percentage.'><ns prefix=String         name=http://www.melmetro.com/formatters/string /><input name='count' desc='The optional number that indicates how many places to the right of the decimal are displayed.' default='2'/><output desc='The original value formated as a percentage.'/></rsb:info>";
            return info;


        }


        #endregion

        #region "SingleValueFormatter Members"

        public override string Format(string aval, string[] param)
        {
            int count = 2;
            if (param != null && param.Length > 0)
            {
                // A parameter that getInt cannot read falls back to 2 places, per its default
                // argument.
                count = FormatterUtil.getInt(param[0], 2);
            }
            // Unparsable input becomes 0, so it is formatted as zero percent.
            double val = FormatterUtil.getDouble(aval, 0d);


            // A new en-US NumberFormatInfo is built on each call, so setting PercentDecimalDigits
            // changes only this copy and not a shared culture. The false argument skips user
            // overrides of the culture.
            System.Globalization.NumberFormatInfo culture = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            // A negative count keeps the culture's default digits, because the
            // PercentDecimalDigits setter rejects negative values.
            if (count >= 0)
            {
                culture.PercentDecimalDigits = count;
            }

            // The "P" specifier multiplies by 100: an input of 0.256 with count 1 gives 25.6
            // followed by the percent sign.
            string newVal = val.ToString("P", culture);

            return newVal;
        }

        #endregion

        /// <summary>
        /// Appends count characters of chars, beginning at start, to builder; builder must be a
        /// StringBuilder at run time or the cast throws.
        /// </summary>
        internal static void C<T0>(T0 builder, char[] chars, int start, int count, int key, int check)
        {
            ((System.Text.StringBuilder)(object)builder).Append(chars, start, count);
        }
    }
}
