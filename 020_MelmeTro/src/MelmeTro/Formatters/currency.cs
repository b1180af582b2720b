/*
 * Formats a numeric attribute value as US-dollar currency text with a configurable number of
 * decimal places.
 */
using System;
using System.Globalization;

namespace MelmeTro.Formatters
{
    public class currency : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | currency([integer_count])]' desc='Returns the numeric value formatted as currency.'>";
            strInfo += FSTRINGNS;
            strInfo += "<input name='count' desc='The optional number specifying how many places to the right of the decimal are displayed. The default is 2.' default='2'/>";
            strInfo += "<output desc='The original value, formatted as currency.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            int count = 2;
            if(param != null  && param.Length > 0)
                count = Convert.ToInt32(param[0]);

            double currency = Convert.ToDouble(aval);
            // A fresh CultureInfo with user overrides turned off gives fixed en-US formatting, and
            // because it is not shared its NumberFormat can be changed; 1234.56 with count 1 gives
            // "$1,234.6".
            NumberFormatInfo info = new CultureInfo("en-US", false).NumberFormat;

            if(count>=0)
                info.CurrencyDecimalDigits = count;

            return currency.ToString("C", info);
        }
    }
}
