/*
 * Applies a regular-expression replacement to the part of the attribute value at or after a start
 * index and leaves the text before it as is. The parameters are the pattern, the replacement text
 * and an optional start index, and fewer than two parameters throws an RSBException. The value is
 * split into two pieces with EncodingHelper, only the second piece goes through the regex, and the
 * two are joined back together.
 */
using System;
using System.Text.RegularExpressions;
using Formattersu;

namespace MelmeTro.Formatters
{
	//Usage: [rss:attr|regexreplace(search, replacewith[, integer_startat])]
	//Replaces all occurrences of the regular expression pattern found in the attribute value with replacewith.
    public class regexreplace: SingleValueNotNullFormatter, RSBFormatter
    {
        #region RSBFormatter Members

        public string Info()
        {
            string info = "<rsb:info title='[rss:attr | regexreplace(search, replacewith[, integer_startat])]' desc='Replaces all occurrences of the regular expression pattern found in the attribute value with replacewith.'><ns prefix=String         name=http://www.melmetro.com/formatters/string /><input name='search'        desc='The regular expression to search with.'   required=true /><input name='replacewith'   desc='The text to replace the match with.'      required=true /><input name='startat'       desc='The optional character index at which to start replacement. Default is 0.' default='0' /><output                     desc='The regex replaced string.'/></rsb:info>";
            return info;
        }

        #endregion

        #region FormatProcessor Members

        public override string Format(string aval, string[] param)
        {
            // This check runs before the empty-value test, so missing parameters fail even for an
            // empty attribute.
            if(param.Length < 2) throw new RSBException(FormatterUtil.getFormatterName(this), "You must provide both the search string and the replacement text to regexreplace.");
            // Empty input is returned unchanged, without compiling the pattern.
            if (FormatterUtil.isEmpty(aval))
                return aval;
            int startAt = 0;
            // An unreadable start index falls back to 0.
            if (param.Length > 2) startAt = FormatterUtil.getInt(param[2], 0);

            // An empty pattern returns the replacement text alone, discarding the attribute value.
            if (string.Equals(param[0], ""))
                return param[1];

            // Only part2 is searched; part1 is put back in front of the result unchanged.
            string part1 = EncodingHelper.Substring(aval, 0, startAt);
            string part2 = EncodingHelper.GetToken(aval, startAt);

            // Multiline makes ^ and $ match at each line break, not only at the ends of part2. The
            // replacement may use $1-style group references, and an invalid pattern makes the
            // Regex constructor throw. For example, with a start index of 0, the pattern \d and
            // the replacement # turn "a1b2" into "a#b#".
            Regex rx = new Regex(param[0], RegexOptions.Multiline);
            part2 = rx.Replace(part2, param[1]);

            return part1 + part2;
        }
        #endregion
        
    }

}
