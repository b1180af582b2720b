/*
 * Turns the attribute value into a CSV-escaped single-line string by passing it unchanged to the
 * shared CSVEscape helper, with no parameters read.
 */
namespace MelmeTro.Formatters
{
    public class csvescape : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | csvescape()]' desc='Converts the attribute value to a CSV-escaped, single-line string.'>";
            strInfo += FSTRINGNS;
            strInfo += "<output desc='A CSV-escaped version of the attribute value.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            string rval = CSVEscape(aval);
            return rval;
        }
    }
}
