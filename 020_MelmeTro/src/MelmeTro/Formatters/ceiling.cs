/*
 * Rounds a numeric attribute value up to the nearest integer, so 2.1 gives 3 and -2.1 gives -2.
 */
using System;
namespace MelmeTro.Formatters
{
    public class ceiling : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | " + GetType().Name + "()]' desc='Returns the smallest integer greater than or equal to a numeric attribute value.'>";
            strInfo += FMATHNS;
            strInfo += "<output desc='The smallest integer greater than or equal to the specified attribute value.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            // The value is read by GetParamDouble with 0 as its fallback, and the result is
            // printed with the current culture's ToString.
            string strOut = Math.Ceiling(GetParamDouble(aval, 0)).ToString();

            return strOut;
        }
    }
}
