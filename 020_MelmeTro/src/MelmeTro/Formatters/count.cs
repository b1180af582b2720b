/*
 * Counts non-overlapping occurrences of a substring in the attribute value.
 */
using System;

namespace MelmeTro.Formatters
{
    public class count : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | count(substring)]' desc='Returns the number of occurrences in the attribute value of a substring specified by the first parameter.'>";
            strInfo += FSTRINGNS;
            strInfo += "<input name='substring' desc='The substring to search for in the attribute value.' required='true' />";
            strInfo += "<output desc='The number of occurrences of the substring.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            if (param.Length < 1)
                throw new RSBException(GetType().Name, "You must set at least one parameter.");

            string rex = param[0];
            int o = 0, pos = 0;

            // The empty-string check stops the loop for an empty substring, where IndexOf would
            // keep returning the same position; the result is then 0.
            while (!String.IsNullOrEmpty(rex) && (pos = aval.IndexOf(rex, pos)) != -1)
            {
                // Skipping past the whole match keeps matches from overlapping: "aa" in "aaaa"
                // counts 2, not 3.
                pos += rex.Length;
                o++;
            }

            return o.ToString();
        }
    }
}
