/*
 * Centers the attribute value in a field of the requested width, padding with a chosen character
 * or a space; values already at least that wide are returned unchanged, not truncated.
 */
namespace MelmeTro.Formatters
{
    public class center : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | center(integer_width[, character])]' desc='Returns the attribute value centered in a string of width specified by the first parameter. Padding is done using the fillchar specified by the second parameter.'>";
            strInfo += FSTRINGNS;
            strInfo += "<input name='width'     desc='The total width of the output string.' required='true'/>";
            strInfo += "<input name='character' desc='The optional character used for padding. If not specified this defaults to a space.' default=' ' />";
            strInfo += "<output desc='The centered string.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            if (param.Length < 1)
                throw new RSBException(GetType().Name, "You must set one parameter.");

            char padchar = ' ';
            if (param.Length > 1)
            {
                // Only the first character of the second parameter is used as padding.
                padchar = param[1][0];
            }

            int width = GetParamInt32(param[0], 0);

            if (aval.Length < width)
            {
                string strout = "";
                int padding = width - aval.Length;

                for (int i = 0; i < padding/2; i++)
                    strout += padchar;

                // With an odd padding the extra character goes on the left: "abc" at width 8 with
                // '*' gives padding 5, two characters per side plus one more on the left, so
                // "***abc**".
                aval = strout + (padding - (padding / 2) == (padding / 2) ? "" : "" + padchar) + aval + strout;
            }

            return aval;
        }
    }
}
