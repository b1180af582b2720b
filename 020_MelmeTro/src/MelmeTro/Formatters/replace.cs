/*
 * Replaces every occurrence of one literal substring in the attribute value with another, using an
 * ordinal, case-sensitive search. If an optional third parameter is true, the first parameter is
 * read as a hexadecimal character code and turned into that single character before searching.
 * Fewer than two parameters throws an RSBException.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
    //Usage: [rss:attr|replace(oldvalue, newvalue[,ishex])]
    //Replaces all occurrences of the first parameter in the string represented by the attribute value with the value of the second parameter.
    public class replace: SingleValueNotNullFormatter, RSBFormatter
    {
        #region "RSBFormatter Members"

        public string Info()
        {
            string info = "<rsb:info title='[rss:attr | replace(oldvalue, newvalue[, ishex])]' desc='Replaces all occurrences of the first parameter in the string represented by the attribute value with the value of the second parameter.'><ns prefix=String         name=http://www.melmetro.com/formatters/string /><input name='oldvalue' desc='The string to be replaced.' required='true' /><input name='newvalue' desc='The string to replace all occurrences of the first parameter.' required='true' /><input name='ishex' desc='The optional boolean value specifying whether the first parameter is a hex representation of a character to replace. Default is false.' default='false' /><output desc='The attribute value with all occurrences of the first parameter replaced with the value of the second parameter.'/></rsb:info>";
            return info;
        }

        #endregion

        #region "SingleValueFormatter Members"

        public override string Format(string aval, string[] param)
        {

            // This check runs before the empty-value test, so even an empty attribute needs both
            // parameters.
            if (param.Length < 2)
                throw new RSBException(FormatterUtil.getFormatterName(this), "You must set at least one parameter.");

            if (FormatterUtil.isEmpty(aval))
                return aval;
            // The flag is compared after lower-casing, so "True" also works; any other value
            // leaves param[0] literal. The converted character is written back into the caller's
            // param array.
            if (param.Length > 2 && "true".Equals(param[2].ToLower()))
                param[0] = Hextostr(param[0]);

            // An empty search string returns the replacement alone, discarding the value;
            // String.Replace would throw on an empty search string.
            if (string.Equals(param[0], ""))
                return param[1];

            // Replacing "X" with "-" turns "aXbX" into "a-b-".
            aval = aval.Replace(param[0], param[1]);
            return aval;
        }

        private string Hextostr(string hex)
        {
            // Parses base 16, so "41" gives 65, the character A. Text that is not hexadecimal
            // makes Convert throw a FormatException.
            int i = Convert.ToInt32(hex, 16);
           string character = ((char)i).ToString();
           return character;
        }
        #endregion

        internal static string GetExceptionMessage<T0>(T0 exception, char key, char check) where T0 : Exception
        {
            // Returns the exception's Message text.
            return exception.Message;
        }
    }
}
