/*
 * Tests whether the attribute value contains the first parameter and returns one of two strings:
 * true and false by default, or caller-supplied values from the second and third parameters.
 */
using System;
namespace MelmeTro.Formatters
{
    public class contains : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info() {
            string strInfo = "<mirorel:info title='[rss:attr | " + GetType().Name + "(value[, ifcontains][, ifnotcontains])]' desc='Returns true (or ifcontains) if the attribute value contains the parameter value, false (or ifnotcontains) otherwise.'>";
            strInfo += FSTRINGNS;
            strInfo += "<input name='value' desc='The string to find from the attribute value.' required='true' />";
            strInfo += "<input name='ifcontains'    desc='The optional value returned if the attribute value contains the parameter value.' default='true'  />";
            strInfo += "<input name='ifnotcontains' desc='The optional value returned if the attribute value does not contain the parameter value.' default='false' />";
            strInfo += "<output desc='The string true/false or ifcontains/ifnotcontains as described.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            string ifcontains = MelmeTro.Formatters.Core.TRUE;
            string ifnotcontains = MelmeTro.Formatters.Core.FALSE;

            // The search string is required; without it an RSBException is thrown before any
            // search.
            if (param.Length < 1)
                throw new RSBException(GetType().Name, "You must set at least one parameter.");

            // A second parameter replaces the positive result and a third the negative one;
            // passing only the second keeps false as the negative result.
            if (param.Length > 1)
                ifcontains = param[1];

            if (param.Length > 2)
                ifnotcontains = param[2];

            // IndexOf(string) uses a culture-sensitive comparison, and an empty search string is
            // found at index 0, so it always yields ifcontains.
            string outs = (aval.IndexOf(param[0]) >=0) ? ifcontains : ifnotcontains;
            return outs;
        }

        /// <summary>
        /// Holds the text, read cursor and last token kind of Formattersu.ExpressionParser.
        /// </summary>
        internal sealed class ContainsState
        {
            internal string Text;
            internal int Start;
            internal int Limit;
        }
    }
}
