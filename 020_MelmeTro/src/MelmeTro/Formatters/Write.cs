/*
 * Joins every value of an attribute into one string, with the delimiter placed between
 * neighbouring values but not after the last one. Format reads the delimiter from the optional
 * first parameter, and Info returns a fixed descriptor string for the print usage.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
    //Usage: [rss:attr|print(delim)]
    //Returns a string with all the values of the attribute concatenated using the specified delimiter.
    public class Write : RSBFormatter
    {
        #region RSBFormatter Members

        public string Info()
        {
            string info = "<rsb:info title='[rss:attr | print([delim])]' desc='Returns a string with all the values of the attribute concatenated using the specified delimiter.'><ns prefix=String         name=http://www.melmetro.com/formatters/string /><input name='delim' desc='The optional delimiter to separate values with. Default is a comma.' default=','/><output desc='The concatenated values.'/></rsb:info>";
            return info;
        }

        public string Format(string[] values, string[] param)
        {
            // A null or empty value array is rejected with an RSBException instead of producing an
            // empty string.
            if (values == null || values.Length < 1)
                throw new RSBException(FormatterUtil.getFormatterName(this), "Attribute value is required.");

            string delim = ",";
            // Only the first parameter is read and any extra ones are ignored. An empty-string
            // parameter gives plain concatenation with no separator.
            if (param != null && param.Length > 0)
            {
                delim = param[0];
            }
            string returnVal = "";
            for (int i = 0; i < values.Length; i++)
            {
                // The delimiter is skipped at the last index, so values a, b, c with "|" give
                // "a|b|c". A single value comes back unchanged.
                returnVal += values[i] + ((i == values.Length - 1) ? "" : delim);
            }


            return returnVal;
        }
        #endregion
    }

}
