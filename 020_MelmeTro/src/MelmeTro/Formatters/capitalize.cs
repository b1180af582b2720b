/*
 * Uppercases only the first character of the attribute value when it is a letter and leaves every
 * other character as it was.
 */
using System;
namespace MelmeTro.Formatters
{
    public class capitalize : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | capitalize()]' desc='Returns the original attribute value with only its first character capitalized.'>";
            strInfo += FSTRINGNS;
            strInfo += "<output desc='The attribute value with its first letter capitalized.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            if (String.IsNullOrEmpty(aval))
                return EMPTY;

            char c = aval[0];

            // A leading digit, space or symbol is kept unchanged, so "1abc" stays "1abc" and no
            // later letter is promoted.
            if (Char.IsLetter(c))
            {
                c = Char.ToUpper(c);
            }

            return c + aval.Substring(1);
        }
    }
}
