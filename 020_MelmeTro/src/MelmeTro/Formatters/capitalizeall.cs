/*
 * Title-cases text by uppercasing the first letter that follows each separator and copying every
 * other character unchanged.
 */
using System;
namespace MelmeTro.Formatters
{
    public class capitalizeall : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | capitalizeall()]' desc='Returns the original attribute value with the first character of all words capitalized.'>";
            strInfo += FSTRINGNS;
            strInfo += "<output desc='The attribute value with the first letter of all words capitalized.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            if (String.IsNullOrEmpty(aval))
                return EMPTY;

            System.Text.StringBuilder o = new System.Text.StringBuilder();
            char[] aa = aval.ToCharArray();
            // up starts true so the first letter of the value is capitalized; it stays true across
            // non-letters, so "1st place" becomes "1St Place".
            bool up = true;

            for (int x = 0; x < aa.Length; x++)
            {
                char c = aa[x];

                if (up && Char.IsLetter(c))
                {
                    o.Append(Char.ToUpper(c));
                    up = false;
                }
                else o.Append(c);
                
                // Separators are space, line feed (10), carriage return (13), double quote and
                // period; tabs and hyphens do not start a new word.
                if (c == ' ' || c==10||c==13||c=='"'||c=='.')
                    up = true;
            }
            return o.ToString();
        }
    }
}
