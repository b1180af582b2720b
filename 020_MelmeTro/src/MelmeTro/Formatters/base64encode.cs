/*
 * Formats an attribute value as base 64 text by handing it to the shared Base64Encode helper, with
 * a short-circuit for empty input.
 */
using System;
namespace MelmeTro.Formatters
{
    public class base64encode : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title = '[rss:attr | base64encode()]' desc='Converts the attribute value to a base 64 encoded string.'>";
            strInfo += FSTRINGNS;
            strInfo += "<output desc='The result of base 64 encoding.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            // Null and empty values return EMPTY without calling the encoder.
            if (String.IsNullOrEmpty(aval))
                return EMPTY;

            return Base64Encode(aval);
        }
    }
}
