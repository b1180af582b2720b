/*
 * Turns an item's attributes into a query string. Names come from ListAttrs("*") and are passed
 * through SortNames, and any name starting with an underscore is left out. Each value of an
 * attribute becomes its own name=value pair, and pairs are joined with '&'. Info returns the
 * descriptor markup for the formatter.
 */
namespace MelmeTro.ItemFormatters
{
    public class urlencode : RSBItemFormatter
    {

        public string Info()
        {
            string info = "<rsb:info title='[item.* | urlencode()]' desc='Converts an rsb item into a query string.'>";
            info += "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />";
            info += "<output desc='The resulting query string.'/>";
            info += "</rsb:info>";

            return info;
        }//Info


    #region Formatting Code

        public string FormatItem(RSBItem item, string[] param)
        {
            string qs = "";

        
            string[] fieldNames = item.ListAttrs("*");
            fieldNames = Formattersu.FormatterUtil.SortNames(fieldNames);
            bool firstField = true;


            for (int i = 0; i < fieldNames.Length; i++)
            {

                string field = fieldNames[i];
                // Names with a leading underscore are skipped entirely, including all of their
                // values.
                if (field.StartsWith("_"))
                    continue;

                int count = item.GetAttrCount(field);
                // A multi-valued attribute repeats its name, so color with values red and blue
                // yields color=red&color=blue.
                for (int j = 0; j < count; j++)
                {
                    string value = item.GetAttr(field, j);

                    // The flag puts a separator before every pair except the first, so the result
                    // has no leading or trailing '&' and is empty when no pair is written.
                    if (firstField)                    
                        firstField = false;                    
                    else                    
                        qs += "&";                 
                    
                    // Only the value is escaped, after ValueOrDefault with an empty default; the
                    // field name is appended as it stands.
                    qs += field + "=" + Formattersu.FormatterUtil.UrlEscape(Formattersu.FormatterUtil.ValueOrDefault(value, ""));
                }//for j
            }//for i


            return qs;
        }//FormatItem
    #endregion

        internal static System.DateTime ParseDateTime<T0, T1>(T0 text, T1 provider, int key, short salt)
            where T0 : class
            where T1 : System.IFormatProvider
        {
            return System.DateTime.Parse(text as string, provider);
        }

        internal static string ResolveDirectory(int key, int salt)
        {
            return System.IO.Directory.GetCurrentDirectory();
        }
    }
}
